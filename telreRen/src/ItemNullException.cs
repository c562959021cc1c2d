/*
 * Validation exception for a null item; Item always holds default(T).
 */
namespace telreRen
{
    public class ItemNullException<T> : ValidationException<T>
    {
        public ItemNullException()
            : base(default(T))
        {
        }
    }
}
