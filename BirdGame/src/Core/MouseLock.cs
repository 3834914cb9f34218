using System.Collections.Generic;
using Godot;

namespace BirdGame.Core;

/// <summary>
/// Decides whether the mouse is free. It is free while something asked for it (FreeMouse, undone
/// by the next LockMouse whoever asked) or while any named token is held (e.g. the loading
/// screen); otherwise the mouse takes the bottom-level mode, which the player sets to captured
/// while in game.
/// </summary>
public class MouseLock
{
    private readonly HashSet<string> _freeMouseTokens = new();
    private Input.MouseModeEnum _bottomLevelSetting = Input.MouseModeEnum.Visible;
    private bool _isFreeRequested;

    public Input.MouseModeEnum BottomLevelSetting
    {
        get => _bottomLevelSetting;
        set
        {
            _bottomLevelSetting = value;
            Apply();
        }
    }

    public bool IsMouseFree => _isFreeRequested || _freeMouseTokens.Count > 0;

    public void FreeMouse()
    {
        _isFreeRequested = true;
        Apply();
    }

    public void LockMouse()
    {
        _isFreeRequested = false;
        Apply();
    }

    public void RequestMouseLock(bool shouldLock)
    {
        if (shouldLock)
        {
            LockMouse();
        }
        else
        {
            FreeMouse();
        }
    }

    public void AddFreeMouseToken(string token)
    {
        _freeMouseTokens.Add(token);
        Apply();
    }

    public void RemoveFreeMouseToken(string token)
    {
        _freeMouseTokens.Remove(token);
        Apply();
    }

    private void Apply()
    {
        Input.MouseMode = IsMouseFree ? Input.MouseModeEnum.Visible : _bottomLevelSetting;
    }
}
