/*
 * Decodes incoming RPC messages for the client and keeps the server's list of buffered RPCs, which
 * it replays to each newly connected player. Every message starts with an RPCTypes byte, and most
 * cases then read an Int32 view ID. The rest of the message goes to a NetworkView, to the client's
 * instantiate code, or to a buffered wrapper. Incoming buffered entries collect until a
 * BufferedRPCDone marker arrives, and SendBufferedRPCs writes that marker after its replay, so the
 * two ends form one protocol. Values are written through static per-type delegate tables that
 * every network in the process shares.
 */
using Lidgren.Network;
using System.Collections.Generic;
using UnityEngine;

namespace vNET
{
    internal delegate void WriteDelegate(NetOutgoingMessage om, object obj);
    internal delegate object ReadDelegate(NetIncomingMessage im);

    internal class RPCManager : NetBuffer
    {
        /// <summary>
        /// The runtime runs this once, before any static member is first used, so
        /// RegisterReadWriteMethods has run before Write or TryGetReadDelegate look up a type.
        /// </summary>
        static RPCManager()
        {
            ReadWriteMethods.RegisterReadWriteMethods();
        }

        /// <summary>
        /// Keyed by exact runtime type with no base-type or interface fallback, so a subclass needs
        /// its own entry.
        /// </summary>
        protected static Dictionary<System.Type, ReadDelegate> readDelegates = new Dictionary<System.Type, ReadDelegate>();
        protected static Dictionary<System.Type, WriteDelegate> writeDelegates = new Dictionary<System.Type, WriteDelegate>();

        private vNetwork network;

        /// <summary>
        /// Filled by the Buffered* cases and emptied on BufferedRPCDone; the outgoing list below is
        /// the server-side store that SendBufferedRPCs replays.
        /// </summary>
        List<NetworkBufferedRPC> _incomingBufferedRPCs = new List<NetworkBufferedRPC>();
        List<OutgoingBufferedRPC> _outgoingBufferedRPCs = new List<OutgoingBufferedRPC>();

        public RPCManager(vNetwork associatedNetwork)
        {
            network = associatedNetwork;
        }

        public void DispatchRPC(NetIncomingMessage im)
        {
            // Relies on the layout written by vNetwork.BuildRPCOutgoingMessage: type byte, view
            // ID, then payload. A type byte that matches no case leaves the message ignored.
            RPCTypes rpcType = (RPCTypes)im.ReadByte();
            int networkViewID;
            NetworkView result;

            switch (rpcType)
            {
                case RPCTypes.Instantiate:
                    networkViewID = im.ReadInt32();
                    ((vNetworkClient)network).NetworkInstantiate(networkViewID, im);
                    break;
                case RPCTypes.Normal:
                    networkViewID = im.ReadInt32();
                    if (network.networkViews.TryGetValue(networkViewID, out result))
                        result.ExecuteRPC(im);
                    else
                    {
                        //No View found don't read the message
                        im.PeekInt16();
                    }
                    break;
                case RPCTypes.Targeted:
                    networkViewID = im.ReadInt32();
                    if (network.networkViews.TryGetValue(networkViewID, out result))
                        result.ExecuteTargetedRPC(im);
                    else
                    {
                        //No View found don't read the message
                        im.PeekInt16();
                    }
                    break;
                case RPCTypes.Destroy:
                    networkViewID = im.ReadInt32();
                    NetworkView tmp;
                    // A Destroy for an unknown view ID is silently ignored.
                    if (network.networkViews.TryGetValue(networkViewID, out tmp))
                        tmp.Destroy();

                    break;
                case RPCTypes.BufferedInstantiate:
                    networkViewID = im.ReadInt32();
                    // Buffered entries are wrapped together with the rest of the message rather
                    // than executed here.
                    NetworkBufferedRPC instantiate = new IncomingBufferedInstantiate((vNetworkClient)network, networkViewID, im);
                    _incomingBufferedRPCs.Add(instantiate);
                    break;
                case RPCTypes.BufferedRPC:
                    networkViewID = im.ReadInt32();
                    NetworkBufferedRPC normalRPC = new IncomingBufferedNormalRPC((vNetworkClient)network, networkViewID, false, im);
                    _incomingBufferedRPCs.Add(normalRPC);
                    break;
                case RPCTypes.BufferedTargetedRPC:
                    networkViewID = im.ReadInt32();
                    // Same wrapper as the plain buffered case, with the bool set to true only for
                    // the targeted variant.
                    NetworkBufferedRPC targetedRPC = new IncomingBufferedNormalRPC((vNetworkClient)network, networkViewID, true, im);
                    _incomingBufferedRPCs.Add(targetedRPC);
                    break;
                case RPCTypes.BufferedRPCDone:
                    // The handler receives a copy made by ToArray, so the Clear below does not
                    // empty the array it holds. With no handler set, the entries are only counted
                    // in the log and then dropped.
                    if (((vNetworkClient)network).OnPreBufferedRPCs != null)
                        ((vNetworkClient)network).OnPreBufferedRPCs(_incomingBufferedRPCs.ToArray());
                    vNetwork.Output("BufferedRPCDone " + _incomingBufferedRPCs.Count); 
                    _incomingBufferedRPCs.Clear();
                    break;
            }
        }

