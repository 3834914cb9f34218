// Stand-in for the Godot engine's C# API: high-level multiplayer (MultiplayerApi, MultiplayerPeer and its in-process link, ENet, [Rpc]).
namespace Godot;

public partial class PacketPeer : RefCounted
{
}

/// <summary>
/// A multiplayer peer. Peers in one process reach each other through an in-process link: a server listens on a key
/// (<see cref="ListenOn"/>), clients connect to that key (<see cref="ConnectTo"/>). The server is peer 1; the link
/// relays between clients through the server, as Godot's server relay does. Nothing leaves the process.
/// </summary>
public partial class MultiplayerPeer : PacketPeer
{
    public enum ConnectionStatus : long
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
    }

    public enum TransferModeEnum : long
    {
        /// <summary>
        /// Godot's Unreliable (0) isn't defined in this stub.
        /// </summary>
        UnreliableOrdered = 1,
        Reliable = 2,
    }

    private static readonly Dictionary<string, MultiplayerPeer> _listening = new();
    private static readonly Random _ids = new();

    private readonly Dictionary<int, MultiplayerPeer> _clients = new();
    private readonly Queue<LinkMessage> _inbox = new();
    private MultiplayerPeer? _server;
    private string? _key;
    private int _uniqueId;
    private ConnectionStatus _status = ConnectionStatus.Disconnected;

    public bool RefuseNewConnections { get; set; }

    public virtual ConnectionStatus GetConnectionStatus() => _status;

    public virtual int GetUniqueId() => _uniqueId;

    public uint GenerateUniqueId() => (uint)_ids.Next(2, int.MaxValue);

    // The in-process link.

    /// <summary>Becomes the server (peer 1) of the link named by the key.</summary>
    protected Error ListenOn(string key)
    {
        if (_status != ConnectionStatus.Disconnected)
            return Error.AlreadyInUse;
        lock (_listening)
        {
            if (_listening.TryGetValue(key, out MultiplayerPeer? other) && other._status == ConnectionStatus.Connected)
                return Error.CantCreate;
            _listening[key] = this;
        }
        _key = key;
        _uniqueId = 1;
        _status = ConnectionStatus.Connected;
        return Error.Ok;
    }

    /// <summary>
    /// Starts connecting to the server of the link named by the key; the next Poll connects (or fails when nothing
    /// listens there), as a real handshake would a moment later.
    /// </summary>
    protected Error ConnectTo(string key)
    {
        if (_status != ConnectionStatus.Disconnected)
            return Error.AlreadyInUse;
        _key = key;
        _uniqueId = (int)GenerateUniqueId();
        _status = ConnectionStatus.Connecting;
        return Error.Ok;
    }

    /// <summary>Called when a peer joins the link (on the server for each client, on a client for the server).</summary>
    protected virtual void OnLinkPeerConnected(int peerId, MultiplayerPeer remote)
    {
    }

    /// <summary>Called when a peer leaves the link.</summary>
    protected virtual void OnLinkPeerDisconnected(int peerId)
    {
    }

    public virtual void Poll()
    {
        if (_status != ConnectionStatus.Connecting || _key == null)
            return;
        MultiplayerPeer? server;
        lock (_listening)
            _listening.TryGetValue(_key, out server);
        if (server == null || server._status != ConnectionStatus.Connected || server.RefuseNewConnections)
        {
            _status = ConnectionStatus.Disconnected;
            return;
        }
        _server = server;
        _status = ConnectionStatus.Connected;
        foreach (var (id, other) in server._clients)
        {
            other.Post(new LinkMessage(LinkKind.PeerConnected, _uniqueId));
            Post(new LinkMessage(LinkKind.PeerConnected, id));
        }
        server._clients[_uniqueId] = this;
        server.Post(new LinkMessage(LinkKind.PeerConnected, _uniqueId));
        Post(new LinkMessage(LinkKind.PeerConnected, 1));
        server.OnLinkPeerConnected(_uniqueId, this);
        OnLinkPeerConnected(1, server);
    }

    public virtual void Close()
    {
        if (_status == ConnectionStatus.Disconnected && _key == null)
            return;
        if (_uniqueId == 1)
        {
            foreach (var (id, client) in _clients.ToArray())
                DropClient(id, client);
            lock (_listening)
            {
                if (_key != null && _listening.TryGetValue(_key, out MultiplayerPeer? registered) && registered == this)
                    _listening.Remove(_key);
            }
        }
        else if (_server != null)
        {
            _server.RemoveClient(_uniqueId);
            OnLinkPeerDisconnected(1);
        }
        _server = null;
        _key = null;
        _status = ConnectionStatus.Disconnected;
    }

    /// <summary>On the server: drops a client (it sees the server disconnect). On a client: closes.</summary>
    public virtual void DisconnectPeer(int peer, bool force = false)
    {
        if (_uniqueId != 1)
        {
            if (peer == 1)
                Close();
            return;
        }
        if (_clients.TryGetValue(peer, out MultiplayerPeer? client))
            DropClient(peer, client);
    }

    private void DropClient(int id, MultiplayerPeer client)
    {
        RemoveClient(id);
        client._server = null;
        client._status = ConnectionStatus.Disconnected;
        client.OnLinkPeerDisconnected(1);
    }

    private void RemoveClient(int id)
    {
        if (!_clients.Remove(id))
            return;
        Post(new LinkMessage(LinkKind.PeerDisconnected, id));
        foreach (MultiplayerPeer other in _clients.Values)
            other.Post(new LinkMessage(LinkKind.PeerDisconnected, id));
        OnLinkPeerDisconnected(id);
    }

    private void Post(LinkMessage message)
    {
        lock (_inbox)
            _inbox.Enqueue(message);
    }

    internal LinkMessage[] TakeInbox()
    {
        lock (_inbox)
        {
            LinkMessage[] messages = _inbox.ToArray();
            _inbox.Clear();
            return messages;
        }
    }

    /// <summary>Sends an RPC over the link: to one peer (&gt; 0), every peer (0) or every peer but one (&lt; 0).</summary>
    internal void SendRpc(int target, RpcMessage rpc)
    {
        MultiplayerPeer? server = _uniqueId == 1 ? this : _server;
        if (server == null || _status != ConnectionStatus.Connected)
            return;
        var everyone = new List<(int Id, MultiplayerPeer Peer)> { (1, server) };
        everyone.AddRange(server._clients.Select(c => (c.Key, c.Value)));
        foreach (var (id, peer) in everyone)
        {
            if (id == _uniqueId)
                continue;
            if ((target > 0 && id != target) || (target < 0 && id == -target))
                continue;
            peer.Post(new LinkMessage(LinkKind.Rpc, _uniqueId, rpc.Copy()));
        }
    }

    internal enum LinkKind
    {
        PeerConnected,
        PeerDisconnected,
        Rpc,
    }

    internal sealed record LinkMessage(LinkKind Kind, int PeerId, RpcMessage? Rpc = null);

    public new partial class SignalName : PacketPeer.SignalName
    {
        public static readonly StringName PeerConnected = "peer_connected";
        public static readonly StringName PeerDisconnected = "peer_disconnected";
    }
}

