/*
 * Binds a Unity GameObject to a view ID within a named vNetwork so that RPCs can be sent from it
 * and delivered to methods on its components. Views are filed in a static table keyed first by
 * network name and then by ID. The ID is either a manual one (1 to 999, set in the editor or
 * through InitManualNetworkView) or one allocated by the server or handed to a client. Outgoing
 * RPC overloads check that a network is resolved, may run the call locally according to the
 * RPCMode, and then pass it to the network. Incoming messages are decoded by reading the RPC enum
 * value, finding the receiving method by reflection on the GameObject's components, and reading
 * each parameter with a read delegate chosen by its type. On destruction the view's buffered
 * outgoing calls and its table entry are removed.
 */
using Lidgren.Network;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System; //to have access to Enum class


namespace vNET
{
    public class NetworkView : MonoBehaviour
    {

        /// <summary>
        /// Manual IDs run from 1 to 999 inclusive. InitManualNetworkView rejects anything outside
        /// this range, and Awake skips registration for an ID above it.
        /// </summary>
        private const int minManualViewID = 1;
        private const int maxManualViewID = 999;
        private const int minAllocatedViewID = 1000;

        /// <summary>
        /// Shared by every view: network name, then view ID, then view. Entries are added by Awake,
        /// SetAllocatedViewID and InitManualNetworkView, and removed in OnDestroy.
        /// InitManualNetworkView uses this table for its duplicate check.
        /// </summary>
        internal static Dictionary<string, Dictionary<int, NetworkView>> networkViews = new Dictionary<string, Dictionary<int, NetworkView>>();
        /// <summary>
        /// Per-view cache of this GameObject's MonoBehaviours, keyed by short type name and filled
        /// lazily by the two RPC lookup methods. Two components with the same type name share one
        /// slot, and whichever is cached first keeps it.
        /// </summary>
        internal Dictionary<string, MonoBehaviour> componentsOnGameObject = new Dictionary<string, MonoBehaviour>();

        /// <summary>
        /// Serialized so that a view placed by hand can name its network in the editor. Both
        /// SetAllocatedViewID overloads overwrite it at runtime.
        /// </summary>
        [SerializeField]
        private string associatedNetworkName;

        private vNetwork _network;
        /// <summary>
        /// Resolved from the name on first access and then cached. If GetNetwork yields null,
        /// nothing is cached and the lookup runs again on the next access.
        /// </summary>
        internal vNetwork network
        {
            get
            {
                if (_network == null)
                {
                    _network = vNetwork.GetNetwork(associatedNetworkName);
                }

                return _network;
            }
        }

        [SerializeField]
        private int _id;
        public int id { get { return _id; } }

        public int ownerID { get; private set; }
        /// <summary>
        /// Resolvable only on the server, by looking up ownerID in the server's player table. It
        /// yields null on a client or when the player is unknown. Setting it to null stores 0.
        /// </summary>
        public NetworkPlayer owner
        {
            get
            {
                if (network is vNetworkServer && ((vNetworkServer)network).networkPlayers.ContainsKey(ownerID))
                {
                    return ((vNetworkServer)network).networkPlayers[ownerID];
                }
                else
                {
                    return null;
                }
            }

            internal set { ownerID = value == null ? default(int) : value.id; }
        }

        /// <summary>
        /// Whether the local side owns this view. The Owner and AllExceptOwner branches of the
        /// mode-based RPC overloads read it to decide whether to run the call locally.
        /// </summary>
        private bool _isMine;
        public bool isMine 
        { 
            get
            {
                return _isMine;
            }
            internal set 
            {
                _isMine = value;
            }
        }


