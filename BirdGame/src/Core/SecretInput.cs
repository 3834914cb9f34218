/*
 * Holds input states keyed by action name and answers queries shaped like Godot's Input API, so
 * callers can read injected input instead of real devices. SetStrengthOfAction writes entries, and
 * an action that was never set reads as a default InputButtonState. Mouse velocity is kept apart
 * and returned exactly as last set.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace BirdGame.Core;

public class SecretInput
{
    private readonly Dictionary<string, InputButtonState> _table = new();

    public float GetActionStrength(StringName actionName)
    {
        return _table.GetValueOrDefault(actionName).Strength;
    }

    public bool IsActionPressed(StringName actionName)
    {
        return _table.GetValueOrDefault(actionName).IsPressed;
    }

    public bool IsActionJustPressed(StringName actionName)
    {
        return _table.GetValueOrDefault(actionName).WasJustPressed;
    }

    public bool IsActionJustReleased(StringName actionName)
    {
        return _table.GetValueOrDefault(actionName).WasJustReleased;
    }

    public Vector2 GetVector(StringName negativeX, StringName positiveX, StringName negativeY, StringName positiveY)
    {
        float left = GetActionStrength(negativeX);
        float right = GetActionStrength(positiveX);
        float up = GetActionStrength(negativeY);
        float down = GetActionStrength(positiveY);
        // No deadzone or length limit is applied, so full right and full down give (1, 1), longer
        // than 1; left 1 with right 0.5 gives x = -0.5.
        return new Vector2(right - left, down - up);
    }

    public void SetStrengthOfAction(StringName action, float newStrength, bool wasJustPressed)
    {
        String stringName = action.ToString();
        InputButtonState oldState = _table.GetValueOrDefault(stringName);
        // Because && binds tighter than ||, the flag becomes true on a just-pressed report with
        // positive strength and then stays true from the old state.
        bool heardPress = oldState.HeardPress || wasJustPressed && newStrength > 0;
        // The previous strength is carried along with the new one, so the stored state holds both
        // values.
        InputButtonState newState = new InputButtonState(oldState.Strength, newStrength, heardPress);
        _table[stringName] = newState;
    }

    private Vector2 _mouseVelocity;
    public void SetMouseVelocity(Vector2 mouseVelocity)
    {
        _mouseVelocity = mouseVelocity;
    }

    public Vector2 GetLastMouseVelocity()
    {
        return _mouseVelocity;
    }
}
