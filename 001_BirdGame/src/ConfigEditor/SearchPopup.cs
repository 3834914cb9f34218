using System;
using BirdGame.UI;

namespace BirdGame.ConfigEditor;

/// <summary>
/// A popup of the config editor that lets the user pick one value, starting from the current one.
/// Choosing a value raises ValueChosen and closes the popup.
/// </summary>
public abstract partial class SearchPopup<T> : PopupController
{
    public event Action<T>? ValueChosen;

    /// <summary>
    /// Call right after opening; a missing starting value starts from the empty value.
    /// </summary>
    public void Initialize(T? startingValue)
    {
        OnInitialize(startingValue ?? GetEmptyValue());
    }

    protected void Choose(T value)
    {
        ValueChosen?.Invoke(value);
        ClosePopup();
    }

    protected abstract void OnInitialize(T startingValue);

    /// <summary>
    /// The value that stands for "nothing chosen".
    /// </summary>
    protected abstract T GetEmptyValue();
}
