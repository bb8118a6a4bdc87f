/*
 * Runs a vNET server and client in one process: the server listens on a port, the client connects
 * with a hail string, and the server's OnPlayerConnected spawns a Greeter owned by that player and
 * sends it Rpc.Greet. Frames are pumped until Greeter.received is set or the client disconnects;
 * exit code 0 means the RPC arrived, 1 that it did not.
 */
using System;
using System.Threading;
using UnityEngine;
using vNET;

namespace vNET.Example
{
    public enum Rpc { Greet }

    /// <summary>The networked prefab's receiver.</summary>
    public class Greeter : vNET.MonoBehaviour
    {
        public static string received;

        /// <summary>
        /// Found by name through TryGetRpcMethodInfo, which includes non-public methods, so this
        /// private method receives Rpc.Greet.
        /// </summary>
        void Greet(string text) { received = text; }
    }

    /// <summary>
    /// Plays the host's part that Unity plays: a server and a client network on the loopback, in one process.
    /// The server instantiates the prefab for the client that connects and sends it an RPC.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Up to 5000 frames with a 1 ms sleep after each; the result is done() checked once more
        /// after the loop.
        /// </summary>
        static bool RunFramesUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 5000 && !done(); frame++)
            {
                Host.RunFrame();
                Thread.Sleep(1);
            }
            return done();
        }

        public static int Main(string[] args)
        {
            vNetwork.RPCNamesEnum = typeof(Rpc);
            Host.AddResource("Greeter", Host.Prefab("Greeter", go =>
            {
                go.AddComponent<NetworkView>();
                go.AddComponent<Greeter>();
            }));

            var server = vNetwork.AddServerNetwork("Server");
            server.OnPlayerConnected = (player, hail) =>
            {
                Console.WriteLine("Server: player " + player.id + " connected as " + hail.ReadString());
                var greeter = server.NetworkInstantiate("Greeter", "Greeter", "Greeter", player, Vector3.zero, Quaternion.identity);
                greeter.GetComponent<NetworkView>().RPC(Rpc.Greet, player, "Hello, player " + player.id);
            };
            // With no argument the port is 0, and StartServer returns the one it got; a
            // non-numeric argument makes int.Parse throw.
            int port = server.StartServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Server: listening on port " + port);

            var client = vNetwork.AddClientNetwork("Client");
            string disconnected = null;
            client.OnConnectedToServer = () => Console.WriteLine("Client: connected");
            client.OnDisconnectedFromServer = reason => disconnected = reason;
            client.Connect("localhost", port, "Example");

            if (!RunFramesUntil(() => Greeter.received != null || disconnected != null) || Greeter.received == null)
            {
                // disconnected is null on a timeout, which concatenates as an empty reason.
                Console.WriteLine("Client: no RPC received (" + disconnected + ")");
                return 1;
            }
            Console.WriteLine("Client received: " + Greeter.received);

            client.Disconnect("Example done");
            RunFramesUntil(() => disconnected != null);
            Console.WriteLine("Client: disconnected (" + disconnected + ")");
            server.Disconnect("Server done");
            return 0;
        }
    }
}
