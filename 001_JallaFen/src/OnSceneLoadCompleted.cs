/*
 * An event type with no payload, so subscribers react to its type alone.
 */
namespace JallaFen
{
  public class OnSceneLoadCompleted : Event
  {
    public OnSceneLoadCompleted() : base()
    {
    }
  }
}
