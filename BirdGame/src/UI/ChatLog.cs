/*
 * Shows multiplayer text chat in a rich text label by subscribing to the world state's chat
 * message, announcement and typing events and appending styled lines. Each appended line sets a
 * five-second cooldown that _Process counts down. The label fades out over its last 0.15 seconds.
 * While the player is typing, the label stays fully opaque and shows its background and scrollbar.
 */
using BirdGame.Core;
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using System;

namespace BirdGame.UI;

public partial class ChatLog : RichTextLabel {
    private const float FadeDuration = 0.15f;

    private readonly CachedNode<Control> _background = new("ChatLogBackground");
    private readonly ParentCore _core = new();
    private readonly CachedNode<AudioStreamPlayer> _newMessageSound = new("NewMessageSound");
    private readonly ParentWorldOwner _worldOwner = new();
    /// <summary>
    /// Seconds left before the log disappears; FinishMessage sets it to 5, and _Process clamps it
    /// at 0.
    /// </summary>
    private float _cooldown = 0;

    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);

    public override void _Ready() {
        Clear();
        State.TextChat.ChatMessageReceived += OnChatMessage;
        State.TextChat.ChatAnnouncementReceived += OnChatAnnouncement;
        State.TextChat.TypingStateChanged += OnTypingStatusChanged;
        ScrollActive = false;
        ScrollFollowing = false;
        _background.Get(this).Visible = false;
    }

    public override void _Process(double delta) {
        if (State.TextChat.IsTypingInChat) {
            Modulate = Colors.White;
            return;
        }

        _cooldown -= (float)delta;
        if (_cooldown < FadeDuration) {
            var fade = Colors.White;
            // For example, a cooldown of 0.075 gives alpha 0.5, and a cooldown of zero or less
            // gives alpha 0.
            fade.A = MathF.Max(0, _cooldown / FadeDuration);
            Modulate = fade;
        } else {
            Modulate = Colors.White;
        }

        if (_cooldown < 0)
            _cooldown = 0;
    }

    private void OnTypingStatusChanged(bool isTyping) {
        // If the fade has already begun, zeroing the cooldown hides the log as soon as typing ends
        // instead of letting the fade finish.
        if (_cooldown <= FadeDuration)
            _cooldown = 0;

        _background.Get(this).Visible = isTyping;

        if (!isTyping) {
            _background.Get(this).Visible = false;
            ScrollToLastLine();
            ScrollActive = false;
            return;
        }

        _background.Get(this).Visible = true;
        var scroll = GetVScrollBar();
        // The scrollbar appears only when the content is taller than the label.
        scroll.Visible = GetContentHeight() > Size.Y;
        ScrollActive = true;
    }

    private void OnChatMessage(int senderPeer, string messageContent) {
        var playerName = State.PlayerList.GetNameOfPeer(senderPeer);
        var senderPlayer = State.PlayerList.GetPlayerById(senderPeer);
        var cosmeticsColor = Colors.White;
        var contrastingColor = Colors.Black;
        if (senderPlayer != null) {
            cosmeticsColor = senderPlayer.CurrentVisibleCosmetics.BodyColor;
            // The outline contrasts with the body color: luminance above 0.5 gets a black outline,
            // otherwise white.
            contrastingColor = cosmeticsColor.Luminance > 0.5f ? Colors.Black : Colors.White;
        }

        if (senderPeer == Multiplayer.GetUniqueIdSafe())
            playerName = CoreState.TranslatedFromId(
                LocalizationTableIds.StringStringTable_System_Keywords_You);

        _newMessageSound.Get(this).Play();

        PushColor(cosmeticsColor);
        PushOutlineSize(5);
        PushOutlineColor(contrastingColor);

        AddText($"[{playerName}]: ");
        // These three pops close the color, outline size and outline color, so only the name
        // prefix is styled.
        Pop();
        Pop();
        Pop();

        // Only the message body is filtered, not the player name.
        messageContent = CoreState.ProfanityFilter.FilterProfanity(messageContent);
        AddText(messageContent);

        FinishMessage();
    }

    private void FinishMessage() {
        Newline();
        ScrollToLastLine();
        // The scrollbar stays hidden outside typing; OnTypingStatusChanged decides whether to show
        // it.
        GetVScrollBar().Visible = false;
        _cooldown = 5f;
    }

    private void OnChatAnnouncement(string message) {
        PushColor(Colors.Chartreuse);
        AddText(message);
        Pop();
        FinishMessage();
    }

    private void ScrollToLastLine() {
        ScrollToLine(GetLineCount());
    }
}
