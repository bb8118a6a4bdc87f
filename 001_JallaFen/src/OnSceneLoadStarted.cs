/*
 * An event type with no data of its own, identified only by its type.
 */
namespace JallaFen
{
  public class OnSceneLoadStarted : Event
  {
    public OnSceneLoadStarted() : base()
    {
    }
  }
}
