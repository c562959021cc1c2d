/*
 * Two-way conversion between TSource objects and their TDest form.
 */
namespace telreRen
{
    public interface ISerializer<TSource, TDest>
    {
        TSource Deserialize(TDest aBlob);
        TDest Serialize(TSource aObject);
    }
}
