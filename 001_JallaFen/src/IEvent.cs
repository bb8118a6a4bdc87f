/*
 * Describes an event with a settable sender object and a settable cancelled flag.
 */
namespace JallaFen
{
    public interface IEvent
    {
        object sender { get; set; }
        bool cancelled { get; set; }
    }
}
