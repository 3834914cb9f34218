/*
 * Drives the local player's in-game HUD. In _UnhandledInput it routes input to scope zoom, third
 * person, pause, the guidebook and text chat. Each frame _Process refreshes the held item's name,
 * overlay, inventory, crosshair and nameplate visibility from the hotbar. _Ready subscribes to
 * world-state events for interaction prompts, nameplates and the photo development popup, and a
 * Steam gamepad text-input handler is attached only between _EnterTree and _ExitTree.
 * DisplayTransmitVolume picks a frame of the voice indicator's atlas texture, throttled by a
 * cooldown that _Process counts down.
 */
using BirdGame.Core;
using BirdGame.Items;
using BirdGame.Player;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore;
using WelteVikGodot.Core;
using System;
using System.Collections.Generic;

namespace BirdGame.UI
{
    public partial class PlayerUi : Control
    {
        private readonly CachedNode<TextChatInput> _chatLineEdit = new("AspectAligned/Inventory/StackedContent/TextChatInput/LineEdit");
        private readonly ParentCore _core = new();
        private readonly CachedNode<TextureRect> _crosshair = new("Crosshair");
        private readonly CachedNode<Label> _currentItemLabel = new("AspectAligned/Inventory/StackedContent/CurrentItemHolder/CurrentItemName");
        private readonly Dictionary<int, RichTextLabel> _debugLabelCache = [];
        private readonly CachedPackedScene<DevelopUi> _developUiPrefab = new("res://Scenes/UI/DevelopUi.tscn");
        private readonly CachedPackedScene<GuidebookUi> _guidebookUiPrefab = new("res://Scenes/UI/Guidebook.tscn");
        private readonly CachedNode<RichTextLabel> _interactPromptLabel = new("AspectAligned/Inventory/StackedContent/InteractContainer/Label");
        private readonly CachedNode<Control> _inventory = new("AspectAligned/Inventory");
        private readonly CachedNode<Control> _itemOverlayRoot = new("ItemOverlayRoot");
        private readonly CachedNode<Control> _nameplateLayer = new("NameplateLayer");
        private readonly CachedPackedScene<PopupController> _pauseMenuPrefab = new("res://Scenes/UI/PauseMenu.tscn");
        private readonly QuickPager _zoomQuickPager = new();
        private readonly CachedNode<TextureRect> _voiceActivityIndicator = new("AspectAlignedTop/Container/VoiceActivityIndicator");
        private readonly ParentWorldOwner _worldOwner = new();
        /// <summary>
        /// True only while a Steam gamepad text prompt opened for chat is pending, so
        /// OnTextInputDismissed can tell chat input apart from any other dismissal.
        /// </summary>
        private bool _isTypingInChatInBigPicture;
        /// <summary>
        /// Seconds left before the voice indicator may change frame again. _Process subtracts delta
        /// every frame without a floor, and DisplayTransmitVolume resets it to 0.05 after choosing
        /// a frame.
        /// </summary>
        private float _voiceCooldown;
        private GameCoreState CoreState => _core.State(this);
        private WorldState State => _worldOwner.State(this);

        public Control ItemOverlayRoot => _itemOverlayRoot.Get(this);
        private RichTextLabel InteractPromptLabel => _interactPromptLabel.Get(this);
        private Control NameplateLayer => _nameplateLayer.Get(this);
        private Label CurrentItemLabel => _currentItemLabel.Get(this);

        public override void _Ready()
        {
            // The pager gets the two zoom steps, is told the held direction in _UnhandledInput and
            // is advanced with delta in _Process.
            _zoomQuickPager.SetCallbacks(ZoomOut, ZoomIn);
            State.LocalPlayerState.InteractableChanged += UpdateInteractablePrompt;
            State.OnPhotosDeveloped += ShowDevelopmentCutscene;
            State.PlayerList.OnNameplateAdded += AddNameplate;
            // Stays hidden until InteractableChanged reports an interactable.
            InteractPromptLabel.Visible = false;
        }

        public override void _EnterTree()
        {
            // Paired with the removal in _ExitTree, so the handler only receives Steam callbacks
            // while this node is in the tree.
            Steam.GamepadTextInputDismissed += OnTextInputDismissed;
        }

        public override void _ExitTree()
        {
            Steam.GamepadTextInputDismissed -= OnTextInputDismissed;
        }

