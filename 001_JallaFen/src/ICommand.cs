namespace JallaFen
{
    /// <summary>
    /// Marks a command; the dispatcher routes it to the one handler registered for its static type.
    /// </summary>
    public interface ICommand
    {
    }
}
