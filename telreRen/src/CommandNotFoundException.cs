/*
 * Exception raised with the ICommand that could not be found.
 */
namespace telreRen
{
    public class CommandNotFoundException : ValidationException<ICommand>
    {
        public CommandNotFoundException(ICommand aCommand)
            : base(aCommand)
        {
        }
    }
}
