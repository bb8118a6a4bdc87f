/*
 * Routes each command to at most one handler, chosen by the command's compile-time type. Execute
 * runs the handler registered for typeof(T). Any exception that handler throws, or that
 * exception's inner one, is logged to the Unity console and not rethrown. The stats view gets a
 * copy of the handler table.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace JallaFen
{
  public class CommandDispatcher : ICommandDispatcher, ICommandStatsProvider
  {
    private Dictionary<Type, object> _commandHandlers = new Dictionary<Type, object>();
    
    public void RegisterHandler<T>(ICommandHandler<T> handler) where T : ICommand
    {
      if(handler != null)
      {
        var commandType = typeof(T);
        // The first handler for a type stays until it is unregistered, and later ones are ignored.
        if(!_commandHandlers.ContainsKey(commandType) || _commandHandlers[commandType] == null)
        {
          _commandHandlers[commandType] = handler;
        }
      }
    }
    
    public void UnregisterHandler<T>(ICommandHandler<T> handler) where T : ICommand
    {
      if(handler != null)
      {
        var commandType = typeof(T);
        // Only the registered instance can remove the entry, so passing another handler does
        // nothing.
        if(_commandHandlers.ContainsKey(commandType) && _commandHandlers[commandType] == handler)
        {
          _commandHandlers.Remove(commandType);
        }
      }
    }

    public void Execute<T>(T cmd) where T : ICommand
    {
      if(cmd != null)
      {
        // A derived command passed through a base-typed variable finds the base type's handler.
        var commandType = typeof(T);
        if(_commandHandlers.ContainsKey(commandType))
        {
          var handler = _commandHandlers[commandType] as ICommandHandler<T>;
          if(handler != null)
          {
            try
            {
              handler.Execute(cmd);
            }
            catch(Exception e)
            {
              if(e.InnerException != null)
              {
                Debug.LogError(e.InnerException.Message);
                Debug.LogError(e.InnerException.StackTrace);
              }
              else
              {
                Debug.LogError(e.Message);
                Debug.LogError(e.StackTrace);
              }
            }
          }
        }
      }
    }

    IEnumerable<KeyValuePair<Type, object>> ICommandStatsProvider.GetRegisteredHandlers()
    {
      return new Dictionary<Type, object>(_commandHandlers);
    }
  }
}
