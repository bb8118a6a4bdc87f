/*
 * Runs a client/server networking layer end to end inside one process over a real loopback socket.
 * The constructor maps RPC names through the RPC enum, registers three avatar prefabs under
 * resource paths, and starts a server whose connect and disconnect callbacks fill _players and
 * _serverLog. Tests then add clients with Join, create avatars with Spawn, and check which copies
 * and components receive spawn callbacks and RPCs. Avatar and Sidekick record each call as a
 * string, so assertions can compare exact ordered lists. Delivery takes frames, so most checks
 * poll with Until before asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using vNET;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The constructor hands this type to vNetwork.RPCNamesEnum, and every RPC in these tests names
    /// its target method through it; Hello and Move match the method names on Avatar and Sidekick.
    /// </summary>
    public enum RPC { Hello, Move }

    /// <summary>
    /// The kind field records which of the three prefabs (Server, Proxy, Owner) an instance came
    /// from, because the constructor sets it per prefab and Avatars filters on it.
    /// </summary>
    public class Avatar : vNET.MonoBehaviour
    {
        public string kind;
        public readonly List<string> calls = new List<string>();

        /// <summary>
        /// Appends "spawn name level", plus " from id" only when info is non-null; the tests expect
        /// the server copy to get a sender (e.g. "spawn Bob 3 from 1") and the client copies to get
        /// none.
        /// </summary>
        void vNET_OnNetworkInstantiate(string name, int level, NetworkMessageInfo info)
        {
            calls.Add("spawn " + name + " " + level + (info == null ? "" : " from " + info.sender.id));
        }

        void Hello(string text) { calls.Add("Hello " + text); }
        /// <summary>
        /// The trailing NetworkMessageInfo lets the receiver log the sender id, which the
        /// client-to-server test uses to check that player 2 is reported as the caller.
        /// </summary>
        void Move(Vector3 to, NetworkMessageInfo info) { calls.Add("Move " + to + (info == null ? "" : " from " + info.sender.id)); }
    }

    /// <summary>
    /// A second behaviour with its own Hello on the same prefab, so tests can tell RPCs aimed at
    /// one component type or instance apart from RPCs that reach every component.
    /// </summary>
    public class Sidekick : vNET.MonoBehaviour
    {
        public readonly List<string> calls = new List<string>();
        void Hello(string text) { calls.Add("Hello " + text); }
    }

    public class NetworkTests : TestBase
    {
        readonly vNetworkServer _server;
        /// <summary>
        /// The port StartServer actually returned, which Join connects to.
        /// </summary>
        readonly int _port;
        /// <summary>
        /// Server-side players in connect order, so _players[0] is the first client joined in a
        /// test (id 1) and _players[1] the second (id 2).
        /// </summary>
        readonly List<NetworkPlayer> _players = new List<NetworkPlayer>();
        readonly List<string> _serverLog = new List<string>();
        /// <summary>
        /// Every network Dispose must disconnect: the server plus each client made by Join.
        /// </summary>
        readonly List<vNetwork> _networks = new List<vNetwork>();
        /// <summary>
        /// The reason each client got in OnDisconnectedFromServer; a key appearing here is what the
        /// disconnect tests wait for.
        /// </summary>
        readonly Dictionary<vNetworkClient, string> _disconnected = new Dictionary<vNetworkClient, string>();

        public NetworkTests(AppFixture app) : base(app)
        {
            // Set before any network or RPC is created, so the enum is known when calls are sent.
            vNetwork.RPCNamesEnum = typeof(RPC);
            // Each prefab carries a NetworkView, an Avatar tagged with its kind, and a Sidekick;
            // Spawn passes the three paths to NetworkInstantiate.
            foreach (var kind in new[] { "Server", "Proxy", "Owner" })
                Host.AddResource("Avatar/" + kind, Host.Prefab("Avatar" + kind, go =>
                {
                    go.AddComponent<NetworkView>();
                    go.AddComponent<Avatar>().kind = kind;
                    go.AddComponent<Sidekick>();
                }));
            _server = vNetwork.AddServerNetwork("Server");
            _networks.Add(_server);
            // The hail is read as a string and then an Int32, the order Join writes them (name,
            // name.Length), so Alice logs "connected 1 Alice 5".
            _server.OnPlayerConnected = (player, hail) =>
            {
                _players.Add(player);
                _serverLog.Add("connected " + player.id + " " + hail.ReadString() + " " + hail.ReadInt32());
            };
            _server.OnPlayerDisconnected = (player, reason) => _serverLog.Add("disconnected " + player.id + " " + reason);
            // Port 0 lets the server take any free port.
            _port = _server.StartServer(0);
        }

        public override void Dispose()
        {
            // Each network listed in _networks is disconnected with the reason "end" before the
            // prefab resources are reset and the base teardown runs.
            foreach (var network in _networks) network.Disconnect("end");
            foreach (var kind in new[] { "Server", "Proxy", "Owner" }) Host.AddResource("Avatar/" + kind, null);
            base.Dispose();
        }

        /// <summary>
        /// Creates a client, connects with the hail data (name, name length) and blocks until the
        /// client reports connected and the server has exactly one more player. When it returns,
        /// the newest entry of _players is this client. onBuffered is installed before Connect, so
        /// the handler is already in place when the server sends buffered calls.
        /// </summary>
        vNetworkClient Join(string name, Action<NetworkBufferedRPC[]> onBuffered = null)
        {
            var client = vNetwork.AddClientNetwork(name);
            _networks.Add(client);
            bool connected = false;
            client.OnConnectedToServer = () => connected = true;
            client.OnDisconnectedFromServer = reason => _disconnected[client] = reason;
            client.OnPreBufferedRPCs = onBuffered;
            // Snapshot taken before Connect, so the wait checks for exactly one new player.
            int players = _players.Count;
            client.Connect("localhost", _port, name, name.Length);
            Assert.True(Until(() => connected && _players.Count == players + 1));
            return client;
        }

        static List<Avatar> Avatars(string kind)
        {
            // Server and clients share one scene, so this finds the Server, Proxy and Owner copies
            // alike; the kind filter separates them.
            return Object.FindObjectsOfType(typeof(Avatar)).Cast<Avatar>().Where(a => a.kind == kind).ToList();
        }

        GameObject Spawn(NetworkPlayer owner)
        {
            int owners = Avatars("Owner").Count;
            // The server gets the Server prefab, the given owner gets Owner and every other player
            // gets Proxy, at (1,2,3) turned 90° about y, with spawn arguments "Bob" and 3.
            var spawned = _server.NetworkInstantiate("Avatar/Server", "Avatar/Proxy", "Avatar/Owner", owner,
                new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), "Bob", 3);
            // Waits for one more Owner copy; the returned object is the server-side instance.
            Until(() => Avatars("Owner").Count > owners);
            return spawned;
        }

        [Fact]
        public void Connect_WithData_ThenDisconnectWithAReasonSeenOnBothSides()
        {
            var client = Join("Alice");
            // The first client gets player id 1.
            Assert.Equal(new[] { "connected 1 Alice 5" }, _serverLog);
            Assert.True(client.isConnected);

            client.Disconnect("gone fishing");
            Assert.True(Until(() => _serverLog.Count == 2 && _disconnected.ContainsKey(client)));
            Assert.Equal("disconnected 1 gone fishing", _serverLog[1]);
            Assert.Equal("gone fishing", _disconnected[client]);
            Assert.False(client.isConnected);
            // Once the client has left, the server's player list is empty.
            Assert.Empty(_server.networkPlayers);

            // Carol is logged later as player 2, so the id of the departed client is not handed
            // out again.
            var other = Join("Carol");
            // A server-wide disconnect reaches each client with the server's reason and is logged
            // on the server as well.
            _server.Disconnect("closing");
            Assert.True(Until(() => _disconnected.ContainsKey(other)));
            Assert.Equal("closing", _disconnected[other]);
            Assert.Equal("disconnected 2 closing", _serverLog.Last());
        }

        [Fact]
        public void Connecting_WhereNothingListens_EndsDisconnected()
        {
            // Binding port 0 yields a free port; stopping the listener right away leaves nothing
            // listening there. The client is not added to _networks, so Dispose does not touch it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var client = vNetwork.AddClientNetwork("Lost");
            string reason = null;
            client.OnDisconnectedFromServer = r => reason = r;
            client.Connect("localhost", port);

            // A failed connection is expected to end in OnDisconnectedFromServer with some reason,
            // never in a connected state.
            Assert.True(Until(() => reason != null));
            Assert.False(client.isConnected);
        }

        [Fact]
        public void NetworkInstantiate_GivesTheOwnerItsPrefab_AndTheOthersTheProxy()
        {
            Join("Alice");
            Join("Bob");
            // Alice (player 1) owns the object, so Alice's client gets the Owner prefab and Bob's
            // client gets the Proxy.
            Spawn(_players[0]);

            Assert.True(Until(() => Avatars("Proxy").Count == 1));
            var server = Avatars("Server").Single();
            var owner = Avatars("Owner").Single();
            var proxy = Avatars("Proxy").Single();
            Assert.Equal(new[] { "spawn Bob 3 from 1" }, server.calls);
            Assert.Equal(new[] { "spawn Bob 3" }, owner.calls);
            Assert.True(owner.networkView.isMine);
            Assert.False(proxy.networkView.isMine);
            // The first instantiated view takes id 1000 on both server and client, above the 1–999
            // range reserved for manual views (see the warning checked at the end of the file).
            Assert.Equal(1000, server.networkView.id);
            Assert.Equal(1000, proxy.networkView.id);
            Assert.Same(_players[0], server.networkView.owner);
            Assert.Equal(new Vector3(1, 2, 3), proxy.transform.position);
            // Compared to three decimal places, because the rotation is rebuilt from a quaternion.
            Assert.Equal(90, proxy.transform.rotation.eulerAngles.y, 3);
        }

        [Fact]
        public void RPCsFromTheServer_ReachThePlayersOfEachMode()
        {
            Join("Alice");
            Join("Bob");
            var view = Spawn(_players[0]).GetComponent<NetworkView>();
            Assert.True(Until(() => Avatars("Proxy").Count == 1));
            var server = Avatars("Server").Single();
            var owner = Avatars("Owner").Single();
            var proxy = Avatars("Proxy").Single();

            // Expected routing: All reaches every copy; Owner only the owner copy; AllExceptOwner
            // the server and proxy; Server only the server copy; a single player (Bob) only the
            // proxy; the player list both clients; an array of server-side avatars only their
            // owners.
            view.RPC(RPC.Hello, RPCMode.All, "all");
            view.RPC(RPC.Hello, RPCMode.Owner, "owner");
            view.RPC(RPC.Hello, RPCMode.AllExceptOwner, "others");
            view.RPC(RPC.Hello, RPCMode.Server, "server");
            view.RPC(RPC.Hello, _players[1], "target");
            view.RPC(RPC.Hello, _players, "targets");
            view.RPC(RPC.Hello, new[] { server }, "owners");
            // Passing a type sends only to that component type on every copy; passing a component
            // instance with a player sends to that component type on Bob's proxy alone.
            view.RPC(typeof(Sidekick), RPC.Hello, RPCMode.All, "typed");
            view.RPC(server.GetComponent<Sidekick>(), RPC.Hello, _players[1], "typed target");
            // Waits for the last deliveries to the sidekicks, then gives three more frames so that
            // any stray call would show up in the exact-list checks.
            Assert.True(Until(() => proxy.GetComponent<Sidekick>().calls.Count == 2 && owner.GetComponent<Sidekick>().calls.Count == 1));
            Frames(3);

            Assert.Equal(new[] { "spawn Bob 3 from 1", "Hello all", "Hello others", "Hello server" }, server.calls);
            Assert.Equal(new[] { "spawn Bob 3", "Hello all", "Hello owner", "Hello targets", "Hello owners" }, owner.calls);
            Assert.Equal(new[] { "spawn Bob 3", "Hello all", "Hello others", "Hello target", "Hello targets" }, proxy.calls);
            Assert.Equal(new[] { "Hello typed" }, server.GetComponent<Sidekick>().calls);
            Assert.Equal(new[] { "Hello typed" }, owner.GetComponent<Sidekick>().calls);
            Assert.Equal(new[] { "Hello typed", "Hello typed target" }, proxy.GetComponent<Sidekick>().calls);
        }

        [Fact]
        public void AnRPCAimedAtAComponent_RunsLocallyOnThatComponent()
        {
            // A manual view on the server network with no clients involved.
            var ship = new GameObject("Ship");
            var view = ship.AddComponent<NetworkView>();
            var avatar = ship.AddComponent<Avatar>();
            var sidekick = ship.AddComponent<Sidekick>();
            view.InitManualNetworkView("Server", 7);

            // Aimed at one component with mode Server, the call runs at once on that Sidekick
            // only; the Avatar on the same object records nothing.
            view.RPC(sidekick, RPC.Hello, RPCMode.Server, "aimed");
            Assert.Empty(avatar.calls);
            Assert.Equal(new[] { "Hello aimed" }, sidekick.calls);
        }

        [Fact]
        public void AnRPCFromAClient_ReachesTheServerWithItsSender()
        {
            Join("Alice");
            Join("Bob");
            // Bob (player 2) owns this object, so the Owner copy lives on Bob's client.
            Spawn(_players[1]);
            var owner = Avatars("Owner").Single();
            var server = Avatars("Server").Single();

            owner.networkView.RPC(RPC.Move, RPCMode.Server, new Vector3(4, 5, 6));
            // calls[0] is the spawn entry, so the Move is the second entry.
            Assert.True(Until(() => server.calls.Count == 2));
            Assert.Equal("Move (4, 5, 6) from 2", server.calls[1]);
        }

        [Fact]
        public void BufferedCalls_ReachALaterPlayer_InOrder_OrAreDroppedWithoutAHandler()
        {
            Join("Alice");
            var view = Spawn(_players[0]).GetComponent<NetworkView>();
            // After the true-flag call below, Bob is expected to get "two" but not "one"; "not the
            // owner" reaches Bob's proxy, "Alice only" is aimed at the players present now (only
            // Alice), and "later" goes only to Sidekick components.
            view.RPC(RPC.Hello, RPCMode.AllBuffered, "one");
            view.RPC(RPC.Hello, true, RPCMode.AllBuffered, "two");
            view.RPC(RPC.Hello, RPCMode.AllExceptOwnerBuffered, "not the owner");
            view.BufferedRPC(RPC.Hello, _players, "Alice only");
            view.RPC(typeof(Sidekick), RPC.Hello, RPCMode.Buffered, "later");

            NetworkBufferedRPC[] buffered = null;
            // Bob's handler runs each buffered entry; the test expects four entries, all for view
            // 1000.
            Join("Bob", rpcs =>
            {
                buffered = rpcs;
                foreach (var rpc in rpcs) rpc.Execute();
            });
            Assert.True(Until(() => buffered != null));
            Assert.Equal(new[] { 1000, 1000, 1000, 1000 }, buffered.Select(b => b.networkViewID));
            var proxy = Avatars("Proxy").Single();
            Assert.Equal(new[] { "spawn Bob 3", "Hello two", "Hello not the owner" }, proxy.calls);
            Assert.Equal(new[] { "Hello later" }, proxy.GetComponent<Sidekick>().calls);

            // Removes the buffered Hello calls of this view, both the Avatar ones and the Sidekick
            // one.
            view.RemoveBufferedRPC(RPC.Hello);
            // Carol installs no buffered handler; after ten frames there is still only Bob's
            // proxy, so nothing was replayed for her.
            Join("Carol");
            Frames(10);
            Assert.Single(Avatars("Proxy"));

            buffered = null;
            // Dave only stores the entries, and one is expected to remain after the Hello calls
            // were removed.
            Join("Dave", rpcs => buffered = rpcs);
            Assert.True(Until(() => buffered != null));
            Assert.Single(buffered);
        }

        [Fact]
        public void ABufferedCallThatCantBeWritten_ThrowsAtTheCall_AndLaterPlayersStillJoin()
        {
            var view = new GameObject("Door").AddComponent<NetworkView>();
            view.InitManualNetworkView("Server", 8);

            // A char argument cannot be written, and the Lidgren NetException is raised at the
            // call. A client joining later gets an empty buffer, so the failed call was not kept.
            Assert.Throws<Lidgren.Network.NetException>(() => view.RPC(RPC.Hello, RPCMode.Buffered, 'q'));
            NetworkBufferedRPC[] buffered = null;
            Join("Alice", rpcs => buffered = rpcs);
            Assert.True(Until(() => buffered != null));
            Assert.Empty(buffered);
        }

        [Fact]
        public void NetworkDestroy_RemovesTheObjectOnEverySide()
        {
            Join("Alice");
            Join("Bob");
            var spawned = Spawn(_players[0]);
            Assert.True(Until(() => Avatars("Proxy").Count == 1));

            // Removal is expected on the server and on both clients, and the server's view list
            // ends empty.
            _server.NetworkDestroy(spawned);
            Assert.True(Until(() => Object.FindObjectsOfType(typeof(Avatar)).Length == 0));
            Assert.Empty(_server.networkViews);
        }

        [Fact]
        public void ManualNetworkViews_ReceiveRPCs_AndMistakesAreWarned()
        {
            var client = Join("Alice");
            // A server view with manual id 5; the client-side door below is built to match it.
            var serverView = new GameObject("Door").AddComponent<NetworkView>();
            serverView.InitManualNetworkView("Server", 5);
            var clientDoor = new GameObject("Door");
            // Kept inactive while the private id and network name are set through Set, and
            // activated only after the view carries id 5 and the network "Alice".
            clientDoor.SetActive(false);
            Set(clientDoor.AddComponent<NetworkView>(), "_id", 5);
            Set(clientDoor.GetComponent<NetworkView>(), "associatedNetworkName", "Alice");
            var receiver = clientDoor.AddComponent<Avatar>();
            clientDoor.SetActive(true);
            // Id 6 has no counterpart on the client; sending to it must not surface through
            // OnUnhandledException.
            var stray = new GameObject("Stray").AddComponent<NetworkView>();
            stray.InitManualNetworkView("Server", 6);
            Exception unhandled = null;
            client.OnUnhandledException = e => unhandled = e;

            stray.RPC(RPC.Hello, RPCMode.All, "nobody");
            serverView.RPC(RPC.Hello, _players[0], "manual");
            Assert.True(Until(() => receiver.calls.Count == 1));
            Assert.Equal("Hello manual", receiver.calls[0]);
            Assert.Null(unhandled);

            // A view tied to a network name that does not exist; sending from it logs the two
            // warnings checked below instead of throwing.
            var lost = new GameObject("Lost");
            lost.SetActive(false);
            Set(lost.AddComponent<NetworkView>(), "associatedNetworkName", "Nowhere");
            lost.SetActive(true);
            lost.GetComponent<NetworkView>().RPC(RPC.Hello, _players[0], "x");
            Assert.Contains(logs, l => l.Contains("Can't find any network called Nowhere"));
            Assert.Contains(logs, l => l.Contains("There is no active server associated to this network view"));
            // Manual ids must lie in 1–999, so 1000 is rejected with a warning.
            serverView.InitManualNetworkView("Server", 1000);
            Assert.Contains(logs, l => l.Contains("InitManualNetworkView can only take id values from 1 to 999"));
        }
    }
}
