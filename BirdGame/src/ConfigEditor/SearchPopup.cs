using BirdGame.UI;

namespace BirdGame.ConfigEditor;

/// <summary>
/// A popup of the config editor that lets the user pick one value, starting from the current one.
/// </summary>
public abstract partial class SearchPopup<T> : PopupController
{
    protected abstract void OnInitialize(T startingValue);

    /// <summary>
    /// The value that stands for "nothing chosen".
    /// </summary>
    protected abstract T GetEmptyValue();
}
