// Stand-in for the Godot engine's C# API: Node, the scene tree's element (children, paths, groups, lifecycle).
using System.Reflection;

namespace Godot;

public partial class Node : GodotObject
{
    public enum ProcessModeEnum : long
    {
        /// <summary>
        /// Pausable (1) of Godot's enum isn't defined in this stub; a value of 1 cast to this enum
        /// reaches the default arm of CanProcess and acts as Pausable.
        /// </summary>
        Inherit = 0,
        WhenPaused = 2,
        Always = 3,
        Disabled = 4,
    }

    public enum InternalMode : long
    {
        Disabled = 0,
    }

    public enum PhysicsInterpolationModeEnum : long
    {
        Off = 2,
    }

    public enum DuplicateFlags : long
    {
        Groups = 2,
    }

    public const long NotificationEnterTree = 10;
    public const long NotificationExitTree = 11;
    public const long NotificationReady = 13;
    public const long NotificationPhysicsProcess = 16;
    public const long NotificationProcess = 17;
    public const long NotificationParented = 18;
    public const long NotificationUnparented = 19;
    public const long NotificationWMCloseRequest = 1006;

    private static readonly Dictionary<(System.Type, string), bool> _overrides = new();

    private readonly List<Node> _children = new();
    private readonly HashSet<StringName> _groups = new();
    private StringName _name = "";
    private Node? _parent;
    private SceneTree? _tree;
    private bool _readyDone;
    private bool _readyNotified;
    private bool _readyRequested = true;
    private bool _queuedForDeletion;
    private bool _process;
    private bool _physicsProcess;
    private bool _processInput;
    private bool _processUnhandledInput;
    private bool _processUnhandledKeyInput;
    private bool _processShortcutInput;

    /// <summary>Made by the stand-in on the way to a node that a missing scene would have held.</summary>
    private bool _placeholder;

    private bool _exportsFilled;

    public event Action ChildOrderChanged { add => AddSignalHandler(SignalName.ChildOrderChanged, value); remove => RemoveSignalHandler(SignalName.ChildOrderChanged, value); }

    public StringName Name
    {
        get => _name;
        set
        {
            string name = ValidateName(value);
            if (_parent != null)
                name = _parent.UniqueChildName(this, name.Length == 0 ? DefaultName() : name, true);
            if (name == _name)
                return;
            _name = name;
            EmitSignal(SignalName.Renamed);
        }
    }

    public Node? Owner { get; set; }

    public ProcessModeEnum ProcessMode { get; set; }

    public int ProcessPriority { get; set; }

    public int ProcessPhysicsPriority { get; set; }

    public PhysicsInterpolationModeEnum PhysicsInterpolationMode { get; set; }

    public string SceneFilePath { get; set; } = "";

    // Virtuals of the lifecycle.

    public virtual void _EnterTree()
    {
    }

    public virtual void _ExitTree()
    {
    }

    public virtual void _Ready()
    {
    }

    public virtual void _Process(double delta)
    {
    }

    public virtual void _PhysicsProcess(double delta)
    {
    }

    public virtual string[] _GetConfigurationWarnings() => System.Array.Empty<string>();

    // Children and parent.

    public Node? GetParent() => _parent;

    public T GetParent<T>() where T : class => _parent as T;

    /// <summary>
    /// includeInternal is ignored in this stub, and AddChild ignores its internal mode, so every
    /// child counts, whereas Godot leaves internal children out unless includeInternal is true.
    /// </summary>
    public int GetChildCount(bool includeInternal = false) => _children.Count;

    public Collections.Array<Node> GetChildren(bool includeInternal = false) => new(_children);

    /// <summary>The stand-in's own view of the children (no copy).</summary>
    internal IReadOnlyList<Node> Children => _children;

    public int GetIndex(bool includeInternal = false) => _parent?._children.IndexOf(this) ?? -1;

    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        if (node._parent != null)
        {
            GD.PushError($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'.");
            return;
        }
        node._name = UniqueChildName(node, node._name.IsEmpty ? node.DefaultName() : (string)node._name, forceReadableName || !node._name.IsEmpty);
        _children.Add(node);
        node._parent = this;
        node._Notification((int)NotificationParented);
        if (_tree != null)
        {
            node.PropagateEnterTree(_tree);
            // As in Godot, a child added while its parent has yet to get ready gets ready along with the parent.
            if (_readyNotified)
                node.PropagateReady();
        }
        EmitSignal(SignalName.ChildOrderChanged);
    }