        #region READ WRITE

        internal static bool TryGetReadDelegate(System.Type type, out ReadDelegate read)
        {
            return readDelegates.TryGetValue(type, out read);
        }

        /// <summary>
        /// Example: an enum value whose underlying type is int becomes a boxed int and goes through
        /// the int writer, so only the number reaches the wire. A null obj throws at GetType. A
        /// type with no writer throws NetException, and for an enum the message names the converted
        /// type.
        /// </summary>
        internal static void Write(NetOutgoingMessage om, object obj)
        {
            System.Type type = obj.GetType();
            if (type.IsEnum)
            {
                type = System.Enum.GetUnderlyingType(type);
                obj = System.Convert.ChangeType(obj, type);
            }

            WriteDelegate write;
            if (writeDelegates.TryGetValue(type, out write))
            {
                write(om, obj);
            }
            else
            {
                throw new NetException("Failed to find write method for object of type " + obj.GetType());
            }
        }


        #endregion

        #region BUFFERED RPCs

        internal void AddBufferedRPC(int networkViewID, System.Enum rpcEnum, string targetTypeName, RPCMode rpcMode, object[] messageData)
        {
            // Casts the owner to vNetworkServer, so outgoing buffering works only on a server
            // network; entries replay in the order they were added.
            OutgoingBufferedRPC newBufferedRPC = new OutgoingBufferedNormalRPC((vNetworkServer)network, networkViewID, rpcEnum, targetTypeName, rpcMode, messageData);
            _outgoingBufferedRPCs.Add(newBufferedRPC);
        }

        internal void AddBufferedRPC(int networkViewID, System.Enum rpcEnum, string targetTypeName, IEnumerable<NetworkPlayer> targetPlayers, object[] messageData)
        {
            OutgoingBufferedRPC newBufferedRPC = new OutgoingBufferedNormalRPC((vNetworkServer)network, networkViewID, rpcEnum, targetTypeName, targetPlayers, messageData);
            _outgoingBufferedRPCs.Add(newBufferedRPC);
        }

        internal void AddBufferedInstantiate(int networkViewId, string proxyPrefab, string ownerPrefab, int ownerID, Vector3 position, Quaternion rotation, IEnumerable<int> targetPlayers, object[] instantiateData)
        {
            OutgoingBufferedRPC instantiate = new OutgoingBufferedInstantiate((vNetworkServer)network, networkViewId, proxyPrefab, ownerPrefab, ownerID, position, rotation, targetPlayers, instantiateData);
            _outgoingBufferedRPCs.Add(instantiate);
        }

        internal void RemoveOutgoingBufferedRPC(int networkViewID, System.Enum rpcEnum)
        {
            for (int i = 0; i < _outgoingBufferedRPCs.Count; i++)
            {
                // Entries with a null rpcEnum are skipped. Enums are compared by name, so members
                // of two different enum types that share a name count as equal.
                if (_outgoingBufferedRPCs[i].rpcEnum != null &&
                    _outgoingBufferedRPCs[i].networkViewID == networkViewID &&
                    _outgoingBufferedRPCs[i].rpcEnum.ToString() == rpcEnum.ToString())
                {
                    _outgoingBufferedRPCs.RemoveAt(i);
                    // Stepping back after RemoveAt makes the loop re-test the element that shifted
                    // into slot i; otherwise adjacent matches would be skipped.
                    i--;
                }
            }
        }

        internal void RemoveOutgoingBufferedRPCs(int networkViewID)
        {
            for (int i = 0; i < _outgoingBufferedRPCs.Count; i++)
            {
                // Matches on view ID alone, so entries whose rpcEnum is null are removed as well.
                if (_outgoingBufferedRPCs[i].networkViewID == networkViewID)
                {
                    _outgoingBufferedRPCs.RemoveAt(i);
                    i--;
                }
            }
        }

        internal void RemoveAllOutgoingBufferedRPCs()
        {
            _outgoingBufferedRPCs.Clear();
        }

        internal void SendBufferedRPCs(NetworkPlayer connectedPlayer)
        {
            connectedPlayer.bufferedRPCSent = true;
            foreach (OutgoingBufferedRPC rpc in _outgoingBufferedRPCs)
                rpc.SendRPC(connectedPlayer);

            // The marker is sent even when nothing was buffered, so every new player receives the
            // signal that ends the replay.
            NetOutgoingMessage om = network.peer.CreateMessage(NetMessageType.Data);
            om.Write((byte)RPCTypes.BufferedRPCDone);
            ((vNetworkServer)network).server.SendMessage(om, connectedPlayer.connection);
        }

        #endregion

        internal static void AddReadAndWriteMethods<T>(ReadDelegate readDelegate, WriteDelegate writeDelegate)
        {
            // Indexer assignment replaces an earlier registration for T instead of throwing, so
            // the last registration wins for every network.
            readDelegates[typeof(T)] = readDelegate;
            writeDelegates[typeof(T)] = writeDelegate;
        }
    }
}