        /// <summary>
        /// Steam reports either a submit or a cancel. Text reaches the chat line edit only when
        /// this HUD opened the prompt for chat and the player submitted, and the flag is cleared in
        /// every case.
        /// </summary>
        private void OnTextInputDismissed(bool submitted, string enteredText, uint appId)
        {
            if (_isTypingInChatInBigPicture)
            {
                if (submitted)
                {
                    _chatLineEdit.Get(this).OnSubmit(enteredText);
                }
            }

            _isTypingInChatInBigPicture = false;
        }

        /// <summary>
        /// While scoped, zoom actions are consumed and third person is ignored. Otherwise any held
        /// zoom is cleared and third person can toggle. Pause and guidebook work in both modes, and
        /// chat only when not scoped.
        /// </summary>
        public override void _UnhandledInput(InputEvent inputEvent)
        {
            if (State.LocalPlayerState.IsScoped)
            {
                if (inputEvent.IsActionPressed(StringNameCache.ZoomIn))
                {
                    // Direction 1 pairs with ZoomIn and -1 with ZoomOut. The direct call applies
                    // the first notch on the press itself.
                    _zoomQuickPager.SetHoldingDirection(1);
                    ZoomIn();
                    GetViewport().SetInputAsHandled();
                }

                if (inputEvent.IsActionPressed(StringNameCache.ZoomOut))
                {
                    _zoomQuickPager.SetHoldingDirection(-1);
                    ZoomOut();
                    GetViewport().SetInputAsHandled();
                }

                // Releasing either zoom action clears the held direction, even if the other action
                // is still down.
                if (inputEvent.IsActionReleased(StringNameCache.ZoomIn) || inputEvent.IsActionReleased(StringNameCache.ZoomOut))
                {
                    _zoomQuickPager.SetHoldingDirection(0);
                }
            }
            else
            {
                // Clears any held zoom so it does not carry over once the player is no longer
                // scoped.
                _zoomQuickPager.SetHoldingDirection(0);
                if (inputEvent.IsActionPressed(StringNameCache.ThirdPerson))
                {
                    State.LocalPlayerState.ToggleThirdPerson();
                    GetViewport().SetInputAsHandled();
                }
            }

            if (inputEvent.IsActionPressed(StringNameCache.Pause))
            {
                CoreState.PopupManager.OpenPopup(_pauseMenuPrefab, this, _core.GetOrNull(this)?.GetDefaultFocusNode());
                GetViewport().SetInputAsHandled();
            }

            if (inputEvent.IsActionPressed(StringNameCache.Guidebook))
            {
                OpenGuidebook();
                GetViewport().SetInputAsHandled();
            }

            if (!State.LocalPlayerState.IsScoped && inputEvent.IsActionPressed(StringNameCache.TextChat))
            {
                if (Steam.IsSteamInBigPictureMode())
                {
                    // In Big Picture mode the Steam gamepad keyboard collects a single line of at
                    // most 256 characters, using the translated placeholder. The returned flag
                    // records whether the prompt opened, which decides whether its dismissal
                    // submits chat.
                    _isTypingInChatInBigPicture = Steam.ShowGamepadTextInput(GamepadTextInputMode.Normal, GamepadTextInputLineMode.SingleLine, CoreState.TranslatedFromId(LocalizationTableIds.chat_placeholder), 256);
                }
                else
                {
                    _chatLineEdit.Get(this).Open();
                }

                GetViewport().SetInputAsHandled();
            }
        }

        private void ZoomOut()
        {
            // Does nothing unless the held item is a scoped item; -1 moves it one notch out, and
            // the save file's inventory is passed along.
            Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
            if (State.Hotbar.CurrentItem is ClientItemWithScope clientItemWithScope)
            {
                clientItemWithScope.ZoomOneNotch(-1, inventory);
            }
        }

        private void ZoomIn()
        {
            Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
            if (State.Hotbar.CurrentItem is ClientItemWithScope clientItemWithScope)
            {
                clientItemWithScope.ZoomOneNotch(1, inventory);
            }
        }

        private void OpenGuidebook()
        {
            // Runs before OpenPopup, so anything it sets on the guidebook state is in place before
            // the popup scene is created.
            CoreState.CurrentGuidebookUiState.BeforeOpen();
            CoreState.PopupManager.OpenPopup(_guidebookUiPrefab, this, _core.GetOrNull(this)?.GetDefaultFocusNode());
        }

        private void AddNameplate(NameplateUi nameplateUi)
        {
            NameplateLayer.AddChild(nameplateUi);
        }

