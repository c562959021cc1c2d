/*
 * A JSON boolean whose Serialise writes the lower-case literals true or false, the only spellings
 * JSON accepts.
 */
namespace CyreTro.Os.App
{
    public class JsonBool : JsonValue
    {
        private readonly bool iValue;

        public JsonBool(bool aValue)
        {
            iValue = aValue;
        }

        public bool Value
        {
            get { return iValue; }
        }

        public override string Serialise()
        {
            return iValue ? "true" : "false";
        }
    }
}
