/*
 * Keeps server-side records of buffered outgoing calls, each of which can rebuild its message and
 * send it to one player on demand. The abstract base holds the server, the view ID, the RPC enum
 * and the argument values. The instantiate record writes a spawn message that picks the owner or
 * proxy prefab for the recipient. The normal-RPC record rebuilds its message through the server's
 * builder. Both first filter the target, by an explicit player list or, for owner-excluding modes,
 * against the view's owner, and send nothing to a player who is filtered out.
 */
using Lidgren.Network;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace vNET
{

    /// <summary>
    /// SendRPC delivers the stored call to one player, and a subclass may skip players its entry
    /// excludes.
    /// </summary>
    internal abstract class OutgoingBufferedRPC
    {
        protected vNetworkServer network;
        public int networkViewID { get; protected set; }
        internal Enum rpcEnum;
        protected object[] messageData;

        internal abstract void SendRPC(NetworkPlayer target);
    }

    internal class OutgoingBufferedInstantiate : OutgoingBufferedRPC
    {
        private string proxyPrefabName;
        private string ownerPrefabName;
        private int ownerId;
        private Vector3 position;
        private Quaternion rotation;
        private IEnumerable<int> targetPlayers; 

        /// <summary>
        /// targetPlayers holds player IDs; when it is null, any player passed to SendRPC receives
        /// the spawn.
        /// </summary>
        internal OutgoingBufferedInstantiate(vNetworkServer associatedNetwork, int networkViewId, string proxyPrefab, string ownerPrefab,
            int ownerID, Vector3 position, Quaternion rotation, IEnumerable<int> targetPlayers, object[] instantiateData)
        {
            this.network = associatedNetwork;
            this.networkViewID = networkViewId;
            this.proxyPrefabName = proxyPrefab;
            this.ownerPrefabName = ownerPrefab;
            this.ownerId = ownerID;
            this.position = position;
            this.rotation = rotation;
            this.targetPlayers = targetPlayers;
            this.messageData = instantiateData;
        }

        internal override void SendRPC(NetworkPlayer target)
        {
            // The single-argument form always marks the message as BufferedInstantiate.
            SendRPC(target, RPCTypes.BufferedInstantiate);
        }

        /// <summary>
        /// The same spawn goes live as Instantiate, and replayed from the buffer as BufferedInstantiate.
        /// </summary>
        internal void SendRPC(NetworkPlayer target, RPCTypes rpcType)
        {
            //If there is a custom list of players to send, don't continue if this player id is not on the list
            if(targetPlayers != null && !targetPlayers.Contains(target.id))
            {
                return;
            }

            //Send the RPC to the specific player
            NetOutgoingMessage om = network.server.CreateMessage(NetMessageType.Data);

            // Message layout is: type byte, view ID, prefab name, owner flag, position, rotation,
            // then each stored value. The receiver must read them in this order.
            om.Write((byte)rpcType);
            om.Write(networkViewID);
            // The view's owner receives the owner prefab with the flag set to true, and any other
            // player gets the proxy prefab with false. The view must still be in the server's
            // table for this lookup.
            if(target == network.networkViews[networkViewID].owner)
            {
                om.Write(ownerPrefabName);
                om.Write(true);
            }else
            {
                om.Write(proxyPrefabName);
                om.Write(false);
            }
            

            ReadWriteMethods.WriteVector3(om, position);
            ReadWriteMethods.WriteQuaternion(om, rotation);
            foreach (var param in messageData)
            {
                RPCManager.Write(om, param);
            }

            network.server.SendMessage(om, target.connection);
        }

    }

    internal class OutgoingBufferedNormalRPC : OutgoingBufferedRPC
    {
        private string typeName;
        private RPCMode rpcMode;
        private RPCTypes rpcType;
        private IEnumerable<NetworkPlayer> targetPlayers;

        internal OutgoingBufferedNormalRPC(vNetworkServer associatedNetwork, int networkViewId, Enum rpcEnum, string typeName, RPCMode mode, object[] data)
        {
            this.network = associatedNetwork;
            this.networkViewID = networkViewId;
            this.rpcEnum = rpcEnum;
            this.typeName = typeName;
            this.rpcMode = mode;
            this.messageData = data;
            // An empty type name selects BufferedRPC. Any other name, for example "Health",
            // selects BufferedTargetedRPC, whose message also carries that name.
            rpcType = typeName == "" ? RPCTypes.BufferedRPC : RPCTypes.BufferedTargetedRPC;
        }

        /// <summary>
        /// In this player-list form, rpcMode keeps its default value, so only the list filters
        /// targets.
        /// </summary>
        internal OutgoingBufferedNormalRPC(vNetworkServer associatedNetwork, int networkViewId, Enum rpcEnum, string typeName, IEnumerable<NetworkPlayer> targetPlayers, object[] data)
        {
            this.network = associatedNetwork;
            this.networkViewID = networkViewId;
            this.rpcEnum = rpcEnum;
            this.typeName = typeName;
            this.targetPlayers = targetPlayers;
            this.messageData = data;
            rpcType = typeName == "" ? RPCTypes.BufferedRPC : RPCTypes.BufferedTargetedRPC;
        }

        /// <summary>
        /// A stored player list takes precedence over the mode. Without one, the owner-excluding
        /// buffered modes skip the view's owner, and all other modes send to any player.
        /// </summary>
        internal override void SendRPC(NetworkPlayer target)
        {
            //If there is a custom list of players to send, don't continue if this player id is not on the list
            if (targetPlayers != null)
            {
                if (!targetPlayers.Contains(target))
                {
                    return;
                }
            }
            else if (rpcMode == RPCMode.AllExceptOwnerBuffered || rpcMode == RPCMode.OthersExceptOwnerBuffered)
            {
                if (target == network.networkViews[networkViewID].owner)
                {
                    return;
                }
            }

            //Send the RPC to the specific player
            if (rpcType == RPCTypes.BufferedRPC)
            {
                NetOutgoingMessage om = network.BuildRPCOutgoingMessage(rpcType, networkViewID, rpcEnum, messageData);
                network.server.SendMessage(om, target.connection);
                return;
            }
            // The targeted form adds the type name so the receiver searches only that component.
            if (rpcType == RPCTypes.BufferedTargetedRPC)
            {
                NetOutgoingMessage om = network.BuildRPCOutgoingMessage(rpcType, networkViewID, rpcEnum, typeName, messageData);
                network.server.SendMessage(om, target.connection);
            }

        }

    }

}
