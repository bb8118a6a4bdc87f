using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

namespace JallaFen
{
	/// <summary>
	/// Invalid operation exception to prevent infinite loop
	/// </summary>
  public class EventDispatcher : IEventDispatcher, IEventStatsProvider
  {
    private const int LATEST_EVENTS_MAX_COUNT = 8;
    private int _totalProcessed;
    /// <summary>
    /// Each list keeps subscription order, which is the order handlers run in.
    /// </summary>
    private Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();
		private List<IEvent> _eventQueue = new List<IEvent>();
    /// <summary>
    /// Event types being dispatched right now; used to block recursion and defer list changes.
    /// </summary>
    private Stack<Type> _currentDispatchs = new Stack<Type>();
		private List<Subscription> _pendingSubscriptions = new List<Subscription>();
    private Dictionary<Type, Action<IEvent>> _genericPublishDelegate = new Dictionary<Type, Action<IEvent>>();
    private Queue<IEvent> _latestEvents = new Queue<IEvent>();

		/// <summary>
		/// Subscribe the specified handler.
		/// </summary>
		/// <param name="handler">Handler.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
    public void Subscribe<T>(IEventHandler<T> handler) where T : IEvent
    {
      if(handler != null)
      {
        var eventType = typeof(T);
				// manage unsubscribe and subscribe when dispatching
				// always prior to the dispatch action
				var pendingSubscription = _pendingSubscriptions.FirstOrDefault(l => l.handler == handler && l.eventType == eventType && !l.delete);
				// A later Subscribe replaces any pending one for this handler and event type, so it is never
				// added twice.
				if (pendingSubscription != null)
				{
					_pendingSubscriptions.Remove(pendingSubscription);
				}
				if (_subscriptions.ContainsKey(eventType))
				{
					pendingSubscription = _subscriptions[eventType].FirstOrDefault(s => s.handler == handler);
					if (pendingSubscription == null)
					{
						pendingSubscription = new Subscription { eventType = eventType, handler = handler };
						// The list is being iterated by Publish, so the addition waits until that
						// dispatch ends.
						if (_currentDispatchs.Contains(eventType))
						{
							// mark this subscription as candidate for addition
							_pendingSubscriptions.Add(pendingSubscription);
						}
						else
						{
							_subscriptions[eventType].Add(pendingSubscription);
						}
					}
					else if (pendingSubscription.delete)
					{
						// Unsubscribed then resubscribed during a dispatch: clearing the flag
						// keeps the original slot.
						pendingSubscription.delete = false;
					}
				}
				else
				{
					pendingSubscription = new Subscription { eventType = eventType, handler = handler };
					_subscriptions[eventType] = new List<Subscription> { pendingSubscription };
				}
      }
    }
    
		/// <summary>
		/// Unsubscribe the specified handler.
		/// </summary>
		/// <param name="handler">Handler.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
    public void Unsubscribe<T>(IEventHandler<T> handler) where T : IEvent
    {
      if(handler != null)
      {
        var eventType = typeof(T);
				// manage unsubscribe and subscribe when dispatching
				// always prior to the dispatch action
				var pendingSubscription = _pendingSubscriptions.FirstOrDefault(s => s.handler == handler && s.eventType == eventType);
				if (pendingSubscription != null)
				{
					pendingSubscription.delete = true;
				}
        if(_subscriptions.ContainsKey(eventType))
        {
					pendingSubscription = _subscriptions[eventType].FirstOrDefault(s => s.handler == handler);
					if (pendingSubscription != null)
					{
						if (_currentDispatchs.Contains(eventType))
						{
							// Removal during dispatch only marks it; Publish skips and purges
							// marked entries afterwards.
							pendingSubscription.delete = true;
						}
						else
						{
							_subscriptions[eventType].Remove(pendingSubscription);
						}
					}
        }
      }
    }

