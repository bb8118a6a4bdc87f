/*
 * Defines a handler that executes a command of one type, which must implement ICommand.
 */
namespace JallaFen
{
    public interface ICommandHandler<T> where T : ICommand
    {
        void Execute(T command);
    }
}
