/*
 * Runs the server side of vNET on a Lidgren NetServer. Received messages arrive at
 * ServerGotMessage: status changes add or remove NetworkPlayers in two dictionaries, and data
 * messages go to rpcManager. Outgoing RPCs are built into one message and sent by Send to the
 * players that Targets picks for the RPCMode or that the caller names; buffered variants also
 * store the call with rpcManager, which is asked to send stored calls to each player as it
 * connects. NetworkInstantiate and NetworkDestroy spawn and remove networked objects here and on
 * the players.
 */
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace vNET
{
    public class vNetworkServer : vNetwork
    {
        #region PROPERTIES

        /// <summary>
        /// Null until StartServer runs; Disconnect checks it.
        /// </summary>
        internal NetServer server;

        internal override NetPeer peer { get { return server; } }

        /// <summary>
        /// Players by id, and by the connection they came with.
        /// </summary>
        internal Dictionary<int, NetworkPlayer> networkPlayers = new Dictionary<int, NetworkPlayer>();
        /// <summary>
        /// Status messages carry only a connection, so this map is how PlayerDisconnected finds the
        /// player.
        /// </summary>
        internal Dictionary<NetConnection, NetworkPlayer> connectionsNetworkPlayer = new Dictionary<NetConnection, NetworkPlayer>();

        /// <summary>
        /// NetworkView.SetAllocatedViewID takes the next id, so allocated ids start at 1000, after the manual ones.
        /// </summary>
        internal int lastAllocatedViewID = 999;

        /// <summary>
        /// Pre-incremented from 0, so the first player gets id 1; ids are not reused after a player
        /// leaves.
        /// </summary>
        int lastPlayerID;
        #endregion

        #region EVENTS

        /// <summary>
        /// This action is invoked when a client connects, after it got the buffered calls.
        /// NetIncomingMessage : the connect message, from which the client's data are read in order
        /// </summary>
        public Action<NetworkPlayer, NetIncomingMessage> OnPlayerConnected;

        /// <summary>
        /// This action is invoked when a client is disconnected.
        /// string : contains the reason
        /// </summary>
        public Action<NetworkPlayer, string> OnPlayerDisconnected;

        #endregion

        #region CONNECTION

        /// <summary>
        /// Starts listening on the port, 0 for a free one, and returns the port listened on.
        /// </summary>
        public int StartServer(int port)
        {
            server = new NetServer(this);
            // Every received message, of any type, goes through ServerGotMessage.
            server.RegisterReceivedCallback(new System.Action<NetIncomingMessage>(ServerGotMessage));
            server.Start(port);
            isConnected = true;
            return server.Port;
        }

        internal void ServerGotMessage(NetIncomingMessage im)
        {
            // Exceptions thrown while handling, including from OnPlayerConnected and
            // OnPlayerDisconnected handlers, are caught here and go to OnUnhandledException when
            // set, else to Output, so they do not leave the receive callback.
            try
            {
                switch (im.MessageType)
                {
                    case NetIncomingMessageType.ErrorMessage:
                        vNetwork.Output(im.ReadString());
                        break;
                    case NetIncomingMessageType.StatusChanged:
                        // The status message holds a boolean first: true for a new connection,
                        // false for a disconnection followed by its reason string.
                        if (im.ReadBoolean())
                            PlayerConnected(im.SenderConnection);
                        else
                            PlayerDisconnected(im.SenderConnection, im.ReadString());
                        break;
                    // Data messages start with an RPCTypes byte that DispatchRPC reads; message
                    // types other than the three cases are ignored.
                    case NetIncomingMessageType.Data:
                        rpcManager.DispatchRPC(im);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (OnUnhandledException != null)
                    OnUnhandledException(ex);
                else
                    vNetwork.Output(ex);
            }
        }

        void PlayerConnected(NetConnection connection)
        {
            NetworkPlayer player = new NetworkPlayer(++lastPlayerID, connection);
            networkPlayers[player.id] = player;
            connectionsNetworkPlayer[connection] = player;

            // The player is already in both dictionaries when the buffered calls are sent and when
            // the handler runs.
            rpcManager.SendBufferedRPCs(player);

            if (OnPlayerConnected != null)
                OnPlayerConnected(player, connection.RemoteHailMessage);
        }

        void PlayerDisconnected(NetConnection connection, string reason)
        {
            NetworkPlayer player;
            // An unknown connection is ignored, so a second disconnect status for the same
            // connection raises OnPlayerDisconnected only once.
            if (!connectionsNetworkPlayer.TryGetValue(connection, out player))
                return;

            connectionsNetworkPlayer.Remove(connection);
            networkPlayers.Remove(player.id);

            if (OnPlayerDisconnected != null)
                OnPlayerDisconnected(player, reason);
        }

        public override void Disconnect()
        {
            Disconnect("Server disconnected");
        }

        /// <summary>
        /// Every player is disconnected with the reason, and the server stops listening.
        /// </summary>
        public override void Disconnect(string reason)
        {
            // Does nothing before StartServer has run.
            if (server != null)
            {
                server.Shutdown(reason);
                isConnected = false;
            }
        }
        #endregion

        #region SEND RPC

        /// <summary>
        /// Only players that got their buffered calls receive live ones.
        /// </summary>
        void Send(NetOutgoingMessage om, IEnumerable<NetworkPlayer> targets)
        {
            // ToList materializes the targets first, which may be a lazy filter over
            // networkPlayers.Values, so the loop does not enumerate the dictionary while messages
            // are sent.
            foreach (NetworkPlayer player in targets.ToList())
            {
                if (player != null && player.bufferedRPCSent)
                    server.SendMessage(om, player.connection);
            }
        }

        IEnumerable<NetworkPlayer> Targets(int networkViewID, RPCMode rpcMode)
        {
            NetworkView view;
            // owner is null when the id has no view or the view has no owner; then the
            // except-owner filter keeps every player and Owner yields a single null that Send
            // skips.
            NetworkPlayer owner = networkViews.TryGetValue(networkViewID, out view) ? view.owner : null;

            switch (rpcMode)
            {
                // Example: players 1, 2 and 3 with player 2 owning the view; AllExceptOwner goes
                // to 1 and 3, All to all three, Owner to 2. Server and Buffered fall to the
                // default and reach no player from here.
                case RPCMode.All:
                case RPCMode.AllBuffered:
                    return networkPlayers.Values;
                case RPCMode.AllExceptOwner:
                case RPCMode.AllExceptOwnerBuffered:
                case RPCMode.OthersExceptOwnerBuffered:
                    return networkPlayers.Values.Where(p => p != owner);
                case RPCMode.Owner:
                    return new[] { owner };
                default:
                    return new NetworkPlayer[0];
            }
        }

        static bool IsBuffered(RPCMode rpcMode)
        {
            // RPCMode.Buffered sends to no one here but is still stored with rpcManager.
            return rpcMode == RPCMode.AllBuffered || rpcMode == RPCMode.AllExceptOwnerBuffered
                || rpcMode == RPCMode.OthersExceptOwnerBuffered || rpcMode == RPCMode.Buffered;
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, NetworkPlayer target, object[] messageData)
        {
            // A null target becomes a one-element array whose entry Send skips.
            SendBufferedRPC(networkViewID, rpcEnum, new[] { target }, messageData);
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, NetworkPlayer target, object[] messageData)
        {
            SendRPC(networkViewID, rpcEnum, new[] { target }, messageData);
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            // Sent to the current targets first, then stored; the empty type name is what the
            // untargeted overloads pass, while the typeName overloads pass their own.
            SendRPC(networkViewID, rpcEnum, targets, messageData);
            rpcManager.AddBufferedRPC(networkViewID, rpcEnum, "", targets, messageData);
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            // RPCTypes.Normal messages carry no type name; the typeName overloads build
            // RPCTypes.Targeted ones.
            Send(BuildRPCOutgoingMessage(RPCTypes.Normal, networkViewID, rpcEnum, messageData), targets);
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, RPCMode rpcMode, object[] messageData)
        {
            SendRPC(networkViewID, rpcEnum, Targets(networkViewID, rpcMode), messageData);
            if (IsBuffered(rpcMode))
                rpcManager.AddBufferedRPC(networkViewID, rpcEnum, "", rpcMode, messageData);
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, string typeName, NetworkPlayer target, object[] messageData)
        {
            SendBufferedRPC(networkViewID, rpcEnum, typeName, new[] { target }, messageData);
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, string typeName, NetworkPlayer target, object[] messageData)
        {
            SendRPC(networkViewID, rpcEnum, typeName, new[] { target }, messageData);
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            SendRPC(networkViewID, rpcEnum, typeName, targets, messageData);
            rpcManager.AddBufferedRPC(networkViewID, rpcEnum, typeName, targets, messageData);
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            Send(BuildRPCOutgoingMessage(RPCTypes.Targeted, networkViewID, rpcEnum, typeName, messageData), targets);
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, string typeName, RPCMode rpcMode, object[] messageData)
        {
            SendRPC(networkViewID, rpcEnum, typeName, Targets(networkViewID, rpcMode), messageData);
            if (IsBuffered(rpcMode))
                rpcManager.AddBufferedRPC(networkViewID, rpcEnum, typeName, rpcMode, messageData);
        }
        #endregion

        #region INSTANTIATE DESTROY

        /// <summary>
        /// Instantiates the server prefab here and sends the spawn to the players: the owner gets the owner prefab
        /// with isMine, the others the proxy prefab; players who join later get it from the buffer. The data go to
        /// vNET_OnNetworkInstantiate on every side; here, a NetworkMessageInfo with the owner as sender may follow.
        /// </summary>
        public GameObject NetworkInstantiate(string serverPrefab, string proxyPrefab, string ownerPrefab, NetworkPlayer owner, Vector3 position, Quaternion rotation, params object[] data)
        {
            // Instantiated from the server prefab; the proxy and owner prefab names only travel to
            // the players.
            GameObject clone = (GameObject)Instantiate(ResourcesCache.Load(serverPrefab), position, rotation);

            NetworkView view = clone.GetComponent<NetworkView>();
            // Adds a NetworkView when the prefab has none, so every spawn gets an allocated view
            // id.
            if (view == null)
                view = clone.AddComponent<NetworkView>();

            int networkViewID = view.SetAllocatedViewID(this);
            view.owner = owner;
            // Player ids start at 1, so 0 is written when there is no owner.
            int ownerID = owner == null ? 0 : owner.id;

            OutgoingBufferedInstantiate spawn = new OutgoingBufferedInstantiate(this, networkViewID, proxyPrefab, ownerPrefab, ownerID, position, rotation, null, data);
            // Filtered to players already past their buffered calls, as Send does; ToList
            // snapshots them before sending.
            foreach (NetworkPlayer player in networkPlayers.Values.Where(p => p.bufferedRPCSent).ToList())
                spawn.SendRPC(player, RPCTypes.Instantiate);
            rpcManager.AddBufferedInstantiate(networkViewID, proxyPrefab, ownerPrefab, ownerID, position, rotation, null, data);

            MonoBehaviour component;
            System.Reflection.MethodInfo onNetworkInstantiate = view.FindOnNetworkInstantiate(out component);
            System.Reflection.ParameterInfo[] parameters = onNetworkInstantiate == null ? null : onNetworkInstantiate.GetParameters();
            // Example: data {5, "red"} and OnNetworkInstantiate(int, string, NetworkMessageInfo):
            // 3 parameters equal 2 + 1 and the last is NetworkMessageInfo, so data becomes {5,
            // "red", info}. The spawn was already sent and buffered with the original array, so
            // players never get this extra argument.
            if (parameters != null && parameters.Length == data.Length + 1 && parameters[data.Length].ParameterType == typeof(NetworkMessageInfo))
                data = data.Concat(new object[] { new NetworkMessageInfo(owner) }).ToArray();
            view.CallOnNetworkInstantiateOnGameObject(data);

            return clone;
        }

        /// <summary>
        /// Destroys the networked object on every side, with its buffered calls.
        /// </summary>
        public void NetworkDestroy(GameObject networkedObject)
        {
            NetworkView view = networkedObject.GetComponent<NetworkView>();
            // Message layout: the Destroy type byte, then the view id.
            NetOutgoingMessage om = server.CreateMessage(NetMessageType.Data);
            om.Write((byte)RPCTypes.Destroy);
            om.Write(view.id);
            Send(om, networkPlayers.Values);

            // view.id is used for the message and the buffer before view.Destroy runs.
            rpcManager.RemoveOutgoingBufferedRPCs(view.id);
            view.Destroy();
        }
        #endregion
    }
}
