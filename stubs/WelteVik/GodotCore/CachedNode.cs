// Replaces the studio framework: node and resource look-ups that are made once and then reused.
using System;
using Godot;

namespace WelteVikGodot.Core;

/// <summary>A node found by its path from an owner node, looked up on first use and kept while it is valid.</summary>
public partial class CachedNode<T> where T : class
{
    private Node? _owner;
    private T? _cached;

    public NodePath Path { get; }

    public CachedNode(NodePath path)
    {
        Path = path;
    }

    public static implicit operator CachedNode<T>(string path) => new(path);

    /// <summary>owner.GetNode&lt;T&gt;(Path), cached for this owner; throws like GetNode when there is no such node.</summary>
    public T Get(Node owner)
    {
        if (IsCachedFor(owner))
        {
            return _cached!;
        }

        var node = owner.GetNode<T>(Path);
        _owner = owner;
        _cached = node;
        return node;
    }

    private bool IsCachedFor(Node owner) =>
        _cached != null && ReferenceEquals(_owner, owner) && (_cached is not GodotObject o || GodotObject.IsInstanceValid(o));
}

/// <summary>The nearest ancestor (parent, grandparent...) of a node that is a T; T may be an interface.</summary>
public partial class CachedAncestor<T> where T : class
{
    private Node? _from;
    private T? _cached;

    public T? GetOrNull(Node node)
    {
        if (_cached is Node cachedNode && ReferenceEquals(_from, node) && GodotObject.IsInstanceValid(cachedNode) &&
            cachedNode.IsAncestorOf(node))
        {
            return _cached;
        }

        _cached = null;
        _from = node;
        for (var current = node.GetParent(); current != null; current = current.GetParent())
        {
            if (current is T found)
            {
                _cached = found;
                break;
            }
        }

        return _cached;
    }
}

/// <summary>A scene loaded from its path on first use.</summary>
public partial class CachedPackedScene<T> where T : class
{
    private PackedScene? _scene;

    public string Path { get; }

    public CachedPackedScene(string path)
    {
        Path = path;
    }

    /// <summary>Throws when the scene does not load.</summary>
    public PackedScene GetOrLoad()
    {
        return GetOrLoadOrNull() ?? throw new System.InvalidOperationException($"Could not load scene {Path}");
    }

    public PackedScene? GetOrLoadOrNull()
    {
        if (_scene == null && !string.IsNullOrEmpty(Path))
        {
            _scene = ResourceLoader.Load<PackedScene>(Path);
        }

        return _scene;
    }

    /// <summary>Whether the path names a scene that loads.</summary>
    public bool IsValid() => GetOrLoadOrNull() != null;

    /// <summary>A new instance of the scene, as its root's type T.</summary>
    public T LoadAndInstantiate() => GetOrLoad().Instantiate<T>();

    /// <summary>
    /// Starts loading the scene on a background thread; poll the returned handle (e.g. once a
    /// frame) until it is no longer InProgress. The first Poll that finds the scene loaded
    /// instantiates it and passes the instance to onInstantiated.
    /// </summary>
    public SceneLoadingHandle<T> LoadAndInstantiateAsync(Action<T> onInstantiated)
    {
        if (_scene == null)
        {
            ResourceLoader.LoadThreadedRequest(Path);
        }

        return new SceneLoadingHandle<T>(this, onInstantiated);
    }

    /// <summary>The scene if it is loaded, taking over a finished background load; InProgress while it loads.</summary>
    internal ResourceLoader.ThreadLoadStatus PollLoad()
    {
        if (_scene != null)
        {
            return ResourceLoader.ThreadLoadStatus.Loaded;
        }

        var status = ResourceLoader.LoadThreadedGetStatus(Path);
        if (status == ResourceLoader.ThreadLoadStatus.Loaded)
        {
            _scene = ResourceLoader.LoadThreadedGet(Path) as PackedScene;
            if (_scene == null)
            {
                return ResourceLoader.ThreadLoadStatus.Failed;
            }
        }

        return status;
    }
}

/// <summary>A scene being loaded in the background by CachedPackedScene.LoadAndInstantiateAsync.</summary>
public partial class SceneLoadingHandle<T> where T : class
{
    private readonly CachedPackedScene<T> _scene;
    private readonly Action<T> _onInstantiated;
    private ResourceLoader.ThreadLoadStatus? _finalStatus;

    internal SceneLoadingHandle(CachedPackedScene<T> scene, Action<T> onInstantiated)
    {
        _scene = scene;
        _onInstantiated = onInstantiated;
    }

    /// <summary>The load's status; the first call that sees it Loaded also instantiates the scene and calls back.</summary>
    public ResourceLoader.ThreadLoadStatus Poll()
    {
        if (_finalStatus != null)
        {
            return _finalStatus.Value;
        }

        var status = _scene.PollLoad();
        if (status == ResourceLoader.ThreadLoadStatus.InProgress)
        {
            return status;
        }

        _finalStatus = status;
        if (status == ResourceLoader.ThreadLoadStatus.Loaded)
        {
            _onInstantiated(_scene.GetOrLoad().Instantiate<T>());
        }

        return status;
    }
}

/// <summary>A resource loaded from its path on first use.</summary>
public partial class CachedResource<T> where T : Resource
{
    private T? _resource;

    public string Path { get; }

    public CachedResource(string path)
    {
        Path = path;
    }

    /// <summary>Throws when the resource does not load as a T.</summary>
    public T GetOrLoad()
    {
        return GetOrLoadOrNull() ?? throw new System.InvalidOperationException($"Could not load {typeof(T).Name} {Path}");
    }

    public T? GetOrLoadOrNull()
    {
        if (_resource == null && !string.IsNullOrEmpty(Path))
        {
            _resource = ResourceLoader.Load<T>(Path);
        }

        return _resource;
    }

    /// <summary>A copy of the loaded resource that can be changed without touching the shared one.</summary>
    public T GetOrLoadDuplicate(bool subresources = false) => (T)GetOrLoad().Duplicate(subresources);

    /// <summary>Whether the path names a resource that loads as a T.</summary>
    public bool IsValid() => GetOrLoadOrNull() != null;
}
