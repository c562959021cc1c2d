/*
 * Converts main tab settings to and from JSON. The source type is written as its enum name, so
 * "NONE" reads back as SourceType.NONE.
 */
using System;
using CyreTro.Os;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio;

namespace Peldevio.KazooLib
{
public class MainTabSettingsJsonSerialiser : IJsonSerialiser<IMainTabSettings>
    {
        public JsonObject Serialise(IMainTabSettings aSettings)
        {
            var data = new JsonObject();
            data.Add("NowPlayingView", aSettings.NowPlayingView);
            data.Add("CurrentSourceType", aSettings.CurrentSourceType.ToString());

            return data;
        }

        public IMainTabSettings Deserialise(JsonObject aData)
        {
            // Any failure falls back to default settings instead of throwing. Examples are a
            // NowPlayingView value that is not a JsonBool, where the as cast yields null and
            // reading Value throws, or a name that Enum.Parse does not recognise.
            try
            {
                var settings = new MainTabSettings()
                {
                    NowPlayingView = (aData["NowPlayingView"] as JsonBool).Value,
                    CurrentSourceType = (SourceType)Enum.Parse(typeof(SourceType), aData.GetStringValue("CurrentSourceType"))
                };
                return settings;
            }
            catch
            {
                return new MainTabSettings();
            }
        }
    }
}
