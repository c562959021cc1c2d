/*
 * Restores an object from a client and an ETag, both also exposed as properties.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public interface IDeserializable<T>
    {
        T Client { get; set; }
        string ETag { get; set; }
        void Deserialize(T aClient, string aETag);
    }
}
