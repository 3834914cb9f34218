/*
 * Chat is relayed purely through events. SendMessage and HostSendAnnouncement raise request events
 * for a subscriber to transmit, while InvokeChatMessageReceived and AnnounceLocally raise receive
 * events for display, so no message is stored here.
 */
using System;

namespace BirdGame.Core;

public class TextChat {
    public event Action<bool> TypingStateChanged;
    private bool _isTypingInChatUnderlying;
    public bool IsTypingInChat {
        get => _isTypingInChatUnderlying;
        set {
            // The event fires only on an actual change, so setting true twice in a row raises
            // TypingStateChanged once.
            if (value is var newValue && newValue != _isTypingInChatUnderlying) {
                _isTypingInChatUnderlying = newValue;
                TypingStateChanged?.Invoke(_isTypingInChatUnderlying);
            }
        }
    }

    public event Action<string> ChatAnnouncementReceived;
    public event Action<int, string> ChatMessageReceived;
    public void InvokeChatMessageReceived(int senderPeer, string message) {
        ChatMessageReceived?.Invoke(senderPeer, message);
    }

    public event Action<string> ChatMessageSendRequested;
    public event Action<string> HostChatAnnouncementSendRequested;

    public void SendMessage(string text) {
        ChatMessageSendRequested?.Invoke(text);
    }

    public void HostSendAnnouncement(string text) {
        HostChatAnnouncementSendRequested?.Invoke(text);
    }

    /// <summary>
    /// Unlike HostSendAnnouncement, nothing is sent out; only local listeners see the text.
    /// </summary>
    public void AnnounceLocally(string text) {
        ChatAnnouncementReceived?.Invoke(text);
    }
}
