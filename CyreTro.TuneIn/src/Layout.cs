using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using RestSharp.Deserializers;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// Standard headder for GarmeVik Requests
    /// 
    /// Deserialize from json
    /// "head": { "title": "...", "status": 200 },
    /// </summary>
    public class Head : IHead
    {
        public Head()
        {
        }

        public string Title { get; set; }
        public int Status { get; set; }

        public override string ToString()
        {
            return string.Format("Head ({0} : {1})", Title, Status);
        }
    }

    /*
     * Body item for serialization
     */
    public class Body : IBody, IDeserializable<TuneInClient>
    {
        public Body()
        {
        }

        /// <summary>
        /// Object type.  
        /// </summary>
        public string Type { get; set; }
        /** 
          * ---- TIER 0 CATEGORIES -----
          "Categories":
          - audio: Standard Broadcast Radio
          - locations: Browse by Location
          - local: Local Radio
          - talk: News & Talk
          - music: Music
          - sports: Sports
          - country: Talk & Country
          - podcast: Podcasts
          - options: Menu Options
    
        ---- TIER 1 CATEGORIES -----
        "Local Radio ("levels": true)"
          - stations:Radio Stations
          - topics: Topics
          - regions: Regions
        
        "Music"
          - stations:Radio Stations
          - genres:Genres
        
        "Talk ("levels": true)"
          - stations:Radio Stations
          - topics: Topics
        
        "Sports ("levels": true)"
          - stations:Radio Stations
          - teams: Teams
        
        "Locations ("levels": true)"
          - regions: Regions
        
        "Category: Talk & Country"
          - stations: Radio Stations
          - podcasts: Podcasts
          - topics: Talk & Country Topics
          - genres: Genres
        
        "Category:Podcasts"
          -local: Local Podcasts
          -topics: Talk podcast topics
          -podcasts: Podcasts A-Z
          -genres: Talk & Country Podcasts
        *
        * ---- TIER 1.0 CATEGORIES -----
        "Local Radio:Topics"
          - genres: Local Radio Topics
        
        "Music:Genres"
          - genres: Music Genres
          - misc: Specialty 
        
        "Talk:Topics"
          - genres: Talk Topics
        
        "Sports:Teams"
          - teams: Pro Teams
          - teams: Special Events
          - teams: More Teams
        
        "Regions:..."
          - regions: 
        
        ---- TIER 2.0 CATEGORIES -----
        "Local Radio:Topics"
          - stations: Radio Stations
        
        "Music:Genres"
          - stations:Radio Stations
        
        "Talk:Topics"
          - stations:Radio Stations
        
        "Sports:Teams"
          - stations: Radio Stations
        
        "Regions:..."
          - topics:Local Radio Topics from the selected region
          - places:Cities
        
        "TopicsByRegion:..."
          - stations:Local Radio Stations
        ---- END CATEGORIES -------
        */

        /// <summary>
        /// Category name of object 
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Key for item
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// URL to the Image (could be HTML)
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// TuneInId of Station or Show that is 'NOW PLAYING'
        /// </summary>
        public string Playing { get; set; }

        // sometimes we have a child list here

        public List<Child> Children { get; set; }

        //attributes

        /// <summary>
        /// Guid for item
        /// </summary>
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        /// <summary>
        /// Browse link for object, if more information is available, or
        /// playback stream in garmevik_ppe.jsp case
        /// </summary>
        [DeserializeAs(Name = "URL")]
        public string Link { get; set; }
        /// <summary>
        /// Current track for station if show
        /// </summary>
        [DeserializeAs(Name = "current_track")]
        public string CurrentTrack { get; set; }
        /// <summary>
        /// Is preset on our user
        /// </summary>
        [DeserializeAs(Name = "is_preset")]
        public bool isPreset { get; set; }

        public override string ToString()
        {
            return string.Format("Body ({0})", Text);
        }

        /// <summary>
        /// Returns null rather than a task when there is no link, so callers must check before
        /// awaiting.
        /// </summary>
        public Task<ISnapshot<IBody>> BrowseInto()
        {
            if (Link == null)
            {
                return null; // This crashes if null!
            }
            return Client.BrowseIntoBody(Link, Client.CancellationToken);
        }

        /// <summary>
        /// Id is passed as given. Only station or show ids are expected to describe.
        /// </summary>
        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        #region IDeserializable<TuneIn>

        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        /// <summary>
        /// Children is optional in responses, so it is null-checked before the client is passed
        /// down.
        /// </summary>
        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;


            if (Children != null)
            {
                foreach (var lChild in Children)
                {
                    lChild.Deserialize(aClient, aETag);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 
    /// For reasons unknown tunein has generated two versions of response, body items marked below seems to differ to the radio object.
    /// </summary>
    public class Child : IChild, IDeserializable<TuneInClient>
    {
        public Child()
        {
        }

        /// <summary>
        /// Object type, Audio, Link, Topic (aka show), creepily Topics in 'broadcast long informational shows' type audio containts duration elements etc, SearchResult 'WARNING',  RelatedLink.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Name of Station
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// (Web) Bitrate
        /// </summary>
        public int Bitrate { get; set; }
        /// <summary>
        /// (Web) Connection Reliability
        /// </summary>
        public int Reliability { get; set; }
        /// <summary>
        /// Catch phrase 'subtext' of the station or broadcast
        /// </summary>
        public string Subtext { get; set; }
        /// <summary>
        /// List of supported formats: mp3/aac/wmpro/wma/real
        /// </summary>
        public string Formats { get; set; }
        /// <summary>
        /// station/chart/show
        /// </summary>
        public string Item { get; set; }
        /// <summary>
        /// Logo for station/Show if there is one
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// TuneIn Id of the current show if NowPlaying or next, optional
        /// </summary>
        public string Playing { get; set; }

        // Attributes.

        /// <summary>
        /// Browse link for object, if more information is available, or
        /// playback stream in garmevik_ppe.jsp case
        /// </summary>
        [DeserializeAs(Name = "URL")]
        public string Link { get; set; }
        /// <summary>
        /// Guid for object
        /// </summary>
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        /// <summary>
        /// GenreId for Station
        /// </summary>
        [DeserializeAs(Name = "genre_id")]
        public string Genre { get; set; }
        /// <summary>
        /// ShowId of show for Station
        /// </summary>
        [DeserializeAs(Name = "show_id")]
        public string Show { get; set; }
        /// <summary>
        /// On Demand Broadcasts or Streams that supply meta data information including track/artist
        /// </summary>
        [DeserializeAs(Name = "current_track")]
        public string CurrentTrack { get; set; }
        /// <summary>
        /// Broadcast stream information of current show if supplied
        /// </summary>
        [DeserializeAs(Name = "now_playing_id")]
        public string NowPlaying { get; set; }
        /// <summary>
        /// ID for preset if this is a user object and it's been added
        /// </summary>
        [DeserializeAs(Name = "preset_id")]
        public string Preset { get; set; }
        /// <summary>
        /// Preset item on a users account
        /// </summary>
        [DeserializeAs(Name = "is_preset")]
        public bool isPreset { get; set; }

        public override string ToString()
        {
            return string.Format("Child ({0})", Text);
        }

        /// <summary>
        /// Needs Client to be set by Deserialize first, otherwise it throws NullReferenceException.
        /// </summary>
        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        #region IDeserializable<TuneIn>

        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
        #endregion
    }

    /*
     * Root type for the response if over a certain size, otherwise we get LIST...
     */
    class Response : IResponse
    {
        public Response()
        {
        }

        public Head Head { get; set; }
        public List<Body> Body { get; set; }

        public override string ToString()
        {
            return string.Format("Root ({0})", this.Head.Title);
        }
    }

    /// <summary>
    /// A generic root for responses whose body items deserialize straight to T.
    /// </summary>
    class ExactResponse<T> : IExactResponse<T>
    {
        public ExactResponse()
        {
        }

        public Head Head { get; set; }
        public List<T> Body { get; set; }

        public override string ToString()
        {
            return string.Format("Root<{0}> ({1})", typeof(T).ToString(), this.Head.Title);
        }
    }


    /// <summary>
    /// One schedule slot. StartUTC is mapped from "start_UTC", which differs in case from Program's
    /// "start_utc".
    /// </summary>
    class Schedule : ISchedule, IDeserializable<TuneInClient>
    {
        public Schedule()
        {
        }

        public string Type { get; set; }
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        public string Image { get; set; }
        [DeserializeAs(Name = "tz")]
        public string TimeZone { get; set; }
        [DeserializeAs(Name = "text")]
        public string Title { get; set; }
        [DeserializeAs(Name = "URL")]
        public string Link { get; set; }
        [DeserializeAs(Name = "start_UTC")]
        public DateTime StartUTC { get; set; }
        public DateTime Start { get; set; }
        public int Duration { get; set; }
        public string PresetId { get; set; }

        #region IDeserializable<TuneIn>

        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
        #endregion

        public Task<IRadioRoot> Describe()
        {
            return Client.DescribeRadio(Id, Client.CancellationToken);
        }

        public override string ToString()
        {
            return string.Format("Radio Schedule ({0})", Title);
        }

        /// <summary>
        /// Convert this schedule response into something we can display on the website.
        /// </summary>
        /// <returns></returns>
        public string Convert()
        { // measure the shows and write out a time and the text of the radio show.
            // The placeholder made by Radio.GetSchedule has no real time, so it is returned as it
            // is.
            if (Title == "No schedule information available for this station.")
            {
                return Title;
            }

            // Uses the machine's local time zone, not the station's TimeZone.
            DateTime lTime = System.TimeZone.CurrentTimeZone.ToLocalTime(StartUTC);
            // Converts a 24-hour hour to a 12-hour one, where 0 becomes 12 AM, 12 stays 12 PM, and
            // 13 becomes 1 PM.
            int lHour = (lTime.TimeOfDay.Hours >= 12 ? (lTime.TimeOfDay.Hours - 12 == 0 ? 12 : lTime.TimeOfDay.Hours - 12) : (lTime.TimeOfDay.Hours == 0 ? 12 : lTime.TimeOfDay.Hours));
            string lAmPm = (lTime.TimeOfDay.Hours >= 12 ? "PM" : "AM");

            // Hours are padded to two digits with no space before AM or PM. For example, 13:05
            // gives "01:05PM".
            string lRetVal = string.Format("{0}:{1}{2}", lHour.ToString("00"), lTime.TimeOfDay.Minutes.ToString("00"), lAmPm);

            // Ends with an HTML line break because the result is placed into web page markup.
            return string.Format("{0} - {1}<br>", lRetVal, System.Net.WebUtility.HtmlEncode(Title));
        }
    }

    /// <summary>
    /// This is different to the children object for no known reason, so cannot deserialize using IChild.
    /// </summary>
    class Topic : ITopic, IDeserializable<TuneInClient>
    {
        public Topic()
        {
        }

        public string Image { get; set; }
        [DeserializeAs(Name = "text")]
        public string Title { get; set; }
        [DeserializeAs(Name = "URL")]
        public string Link { get; set; }
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        /// <summary>
        /// Duration is taken from "topic_duration". The local placeholder in Program sets it to 0.
        /// </summary>
        [DeserializeAs(Name = "topic_duration")]
        public int Duration { get; set; }
        [DeserializeAs(Name = "stream_type")]
        public string StreamType { get; set; }
        [DeserializeAs(Name = "subtext")]
        public string SubText { get; set; }

        #region IDeserializable<TuneIn>

        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Topic ({0})", Title);
        }
    }
}
