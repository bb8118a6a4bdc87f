/*
 * Base for events, carrying the sender and a cancelled flag that dispatching checks.
 */
namespace JallaFen
{
  public abstract class Event : IEvent
  {
    public object sender { get; set; }
    public bool cancelled { get; set; }

    protected Event()
    {
    }
  }
}