    public void Publish<T>(T evt) where T : IEvent
    {
      if(evt != null)
      {
        var type = typeof(T);

        // Publishing a type from inside one of its own handlers throws rather than nesting the
        // dispatch.
        if(_currentDispatchs.Contains(type))
        {
          throw new InvalidOperationException("Cannot publish the event, an event of the same type is already being dispatched. Recursive dispatching of events is not allowed. " + Environment.StackTrace);
        }

        if(_subscriptions.ContainsKey (type))
        {
          _currentDispatchs.Push(type);

					var hasToBeRemoved = false;
					Subscription subscription;
					IEventHandler<T> handler;
					var totalProcessed = 0;
					// Count is read each pass; entries are only appended or flagged during
					// dispatch, never removed, so indices stay valid.
					try
					{
						for(var i = 0; i < _subscriptions[type].Count; i++)
						{
							if (evt.cancelled)
							{
								break;
							}
							subscription = _subscriptions[type][i];
							if (subscription.delete)
							{
								hasToBeRemoved = true;
								continue;
							}
							handler = subscription.handler as IEventHandler<T>;
							if(handler != null)
							{
								handler.Handle(evt);
								totalProcessed++;
							}
						}
					}
					finally
					{
						// Pop before the cleanup so the lists can be changed directly again.
						// It runs even when a handler throws, so the type can be published again
						// and the subscriptions made during the dispatch apply.
						_currentDispatchs.Pop();

						if (hasToBeRemoved)
						{
							// clear dead subscriptions
							_subscriptions[type].RemoveAll(s => s.delete);
						}
						if (_pendingSubscriptions.Count > 0)
						{
							// new subscription added during dispatch
							_subscriptions[type].AddRange(_pendingSubscriptions.Where(s => s.eventType == type && !s.delete));
							// Only this type's pending entries are moved; other types wait for their
							// own next Publish.
							_pendingSubscriptions.RemoveAll(s => s.eventType == type);
						}
					}

          // Only events that reached at least one handler count toward stats and the recent list,
          // capped at 8 entries.
          if(totalProcessed > 0)
          {
            _totalProcessed++;
            _latestEvents.Enqueue(evt);
            while(_latestEvents.Count > LATEST_EVENTS_MAX_COUNT)
            {
              _latestEvents.Dequeue();
            }
          }
        }
      }
    }

		/// <summary>
		/// Post the specified event.
		/// Queues the event to dispatch later
		/// </summary>
		/// <param name="evt">Event.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
    public void Post<T>(T evt) where T : IEvent
    {
      if(evt != null)
      {
				var type = evt.GetType();
				// Caches a delegate that publishes under the event's runtime type, since queued events
				// are stored only as IEvent and looked up by that type.
				if (!_genericPublishDelegate.ContainsKey (type)) 
				{
					var publish = typeof(EventDispatcher).GetMethod("Publish").MakeGenericMethod(type);
					_genericPublishDelegate [type] = (ievent) => {
						publish.Invoke(this, BindingFlags.DoNotWrapExceptions, null, new object[] { ievent }, null);
					};
				}
        _eventQueue.Add(evt);
      }
    }
    
		/// <summary>
		/// Processes the queued events.
		/// </summary>
		/// <param name="maxMilliseconds">
		/// Maximum time allowed for processing, in milliseconds.
		/// Set to 0 to not limit the processing time.
		/// </param>
    public void ProcessQueue(uint maxMilliseconds)
    {
			if (_eventQueue.Count > 0) 
			{
				// Fake a stopwatch using DateTime.
				// Why? Because Sopwatch is not thread-safe, and processing
				// can happen on a separate thread thanks to C#5 async/await.
				// Fortunately, DateTime is thread-safe.
				var start = maxMilliseconds == 0 ? long.MaxValue : DateTime.UtcNow.AddMilliseconds(maxMilliseconds).Ticks;
				
				// Process as much as we can until the timeout.
				// Do at least one iteration so we can send events
				// without timeout if maxMilliseconds == 0.
				IEvent evt;
				Type type;
				Action<IEvent> publishDelegate;
				// At least one event is always handled, even if the time budget is already spent.
				do            
				{
					// Started processing
					evt = _eventQueue[0];
					_eventQueue.RemoveAt(0);
					if (!evt.cancelled)
					{
						// Looked up by runtime type, the key that Post caches the delegate under.
						type = evt.GetType ();
						if (_genericPublishDelegate.TryGetValue (type, out publishDelegate)) 
						{
							publishDelegate(evt);
						}
					}
				}
				while (_eventQueue.Count > 0 && DateTime.UtcNow.Ticks <= start);
			}
    }

    int IEventStatsProvider.TotalProcessed
    {
      get { return _totalProcessed; }
    }
    
    int IEventStatsProvider.TotalInQueue
    {
      get { return _eventQueue.Count; }
    }
    
    IEnumerable<IEvent> IEventStatsProvider.GetRecentEvents()
    {
      return _latestEvents;
    }

		internal class Subscription
		{
			public Type eventType;
			public object handler;
			/// <summary>
			/// flag to be removed (for pending dispatch)
			/// </summary>
			public bool delete;
		}
  }
}
