/*
 * Identifies a guidebook spread showing one numbered scrapbook page within a section.
 */
using BirdGame.DesktopUI;

namespace BirdGame.Core
{
	public record GuidebookSpreadScrapbook(GuidebookSection OwningSection, int ScrapbookPageNumber)
		: IGuidebookSpread;
}
