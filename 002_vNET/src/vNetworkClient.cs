/*
 * Client side of a named network. Connect creates the NetClient if needed, serializes any
 * connection data with the shared RPC writers and registers ClientGotMessage as the receive
 * callback. That callback sends error text to the log, status changes to the connect and
 * disconnect handlers, and data to RPCManager.DispatchRPC. It catches every exception, so no
 * failure escapes the callback. Outgoing RPCs go only to the server: overloads naming
 * NetworkPlayer targets just log, while the RPCMode overloads build Normal or Targeted messages.
 */
using Lidgren.Network;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace vNET
{
    public class vNetworkClient : vNetwork
    {
        #region PROPERTIES

        /// <summary>
        /// Hides the base property so outside code can read the state while only this class and its
        /// subclasses set it; both accessors use the same base value.
        /// </summary>
        public new bool isConnected
        {
            get { return base.isConnected; }
            protected set { base.isConnected = value; }
        }
        #endregion

        #region EVENTS

        /// <summary>
        /// This action is invoked when the client is connected to the server.
        /// </summary>
        public Action OnConnectedToServer;

        /// <summary>
        /// This action is invoked when the client is disconnected from server.
        /// string : contains the reason
        /// </summary>
        public Action<string> OnDisconnectedFromServer;

        /// <summary>
        /// This action is invoked when all buffered RPC are received by client but are not already processed .
        /// </summary>
        public Action<NetworkBufferedRPC[]> OnPreBufferedRPCs;

        #endregion

        #region CTOR

        /// <summary>
        /// Null until the first Connect; peer returns it as is.
        /// </summary>
        internal NetClient client;        

        internal override NetPeer peer { get { return client; } }
        #endregion

        #region CONNECTION

        string _host;
        int _port;
        public void Connect(string host, int port, params object[] data)
        {
            _host = host;
            _port = port;

            // A later Connect reuses the existing NetClient instead of building a new one.
            if (client == null)
            {
                client = new NetClient(this);                
            }

            NetOutgoingMessage om = client.CreateMessage(NetMessageType.Connect);
            foreach (object obj in data)
            {
                // Each value needs a registered writer, and enums are written as their underlying
                // integer, exactly as RPC arguments are.
                RPCManager.Write(om, obj);
            }

            // Registered on every call, after the client exists and before the connection attempt
            // starts.
            client.RegisterReceivedCallback(new System.Action<NetIncomingMessage>(ClientGotMessage));
            client.Connect(host, port, om);
        }

        internal void ClientGotMessage(NetIncomingMessage im)
        {
            if (client == null)
                return;

            try
            {
                switch (im.MessageType)
                {
                    case NetIncomingMessageType.ErrorMessage:
                        vNetwork.Output(im.ReadString());
                        break;
                    case NetIncomingMessageType.StatusChanged:
                        ClientReceivedStatusChange(im);
                        break;
                    case NetIncomingMessageType.Data:
                        rpcManager.DispatchRPC(im);
                        break;
                    default:
                        vNetwork.Output("Unhandled type: " + im.MessageType + " " + im.LengthBytes + " bytes");
                        break;
                }
            }
            catch (Exception ex)
            {
                // A handler, if set, takes over reporting entirely; otherwise an inner exception,
                // when present, is logged in place of the outer one.
                if (OnUnhandledException != null)
                    OnUnhandledException(ex);
                else if (ex.InnerException != null)
                {
                    vNetwork.Output(ex.InnerException.Message);
                    vNetwork.Output(ex.InnerException.StackTrace);
                }
                else{
                    vNetwork.Output(ex.Message);
                    vNetwork.Output(ex.StackTrace);
                }
            }
        }

        void ClientReceivedStatusChange(NetIncomingMessage im)
        {
            // Status payload: a connected flag, followed on disconnect by a reason string.
            bool connectionStatus = im.ReadBoolean();
            if (connectionStatus)
            {
                isConnected = true;
                if (OnConnectedToServer != null)
                    OnConnectedToServer();
            }
            else
            {
                isConnected = false;
                string reason = im.ReadString();
                // Reads the static map directly rather than the networkViews property, which would
                // create an empty table just to loop over it.
                if (NetworkView.networkViews.ContainsKey(networkName))
                {
                    foreach (KeyValuePair<int, NetworkView> view in NetworkView.networkViews[networkName])
                    {
                        // Only each view's component list is emptied; the views stay in the table.
                        view.Value.componentsOnGameObject.Clear();
                    }
                }

                if (OnDisconnectedFromServer != null)
                    OnDisconnectedFromServer(reason);
            }            
        }

        public override void Disconnect()
        {
            if (client != null)
            {
                client.Disconnect();
                // Sets the flag at once instead of waiting for a status message;
                // OnDisconnectedFromServer is raised only from ClientReceivedStatusChange.
                isConnected = false;
            }
        }

        /// <summary>
        /// The server and OnDisconnectedFromServer both get the reason.
        /// </summary>
        public override void Disconnect(string reason)
        {
            if (client != null)
            {
                client.Disconnect(reason);
                isConnected = false;
            }
        }
        #endregion

        #region SEND RPC
        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, NetworkPlayer target, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, NetworkPlayer target, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, RPCMode rpcMode, object[] messageData)
        {
            // Every mode except Buffered sends the same message to the server, since the mode
            // itself is not written. With Buffered the message is built but never sent.
            RPCTypes type = RPCTypes.Normal;
            NetOutgoingMessage om = BuildRPCOutgoingMessage(type, networkViewID, rpcEnum, messageData);

            if (rpcMode != RPCMode.Buffered)
                client.Send(om);
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, string typeName, NetworkPlayer target, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, string typeName, NetworkPlayer target, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendBufferedRPC(int networkViewID, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targets, object[] messageData)
        {
            vNetwork.Output("Sending a RPC using NetworkPlayers as target is not allowed on client");
        }

        internal override void SendRPC(int networkViewID, Enum rpcEnum, string typeName, RPCMode rpcMode, object[] messageData)
        {
            // Same as the RPCMode overload above, but sent as a Targeted RPC that carries typeName
            // after the enum.
            RPCTypes type = RPCTypes.Targeted;
            NetOutgoingMessage om = BuildRPCOutgoingMessage(type, networkViewID, rpcEnum, typeName, messageData);

            if (rpcMode != RPCMode.Buffered)
                client.Send(om);
        }
        #endregion

        internal void NetworkInstantiate(int networkViewID, NetIncomingMessage im)
        {
            // A duplicate view ID returns before anything else is read, leaving the rest of the
            // message unread.
            if (networkViews.ContainsKey(networkViewID))
                return;

            // Read order must match the sender: prefab name, ownership flag, position, rotation.
            // Whatever remains goes to the new object's instantiate handlers.
            string prefabName = im.ReadString();
            bool isMine = im.ReadBoolean();

            Vector3 position = (Vector3)ReadWriteMethods.ReadVector3(im);
            Quaternion rotation = (Quaternion)ReadWriteMethods.ReadQuaternion(im);

            GameObject clone = (GameObject)Instantiate(ResourcesCache.Load(prefabName), position, rotation);
            
            NetworkView view = clone.GetComponent<NetworkView>();

            // Prefabs without a NetworkView get one added, so the received ID can always be
            // assigned to a view.
            if (view == null)
                view = clone.AddComponent<NetworkView>();

            view.SetAllocatedViewID(this,networkViewID);
            view.isMine = isMine;

            view.CallOnNetworkInstantiateOnGameObject(im);
        }

        void OnApplicationQuit()
        {            
            // Disconnects without a reason, then removes the network's GameObject.
            if (client != null)
                client.Disconnect();
            Destroy(this.gameObject);
        }
    }
}
