using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using RestSharp.Deserializers;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// TuneIn object for serialization.
    /// </summary>
    public class RadioRoot : IRadioRoot, IDeserializable<TuneInClient>
    {
        public RadioRoot()
        {
        }

        public Head Head { get; set; }
        public List<Radio> Body { get; set; }

        #region IDeserializable<TuneInClient>
        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        /// <summary>
        /// A null Body throws, because it is enumerated without a check.
        /// </summary>
        public void Deserialize(TuneInClient aClient, string aETag)
        {
            // update state
            Client = aClient;
            ETag = aETag;

            // pass on to children
            foreach (var lRadio in this.Body)
            {
                lRadio.Deserialize(aClient, aETag);
            }
        }
        #endregion
    }
    
    /// <summary>
    /// A station or show description. Properties without attributes map by name.
    /// </summary>
    public class Radio : IRadio, IDeserializable<TuneInClient>
    {
        public Radio()
        {
        }

        // Text attributes.

        /// <summary>
        /// Catch phrase of the show or web radio
        /// </summary>
        public string Subtext { get; set; }
        /// <summary>
        /// (Web) Bit rate
        /// </summary>
        public int Bitrate { get; set; }
        /// <summary>
        /// (Web) Connection Reliability
        /// </summary>
        public int Reliability { get; set; }
        /// <summary>
        /// List of supported formats: mp3/aac/wmpro/wma/real
        /// </summary>
        public string Formats { get; set; }
        public string Slogan { get; set; }
        /// <summary>
        /// Frequency (if applicable)
        /// </summary>
        public string Frequency { get; set; }
        public string Band { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Language for programs content, eg "English"
        /// </summary>
        public string Language { get; set; }

        // Attributes

        /// <summary>
        /// Defines the opml.radiotime.com URL for the item if you would like to present it
        /// </summary>
        [DeserializeAs(Name = "detail_url")]
        public string TuneInURL { get; set; }

        /// <summary>
        /// Magic id for playing broadcast
        /// </summary>
        [DeserializeAs(Name = "url")]
        public string Link { get; set; }

        [DeserializeAs(Name = "logo")]
        public string Image { get; set; }
        [DeserializeAs(Name = "tz")]
        public string TimeZone { get; set; }

        [DeserializeAs(Name = "description")]
        public string Text { get; set; }
        [DeserializeAs(Name = "mailing_address")]
        public string Address { get; set; }
        [DeserializeAs(Name = "twitter_id")]
        public string Twitter { get; set; }
        /// <summary>
        /// Current track if radios show host etc provides one
        /// </summary>
        [DeserializeAs(Name = "current_song")]
        public string CurrentTrack { get; set; }
        /// <summary>
        /// Current track artist if radios show host etc provides one
        /// </summary>
        [DeserializeAs(Name = "current_artist")]
        public string CurrentTrackArtist { get; set; }
        /// <summary>
        /// Guide Id for radio/show/station etc
        /// </summary>
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        /// <summary>
        /// Call letters for es/voice of america style layouts
        /// </summary>
        [DeserializeAs(Name = "call_sign")]
        public string CallSign { get; set; }

        /// <summary>
        /// Is this preset on our user's device
        /// </summary>
        [DeserializeAs(Name = "is_preset")]
        public bool isPreset { get; set; }
        /// <summary>
        /// Schedule information exists
        /// </summary>
        [DeserializeAs(Name = "has_schedule")]
        public bool hasSchedule { get; set; }

        #region IDeserialize<TuneIn>

        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
        #endregion

        #region IRadio
        /// <summary>
        /// CALL ONLY WITH IsStation, IsShow
        /// </summary>
        public async Task<ISnapshot<ISchedule>> GetSchedule()
        {
            if (hasSchedule)
            {
                // Id must be a station or show id, as the summary above requires.
                var lSs = await Client.GetRadioSchedule(this.Id, Client.CancellationToken).ConfigureAwait(false);
                if (lSs.Total > 0)
                {
                    return lSs;
                }
            }

            // This text must stay identical to the check in Schedule.Convert, or that check
            // formats a time for it.
            return new ListSnapshot<ISchedule>(new List<ISchedule>() { new Schedule() { Title = "No schedule information available for this station." } }, "TAG");
        }
        #endregion

        public override string ToString()
        {
            // Frequency and Band are joined without a space, so "98.1" and "FM" give "98.1FM".
            return string.Format("Radio ({0} | {1}{2})", CallSign, Frequency, Band);
        }
    }
}
