// Stand-in for the Godot engine's C# API: SceneTree, whose frames the host pumps with Step.
using System.Collections.Concurrent;

namespace Godot;

public partial class MainLoop : GodotObject
{
}

public partial class SceneTree : MainLoop
{
    /// <summary>
    /// Runs a Godot-like frame only when the host calls Step, on the calling thread. A frame
    /// delivers queued input, then runs the physics callbacks and then the process callbacks on
    /// nodes collected from Root in priority order. Between these steps it drains deferred calls,
    /// queued frees, timers and async continuations posted to the tree's context. Deferred calls
    /// and frees requested while no tree is stepping wait in static queues until the next flush.
    /// Unlike Godot, there is no fixed physics tick: each Step runs physics exactly once, using the
    /// host's delta.
    /// </summary>
    [ThreadStatic]
    private static SceneTree? _stepping;

    private static readonly ConcurrentQueue<Action> _pendingDeferred = new();
    private static readonly List<Node> _pendingFree = new();

    private readonly Queue<Action> _deferred = new();
    private readonly List<Node> _deleteQueue = new();
    private readonly Dictionary<StringName, List<Node>> _groups = new();
    private readonly List<SceneTreeTimer> _timers = new();
    private readonly TreeSynchronizationContext _context;
    private bool _quit;

    private static readonly List<WeakReference<SceneTree>> _trees = new();

    /// <summary>Runs the action for each live tree (the display's window is every tree's root window).</summary>
    internal static void ForEachTree(Action<SceneTree> action)
    {
        List<SceneTree> trees;
        lock (_trees)
        {
            _trees.RemoveAll(w => !w.TryGetTarget(out _));
            trees = _trees.Select(w => w.TryGetTarget(out SceneTree? t) ? t : null).OfType<SceneTree>().ToList();
        }
        foreach (SceneTree tree in trees)
            action(tree);
    }

    public SceneTree()
    {
        lock (_trees)
            _trees.Add(new WeakReference<SceneTree>(this));
        _context = new TreeSynchronizationContext(this);
        SynchronizationContext.SetSynchronizationContext(_context);
        Root = new Window { Name = "root" };
        Root.EnterAsRoot(this);
    }

    public event Action ProcessFrame { add => AddSignalHandler(SignalName.ProcessFrame, value); remove => RemoveSignalHandler(SignalName.ProcessFrame, value); }

    public Window Root { get; }

    public bool Paused { get; set; }

    public bool AutoAcceptQuit { get; set; } = true;

    public bool DebugCollisionsHint { get; set; }


    /// <summary>The code given to Quit.</summary>
    public int ExitCode { get; private set; }

    public bool HasQuit => _quit;

    internal double LastProcessDelta { get; private set; }

    internal double LastPhysicsDelta { get; private set; }

    internal long FrameCount { get; private set; }

    public void Quit(int exitCode = 0)
    {
        // Only records the request, so Step returns true and the host must stop stepping; Godot
        // ends its main loop itself after the frame.
        _quit = true;
        ExitCode = exitCode;
    }

    /// <summary>
    /// The stand-in's frame: input events, physics process, multiplayer poll, process, deferred calls, queued frees,
    /// timers and async continuations. Returns true once Quit was called.
    /// </summary>
    public bool Step(double delta)
    {
        SceneTree? previousTree = _stepping;
        SynchronizationContext? previousContext = SynchronizationContext.Current;
        _stepping = this;
        SynchronizationContext.SetSynchronizationContext(_context);
        try
        {
            FrameCount++;
            Engine.FramesDrawn++;
            RunContinuations();
            FlushDeferred();
            DeliverInput();

            LastPhysicsDelta = delta;
            EmitSignal(SignalName.PhysicsFrame);
            Engine.InPhysicsFrame = true;
            foreach (Node node in ProcessList(n => n.PhysicsProcessEnabled, n => n.ProcessPhysicsPriority))
            {
                if (GodotObject.IsInstanceValid(node) && node.PhysicsProcessEnabled && node.CanProcess())
                {
                    node._Notification((int)Node.NotificationPhysicsProcess);
                    ScriptCalls.Run(() => node._PhysicsProcess(delta));
                }
            }
            Engine.InPhysicsFrame = false;
            FlushDeferred();

            LastProcessDelta = delta;
            EmitSignal(SignalName.ProcessFrame);
            RunContinuations();
            FlushDeferred();
            PollMultiplayer();
            foreach (Node node in ProcessList(n => n.ProcessEnabled, n => n.ProcessPriority))
            {
                if (GodotObject.IsInstanceValid(node) && node.ProcessEnabled && node.CanProcess())
                {
                    node._Notification((int)Node.NotificationProcess);
                    ScriptCalls.Run(() => node._Process(delta));
                }
            }
            FlushDeferred();
            FlushDeleteQueue();
            ProcessTimers(delta);
            RunContinuations();
            FlushDeferred();
            FlushDeleteQueue();
            Engine.ProcessFrames++;
            Engine.PhysicsFrames++;
        }
        finally
        {
            _stepping = previousTree;
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }
        return _quit;
    }