        private void ShowDevelopmentCutscene(List<ScoredPhoto> photos)
        {
            // Unlike pause and guidebook, no default focus node is passed, and the returned popup
            // is filled with the developed photos right after opening.
            DevelopUi developUi = CoreState.PopupManager.OpenPopup(_developUiPrefab, this);
            developUi.Setup(photos);
        }

        /// <summary>
        /// A null interactable hides the prompt. Otherwise the label is cleared and rebuilt: either
        /// the interact controller icon at twice the theme's normal font size, a space and the
        /// display name, or the interactable's own non-interactive message.
        /// </summary>
        private void UpdateInteractablePrompt(IPlayerInteractable? interactable)
        {
            if (interactable == null)
            {
                InteractPromptLabel.Visible = false;
                return;
            }

            InteractPromptLabel.Visible = true;
            InteractPromptLabel.Clear();

            if (interactable.CanInteract())
            {
                InteractPromptLabel.AddImage(new ControllerIconTexture { path = "interact" }, InteractPromptLabel.GetThemeFontSize("normal_font") * 2);
                InteractPromptLabel.AddText(" ");
                interactable.AppendDisplayName(InteractPromptLabel);
            }
            else
            {
                interactable.AppendNonInteractiveMessage(InteractPromptLabel);
            }
        }

        public override void _Process(double delta)
        {
            ClientItem? currentItem = State.Hotbar.CurrentItem;
            if (currentItem == null)
            {
                CurrentItemLabel.Visible = false;
            }
            else
            {
                CurrentItemLabel.Visible = true;
                CurrentItemLabel.Text = GameConstants.GetPriceAndName(currentItem.ItemId, CoreState.SerializedState.Settings.Locale).ItemName;
            }

            float fDelta = (float)delta;
            Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
            // Runs the held item's per-frame logic before the IsScoped checks below, so those
            // checks read the item's state after it.
            currentItem?.Process(fDelta, CoreState.Input.NormalWorld, CoreState.SerializedState.Settings, inventory, State, CoreState);

            // Hotbar selection input is only polled when not scoped. Nameplates follow the
            // ShowNameplates setting and are hidden while looking through a scope.
            if (currentItem is not ClientItemWithScope { IsScoped: true })
            {
                NameplateLayer.Visible = CoreState.SerializedState.Settings.ShowNameplates;
                UpdateInventoryInput();
            }
            else
            {
                NameplateLayer.Visible = false;
            }

            currentItem?.SpawnOverlayIfNotAlready(ItemOverlayRoot);
            // The inventory shows unless the held item is scoped, and the crosshair additionally
            // needs the crosshair setting.
            bool showInventory = currentItem is not ClientItemWithScope clientItemWithScope || !clientItemWithScope.IsScoped;
            _inventory.Get(this).Visible = showInventory;

            _voiceCooldown -= (float)delta;
            _crosshair.Get(this).Visible = CoreState.SerializedState.Settings.IsCrosshairVisible && showInventory;

            _zoomQuickPager.Update((float)delta);

            UpdateDebugLabels();
        }

        /// <summary>
        /// A number key beyond CurrentHotbarSize is ignored. For example, with a size of 5,
        /// pressing the seventh key (i = 6) does nothing. If several keys are pressed in one frame,
        /// the highest index wins. Next and previous move the index by one, and this method applies
        /// no bounds to that.
        /// </summary>
        private void UpdateInventoryInput()
        {
            StringName[] itemActions = StringNameCache.Item1Through9;
            for (int i = 0; i < itemActions.Length; i++)
            {
                if (CoreState.Input.NormalWorld.IsActionJustPressed(itemActions[i]) && i < CoreState.SerializedState.SaveFile.Inventory.CurrentHotbarSize)
                {
                    State.Hotbar.SelectedItemIndex = i;
                }
            }

            if (CoreState.Input.NormalWorld.IsActionJustPressed(StringNameCache.NextItem))
            {
                State.Hotbar.SelectedItemIndex++;
            }

            if (CoreState.Input.NormalWorld.IsActionJustPressed(StringNameCache.PreviousItem))
            {
                State.Hotbar.SelectedItemIndex--;
            }
        }

        private void UpdateDebugLabels()
        {
        }

        /// <summary>
        /// A null position hides the label; otherwise the label is shown, moved there and given the
        /// text.
        /// </summary>
        private static void ShowDebugLabel(RichTextLabel debugLabel, Vector2? position, string debugLabelText)
        {
            if (position == null)
            {
                debugLabel.Visible = false;
                return;
            }

            debugLabel.Visible = true;
            debugLabel.Position = position.Value;
            debugLabel.Text = debugLabelText;
        }