        #region Awake
        /// <summary>
        /// Registers a view whose ID was set in the editor. An ID above 999 only logs a warning and
        /// is left unregistered. An ID of 0 or less is skipped. An ID in range without a network
        /// name cannot be filed, so it only warns.
        /// </summary>
        private void Awake()
        {

            if (id > maxManualViewID)
            {
                Debug.LogWarning("Maximum value for manual view ID is " + maxManualViewID + ". "
                    + "Value of " + gameObject.name + " networkViewID is too high");
                return;
            }

            if (id > 0) //If its a manually assigned View ID, save it in the networkViews dictionary
            {
                if (!string.IsNullOrEmpty(associatedNetworkName))
                {
                    if (!networkViews.ContainsKey(associatedNetworkName))
                    {
                        // Creates the inner table the first time a view registers under this
                        // network name.
                        networkViews[associatedNetworkName] = new Dictionary<int, NetworkView>();
                    }
                    // Indexer assignment, so a second view with the same manual ID silently
                    // replaces the first in the table.
                    networkViews[associatedNetworkName][id] = this;
                }
                else
                {
                    Debug.LogWarning("You have to set the name of the associated network in editor if you added the networkView manually");
                }
            }

        }
        #endregion

        #region OnNetworkInstantiate
        /// <summary>
        /// Decodes instantiate data from an incoming message using the parameter list of the
        /// component's vNET_OnNetworkInstantiate. Values are read in parameter order, exactly as
        /// InvokeRPC reads RPC arguments, so the message must carry them in that order.
        /// </summary>
        internal void CallOnNetworkInstantiateOnGameObject(NetIncomingMessage im)
        {
            MonoBehaviour component;
            MethodInfo onNetworkInstantiateMethod = FindOnNetworkInstantiate(out component);

            // If the GameObject has no handler, the instantiate data is left unread.
            if (onNetworkInstantiateMethod == null)
                return;

            ParameterInfo[] rpcParameters = onNetworkInstantiateMethod.GetParameters();
            object[] rpcData = new object[rpcParameters.Length];

            //read the instantiate message as a normal RPC with the parameters of the OnNetworkInstantiate detected
            for (int i = 0; i < rpcParameters.Length; i++)
            {
                // A NetworkMessageInfo parameter consumes no bytes from the message. On the server
                // it is built from the sender's player, found through the connection-to-player
                // map.
                if (rpcParameters[i].ParameterType == typeof(NetworkMessageInfo))
                {
                    if (network is vNetworkServer)
                    {
                        rpcData[i] = new NetworkMessageInfo(((vNetworkServer)network).connectionsNetworkPlayer[im.SenderConnection]);
                    }
                    else
                    {
                        vNetwork.Output("There is no NetworkMessageInfo available on RPCs for a client network");
                        // On a client the handler receives null in this position.
                        rpcData[i] = null;
                    }
                }
                else
                {
                    //In case the enum has another underlying type than int, we use the underlying type to avoid getting a null ReadDelegate
                    Type parameterType = rpcParameters[i].ParameterType;
                    // Example: a parameter whose enum is declared with byte as its underlying type
                    // is read with the byte reader rather than looked up under the enum type
                    // itself.
                    if (parameterType.IsEnum)
                    {
                        parameterType = Enum.GetUnderlyingType(parameterType);
                    }

                    ReadDelegate readMethod;
                    if (RPCManager.TryGetReadDelegate(parameterType, out readMethod))
                    {
                        rpcData[i] = readMethod(im);
                    }
                    else
                    {
                        // A type with no reader leaves its argument null and consumes no bytes, so
                        // later parameters start reading where this one's data would have been.
                        Debug.LogWarning("Can't find read method for Type " + rpcParameters[i].ParameterType);
                    }
                }
            }

            onNetworkInstantiateMethod.Invoke(component, rpcData);
        }

        /// <summary>
        /// Local counterpart that passes already-built values straight to the handler. Their count
        /// and order must therefore match its parameters.
        /// </summary>
        internal void CallOnNetworkInstantiateOnGameObject(object[] data)
        {
            MonoBehaviour component;
            MethodInfo onNetworkInstantiateMethod = FindOnNetworkInstantiate(out component);

            if (onNetworkInstantiateMethod == null)
                return;

            onNetworkInstantiateMethod.Invoke(component, data);        
        }

