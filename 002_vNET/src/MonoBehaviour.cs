using System.Reflection;

namespace vNET
{
    /// <summary>
    /// The base of RPC receivers: RPCs reach instance methods named after the RPC names enum.
    /// </summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// The NetworkView on this GameObject, or null.
        /// </summary>
        public NetworkView networkView
        {
            get { return GetComponent<NetworkView>(); }
        }

        internal bool TryGetRpcMethodInfo(string rpcName, out MethodInfo methodInfo)
        {
            methodInfo = GetType().GetMethod(rpcName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return methodInfo != null;
        }
    }
}
