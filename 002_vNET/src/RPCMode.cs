namespace vNET
{
    /// <summary>
    /// Who receives an RPC. The *Buffered modes also keep the call for players who join later; Buffered only
    /// keeps it.
    /// </summary>
    public enum RPCMode
    {
        Server,
        Owner,
        All,
        AllBuffered,
        AllExceptOwner,
        AllExceptOwnerBuffered,
        OthersExceptOwnerBuffered,
        Buffered
    }
}
