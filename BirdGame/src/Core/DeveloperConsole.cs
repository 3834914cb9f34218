/*
 * A developer console overlay for the Godot game. Log messages from LocalClient.OnMessage go into
 * a concurrent queue, and _Process moves them into the RichTextLabel each frame. _Process also
 * toggles the overlay and handles cancel and history navigation. Submitted text is saved to a
 * history list, echoed, split into tokens and matched against the command list that Commands()
 * builds fresh on every run. That list combines debug commands produced by the world, core and
 * settings debug objects with the built-in commands. Custom key binds store command strings that
 * go through the same parser. Showing or hiding the overlay changes navigation ownership, mouse
 * lock, the console-open flag and gamepad support together.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BirdGame.BirdAi;
using BirdGame.Birds;
using BirdGame.Player;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using GodotSteam;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.ArgumentParsing;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;
using Environment = System.Environment;
using FileAccess = Godot.FileAccess;

namespace BirdGame.Core;

public partial class DeveloperConsole : Node, INavigationOwnerExtended
{
    // Scene references and message state
    private readonly CachedPackedScene<BusMetersPopup> _busMetersPopup = new("res://Scenes/UI/BusMetersPopup.tscn");
    /// <summary>
    /// Popup scene that the "cameraroll" command opens through the popup manager, with this console
    /// as the owner.
    /// </summary>
    private readonly CachedPackedScene<CameraRollPopup> _cameraRollPopup = new("res://Scenes/UI/CameraRollPopup.tscn");
    /// <summary>
    /// Submitted commands, oldest first. Duplicates are kept and the list is never trimmed, so
    /// history lasts for the node's lifetime.
    /// </summary>
    private readonly List<string> _commandBuffer = [];
    private readonly CachedNode<Control> _controlRoot = new("Layer/Root");
    /// <summary>
    /// Finds the game core relative to this node. Every CoreState and State access resolves through
    /// it again on each use.
    /// </summary>
    private readonly ParentCore _core = new();
    /// <summary>
    /// Key to command-string map filled by the "bind" command. Each key holds at most one command,
    /// and binding it again replaces the old one. It is kept only in memory.
    /// </summary>
    private readonly Dictionary<Key, string> _customBinds = new();
    /// <summary>
    /// The environment resource that the "environment" command loads on demand and changes in
    /// place.
    /// </summary>
    private readonly CachedResource<Godot.Environment> _defaultEnvironment = new("res://DefaultEnvironment.tres");
    private readonly CachedNode<LineEdit> _input = new("Layer/Root/PanelContainer/Stack/Input");

    /// <summary>
    /// Log lines are only queued when they arrive and are appended to the UI later in _Process. A
    /// message printed by a command therefore shows up at the next _Process, not immediately.
    /// </summary>
    private readonly ConcurrentQueue<string> _messageBuffer = new();
    /// <summary>
    /// Rich text label holding the scrollback. Its BBCode text is also what ConsoleLogHistory
    /// reads, as parsed plain text.
    /// </summary>
    private readonly CachedNode<RichTextLabel> _messageHistory = new("Layer/Root/PanelContainer/Stack/MessageHistory");
    private readonly CachedPackedScene<ShopPopup> _shopPopup = new("res://Scenes/UI/ShopPopup.tscn");
    /// <summary>
    /// How far back from the newest entry the user is browsing. 0 means not browsing and the input
    /// is empty, 1 is the most recent command. With 3 commands, position 1 shows index 2 and
    /// position 3 shows index 0.
    /// </summary>
    private int _commandBufferPosition;
    /// <summary>
    /// Controls whether a newline goes before the next appended message. "clear" resets it so the
    /// first line after clearing has no leading blank line.
    /// </summary>
    private bool _hasLoggedAMessage;

    /// <summary>
    /// Visibility of the overlay. Used to flip the toggle and to answer IsValidNavigationOwner.
    /// </summary>
    private bool _isShowing;
    /// <summary>
    /// Looked up again on every access rather than cached, so it follows whatever core the node
    /// currently resolves to.
    /// </summary>
    private GameCoreState CoreState => _core.State(this);
    /// <summary>
    /// Null when no world is loaded. Many commands use ?. on it and quietly do nothing outside a
    /// game.
    /// </summary>
    private WorldState? State => CoreState.WorldState;

    private RichTextLabel MessageHistory => _messageHistory.Get(this);
    private LineEdit LineEdit => _input.Get(this);
    private Control Root => _controlRoot.Get(this);
    /// <summary>
    /// The focus system sends focus to the input line whenever this console is the navigation
    /// owner.
    /// </summary>
    public Control? GetDefaultFocusNode() => LineEdit;

    /// <summary>
    /// The console is a valid owner only while visible, so the focus system drops it once the
    /// overlay hides.
    /// </summary>
    public bool IsValidNavigationOwner()
    {
        return _isShowing;
    }

    /// <summary>
    /// Clears the history before subscribing to log output. Then it sets up input, starts hidden
    /// and connects the key-bind and log-history hooks.
    /// </summary>
    public override void _Ready()
    {
        // Initialize message history
        MessageHistory.Text = string.Empty;
        // Subscribing here routes every LocalClient message, including the console's own command
        // echoes, into the message queue.
        LocalClient.OnMessage += OnLogMessage;

        // Input setup and binding
        LineEdit.KeepEditingOnTextSubmit = true;
        // KeepEditingOnTextSubmit keeps the line edit focused after Enter, so several commands can
        // be typed in a row.
        LineEdit.TextSubmitted += OnSubmit;
        // Starts hidden. Passing false for the mouse flag means startup does not request any
        // change to mouse lock.
        ShowConsoleOverlay(false, false);
        // Physical key presses drive custom binds, and OnKeyPressed ignores them while the console
        // is open.
        CoreState.PhysicalButtonPressed += OnKeyPressed;

        // The provider checks IsValid so it returns an empty string instead of touching a freed
        // node. GetParsedText gives the history with BBCode tags removed.
        CoreState.ConsoleLogHistory.SetProvider(() => this.IsValid() ? MessageHistory.GetParsedText() : string.Empty);
    }

    /// <summary>
    /// Runs the command bound to the pressed key through the normal parser. Dictionary keys are
    /// unique, so one press runs at most one command.
    /// </summary>
    private void OnKeyPressed(Key pressedKey)
    {
        // Ignore commands while typing in console input
        if (CoreState.Debug.IsConsoleOpen)
        {
            return;
        }

        foreach ((Key key, string command) in _customBinds)
        {
            if (key == pressedKey)
            {
                // Bound commands are echoed with ">>>" exactly like typed ones. They are not added
                // to the Up/Down history.
                ParseAndRunCommand(command);
            }
        }
    }

    /// <summary>
    /// Only queues the message. The RichTextLabel is written in _Process so appending happens in
    /// one place each frame.
    /// </summary>
    private void OnLogMessage(string message)
    {
        _messageBuffer.Enqueue(message);
    }

    /// <summary>
    /// Sets all console-related state to match the requested visibility. shouldAffectMouse lets
    /// startup hide the overlay without asking for a mouse lock.
    /// </summary>
    private void ShowConsoleOverlay(bool shouldBeVisible, bool shouldAffectMouse = true)
    {
        _isShowing = shouldBeVisible;
        // Clear input whenever the console is shown or hidden
        LineEdit.Clear();

        // Visibility is applied to the root control, so the whole panel, history and input
        // together, shows or hides.
        Root.Visible = shouldBeVisible;

        if (shouldBeVisible)
        {
            // Takes navigation ownership first. The deferred focus request then lands on the input
            // line once this ownership is in place.
            CoreState.FocusState.SetNavigationOwner(this);
            GrabFocusDeferred();
        }

        if (shouldAffectMouse)
        {
            // The lock is requested when hiding and released when showing, so the cursor is free
            // while typing.
            CoreState.MouseLock.RequestMouseLock(!shouldBeVisible);
        }

        // This flag is what OnKeyPressed and _Process check. Key binds are suspended and history
        // keys are handled only while it is set.
        CoreState.Debug.IsConsoleOpen = shouldBeVisible;
        // Gamepad support is turned off while the console is visible and back on when it hides.
        CoreState.SetGamepadSupport(!shouldBeVisible);
    }

    private void GrabFocusDeferred()
    {
        // Focus just after the input event to prevent '`' from being typed
        LineEdit.CallDeferred(Control.MethodName.GrabFocus);
    }

    /// <summary>
    /// Saves the command, resets history browsing, runs it, clears the input and scrolls to the
    /// end. Empty text is not recorded or run.
    /// </summary>
    private void OnSubmit(string commandText)
    {
        // Ignore empty submissions
        if (commandText.Length == 0)
        {
            return;
        }

        _commandBuffer.Add(commandText);
        // Resetting to 0 makes the next Up press show this newest command at position 1.
        _commandBufferPosition = 0;

        ParseAndRunCommand(commandText);
        LineEdit.Clear();
        // Scrolls to the last line of the text currently in the label.
        MessageHistory.ScrollToLine(MessageHistory.GetLineCount());
    }

    /// <summary>
    /// Echoes the text and tokenizes it. It then runs the first command in Commands() order whose
    /// GetValidity reports Valid, and stops.
    /// </summary>
    private void ParseAndRunCommand(string commandText)
    {
        LocalClient.Print($">>> {commandText}");

        // A blank or whitespace-only line still produces the ">>>" echo above, then returns with
        // no further output.
        string[] tokens = commandText.SplitTokens();
        if (tokens.Length == 0)
        {
            return;
        }

        // Search our command list for one that uses this human-facing name, then run it
        ConsoleCommand.Validity bestValidity = ConsoleCommand.Validity.None;
        // Commands() is lazy and stops at the first match. Commands after the match are never
        // built, and an earlier entry wins if two report Valid.
        foreach (ConsoleCommand currentCommand in Commands())
        {
            if (currentCommand.GetValidity(tokens) == ConsoleCommand.Validity.Valid)
            {
                // Run returns an error message or null. A non-null message is printed in a light
                // red BBCode colour.
                string? error = currentCommand.Run(tokens);
                if (error != null)
                {
                    LocalClient.Print($"[color=ffcccc]{error}[/color]");
                }

                // Returning here means at most one command runs per submission.
                return;
            }
        }

        // Reached only when no command reported Valid. It names the first token as unrecognized.
        if (bestValidity == ConsoleCommand.Validity.None)
        {
            LocalClient.Print($"Unrecognized command {tokens.First()}");
        }
    }

    /// <summary>
    /// An iterator that builds new ConsoleCommand objects each time it is enumerated. It reads
    /// State and CoreState at that moment, so world-specific commands appear only while a world
    /// exists. Order here decides which command wins in ParseAndRunCommand.
    /// </summary>
    private IEnumerable<ConsoleCommand> Commands()
    {
        // help enumerates Commands() again, so the list matches current state, including world
        // debug commands and help itself.
        yield return new ConsoleCommand("help", _ =>
        {
            // Names are appended with a trailing space each, for example "Valid commands: help
            // clear echo ".
            StringBuilder valid = new("Valid commands: ");
            foreach (ConsoleCommand validCommand in Commands())
            {
                valid.Append(validCommand.InvokeWord);
                valid.Append(' ');
            }

            LocalClient.Print(valid);
        });

        // World debug commands are added only when a world exists and it has a Debug object.
        if (State?.Debug != null)
        {
            foreach (ConsoleCommand consoleCommand in State.Debug.GenerateConsoleCommands())
            {
                yield return consoleCommand;
            }
        }

        // Core debug commands come after world ones and before the built-ins below.
        foreach (ConsoleCommand consoleCommand in CoreState.Debug.GenerateConsoleCommands())
        {
            yield return consoleCommand;
        }

        // Debug commands generated from the saved settings' Debug section.
        foreach (ConsoleCommand consoleCommand in CoreState.SerializedState.Settings.Debug
                     .GenerateConsoleCommands())
        {
            yield return consoleCommand;
        }

        // Empties the scrollback and resets the newline flag, so the next message starts the label
        // without a blank line.
        yield return new ConsoleCommand("clear", _ =>
        {
            MessageHistory.Text = string.Empty;
            _hasLoggedAMessage = false;
        });

        // Two steps: "request" starts a lobby query, and "list" prints results only once the
        // response has arrived.
        yield return new ConsoleCommand("getlobbies", args =>
        {
            // The first argument must be exactly "request" or "list". "Command" is the name used
            // for this argument.
            string subcommand = args.Get(0, "Command").ParseAsSpecificString("request", "list");
            switch (subcommand)
            {
                case "request":
                    SteamWrapper.Instance.StartRequestLobbies();
                    break;
                case "list":
                {
                    // Until the request finishes there is nothing to list, so it reports that and
                    // stops.
                    if (!SteamWrapper.Instance.HasLobbiesResponse)
                    {
                        LocalClient.Print("Request has not completed yet");
                        break;
                    }

                    foreach (ulong lobbyId in SteamWrapper.Instance.GetRequestedLobbies())
                    {
                        // Lobby data is polled before the snapshot is read, so each printed
                        // snapshot reflects the latest poll.
                        SteamWrapper.Instance.PollLobbyData(lobbyId);
                        SteamLobbySnapshot? lobbyData = SteamWrapper.Instance.GetLobbySnapshot(lobbyId);
                        LocalClient.Print($"{lobbyData}");
                    }

                    break;
                }
            }
        });

        // Prints the first argument back as a string.
        yield return new ConsoleCommand("echo", args => { LocalClient.Print(args[0].ParseAsString()); });

        // Sends the "poop" arbitrary action through the world host. Nothing happens outside a
        // world.
        yield return new ConsoleCommand("poop", _ =>
        {
            WorldState? state = State;
            if (state == null)
            {
                return;
            }

            state.Host.DoArbitraryAction(["poop"]);
        });

        // Warps the local player to the parsed Vector3 argument, passing 0 as the second value.
        // Nothing happens outside a world.
        yield return new ConsoleCommand("warp",
            args => { State?.LocalPlayerState.WarpPlayer(args[0].ParseAsVector3(), 0); });

        // Outside a world the position falls back to Vector3.Zero, so "0,0,0" is printed.
        yield return new ConsoleCommand("position", _ =>
        {
            Vector3 playerPosition = State?.LocalPlayerState.FeetPosition.Value ?? Vector3.Zero;
            LocalClient.Print($"{playerPosition.X},{playerPosition.Y},{playerPosition.Z}");
        });

        // Opens the camera roll popup with the AnyPhoto context.
        yield return new ConsoleCommand("cameraroll", args =>
        {
            CameraRollPopup cameraRollPopup = CoreState.PopupManager.OpenPopup(_cameraRollPopup, this);
            cameraRollPopup.Initialize(PhotoDetailContext.AnyPhoto);
        });

        // Needs the photo currently set as Debug.SubjectPhoto. It serializes that photo to
        // indented JSON and puts it on the clipboard.
        yield return new ConsoleCommand("copyphotodata", args =>
        {
            SerializedPhotograph? serializedPhoto = CoreState.Debug.SubjectPhoto?.ToSerialized();
            if (serializedPhoto == null)
            {
                LocalClient.Error("No photo selected, open camera roll and spotlight the photo");
                return;
            }

            LocalClient.Print("Copying photo data to clipboard");
            DisplayServer.ClipboardSet(JsonConvert.SerializeObject(serializedPhoto, Formatting.Indented));
        });

        // Changes several settings, then calls InvokeChangedForAllSettings so listeners apply the
        // new values. It then sets the window to 1920x1080 after switching to windowed mode.
        yield return new ConsoleCommand("trailermode", _ =>
        {
            CoreState.SerializedState.Settings.ShowFramerateCounter = false;
            CoreState.SerializedState.Settings.ShowNameplates = false;
            CoreState.SerializedState.Settings.WindowMode = FullscreenMode.Windowed;
            CoreState.SerializedState.Settings.DetailDistance = 200;
            CoreState.SerializedState.Settings.InvokeChangedForAllSettings();

            DisplayServer.WindowSetSize(new Vector2I(1920, 1080));

            // The transmit UI is hidden only when a world exists. The settings changes above apply
            // either way.
            if (State != null)
            {
                State.Debug.HideTransmitUi = true;
            }
        });

        // Telemetry is sent before developing, and it is sent even when no world exists to act on.
        yield return new ConsoleCommand("develop", _ =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("develop"));
            State?.DevelopPhotos(false);
        });

        // Records cheat telemetry, then opens the shop popup owned by this console.
        yield return new ConsoleCommand("shop", _ =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("shop"));
            CoreState.PopupManager.OpenPopup(_shopPopup, this);
        });

        // Calls SerializationConstants.OpenSaveData.
        yield return new ConsoleCommand("opensavedata", _ => { SerializationConstants.OpenSaveData(); });

        // The save file is captured once per enumeration of Commands(). forget,
        // clearguidebookcache and prunephotos all use this reference.
        SaveFile save = CoreState.SerializedState.SaveFile;
        // Clears one part of the save, or several parts for "everything", then writes the save
        // file. "everything" clears Film with DebugClearEverything, where "film" uses
        // ClearAllPhotos. Achievements are cleared only by the "achievements" option.
        yield return new ConsoleCommand("forget", args =>
        {
            string choice = args[0].ParseAsSpecificString("scrapbook", "guidebook", "film", "history", "cameraroll",
                "everything", "wallet", "cosmetics", "inventory", "achievements", "progress");
            // The whole argument list is attached to the telemetry event, so the chosen option is
            // recorded.
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("forget", args));
            switch (choice)
            {
                case "scrapbook":
                    save.Scrapbook.DebugClearEverything();
                    break;
                case "guidebook":
                    save.Guidebook.DebugClearEverything();
                    break;
                case "film":
                    save.Film.ClearAllPhotos();
                    break;
                case "history":
                    save.History.DebugClearEverything();
                    break;
                case "cameraroll":
                    save.CameraRoll.DebugClearEverything();
                    break;
                case "wallet":
                    save.Wallet.DebugClear();
                    break;
                case "cosmetics":
                    save.PurchasedCosmetics.DebugClear();
                    break;
                case "inventory":
                    save.Inventory.DebugClear();
                    break;
                case "achievements":
                    CoreState.Achievements.ForgetAllAchievements();
                    break;
                case "progress":
                    save.Progression.DebugClear();
                    break;
                case "everything":
                    save.History.DebugClearEverything();
                    save.Guidebook.DebugClearEverything();
                    save.Scrapbook.DebugClearEverything();
                    save.CameraRoll.DebugClearEverything();
                    save.Film.DebugClearEverything();
                    save.PurchasedCosmetics.DebugClear();
                    save.Wallet.DebugClear();
                    save.Inventory.DebugClear();
                    save.Progression.DebugClear();
                    break;
            }

            // Runs after every option, so each forget is written to disk at once.
            CoreState.SerializedState.SaveSaveFile();
        });

        // Rebuilds film, sightings and money from every JSON file under the photo root, searched
        // recursively. Each file name without its extension is looked up as a photograph. Example:
        // two photos scoring 120 and 80 add 200 currency.
        yield return new ConsoleCommand("redevelopallphotos", _ =>
        {
            if (State == null)
            {
                LocalClient.Error("You must be in-game for this command to work");
            }

            RealFileSystem filmDirectory = new(SerializationConstants.PhotoPathRoot);
            int moneyEarned = 0;
            foreach (string jsonFile in filmDirectory.GetFilesAt(".", "json", true))
            {
                // The file name with its extension removed is used as the key into PhotographDb.
                Photograph photograph = PhotographDb.GetPhotograph(jsonFile.RemoveFileExtension())!;
                CoreState.SerializedState.SaveFile.Film.ForceAddPhoto(photograph);
                // Each photo's total score is summed and paid out after the loop in one wallet
                // change.
                moneyEarned += new ScoredPhoto(photograph).TotalScore();

                foreach (BirdDescriptionWrapper bird in photograph.AllQualifyingBirds())
                {
                    // A shiny bird raises the shiny count and also the regular sighting count
                    // below.
                    if (bird.Description.IsShiny)
                    {
                        CoreState.SerializedState.SaveFile.History.IncrementNumberOfShinySightings(bird.BirdSpecies);
                    }

                    CoreState.SerializedState.SaveFile.History.IncrementNumberOfSightings(bird.BirdSpecies);
                }
            }

            // DevelopPhotos gets true here, where the plain "develop" command passes false.
            State?.DevelopPhotos(true);
            CoreState.SerializedState.SaveFile.Wallet.Currency += moneyEarned;
            // Marks the save dirty instead of calling SaveSaveFile, unlike forget.
            CoreState.SerializedState.SaveFileDirty = true;
            LocalClient.Print("All photos redeveloped!");
        });

        // Sets a bus's linear volume by name. Only names of buses that currently exist are
        // accepted.
        yield return new ConsoleCommand("volume", args =>
        {
            // The bus names are gathered first so ParseAsSpecificString can restrict the argument
            // to them.
            string[] busNames = new string[AudioServer.BusCount];
            for (int index = 0; index < AudioServer.BusCount; index++)
            {
                busNames[index] = AudioServer.GetBusName(index);
            }

            // The first argument is the bus name and the second is the linear volume, for example
            // "volume Master 0.5".
            string busName = args[0].ParseAsSpecificString(busNames);
            float linearVolume = args[1].ParseAsFloat();
            int busIndex = AudioServer.GetBusIndex(busName);
            AudioServer.SetBusVolumeLinear(busIndex, linearVolume);

            LocalClient.Print($"Set volume of bus {busName} to volume {linearVolume}");
        });

        // Sends the text through the world host. Nothing happens outside a world.
        yield return new ConsoleCommand("say", args => { State?.Host.SendMessage(args[0].ParseAsString()); });
        // Removes the bird with the given numeric id through the host.
        yield return new ConsoleCommand("delete", args => { State?.HostRemoveBird(args[0].ParseAsInt()); });
        // ReSharper disable once StringLiteralTypo
        yield return new ConsoleCommand("tweet", args => { State?.HostTweetBird(args[0].ParseAsInt(), 0); });
        // Broadcasts one BirdDeleteCommand per current bird id through the AI server.
        yield return new ConsoleCommand("deleteall", _ =>
        {
            if (State == null)
            {
                return;
            }

            foreach (int birdId in State.BirdAiClient.AllBirdIds())
            {
                State.BirdAiServer.HostBroadcastCommand(new BirdDeleteCommand {Id = birdId});
            }
        });

        // Asks the host to migrate every current bird. Telemetry is sent even outside a world.
        yield return new ConsoleCommand("migrate", _ =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("migrate"));
            if (State == null)
            {
                return;
            }

            foreach (int birdId in State.BirdAiClient.AllBirdIds())
            {
                State.HostMigrateBird(birdId);
            }
        });

        // Each argument is wrapped in brackets, so empty arguments and arguments containing spaces
        // stay visible. Both the full process arguments and Godot's user arguments are printed.
        yield return new ConsoleCommand("getargs", _ =>
        {
            LocalClient.Print("True Args: ",
                string.Join(" ", Environment.GetCommandLineArgs().Select(b => $"[{b}]")));
            LocalClient.Print("User Args: ",
                string.Join(" ", OS.GetCmdlineUserArgs().Select(b => $"[{b}]")));
        });

        // Prints each banned id with its Steam persona name from the save file's ban list.
        yield return new ConsoleCommand("banlist", _ =>
        {
            foreach (ulong id in CoreState.SerializedState.SaveFile.BannedIds)
            {
                LocalClient.Print($"{id} {SteamWrapper.Instance.GetFriendPersonaName(id)}");
            }
        });

        // Removing an id that is not in the list changes nothing, yet the save is still marked
        // dirty and the name printed.
        yield return new ConsoleCommand("unban", arg =>
        {
            ulong id = arg.Get(0, "Steam Id").ParseAsULong();
            CoreState.SerializedState.SaveFile.BannedIds.Remove(id);
            CoreState.SerializedState.SaveFileDirty = true;
            LocalClient.Print("Unbanned: " + SteamWrapper.Instance.GetFriendPersonaName(id));
        });

        // Steam diagnostics. The subcommand must be one of the listed words, and "join" also needs
        // a lobby id as the second argument.
        yield return new ConsoleCommand("steam", args =>
        {
            string steamValue = args[0]
                .ParseAsSpecificString("id", "sanity", "init", "join", "getlobbydata", "dlc");

            switch (steamValue)
            {
                case "id":
                    LocalClient.Print(SteamWrapper.Instance.GetSteamId() + " aka " +
                                      SteamWrapper.Instance.GetPersonaName());
                    break;
                case "sanity":
                {
                    // Checks whether the SteamMultiplayerPeer and Steam classes are registered
                    // with ClassDB.
                    LocalClient.Print("class SteamMultiplayerPeer exists: ",
                        ClassDB.ClassExists("SteamMultiplayerPeer"));
                    LocalClient.Print("class Steam exists: ", ClassDB.ClassExists("Steam"));
                    // Scans the Steam singleton's method list and prints only the method whose
                    // name matches Methods.SteamInit, together with its argument names.
                    foreach (Godot.Collections.Dictionary method in Steam.GetInstance().GetMethodList())
                    {
                        // Argument names are collected for every method, but only the SteamInit
                        // entry gets past the name check below.
                        List<Variant> methodArgs = method["args"].AsGodotArray<Godot.Collections.Dictionary>()
                            .Select(a => a["name"]).ToList();
                        if (method["name"].AsString() != Methods.SteamInit)
                        {
                            continue;
                        }

                        LocalClient.Print(method["name"], "(", string.Join(", ", methodArgs), ")");
                    }

                    break;
                }
                case "init":
                    SteamWrapper.Instance.InitSteam();
                    break;
                case "join":
                    // The lobby to join comes from the second argument parsed as an unsigned
                    // 64-bit id.
                    SteamWrapper.Instance.StartJoinLobby(args[1].ParseAsULong());
                    break;
                case "getlobbydata":
                {
                    if (CoreState.CurrentSteamLobbyId is {} lobbyId)
                    {
                        SteamWrapper.Instance.GetLobbySnapshot(lobbyId);
                    }
                    else
                    {
                        LocalClient.Error("Not in a lobby");
                    }

                    break;
                }
                case "dlc":
                {
                    // When Steam returns no DLC data, entries are built from DlcConfig instances
                    // and marked Available with their config names.
                    List<Dlc> currentDlcs = Steam.GetDLCData();
                    if (currentDlcs.Count == 0)
                    {
                        LocalClient.Error("Unable to fetch DLC data from Steam, using fallback");
                        currentDlcs.AddRange(ConfigServer.Instance.GetAllInstancesOfType<DlcConfig>()
                            .Select(dlcConfig => new Dlc
                            {
                                AppId = dlcConfig.AppId,
                                Available = true,
                                Name = dlcConfig.InstanceInfo.Name
                            }));
                    }

                    // For each DLC it prints the id and name, the Steam subscription state, the
                    // wrapper's ownership check and the config enums sharing that app id.
                    foreach (Dlc dlc in currentDlcs)
                    {
                        LocalClient.Print(dlc.AppId + " " + dlc.Name);
                        LocalClient.Print($"Subscribed: {Steam.IsSubscribedApp(dlc.AppId)}");
                        LocalClient.Print($"Has DLC: {SteamWrapper.Instance.HasDlc(dlc.AppId)}");
                        List<DlcEnum> configsMatching = ConfigServer.Instance.GetAllInstancesOfType<DlcConfig>()
                            .Where(a => a.AppId == dlc.AppId).Select(a => a.UidAsEnum()).ToList();
                        LocalClient.Print("Configs: " + string.Join(", ", configsMatching));
                    }

                    break;
                }
            }
        });

        // With no argument it spawns a random bird. Otherwise it finds a matching species and
        // spawns it. An unmatched name returns without any message.
        yield return new ConsoleCommand("spawn", args =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("spawn", args));
            if (!args.HasIndex(0))
            {
                LocalClient.Print("Spawning random bird");
                State?.HostSpawnRandomBird();
                return;
            }

            string inputSpecies = args[0].ParseAsString();
            // Species names are matched through FindMatchingSpecies, and no match gives null.
            BirdSpecies? species = GameConstants.AllBirdData.FindMatchingSpecies(inputSpecies);

            if (species == null)
            {
                return;
            }

            // The message uses the localized name with the fallback locale.
            LocalClient.Print($"Spawning {species.BirdNameLocalized.TranslatedWithFallbackLocale()}");
            State?.HostSpawnSpecificBird(
                species.UidAsEnum()
            );
        });

        // Like spawn, but every spawn is guaranteed shiny. An unmatched species name prints an
        // error here.
        yield return new ConsoleCommand("spawnshiny", args =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("spawnshiny", args));
            if (!args.HasIndex(0))
            {
                LocalClient.Print("Spawning random shiny bird");
                // With ?. the whole call is skipped when State is null, so State.SpawnBag is never
                // evaluated without a world.
                State?.HostSpawnSpecificBird(State.SpawnBag.GetNextShinyBird(), null, ShinyModifier.GuaranteeShiny);
                return;
            }

            string inputSpecies = args[0].ParseAsString();
            BirdSpecies? species = GameConstants.AllBirdData.FindMatchingSpecies(inputSpecies);

            if (species == null)
            {
                LocalClient.Error($"Could not find bird species matching `{inputSpecies}`");
                return;
            }

            State?.HostSpawnSpecificBird(
                species.UidAsEnum(), null,
                ShinyModifier.GuaranteeShiny
            );
        });

        // Usage: renderingdriver
        // This command prints the current rendering driver name to the console.
        yield return new ConsoleCommand("renderingdriver", _ =>
        {
            LocalClient.Print(RenderingServer.GetCurrentRenderingDriverName());
        });

        // Moves a bird to a position. Arguments are the bird id and a Vector3.
        yield return new ConsoleCommand("move", args =>
        {
            int birdId = args[0].ParseAsInt();
            Vector3 newPosition = args[1].ParseAsVector3();
            State?.HostMoveBirdToPosition(birdId, newPosition);
        });
        // ReSharper disable once StringLiteralTypo
        yield return new ConsoleCommand("soar", args =>
        {
            // Same arguments as move, but the bird is sent to the position through the soar host
            // call.
            int birdId = args[0].ParseAsInt();
            Vector3 newPosition = args[1].ParseAsVector3();
            State?.HostSoarBirdToPosition(birdId, newPosition);
        });
        // Prints ids or descriptions for one category of world objects. Nothing is printed outside
        // a world, even for a valid option.
        yield return new ConsoleCommand("list", args =>
        {
            string listOption =
                args[0].ParseAsSpecificString("attachpoints", "wanderzones", "branches", "hangouts", "birds",
                    "players", "trunks", "animated");
            if (State != null)
            {
                if (listOption == "attachpoints")
                {
                    foreach (uint id in State.BirdAiClient.AllAttachPointIds())
                    {
                        LocalClient.Print($"{id}");
                    }
                }

                if (listOption == "wanderzones")
                {
                    foreach (uint id in State.BirdAiClient.AllWanderZoneIds())
                    {
                        LocalClient.Print($"{id}");
                    }
                }

                if (listOption == "branches")
                {
                    foreach (uint id in State.BirdAiClient.AllPerchBranchIds())
                    {
                        LocalClient.Print($"{id}");
                    }
                }

                // Trunks and animated entries both come from AllHangouts, filtered by hangout
                // subtype.
                if (listOption == "trunks")
                {
                    foreach (Hangout hangout in State.BirdAiClient.AllHangouts())
                    {
                        if (hangout is TrunkHangout)
                        {
                            LocalClient.Print($"{hangout.Id} {hangout.DebugBiomeNames()}");
                        }
                    }
                }

                if (listOption == "animated")
                {
                    foreach (Hangout hangout in State.BirdAiClient.AllHangouts())
                    {
                        if (hangout is AnimatedHangout animatedHangout)
                        {
                            LocalClient.Print(
                                $"{hangout.Id} {hangout.DebugBiomeNames()} {animatedHangout.HangoutAnimation}");
                        }
                    }
                }

                // Print all hangouts and their associated birds
                if (listOption == "hangouts")
                {
                    foreach (Hangout hangout in State.BirdAiClient.AllHangouts())
                    {
                        PerchPointDescriptor hangoutDescriptor = hangout.PerchDescriptor;
                        // A seed type is looked up only for SpawnZone perch descriptors, using
                        // SecretId as the config key.
                        SeedType? seedType = hangoutDescriptor.Type == PerchPointDescriptorType.SpawnZone
                            ? ConfigServer.Instance.GetInstance<SeedType>(hangoutDescriptor.SecretId)
                            : null;
                        // The seed's localized name is appended when one was found. Otherwise only
                        // the hangout's string form is printed.
                        LocalClient.Print($"{hangout}{(seedType != null ? " " + seedType.SeedNameLocalized.TranslatedWithFallbackLocale() : "")}");
                    }
                }

                if (listOption == "birds")
                {
                    // Only ids whose RealBird is valid are kept and then sorted ascending, so the
                    // total counts valid birds only.
                    List<int> validBirdIds = State.BirdAiClient.AllBirdIds()
                        .Where(id => State.BirdAiClient.GetBirdMarionette(id).RealBird.IsValid())
                        .ToList();
                    validBirdIds.Sort();
                    foreach (int id in validBirdIds)
                    {
                        // Migrating birds are marked "(leaving)" after their localized name.
                        bool isMigrating = State.BirdAiClient.GetBirdMarionette(id).RealBird.IsMigrating;
                        LocalClient.Print($"{id} - " +
                                          $"{State.BirdAiClient.GetBirdMarionette(id).RealBird.Resource.BirdNameLocalized.TranslatedWithFallbackLocale()}{(isMigrating ? " (leaving)" : "")}");
                    }

                    LocalClient.Print($"Total count: {validBirdIds.Count}");
                }

                if (listOption == "players")
                {
                    // Each entry prints id, name, star count and the peer's ping.
                    foreach ((int id, PlayerController player) in State.PlayerList.IdsAndPlayers())
                    {
                        LocalClient.Print(
                            $"{id} {player.PlayerName}, {player.StarCount} stars, ping={State.PlayerList.GetPingOfPeer(id)}");
                    }
                }
            }
        });

        // Forces one bird, or every bird with "all", into the hangout given as the second
        // argument. That argument is parsed before the world check.
        yield return new ConsoleCommand("hangout", args =>
        {
            uint hangoutId = args[1].ParseAsUInt();
            if (State == null)
            {
                return;
            }

            if (args[0].ParseAsString() == "all")
            {
                foreach (int birdId in State.BirdAiClient.AllBirdIds())
                {
                    State.HostForceJoinHangout(birdId, hangoutId);
                }

                return;
            }

            // When the first argument is not "all" it must parse as a bird id.
            int specificBirdId = args[0].ParseAsInt();
            State.HostForceJoinHangout(specificBirdId, hangoutId);
        });

        // Finds a Locale config by search text and applies it through the settings. An unknown
        // locale is ignored without a message.
        yield return new ConsoleCommand("setlocale", args =>
        {
            string requestedLocale = args.Get(0, "Locale").ParseAsString();
            Locale? desiredLocale =
                ConfigServer.Instance.SearchForInstanceFirstOrNull<Locale>(requestedLocale);
            if (desiredLocale != null)
            {
                CoreState.SerializedState.Settings.Locale = desiredLocale.UidAsEnum();
                // Listeners for the locale change are called only after the new locale value is
                // stored.
                CoreState.SerializedState.Settings.InvokeLocaleChanged();
            }
        });

        yield return new ConsoleCommand("spawnstatus", _ => { State?.PrintBirdInfo(); });

        // Finds a Biome config by name and opens that biome's gate on the client. Unknown names do
        // nothing.
        yield return new ConsoleCommand("unlock", args =>
        {
            string requestedBiomeName = args.Get(0, "Biome Name").ParseAsString();
            Biome? biome = ConfigServer.Instance.SearchForInstanceFirstOrNull<Biome>(requestedBiomeName);
            BiomeEnum? biomeId = biome?.UidAsEnum();
            if (biomeId != null)
            {
                State?.ClientOpenGate(biomeId.Value);
            }
        });

        yield return new ConsoleCommand("version", _ => { LocalClient.Print(VersionManager.GetVersion()); });

        // Finds the local player by id, using 0 when there is no world. It then casts a ray
        // straight down from the player and prints the node path of whatever body it hits.
        yield return new ConsoleCommand("scanfootcollider", _ =>
        {
            // Scan for what we're standing on
            PlayerController? playerController = State?.PlayerList.GetPlayerById(State?.LocalPlayerState.PlayerId ?? 0);
            if (playerController != null)
            {
                // The direction (0, -1, 0) points straight down, and CollisionMask.None is passed
                // as the mask.
                RaycastResult3D? foundSurface = State?.RaycastWithWorldPlayerBlockers(playerController.GlobalPosition,
                    new Vector3(0, -1, 0), CollisionMask.None);
                if (foundSurface != null)
                {
                    // Prints "Nothing found" when the hit body is not a Node. A null raycast
                    // result prints nothing.
                    LocalClient.Print(foundSurface.Value.FoundBody as Node != null ? ((Node) foundSurface.Value.FoundBody).GetPath() : "Nothing found");
                }
            }
        });

        // Each named field flips between two fixed values on the loaded environment resource.
        // "disable" sets all five fields to their plain values at once.
        yield return new ConsoleCommand("environment", args =>
        {
            string fieldName = args.Get(0, "Field Name").ParseAsSpecificString("sky", "ambientlight", "tonemap", "ssao",
                "glow", "disable");
            // If the resource cannot be loaded, an error is printed and nothing is changed.
            Godot.Environment? environment = _defaultEnvironment.GetOrLoadOrNull();
            if (environment == null)
            {
                LocalClient.Error("Failed to load environment");
                return;
            }

            switch (fieldName)
            {
                case "sky":
                    // The background switches between Sky and ClearColor. Any mode other than
                    // ClearColor becomes ClearColor.
                    if (environment.BackgroundMode == Godot.Environment.BGMode.ClearColor)
                    {
                        environment.BackgroundMode = Godot.Environment.BGMode.Sky;
                    }
                    else
                    {
                        environment.BackgroundMode = Godot.Environment.BGMode.ClearColor;
                    }

                    break;
                case "ambientlight":
                    if (environment.AmbientLightSource == Godot.Environment.AmbientSource.Color)
                    {
                        environment.AmbientLightSource = Godot.Environment.AmbientSource.Bg;
                    }
                    else
                    {
                        environment.AmbientLightSource = Godot.Environment.AmbientSource.Color;
                    }

                    break;
                case "tonemap":
                    // The tonemapper switches between Filmic and Linear. Any mapper other than
                    // Filmic becomes Filmic.
                    if (environment.TonemapMode == Godot.Environment.ToneMapper.Filmic)
                    {
                        environment.TonemapMode = Godot.Environment.ToneMapper.Linear;
                    }
                    else
                    {
                        environment.TonemapMode = Godot.Environment.ToneMapper.Filmic;
                    }

                    break;
                case "ssao":
                    environment.SsaoEnabled = !environment.SsaoEnabled;
                    break;
                case "glow":
                    environment.GlowEnabled = !environment.GlowEnabled;
                    break;
                case "disable":
                    environment.GlowEnabled = false;
                    environment.SsaoEnabled = false;
                    environment.TonemapMode = Godot.Environment.ToneMapper.Linear;
                    environment.AmbientLightSource = Godot.Environment.AmbientSource.Bg;
                    environment.BackgroundMode = Godot.Environment.BGMode.ClearColor;
                    break;
            }
        });

        yield return new ConsoleCommand("getpeers", _ =>
        {
            // Lists the connected peer ids from Godot's multiplayer API.
            foreach (int peer in Multiplayer.GetPeers())
            {
                LocalClient.Print(peer);
            }
        });
        yield return new ConsoleCommand("getlogs", _ => { CoreState.GetLogs(); });
        yield return new ConsoleCommand("exportallphotos", _ => { PhotographDb.ExportAllPhotos(); });

        // Empties the camera roll, then adds every photo found in the photos folder, searched
        // recursively.
        yield return new ConsoleCommand("fillcameraroll", _ =>
        {
            CoreState.SerializedState.SaveFile.CameraRoll.DebugClearEverything();
            RealFileSystem filmDirectory = new(SerializationConstants.PhotoPathRoot);
            foreach (string jsonFile in filmDirectory.GetFilesAt(".", "json", true))
            {
                Photograph photograph = PhotographDb.GetPhotograph(jsonFile.RemoveFileExtension())!;
                CoreState.SerializedState.SaveFile.CameraRoll.ForceAddPhoto(photograph);
            }

            LocalClient.Print("Your camera roll now has ALL photos in your photos folder");
            // Per this message, the next develop truncates the roll back down to 50.
            LocalClient.Print("NOTE: Next time you Develop your camera roll will truncate back down to 50");
        });

        // Both Width and Height are required integers, passed straight to the window size.
        yield return new ConsoleCommand("windowsize", args =>
        {
            int width = args.Get(0, "Width").ParseAsInt();
            int height = args.Get(1, "Height").ParseAsInt();

            DisplayServer.WindowSetSize(new Vector2I(width, height));
        });

        // The bird id is followed by pitch, height and scale, which become a BirdDirection pose.
        yield return new ConsoleCommand("pose", args =>
        {
            int birdId = args[0].ParseAsInt();
            float newPitch = args[1].ParseAsFloat();
            float newHeight = args[2].ParseAsFloat();
            float newScale = args[3].ParseAsFloat();
            BirdDirection direction = new(newPitch, newHeight, newScale);
            State?.HostSetBirdPose(birdId, direction);
        });
        // Writes the save file immediately.
        yield return new ConsoleCommand("save", _ =>
        {
            CoreState.SerializedState.SaveSaveFile();
            LocalClient.Print("Force saved save file");
        });
        yield return new ConsoleCommand("clearguidebookcache", _ =>
        {
            save.Guidebook.ClearCache();
            LocalClient.Print("Clearing guidebook cache");
        });
        yield return new ConsoleCommand("clearphotodb", _ =>
        {
            PhotographDb.DebugClearEverything();
            LocalClient.Print("Clearing PhotoDB");
        });
        // "real" passes true to DeleteExcessPhotos and "dry" passes false, using the captured
        // save.
        yield return new ConsoleCommand("prunephotos", args =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("prunephotos", args));
            string pruneMode = args[0].ParseAsSpecificString("real", "dry");
            PhotographDb.DeleteExcessPhotos(pruneMode == "real", save);
        });
        // With a bird id it spectates that bird. Without one it stops spectating if active, or
        // otherwise starts on the first instantiated bird.
        yield return new ConsoleCommand("spectate", args =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("spectate", args));
            Spectator? spectator = State?.Debug.Spectator;

            if (spectator == null)
            {
                return;
            }

            if (args.HasIndex(0))
            {
                int birdId = args.Get(0, "Bird ID").ParseAsInt();
                // The bird comes from the marionette's RealBird, and an unknown id is reported and
                // skipped when that is null.
                Bird? target = State?.BirdAiClient.GetBirdMarionette(birdId).RealBird;
                if (target == null)
                {
                    LocalClient.Error($"Could not spectate Bird [{birdId}] because it doesn't exist");
                    return;
                }

                spectator.SetTarget(target);
            }
            else
            {
                if (spectator.IsActive)
                {
                    spectator.ReturnToPlayer();
                    return;
                }
                else
                {
                    Bird? nextBirdToSpectate = State?.BirdAiClient.AllInstantiatedBirds().FirstOrDefault();
                    if (nextBirdToSpectate == null)
                    {
                        LocalClient.Error("Nothing to spectate");
                        return;
                    }

                    spectator.SetTarget(nextBirdToSpectate);
                }
            }

            // The list generator is evaluated when called and returns an empty array once no world
            // exists.
            spectator.SetListGenerator(() =>
                State?.BirdAiClient.AllInstantiatedBirds().Cast<Node3D>() ?? Array.Empty<Node3D>());
        });

        // Asks the host to kick the player with the given name.
        yield return new ConsoleCommand("kick", args =>
        {
            string playerName = args[0].ParseAsString();
            State?.Host.KickPlayerByName(playerName);
        });
        // Adds the parsed integer to currency, so a negative value subtracts.
        yield return new ConsoleCommand("givemoney", args =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("givemoney", args));
            CoreState.SerializedState.SaveFile.Wallet.Currency += args[0].ParseAsInt();
        });

        yield return new ConsoleCommand("getpose", args =>
        {
            int birdId = args[0].ParseAsInt();
            // ?. is used on the marionette too, so a missing bird gives null instead of failing.
            Bird? bird = State?.BirdAiClient.GetBirdMarionette(birdId)?.RealBird;
            if (bird == null)
            {
                LocalClient.Error($"Could not find bird {birdId}");
                return;
            }

            LocalClient.Print(bird.Visuals.Pose);
        });

        // Controls the loading scrim. "increment" and "decrement" adjust a counter, "set" and
        // "clear" add or remove a named flag, and "fullclear" and "status" reset or report.
        yield return new ConsoleCommand("loadingscrim", args =>
        {
            string option = args.Get(0, "Command").ParseAsSpecificString("status", "decrement", "increment", "clear", "set", "fullclear");
            switch (option)
            {
                case "status":
                    LocalClient.Print(CoreState.LoadingStatus.Status());
                    break;
                case "increment":
                    CoreState.LoadingStatus.IncrementLoadingScrim();
                    break;
                case "decrement":
                    CoreState.LoadingStatus.DecrementLoadingScrim();
                    break;
                case "clear":
                    CoreState.LoadingStatus.RemoveLoadingScrimFlag(args.Get(1, "Flag Name").ParseAsString());
                    break;
                case "fullclear":
                    CoreState.LoadingStatus.FullClear();
                    break;
                case "set":
                    CoreState.LoadingStatus.AddLoadingScrimFlag(args.Get(1, "Flag Name").ParseAsString());
                    break;
            }
        });

        yield return new ConsoleCommand("lobbysettings", _ =>
        {
            // Needs a current Steam lobby id. Without one it prints an error and stops.
            if (CoreState.CurrentSteamLobbyId is not { } lobbyId)
            {
                LocalClient.Error("Not in lobby");
                return;
            }

            // Without a world the lobby settings line reads "Not in a lobby". Members are still
            // listed below.
            string lobbySettings = State?.LobbySettings.ToString() ?? "Not in a lobby";
            LocalClient.Print(lobbySettings);
            foreach (ulong memberId in SteamWrapper.Instance.GetMembersOfLobby(lobbyId))
            {
                LocalClient.Print(memberId, ": ", Steam.GetFriendPersonaName(memberId));
            }
        });

        // ReSharper disable once StringLiteralTypo
        yield return new ConsoleCommand("voicerange", args =>
        {
            // Passes the distance to the world debug object, which announces the new voice range.
            float range = args.Get(0, "distance").ParseAsFloat();
            State?.Debug.AnnounceVoiceRangeChange(range);
        });

        yield return new ConsoleCommand("voice", args =>
        {
            // The argument is parsed by enum name into VoiceArgument. Reset stops recording and
            // then starts it again.
            VoiceArgument setting = args.Get(0, "Argument").ParseAsEnum<VoiceArgument>();
            switch (setting)
            {
                case VoiceArgument.Reset:
                    SteamWrapper.Instance.StopVoiceRecording();
                    SteamWrapper.Instance.StartVoiceRecording();
                    break;
                case VoiceArgument.Disable:
                    SteamWrapper.Instance.StopVoiceRecording();
                    break;
                case VoiceArgument.Enable:
                    SteamWrapper.Instance.StartVoiceRecording();
                    break;
            }
        });

        // Audio bus tools. Buses are addressed by index, and "send" converts the destination index
        // to a name because SetBusSend takes a bus name.
        yield return new ConsoleCommand("bus", args =>
        {
            string option = args.Get(0, "Command")
                .ParseAsSpecificString("list", "send", "volume", "mute", "unmute");
            switch (option)
            {
                case "list":
                    for (int i = 0; i < AudioServer.BusCount; i++)
                    {
                        // Each line shows index, name, send target, linear volume and whether the
                        // bus is muted.
                        LocalClient.Print(
                            $"{i} - {AudioServer.GetBusName(i)} (-> {AudioServer.GetBusSend(i)}) volume = {AudioServer.GetBusVolumeLinear(i)}, {(AudioServer.IsBusMute(i) ? "MUTED" : "Active")}");
                    }

                    break;

                case "send":
                    int fromBus = args.Get(1, "Source").ParseAsInt();
                    int toBus = args.Get(2, "Destination").ParseAsInt();
                    AudioServer.SetBusSend(fromBus, AudioServer.GetBusName(toBus));
                    break;

                case "volume":
                    int volumeBusIndex = args.Get(1, "Bus").ParseAsInt();
                    float linearVolume = args.Get(2, "Volume").ParseAsFloat();
                    AudioServer.SetBusVolumeLinear(volumeBusIndex, linearVolume);
                    break;

                case "mute":
                    int muteIndex = args.Get(1, "Bus").ParseAsInt();
                    AudioServer.SetBusMute(muteIndex, true);
                    break;
                case "unmute":
                    int unmuteIndex = args.Get(1, "Bus").ParseAsInt();
                    AudioServer.SetBusMute(unmuteIndex, false);
                    break;
            }
        });

        yield return new ConsoleCommand("showcolliders", args =>
        {
            // Sets the scene tree's collision debug hint from a boolean argument.
            bool show = args.Get(0, "Value").ParseAsBool();
            GetTree().DebugCollisionsHint = show;
        });

        yield return new ConsoleCommand("busmeters", _ =>
        {
            CoreState.PopupManager.OpenPopup(_busMetersPopup, this);
        });

        // GetOrNull means nothing happens if no core can be found. The completion callback is
        // empty.
        yield return new ConsoleCommand("mainmenu", _ => { _core.GetOrNull(this)?.LoadMainMenu(_ => { }); });
        yield return new ConsoleCommand("leave", _ => { State?.Host.Leave(); });
        yield return new ConsoleCommand("lobbyinfo", _ =>
        {
            if (!CoreState.CurrentSteamLobbyId.HasValue)
            {
                LocalClient.Print("No lobby");
                return;
            }

            SteamLobbySnapshot? lobbyData = SteamWrapper.Instance.GetLobbySnapshot(CoreState.CurrentSteamLobbyId.Value);
            if (lobbyData == null)
            {
                LocalClient.Error("Lobby data came back null");
                return;
            }

            LocalClient.Print(lobbyData.ToString());
        });

        yield return new ConsoleCommand("thirdperson", _ =>
        {
            CoreState.Telemetry.Send(new TelemetryEventCheatUsed("thirdperson"));
            State?.Host.DoArbitraryAction(["thirdperson"]);
        });

        // Marks the host's lobby as public. If in a Steam lobby, it also sets the lobby type to
        // Public and the member limit to 100.
        yield return new ConsoleCommand("openlobby", _ =>
        {
            if (State != null)
            {
                State.Host.IsLobbyPublic = true;
            }

            if (CoreState.CurrentSteamLobbyId is {} lobbyId)
            {
                SteamWrapper.Instance.SetLobbyType(lobbyId, Steam.LobbyType.Public);
                SteamWrapper.Instance.SetMemberLimit(lobbyId, 100);
            }
        });

        yield return new ConsoleCommand("resetkeybinds", _ =>
        {
            CoreState.SerializedState.Settings.ResetKeybindsToDefault();
            LocalClient.Print("Reset keybinds to default");
        });

        // Parses a Godot Key name and stores the command string for it, replacing any earlier bind
        // for the same key.
        yield return new ConsoleCommand("bind", args =>
        {
            Key key = args.Get(0, "Key Name").ParseAsEnum<Key>();
            string command = args.Get(1, "Command").ParseAsString();
            LocalClient.Print($"Bound key {key} as `{command}`");
            _customBinds[key] = command;
        });

        // Encodes the current Steam lobby id into a code and places it on the clipboard.
        yield return new ConsoleCommand("lobbycode", _ =>
        {
            if (CoreState.CurrentSteamLobbyId is { } lobbyId)
            {
                DisplayServer.ClipboardSet(SteamWrapper.Instance.EncodeLobbyCode(lobbyId));
                LocalClient.Print("Lobby code copied to clipboard!");
            }
            else
            {
                LocalClient.Print("We're not in a steam lobby, couldn't generate code");
            }
        });

        // Prints the result of decoding the given lobby code.
        yield return new ConsoleCommand("decode", args =>
        {
            string lobbyCode = args.Get(0, "Lobby Code").ParseAsString();
            LocalClient.Print(SteamWrapper.Instance.DecodeLobbyCode(lobbyCode));
        });

        // Prints Hash64 of the input, then InverseHash64 applied to that hash, so both can be
        // compared with the input.
        yield return new ConsoleCommand("hash", args =>
        {
            ulong value = args.Get(0, "value").ParseAsULong();
            LocalClient.Print(Hashing.Hash64(value));
            LocalClient.Print("Reversed: ", Hashing.InverseHash64(Hashing.Hash64(value)));
        });

        yield return new ConsoleCommand("clearthumbnails", _ =>
        {
            CoreState.ThumbnailGenerator.ClearThumbnailCache();
        });

        // The offset is parsed before the world check. It is written to the in-hand item's type as
        // OffsetInHand.
        yield return new ConsoleCommand("itemoffset", args =>
        {
            Vector3 offset = args[0].ParseAsVector3();
            if (State == null)
            {
                LocalClient.Error("Must run in-game");
                return;
            }

            if (State.Hotbar.CurrentItem == null)
            {
                LocalClient.Print("Must have an item in-hand");
                return;
            }

            State.Hotbar.CurrentItem.ItemId.ItemType.ReadOrDefault().OffsetInHand =
                SerializedVector3.FromVector3(offset);
        });
        
        // Inventory tools. A world is required even though the changes go to the save file's
        // inventory.
        yield return new ConsoleCommand("inventory", args =>
        {
            if (State == null)
            {
                LocalClient.Error("Must be in-game to run this command");
                return;
            }

            string option = args.Get(0, "Command").ParseAsSpecificString("add", "list", "equip", "upgrade", "listall");
            switch (option)
            {
                case "listall":
                {
                    // Prints every possible item id in the order AllPossibleItemsSorted returns.
                    foreach (ItemId itemId in Inventory.AllPossibleItemsSorted())
                    {
                        LocalClient.Print(itemId);
                    }

                    break;
                }
                case "add":
                {
                    string itemName = args.Get(1, "Item Name").ParseAsString();
                    ItemId? itemId = GameConstants.FindMatchingItemId(itemName);
                    if (itemId == null)
                    {
                        LocalClient.Error($"Could not find an item matching `{itemName}`");
                        break;
                    }

                    // Consumables need a quantity as the third argument. Other items are granted
                    // once with no quantity.
                    int quantity = 1;
                    if (itemId.Value.IsConsumable())
                    {
                        quantity = args.Get(2, "Quantity").ParseAsInt();
                        CoreState.SerializedState.SaveFile.Inventory.GrantConsumable(itemId.Value, quantity);
                    }
                    else
                    {
                        CoreState.SerializedState.SaveFile.Inventory.GrantItem(itemId.Value);
                    }

                    // Telemetry is sent only after an item was actually granted. An unmatched name
                    // breaks out before reaching this.
                    CoreState.Telemetry.Send(new TelemetryEventCheatUsed("inventory", args));
                    break;
                }
                case "list":
                    // Prints the inventory through its own DebugPrint.
                    CoreState.SerializedState.SaveFile.Inventory.DebugPrint();
                    break;
                
                // Case for equipping items to hotbar
                case "equip":
                {
                    string itemName = args.Get(1, "Item Name").ParseAsString();
                    ItemId? itemId = GameConstants.FindMatchingItemId(itemName);
                    
                    // The hotbar slot is parsed before checking whether the item name matched.
                    int hotbarSlot = args.Get(2, "Hotbar Slot").ParseAsInt();
                
                    if (itemId == null)
                    {
                        LocalClient.Error($"Could not find an item matching `{itemName}`");
                        break;
                    }

                    // The matched item is assigned to the given hotbar slot in the save file's
                    // inventory.
                    CoreState.SerializedState.SaveFile.Inventory.SetHotbarSlot(hotbarSlot, itemId.Value);
                    break;
                }
            }
        });
    }

    /// <summary>
    /// Any peer can invoke this. CallLocal also runs it on the calling peer, so the sender sees the
    /// message too.
    /// </summary>
    [Godot.RpcAttribute(Godot.MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    public void PrintRpc(string message)
    {
        LocalClient.Print(message);
    }

    /// <summary>
    /// Yields up to three of the most frequent exact colours among nearly opaque pixels, most
    /// frequent first. A texture that fails to load or decompress yields nothing. Example: colour A
    /// on 10 pixels and B on 5 gives A then B.
    /// </summary>
    private IEnumerable<SerializedColorRgb> GetMostCommonColors(ResourceReference<Texture2D> textureReference)
    {
        Image? oldImage = textureReference.CachedResource.GetOrLoadOrNull()?.GetImage();
        if (oldImage == null)
        {
            yield break;
        }

        // Decompressing first lets GetPixel read the pixels. A failed decompress stops the whole
        // sequence.
        Error result = oldImage.Decompress();
        if (result != Error.Ok)
        {
            yield break;
        }

        Dictionary<Color, int> colorCount = new();
        for (int x = 0; x < oldImage.GetWidth(); x++)
        {
            for (int y = 0; y < oldImage.GetHeight(); y++)
            {
                Color color = oldImage.GetPixel(x, y);
                // Pixels with alpha below 240 out of 255 are skipped, so transparent edges do not
                // count.
                if (color.A8 < 240)
                {
                    continue;
                }

                // TryAdd creates a zero count only for new colours, then the count is incremented
                // for every pixel.
                colorCount.TryAdd(color, 0);
                colorCount[color]++;
            }
        }

        // ReSharper disable once ConvertClosureToMethodGroup
        List<KeyValuePair<Color, int>> sorted =
            colorCount.OrderByDescending(keyValue => keyValue.Value).ToList();
        if (sorted.Count == 0)
        {
            yield break;
        }

        // Takes at most three colours and stops early when fewer distinct colours exist.
        for (int numberOfColorsToTake = 3; numberOfColorsToTake > 0 && sorted.Count > 0; numberOfColorsToTake--)
        {
            yield return SerializedColorRgb.FromColor(sorted.First().Key);
            sorted.RemoveAt(0);
        }
    }

    /// <summary>
    /// Each frame it first moves queued log lines into the label. It then handles the toggle
    /// action, and only while the console is open and focused, cancel and Up/Down history.
    /// </summary>
    public override void _Process(double delta)
    {
        while (_messageBuffer.TryDequeue(out string? message))
        {
            // Append messages to UI (append so formatting/tags remain)
            if (_hasLoggedAMessage)
            {
                // A newline goes before every message except the first one since the label was
                // last cleared.
                MessageHistory.AppendText("\n");
            }

            MessageHistory.AppendText(message);
            _hasLoggedAMessage = true;
        }

        // Toggle console with the mapped action
        if (CoreState.Input.Raw.IsActionJustPressed(StringNameCache.Console) && CoreState.SerializedState.Settings.AllowConsole)
        {
            // Only toggles when settings allow the console. Showing also clears the input and
            // takes focus.
            ShowConsoleOverlay(!_isShowing, true);
        }

        // Focus is taken deferred, so these keys respond from the frame after the console opens.
        if (CoreState.Debug.IsConsoleOpen && LineEdit.HasFocus())
        {
            if (CoreState.Input.Raw.IsActionJustPressed(StringNameCache.UiCancel))
            {
                // Cancel hides the overlay and restores mouse lock and gamepad support.
                ShowConsoleOverlay(false, true);
            }

            if (CoreState.Input.Raw.IsActionJustPressed(StringNameCache.UiUp))
            {
                GoToPreviousCommand();
            }

            if (CoreState.Input.Raw.IsActionJustPressed(StringNameCache.UiDown))
            {
                GoToNextCommand();
            }
        }
    }

    /// <summary>
    /// Moves toward newer commands. Reaching position 0 clears the input, leaving history browsing.
    /// Example: from position 1 one Down press clears the line.
    /// </summary>
    private void GoToNextCommand()
    {
        _commandBufferPosition--;
        if (_commandBufferPosition <= 0)
        {
            _commandBufferPosition = 0;
            LineEdit.Clear();
            return;
        }

        UpdateTextBufferForCommandBuffer();
    }

    /// <summary>
    /// Moves toward older commands, clamped at the history size. Example: with 3 commands, five Up
    /// presses stop at position 3, the oldest entry.
    /// </summary>
    private void GoToPreviousCommand()
    {
        _commandBufferPosition++;
        int lastIndex = _commandBuffer.Count;
        if (_commandBufferPosition > lastIndex)
        {
            _commandBufferPosition = lastIndex;
        }

        UpdateTextBufferForCommandBuffer();
    }

    private void UpdateTextBufferForCommandBuffer()
    {
        // Converts the offset into a list index. For example, 3 commands at position 1 gives index
        // 2. Position 0 gives index Count, which is out of range, so the text is left alone.
        int bufferPosition = _commandBuffer.Count - _commandBufferPosition;
        if (_commandBuffer.IsValidIndex(bufferPosition))
        {
            LineEdit.Text = _commandBuffer[bufferPosition];
            // Move caret to end so further edits start at end
            LineEdit.CaretColumn = LineEdit.Text.Length;
        }
    }

    /// <summary>
    /// Voice command options, matched by name when the argument is parsed as an enum.
    /// </summary>
    private enum VoiceArgument
    {
        Reset,
        Disable,
        Enable
    }
}
