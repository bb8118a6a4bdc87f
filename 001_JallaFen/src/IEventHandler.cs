/*
 * Defines a handler for events of one type, which must implement IEvent.
 */
namespace JallaFen
{
    public interface IEventHandler<T> where T : IEvent
    {
        void Handle( T @event );
    }
}
