using System.Globalization;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A number with a fraction or an exponent, as the parser meets it in replies.
    /// </summary>
    public class JsonDouble : JsonValue
    {
        private readonly double iValue;

        public JsonDouble(double aValue)
        {
            iValue = aValue;
        }

        public double Value
        {
            get { return iValue; }
        }

        public override string Serialise()
        {
            return iValue.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