        /// <summary>
        /// Scans every MonoBehaviour on the GameObject, including non-public instance methods, for
        /// one named vNET_OnNetworkInstantiate. The first match in component order wins. Every
        /// further match, including overloads in the same component, only logs a warning. Returns
        /// null with component set to null when none exists.
        /// </summary>
        internal MethodInfo FindOnNetworkInstantiate(out MonoBehaviour component)
        {
            MethodInfo onNetworkInstantiateMethod = null;
            component = null;

            MonoBehaviour[] componentsOnGameObject = gameObject.GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour componentOnGameObject in componentsOnGameObject)
            {
                MethodInfo[] methods = componentOnGameObject.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                foreach (MethodInfo method in methods)
                {
                    if (method.Name == "vNET_OnNetworkInstantiate")
                    {
                        if (onNetworkInstantiateMethod == null)
                        {
                            onNetworkInstantiateMethod = method;
                            component = componentOnGameObject;
                        }
                        else
                        {
                            Debug.LogWarning("More than one vNET_OnNetworkInstantiate have been found on the same GameObject, only one will be executed.");
                        }
                    }
                }
            }

            return onNetworkInstantiateMethod;
        }




        #endregion

        #region SettingIDs

        /// <summary>
        /// Server side: takes the next ID by incrementing the server's counter, binds this view to
        /// that server and files it in the shared table. Example: with lastAllocatedViewID at 1004,
        /// the view gets 1005 and the counter stays at 1005 for the next call. The new ID is
        /// returned to the caller.
        /// </summary>
        internal int SetAllocatedViewID(vNetworkServer associatedNetwork)
        {
            _network = associatedNetwork;
            associatedNetworkName = _network.networkName;

            associatedNetwork.lastAllocatedViewID++;
            _id = associatedNetwork.lastAllocatedViewID;

            if (!networkViews.ContainsKey(associatedNetworkName))
            {
                networkViews[associatedNetworkName] = new Dictionary<int, NetworkView>();
            }

            networkViews[associatedNetworkName][id] = this;

            return id;
        }

        /// <summary>
        /// Client side: adopts an ID supplied by the caller. Unlike the server overload, it writes
        /// into the inner table without creating it, so an entry for this network name must already
        /// exist.
        /// </summary>
        internal void SetAllocatedViewID(vNetworkClient associatedNetwork, int id)
        {
            _network = associatedNetwork;
            associatedNetworkName = _network.networkName;
            _id = id;
            networkViews[associatedNetworkName][id] = this;
        }

        //Sets a manual view ID, no networkPlayer can already own this view ID
        public void InitManualNetworkView(string associatedNetworkName, int id)
        {
            // The checks run in order (name, range, duplicate), and any failure logs and leaves
            // the view unchanged.
            if (string.IsNullOrEmpty(associatedNetworkName))
            {
                Debug.LogWarning("InitManualNetworkView can't take a null or empty string for the network name");
                return;
            }
            if (id < minManualViewID || id > maxManualViewID)
            {
                Debug.LogWarning("InitManualNetworkView can only take id values from " + minManualViewID + " to " + maxManualViewID);
                return;
            }
            // Example: a second call with the same name and ID 5 after a successful first call is
            // rejected here rather than overwriting the first view.
            if (networkViews.ContainsKey(associatedNetworkName) && networkViews[associatedNetworkName].ContainsKey(id))
            {
                Debug.LogWarning("the network called " + associatedNetworkName + " already conatains a network view with this id");
                return;
            }

            // This also covers a name whose inner table was stored as null.
            if (!networkViews.ContainsKey(associatedNetworkName) || networkViews[associatedNetworkName] == null)
            {
                networkViews[associatedNetworkName] = new Dictionary<int, NetworkView>();
            }

            _id = id;
            this.associatedNetworkName = associatedNetworkName;
            networkViews[associatedNetworkName][id] = this;
        }

        #endregion


        #region RPCs
        /// <summary>
        /// Runs a call on this side without a message. The RPC name comes from the enum value, the
        /// receiver from the GameObject-wide search, and the arguments are passed as given.
        /// </summary>
        private void ExecuteLocalRPC(Enum rpcEnum, object[] data)
        {
            MonoBehaviour monoBehaviour;
            MethodInfo methodInfo;
            string rpcName = GetRpcName(rpcEnum);

            if (!TryGetRPCMethodInfoOnGameObject(rpcName, out monoBehaviour, out methodInfo))
            {
                Debug.LogWarning("No receiver found for RPC " + rpcName);
                return;
            }

            InvokeRPC(monoBehaviour, methodInfo, data);
        }

