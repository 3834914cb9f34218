/*
 * Shows how much film is left as "remaining / capacity" and refreshes whenever the save file's
 * film or inventory raises a change event. _Ready subscribes to those events and stores a closure
 * that undoes every subscription, which _ExitTree runs. One shared sequence tween, advanced each
 * frame in _Process, plays a hop-and-tilt after a photo is taken or a sideways shake with an
 * orange flash after a failed one. Each handler clears the tween first, so animations never stack.
 * Every animation offset is measured from the position captured in _Ready.
 */
using System;
using BirdGame.Core;
using BirdGameData.Serialization;
using ExTween;
using Godot;
using JetBrains.Annotations;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.UI;

[UsedImplicitly]
public partial class FilmCounterDisplay : RichTextLabel
{

    readonly SequenceTween _tween = new();

    readonly ParentWorldOwner _worldOwner = new();
    private WorldState State => _worldOwner.State(this);
    
    readonly ParentCore _core = new();
    private GameCoreState CoreState => _core.State(this);

    Action? _onDestroy;

    /// <summary>
    /// Captured once in _Ready. Each animation ends back at this point, so an interrupted tween
    /// cannot leave the label drifted.
    /// </summary>
    Vector2 _startingPosition;
    
    public override void _Ready()
    {
        _startingPosition = Position;
        UpdateText();
        CoreState.SerializedState.SaveFile.Film.PhotoTaken += OnPhotoTaken;
        CoreState.SerializedState.SaveFile.Film.PhotoTakeFailed += OnFailed;
        
        CoreState.SerializedState.SaveFile.Film.PhotosChanged += OnPhotosChanged;
        CoreState.SerializedState.SaveFile.Inventory.InventoryChanged += OnInventoryChange;

        // The detach logic is kept in one closure, so _ExitTree can remove exactly the four
        // handlers attached above.
        _onDestroy += () =>
        {
            CoreState.SerializedState.SaveFile.Film.PhotoTaken -= OnPhotoTaken;
            CoreState.SerializedState.SaveFile.Film.PhotoTakeFailed -= OnFailed;
            CoreState.SerializedState.SaveFile.Film.PhotosChanged -= OnPhotosChanged;
            CoreState.SerializedState.SaveFile.Inventory.InventoryChanged -= OnInventoryChange;
        };
    }

    private void OnInventoryChange()
    {
        LocalClient.Print("Inventory chaged");
        UpdateText();
    }

    public override void _ExitTree()
    {
        _onDestroy?.Invoke();
    }

    public void OnPhotosChanged()
    {
        UpdateText();
    }
    public override void _Process(double delta)
    {
        // The frame delta arrives as a double, but the tween library advances in float seconds.
        _tween.UpdateAndClearIfDone((float)delta);
    }
    
    private void OnPhotoTaken(Photograph photograph)
    {
        UpdateText();
        
        // This drops any shake or hop still running. The new tweens start from the current
        // Position and Rotation, and they still finish at the resting values.
        _tween.Clear();
        
        // Centering the pivot makes the tilt swing around the label's middle rather than its
        // corner.
        PivotOffset = Size/2;

        TweenableVector2 pos = new (() => Position, x => Position = x);
        TweenableFloat rot = new (() => Rotation, x => Rotation = x);
        const float resetTime = 0.15f;

        TweenableColor color = new(GetColor, SetColor)
        {
            Value = Colors.White
        };

        // The hop has two phases. First it rises by a quarter of the height in 0.05s while tilting
        // pi/16 to a random side. Then it settles back over 0.15s. For example, with Size.Y 40 the
        // label rises 10px.
        _tween.Add(new MultiplexTween().Add(
            pos.TweenTo(_startingPosition - new Vector2(0, Size.Y/4), 0.05f, Ease.QuadFastSlow)
            ).Add(
            rot.TweenTo((Mathf.Pi/16) * Global.DirtyRandom.NextSign(), 0.05f, Ease.QuadFastSlow)
            )
        ).Add(new MultiplexTween().Add(
                pos.TweenTo(_startingPosition, resetTime, Ease.QuadSlowFast)
            ).Add(
                rot.TweenTo(0, resetTime, Ease.Linear)
            )
        );
    }

    private void OnFailed()
    {
        
        _tween.Clear();
        TweenableVector2 pos = new (() => Position, x => Position = x);
        const float time = 0.05f;
        TweenableColor color = new(GetColor, SetColor);

        TweenableFloat rot = new (() => Rotation, x => Rotation = x);
        // Rotation snaps to 0 right away, so a failure that interrupts a hop does not leave the
        // label tilted.
        rot.Value = 0;
        
        // The shake and the color flash run in parallel. Both take 0.25s: five 0.05s moves,
        // against 0.05s to orange, a 0.15s hold and 0.05s back.
        _tween.Add(new MultiplexTween().Add(
                new SequenceTween()
                    .Add(pos.TweenTo(_startingPosition + new Vector2(10,0), time, Ease.QuadSlowFast))
                    .Add(pos.TweenTo(_startingPosition + new Vector2(-10,0), time, Ease.QuadSlowFast))
                    .Add(pos.TweenTo(_startingPosition + new Vector2(5,0), time, Ease.QuadSlowFast))
                    .Add(pos.TweenTo(_startingPosition + new Vector2(5,0), time, Ease.QuadSlowFast))
                    .Add(pos.TweenTo(_startingPosition, time, Ease.QuadSlowFast))
                    
            ).Add(
                new SequenceTween()
                    .Add(color.TweenTo(new Color(1, 0.5f, 0.25f, 1), time, Ease.Linear))
                    .Add(new WaitSecondsTween(time*3))
                    .Add(color.TweenTo(Colors.White, time, Ease.Linear))
            )
        );
        
    }


    private void UpdateText()
    {
        var state = CoreState.SerializedState.SaveFile.Film;
        var capacity = CoreState.SerializedState.SaveFile.FilmCapacity();
        // Example: with a capacity of 24 and 3 photos, the label reads "21 / 24".
        Text = $"{capacity - state.PhotoCount()} / {capacity}";
        
        // The new text may resize the label, so the pivot is re-centered.
        PivotOffset = Size/2;
    }

    private void SetColor(Color color)
    {
        // The color tweens work by overriding this theme color on the label.
        AddThemeColorOverride("default_color", color);
    }
    
    private Color GetColor()
    {
        return GetThemeColor("default_color");
    }
}
