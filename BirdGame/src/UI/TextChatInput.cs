using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.UI;

[ScriptPath("res://Scripts/UI/TextChatInput.cs")]
public partial class TextChatInput : LineEdit
{
    // Due to a suspected godot bug, a call of TextChatInput._Input() is accidentally
    // send to a popup panel when it closes, causing an unwanted submit and reopening of the chat.
    // As a workaround, the input can only be submitted once every 250ms.
    private const long MinimumTimeBetweenSubmitsInMilliseconds = 250;

    private readonly ParentCore _core = new();
    private readonly ParentWorldOwner _worldOwner = new();
    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);
    
    private long _lastSubmitTimestamp;
    
    public override void _Ready()
    {
        TextSubmitted += OnSubmit;
        // Starting closed clears the typing flag and locks the mouse.
        Close();
    }

    public void OnSubmit(string text)
    {
        // Also throttles empty submits, since the timestamp is updated even when nothing is sent.
        if (TimeUtilities.TimeNowMilliseconds() - _lastSubmitTimestamp < MinimumTimeBetweenSubmitsInMilliseconds)
        {
            return;
        }
        
        // Blank or whitespace-only text closes the chat without sending a message.
        if (!string.IsNullOrWhiteSpace(text))
        {
            State.TextChat.SendMessage(text);
        }
        _lastSubmitTimestamp = TimeUtilities.TimeNowMilliseconds();
        Close();
    }

    public void Open()
    {
        // Guard keeps a second open request from re-grabbing focus or freeing the mouse again.
        if (!State.TextChat.IsTypingInChat)
        {
            Visible = true;
            State.TextChat.IsTypingInChat = true;
            GrabFocus(true);
            
            CoreState.MouseLock.FreeMouse();
        }
    }

    private void Close()
    {
        Visible = false;
        State.TextChat.IsTypingInChat = false;
        Text = string.Empty;
        
        CoreState.MouseLock.LockMouse();
    }

    public override void _Input(InputEvent inputEvent)
    {
        // Only reacts while typing so cancel presses reach other handlers otherwise.
        if (!State.TextChat.IsTypingInChat)
        {
            return;
        }

        if (inputEvent.IsActionPressed(StringNameCache.UiCancel, allowEcho: false, exactMatch: false))
        {
            Close();
            // Marking the cancel as handled stops the same press from also closing or opening
            // other UI.
            GetViewport().SetInputAsHandled();
        }
    }
}
