/*
 * Shows the star total next to a star icon and eases the shown number toward the real total. Each
 * frame it recomputes the total. When the total changes, it restarts a quarter-second linear
 * tween, and it rewrites the label text only while that tween is running.
 */
using System.Diagnostics.CodeAnalysis;
using BirdGame.Core;
using BirdGameData.Serialization;
using ExTween;
using Godot;

namespace BirdGame.UI;

[ScriptPath("res://Scripts/UI/StarWalletUi.cs")]
public partial class StarWalletUi : RichTextLabel
{
    private readonly ParentCore _core = new();
    private readonly ParentWorldOwner _worldOwner = new();
    private readonly TweenableInt _displayedStarCount = new();
    private readonly SequenceTween _tween = new();

    private int _savedStarCount;
    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);

    public override void _Ready()
    {
        UpdateText();
    }

    public override void _Process(double delta)
    {
        int newStarCount = CalculateStarCount();
        // This compares against the last target, not the displayed number, so a new tween starts
        // only when the real total moves. Clearing first drops any half-finished tween so two
        // never run together.
        if (newStarCount != _savedStarCount)
        {
            _tween.Clear();
            _tween.Add(_displayedStarCount.TweenTo(newStarCount, .25f, Ease.Linear));
            _savedStarCount = newStarCount;
        }

        // This is read before the update so that the frame in which the tween finishes still
        // writes the final number. For example, when moving from 10 to 14, that last frame shows
        // 14.
        bool wasNotDone = !_tween.IsDone();
        _tween.UpdateAndClearIfDone((float)delta);

        if (wasNotDone)
        {
            UpdateText();
        }
    }

    private void UpdateText()
    {
        Text = $"{_displayedStarCount.Value}[img=26]res://Art/Player/Book/StarWithOutline.png[/img]";
    }

    private int CalculateStarCount()
    {
        // In global mode the wallet sums the stars of every player; otherwise it shows only the
        // local player's stars.
        if (State.LobbySettings.BiomeProgressionMode == BiomeProgressionMode.GLOBAL)
        {
            return State.PlayerList.GetTotalStarsOfAllPlayers();
        }

        return State.PlayerList.GetTotalStarsOfPlayer(State.LocalPlayerState.PlayerId);
    }
}
