namespace vNET
{
    /// <summary>
    /// The kind of a message, written as its first byte and dispatched by RPCManager.DispatchRPC.
    /// </summary>
    internal enum RPCTypes : byte
    {
        Instantiate,
        Normal,
        Targeted,
        Destroy,
        BufferedInstantiate,
        BufferedRPC,
        BufferedTargetedRPC,
        BufferedRPCDone
    }
}
