/*
 * Draws the binocular overlay that marks what is in view while the overlay is visible. Each frame,
 * _Process rebuilds the list of bird spots from the birds rated in the current view. Enabled
 * inventory upgrades decide whether each bird is flagged as shiny or lifer, and each spot is
 * projected to screen space. QueueRedraw then makes _Draw paint circles and stars for those birds.
 * Other players in line of sight are shown through pooled BinocularsHighlight child nodes, which
 * are reused by index and hidden when unused. The shiny color is re-randomized every 0.2 seconds,
 * so shiny birds flash.
 */
using System;
using System.Collections.Generic;
using BirdGame.Core;
using BirdGame.Items;
using BirdGame.Player;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class BinocularUi : ItemOverlay
{
    private readonly List<BirdHighlightSpot> _birdHighlightSpots = [];
    private readonly ParentCore _core = new();
    /// <summary>
    /// Pool of highlight nodes keyed by index. GetHighlight creates entries on demand; they are
    /// never removed, only hidden.
    /// </summary>
    private readonly Dictionary<int, BinocularsHighlight> _highlightCache = new();
    private readonly CachedPackedScene<BinocularsHighlight> _highlightPrefab = new("res://Scenes/UI/BinocularHighlight.tscn");
    private readonly CachedNode<Control> _highlightsRoot = new("Highlights");
    private readonly ParentWorldOwner _worldOwner = new();
    private readonly CachedResource<Texture2D> _star = new("res://Art/Player/Book/StarOutline.png");
    /// <summary>
    /// Current flash color for shiny birds, and the seconds left before _Process picks a new one.
    /// </summary>
    private Color _shinyColor;
    private float _shinyColorCooldown;
    public Control HighlightsRoot => _highlightsRoot.Get(this);
    private GameCoreState CoreState => _core.State(this);
    private WorldState State => _worldOwner.State(this);

    public override void _Ready()
    {
        // Clears children placed under the highlights root in the scene, so only instances created
        // by GetHighlight live there.
        HighlightsRoot.QueueFreeAllChildren();
    }


    public override void _Draw()
    {
        foreach (var spot in _birdHighlightSpots)
        {
            if (!spot.ScreenPosition.HasValue) continue;
            // The size rating plus 0.5 scales a 32-pixel base radius; for example, a rating of 1
            // gives 1.5 and a radius of 48 pixels.
            var rating = spot.Description.CalculateSizeRating() + .5f;
            var highlightColor = Colors.White;
            var controlColor = Colors.DarkBlue;
            var borderColor = Colors.Black;
            if (spot.ShouldHighlightAsShiny) highlightColor = _shinyColor;
            // The chained assignment sets alpha 0.5 on all three colors.
            highlightColor.A = borderColor.A = controlColor.A = .5f;
            var pixelSize = 32 * rating;
            DrawCircle(spot.ScreenPosition.Value, pixelSize, highlightColor);
            DrawArc(spot.ScreenPosition.Value, pixelSize, 0, Mathf.Tau, 1000, borderColor, 3);
            if (spot.ShouldHighlightAsLifer)
            {
                var stippleSize = new Vector2(pixelSize, pixelSize);
                // The star is a square whose side equals the circle's radius, centered on the bird
                // by offsetting half its size.
                DrawTextureRect(_star.GetOrLoad(), new Rect2(spot.ScreenPosition.Value - stippleSize / 2, stippleSize),
                    false, controlColor);
            }
        }
    }

    public override void _Process(double delta)
    {
        // Skips rating, pooling and redraw while the overlay is hidden.
        if (!IsVisibleInTree()) return;
        var save = CoreState.SerializedState.SaveFile;
        var inventory = save.Inventory;
        var viewport = CoreState.SerializedState.Settings.ViewportScaleVector();
        var birdsOnScreen = State.RateBirdsInView(GetRect(), save, viewport);
        List<IHighlightSpot> otherPeoples = [];
        // The bird list is rebuilt from scratch each frame; without the Birding upgrade it stays
        // empty and _Draw paints nothing.
        _birdHighlightSpots.Clear();

        if (inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.Birding))
        {
            foreach (var bird in birdsOnScreen)
            {
                var spot = new BirdHighlightSpot(bird);
                if (bird.Description.IsShiny && inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.ShinyDetector))
                    spot = spot with { ShouldHighlightAsShiny = true };
                if (!bird.Description.HasAtLeastOneEntryInGuidebook &&
                    inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.Lifer))
                    spot = spot with { ShouldHighlightAsLifer = true };
                // A null projection keeps the spot in the list, but _Draw skips it.
                spot = spot with { ScreenPosition = State.WorldToScreenPosition(spot.GlobalPosition, viewport) };
                _birdHighlightSpots.Add(spot);
            }
        }

        if (inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.PeoplePower))
        {
            foreach (var player in State.PlayerList.AllPlayers())
            {
                if (player.IsLocalPlayer) continue;
                var spot = new PlayerHighlightSpot(player);
                // Players without line of sight to the camera get no highlight.
                if (!State.HasLineOfSightToCamera(spot.GlobalPosition)) continue;
                otherPeoples.Add(spot);
            }
        }

        _shinyColorCooldown -= (float)delta;
        // Once the cooldown goes negative a new color is drawn; with a 0.2 second reset this
        // happens about five times per second.
        if (_shinyColorCooldown < 0)
        {
            _shinyColorCooldown = .2f;
            _shinyColor = Global.DirtyRandom.RandomBrightColor();
        }

        // Loops to the larger of the player count and the pool size so that leftover pooled nodes
        // get hidden; for example, 2 players and 5 cached nodes show nodes 0 and 1 and hide nodes
        // 2 to 4.
        for (var id = 0; id < Math.Max(otherPeoples.Count, _highlightCache.Count); id++)
        {
            var highlight = GetHighlight(id);
            if (!otherPeoples.IsValidIndex(id))
            {
                highlight.Visible = false;
                continue;
            }

            var spot = otherPeoples[id];
            var screenPosition = State.WorldToScreenPosition(spot.GlobalPosition, viewport);
            if (!screenPosition.HasValue)
            {
                highlight.Visible = false;
                continue;
            }

            // Order matters: BasicInitialize sets half opacity and InitializeAsNormal shows the
            // circle, then InitializeAsPlayer restores full opacity, tints the circle and shows
            // the face.
            highlight.BasicInitialize(screenPosition.Value);
            highlight.InitializeAsNormal();
            if (spot is PlayerHighlightSpot player)
                highlight.InitializeAsPlayer(player.Cosmetics);
            else highlight.Visible = false;
        }

        // Requests _Draw so the bird circles reflect this frame's list.
        QueueRedraw();
    }

    private BinocularsHighlight GetHighlight(int index)
    {
        // Returns the cached node for the index, or instantiates the prefab, caches it and parents
        // it under the highlights root.
        if (_highlightCache.TryGetValue(index, out var c)) return c;
        var instance = _highlightPrefab.LoadAndInstantiate();
        _highlightCache[index] = instance;
        HighlightsRoot.AddChild(instance);
        return instance;
    }

    public override void SetupWithItem(ClientItem item)
    {
    }

    public readonly partial struct BirdHighlightSpot(BirdDescriptionWrapper bird) : IHighlightSpot
    {
        /// <summary>
        /// These flags are set through with-expressions in _Process and default to false;
        /// ScreenPosition defaults to null.
        /// </summary>
        public bool ShouldHighlightAsLifer { get; init; }
        public bool ShouldHighlightAsShiny { get; init; }
        public Vector2? ScreenPosition { get; init; }
    }

    public struct PlayerHighlightSpot(PlayerController player) : IHighlightSpot
    {
        /// <summary>
        /// The player's nameplate locator is the world point that gets projected to the screen.
        /// </summary>
        public Vector3 GlobalPosition => player.NameplateLocatorPosition;
        public CosmeticsStructure Cosmetics => player.CurrentVisibleCosmetics;
    }

    public interface IHighlightSpot
    {
        Vector3 GlobalPosition { get; }
    }
}
