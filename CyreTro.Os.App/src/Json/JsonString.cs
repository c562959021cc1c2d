/*
 * A JSON string value: Serialise writes it through EncodeJsonString, while ToString returns the
 * raw text unchanged.
 */
namespace CyreTro.Os.App
{
    public class JsonString : JsonValue
    {
        private readonly string iValue;

        public JsonString(string aValue)
        {
            iValue = aValue;
        }

        public string Value
        {
            get { return iValue; }
        }

        public override string Serialise()
        {
            return iValue.EncodeJsonString();
        }

        public override string ToString()
        {
            return iValue;
        }
    }
}
