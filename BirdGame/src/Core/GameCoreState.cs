using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BirdGame.DesktopUI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore.ArgumentParsing;
using WelteVikCore.Core;
using WelteVikGodot;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
	/// <summary>
	/// Long-lived class that holds different objects that aren't tied to the main menu or a particular world.
	///
	/// Everything tied to the game should be in World.cs instead.
	/// </summary>
	public class GameCoreState
	{
		/// <summary>
		/// A history of all logs that the game has put out, so we can report what the player did on crashes
		/// and for general debugging.
		/// </summary>
		public StringProvider ConsoleLogHistory { get; } = new StringProvider();
		/// <summary>
		/// State related to focusing controls when using controller navigation
		/// </summary>
		public FocusState FocusState { get; } = new FocusState();

		private readonly FlexibleUiNavigator _flexibleNavigator;
		private IUiNavigator _underlyingUiNavigator = new SimpleUiNavigator();
		/// <summary>
		/// Counts outstanding requests to disable directional navigation; zero means the flexible
		/// navigator is active, and the count is never allowed below zero.
		/// </summary>
		private int _gamepadSupportFlag;
		private bool _hasNotifiedControllerUse;
		public NavigationMode CurrentNavigationMode { get; private set; }
		public IUiNavigator UiNavigator
		{
			get => _underlyingUiNavigator;
			private set
			{
				_underlyingUiNavigator = value;
				// The setter always pushes the current navigation mode into the newly assigned
				// navigator, so a freshly created navigator starts in the right mode.
				_underlyingUiNavigator.OnNavigationModeChanged(CurrentNavigationMode);
			}
		}
		public AchievementTracker Achievements { get; } = new AchievementTracker();
		public SerializedState SerializedState { get; } = new SerializedState();
		public CoreDebug Debug { get; } = new CoreDebug();
		public MouseLock MouseLock { get; } = new MouseLock();
		public InputLayers Input { get; } = new InputLayers();
		public PopupManager PopupManager { get; } = new PopupManager();
		public ThumbnailGenerator ThumbnailGenerator { get; set; }
		public Telemetry Telemetry { get; }
		/// <summary>
		/// Provider for the current gamescreen.
		/// </summary>
		public ValueProvider<GameScreen> GameScreenProvider { get; } = new(null);
		public WorldState WorldState => GetGameScreen()?.State;
		/// <summary>
		/// State for loading data asyncronously, for example from steam.
		/// </summary>
		public LoadingStatus LoadingStatus { get; } = new LoadingStatus();
		public VoiceState Voice { get; } = new VoiceState();
		public Session Session { get; } = new Session();
		public ProfanityFilter ProfanityFilter { get; set; } = new ProfanityFilter();
		public GuidebookState CurrentGuidebookUiState
		{
			get
			{
				// With no game screen (for example on the main menu) WorldState is null, so this
				// falls back to an empty guidebook state after logging an error.
				var guidebookState = WorldState?.GuidebookUiState;
				if (guidebookState != null) return guidebookState;
				LocalClient.Error("Could not load guidebook state, returning empty guidebook state");
				return new GuidebookState(new SerializedGuidebook(), 0);
			}
		}

		/// <summary>
		/// The current steam lobby id.
		/// </summary>
		public ulong? CurrentSteamLobbyId;

		public GameCoreState()
		{
			LocalClient.Print("Core State generated!");
			_flexibleNavigator = new FlexibleUiNavigator(FocusState);
			// Telemetry takes the save file's tracking id, so the save state must exist before
			// this line; SerializedState is built by its initializer, which runs before the
			// constructor body.
			Telemetry = new Telemetry(Session, SerializedState.SaveFile.TelemetryTrackingId, SerializedState.Settings, SerializedState.SaveFile);

			// Each show adds and each hide removes the same "loading_screen" token, keeping the
			// mouse free for as long as the loading screen is up.
			LoadingStatus.Showed += () => MouseLock.AddFreeMouseToken("loading_screen");
			LoadingStatus.Hid += () => MouseLock.RemoveFreeMouseToken("loading_screen");

			SerializedState.Settings.KeybindChanged += (keybindName) =>
			{
				LocalClient.Print($"Refreshing controller glyphs because keybind changed");
				ControllerIcons.CI.refresh();
			};
			// Settings are saved after every debug command, so debug toggles persist across
			// restarts.
			SerializedState.Settings.Debug.CommandRan += (_, _) => SerializedState.SaveSettings();
			Debug.CommandRan += (command, args) => Telemetry.Send(new TelemetryEventCheatUsed(command, args));

			// Game signals
			SerializedState.SaveFile.Film.PhotosChanged += () => SerializedState.SaveFileDirty = true;
		}

		private GameScreen GetGameScreen()
		{
			return GameScreenProvider.Value;
		}

		/// <summary>
		/// Whether a game screen is currently active.
		/// </summary>
		public bool IsInGame()
		{
			return GetGameScreen() != null;
		}

		/// <summary>
		/// Invoked when an error message is requested (i.e. to show an error message
		/// about an invalid install)
		/// </summary>
		public event Action<TranslatedString, TranslatedString, Control>? ErrorMessageRequested;
		/// <summary>
		/// Invoked when a physical key (e.g. a keyboard key, controller button etc)
		/// is pressed.
		/// </summary>
		public event Action<Key>? PhysicalButtonPressed;


		/// <summary>
		/// Shows an error message dialog.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <param name="focusReturn"></param>
		public void ShowErrorMessage(TranslatedString title, TranslatedString message, Control focusReturn)
		{
			ErrorMessageRequested?.Invoke(title, message, focusReturn);
		}

		/// <summary>
		/// Presses a physical key, e.g. when a mouse button is pressed we might want to send that
		/// event to our game's input system.
		/// </summary>
		/// <param name="keycode"></param>
		public void PressPhysicalKey(Key keycode)
		{
			PhysicalButtonPressed?.Invoke(keycode);
		}

		/// <summary>
		/// Gets a localized string from the table.
		/// </summary>
		/// <param name="templateArguments">Optional arguments for string templating, e.g. {0} {1}</param>
		public TranslatedString TranslatedFromId(LocalizationTableIds id, params object[] templateArguments)
		{
			return SerializationConstants.GetLocTable().GetReferenceFromId((uint)id).Translated(SerializedState.Settings.Locale, templateArguments);
		}
		
		public TranslatedString Translated(string slug, params object[] templateArguments)
		{
			return SerializationConstants.Translated(slug, SerializedState.Settings.Locale, templateArguments);
		}

		public TranslatedString Translated(LocalizedStringReference reference, params object[] templateArguments)
		{
			return reference.Translated(SerializedState.Settings.Locale, templateArguments);
		}

		/// <summary>
		/// Enables or disables directional ui navigation support.
		/// </summary>
		public void SetGamepadSupport(bool shouldBeEnabled)
		{
			// Enabling decrements and disabling increments, so each disable must be paired with
			// one enable before the flexible navigator returns. For example, two disables then one
			// enable leaves the count at 1 and navigation stays simple.
			int change = shouldBeEnabled ? -1 : 1;
			_gamepadSupportFlag += change;
			if (_gamepadSupportFlag < 0)
			{
				// this shouldn't happen, but we might as well prevent it if so
				_gamepadSupportFlag = 0;
			}

			if (Debug.LogUiNavigation)
			{
				LocalClient.Print($"NAVI: Directional navigation support flag = {_gamepadSupportFlag}");
			}
			if (_gamepadSupportFlag == 0)
			{
				UiNavigator = _flexibleNavigator;
			}
			else
			{
				// The flexible navigator is restyled before being swapped out for a new
				// SimpleUiNavigator on every disable call.
				_flexibleNavigator.StyleForDirectionalNavigation();
				UiNavigator = new SimpleUiNavigator();
			}
		}

		/// <summary>
		/// Changes the current navigation mode, i.e. switches between keyboard navigation and controller navigation.
		/// </summary>
		/// <param name="mode"></param>
		public void SetNavigationMode(NavigationMode mode)
		{
			if (CurrentNavigationMode != mode)
			{
				// The controller-switch telemetry event is sent at most once per GameCoreState
				// instance, and it reports the name of joypad 0.
				if (mode == NavigationMode.Controller && !_hasNotifiedControllerUse)
				{
					_hasNotifiedControllerUse = true;
					Telemetry.Send(new TelemetryEventSwitchedToController
					{
						ControllerName = Godot.Input.GetJoyName(0)
					});
				}
				// The mode is stored before notifying, so a navigator assigned later through the
				// UiNavigator setter also receives the new mode.
				CurrentNavigationMode = mode;
				UiNavigator.OnNavigationModeChanged(mode);
			}
		}

		/// <summary>
		/// Event for DLC changing.
		/// </summary>
		public event Action<DlcEnum, bool>? DlcChanged;

		/// <summary>
		/// Invokes DlcChanged.
		/// </summary>
		/// <param name="dlc"></param>
		/// <param name="isAvailable"></param>
		public void InvokeDlcChanged(DlcEnum dlc, bool isAvailable)
		{
			DlcChanged?.Invoke(dlc, isAvailable);
		}

		/// <summary>
		/// Creates a zip of the user's save data and the messages printed during the game
		/// in the user data folder, then shows the file to the player.
		///
		/// While Steam is in Big Picture mode, an error message is shown instead.
		/// </summary>
		public void GetLogs()
		{
			if (Steam.IsSteamInBigPictureMode())
			{
				ShowErrorMessage(TranslatedFromId(LocalizationTableIds.UnableToGenerateDebugReportHeader), TranslatedFromId(LocalizationTableIds.CantGenerateReportInOverlay), null);
				return;
			}

			// Actual file writing stuff
			var writer = new ZipPacker();
			// The file-time stamp makes each report name unique, so repeated reports never
			// overwrite each other.
			var zipFileName = $"logs_{DateTime.UtcNow.ToFileTimeUtc()}.zip";
			var writeTo = $"user://{zipFileName}";
			// Create mode starts a new archive; on failure nothing is written and no file is shown
			// to the player.
			var error = writer.Open(writeTo, ZipPacker.ZipAppend.Create);
			if (error != Error.Ok)
			{
				LocalClient.Error($"Failed to write zip: {error}");
				return;
			}

			var exportFiles = SerializationConstants.AppDataFiles;
			// these aren't needed for debugging and are huge:
			var filesToExclude = new List<string>(){"vulkan", "Telemetry", "shader_cache", "Exports", "objectdb_snapshots", "Photos/" };
			var files = exportFiles.GetFilesAt(".", "*", true);
			foreach (var file in files)
			{
				// Earlier report zips are skipped so reports don't nest inside each other; the
				// prefix exclusions match only at the start of the relative path.
				var shouldExclude = file.EndsWith(".zip") || filesToExclude.Any(exclusion => file.StartsWith(exclusion)) || file.Contains("godot.log");
				if (shouldExclude) continue;
				writer.StartFile(file);
				writer.WriteFile(exportFiles.ReadBytes(file));
				writer.CloseFile();
			}

			// include actual messages printed during game
			// which generally shows way more info than any log file.
			writer.StartFile("logs/MESSAGE_HISTORY.log");
			// The full in-memory console history is written even when no log files exist on disk.
			writer.WriteFile(System.Text.Encoding.UTF8.GetBytes(ConsoleLogHistory));
			writer.CloseFile();

			// The archive must be closed before the folder is shown, so the file on disk is
			// complete.
			writer.Close();

			LocalClient.Print("Wrote logs to: " + zipFileName);
			GameConstants.ShellShowFile(ProjectSettings.GlobalizePath(writeTo));
		}

		/// <summary>
		/// Opens the user's save data folder.
		/// </summary>
		public void OpenSaveData()
		{
			if (Steam.IsSteamInBigPictureMode())
			{
				ShowErrorMessage(TranslatedFromId(LocalizationTableIds.UnableToGenerateDebugReportHeader), TranslatedFromId(LocalizationTableIds.CantGenerateReportInOverlay), null);
				return;
			}
			GameConstants.ShellOpen(ProjectSettings.GlobalizePath("user://"));
		}
	}
}
