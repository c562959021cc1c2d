/*
 * Validation exception that carries the item of type T judged invalid.
 */
namespace telreRen
{
    public class InvalidItemException<T> : ValidationException<T>
    {

        public InvalidItemException(T aItem)
            : base(aItem)
        {
        }
    }
}