/// <summary>One remote call: the node's path, the method and its arguments.</summary>
internal sealed record RpcMessage(string Path, string Method, Variant[] Args)
{
    /// <summary>A copy whose arrays are not shared with the sender, as if the call had been serialized.</summary>
    public RpcMessage Copy() => this with { Args = Args.Select(CopyValue).ToArray() };

    private static Variant CopyValue(Variant value) => value.Obj switch
    {
        System.Array array => Variant.CreateFrom(array.Clone()),
        Collections.Array array => array.Duplicate(true),
        Collections.Dictionary dictionary => new Collections.Dictionary(dictionary),
        _ => value,
    };
}

/// <summary>The peer of a game without network: connected, peer 1, the server.</summary>
public partial class OfflineMultiplayerPeer : MultiplayerPeer
{
    public override ConnectionStatus GetConnectionStatus() => ConnectionStatus.Connected;

    public override int GetUniqueId() => 1;
}

/// <summary>ENet's peer: CreateServer/CreateClient use the in-process link under the key "enet:&lt;port&gt;".</summary>
public partial class ENetMultiplayerPeer : MultiplayerPeer
{
    /// <summary>
    /// maxClients and the channel and bandwidth arguments are ignored in this stub, so any number
    /// of clients can join, where Godot's ENet refuses clients beyond maxClients.
    /// </summary>
    public Error CreateServer(int port, int maxClients = 32, int maxChannels = 0, int inBandwidth = 0, int outBandwidth = 0)
    {
        Error error = ListenOn($"enet:{port}");
        // Every failure, including AlreadyInUse from an active peer, comes back as CantCreate
        // here, where Godot returns AlreadyInUse for a peer that is already active.
        return error == Error.Ok ? Error.Ok : Error.CantCreate;
    }