    private List<Node> ProcessList(Func<Node, bool> enabled, Func<Node, int> priority)
    {
        var list = new List<Node>();
        Collect(Root, list, enabled);
        return list.OrderBy(priority).ToList();
    }

    private static void Collect(Node node, List<Node> list, Func<Node, bool> enabled)
    {
        if (enabled(node))
            list.Add(node);
        foreach (Node child in node.Children)
            Collect(child, list, enabled);
    }

    // Deferred calls and queued frees.

    internal static void EnqueueDeferred(Action action)
    {
        if (_stepping != null)
            _stepping._deferred.Enqueue(action);
        else
            _pendingDeferred.Enqueue(action);
    }

    internal static void EnqueueFree(Node node, SceneTree? tree)
    {
        tree ??= _stepping;
        if (tree != null)
            tree._deleteQueue.Add(node);
        else
        {
            lock (_pendingFree)
                _pendingFree.Add(node);
        }
    }

    private void FlushDeferred()
    {
        while (_pendingDeferred.TryDequeue(out Action? pending))
            _deferred.Enqueue(pending);
        int guard = 0;
        while (_deferred.Count > 0 && guard++ < 100000)
            ScriptCalls.Run(_deferred.Dequeue());
    }

    private void FlushDeleteQueue()
    {
        lock (_pendingFree)
        {
            _deleteQueue.AddRange(_pendingFree);
            _pendingFree.Clear();
        }
        while (_deleteQueue.Count > 0)
        {
            Node[] nodes = _deleteQueue.ToArray();
            _deleteQueue.Clear();
            foreach (Node node in nodes)
                node.Free();
        }
    }

    // Async continuations run inside Step.

    private void RunContinuations() => _context.Run();

    private sealed class TreeSynchronizationContext : SynchronizationContext
    {
        private readonly SceneTree _tree;
        private readonly ConcurrentQueue<(SendOrPostCallback, object?)> _queue = new();

        public TreeSynchronizationContext(SceneTree tree) => _tree = tree;

        public override void Post(SendOrPostCallback d, object? state) => _queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object? state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public void Run()
        {
            int count = _queue.Count;
            for (int i = 0; i < count && _queue.TryDequeue(out var item); i++)
                ScriptCalls.Run(() => item.Item1(item.Item2));
        }
    }

    // Groups.

    internal void AddToGroup(StringName group, Node node)
    {
        if (!_groups.TryGetValue(group, out var nodes))
            _groups[group] = nodes = new List<Node>();
        if (!nodes.Contains(node))
            nodes.Add(node);
    }

    internal void RemoveFromGroup(StringName group, Node node)
    {
        if (_groups.TryGetValue(group, out var nodes))
            nodes.Remove(node);
    }

    internal void OnNodeEntered(Node node) => EmitSignal(SignalName.NodeAdded, node);

    internal void OnNodeExited(Node node) => EmitSignal(SignalName.NodeRemoved, node);

    // Timers.

    public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
    {
        // processInPhysics and ignoreTimeScale are ignored here: the timer always counts down in
        // the process part of Step, scaled by Engine.TimeScale, whereas Godot honours both
        // arguments.
        var timer = new SceneTreeTimer(timeSec, processAlways);
        _timers.Add(timer);
        return timer;
    }

    private void ProcessTimers(double delta)
    {
        foreach (SceneTreeTimer timer in _timers.ToArray())
        {
            if (Paused && !timer.ProcessAlways)
                continue;
            timer.TimeLeft -= delta * Engine.TimeScale;
            if (timer.TimeLeft <= 0)
            {
                _timers.Remove(timer);
                timer.TimeLeft = 0;
                timer.EmitSignal(SceneTreeTimer.SignalName.Timeout);
            }
        }
    }

    public new partial class SignalName : MainLoop.SignalName
    {
        public static readonly StringName ProcessFrame = "process_frame";
        public static readonly StringName PhysicsFrame = "physics_frame";
        public static readonly StringName NodeAdded = "node_added";
        public static readonly StringName NodeRemoved = "node_removed";
    }
}

public partial class SceneTreeTimer : RefCounted
{
    internal SceneTreeTimer(double timeSec, bool processAlways)
    {
        TimeLeft = timeSec;
        ProcessAlways = processAlways;
    }

    public event Action Timeout { add => AddSignalHandler(SignalName.Timeout, value); remove => RemoveSignalHandler(SignalName.Timeout, value); }

    public double TimeLeft { get; set; }

    internal bool ProcessAlways { get; }

    public new partial class SignalName : RefCounted.SignalName
    {
        public static readonly StringName Timeout = "timeout";
    }
}