    public void RemoveChild(Node node)
    {
        if (node._parent != this)
        {
            GD.PushError($"Can't remove child '{node.Name}' of '{Name}': not its child.");
            return;
        }
        if (_tree != null)
            node.PropagateExitTree();
        _children.Remove(node);
        node._parent = null;
        node._Notification((int)NotificationUnparented);
        if (node.Owner != null && !node.Owner.IsAncestorOf(node))
            node.Owner = null;
        if (_tree != null)
            node.PropagateAfterExitTree();
        EmitSignal(SignalName.ChildOrderChanged);
    }

    public void MoveChild(Node childNode, int toIndex)
    {
        // A node that isn't this node's child is skipped silently in this stub, where Godot prints
        // an error.
        if (childNode._parent != this)
            return;
        _children.Remove(childNode);
        if (toIndex < 0)
            toIndex += _children.Count + 1;
        // An index past the end is clamped here (10 among three children puts the node last),
        // where Godot rejects it with an error.
        _children.Insert(Math.Clamp(toIndex, 0, _children.Count), childNode);
        EmitSignal(SignalName.ChildOrderChanged);
    }

    public bool IsAncestorOf(Node node)
    {
        for (Node? n = node._parent; n != null; n = n._parent)
        {
            if (n == this)
                return true;
        }
        return false;
    }

    public bool IsInsideTree() => _tree != null;

    /// <summary>
    /// Outside a tree this gives null with no message, where Godot also prints an error.
    /// </summary>
    public SceneTree GetTree() => _tree!;

    public Viewport GetViewport()
    {
        // This stub walks the parents even outside a tree, so a Viewport ancestor is found there,
        // where Godot returns null for a node that isn't in a tree.
        for (Node? n = this; n != null; n = n._parent)
        {
            if (n is Viewport viewport)
                return viewport;
        }
        return null!;
    }

    public Window GetWindow()
    {
        for (Node? n = this; n != null; n = n._parent)
        {
            if (n is Window window)
                return window;
        }
        return _tree?.Root!;
    }

    private string DefaultName() => "@" + GetClass() + "@" + GetInstanceId();

    private static string ValidateName(string name)
    {
        foreach (char c in ".:@/\"%")
            name = name.Replace(c, '_');
        return name;
    }

    private string UniqueChildName(Node node, string name, bool readable)
    {
        if (!_children.Exists(c => c != node && c._name == name))
            return name;
        string stem = name.TrimEnd("0123456789".ToCharArray());
        int number = stem.Length < name.Length ? int.Parse(name[stem.Length..]) : 1;
        string candidate;
        do
        {
            number++;
            candidate = readable ? stem + number : "@" + stem + "@" + number;
        } while (_children.Exists(c => c != node && c._name == candidate));
        return candidate;
    }

    // Paths.

    public NodePath GetPath()
    {
        var names = new List<string>();
        for (Node n = this; n._parent != null; n = n._parent)
            names.Add(n._name);
        names.Reverse();
        if (_tree != null)
            return "/" + string.Join("/", names.Prepend(_tree.Root.Name.ToString()));
        // Outside a tree this stub gives the names from below the topmost ancestor down to this
        // node (C under B under A gives "B/C"), where Godot prints an error and returns an empty
        // path.
        return string.Join("/", names);
    }

    /// <summary>
    /// useUniquePath is ignored in this stub, so the path never uses %Name shortcuts as Godot's
    /// can.
    /// </summary>
    public NodePath GetPathTo(Node node, bool useUniquePath = false)
    {
        var mine = new List<Node>();
        for (Node? n = this; n != null; n = n._parent)
            mine.Add(n);
        var up = new List<string>();
        var theirs = new List<string>();
        for (Node? n = node; n != null; n = n._parent)
        {
            int index = mine.IndexOf(n);
            if (index >= 0)
            {
                for (int i = 0; i < index; i++)
                    up.Add("..");
                theirs.Reverse();
                string path = string.Join("/", up.Concat(theirs));
                return path.Length == 0 ? "." : path;
            }
            theirs.Add(n._name);
        }
        // Nodes without a common ancestor give an empty path silently here, where Godot also
        // prints an error.
        return "";
    }

