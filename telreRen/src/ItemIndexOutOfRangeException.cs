/*
 * Validation exception that carries the item whose index was reported out of range.
 */
namespace telreRen
{
    public class ItemIndexOutOfRangeException<T> : ValidationException<T>
    {

        public ItemIndexOutOfRangeException(T aItem)
            : base(aItem)
        {
        }
    }
}
