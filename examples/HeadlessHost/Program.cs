// The start: does the Godot host's part and no more. It makes the stand-in SceneTree with the game's root node
// (GameCore) in it, pumps frames until the game quits, and plays a player's input from standard input, one line each:
//   key NAME     presses and releases a key or action (an action of the InputMap, else a key name such as Escape)
//   type TEXT    types the text into the focused control and presses Enter
//   click PATH   clicks the button at that node path (as `screen` prints it)
//   screen       prints the visible controls with their node paths and text
//   quit         closes the window
// Commands run half a second of frames apart, so typed-ahead or piped input sees each one take effect.
using System.Collections.Concurrent;
using System.Diagnostics;
using BirdGame.Core;
using Godot;

const double frameSeconds = 1.0 / 60;
const int framesBetweenCommands = 30;

var tree = new SceneTree();
var core = new GameCore { Name = "GameCore" };
tree.Root.AddChild(core);

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line)
    {
        lines.Add(line);
    }

    // The end of the input closes the window.
    lines.Add("quit");
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
var frame = 0L;
var framesSinceCommand = 0;
var releases = new List<InputEvent>();
while (true)
{
    foreach (var release in releases)
    {
        Input.ParseInputEvent(release);
    }

    releases.Clear();
    if (framesSinceCommand >= framesBetweenCommands && lines.TryTake(out var line))
    {
        framesSinceCommand = 0;
        RunCommand(line.Trim());
    }

    if (tree.Step(frameSeconds))
    {
        break;
    }

    framesSinceCommand++;
    frame++;
    var wait = TimeSpan.FromSeconds(frame * frameSeconds) - clock.Elapsed;
    if (wait > TimeSpan.Zero)
    {
        Thread.Sleep(wait);
    }
}

// As the engine does once the main loop ends: the game leaves the tree.
tree.Root.RemoveChild(core);
core.Free();
return tree.ExitCode;

void RunCommand(string line)
{
    var space = line.IndexOf(' ');
    var command = space < 0 ? line : line[..space];
    var argument = space < 0 ? "" : line[(space + 1)..];
    try
    {
        switch (command)
        {
            case "key":
                PressKey(argument);
                break;
            case "type":
                TypeText(argument);
                break;
            case "click":
                Click(argument);
                break;
            case "screen":
                PrintScreen(tree.Root);
                break;
            case "quit":
                // The window's close button: every node hears the request; the game decides when to quit.
                tree.Root.PropagateNotification((int)Node.NotificationWMCloseRequest);
                if (tree.AutoAcceptQuit)
                {
                    tree.Quit();
                }

                break;
            case "":
                break;
            default:
                Console.WriteLine($"host: unknown command '{command}' (key, type, click, screen, quit)");
                break;
        }
    }
    catch (Exception e)
    {
        Console.Error.WriteLine($"host: {line}: {e}");
    }
}

void PressKey(string name)
{
    InputEvent press, release;
    if (InputMap.HasAction(name))
    {
        press = new InputEventAction { Action = name, Pressed = true, Strength = 1 };
        release = new InputEventAction { Action = name, Pressed = false };
    }
    else
    {
        var key = OS.FindKeycodeFromString(name);
        if (key == Key.None)
        {
            Console.WriteLine($"host: no action or key named '{name}'");
            return;
        }

        press = new InputEventKey { Keycode = key, PhysicalKeycode = key, Pressed = true };
        release = new InputEventKey { Keycode = key, PhysicalKeycode = key, Pressed = false };
    }

    // Held for one frame, so the game sees the press.
    Input.ParseInputEvent(press);
    releases.Add(release);
}

void TypeText(string text)
{
    foreach (var character in text)
    {
        var key = OS.FindKeycodeFromString(character == ' ' ? "Space" : character.ToString());
        Input.ParseInputEvent(new InputEventKey { Keycode = key, PhysicalKeycode = key, Unicode = character, Pressed = true });
        Input.ParseInputEvent(new InputEventKey { Keycode = key, PhysicalKeycode = key, Unicode = character, Pressed = false });
    }

    Input.ParseInputEvent(new InputEventKey { Keycode = Key.Enter, PhysicalKeycode = Key.Enter, Pressed = true });
    Input.ParseInputEvent(new InputEventKey { Keycode = Key.Enter, PhysicalKeycode = Key.Enter, Pressed = false });
}

void Click(string path)
{
    if (tree.Root.GetNodeOrNull(path) is not BaseButton button || !button.IsVisibleInTree())
    {
        Console.WriteLine($"host: no visible button at {path}");
        return;
    }

    if (button.Disabled)
    {
        return;
    }

    button.EmitSignal(BaseButton.SignalName.ButtonDown);
    button.EmitSignal(BaseButton.SignalName.ButtonUp);
    button.EmitSignal(BaseButton.SignalName.Pressed);
}

void PrintScreen(Node node)
{
    if (node is CanvasItem { Visible: false })
    {
        return;
    }

    var text = node switch
    {
        BaseButton => (node as Button)?.Text ?? "",
        Label label => label.Text,
        LineEdit lineEdit => lineEdit.Text,
        RichTextLabel richText => richText.GetParsedText(),
        _ => null,
    };
    if (text != null)
    {
        var focus = node == tree.Root.GuiGetFocusOwner() ? "*" : " ";
        Console.WriteLine($"{focus} {node.GetPath()} [{node.GetType().Name}] {Shorten(text)}");
    }

    foreach (var child in node.GetChildren())
    {
        PrintScreen(child);
    }
}

// Long texts (the console's history) show their end.
static string Shorten(string text)
{
    text = text.Replace("\n", " | ");
    return text.Length <= 400 ? text : "..." + text[^400..];
}
