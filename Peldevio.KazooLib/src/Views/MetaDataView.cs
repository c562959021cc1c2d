/*
 * Builds a dialog-style view listing the tags of one media item. The title of the header and of
 * the report button comes from the item's details type. Each non-empty tag becomes a label/value
 * row in a scroller and is also added as a line to a text report. Clicking the report button
 * writes that report to the log and then raises ReportClicked. When a TuneIn endpoint is supplied,
 * a schedule row is also requested and added when the request completes.
 */
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.TuneIn.MediaEndpoint;

using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views
{
    class MetaDataView : IControl, IDisposable
    {
        JBorderLayout iContainer;
        AppTab iAppTab;
        IMediaDatum iMediaDatum;
        JScroller iScroller;
        /// <summary>
        /// Text report built as rows are created: a header line naming the type, one "label :
        /// value" line per shown row, then a closing rule.
        /// </summary>
        StringBuilder iReportData;
        ITuneInEndpoint iEndpoint;

        public event EventHandler ReportClicked;
        
        /// <summary>
        /// The endpoint is optional; without it no schedule row is requested.
        /// </summary>
        public MetaDataView(AppTab aAppTab, IMediaDatum aMediaDatum, ITuneInEndpoint aEndpoint=null)
        {
            iAppTab = aAppTab;
            iMediaDatum = aMediaDatum;
            iEndpoint = aEndpoint;

            iReportData = new StringBuilder();

            var type = Helper.GetDetailsType(aAppTab.Network.TagManager, aMediaDatum);
            iReportData.Append("\n========= " + type + " =========\n");

            // Top and bottom regions have fixed heights for the header and the report button; the
            // middle region holds the scroller.
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions { TopHeight = "40px", BottomHeight = "50px" });
            
            var header = aAppTab.TabHandler.Handler.CreateContainer().
                WithClass("widget-common-dialog-header border-bottom header-widget-text common-text has-back ");

            header.Add(aAppTab.TabHandler.Handler.CreateLabel(type));
            iContainer.Top.Add(header);

            iScroller = iAppTab.TabHandler.HandlerOhJ.CreateScroller(new JScrollerOptions());
            iContainer.Middle.Add(iScroller);

            // Rows must exist before the gap element is appended so the gap ends up after them at
            // the bottom of the scroll.
            CreateMetaDataControls();
            
            iScroller.Add(iAppTab.TabHandler.Handler.CreateContainer().WithClass("gap-bottom"));
            
            iContainer.Init();

            var button = aAppTab.TabHandler.HandlerOhJ.CreateButton("Report " + type + " to Peldevio").
                WithClass("footer-btn common-fixed-element common-link common-border text-center no-shadow");
            iContainer.Bottom.Add(button);

            // The log gets the report text as it stands at the moment of the click, before
            // subscribers are told.
            button.Vclick += (s, e) =>
            {
                iAppTab.Log.Write(iReportData.ToString());

                if (ReportClicked != null)
                {
                    ReportClicked(this, e);
                }
            };
        }

        /// <summary>
        /// Rows appear in call order, and a tag with no value or an empty value adds nothing. Both
        /// the track and playlist title tags are labelled "Title:", so both rows show when both are
        /// set.
        /// </summary>
        void CreateMetaDataControls()
        {
            var track = iAppTab.Network.TagManager.Audio;
            var playlist = iAppTab.Network.TagManager.Playlist;

            CreateRow("Title:", track.Title);
            CreateRow("Title:", playlist.Title);
            CreateRow("Description:", playlist.PlaylistTitle);
            CreateRow("Album Title:", track.AlbumTitle);
            CreateRow("Artist:", track.Artist);
            CreateRow("Album Artist:", track.AlbumArtist);
            CreateRow("Album:", track.Album);
            CreateRow("Genre:", track.Genre);
            CreateRow("Album Genre:", track.AlbumGenre);
            CreateRow("Year:", track.Year);
            CreateRow("Composer:", track.Composer);
            CreateRow("Conductor:", track.Conductor);
            CreateRow("Track:", track.Track);
            // Flagged as URLs so their value labels get the URL style class, with no reformatting.
            CreateRow("Album Artwork Filename:", track.AlbumArtworkFilename, true, null);
            CreateRow("Album Artwork Codec:", track.AlbumArtworkCodec);
            CreateRow("Album Discs:", track.AlbumDiscs);
            CreateRow("Album Year:", track.AlbumYear);
            CreateRow("Type:", track.Type);
            CreateRow("Description:", track.Description);
            
            CreateRow("Channels:", track.Channels);
            CreateRow("Bit Depth:", track.Bitdepth);
            CreateRow("Sample Rate:", track.Samplerate);
            CreateRow("Bit Rate:", track.Bitrate);
            // A value that parses as a number is treated as seconds and shown in TimeSpan's "g"
            // format, for example "245" becomes "0:04:05". Anything that does not parse, as judged
            // by the current culture, is shown as it is.
            CreateRow("Duration:", track.Duration, false, (duration) =>
            {
                double d;
                if(Double.TryParse(duration, out d))
                {
                    return TimeSpan.FromSeconds(d).ToString("g");
                }

                return duration;
            });
            
            CreateRow("Codec:", track.Codec);
            CreateRow("Bpm:", track.Bpm);
            CreateRow("Disc:", track.Disc);
            CreateRow("Grouping:", track.Grouping);
            CreateRow("Tracks:", track.Tracks);
            CreateRow("Weight:", track.Weight);
            CreateRow("Artwork:", track.Artwork, true, null);
            CreateRow("Uri:", track.Uri, true, null);
            CreateRow("Lyrics:", track.Lyrics);
			
            CreateRow("Availability:", iAppTab.Network.TagManager.System.Path);

            // The schedule is fetched asynchronously and the row is added in the continuation. The
            // formatter ignores the tag value and shows the task's result instead, rendered as
            // HTML. The row still appears only if the datum has a non-empty value for the tag
            // passed.
            if(iEndpoint != null)
            {
                iEndpoint.GetRadioSchedule(iMediaDatum[iAppTab.Network.TagManager.Image.Type].Value).ContinueWith(
                    (aTask) => CreateRow("Schedule:", iAppTab.Network.TagManager.Image.Type, false /* isURL */, (aId) => aTask.Result, true /* isHtml */));
            }

            // The closing rule is appended once the synchronous rows are done; a schedule row
            // added later in the continuation lands after it.
            iReportData.Append("==============================\n");
        }

        public void Init()
        {
            iScroller.Refresh();
        }

        void CreateRow(string aLabel, ITag aTag)
        {
            CreateRow(aLabel, aTag, false /* isURL */, null);
        }

        /// <summary>
        /// All rows and report lines pass through here. The formatter, when given, changes both the
        /// shown text and the report text. aIsHtml only changes which label factory is used.
        /// </summary>
        void CreateRow(string aLabel, ITag aTag, bool aIsUrl, Func<String, String> aFormatFn, bool aIsHtml = false)
        {
            var val = iMediaDatum[aTag];
            if(val != null && string.IsNullOrEmpty(val.Value) == false)
            {
                var row = iAppTab.TabHandler.Handler.CreateContainer().
                    WithClass("view-metadata-row clearfix");

                row.Add(iAppTab.TabHandler.Handler.CreateLabel(aLabel).
                        WithClass("view-metadata-label common-selecttext common-text pull-left"));

                var valueContainer = iAppTab.TabHandler.Handler.CreateContainer().
                    WithClass("view-metadata-value-container pull-left");

                var valueText = val.Value;
                if(aFormatFn != null)
                {
                    valueText = aFormatFn(valueText);
                }

                var valueLabel = (aIsHtml ? iAppTab.TabHandler.HandlerOhJ.CreateHtmlLabel(valueText) : iAppTab.TabHandler.Handler.CreateLabel(valueText)).
                    WithClass("view-metadata-value-label common-selecttext common-text");
                
                if (aIsUrl)
                {
                    valueLabel.AddClass("view-metadata-value-url");
                }

                valueContainer.Add(valueLabel);

                row.Add(valueContainer);
                
                iScroller.Add(row);

                iReportData.Append(string.Format("{0} : {1}\n", aLabel, valueText));
            }
        }

        #region IControl members

        public String Id
        {
            get { return iContainer.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the layout container; the report button's handler lives on a control inside it.
        /// </summary>
        public void Dispose()
        {
            iContainer.Dispose();
        }
        #endregion
    }
}
