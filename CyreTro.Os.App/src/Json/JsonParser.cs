/*
 * A recursive-descent JSON reader over one string and a position index shared by ref. Parse starts
 * at 0; ParseValue skips whitespace and dispatches on the first character to the object, array,
 * string, literal or number reader, each of which leaves the index just past what it consumed, and
 * containers call ParseValue again for each member. After the top value only whitespace may
 * remain. Every failure goes through Error, which tags the message with the index.
 */
using System;
using System.Globalization;
using System.Text;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Parses JSON text into JsonValue nodes; malformed text throws a FormatException.
    /// </summary>
    public static class JsonParser
    {
        public static JsonValue Parse(string aJson)
        {
            int pos = 0;
            JsonValue value = ParseValue(aJson, ref pos);
            SkipSpace(aJson, ref pos);
            // Rejects trailing text: for "1 2" the number stops at index 1, the space is skipped
            // to 2, and 2 is not the length 3, so it throws.
            if (pos != aJson.Length)
            {
                throw Error(pos, "unexpected text after the value");
            }
            return value;
        }

        private static JsonValue ParseValue(string aJson, ref int aPos)
        {
            SkipSpace(aJson, ref aPos);
            // Empty or all-whitespace input fails here, since there is no first character to
            // dispatch on.
            if (aPos >= aJson.Length)
            {
                throw Error(aPos, "unexpected end");
            }
            char c = aJson[aPos];
            switch (c)
            {
                case '{': return ParseObject(aJson, ref aPos);
                case '[': return ParseArray(aJson, ref aPos);
                case '"': return new JsonString(ParseString(aJson, ref aPos));
                // Literals are matched in full by Expect after dispatch on their first letter, so
                // a misspelt literal such as "ture" throws.
                case 't': Expect(aJson, ref aPos, "true"); return new JsonBool(true);
                case 'f': Expect(aJson, ref aPos, "false"); return new JsonBool(false);
                case 'n': Expect(aJson, ref aPos, "null"); return JsonValue.Null;
                default:
                    // A leading '-' or digit selects the number reader; a leading '+' or '.' falls
                    // through to the error.
                    if (c == '-' || (c >= '0' && c <= '9'))
                    {
                        return ParseNumber(aJson, ref aPos);
                    }
                    throw Error(aPos, "unexpected character '" + c + "'");
            }
        }

        private static JsonObject ParseObject(string aJson, ref int aPos)
        {
            JsonObject obj = new JsonObject();
            // Steps over the opening brace, which ParseValue only looked at.
            aPos++;
            SkipSpace(aJson, ref aPos);
            // An empty object returns at once; otherwise the loop needs a member after each comma,
            // so {"a":1,} fails with "expected a key".
            if (Peek(aJson, aPos) == '}')
            {
                aPos++;
                return obj;
            }
            while (true)
            {
                SkipSpace(aJson, ref aPos);
                if (Peek(aJson, aPos) != '"')
                {
                    throw Error(aPos, "expected a key");
                }
                string key = ParseString(aJson, ref aPos);
                SkipSpace(aJson, ref aPos);
                Expect(aJson, ref aPos, ":");
                // A repeated key makes JsonObject.Add throw its ArgumentException rather than a
                // FormatException.
                obj.Add(key, ParseValue(aJson, ref aPos));
                SkipSpace(aJson, ref aPos);
                char c = Peek(aJson, aPos);
                // The separator is consumed before it is checked, so the error position steps back
                // by one to point at the bad character.
                aPos++;
                if (c == '}')
                {
                    return obj;
                }
                if (c != ',')
                {
                    throw Error(aPos - 1, "expected ',' or '}'");
                }
            }
        }

        private static JsonArray ParseArray(string aJson, ref int aPos)
        {
            JsonArray array = new JsonArray();
            aPos++;
            SkipSpace(aJson, ref aPos);
            // Same shape as the object reader: [] returns empty, and in [1,] the ']' reaches
            // ParseValue and throws as an unexpected character.
            if (Peek(aJson, aPos) == ']')
            {
                aPos++;
                return array;
            }
            while (true)
            {
                array.Add(ParseValue(aJson, ref aPos));
                SkipSpace(aJson, ref aPos);
                char c = Peek(aJson, aPos);
                aPos++;
                if (c == ']')
                {
                    return array;
                }
                if (c != ',')
                {
                    throw Error(aPos - 1, "expected ',' or ']'");
                }
            }
        }

        private static string ParseString(string aJson, ref int aPos)
        {
            StringBuilder sb = new StringBuilder();
            // Skips the opening quote that every caller has already checked.
            aPos++;
            while (true)
            {
                if (aPos >= aJson.Length)
                {
                    throw Error(aPos, "unterminated string");
                }
                char c = aJson[aPos++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                // Raw characters below space, such as a literal newline, are refused; they must
                // arrive escaped.
                if (c < ' ')
                {
                    throw Error(aPos - 1, "control character in string");
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                char e = Peek(aJson, aPos);
                aPos++;
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (aPos + 4 > aJson.Length || !int.TryParse(aJson.Substring(aPos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw Error(aPos, "bad \\u escape");
                        }
                        sb.Append((char)code);
                        aPos += 4;
                        break;
                    default:
                        throw Error(aPos - 1, "bad escape");
                }
            }
        }

        private static JsonValue ParseNumber(string aJson, ref int aPos)
        {
            int start = aPos;
            bool integer = true;
            // Gathers the longest run of number characters without checking their order, then lets
            // the parsers below decide; "1-2" is gathered whole and then rejected.
            while (aPos < aJson.Length && "+-0123456789.eE".IndexOf(aJson[aPos]) >= 0)
            {
                if (".eE".IndexOf(aJson[aPos]) >= 0)
                {
                    integer = false;
                }
                aPos++;
            }
            string text = aJson.Substring(start, aPos - start);
            long l;
            // Text with no '.', 'e' or 'E' becomes a JsonInteger when it fits a long;
            // 9223372036854775808, one past long.MaxValue, fails here and becomes a JsonDouble.
            if (integer && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
            {
                return new JsonInteger(l);
            }
            double d;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return new JsonDouble(d);
            }
            throw Error(start, "bad number '" + text + "'");
        }

        private static void Expect(string aJson, ref int aPos, string aText)
        {
            // Compares ordinally at aPos and advances only on a full match, so a failure leaves
            // aPos unchanged when the error is built.
            if (string.CompareOrdinal(aJson, aPos, aText, 0, aText.Length) != 0)
            {
                throw Error(aPos, "expected '" + aText + "'");
            }
            aPos += aText.Length;
        }

        /// <summary>
        /// Reads without advancing, leaving callers to move aPos; reading past the end throws the
        /// same "unexpected end" as ParseValue.
        /// </summary>
        private static char Peek(string aJson, int aPos)
        {
            if (aPos >= aJson.Length)
            {
                throw Error(aPos, "unexpected end");
            }
            return aJson[aPos];
        }

        private static void SkipSpace(string aJson, ref int aPos)
        {
            // Only space, tab, newline and carriage return count as whitespace; any other
            // character stops the skip and is judged by the caller.
            while (aPos < aJson.Length && (aJson[aPos] == ' ' || aJson[aPos] == '\t' || aJson[aPos] == '\n' || aJson[aPos] == '\r'))
            {
                aPos++;
            }
        }

        private static FormatException Error(int aPos, string aMessage)
        {
            // Returned rather than thrown, so each call site writes throw itself; the message ends
            // with the index, as in "JSON: unexpected end at 5".
            return new FormatException("JSON: " + aMessage + " at " + aPos);
        }
    }
}
