/*
 * Lets a command handler register or unregister itself with the application-wide dispatcher in
 * ApplicationController.Commands, and a null handler is ignored.
 */
using UnityEngine;

namespace JallaFen
{
  public static class ICommandHandlerExtensions
  {
    public static void RegisterHandler<T>(this ICommandHandler<T> handler) where T : ICommand
    {
      if(handler != null)
      {
        ApplicationController.Commands.RegisterHandler(handler);
      }
    }
    
    public static void UnregisterHandler<T>(this ICommandHandler<T> handler) where T : ICommand
    {
      if(handler != null)
      {
        ApplicationController.Commands.UnregisterHandler(handler);
      }
    }
  }
}