    private Node? ResolvePath(NodePath path, bool create, System.Type? lastType)
    {
        string text = path;
        Node? current = this;
        if (text.StartsWith('/'))
        {
            if (_tree == null)
                return null;
            current = null;
            foreach (string part in path.Names)
            {
                current = current == null
                    ? (part == _tree.Root.Name ? _tree.Root : null)
                    : current.FindDirectChild(part);
                if (current == null)
                    return null;
            }
            return current ?? _tree.Root;
        }
        string[] names = path.Names;
        for (int i = 0; i < names.Length && current != null; i++)
        {
            string part = names[i];
            bool last = i == names.Length - 1;
            Node? next;
            if (part == ".")
                next = current;
            else if (part == "..")
                next = current._parent;
            else if (part.StartsWith('%'))
            {
                Node scope = current.Owner ?? current;
                // Any descendant of the scope with that name matches here, the first found
                // depth-first, whereas Godot matches only nodes marked unique in that owner.
                next = scope.FindOwnedUnique(part[1..]);
                if (next == null && create)
                    next = scope.CreatePlaceholderChild(part[1..], last ? lastType! : typeof(Node), this);
            }
            else
            {
                next = current.FindDirectChild(part);
                if (next == null && create)
                    next = current.CreatePlaceholderChild(part, last ? lastType! : typeof(Node), this);
            }
            if (next != null && create && last && next._placeholder && !lastType!.IsInstanceOfType(next)
                && next.GetType().IsAssignableFrom(lastType))
                next = next.ReplacePlaceholder(lastType);
            current = next;
        }
        return current;
    }

    private Node? FindDirectChild(string name) => _children.Find(c => c._name == name);

    private Node? FindOwnedUnique(string name)
    {
        foreach (Node child in _children)
        {
            if (child._name == name)
                return child;
            if (child.FindOwnedUnique(name) is { } found)
                return found;
        }
        return null;
    }

    private static bool CanMake(System.Type type) =>
        !type.IsAbstract && !type.IsInterface && type.GetConstructor(System.Type.EmptyTypes) != null;

    private Node? CreatePlaceholderChild(string name, System.Type type, Node lookedUpFrom)
    {
        if (!CanMake(type))
            return null;
        var node = (Node)Activator.CreateInstance(type)!;
        node._name = ValidateName(name);
        node._placeholder = type == typeof(Node);
        node.Owner = lookedUpFrom.Owner ?? lookedUpFrom;
        AddChild(node, true);
        return node;
    }

    /// <summary>Swaps a plain Node the stand-in made on the way for a node of the type now asked for.</summary>
    private Node ReplacePlaceholder(System.Type type)
    {
        if (!CanMake(type))
            return this;
        var node = (Node)Activator.CreateInstance(type)!;
        node._name = _name;
        node.Owner = Owner;
        Node parent = _parent!;
        int index = GetIndex();
        // The children move over without leaving the tree, as if the node had had this type all along.
        node._children.AddRange(_children);
        foreach (Node child in _children)
            child._parent = node;
        _children.Clear();
        parent.RemoveChild(this);
        parent.AddChild(node, true);
        parent.MoveChild(node, index);
        Free();
        return node;
    }

    public Node GetNode(NodePath path)
    {
        // Unlike Godot, where a missing node is an error and null, a relative path here gets plain
        // Nodes made for its missing parts; absolute paths make nothing.
        Node? node = ResolvePath(path, true, typeof(Node));
        if (node == null)
            GD.PushError($"Node not found: \"{path}\" (relative to \"{GetPath()}\").");
        return node!;
    }

    /// <summary>
    /// The node at the path. A child that the missing scene would have held is made, of type T (and plain Nodes on
    /// the way), when T is a node class that can be made; else a missing node is an error and null.
    /// </summary>
    public T GetNode<T>(NodePath path) where T : class
    {
        bool makeable = typeof(Node).IsAssignableFrom(typeof(T)) && CanMake(typeof(T));
        Node? node = ResolvePath(path, makeable, makeable ? typeof(T) : null);
        if (node == null)
        {
            GD.PushError($"Node not found: \"{path}\" (relative to \"{GetPath()}\").");
            return null!;
        }
        return (T)(object)node;
    }

