/*
 * Lets the player hear their own microphone and watch its level from the settings menu. On ready,
 * the playback node gets a generator stream and is set up in loopback mode, while the capture bus
 * starts on the null bus so nothing is heard. The test button moves the capture bus between the
 * master and null buses and swaps the button's translated text. Each physics tick redraws the peak
 * and average meters and refreshes the status label from the same bus levels and the voice
 * settings.
 */
using BirdGame.Core;
using BirdGame.Player;
using BirdGameData;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using System;

namespace BirdGame.UI;

public partial class SettingsMenuItemMicrophoneTester : Control
{
    /// <summary>
    /// True while the capture bus is sent to the master bus; the button handler reads it to flip
    /// the state.
    /// </summary>
    private bool _isLoopingBack;

    private readonly CachedNode<CaptureBus> _captureBus = "VoipPlaybackRaw/CaptureBus";
    private readonly ParentCore _core = new();

    private GameCoreState CoreState
    {
        get => _core.State(this);
    }

    private readonly CachedNode<Label> _label = "Box/Label";
    private Label Label => _label.Get(this);

    private readonly CachedNode<Control> _box = "Box";
    private Control Box => _box.Get(this);

    private readonly CachedNode<Button> _testButton = "TestButton";
    private Button TestButton => _testButton.Get(this);

    private readonly CachedNode<VoipPlayback> _voipPlayback = "VoipPlaybackRaw";
    private VoipPlayback VoipPlayback => _voipPlayback.Get(this);

    private CaptureBus CaptureBus => _captureBus.Get(this);

    private StringName _oldBus;

    public override void _Ready()
    {
        VoipPlayback.Stream = PlayerController.CreateVoipPlaybackGenerator();
        VoipPlayback.IsLoopback = true;
        VoipPlayback.Setup();
        // Starts in the off state, so the test stays silent and the button shows its start text
        // until pressed.
        SetLoopback(false);
        TestButton.Pressed += OnTestButtonPressed;
    }

    private void OnTestButtonPressed()
    {
        SetLoopback(!_isLoopingBack);
    }

    private void SetLoopback(bool shouldLoopback)
    {
        _isLoopingBack = shouldLoopback;
        if (shouldLoopback)
        {
            TestButton.Text = CoreState.TranslatedFromId(LocalizationTableIds._WelteVikStrings_BirdGame_Godot_Scripts_UI_SettingsMenuItem_Microphone_TestButton_StopText_Gen);
            CaptureBus.SendBusTo(StringNameCache.BusMaster);
        }
        else
        {
            TestButton.Text = CoreState.TranslatedFromId(LocalizationTableIds._WelteVikStrings_BirdGame_Godot_Scripts_UI_SettingsMenuItem_Microphone_TestButton_StartText_Gen);
            CaptureBus.SendBusTo(StringNameCache.BusNull);
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        // Redrawing every physics tick keeps the meters in step with the live levels read in
        // _Draw.
        QueueRedraw();
        Label.Text = GetStatus();
    }

    private string GetStatus()
    {
        var peak = CaptureBus.PeakVolume;
        bool isPushModeNotRecording = CoreState.SerializedState.Settings.VoiceMode is VoiceMode.PushToTalk or VoiceMode.PushToMute && !CoreState.Voice.IsManuallyRecording;
        // Checked first, so a disabled voice mode wins over any level reading.
        if (CoreState.SerializedState.Settings.VoiceMode == VoiceMode.NotRecording)
        {
            return CoreState.Translated("settings.audio.voice_test.voice_not_recording");
        }
        // Only an exact zero peak counts as silence, and any sound clears the label; in a push
        // mode with no manual recording, the player is told to press the key.
        if (peak == 0)
        {
            if (isPushModeNotRecording)
            {
                return CoreState.Translated("settings.audio.voice_test.press_push_to_talk");
            }
            return CoreState.Translated("settings.audio.voice_test.no_sound_detected");
        }

        return string.Empty;
    }

    public override void _Draw()
    {
        var boxRect = Box.GetRect();
        DrawRect(boxRect, Colors.DarkSlateGray, true);

        // Scales the levels so quiet input still shows; a peak of 0.1 fills half the width, and
        // anything at or above 0.2 is clamped to the full width.
        float multiplyer = 5;

        // Inset by 2 pixels on each side so the background shows as a border.
        var peakRect = boxRect.Grow(-2);
        peakRect.Size = new(peakRect.Size.X * Math.Min(CaptureBus.PeakVolume * multiplyer, 1), peakRect.Size.Y);
        DrawRect(peakRect, Colors.LightBlue, true);

        // Drawn after the peak bar, so the darker average sits on top of it.
        var averageRect = boxRect.Grow(-2);
        averageRect.Size = new(averageRect.Size.X * Math.Min(CaptureBus.AverageVolume * multiplyer, 1), averageRect.Size.Y);
        DrawRect(averageRect, Colors.DarkCyan, true);
    }
}
