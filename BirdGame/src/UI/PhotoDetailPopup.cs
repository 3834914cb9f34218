/*
 * Popup that shows one photograph on a polaroid with its score, and lets the player save it to
 * Steam or copy it. Initialize queues an entry tween and fills the value label, and AfterProcess
 * advances that tween every frame. The button handlers are hooked up when the popup opens. Both
 * handlers send telemetry and try to earn the screenshot achievement.
 */
using System.Collections.Generic;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using Control = Godot.Control;

namespace BirdGame.UI;

public partial class PhotoDetailPopup : PopupController
{
    private readonly CachedNode<Button> _copyButton = new("VStack/Stack/CopyButton");
    private readonly CachedNode<Polaroid> _polaroid = new("VStack/PolaroidContainer/Polaroid");
    private readonly CachedNode<Button> _saveButton = new("VStack/Stack/SaveButton");
    private readonly CachedNode<Label> _valueLabel = new("VStack/ValueLabel");
    private readonly SequenceTween _tween = new();

    private Polaroid Polaroid => _polaroid.Get(this);

    public void Initialize(Photograph photograph, Rect2 startingRect)
    {
        // The polaroid stays hidden until the tween's first step, so it does not show at its final
        // place before the grow animation.
        Polaroid.Visible = false;
        var globalRectTweenable = Polaroid.TweenableGlobalRect();
        _tween.Add(new CallbackTween(() =>
        {
            Polaroid.Visible = true;
        })).Add(new DynamicTween(() =>
        {
            // Takes the polaroid's rect at the moment this lambda runs as the goal, snaps the
            // polaroid to startingRect, then tweens it back to the goal over 0.1 seconds.
            var goalRect = globalRectTweenable.Value;
            globalRectTweenable.Value = startingRect;
            return new SequenceTween().Add(globalRectTweenable.TweenTo(goalRect, .1f, Ease.QuadFastSlow));
        }));
        Polaroid.SetPhotograph(photograph);

        var scoredPhoto = new ScoredPhoto(photograph);
        var totalScore = scoredPhoto.TotalScore();
        var specialBirdDescriptors = new List<TranslatedString>();
        // Only lifer birds add a descriptor; other qualifying birds add nothing to the label.
        foreach (var birdDescription in photograph.AllQualifyingBirds())
        {
            if (birdDescription.Description.IsLifer)
            {
                specialBirdDescriptors.Add(CoreState.Translated("photo_detail.is_lifer", birdDescription.BirdSpecies.BirdNameLocalized));
            }
        }

        var suffix = string.Empty;
        if (specialBirdDescriptors.Count > 0)
        {
            // With two lifers the suffix looks like " (A, B)". With none it stays empty and the
            // label shows only the score.
            suffix = $" ({string.Join(", ", specialBirdDescriptors)})";
        }

        _valueLabel.Get(this).Text = CoreState.Translated("photo_detail.photo_value", totalScore + suffix);
    }

    protected override void OnPopupOpened()
    {
        // Copying is offered only when the OS name is macOS or Windows; on any other system the
        // button is hidden.
        _copyButton.Get(this).Visible = OS.GetName() is "macOS" or "Windows";
        _copyButton.Get(this).Pressed += OnCopyButtonPressed;
        _saveButton.Get(this).Pressed += OnSaveButtonPressed;
    }

    private void OnSaveButtonPressed()
    {
        CoreState.Telemetry.Send(new TelemetryEventButtonPressed { Description = "save_photo_to_steam" });
        SteamWrapper.Instance.SaveScreenshot(Polaroid.Photograph.Image);
        CoreState.Achievements.TryEarn(WelteVik.Generated.AchievementEnum.EarnScreenshot);
    }

    private void OnCopyButtonPressed()
    {
        CoreState.Telemetry.Send(new TelemetryEventButtonPressed { Description = "copy_photo_to_clipboard" });
        Polaroid.Photograph.CopyToClipboard();
        CoreState.Achievements.TryEarn(WelteVik.Generated.AchievementEnum.EarnScreenshot);
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
        // Delta is narrowed to float for the tween, and the sequence is cleared once it finishes.
        _tween.UpdateAndClearIfDone((float)delta);
    }

    public override Control GetDefaultFocusNode()
    {
        return GetFirstButton();
    }
}