    /// <summary>
    /// Only the port picks the server here: address, channelCount, the bandwidths and localPort are
    /// ignored, so any address reaches the in-process server listening on that port.
    /// </summary>
    public Error CreateClient(string address, int port, int channelCount = 0, int inBandwidth = 0, int outBandwidth = 0, int localPort = 0)
    {
        Error error = ConnectTo($"enet:{port}");
        // As in CreateServer, AlreadyInUse from an active peer is turned into CantCreate, unlike
        // Godot.
        return error == Error.Ok ? Error.Ok : Error.CantCreate;
    }
}

/// <summary>
/// The multiplayer of a scene tree: holds the peer, polls it each frame (raising the connection events) and runs
/// the RPCs that arrive, checking each method's [Rpc] mode.
/// </summary>
public partial class MultiplayerApi : RefCounted
{
    public enum RpcMode : long
    {
        Disabled = 0,
        AnyPeer = 1,
        Authority = 2,
    }

    private MultiplayerPeer? _peer = new OfflineMultiplayerPeer();
    private MultiplayerPeer.ConnectionStatus _lastStatus = MultiplayerPeer.ConnectionStatus.Connected;
    private readonly HashSet<int> _connected = new();
    private int _remoteSender;

    public event Action<long> PeerConnected { add => AddSignalHandler(SignalName.PeerConnected, value); remove => RemoveSignalHandler(SignalName.PeerConnected, value); }
    public event Action<long> PeerDisconnected { add => AddSignalHandler(SignalName.PeerDisconnected, value); remove => RemoveSignalHandler(SignalName.PeerDisconnected, value); }
    public event Action ConnectionFailed { add => AddSignalHandler(SignalName.ConnectionFailed, value); remove => RemoveSignalHandler(SignalName.ConnectionFailed, value); }
    public event Action ServerDisconnected { add => AddSignalHandler(SignalName.ServerDisconnected, value); remove => RemoveSignalHandler(SignalName.ServerDisconnected, value); }

    /// <summary>The tree whose nodes the RPCs reach.</summary>
    internal SceneTree? Tree { get; set; }

    public MultiplayerPeer? MultiplayerPeer
    {
        get => _peer;
        set
        {
            if (value == _peer)
                return;
            if (value != null && value.GetConnectionStatus() == MultiplayerPeer.ConnectionStatus.Disconnected)
            {
                GD.PushError("Supplied MultiplayerPeer must be connecting or connected.");
                return;
            }
            _peer = value;
            _connected.Clear();
            _lastStatus = MultiplayerPeer.ConnectionStatus.Disconnected;
            UpdateStatus();
        }
    }

    public static MultiplayerApi CreateDefaultInterface() => new SceneMultiplayer();

    public bool HasMultiplayerPeer() => _peer != null;

    public int GetUniqueId()
    {
        if (_peer == null)
        {
            GD.PushError("No multiplayer peer is assigned. Unable to get unique ID.");
            return 0;
        }
        return _peer.GetUniqueId();
    }

    public int GetRemoteSenderId() => _remoteSender;

    public int[] GetPeers() => _connected.OrderBy(p => p).ToArray();

    private void UpdateStatus()
    {
        MultiplayerPeer.ConnectionStatus status = _peer?.GetConnectionStatus() ?? MultiplayerPeer.ConnectionStatus.Disconnected;
        if (status == _lastStatus)
            return;
        MultiplayerPeer.ConnectionStatus last = _lastStatus;
        _lastStatus = status;
        if (status == MultiplayerPeer.ConnectionStatus.Disconnected)
        {
            _connected.Clear();
            EmitSignal(last == MultiplayerPeer.ConnectionStatus.Connecting ? SignalName.ConnectionFailed : SignalName.ServerDisconnected);
        }
        else if (status == MultiplayerPeer.ConnectionStatus.Connected && last == MultiplayerPeer.ConnectionStatus.Connecting)
            EmitSignal(SignalName.ConnectedToServer);
    }

    /// <summary>Polls the peer: connection changes, joining and leaving peers, arriving RPCs.</summary>
    public Error Poll()
    {
        if (_peer == null)
            return Error.Ok;
        _peer.Poll();
        foreach (MultiplayerPeer.LinkMessage message in _peer.TakeInbox())
        {
            switch (message.Kind)
            {
                case MultiplayerPeer.LinkKind.PeerConnected:
                    if (_connected.Add(message.PeerId))
                    {
                        _peer.EmitSignal(MultiplayerPeer.SignalName.PeerConnected, (long)message.PeerId);
                        EmitSignal(SignalName.PeerConnected, (long)message.PeerId);
                    }
                    break;
                case MultiplayerPeer.LinkKind.PeerDisconnected:
                    if (_connected.Remove(message.PeerId))
                    {
                        _peer.EmitSignal(MultiplayerPeer.SignalName.PeerDisconnected, (long)message.PeerId);
                        EmitSignal(SignalName.PeerDisconnected, (long)message.PeerId);
                    }
                    break;
                case MultiplayerPeer.LinkKind.Rpc:
                    if (_peer.GetConnectionStatus() == MultiplayerPeer.ConnectionStatus.Connected)
                        ReceiveRpc(message.PeerId, message.Rpc!);
                    break;
            }
            if (_peer == null)
                return Error.Ok;
        }
        UpdateStatus();
        return Error.Ok;
    }

