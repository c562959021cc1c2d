/*
 * Validation exception that carries the item reported as already existing.
 */
namespace telreRen
{
    public class ItemAlreadyExistsException<T> : ValidationException<T>
    {

        public ItemAlreadyExistsException(T aItem)
            : base(aItem)
        {
        }
    }
}
