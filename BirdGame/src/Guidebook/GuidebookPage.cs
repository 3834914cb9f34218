using BirdGame.Core;
using BirdGameData.Core;
using Godot;

namespace BirdGame.Guidebook;

/// <summary>
/// The root Control node of a page in the guidebook.
/// </summary>
public abstract partial class GuidebookPage : Control
{
	/// <summary>
	/// Wrapper field for accessing the handler of the Core state tied to this GuidebookPage.
	/// </summary>
	protected GameCoreState CoreState => _parentCore.State(this);
	/// <summary>
	/// Each page owns one ParentCore, created with the page and never reassigned, so every
	/// CoreState read goes through this same object, passing the page itself on each access instead
	/// of caching.
	/// </summary>
	private readonly ParentCore _parentCore = new ParentCore();

	/// <summary>
	/// Called by <see cref="Guidebook"/> to initialize this page. The Guidebook
	/// calls this on all top-level pages within Guidebook.tscn when its
	/// <see cref="Guidebook._Ready"/> is called.
	/// </summary>
	/// <param name="side">The page's intended side (left or right, corresponding to the E
	/// and F inputs, respectively.</param>
	public abstract void Initialize(LeftOrRight side);

	/// <summary>
	/// Gets the control to return focus to when the user is returning to this guidebook page.
	/// </summary>
	public abstract Control GetDefaultFocusNode();
}
