/*
 * Base component for a named client or server network, placed on its own GameObject that survives
 * scene loads. The static factories create that object, add the concrete component and record it
 * in a process-wide registry by name. Awake runs inside AddComponent and gives each instance its
 * RPCManager. Views are kept per network name in NetworkView's static map and created on first
 * access. The message builders fix the wire layout that RPCManager.DispatchRPC reads back.
 */
using Lidgren.Network;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace vNET
{
    public abstract class vNetwork : MonoBehaviour
    {
        /// <summary>
        /// Shared by every network; creating a second network under an existing name replaces the
        /// entry.
        /// </summary>
        internal static Dictionary<string, vNetwork> vNetworks = new Dictionary<string, vNetwork>();

        #region PROPERTIES

        public Action<Exception> OnUnhandledException;
        internal RPCManager rpcManager;
        internal string networkName { get; private set; }
        internal bool isConnected { get; set; }
        /// <summary>
        /// vNetworkClient returns its NetClient, which stays null until Connect has run, so
        /// building a message before then throws NullReferenceException at CreateMessage.
        /// </summary>
        internal abstract NetPeer peer { get; }

        public static System.Type RPCNamesEnum { get; set; }
        #endregion

        /// <summary>
        /// Creates an empty table for this name on first read, so once networkName is set callers
        /// get a non-null dictionary. Two networks with the same name share one table.
        /// </summary>
        public Dictionary<int, NetworkView> networkViews
        {
            get
            {                
                if (!NetworkView.networkViews.ContainsKey(networkName))
                {
                    NetworkView.networkViews[networkName] = new Dictionary<int, NetworkView>();
                }

                return NetworkView.networkViews[networkName];
            }
        }
        #region CTOR

        public static vNetworkServer AddServerNetwork(string networkName)
        {            
            if (string.IsNullOrEmpty(networkName))
            {
                UnityEngine.Debug.LogWarning("You have to give a name to your network to create it.");
                return null;
            }

            GameObject networkObject = new GameObject("vNetwork-" + networkName);
            DontDestroyOnLoad(networkObject);

            vNetworkServer newServer = networkObject.AddComponent<vNetworkServer>();
            // Awake has already run inside AddComponent, so rpcManager exists, but networkName was
            // still null while Awake ran.
            newServer.networkName = networkName;

            vNetworks[networkName] = newServer;

            return newServer;
        }

        public static vNetworkClient AddClientNetwork(string networkName)
        {
            if (string.IsNullOrEmpty(networkName))
            {
                UnityEngine.Debug.LogWarning("You have to give a name to your network to create it.");
                return null;
            }

            GameObject networkObject = new GameObject("vNetwork-" + networkName);
            DontDestroyOnLoad(networkObject);

            vNetworkClient newClient = networkObject.AddComponent<vNetworkClient>();
            newClient.networkName = networkName;

            vNetworks[networkName] = newClient;

            return newClient;
        }        

        internal static vNetwork GetNetwork(string networkName)
        {
            vNetwork network = null;
            // Logs a warning for an unknown or missing name and returns null.
            if (networkName == null || !vNetworks.TryGetValue(networkName, out network))
            {
                UnityEngine.Debug.LogWarning("Can't find any network called " + networkName + " in active networks list");
            }

            return network;
        }

        protected vNetwork() { }

        // Use this for initialization
        void Awake()
        {
            // Keeps the application updating while it is out of focus.
            Application.runInBackground = true;
            rpcManager = new RPCManager(this);
			isConnected = false;
        }        

        #endregion

        #region CONNECTION

        public abstract void Disconnect();

        public virtual void Disconnect(string reason) { }

        #endregion

        #region READ WRITE

        internal static void AddReadAndWriteMethods<T>(ReadDelegate readDelegate, WriteDelegate writeDelegate)
        {
            // Forwards to RPCManager's shared tables, so a registration made through any network
            // applies to all of them.
            RPCManager.AddReadAndWriteMethods<T>(readDelegate, writeDelegate);
        }

        #endregion

        #region RPC

        /// <summary>
        /// Layout: RPCTypes byte, Int32 view ID, the RPC enum as its underlying integer, then each
        /// argument through its registered writer in array order. A null messageData throws, and an
        /// argument with no writer throws NetException partway through building.
        /// </summary>
        internal NetOutgoingMessage BuildRPCOutgoingMessage(RPCTypes rpcType, int networkViewID, System.Enum rpcEnum, object[] messageData)
        {
            NetOutgoingMessage om = peer.CreateMessage(NetMessageType.Data);
            om.Write((byte)rpcType);
            om.Write(networkViewID);
            RPCManager.Write(om, rpcEnum);

            foreach (object data in messageData)
            {
                RPCManager.Write(om, data);
            }

            return om;
        }

        /// <summary>
        /// Same layout as above with the type name inserted after the enum; the client sends this
        /// form as RPCTypes.Targeted.
        /// </summary>
        internal NetOutgoingMessage BuildRPCOutgoingMessage(RPCTypes rpcType, int networkViewID, System.Enum rpcEnum, string typeName, object[] messageData)
        {

            NetOutgoingMessage om = peer.CreateMessage(NetMessageType.Data);
            om.Write((byte)rpcType);
            om.Write(networkViewID);
            RPCManager.Write(om, rpcEnum);
            om.Write(typeName);
            foreach (object data in messageData)
            {
                RPCManager.Write(om, data);
            }
            return om;
        }

        #endregion

        #region SEND RPC

        /// <summary>
        /// vNetworkClient implements every NetworkPlayer-target overload as a log message only.
        /// </summary>
        internal abstract void SendBufferedRPC(int networkViewID, Enum rpcEnum, NetworkPlayer target, object[] messageData);
        internal abstract void SendRPC(int networkViewID, Enum rpcEnum, NetworkPlayer target, object[] messageData);

        internal abstract void SendBufferedRPC(int networkViewID, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, object[] messageData);
        internal abstract void SendRPC(int networkViewID, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, object[] messageData);

        internal abstract void SendRPC(int networkViewID, Enum rpcEnum, RPCMode rpcMode, object[] messageData);

        internal abstract void SendBufferedRPC(int networkViewID, Enum rpcEnum, string typeName, NetworkPlayer target, object[] messageData);
        internal abstract void SendRPC(int networkViewID, Enum rpcEnum, string typeName, NetworkPlayer target, object[] messageData);

        internal abstract void SendBufferedRPC(int networkViewID, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targets, object[] messageData);
        internal abstract void SendRPC(int networkViewID, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targets, object[] messageData);

        internal abstract void SendRPC(int networkViewID, Enum rpcEnum, string typeName, RPCMode rpcMode, object[] messageData);

        #endregion

        #region DEBUG

        public static void Output(object message)
        {            
            UnityEngine.Debug.Log(message);            
        }

        #endregion
    }
}