    public Node? GetNodeOrNull(NodePath path) => ResolvePath(path, false, null);

    public T? GetNodeOrNull<T>(NodePath path) where T : class => ResolvePath(path, false, null) as T;

    // Groups.

    // Processing.

    public void SetProcess(bool enable) => _process = enable;

    public void SetPhysicsProcess(bool enable) => _physicsProcess = enable;

    internal bool ProcessEnabled => _process;
    internal bool PhysicsProcessEnabled => _physicsProcess;
    internal bool InputEnabled => _processInput;
    internal bool UnhandledInputEnabled => _processUnhandledInput;
    internal bool UnhandledKeyInputEnabled => _processUnhandledKeyInput;
    internal bool ShortcutInputEnabled => _processShortcutInput;

    public bool CanProcess()
    {
        if (_tree == null)
            return false;
        ProcessModeEnum mode = ProcessModeEnum.Inherit;
        for (Node? n = this; n != null && mode == ProcessModeEnum.Inherit; n = n._parent)
            mode = n.ProcessMode;
        return mode switch
        {
            ProcessModeEnum.Disabled => false,
            ProcessModeEnum.Always => true,
            ProcessModeEnum.WhenPaused => _tree.Paused,
            _ => !_tree.Paused,
        };
    }

    public double GetPhysicsProcessDeltaTime() => _tree?.LastPhysicsDelta ?? 0;

    /// <summary>Whether the node's class overrides the named virtual of the stand-in.</summary>
    internal bool Overrides(string method)
    {
        System.Type type = GetType();
        lock (_overrides)
        {
            if (!_overrides.TryGetValue((type, method), out bool result))
            {
                result = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Any(m => m.Name == method && m.GetBaseDefinition().DeclaringType?.Assembly == typeof(Node).Assembly
                              && m.DeclaringType?.Assembly != typeof(Node).Assembly);
                _overrides[(type, method)] = result;
            }
            return result;
        }
    }

    // Lifecycle, in Godot's order.

    private void PropagateEnterTree(SceneTree tree)
    {
        _tree = tree;
        foreach (StringName group in _groups)
            tree.AddToGroup(group, this);
        if (!_exportsFilled)
        {
            _exportsFilled = true;
            ExportPlaceholders.Fill(this);
        }
        _Notification((int)NotificationEnterTree);
        OnEnterTree();
        ScriptCalls.Run(_EnterTree);
        EmitSignal(SignalName.TreeEntered);
        _parent?.EmitSignal(SignalName.ChildEnteredTree, this);
        tree.OnNodeEntered(this);
        foreach (Node child in _children.ToArray())
        {
            if (child._parent == this && child._tree == null)
                child.PropagateEnterTree(tree);
        }
    }

    /// <summary>Makes this node the root of a new tree.</summary>
    internal void EnterTreeAsRoot(SceneTree tree)
    {
        PropagateEnterTree(tree);
        PropagateReady();
    }

    private void PropagateReady()
    {
        _readyNotified = true;
        foreach (Node child in _children.ToArray())
        {
            if (child._parent == this)
                child.PropagateReady();
        }
        if (_tree == null || !_readyRequested)
            return;
        _readyRequested = false;
        _readyDone = true;
        if (Overrides(nameof(_Process))) _process = true;
        if (Overrides(nameof(_PhysicsProcess))) _physicsProcess = true;
        if (Overrides("_Input")) _processInput = true;
        if (Overrides("_UnhandledInput")) _processUnhandledInput = true;
        if (Overrides("_UnhandledKeyInput")) _processUnhandledKeyInput = true;
        if (Overrides("_ShortcutInput")) _processShortcutInput = true;
        _Notification((int)NotificationReady);
        ScriptCalls.Run(_Ready);
        EmitSignal(SignalName.Ready);
    }

    /// <summary>Sends the notification to this node, then to its descendants, parents first.</summary>
    public void PropagateNotification(int what)
    {
        _Notification(what);
        foreach (Node child in _children.ToArray())
            child.PropagateNotification(what);
    }

