/*
 * Turns mouse input into drag notifications: pressing any mouse button while the pointer is over
 * the control starts a drag, and each frame of dragging raises Dragged with the last mouse screen
 * velocity.
 */
using System;
using Godot;

namespace BirdGame.Core;

public partial class DragSlider : Control
{
    private bool _isDragging = false;
    private bool _isHovered = false;

    public override void _Ready()
    {
        MouseEntered += OnMouseEntered;
        MouseExited += OnMouseExited;
    }

    private void OnMouseEntered()
    {
        _isHovered = true;
    }

    private void OnMouseExited()
    {
        _isHovered = false;
    }

    public event Action<Vector2> Dragged;
    public event Action Released;

    public override void _Input(InputEvent inputEvent)
    {
        if (inputEvent is InputEventMouseButton mouseButtonEvent)
        {
            if (_isHovered && mouseButtonEvent.Pressed)
            {
                _isDragging = true;
            }

            // Any button release ends the drag, even one with no drag started here, so Released
            // can fire without any prior Dragged.
            if (!mouseButtonEvent.Pressed)
            {
                _isDragging = false;
                this.Released?.Invoke();
            }
        }
    }

    public override void _Process(double delta)
    {
        if (_isDragging)
        {
            this.Dragged?.Invoke(Input.GetLastMouseScreenVelocity());
        }
    }
}
