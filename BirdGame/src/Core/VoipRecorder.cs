/*
 * Captures the local microphone through the Steam wrapper and sends compressed voice to each valid
 * player when the chosen voice mode allows it. Recording starts in _Ready and stops in _ExitTree.
 * _Process samples the push-to-talk action every frame, and _PhysicsProcess reads those flags,
 * publishes the manual-recording result to the shared core state, then pulls and sends a buffer. A
 * captured buffer is first stored locally, and only sent as P2P packets while in a lobby,
 * connected and with a world state.
 */
using BirdGame.Player;
using Godot;
using GodotSteam;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class VoipRecorder : Node
{
    private bool _isPushToTalkPressed;
    /// <summary>
    /// Flips on each fresh press of push-to-talk; it only matters in PushToToggle mode.
    /// </summary>
    private bool _isVoiceToggled;
    private readonly ParentCore _parentCore = new();
    private GameCoreState CoreState => _parentCore.State(this);

    public override void _Ready()
    {
        SteamWrapper.Instance.InitSteam();
        SteamWrapper.Instance.StartVoiceRecording();
    }

    public override void _ExitTree()
    {
        SteamWrapper.Instance.StopVoiceRecording();
    }

    public override void _Process(double delta)
    {
        // Sampled per frame so presses between physics ticks are not missed.
        _isPushToTalkPressed = CoreState.Input.Raw.IsActionPressed(StringNameCache.PushToTalk);
        if (CoreState.Input.Raw.IsActionJustPressed(StringNameCache.PushToTalk))
        {
            _isVoiceToggled = !_isVoiceToggled;
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        var voiceMode = CoreState.SerializedState.Settings.VoiceMode;
        var isVoiceRecording =
            (voiceMode == BirdGameData.Serialization.VoiceMode.PushToTalk && _isPushToTalkPressed) ||
            (voiceMode == BirdGameData.Serialization.VoiceMode.PushToToggle && _isVoiceToggled);
        if (voiceMode == BirdGameData.Serialization.VoiceMode.Deafen)
        {
            isVoiceRecording = false;
        }
        // Published before the Deafen return so the flag is cleared while deafened.
        CoreState.Voice.IsManuallyRecording = isVoiceRecording;

        if (voiceMode == BirdGameData.Serialization.VoiceMode.Deafen)
        {
            return;
        }

        // AlwaysOn records regardless of key state, while a lobby with voice chat disabled
        // overrides every mode.
        var allowVoiceRecording = voiceMode == BirdGameData.Serialization.VoiceMode.AlwaysOn || isVoiceRecording;
        // A null world state or lobby settings leaves recording allowed.
        if (CoreState.WorldState?.LobbySettings is { EnableVoiceChat: false })
        {
            allowVoiceRecording = false;
        }

        if (allowVoiceRecording)
        {
            LocallyRecordAndCompressVoice();
        }
    }

    private void LocallyRecordAndCompressVoice()
    {
        // A null buffer means there is no voice data to send this tick.
        var compressedVoiceBuffer = SteamWrapper.Instance.GetVoice(CoreState.Debug.LogVoice);

        // compressedVoiceBuffer is null if there is no voice data to send.
        if (compressedVoiceBuffer == null)
        {
            return;
        }

        SendVoiceData(compressedVoiceBuffer);
    }

    /// <summary>
    /// Local recording happens before the lobby and connection checks, so it still runs when
    /// nothing is sent.
    /// </summary>
    private void SendVoiceData(byte[] compressedVoiceBuffer)
    {
        // Record local voice.
        CoreState.Voice.RecordLocalVoice(compressedVoiceBuffer);

        // If the player is not in a lobby, don't send voice data.
        if (!CoreState.CurrentSteamLobbyId.HasValue)
        {
            return;
        }

        // If the player is not connected, don't send voice data.
        if (Multiplayer.GetUniqueIdSafe() is not { } uniqueId)
        {
            return;
        }

        // Increment the pending voice sample count (only when connection debug UI is enabled)
        if (CoreState.Debug.ShowConnection)
        {
            CoreState.Voice.AddPendingSampleCount(uniqueId, compressedVoiceBuffer.Length);
        }

        if (CoreState.WorldState == null)
        {
            return;
        }

        foreach (var player in CoreState.WorldState.PlayerList.AllPlayers())
        {
            if (!player.IsValid())
            {
                continue;
            }

            // Unreliable no-delay sending drops lost voice packets rather than resending stale
            // audio.
            SteamWrapper.Instance.SendP2PPacket(player.SteamId, compressedVoiceBuffer, Steam.P2PSend.UnreliableNoDelay, uniqueId);
        }
    }
}
