/*
 * Lets an event handler subscribe or unsubscribe itself on the application-wide dispatcher in
 * ApplicationController.Events, skipping null handlers.
 */
using System;
using UnityEngine;

namespace JallaFen
{
  public static class IEventHandlerExtensions
  {
    public static void Subscribe<T>(this IEventHandler<T> handler) where T: IEvent
    {
      if(handler != null)
      {
        ApplicationController.Events.Subscribe(handler);
      }
    }

    public static void Unsubscribe<T>(this IEventHandler<T> handler) where T: IEvent
    {
      if(handler != null)
      {
        ApplicationController.Events.Unsubscribe(handler);
      }
    }
  }
}
