/*
 * A JSON integer stored as a long and written with the invariant culture, so no locale formatting
 * applies.
 */
using System.Globalization;

namespace CyreTro.Os.App
{
    public class JsonInteger : JsonValue
    {
        private readonly long iValue;

        public JsonInteger(long aValue)
        {
            iValue = aValue;
        }

        public long Value
        {
            get { return iValue; }
        }

        public int ValueInt
        {
            // Unchecked narrowing keeps the low 32 bits: a value of 4294967297 reads back as 1
            // instead of throwing.
            get { return unchecked((int)iValue); }
        }

        public uint ValueUint
        {
            // Likewise -1 reads back as 4294967295.
            get { return unchecked((uint)iValue); }
        }

        public override string Serialise()
        {
            return iValue.ToString(CultureInfo.InvariantCulture);
        }
    }
}
