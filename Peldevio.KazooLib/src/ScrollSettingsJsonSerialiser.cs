/*
 * Round-trips scroll settings through JSON as a single ScrollerPosition integer.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using CyreTro.Os;

namespace Peldevio.KazooLib
{
    public class ScrollSettingsJsonSerialiser : IJsonSerialiser<IScrollSettings>
    {
        public JsonObject Serialise( IScrollSettings aSettings )
        {
            JsonObject json = new JsonObject();
            // Widened to long to store it as the JSON integer value.
            json.Add( "ScrollerPosition", (long)aSettings.ScrollerPosition );
            return json;
        }

        public IScrollSettings Deserialise( JsonObject aData )
        {
            // Reads the same key back and narrows it to int with a cast.
            return new ScrollSettings
            {
                ScrollerPosition = (int)aData.GetIntegerValue( "ScrollerPosition" )
            };
        }
    }
}
