/*
 * Lets any object execute a command or send an event through the application-wide dispatchers.
 * Publish dispatches at once and Post queues the event. Both first stamp the calling object as the
 * event's sender, overwriting any value already set.
 */
using UnityEngine;

namespace JallaFen
{
  public static class ObjectExtensions
  {
    public static void Execute<T>(this object @object, T command) where T : ICommand
    {
      if(command != null)
      {
        ApplicationController.Commands.Execute(command);
      }
    }
    
    public static void Publish<T>(this object sender, T evt) where T : IEvent
    {
      if(evt != null)
      {
        evt.sender = sender;
        ApplicationController.Events.Publish(evt);
      }
    }
    
    public static void Post<T>(this object sender, T evt) where T : IEvent
    {
      if(evt != null)
      {
        evt.sender = sender;
        ApplicationController.Events.Post(evt);
      }
    }

  }
}
