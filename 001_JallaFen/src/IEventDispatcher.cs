namespace JallaFen
{
    /// <summary>
    /// Publish delivers at once, in subscription order; Post queues the event for ProcessQueue.
    /// </summary>
    public interface IEventDispatcher
    {
        void Subscribe<T>(IEventHandler<T> handler) where T : IEvent;
        void Unsubscribe<T>(IEventHandler<T> handler) where T : IEvent;
        void Publish<T>(T evt) where T : IEvent;
        void Post<T>(T evt) where T : IEvent;
        /// <summary>
        /// Delivers the queued events within maxMilliseconds; 0 means no limit.
        /// </summary>
        void ProcessQueue(uint maxMilliseconds);
    }
}
