/*
 * Serialises as null; the constructor is internal, and the parser returns the shared
 * JsonValue.Null.
 */
namespace CyreTro.Os.App
{
    public class JsonNull : JsonValue
    {
        internal JsonNull()
        {
        }

        public override string Serialise()
        {
            return "null";
        }
    }
}
