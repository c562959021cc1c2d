using System;
using System.Globalization;
using System.Text;

namespace CyreTro.Os.App
{
    public static class JsonExtensions
    {
        /// <summary>
        /// The value as a quoted JSON string literal that a script can also read; null throws.
        /// </summary>
        public static string EncodeJsonString(this string aValue)
        {
            if (aValue == null)
            {
                throw new ArgumentNullException("aValue");
            }
            StringBuilder sb = new StringBuilder(aValue.Length + 2);
            sb.Append('"');
            foreach (char c in aValue)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        // U+2028 and U+2029 end a line in a script, so they are escaped too.
                        if (c < ' ' || c == '\u2028' || c == '\u2029')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
}
