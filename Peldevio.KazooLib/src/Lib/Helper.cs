/*
 * Static helpers that turn media metadata into display strings, image paths and audio quality
 * figures, plus a few UI and threading utilities. Most lookups read a tag through the tag
 * manager's indexer, treat a null tag as absent, and fall back to an empty string or a default.
 * Quality work takes two steps: GetQualityFromData gathers codec, rates, bit depth and a lossless
 * flag into a Quality, which GetQualityBadge or GetQualityText then formats. Artwork lookups pick
 * a tag and pass its URL to AppendSize, which rewrites size parameters in the query string. The
 * only shared state is the compiled regex and the size constant, both set when the type
 * initialises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Peldevio.KazooLib.Services;
using Peldevio.KazooLib.Views;
using Peldevio.KazooLib.Widgets;

using ohOs.App.V1;

using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Tidal;
using ohLog;

namespace Peldevio.KazooLib.Lib
{
    public class Helper
    {
        static Helper()
        {
            // Matches runs of any character other than ASCII letters and digits, so GetInputIcon
            // can strip them out; for example, "s/pdif 1" becomes "spdif1".
            alphaRegex = new Regex("[^a-zA-Z0-9]*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public static string GetDetailsType(ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            // A realm tag outranks every other test, and its last value is returned as the label.
            if (aMediaDatum[aTagManager.System.Realm] != null)
            {
                return aMediaDatum[aTagManager.System.Realm].Values.Last();
            }
            else if (aMediaDatum[aTagManager.Audio.Title] != null)
            {
                // The checks run in a fixed order, so a datum carrying both a title and an artist
                // is labelled "Track Info".
                return "Track Info";
            }
            else if (aMediaDatum[aTagManager.Audio.Artist] != null)
            {
                return "Artist Info";
            }
            else if (aMediaDatum[aTagManager.Playlist.Title] != null ||
                     aMediaDatum[aTagManager.Playlist.PlaylistTitle] != null)
            {
                return "Playlist Info";
            }

            // Anything without a realm, title, artist or playlist title is treated as an album.
            return "Album Info";
        }
        public static JDialog CreateReportToPeldevioDialog(AppTab aAppTab, IContainerControl aParent)
        {
            // The dialog is not added to aParent here, so the caller must insert the returned
            // dialog into aParent itself.
            JDialog dialog = aAppTab.TabHandler.HandlerOhJ.CreateDialog(new JDialogOptions()).WithClass(
                "widget-common-dialog common-background common-fixed-element view-senderrorreport");

            CloseButtonWidget close = new CloseButtonWidget(aAppTab, dialog);
            SendErrorReportView report = new SendErrorReportView(aAppTab);

            dialog.Add(report);

            // hookup callback to destroy self
            dialog.Close += (s1, e1) =>
                                {
                                    // Teardown happens when the dialog closes. FindAndRemoveChild
                                    // throws ArgumentException if the dialog is not a child of
                                    // aParent at that point, so the caller's insert must happen
                                    // before close.
                                    close.Dispose();
                                    FindAndRemoveChild(aParent, dialog);
                                    report.Dispose();
                                    dialog.Dispose();
                                    dialog = null;
                                };
            // The dialog is opened before it is returned, so the caller receives it already
            // visible.
            dialog.OpenDialog();

            return dialog;

        }

        public static string GetEndpointHint(IMediaMetadata aMediaMetadata, ITopologyNetwork aNetwork)
        {
            if (aMediaMetadata != null)
            {
                if (aMediaMetadata[aNetwork.TagManager.Audio.Uri] != null)
                {
                    var uri = aMediaMetadata[aNetwork.TagManager.Audio.Uri].Value;

                    // Only the audio URI decides the hint: the scheme prefix for the two streaming
                    // services, or the radio directory host name for TuneIn.
                    if (uri.StartsWith("tidal://"))
                    {
                        return "img/endpoints/tidal-hint.png";
                    }
                    else if (uri.StartsWith("qobuz://"))
                    {
                        return "img/endpoints/qobuz-hint.png";
                    }
                    else if (uri.Contains("opml.radiotime.com"))
                    {
                        return "img/endpoints/tunein-hint.png";
                    }
                }
            }

            // Null metadata, a missing URI or an unrecognised URI all give an empty string.
            return string.Empty;
        }

        public static bool IsAlbum(ITopologyNetwork aNetwork, IMediaDatum aMediaDatum)
        {
            // Only the first entry in Type is compared, so a datum whose album type appears later
            // is not counted as an album.
            return (aMediaDatum != null) && aMediaDatum.Type.Any() && ((aMediaDatum.Type.ElementAt(0) == aNetwork.TagManager.Audio.Album) || (aMediaDatum.Type.ElementAt(0) == aNetwork.TagManager.Audio.AlbumTitle));
        }

        public static bool IsPlaylist(ITopologyNetwork aNetwork, IMediaDatum aMediaDatum)
        {
            return (aMediaDatum != null) && aMediaDatum.Type.Any() && (aMediaDatum.Type.ElementAt(0) == aNetwork.TagManager.Playlist.Playlist);
        }

        public static string FormatTime(uint aSeconds)
        {
            var ts = TimeSpan.FromSeconds(aSeconds);

            // Hours are folded into minutes and no hour field is shown: 3725 s gives "62:05".
            // Whole days are dropped, so 90000 s gives "60:00".
            return string.Format("{0}:{1:D2}", (ts.Minutes + (ts.Hours * 60)), ts.Seconds);
        }

        public static string Ellipsis(string aText, int aLength)
        {
            if (aText.Length <= aLength)
            {
                return aText;
            }

            // The cut is made at the first space at or after aLength, so the result can be longer
            // than aLength: "hello big world" with 7 gives "hello big...".
            int index = aText.IndexOf(" ", aLength);

            if (index >= 0)
            {
                return aText.Substring(0, index) + "...";
            }

            // When there is no space after aLength, the text comes back whole, without an
            // ellipsis.
            return aText;
        }

        public static string GetQualityBadge(ITagManager aTagManager, IMediaMetadata aData)
        {
            var quality = GetQualityFromData(aTagManager, aData);

            return GetQualityBadge(quality.SampleRate, quality.BitDepth, quality.Lossless);
        }

        public static string GetQualityBadge(uint aSampleRate, uint aBitDepth, bool aLossless)
        {
            if (aLossless)
            {
                // Only lossless audio at 0 (unknown) or one of the standard CD and hi-res sample
                // rates can earn a badge; any other rate, such as 22050, gives no badge.
                switch (aSampleRate)
                {
                    case 0:
                    case 44100:
                    case 48000:
                    case 88200:
                    case 96000:
                    case 176400:
                    case 192000:
                        break;
                    default:
                        return string.Empty;
                }

                // A bit depth other than 0, 16 or 24 leaves the switch and returns no badge.
                switch (aBitDepth)
                {
                    case 0:
                    case 16:
                    case 24:
                        // Anything above 44.1 kHz or deeper than 16 bits counts as HD: 96000/24
                        // gives "HD", while 44100/16 and 0/0 give "CD".
                        if (aSampleRate > 44100 || aBitDepth > 16)
                        {
                            return "HD";
                        }
                        else
                        {
                            return "CD";
                        }

                    default:
                        break;
                }
            }

            return string.Empty;
        }

        public static Quality GetQualityFromData(ITagManager aTagManager, IMediaMetadata aData)
        {
            var sampleRate = 0u;
            string sampleRateStr = string.Empty;

            if (aData[aTagManager.Audio.Samplerate] != null)
            {
                sampleRateStr = aData[aTagManager.Audio.Samplerate].Value;
            }

            // A missing tag or unparsable text leaves the value at 0, because TryParse writes 0 on
            // failure; the same holds for bit depth and bit rate below.
            uint.TryParse(sampleRateStr, out sampleRate);

            var bitDepth = 0u;
            string bitDepthStr = string.Empty;

            if (aData[aTagManager.Audio.Bitdepth] != null)
            {
                bitDepthStr = aData[aTagManager.Audio.Bitdepth].Value;
            }

            uint.TryParse(bitDepthStr, out bitDepth);

            var bitRate = 0u;
            string bitRateStr = string.Empty;

            if (aData[aTagManager.Audio.Bitrate] != null)
            {
                bitRateStr = aData[aTagManager.Audio.Bitrate].Value;
            }

            uint.TryParse(bitRateStr, out bitRate);

            var lossless = false;

            if (aData[aTagManager.Audio.Uri] != null)
            {
                var uri = aData[aTagManager.Audio.Uri].Value;

                // Lossless status for the two streaming schemes comes from the weight tag,
                // compared case-insensitively against the lossless subscription quality.
                if (uri.StartsWith("tidal://") || uri.StartsWith("qobuz://"))
                {
                    if (aData[aTagManager.Audio.Weight] != null)
                    {
                        var weight = aData[aTagManager.Audio.Weight].Value;

                        lossless = (weight.ToUpperInvariant() == Subscription.kLosslessQuality);
                    }
                    else
                    {
                        // A streaming track with no weight tag is assumed to be lossless.
                        lossless = true;
                    }
                }
            }

            string codec = string.Empty;
            if (aData[aTagManager.Audio.Codec] != null)
            {
                codec = aData[aTagManager.Audio.Codec].Value;
                // A flac or alac codec forces lossless whatever the URI test decided. The match is
                // case-sensitive, and the codec text is kept exactly as read.
                switch (aData[aTagManager.Audio.Codec].Value)
                {
                    case "flac":
                    case "alac":
                        lossless = true;
                        break;
                }
            }
            

            return new Quality(codec, sampleRate, bitDepth, bitRate, lossless);
        }

        public static string GetQualityText(string aCodec, uint aSampleRate, uint aBitDepth, uint aBitRate, bool aLossless)
        {
            var sampleRateStr = string.Empty;

            if (aSampleRate > 0)
            {
                // Rates are shown in kHz as a float under the current culture: 44100 gives "44.1
                // kHz".
                sampleRateStr = string.Format("{0} kHz", aSampleRate / 1000f);
            }

            var bitRateStr = string.Empty;

            if (aBitRate > 0)
            {
                // Bit rate is rounded to whole kbps: 1411200 gives "1411 kbps".
                bitRateStr = string.Format("{0} kbps", Math.Round(aBitRate / 1000f));
            }
            if (aLossless)
            {
                string bitDepthStr = string.Empty;

                if (aBitDepth > 0)
                {
                    bitDepthStr = string.Format("{0} bits", aBitDepth);
                }

                // Lossless output shows rate and depth together, for example "flac 44.1 kHz/16
                // bits 1411 kbps". A part that is zero leaves an empty slot, so spacing can be
                // uneven.
                if (aSampleRate > 0 && aBitDepth > 0)
                {
                    return string.Format("{0} {1}/{2} {3}", aCodec, sampleRateStr, bitDepthStr, bitRateStr);
                }
                else if (aSampleRate > 0)
                {
                    return string.Format("{0} {1} {2}", aCodec, sampleRateStr, bitRateStr);
                }
                else if (aBitDepth > 0)
                {
                    return string.Format("{0} {1} {2}", aCodec, bitDepthStr, bitRateStr);
                }
                else
                {
                    return string.Format("{0} {1}", aCodec, bitRateStr);
                }
            }
            else
            {
              // Lossy output never shows bit depth. With a sample rate but zero depth, the bit
              // rate is also left out: "mp3 44.1 kHz". With both, it reads "mp3 44.1 kHz 320
              // kbps".
              if (aSampleRate > 0 && aBitDepth > 0)
              {
                return string.Format("{0} {1} {2}", aCodec, sampleRateStr, bitRateStr);
              }
              else if (aSampleRate > 0)
              {
                return string.Format("{0} {1}", aCodec, sampleRateStr);
              }
              else
              {
                return string.Format("{0} {1}", aCodec, bitRateStr);
              }
            }
        }

        public static void StopRoom(IWatchableThread aWatchableThread, IStandardRoom aRoom)
        {
            // A fresh controller is created just for this stop, and Stop is only sent once the
            // room reports source control.
            IStandardRoomController roomController = aRoom.CreateController();

            // Declared before it is assigned so the callback can capture it; the callback only
            // uses it inside the scheduled action.
            Binding<bool> bind = null;
            bind = new Binding<bool>(roomController.HasSourceControl, hasSourceControl =>
            {
                if (hasSourceControl)
                {
                    roomController.Stop();

                    // Disposal of the binding and the controller is scheduled rather than done
                    // inside the binding's own callback. If source control never becomes true,
                    // neither is disposed here.
                    aWatchableThread.Schedule(() =>
                        {
                            bind.Dispose();
                            roomController.Dispose();
                        }
                    );
                }
            });
        }

        public static string GetSingleLineInfo(ITopologyNetwork aNetwork, IMediaMetadata aMetadata)
        {
            List<string> items = new List< string >();

            if (aMetadata[aNetwork.TagManager.Audio.Title] != null)
            {
                items.Add(aMetadata[aNetwork.TagManager.Audio.Title].Value);
            }
            if (aMetadata[aNetwork.TagManager.Audio.Album] != null)
            {
                items.Add(aMetadata[aNetwork.TagManager.Audio.Album].Value);
            }
            if (aMetadata[aNetwork.TagManager.Audio.Artist] != null)
            {
                items.Add(aMetadata[aNetwork.TagManager.Audio.Artist].Value);
            }

            // Present values are joined by " - " after a leading space; with none of the three
            // tags present, the result is a single space.
            return " " + string.Join(" - ", items);
        }

        public static Info GetInfo(ITopologyNetwork aNetwork, IMediaMetadata aMetadata, IMediaMetadata aMetatext, bool aHasQuality)
        {
            Info info = new Info();

            if ((aMetadata != null) && (aMetadata[aNetwork.TagManager.Audio.Title] != null))
            {
                info.Title = aMetadata[aNetwork.TagManager.Audio.Title].Value;

                // A quality badge is only computed when the metadata has a title and the caller
                // asks for quality.
                if (aHasQuality)
                {
                    info.Quality = Helper.GetQualityBadge(aNetwork.TagManager, aMetadata);
                }
            }

            // Artwork from the metatext wins over artwork in the metadata.
            if ((aMetatext != null) && (aMetatext[aNetwork.TagManager.Audio.Artwork] != null))
            {
                info.ArtworkUri = aMetatext[aNetwork.TagManager.Audio.Artwork].Value;
            }
            else if ((aMetadata != null) && (aMetadata[aNetwork.TagManager.Audio.Artwork] != null))
            {
                info.ArtworkUri = aMetadata[aNetwork.TagManager.Audio.Artwork].Value;
            }

            // Subtitle1 prefers the metadata artist and falls back to the metatext title. Fields
            // that are never set keep the defaults of Info.
            if ((aMetadata != null) && (aMetadata[aNetwork.TagManager.Audio.Artist] != null))
            {
                info.Subtitle1 = aMetadata[aNetwork.TagManager.Audio.Artist].Value;
            }
            else if ((aMetatext != null) && (aMetatext[aNetwork.TagManager.Audio.Title] != null))
            {
                info.Subtitle1 = aMetatext[aNetwork.TagManager.Audio.Title].Value;
            }

            if ((aMetadata != null) && (aMetadata[aNetwork.TagManager.Audio.Album] != null))
            {
                info.Subtitle2 = aMetadata[aNetwork.TagManager.Audio.Album].Value;  
            }

            return info;
        }

        public static string SecondsToTime(int seconds)
        {
            var ts = TimeSpan.FromSeconds(seconds);

            // Same output as FormatTime, but takes a signed count of seconds.
            return string.Format("{0}:{1:D2}", (ts.Hours * 60) + ts.Minutes, ts.Seconds); // don't pad with leading zeros 
        }

        /// <summary>
        /// Gets the preset title.
        /// </summary>
        /// <param name="aNetwork">The network.</param>
        /// <param name="aMediaPreset">The media preset element.</param>
        /// <returns>The title string.</returns>
        public static string GetPresetTitle(ITopologyNetwork aNetwork, IMediaPreset aMediaPreset)
        {
            if (aMediaPreset != null && aMediaPreset.Metadata[aNetwork.TagManager.Audio.Title] != null)
            {
                return aMediaPreset.Metadata[aNetwork.TagManager.Audio.Title].Value;
            }

            return string.Empty;
        }

        public static string GetPresetQuality(ITagManager aTagManager, IMediaMetadata aMediaMetadata)
        {
            var quality = GetQualityFromData(aTagManager, aMediaMetadata);

            return GetQualityText(quality.Codec, quality.SampleRate, quality.BitDepth, quality.BitRate, quality.Lossless);
        }

        public static string GetInputIcon(ITopologyNetwork aNetwork, IMediaPreset aMediaPreset)
        {
            string title = string.Empty;

            // A missing preset or title leaves the title empty, which GetInputIcon maps to the
            // generic input image.
            if (aMediaPreset != null && aMediaPreset.Metadata[aNetwork.TagManager.Audio.Title] != null)
            {
                title = aMediaPreset.Metadata[aNetwork.TagManager.Audio.Title].Value;
            }

            return GetInputIcon(title);
        }

        public static string GetInputIcon(string aTitle)
        {
            if (!string.IsNullOrEmpty(aTitle))
            {
                // Lowercasing and stripping non-alphanumerics lets titles match regardless of
                // spacing or punctuation: "Front Aux" becomes "frontaux".
                var noSpacesTitle = alphaRegex.Replace(aTitle.ToLowerInvariant(), string.Empty);

                if (noSpacesTitle.Contains("spdif"))
                {
                    return "img/inputs/All_Icons_SPDIE.svg";
                }

                // The first match wins, so "Balanced Analog" contains "analog" and gets the RCA
                // icon, not the XLR one.
                if (noSpacesTitle.Contains("analog") || noSpacesTitle.Contains("phono"))
                {
                    return "img/inputs/All_Icons_Analog RCA.svg";
                }

                // A substring test, so any title containing "tos" (such as "Toslink 2") gets this
                // icon.
                if (noSpacesTitle.Contains("tos"))
                {
                    return "img/inputs/All_Icons_TOS Link.svg";
                }

                if (noSpacesTitle.Contains("hdmi"))
                {
                    return "img/inputs/All_Icons_HDMI.svg";
                }

                if (noSpacesTitle.Contains("balanced"))
                {
                    return "img/inputs/All_Icons_Analog XLR.svg";
                }

                // Unlike the other tests, this one needs an exact match of the stripped title.
                if (noSpacesTitle == "frontaux")
                {
                    return "img/inputs/All_Icons_Analog 3point5mm.svg";
                }
            }

            // Used for empty titles and for titles that match none of the patterns.
            return "img/home/input.png";
        }

        public static string GetInputLogo(AppTab aAppTab, IMediaPreset aMediaPreset)
        {
            if (aMediaPreset != null && aMediaPreset.Metadata[aAppTab.Network.TagManager.Audio.Title] != null)
            {
                return GetInputLogo(aAppTab, aMediaPreset.Metadata[aAppTab.Network.TagManager.Audio.Title].Value);
            }

            return string.Empty;
        }

        public static string GetInputLogo(AppTab aAppTab, string aTitle)
        {
            return string.Empty;
        }

        public static string GetArtwork(ITopologyNetwork aNetwork, ILog aLog, IMediaDatum aMediaDatum, uint aMaxSize, string aDefaultArtwork)
        {
            // A null datum gives the default artwork straight away.
            if (aMediaDatum == null)
            {
                return aDefaultArtwork;
            }

            // A datum with no types is a single item and uses the audio artwork tag; any typed
            // datum uses the container artwork tag.
            if (aMediaDatum.Type.Count() == 0)
            {
                return GetArtworkSized(aLog, aMediaDatum[aNetwork.TagManager.Audio.Artwork], aMaxSize, aDefaultArtwork);
            }

            return GetArtworkSized(aLog, aMediaDatum[aNetwork.TagManager.Container.Artwork], aMaxSize, aDefaultArtwork);
        }

        public static string GetArtwork(ITopologyNetwork aNetwork, ILog aLog, IMediaMetadata aMediaMetadata, uint aMaxSize, string aDefaultArtwork)
        {
            return GetArtworkSized(aLog, aMediaMetadata[aNetwork.TagManager.Audio.Artwork], aMaxSize, aDefaultArtwork);
        }
        
        // returns corresponding artwork for the given size if available
        private static string GetArtworkSized(ILog aLog, IMediaValue aMediaValue, uint aMaxSize, string aDefaultArtwork)
        {
            // The default is returned unchanged, without size handling, when the tag is missing.
            string artworkUrl = aDefaultArtwork;

            if (aMediaValue != null)
            {
                // With size 0 and more than one value, the last value is taken; in every other
                // case the first value is used.
                if (aMediaValue.Values.Count() > 1 && aMaxSize == 0)
                {
                    // return smallest image
                    artworkUrl = AppendSize(aLog, aMediaValue.Values.Last(), aMaxSize);
                }
                else
                {
                    artworkUrl = AppendSize(aLog, aMediaValue.Value, aMaxSize);
                }
            }

            return artworkUrl;
        }

        public static string AppendSize(ILog aLog, string aUrl, uint? aSize)
        {
            // A null size leaves the URL unchanged; 0 is a real value and is handled below.
            if (!aSize.HasValue)
            {
                return aUrl;
            }

            var url = aUrl;

            try
            {
                Uri uri = new Uri(aUrl);

                // URLs without a query string come back unchanged, as do URLs whose query has
                // neither "size" nor both "w" and "h".
                if (uri.Query.Count() > 0)
                {
              var props = Lri.ParseQuery(uri.Query.Substring(1));

                    bool containsProp = false;

                    // A single "size" parameter takes priority over the "w" and "h" pair.
                    if (props.ContainsKey("size"))
                    {
                        props["size"] = aSize.ToString();
                        containsProp = true;
                    }
                    else if (props.ContainsKey("w") && props.ContainsKey("h"))
                    {
                        // Size 0 on a "w" and "h" query means the largest image, so both become
                        // 2000: "?w=100&h=100" turns into "?w=2000&h=2000".
                        var size = (aSize == 0) ? kMaxImageSizeTidal : aSize.ToString();

                        props["w"] = size;
                        props["h"] = size;
                        containsProp = true;
                    }

                    if (containsProp)
                    {
                        var list = new List<string>();

                        foreach (KeyValuePair<string, string> pair in props)
                        {
                            // Values are re-escaped when the query is rebuilt; keys are written as
                            // parsed.
                            list.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value));
                        }

                        var queryStr = "?" + string.Join("&", list);


                        // The old query text is swapped for the new one inside the original
                        // string, so the rest of the URL keeps its exact form.
                        url = aUrl.Replace(uri.Query, queryStr);
	                }
                }
            }
            catch (UriFormatException e)
            {
              // A URL that System.Uri cannot parse, including a relative one, is logged and
              // returned as given.
              aLog.Write(String.Format("Bug #2439 - Helper.AppendSize error - {0} {1}\n", e.Message, aUrl));
            }

            return url;
        }

        public static string GetTitle(ITopologyNetwork aNetwork, IMediaDatum aMediaDatum)
        {
            // A null datum is treated as the top level and titled "Music".
            if (aMediaDatum == null)
            {
                return "Music";
            }

            if (aMediaDatum.Type.Count() == 0)
            {
                if (aMediaDatum[aNetwork.TagManager.Audio.Title] == null)
                {
                    return string.Empty;
                }

                return aMediaDatum[aNetwork.TagManager.Audio.Title].Value;
            }
            else
            {
                // Containers prefer the container title, then the playlist title, then an empty
                // string.
                if (aMediaDatum[aNetwork.TagManager.Container.Title] == null)
                {
                    if (aMediaDatum[aNetwork.TagManager.Playlist.Title] == null)
                    {
                        return string.Empty;
                    }

                    return aMediaDatum[aNetwork.TagManager.Playlist.Title].Value;
                }

                return aMediaDatum[aNetwork.TagManager.Container.Title].Value;
            }
        }

        public static string GetTitle(ITopologyNetwork aNetwork, IMediaDatum aMediaDatum, IProxyMediaEndpoint aProxyMediaEndpoint)
        {
            // At the top level of the TuneIn endpoint, the service name is used instead of
            // "Music".
            if (aProxyMediaEndpoint.Id == TuneInService.kServiceId && aMediaDatum == null)
            {
                return "TuneIn";
            }
            else
            {
                return GetTitle(aNetwork, aMediaDatum);
            }
        }

        public static string GetTitle(ITopologyNetwork aNetwork, IMediaDatum aMediaDatum, int aLimit)
        {
            var title = GetTitle(aNetwork, aMediaDatum);

            // The result is exactly aLimit characters, ellipsis included: "Greatest Hits Live"
            // with 10 gives "Greates...". If aLimit is below 3 and the title is longer, Substring
            // throws.
            if (title.Length > aLimit)
            {
                return title.Substring(0, aLimit - 3) + "...";
            }

            return title;
        }

        public static string GetAlbumTitle(ITopologyNetwork aNetwork, IMediaDatum aMediaDatum)
        {
            if (aMediaDatum == null)
            {
                return string.Empty;
            }

            // The album title tag is preferred; a container title is the fallback.
            if (aMediaDatum[aNetwork.TagManager.Audio.AlbumTitle] != null)
            {
                return aMediaDatum[aNetwork.TagManager.Audio.AlbumTitle].Value;
            }
            else if (aMediaDatum[aNetwork.TagManager.Container.Title] == null)
            {
                return string.Empty;
            }

            return aMediaDatum[aNetwork.TagManager.Container.Title].Value;
        }

        public static string GetTagValue(IMediaValue aMediaValue)
        {
            if (aMediaValue != null)
            {
                return aMediaValue.Value;
            }

            return string.Empty;
        }

        public static string FormatAddedTracksMessage(int aTrackCount, string aPlaylist)
        {
            // Any count other than 1, including 0, uses the plural: "0 tracks added to X".
            return string.Format("{0} track{1} added to {2}", aTrackCount, (aTrackCount != 1)? "s" :  "", aPlaylist);
        }

        public static void FindAndRemoveChild(IContainerControl aParent, IControl aChild)
        {
            // Each child is paired with its position; == on the interface type compares
            // references, so only the very same control matches.
            var children = aParent.Select((control, index) => new { control, index });
            var child = children.FirstOrDefault(x => x.control == aChild);

            if (child == null)
            {
                // Not finding the child is an error, not a no-op.
                throw new ArgumentException("Parent container does not contain specified child.");
            }

            aParent.Remove((uint)child.index);
        }

        public static Task<T> AlreadyCompleted<T>(T aValue)
        {
            // Gives a task that is already complete, for callers that expect a Task but have the
            // value at hand.
            var tcs = new TaskCompletionSource<T>();
            tcs.SetResult(aValue);
            return tcs.Task;
        }

        public static Task<T> EvaluateOn<T>(IWatchableThread aThread, Func<T> aExpression)
        {
            var tcs = new TaskCompletionSource<T>();
            // The expression runs on aThread, not the caller's thread. The task completes only
            // when the scheduled action runs, carrying either the value or the thrown exception.
            aThread.Schedule(() =>
                                 {
                                     try
                                     {
                                         var value = aExpression();
                                         tcs.SetResult(value);
                                     }
                                     catch (Exception exception)
                                     {
                                         tcs.SetException(exception);
                                     }
                                 });
            return tcs.Task;
        }

        public static bool IsTuneInStation(ITagManager iTagManager, IMediaDatum aDatum)
        {
            // Needs an id containing the TuneIn service id and an image type tag starting with "s"
            // or "u"; a missing tag reads as empty and fails the test.
            return aDatum != null &&
                   aDatum.Id != null &&
                   aDatum.Id.Contains(TuneInService.kServiceId) &&
                   (GetTagValue(aDatum[iTagManager.Image.Type]).StartsWith("s") ||
                    GetTagValue(aDatum[iTagManager.Image.Type]).StartsWith("u"));
        }

        /// <summary>
        /// Built once in the static constructor and shared by all calls to GetInputIcon.
        /// </summary>
        private static Regex alphaRegex;
        /// <summary>
        /// Used by AppendSize for "w" and "h" when the requested size is 0.
        /// </summary>
        private static string kMaxImageSizeTidal = "2000";
    }
}
