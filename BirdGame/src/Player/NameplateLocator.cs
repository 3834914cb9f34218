/*
 * Keeps a 2D label over this node's 3D position on screen. Text and colour set before _EnterTree
 * are cached, then applied when the label is instantiated and registered with the player list.
 * Each frame _Process hides the label unless the player is not crouched, a camera exists, line of
 * sight holds and the point projects on screen.
 */
using Godot;

using Godot;
using WelteVikGodot.Core;
using WelteVikCore.Core;
using WelteVikGodot.Extensions;
using BirdGame.Core;

namespace BirdGame.Player;

public partial class NameplateLocator : Node3D
{
	private readonly ParentCore _core = new ParentCore();
	private readonly CachedPackedScene<NameplateUi> _nameplateScene = new CachedPackedScene<NameplateUi>("res://Scenes/Player/PlayerNameplate.tscn");

	private readonly ParentWorldOwner _worldOwner = new ParentWorldOwner();
	private BoolProvider _isCrouchedProvider = new BoolProvider();

	private GameCoreState CoreState => _core.State(this);
	private Core.WorldState State => _worldOwner.State(this);

	public string Text { set
		{
			if (Nameplate == null)
			{
				// Held until _EnterTree creates the label.
				_cachedText = value;
				return;
			}

			Nameplate.Text = value;
		} }

	public Color Color { set
		{
			if (Nameplate == null)
			{
				_cachedColor = value;
				return;
			}

			Nameplate.FontColor = value;
		} }

	private Color _cachedColor;

	private string _cachedText;

	public NameplateUi Nameplate { get; set; }

	public override void _EnterTree()
	{
		Nameplate = _nameplateScene.LoadAndInstantiate();
		Nameplate.Text = _cachedText ?? "???";
		Nameplate.FontColor = _cachedColor;
		State.PlayerList.AddNameplate(Nameplate);
	}

	public override void _Process(double delta)
	{
		var viewportScale = CoreState.SerializedState.Settings.ViewportScale;
		var screenPoint = State.WorldToScreenPosition(GlobalPosition, new Vector2(viewportScale, viewportScale));

		if (Nameplate == null) { return; }
		// Hiding first means every early return below leaves the label hidden.
		Nameplate.Visible = false;

		if (_isCrouchedProvider.Value == true)
		{
			return;
		}

		var camera3d = GetViewport().GetCamera3D();
		if (camera3d == null) { return; }

		if (State.HasLineOfSightToCamera(GlobalPosition) == false)
		{
			return;
		}

		if (screenPoint != null)
		{
			Nameplate.Visible = true;

			var cameraDistance = (camera3d.GlobalPosition - GlobalPosition).Length();
			// A distance of 4 gives 28, which is clamped to 24, so the scale is 0.75; a distance
			// of 20 gives 0.375; at 32 or more the label is hidden.
			var scale = 32 - cameraDistance;
			if (scale > 24) { scale = 24; }

			if (scale > 0)
			{
				Nameplate.Scale = Vector2.One * (scale / 32);
			}
			else
			{
				Nameplate.Visible = false;
			}

			// Subtracts half the scaled size to centre the label on the point; the X scale serves
			// both axes because the scale is uniform.
			Nameplate.GlobalPosition = (Vector2)screenPoint - (Nameplate.Size * Nameplate.Scale.X / 2);
		}
	}

	public override void _ExitTree()
	{
		QueueFreeNameplate();
	}

	public void QueueFreeNameplate()
	{
		Nameplate?.QueueFree();
		// Cleared so that later setters cache instead and _Process returns early.
		Nameplate = null;
	}

	public void SetCrouchProvider(BoolProvider boolProvider)
	{
		_isCrouchedProvider = boolProvider;
	}
}
