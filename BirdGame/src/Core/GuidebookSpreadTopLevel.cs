/*
 * Identifies a section's top-level guidebook spread, which carries no page number.
 */
using BirdGame.DesktopUI;

namespace BirdGame.Core
{
	public record GuidebookSpreadTopLevel(GuidebookSection OwningSection) : IGuidebookSpread;
}
