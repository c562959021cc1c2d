/*
 * Builds a JSON object holding every value kind, serialises it and parses it back, and checks that
 * malformed text makes the parser throw FormatException.
 */
using System;
using System.Linq;
using CyreTro.Os.App;
using Xunit;

namespace Tests
{
    public class JsonTests
    {
        [Fact]
        public void SerialisedJsonParsesBackToTheSameValues()
        {
            var inner = new JsonArray();
            inner.Add("x");
            inner.Add(new JsonInteger(-7));
            var json = new JsonObject();
            // A quote, a backslash, control characters, a non-ASCII letter and U+2028 must all
            // survive the round trip.
            json.Add("text", "quote \" backslash \\ line\n tab\t \u00e9 \u2028");
            // Larger than an int can hold, so it must come back as the same long.
            json.Add("big", 5000000000L);
            json.Add("flag", true);
            json.Add("none", JsonValue.Null);
            json.Add("list", inner);
            json.Add("empty", new JsonObject());

            string text = json.Serialise();
            var parsed = (JsonObject)JsonParser.Parse(text);

            Assert.Equal(text, parsed.Serialise());
            Assert.Equal("quote \" backslash \\ line\n tab\t \u00e9 \u2028", parsed["text"].ToString());
            Assert.Equal(5000000000L, parsed.GetIntegerValue("big"));
            Assert.True(((JsonBool)parsed["flag"]).Value);
            // Null is a single shared instance, kept by reference through parsing.
            Assert.Same(JsonValue.Null, parsed["none"]);
            Assert.Equal(-7, ((JsonInteger)((JsonArray)parsed["list"]).ToArray()[1]).ValueInt);
            // A missing key gives null rather than throwing.
            Assert.Null(parsed["missing"]);
        }

        [Theory]
        [InlineData("{\"a\":1,}")]
        [InlineData("[1 2]")]
        [InlineData("\"open")]
        [InlineData("{} x")]
        public void MalformedJsonThrows(string aText)
        {
            Assert.Throws<FormatException>(() => JsonParser.Parse(aText));
        }
    }
}