        /// <summary>
        /// Like ExecuteLocalRPC, but the receiving component is given, so only that component's
        /// methods are searched.
        /// </summary>
        internal void ExecuteLocalTargetedRPC(MonoBehaviour rpcTargetComponent, Enum rpcEnum, object[] data)
        {

            MethodInfo methodInfo;
            string rpcName = GetRpcName(rpcEnum);

            if (!rpcTargetComponent.TryGetRpcMethodInfo(rpcName, out methodInfo))
            {
                Debug.LogWarning("No receiver found for RPC " + rpcName);
                return;
            }

            InvokeRPC(rpcTargetComponent, methodInfo, data);
        }

        /// <summary>
        /// Handles an incoming untargeted RPC. The message starts with the RPC enum value, written
        /// in the enum's underlying type, followed by the arguments that InvokeRPC reads.
        /// </summary>
        internal void ExecuteRPC(NetIncomingMessage im)
        {
            //First we have to use get the name of the RPC to get the correct MonoBehaviour and MethodInfo
            ReadDelegate readMethod;
            if (!RPCManager.TryGetReadDelegate(Enum.GetUnderlyingType(vNetwork.RPCNamesEnum), out readMethod))
            {
                vNetwork.Output("Can't find read method for RPC enum underlying type!");
            }
            object rpcEnumValue = readMethod(im);
            // The numeric value is mapped back to its member name, and receiver methods are
            // matched by that name.
            string rpcName = GetRpcName(rpcEnumValue);

            MonoBehaviour monoBehaviour;
            MethodInfo methodInfo;
            //Once we got the name, we have to get MonoBehaviour and MethodInfo for the RPC
            if (!TryGetRPCMethodInfoOnGameObject(rpcName, out monoBehaviour, out methodInfo))
            {
                Debug.LogWarning("No receiver found for RPC " + rpcName);
                return;
            }

            InvokeRPC(monoBehaviour, methodInfo, im);
        }

        /// <summary>
        /// Handles an incoming targeted RPC. After the enum value comes the receiving component's
        /// short type name, so this reading order must mirror the sender's write order.
        /// </summary>
        internal void ExecuteTargetedRPC(NetIncomingMessage im)
        {
            //First we have to read the RPC name and the name of the MonoBehaviour where is the RPC
            ReadDelegate readMethod;
            if (!RPCManager.TryGetReadDelegate(Enum.GetUnderlyingType(vNetwork.RPCNamesEnum), out readMethod))
            {
                vNetwork.Output("Can't find read method for RPC enum underlying type!");
            }
            object rpcEnumValue = readMethod(im);
            string monoBehaviourName = im.ReadString();
            string rpcName = GetRpcName(rpcEnumValue);

            MonoBehaviour monoBehaviour;
            MethodInfo methodInfo;
            //Once we got the name, we have to get MonoBehaviour and MethodInfo for the RPC
            if (!TryGetRPCMethodInfoInType(monoBehaviourName, rpcName, out methodInfo))
            {
                Debug.LogWarning("No receiver found for RPC " + rpcName + " on a MonoBehaviour called " + monoBehaviourName);
                return;
            }

            // TryGetRPCMethodInfoInType returns true only once the component is cached under this
            // name, so this lookup finds it.
            monoBehaviour = componentsOnGameObject[monoBehaviourName];
            InvokeRPC(monoBehaviour, methodInfo, im);
        }

        /// <summary>
        /// Builds one argument per parameter of the receiver, reading from the message in parameter
        /// order. NetworkMessageInfo parameters consume no bytes.
        /// </summary>
        private void InvokeRPC(MonoBehaviour targetMonoBehaviour, MethodInfo rpcMethod, NetIncomingMessage im)
        {
            //Invoke the RPC
            ParameterInfo[] rpcParameters = rpcMethod.GetParameters();
            object[] rpcData = new object[rpcParameters.Length];

            for (int i = 0; i < rpcParameters.Length; i++)
            {
                if (rpcParameters[i].ParameterType == typeof(NetworkMessageInfo))
                {
                    if (network is vNetworkServer)
                    {
                        rpcData[i] = new NetworkMessageInfo(((vNetworkServer)network).connectionsNetworkPlayer[im.SenderConnection]);
                    }else
                    {
                        vNetwork.Output("There is no NetworkMessageInfo available on RPCs for a client network");
                        rpcData[i] = null;
                    }
                }
                else
                {
                    //In case the enum has another underlying type than int, we use the underlying type to avoid getting a null ReadDelegate
                    Type parameterType = rpcParameters[i].ParameterType;
                    if (parameterType.IsEnum)
                    {
                        parameterType = Enum.GetUnderlyingType(parameterType);
                    }

                    ReadDelegate readMethod;
                    if (RPCManager.TryGetReadDelegate(parameterType, out readMethod))
                    {
                        rpcData[i] = readMethod(im);
                    }else
                    {
                        Debug.LogWarning("Can't find read method for Type " + rpcParameters[i].ParameterType);
                    }
                }
            }

            rpcMethod.Invoke(targetMonoBehaviour, rpcData);
        }