    /// <summary>Node.Rpc/RpcId: sends to the target (0 all, &lt; 0 all but one) and runs locally when the method's [Rpc] says CallLocal.</summary>
    internal Error SendRpc(Node node, int target, StringName method, Variant[] args)
    {
        if (_peer == null)
        {
            GD.PushError("Trying to call an RPC while no multiplayer peer is active.");
            return Error.Unconfigured;
        }
        if (!node.IsInsideTree())
        {
            GD.PushError("Trying to call an RPC on a node which is not inside SceneTree.");
            return Error.Unconfigured;
        }
        if (_peer.GetConnectionStatus() != MultiplayerPeer.ConnectionStatus.Connected)
        {
            GD.PushError("Trying to call an RPC via a multiplayer peer which is not connected.");
            return Error.ConnectionError;
        }
        var (info, config) = node.FindRpc(method, args.Length);
        if (info == null || config == null)
        {
            GD.PushError($"Unable to get the RPC configuration for the function \"{method}\" at path: \"{node.GetPath()}\".");
            return Error.InvalidParameter;
        }
        int self = _peer.GetUniqueId();
        bool callLocal = (target == 0 || target == self || (target < 0 && target != -self)) && config.CallLocal;
        // An RpcId to this peer's own id on a method without CallLocal returns Ok here with no
        // call and no error, unlike Godot, which reports that the call on yourself isn't allowed
        // and returns InvalidParameter.
        if (target != self)
            _peer.SendRpc(target, new RpcMessage(node.GetPath(), info.Name, args));
        if (callLocal)
        {
            int previous = _remoteSender;
            _remoteSender = self;
            try
            {
                ScriptCalls.Run(() => node.InvokeMethod(info, args));
            }
            finally
            {
                _remoteSender = previous;
            }
        }
        return Error.Ok;
    }

    private void ReceiveRpc(int from, RpcMessage rpc)
    {
        Node? node = Tree?.Root.GetNodeOrNull(rpc.Path);
        if (node == null)
        {
            GD.PushError($"RPC '{rpc.Method}' from peer {from}: no node at path \"{rpc.Path}\".");
            return;
        }
        var (info, config) = node.FindRpc(rpc.Method, rpc.Args.Length);
        if (info == null || config == null)
        {
            GD.PushError($"RPC '{rpc.Method}' is not an [Rpc] method of {node.GetPath()}.");
            return;
        }
        if (config.Mode == RpcMode.Disabled || (config.Mode == RpcMode.Authority && from != node.GetMultiplayerAuthority()))
        {
            GD.PushError($"RPC '{rpc.Method}' on {node.GetPath()} is not allowed from peer {from}.");
            return;
        }
        int previous = _remoteSender;
        _remoteSender = from;
        try
        {
            ScriptCalls.Run(() => node.InvokeMethod(info, rpc.Args));
        }
        finally
        {
            _remoteSender = previous;
        }
    }

    public new partial class SignalName : RefCounted.SignalName
    {
        public static readonly StringName PeerConnected = "peer_connected";
        public static readonly StringName PeerDisconnected = "peer_disconnected";
        public static readonly StringName ConnectedToServer = "connected_to_server";
        public static readonly StringName ConnectionFailed = "connection_failed";
        public static readonly StringName ServerDisconnected = "server_disconnected";
    }
}

public partial class SceneMultiplayer : MultiplayerApi
{
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RpcAttribute : Attribute
{
    public RpcAttribute(MultiplayerApi.RpcMode mode = MultiplayerApi.RpcMode.Authority) => Mode = mode;

    public MultiplayerApi.RpcMode Mode { get; }

    public bool CallLocal { get; init; }

    /// <summary>
    /// The link never reads this: every call arrives, in order, even when marked UnreliableOrdered,
    /// where Godot may drop unreliable packets.
    /// </summary>
    public MultiplayerPeer.TransferModeEnum TransferMode { get; init; } = MultiplayerPeer.TransferModeEnum.Reliable;
}