    private void PropagateExitTree()
    {
        for (int i = _children.Count - 1; i >= 0; i--)
        {
            if (i < _children.Count)
                _children[i].PropagateExitTree();
        }
        ScriptCalls.Run(_ExitTree);
        EmitSignal(SignalName.TreeExiting);
        _Notification((int)NotificationExitTree);
        OnExitTree();
        _parent?.EmitSignal(SignalName.ChildExitingTree, this);
        foreach (StringName group in _groups)
            _tree?.RemoveFromGroup(group, this);
        _tree?.OnNodeExited(this);
        _tree = null;
        _readyNotified = false;
    }

    private void PropagateAfterExitTree()
    {
        foreach (Node child in _children.ToArray())
            child.PropagateAfterExitTree();
        EmitSignal(SignalName.TreeExited);
    }

    /// <summary>The stand-in's hook when the node enters its tree, before _EnterTree.</summary>
    private protected virtual void OnEnterTree()
    {
    }

    /// <summary>The stand-in's hook when the node leaves its tree, after _ExitTree.</summary>
    private protected virtual void OnExitTree()
    {
    }

    // Freeing.

    public void QueueFree()
    {
        if (_queuedForDeletion)
            return;
        _queuedForDeletion = true;
        SceneTree.EnqueueFree(this, _tree);
    }

    public bool IsQueuedForDeletion() => _queuedForDeletion;

    private protected override void OnFree()
    {
        _parent?.RemoveChild(this);
        foreach (Node child in _children.ToArray())
        {
            RemoveChild(child);
            child.Free();
        }
        base.OnFree();
    }

    /// <summary>
    /// A copy of the node and its children: the engine's properties (local ones, not the Global* views) and the
    /// [Export] members are copied, with the groups when flags say so.
    /// </summary>
    public Node Duplicate(int flags = 15)
    {
        var copy = (Node)Activator.CreateInstance(GetType())!;
        CopyStoredMembers(copy);
        copy._name = _name;
        // Of the flags only Groups is read here; the signal, script and instantiation bits that
        // Godot honours are ignored, so signal connections are never copied.
        if ((flags & (int)DuplicateFlags.Groups) != 0)
            copy._groups.UnionWith(_groups);
        foreach (Node child in _children)
            copy.AddChild(child.Duplicate(flags), true);
        return copy;
    }

    private void CopyStoredMembers(Node copy)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        var types = new List<System.Type>();
        for (System.Type? type = GetType(); type != null && type != typeof(GodotObject); type = type.BaseType)
            types.Insert(0, type);
        foreach (System.Type type in types)
        {
            bool engine = type.Assembly == typeof(Node).Assembly;
            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                bool stored = engine
                    ? property.GetMethod?.IsPublic == true && property.SetMethod?.IsPublic == true && !property.Name.StartsWith("Global")
                      && property.Name is not (nameof(Name) or nameof(Owner))
                    : property.IsDefined(typeof(ExportAttribute));
                if (stored && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(copy, property.GetValue(this));
            }
            if (!engine)
            {
                foreach (FieldInfo field in type.GetFields(flags).Where(f => f.IsDefined(typeof(ExportAttribute))))
                    field.SetValue(copy, field.GetValue(this));
            }
        }
    }

    public override string ToString() => $"{_name}:<{GetClass()}#{GetInstanceId()}>";

    public new partial class MethodName : GodotObject.MethodName
    {
        public static readonly StringName AddChild = "add_child";
    }

    public new partial class PropertyName : GodotObject.PropertyName
    {
        public static readonly StringName Name = "name";
    }

    public new partial class SignalName : GodotObject.SignalName
    {
        public static readonly StringName Ready = "ready";
        public static readonly StringName Renamed = "renamed";
        public static readonly StringName TreeEntered = "tree_entered";
        public static readonly StringName TreeExiting = "tree_exiting";
        public static readonly StringName TreeExited = "tree_exited";
        public static readonly StringName ChildEnteredTree = "child_entered_tree";
        public static readonly StringName ChildExitingTree = "child_exiting_tree";
        public static readonly StringName ChildOrderChanged = "child_order_changed";
    }
}
