/*
 * Converts music browser view settings to and from a JsonObject for storage. Serialise reads only
 * the public IMusicViewSettings surface. It writes scalar fields, two key-to-integer maps as
 * nested objects, and the browser history as an array of item objects. Deserialise starts from a
 * default MusicViewSettings and fills it through its internal setters, so keys absent from partial
 * data keep the constructor defaults. The tag manager passed in is the only state, and it is
 * needed only for rebuilding tags and media data on the way back in.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os;
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Views
{
    /// <summary>
    /// Writes "Version" as 1, but Deserialise never reads it back.
    /// </summary>
    class MusicViewSettingsJsonSerialiser : IJsonSerialiser<IMusicViewSettings>
    {
        /// <summary>
        /// Used only by Deserialise, to turn stored JSON back into ITag and IMediaDatum objects;
        /// Serialise relies on each object's own ToJson.
        /// </summary>
        private ITagManager iTagManager;

        public MusicViewSettingsJsonSerialiser(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        /// <summary>
        /// Every key written here is one that Deserialise reads, so a round trip reproduces the
        /// same field values, though history items come back as new MediaView instances rather than
        /// the originals.
        /// </summary>
        public JsonObject Serialise(IMusicViewSettings aSettings)
        {
            JsonObject result = new JsonObject();
            result.Add("Version", 1);
            result.Add("MediaServer", aSettings.MediaServer);
            result.Add("BrowseTabName", aSettings.BrowseTabName);
            result.Add("IsTileView", aSettings.IsTileView);
            result.Add("BrowseSplitViewTabName", aSettings.BrowseSplitViewTabName);
            result.Add("SearchText", aSettings.SearchText);
            // A missing search tag is written as JSON null rather than left out, so the key is
            // always present.
            result.Add("SearchTag", aSettings.SearchTag == null ? (JsonValue)JsonValue.Null : aSettings.SearchTag.ToJson());
            result.Add("SearchTabName", aSettings.SearchTabName);
            JsonObject scrollPositions = new JsonObject();
            foreach (string scrollPositionsKey in aSettings.ScrollPositionKeys)
            {
                scrollPositions.Add(scrollPositionsKey, aSettings.GetScrollPosition(scrollPositionsKey));
            }
            result.Add("ScrollPositions", scrollPositions);
            JsonObject selectedIndexes = new JsonObject();
            foreach (string selectedIndexeskey in aSettings.SelectedIndexKeys)
            {
                selectedIndexes.Add(selectedIndexeskey, aSettings.GetSelectedIndex(selectedIndexeskey));
            }
            result.Add("SelectedIndexes", selectedIndexes);
            // Array order follows the BrowserHistory enumeration order, and Deserialise rebuilds
            // the list in that same order.
            JsonArray browserHistory = new JsonArray();
            foreach (IMediaView browserHistoryItem in aSettings.BrowserHistory)
            {
                JsonObject historyItem = new JsonObject();
                // Datum is left out when null; Deserialise treats a missing Datum as null.
                if (browserHistoryItem.Datum != null)
                {
                    historyItem.Add("Datum", browserHistoryItem.Datum.ToJson());
                }
                historyItem.Add("IsRoot", browserHistoryItem.IsRoot);
                historyItem.Add("ScrollPosition", browserHistoryItem.ScrollPosition);
                historyItem.Add("Title", browserHistoryItem.Title);
                browserHistory.Add(historyItem);
            }
            result.Add("BrowserHistory", browserHistory);
            return result;
        }

        /// <summary>
        /// MediaServer, BrowseTabName, ScrollPositions, SelectedIndexes and each history item's
        /// IsRoot must be present; BrowseSplitViewTabName, IsTileView, the search text, tag and tab
        /// name, BrowserHistory and Datum may be missing and keep their defaults.
        /// </summary>
        public IMusicViewSettings Deserialise(JsonObject aData)
        {
            // The constructor's defaults (empty strings and IsTileView true) are what optional
            // missing keys fall back to; for example, data without IsTileView yields a tile view.
            MusicViewSettings result = new MusicViewSettings();
            result.MediaServer = (aData["MediaServer"] as JsonString).Value;
            result.BrowseTabName = (aData["BrowseTabName"] as JsonString).Value;
            if (aData["BrowseSplitViewTabName"] != null)
            {
                result.BrowseSplitViewTabName = (aData["BrowseSplitViewTabName"] as JsonString).Value;
            }
            if (aData["IsTileView"] != null)
            {
                result.IsTileView = (aData["IsTileView"] as JsonBool).Value;
            }
            if (aData["SearchText"] != null)
            {
                result.SearchText = (aData["SearchText"] as JsonString).Value;
            }
            // Testing the type rather than comparing with null also skips the JSON null that
            // Serialise writes for an absent tag, leaving SearchTag null.
            if (aData["SearchTag"] is JsonObject)
            {
                result.SearchTag = (aData["SearchTag"] as JsonObject).ToTag(iTagManager);
            }
            if (aData["SearchTabName"] != null)
            {
                result.SearchTabName = (aData["SearchTabName"] as JsonString).Value;
            }
            // Entries go through SetScrollPosition, which overwrites, so the result holds exactly
            // one value per key in the stored object.
            foreach (KeyValuePair<string, JsonValue> scrollPositionsTuple in (aData["ScrollPositions"] as JsonObject))
            {
                int scrollPosition = (scrollPositionsTuple.Value as JsonInteger).ValueInt;
                result.SetScrollPosition(scrollPositionsTuple.Key, scrollPosition);
            }
            foreach (KeyValuePair<string, JsonValue> selectedIndexesTuple in (aData["SelectedIndexes"] as JsonObject))
            {
                int selectedIndex = (selectedIndexesTuple.Value as JsonInteger).ValueInt;
                result.SetSelectedIndex(selectedIndexesTuple.Key, selectedIndex);
            }
            // Items are gathered in a separate list and handed over in a single SetBrowserHistory
            // call, which replaces the default empty history.
            IList<IMediaView> browserHistory = new List<IMediaView>();
            if (aData["BrowserHistory"] != null)
            {
                // Each array element is treated as an object carrying Title, ScrollPosition and
                // IsRoot, with an optional Datum.
                foreach (JsonValue vv in aData["BrowserHistory"] as JsonArray)
                {
                    var v = vv as JsonObject;
                    IMediaDatum datum = null;
                    if (v["Datum"] != null)
                    {
                        datum = (v["Datum"] as JsonObject).ToMediaDatum(iTagManager);
                    }
                    // The title is read with GetStringValue at construction; the item's scroll
                    // position and root flag are set afterwards.
                    ContentView.MediaView browserHistoryItem = new ContentView.MediaView(datum, v.GetStringValue("Title"));
                    // The stored integer is narrowed to int with an unchecked cast.
                    browserHistoryItem.ScrollPosition = (int)v.GetIntegerValue("ScrollPosition");
                    browserHistoryItem.IsRoot = (v["IsRoot"] as JsonBool).Value;
                    browserHistory.Add(browserHistoryItem);
                }
            }
            // A missing BrowserHistory still replaces the history with an empty list.
            result.SetBrowserHistory(browserHistory);
            return result;
        }
    }
}
