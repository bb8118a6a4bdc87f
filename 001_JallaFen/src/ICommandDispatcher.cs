namespace JallaFen
{
    /// <summary>
    /// One handler per command type: the first registration stays, and only that handler can unregister.
    /// </summary>
    public interface ICommandDispatcher
    {
        void RegisterHandler<T>(ICommandHandler<T> handler) where T : ICommand;
        void UnregisterHandler<T>(ICommandHandler<T> handler) where T : ICommand;
        void Execute<T>(T cmd) where T : ICommand;
    }
}
