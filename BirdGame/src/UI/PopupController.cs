using System.Reflection;
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

/// <summary>
/// Base of every popup. PopupManager.OpenPopup makes it and the PopupContainer shows it; once it
/// is on screen it is marked opened (OnPopupOpened, focus on GetDefaultFocusNode). While open it
/// gets AfterProcess every frame and, while on top, AfterInput and AfterUnhandledInput; an
/// unhandled cancel closes it. ClosePopup runs OnPopupClosed, frees it and returns focus.
/// </summary>
public partial class PopupController : Control, INavigationOwnerExtended
{
    private readonly ParentCore _core = new();
    private Control? _customScrim;
    private bool _isClosing;
    private bool? _readsRawInput;

    public GameCoreState CoreState => _core.State(this);

    [Export] public AudioStream? OpenSound { get; set; }
    [Export] public AudioStream? CloseSound { get; set; }

    public bool HasFinishedOpening { get; private set; }

    /// <summary>
    /// The node that opened this popup; the popup closes once it leaves the tree.
    /// </summary>
    public Node? Requester { get; internal set; }

    /// <summary>
    /// The control that gets focus back when this popup closes.
    /// </summary>
    public Control? FocusReturn { get; internal set; }

    /// <summary>
    /// False once the popup is closing, freed or out of the tree.
    /// </summary>
    public static bool IsPopupValid(PopupController? popup) =>
        popup.IsValidAndInsideTree() && !popup!._isClosing && !popup.IsQueuedForDeletion();

    public bool IsValidNavigationOwner() => IsPopupValid(this);

    private bool IsOnTop => HasFinishedOpening && !_isClosing && CoreState.PopupManager.TopPopup == this;

    /// <summary>
    /// Popups that read raw input (overriding AfterInput) handle cancel themselves.
    /// </summary>
    private bool ReadsRawInput => _readsRawInput ??=
        GetType().GetMethod(nameof(AfterInput), BindingFlags.Instance | BindingFlags.NonPublic)?.DeclaringType !=
        typeof(PopupController);

    /// <summary>
    /// The control that takes focus when the popup opens; null leaves focus where it is.
    /// </summary>
    public virtual Control? GetDefaultFocusNode() => null;

    public virtual void AfterProcess(double delta)
    {
    }

    protected virtual void OnPopupOpened()
    {
    }

    protected virtual void OnPopupClosed()
    {
    }

    protected virtual void AfterInput(InputEvent inputEvent)
    {
    }

    protected virtual void AfterUnhandledInput(InputEvent inputEvent)
    {
    }

    /// <summary>
    /// A backdrop of this popup's own, shown behind it instead of the shared one; none by default.
    /// </summary>
    protected virtual Control? CreateCustomScrim() => null;

    /// <summary>
    /// Called by the container once; the scrim made here is freed with the popup.
    /// </summary>
    public Control? InstantiateCustomScrim()
    {
        _customScrim = CreateCustomScrim();
        return _customScrim;
    }

    protected Button? GetFirstButton() => this.FindInDescendants<Button>();

    internal void FinishOpening()
    {
        if (HasFinishedOpening || _isClosing)
        {
            return;
        }

        HasFinishedOpening = true;
        OnPopupOpened();
        CoreState.FocusState.SetNavigationOwner(this);
    }

    public void ClosePopup()
    {
        if (_isClosing)
        {
            return;
        }

        EndPopup();
        QueueFree();

        if (FocusReturn.IsValidAndInsideTree() && FocusReturn!.IsVisibleInTree())
        {
            FocusReturn.GrabFocus();
        }
        else
        {
            CoreState.FocusState.FocusCurrentOwner();
        }
    }

    public override void _Process(double delta)
    {
        if (!HasFinishedOpening || _isClosing)
        {
            return;
        }

        if (Requester != null && !Requester.IsValidAndInsideTree())
        {
            ClosePopup();
            return;
        }

        AfterProcess(delta);
    }

    public override void _Input(InputEvent inputEvent)
    {
        if (IsOnTop)
        {
            AfterInput(inputEvent);
        }
    }

    public override void _UnhandledInput(InputEvent inputEvent)
    {
        if (!IsOnTop)
        {
            return;
        }

        AfterUnhandledInput(inputEvent);
        if (!ReadsRawInput && !GetViewport().IsInputHandled() && inputEvent.IsActionPressed(StringNameCache.UiCancel))
        {
            ClosePopup();
            GetViewport().SetInputAsHandled();
        }
    }

    public override void _ExitTree()
    {
        // Leaving the tree without ClosePopup (e.g. with its parent) still ends the popup.
        if (!_isClosing)
        {
            EndPopup();
        }
    }

    private void EndPopup()
    {
        _isClosing = true;
        if (HasFinishedOpening)
        {
            OnPopupClosed();
        }

        if (_customScrim.IsValid())
        {
            _customScrim!.QueueFree();
        }
    }
}
