/*
 * Checks the microphone test in the options: its status text before and while push-to-talk is
 * held, and the test button switching the capture bus send between Null and Master.
 */
using BirdGame.Core;
using BirdGame.UI;
using Godot;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class VoiceTests
{
    [Fact]
    public void TheMicTestLoopsTheMicrophoneBackAndSaysWhatItHears()
    {
        using var run = new GameRun();
        // The game's scene holds the voice recorder.
        run.Core.AddChild(new VoipRecorder());
        run.Click("/root/GameCore/MainMenuScreen/Buttons/Options");
        // The audio tab's panel makes the mic test.
        var tester = new SettingsMenuItemMicrophoneTester { Name = "MicTest" };
        run.Node<Node>("/root/GameCore/PopupContainer/PopupRoot/PauseMenu").AddChild(tester);
        run.Step();
        var status = tester.GetNode<Label>("Box/Label");
        // The bus index is looked up by the name of the tester's own CaptureBus.
        var captureBus = AudioServer.GetBusIndex(tester.GetNode<CaptureBus>("VoipPlaybackRaw/CaptureBus").BusName);

        Assert.Equal("settings.audio.voice_test.press_push_to_talk", status.Text);
        Input.ParseInputEvent(new InputEventAction { Action = "push_to_talk", Pressed = true, Strength = 1 });
        // Three frames let recording start and the status label update.
        run.Step(3);
        Assert.True(run.State.Voice.IsManuallyRecording);
        Assert.Equal("settings.audio.voice_test.no_sound_detected", status.Text);
        Input.ParseInputEvent(new InputEventAction { Action = "push_to_talk", Pressed = false });
        run.Step(2);
        Assert.False(run.State.Voice.IsManuallyRecording);

        // A send of Null means the microphone is not looped back before the test starts.
        Assert.Equal("Null", AudioServer.GetBusSend(captureBus).ToString());
        // Each click of the test button toggles the loopback, checked after each.
        run.Click(tester.GetNode<Button>("TestButton").GetPath());
        Assert.Equal("Master", AudioServer.GetBusSend(captureBus).ToString());
        run.Click(tester.GetNode<Button>("TestButton").GetPath());
        Assert.Equal("Null", AudioServer.GetBusSend(captureBus).ToString());
    }
}
