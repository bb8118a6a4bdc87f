/*
 * Replays calls the client received while joining: the base keeps the client network, the view id
 * and the received message, and each subclass's Execute hands the message on to the client network
 * or to a view.
 */
using Lidgren.Network;

namespace vNET
{
    /// <summary>
    /// A buffered call received when joining, handed to OnPreBufferedRPCs; Execute runs it.
    /// </summary>
    public abstract class NetworkBufferedRPC
    {
        protected vNetworkClient network;
        protected NetIncomingMessage message;

        public int networkViewID { get; protected set; }

        public abstract void Execute();
    }

    /// <summary>
    /// Holds a received instantiate until Execute passes it to the client network.
    /// </summary>
    internal class IncomingBufferedInstantiate : NetworkBufferedRPC
    {
        internal IncomingBufferedInstantiate(vNetworkClient associatedNetwork, int networkViewId, NetIncomingMessage im)
        {
            network = associatedNetwork;
            networkViewID = networkViewId;
            message = im;
        }

        public override void Execute()
        {
            network.NetworkInstantiate(networkViewID, message);
        }
    }

    internal class IncomingBufferedNormalRPC : NetworkBufferedRPC
    {
        private bool targeted;

        internal IncomingBufferedNormalRPC(vNetworkClient associatedNetwork, int networkViewId, bool targeted, NetIncomingMessage im)
        {
            network = associatedNetwork;
            networkViewID = networkViewId;
            this.targeted = targeted;
            message = im;
        }

        /// <summary>
        /// A call for a view that is not there is dropped.
        /// </summary>
        public override void Execute()
        {
            NetworkView view;
            // The view is looked up when Execute runs, not when the call arrived, so the outcome
            // depends on the views that exist at that moment.
            if (!network.networkViews.TryGetValue(networkViewID, out view))
                return;
            if (targeted)
                view.ExecuteTargetedRPC(message);
            else
                view.ExecuteRPC(message);
        }
    }
}
