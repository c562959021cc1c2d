/*
 * Validation exception that carries the item reported as not found.
 */
namespace telreRen
{
    public class ItemNotFoundException<T> : ValidationException<T>
    {

        public ItemNotFoundException(T aItem)
            : base(aItem)
        {
        }
    }
}
