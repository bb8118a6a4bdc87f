using Lidgren.Network;

namespace vNET
{
    /// <summary>
    /// A client connected to a server network. Ids start at 1; bufferedRPCSent is set once the player got the
    /// buffered calls, and only then does it receive live calls.
    /// </summary>
    public class NetworkPlayer
    {
        public int id { get; private set; }
        internal NetConnection connection { get; private set; }
        internal bool bufferedRPCSent { get; set; }

        internal NetworkPlayer(int id, NetConnection connection)
        {
            this.id = id;
            this.connection = connection;
        }
    }

    /// <summary>
    /// Handed to an RPC on a server, with the player who sent it.
    /// </summary>
    public class NetworkMessageInfo
    {
        public NetworkPlayer sender { get; private set; }

        internal NetworkMessageInfo(NetworkPlayer sender)
        {
            this.sender = sender;
        }
    }
}
