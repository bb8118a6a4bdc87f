/*
 * An empty concrete command type implementing ICommand, open to subclassing.
 */
namespace JallaFen
{
  public class Command : ICommand
  {
    public Command ()
    {
    }
  }
}
