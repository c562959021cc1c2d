namespace CyreTro.Os.App
{
    /// <summary>
    /// A JSON node. ToString gives the plain text of a scalar (a string unquoted) and the
    /// serialised form of an object or array.
    /// </summary>
    public abstract class JsonValue
    {
        private static readonly JsonNull kNull = new JsonNull();

        public static JsonNull Null
        {
            get { return kNull; }
        }

        public abstract string Serialise();

        public override string ToString()
        {
            return Serialise();
        }
    }
}
