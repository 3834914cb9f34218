// The config editor's part (the studio framework's, which is missing) for one member of a config, and no more. It
// starts the game as the host does (the stand-in SceneTree with GameCore at its root, which loads the configs and
// holds the game's state that the editors' previews read), finds the config by its name and the member by its JSON
// name, gives the member the field editor that its type's [CustomEditor] or its type picks, under GameCore, enters
// the values through the editor's own controls (its SpinBoxes and LineEdits, in order) and prints the member's JSON
// before and after.
//   dotnet run --project examples/ConfigEditor -- CONFIG MEMBER VALUE...     e.g. Robin stat_linger_time 9.5 4
using System.Globalization;
using System.Reflection;
using BirdGame.ConfigEditor;
using BirdGame.ConfigEditorBirdGame;
using BirdGame.Core;
using Godot;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;

const double frameSeconds = 1.0 / 60;

if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project examples/ConfigEditor -- CONFIG MEMBER VALUE...");
    return 1;
}

var tree = new SceneTree();
var core = new GameCore { Name = "GameCore" };
tree.Root.AddChild(core);
tree.Step(frameSeconds);
var exitCode = Edit(args[0], args[1], args[2..]);

// As the engine does once the main loop ends: the game leaves the tree.
tree.Root.RemoveChild(core);
core.Free();
return exitCode;

int Edit(string configName, string memberName, string[] values)
{
    // Names repeat across config types (Camera), so the config of that name that has the member.
    var field = ConfigServer.Instance.GetAllInstancesOfType<Config>()
        .Where(config => string.Equals(config.InstanceInfo.Name, configName, StringComparison.OrdinalIgnoreCase))
        .SelectMany(config => config.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(member => member.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == memberName)
            .Select(member => new ConfigField(config, member)))
        .FirstOrDefault();
    if (field == null)
    {
        Console.WriteLine($"no config {configName} with a member {memberName}");
        return 1;
    }

    var editor = EditorFor(field.AssociatedType);
    if (editor == null)
    {
        Console.WriteLine($"{configName} {memberName}: no field editor for its type ({field.AssociatedType.Name})");
        return 1;
    }

    Console.WriteLine($"{configName} {memberName}: {JsonConvert.SerializeObject(field.GetValue())}");
    // Initialized before it enters the tree: BirdDimensionsEditor wires its controls in _Ready.
    editor.Initialize(field);
    core.AddChild(editor);
    tree.Step(frameSeconds);
    var controls = Controls(editor).ToList();
    Console.WriteLine($"{editor.GetType().Name}: {controls.Count} controls to enter values in");
    foreach (var (control, value) in controls.Zip(values))
    {
        if (control is SpinBox spinBox)
        {
            spinBox.Value = double.Parse(value, CultureInfo.InvariantCulture);
        }
        else if (control is LineEdit lineEdit)
        {
            lineEdit.Text = value;
            lineEdit.EmitSignal(LineEdit.SignalName.TextSubmitted, value);
        }
    }

    tree.Step(frameSeconds);
    Console.WriteLine($"{configName} {memberName}: {JsonConvert.SerializeObject(field.GetValue())}");
    return 0;
}

// The editor scene that the type's [CustomEditor] names (the scenes are missing: each as the class at its root), else
// the field editor for the type.
static FieldEditor? EditorFor(Type type) => type.GetCustomAttribute<CustomEditorAttribute>()?.ScenePath switch
{
    "res://Scenes/ConfigEditor/BirdStatFieldEditor.tscn" => new RandomizedBirdStatEditor(),
    "res://Scenes/ConfigEditor/BirdDimensionsEditor.tscn" => new BirdDimensionsEditor(),
    _ when type == typeof(SerializedVector3) || type == typeof(Vector3) => new Vector3Editor(),
    _ when type == typeof(ResourceReference<Texture2D>) => new TextureReferenceEditor(),
    _ when Reflection.IsGenericOf(type, typeof(ResourceReference<>)) => new AnyResourceReferenceEditor(),
    _ when type.IsPrimitive && type != typeof(bool) => new NumberEditor(),
    _ => null,
};

// The controls that take a value under node, in tree order.
static IEnumerable<Control> Controls(Node node) =>
    node.GetChildren().SelectMany(child => child is SpinBox or LineEdit ? [(Control)child] : Controls(child));