        /// <summary>
        /// Returns only an opening BBCode color tag for the caller to close. A percentage of 0
        /// gives gray, 1 gives lime and 0.5 the midpoint.
        /// </summary>
        private string RichColorTagForPercentage(float percentage)
        {
            return $"[color={Colors.Gray.Lerp(Colors.Lime, percentage).ToHtml()}]";
        }

        /// <summary>
        /// Creates each label once per index and caches it as a child of this control. It renders
        /// BBCode without wrapping, sizes to its content, ignores the mouse so it never blocks
        /// input, and has a 4-pixel outline.
        /// </summary>
        private RichTextLabel GetDebugLabel(int index)
        {
            if (_debugLabelCache.TryGetValue(index, out RichTextLabel? debugLabel))
            {
                return debugLabel;
            }

            RichTextLabel newLabel = new()
            {
                BbcodeEnabled = true,
                AutowrapMode = TextServer.AutowrapMode.Off,
                FitContent = true,
                ScrollActive = false,
                MouseFilter = MouseFilterEnum.Ignore,
            };

            newLabel.AddThemeConstantOverride("outline_size", 4);
            _debugLabelCache[index] = newLabel;
            AddChild(newLabel);
            return newLabel;
        }

        /// <summary>
        /// The debug hide flag wins, then forceDisplayIcon. Otherwise the icon shows while there is
        /// volume or the cooldown is still positive, so it lingers briefly after sound stops.
        /// </summary>
        public void DisplayTransmitVolume(float linearVolume, bool forceDisplayIcon)
        {
            var voiceActivityIcon = _voiceActivityIndicator.Get(this);
            if (State.Debug.HideTransmitUi)
            {
                voiceActivityIcon.Visible = false;
                return;
            }

            if (forceDisplayIcon)
            {
                voiceActivityIcon.Visible = true;
            }
            else
            {
                voiceActivityIcon.Visible = linearVolume > 0 || _voiceCooldown > 0;
            }

            // Zero volume returns before the decibel conversion and leaves the atlas frame
            // unchanged.
            if (linearVolume == 0)
            {
                return;
            }

            // Converts linear amplitude to decibels, for example 0.25 to roughly -12 dB.
            float decibelVolume = Mathf.LinearToDb(linearVolume);
            // Log color: readings within 6 dB of -12 dB blend toward lime, and louder readings
            // blend toward red across 20 dB. For example, -9 dB gives a diff of 3, so lime at 0.5,
            // then red at 3 / 20 = 0.15.
            if (CoreState.Debug.LogTransmitVolume)
            {
                const float comfortableVolume = -12f;
                float diff = System.Math.Abs(decibelVolume - comfortableVolume);
                const float greenRange = 6;
                Color color = Colors.White;
                if (diff < greenRange)
                {
                    float lerpAmount = diff / greenRange;
                    color = color.Lerp(Colors.Lime, 1 - lerpAmount);
                }

                if (decibelVolume > comfortableVolume)
                {
                    const float redRange = 20;
                    float redLerpAmount = (decibelVolume - comfortableVolume) / redRange;
                    color = color.Lerp(Colors.IndianRed, redLerpAmount);
                }

                LocalClient.Print($"Current db: [color={color.ToHtml()}]{decibelVolume:F0}, linear: {linearVolume:F3}[/color]");
            }

            // The frame changes at most once per 0.05 seconds, because the cooldown must have
            // dropped below zero first.
            if (_voiceCooldown < 0)
            {
                _voiceCooldown = 0.05f;
                int index;
                // Buckets the loudness into five frames. Below -40 dB is frame 0, below -24 dB is
                // 1, below -14 dB is 2, the band up to -6 dB is 3, and -6 dB and louder is 4. For
                // example, -20 dB selects frame 2.
                if (decibelVolume < -40f)
                {
                    index = 0;
                }
                else if (decibelVolume < -24f)
                {
                    index = 1;
                }
                else if (decibelVolume < -14f)
                {
                    index = 2;
                }
                else if (decibelVolume > -14f && decibelVolume < -6f)
                {
                    index = 3;
                }
                else
                {
                    index = 4;
                }

                if (_voiceActivityIndicator.Get(this).Texture is AtlasTexture atlasTexture)
                {
                    // The atlas holds 256×256 frames laid out left to right, so index 3 selects
                    // the region starting at x = 768.
                    atlasTexture.Region = new Rect2(new Vector2(256 * index, 0), new Vector2(256, 256));
                }
            }
        }
    }
}