        /// <summary>
        /// For local calls, if the last parameter is NetworkMessageInfo, one extra null slot is
        /// appended because no message exists to describe. Example: a receiver taking (int,
        /// NetworkMessageInfo) called with {5} is invoked with {5, null}.
        /// </summary>
        private void InvokeRPC(MonoBehaviour targetMonoBehaviour, MethodInfo rpcMethod, object[] data)
        {
            //Invoke the RPC
            ParameterInfo[] methodParameters = rpcMethod.GetParameters();
            

            //check if there is a NetworkMessageInfo
            if(methodParameters.Length > 0 && methodParameters[methodParameters.Length - 1].ParameterType == typeof(NetworkMessageInfo))
            {
                //Add the Network InfoMessage 
                object[] dataWithNetInfo = new object[data.Length + 1];
                for (int i = 0; i < data.Length; i++)
                {
                    dataWithNetInfo[i] = data[i];
                }
                vNetwork.Output("There is no NetworkMessageInfo available on local RPCs.");
                dataWithNetInfo[data.Length] = null;

                data = dataWithNetInfo;
            }

            rpcMethod.Invoke(targetMonoBehaviour, data);
        }

        //Search in this.componentsOnGameObject if some MonoBehaviour has the RPC, if not search all MonoBehaviour in this gameobject
        private bool TryGetRPCMethodInfoOnGameObject(string rpcName, out MonoBehaviour monoBehaviourContainingRpc, out MethodInfo methodInfo)
        {
            // Searches in two passes: cached components first, then each component on the
            // GameObject not yet cached, caching each one as it is checked. The search stops at
            // the first component that has the RPC, so later components get cached only by later
            // searches.
            methodInfo = null;
            monoBehaviourContainingRpc = null;

            //Search on the cached MonoBehavoiurs
            foreach (KeyValuePair<string, MonoBehaviour> componentInGameObject in this.componentsOnGameObject)
            {
                if (componentInGameObject.Value.TryGetRpcMethodInfo(rpcName, out methodInfo))
                {
                    monoBehaviourContainingRpc = componentInGameObject.Value;
                    return true;
                }
            }

            //Search on all the MonoBehaviour components on the gameObject
            MonoBehaviour[] componentsOnGameObject = gameObject.GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour componentInGameObject in componentsOnGameObject)
            {
                string monoBehaviourName = componentInGameObject.GetType().Name;
                // Cached components were already checked in the first pass. A second component
                // sharing a type name is never cached or searched.
                if (!this.componentsOnGameObject.ContainsKey(monoBehaviourName))
                {
                    this.componentsOnGameObject.Add(monoBehaviourName, componentInGameObject);
                    if (componentInGameObject.TryGetRpcMethodInfo(rpcName, out methodInfo))
                    {
                        monoBehaviourContainingRpc = componentInGameObject;
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Finds the RPC on the component whose short type name matches. A cached component answers
        /// directly. Otherwise the GameObject is scanned, caching each new component until the
        /// named one is reached. A name matching no component leaves every component cached and
        /// returns false.
        /// </summary>
        private bool TryGetRPCMethodInfoInType(string typeName, string rpcName, out MethodInfo methodInfo)
        {
            methodInfo = null;

            //Search on the cached MonoBehaviours for the typeName first
            MonoBehaviour targetComponent;
            if (this.componentsOnGameObject.TryGetValue(typeName, out targetComponent))
            {
                return targetComponent.TryGetRpcMethodInfo(rpcName, out methodInfo);
            }

            //Search on all the MonoBehaviour components on the gameObject
            MonoBehaviour[] componentsOnGameObject = gameObject.GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour componentInGameObject in componentsOnGameObject)
            {
                string monoBehaviourName = componentInGameObject.GetType().Name;
                if (!this.componentsOnGameObject.ContainsKey(monoBehaviourName))
                {
                    this.componentsOnGameObject.Add(monoBehaviourName, componentInGameObject);
                    if (typeName == monoBehaviourName)
                    {
                        return componentInGameObject.TryGetRpcMethodInfo(rpcName, out methodInfo);
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// The sending overloads share one pattern: warn and stop when no network is resolved,
        /// otherwise pass this view's ID with the call to the network. Overloads that take a single
        /// player or a set of players never run the call locally.
        /// </summary>
        public void RPC(Enum rpcEnum, NetworkPlayer target, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendRPC(id, rpcEnum, target, data);
        }

        /// <summary>
        /// Same as the single-target RPC, but handed to the network's SendBufferedRPC.
        /// </summary>
        public void BufferedRPC(Enum rpcEnum, NetworkPlayer target, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendBufferedRPC(id, rpcEnum, target, data);
        }

        /// <summary>
        /// Converts the components into the distinct owners of their views before sending; see
        /// GetOwners.
        /// </summary>
        public void RPC<T>(Enum rpcEnum, IEnumerable<T> monoBehaviourOwners, params object[] data) where T: MonoBehaviour
        {
            RPC(rpcEnum, GetOwners<T>(monoBehaviourOwners), data);
        }

        public void RPC(Enum rpcEnum, IEnumerable<NetworkPlayer> targets, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendRPC(id, rpcEnum, targets, data);
        }

        public void BufferedRPC<T>(Enum rpcEnum, IEnumerable<T> monoBehaviourOwners, params object[] data) where T : MonoBehaviour
        {
            BufferedRPC(rpcEnum, GetOwners<T>(monoBehaviourOwners), data);
        }

        public void BufferedRPC(Enum rpcEnum, IEnumerable<NetworkPlayer> targets, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendBufferedRPC(id, rpcEnum, targets, data);
        }


        /// <summary>
        /// Mode-based send that does not clear earlier buffered calls.
        /// </summary>
        public void RPC(Enum rpcEnum, RPCMode mode, params object[] data)
        {
            RPC(rpcEnum, false, mode, data);
        }

        /// <summary>
        /// Runs the call locally when the mode includes this side, then also sends it. Server runs
        /// locally only on a server. All and AllBuffered always run locally. Owner runs only when
        /// isMine. The AllExceptOwner variants run only when not isMine. Any other mode runs
        /// nothing locally.
        /// </summary>
        public void RPC(Enum rpcEnum, bool overwriteBuffer, RPCMode mode, params object[] data)
        {

            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            //Exceute the RPC locally if we are the target
            switch (mode)
            {
                case RPCMode.Server:
                    if (network is vNetworkServer)
                    {
                        ExecuteLocalRPC(rpcEnum, data);
                    }
                    break;

                case RPCMode.All:
                case RPCMode.AllBuffered:
                    ExecuteLocalRPC(rpcEnum, data);
                    break;

                case RPCMode.Owner:
                    if (isMine)
                    {
                        ExecuteLocalRPC(rpcEnum, data);
                    }
                    break;

                case RPCMode.AllExceptOwner:
                case RPCMode.AllExceptOwnerBuffered:
                    if (!isMine)
                    {
                        ExecuteLocalRPC(rpcEnum, data);
                    }
                    break;

            }

                //If the user wants to overwrite the buffer with this RPC we have to remove the buffered ones
            if (overwriteBuffer)
            {
                // Clearing happens before the send below, so it only affects buffered calls made
                // earlier.
                RemoveBufferedRPC(rpcEnum);
            }

            //Send the RPC via network
            network.SendRPC(id, rpcEnum, mode, data);
        }

        /// <summary>
        /// Targeted overloads add a component's short type name so the receiver searches only that
        /// component. Here the name comes from the instance's runtime type.
        /// </summary>
        public void RPC(MonoBehaviour type, Enum rpcEnum, NetworkPlayer target, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendRPC(id, rpcEnum, type.GetType().Name, target, data);
        }

        public void BufferedRPC(MonoBehaviour type, Enum rpcEnum, NetworkPlayer target, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendBufferedRPC(id, rpcEnum, type.GetType().Name, target, data);
        }

        public void RPC<T>(MonoBehaviour type, Enum rpcEnum, IEnumerable<T> monoBehaviourOwners, params object[] data) where T: MonoBehaviour
        {
            RPC(type, rpcEnum, GetOwners<T>(monoBehaviourOwners), data);
        }

        public void RPC(MonoBehaviour type, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendRPC(id, rpcEnum, type.GetType().Name, targets, data);
        }

        public void BufferedRPC<T>(MonoBehaviour type, Enum rpcEnum, IEnumerable<T> monoBehaviourOwners, params object[] data) where T : MonoBehaviour
        {
            BufferedRPC(type, rpcEnum, GetOwners<T>(monoBehaviourOwners), data);
        }

        public void BufferedRPC(MonoBehaviour type, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendBufferedRPC(id, rpcEnum, type.GetType().Name, targets, data);
        }

        public void RPC(MonoBehaviour type, Enum rpcEnum, RPCMode mode, params object[] data)
        {
            RPC(type, rpcEnum, false, mode, data);
        }

        /// <summary>
        /// Uses the same mode switch as the untargeted overload, but local execution goes only to
        /// the given component instance.
        /// </summary>
        public void RPC(MonoBehaviour type, Enum rpcEnum, bool overwriteBuffer, RPCMode mode, params object[] data)
        {

            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            //Exceute the RPC locally if we are the target
            switch (mode)
            {
                case RPCMode.Server:
                    if (network is vNetworkServer)
                    {
                        ExecuteLocalTargetedRPC(type, rpcEnum, data);
                    }
                    break;

                case RPCMode.All:
                case RPCMode.AllBuffered:
                    ExecuteLocalTargetedRPC(type, rpcEnum, data);
                    break;

                case RPCMode.Owner:
                    if (isMine)
                    {
                        ExecuteLocalTargetedRPC(type, rpcEnum, data);
                    }
                    break;

                case RPCMode.AllExceptOwner:
                case RPCMode.AllExceptOwnerBuffered:
                    if (!isMine)
                    {
                        ExecuteLocalTargetedRPC(type, rpcEnum, data);
                    }
                    break;

            }

            //If the user wants to overwrite the buffer with this RPC we have to remove the buffered ones
            if (overwriteBuffer)
            {
                RemoveBufferedRPC(rpcEnum);
            }

            network.SendRPC(id, rpcEnum, type.GetType().Name, mode, data);
        }

        /// <summary>
        /// Type-based overloads send the type's short Name, which matches how receivers key their
        /// component cache.
        /// </summary>
        public void RPC(Type type, Enum rpcEnum, NetworkPlayer target, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendRPC(id, rpcEnum, type.Name, target, data);
        }

        public void BufferedRPC(Type type, Enum rpcEnum, NetworkPlayer target, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendBufferedRPC(id, rpcEnum, type.Name, target, data);
        }

        public void RPC<T>(Type type, Enum rpcEnum, IEnumerable<T> monoBehaviourOwners, params object[] data) where T : MonoBehaviour
        {
            RPC(type, rpcEnum, GetOwners<T>(monoBehaviourOwners), data);
        }

        public void RPC(Type type, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, params object[] data)
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendRPC(id, rpcEnum, type.Name, targets, data);
        }

        public void BufferedRPC<T>(Type type, Enum rpcEnum, IEnumerable<T> monoBehaviourOwners, params object[] data) where T : MonoBehaviour
        {
            BufferedRPC(type, rpcEnum, GetOwners<T>(monoBehaviourOwners), data);
        }

        public void BufferedRPC(Type type, Enum rpcEnum, IEnumerable<NetworkPlayer> targets, params object[] data) 
        {
            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            network.SendBufferedRPC(id, rpcEnum, type.Name, targets, data);
        }

        public void RPC(Type type, Enum rpcEnum, RPCMode mode, params object[] data)
        {
            RPC(type, rpcEnum, false, mode, data);
        }

        public void RPC(Type type, Enum rpcEnum, bool overwriteBuffer, RPCMode mode, params object[] data)
        {

            if (network == null)
            {
                Debug.LogWarning("There is no active server associated to this network view");
                return;
            }

            // Local execution needs an instance, so the first component of this type on the
            // GameObject is fetched here.
            MonoBehaviour component = gameObject.GetComponent(type) as MonoBehaviour;

            //Exceute the RPC locally if we are the target
            switch (mode)
            {
                case RPCMode.Server:
                    if (network is vNetworkServer)
                    {
                        ExecuteLocalTargetedRPC(component, rpcEnum, data);
                    }
                    break;

                case RPCMode.All:
                case RPCMode.AllBuffered:
                    ExecuteLocalTargetedRPC(component, rpcEnum, data);
                    break;

                case RPCMode.Owner:
                    if (isMine)
                    {
                        ExecuteLocalTargetedRPC(component, rpcEnum, data);
                    }
                    break;

                case RPCMode.AllExceptOwner:
                case RPCMode.AllExceptOwnerBuffered:
                    if (!isMine)
                    {
                        ExecuteLocalTargetedRPC(component, rpcEnum, data);
                    }
                    break;

            }

            //If the user wants to overwrite the buffer with this RPC we have to remove the buffered ones
            if (overwriteBuffer)
            {
                RemoveBufferedRPC(rpcEnum);
            }

            network.SendRPC(id, rpcEnum, type.Name, mode, data);
        }


        /// <summary>
        /// Collects the distinct owners of the components' views. Views whose owner resolves to
        /// null are left out, which includes every view off the server, and components without a
        /// view only log a warning. Example: three components, two on views owned by one player and
        /// one with no view, yield a set holding that one player.
        /// </summary>
        private HashSet<NetworkPlayer> GetOwners<T>(IEnumerable<T> monoBehaviours) where T: MonoBehaviour
        {
            HashSet<NetworkPlayer> targets = new HashSet<NetworkPlayer>();
            foreach (T m in monoBehaviours)
            {
                MonoBehaviour monoBehaviour = (MonoBehaviour)m;
                if (monoBehaviour.networkView != null)
                {
                    if (monoBehaviour.networkView.owner != null && !targets.Contains(monoBehaviour.networkView.owner))
                    {
                        targets.Add(monoBehaviour.networkView.owner);
                    }
                }
                else
                {
                    Debug.LogWarning("You are trying to send a RPC using a vNET.MonoBehaviour that doesn't have a networkView attached to his GameObject");
                }
            }

            return targets;
        }


        #endregion RPCs

        #region Helpers
        /// <summary>
        /// Maps a value of the global RPC enum to its member name. Enum.GetName returns null when
        /// no member has that value.
        /// </summary>
        private string GetRpcName(object rpcEnumValue)
        {
            return Enum.GetName(vNetwork.RPCNamesEnum, rpcEnumValue);
        }
        #endregion Helpers

        #region Destroy
        /// <summary>
        /// Drops this view's buffered outgoing calls for the given RPC from the network's manager.
        /// </summary>
        public void RemoveBufferedRPC(Enum rpcEnum)
        {
            network.rpcManager.RemoveOutgoingBufferedRPC(id, rpcEnum);
        }

        /// <summary>
        /// Destroys the GameObject and removes the ID from the network's own view table. Unity runs
        /// OnDestroy afterwards, which also clears the shared static table and the buffered calls.
        /// </summary>
        internal void Destroy()
        {
            Destroy(gameObject);
            network.networkViews.Remove(id);
        }

        /// <summary>
        /// Unity calls this when the GameObject is destroyed, whether through Destroy above or by
        /// any other means.
        /// </summary>
        private void OnDestroy()
        {
            // Without a network name or an active network there are no buffered calls to remove, and
            // without a name the view is in no list.
            if (network != null)
                network.rpcManager.RemoveOutgoingBufferedRPCs(id);
            if (associatedNetworkName != null && networkViews.ContainsKey(associatedNetworkName))
            {
                networkViews[associatedNetworkName].Remove(id);
            }
            
        }
        #endregion
    }
}
