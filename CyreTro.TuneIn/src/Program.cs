using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;


using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using RestSharp.Deserializers;

namespace CyreTro.TuneIn
{
    /*
     * Root type for program descriptions.
     */

    public class ProgramRoot : IProgramRoot, IDeserializable<TuneInClient>
    {
        public ProgramRoot()
        {
        }

        public Head Head { get; set; }
        public List<Program> Body { get; set; }

        #region IDeserializable<TuneInClient>
        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        /// <summary>
        /// Children need the client too, because GetTopics calls through it. A null Body throws
        /// here.
        /// </summary>
        public void Deserialize(TuneInClient aClient, string aETag)
        {
            // update state
            Client = aClient;
            ETag = aETag;

            // pass on to children
            foreach (var lProgram in Body)
            {
                lProgram.Deserialize(aClient, aETag);
            }
        }
        #endregion
    }

    /// <summary>
    /// A scheduled programme. The properties without an attribute map by their own names.
    /// </summary>
    public class Program : IProgram, IDeserializable<TuneInClient>
    {
        public Program()
        {
        }

        /// <summary>
        /// Title of the programme, e.g. 'Stream 605'
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Short string lising the interviewees, hosts or speakers in an episode, e.g. 'Jack, Dave, Matt'
        /// </summary>
        public string Hosts { get; set; }
        /// <summary>
        /// Longer description of the episode
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// The GEO area this show would be broadcast from or aimed at
        /// </summary>
        public string Location { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Language for programs content, eg "English"
        /// </summary>
        public string Language { get; set; }
        public DateTime Start { get; set; }
        public string Duration { get; set; }


        // Attributes for meta data

        /// <summary>
        /// Twitter Id for broadcaster
        /// </summary>
        [DeserializeAs(Name = "twitter_id")]
        public string Twitter { get; set; }
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        [DeserializeAs(Name = "url")]
        public string Link { get; set; }
        [DeserializeAs(Name = "start_utc")]
        public DateTime StartUTC { get; set; }

        [DeserializeAs(Name = "is_preset")]
        public bool isPreset { get; set; }
        [DeserializeAs(Name = "has_topics")]
        public bool hasTopics { get; set; }
        /// <summary>
        /// Defines the opml.radiotime.com URL for the item if you would like to present it
        /// </summary>
        [DeserializeAs(Name = "detail_url")]
        public string TuneInURL { get; set; }

        #region IDeserialize<TuneIn>

        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
        #endregion

        #region IProgram

        /// <summary>
        /// Returns the real topics unless there are none, or the only topic is the service's "No
        /// podcasts available" placeholder.
        /// </summary>
        public Task<ISnapshot<ITopic>> GetTopics()
        {
            // This blocks on the topic request through Result.
            if (this.hasTopics)
            {
                var lSs = Client.GetProgramTopics(Id, Client.CancellationToken);
                if ( lSs.Result.Total > 0)
                {
                    // This can look crap in terms of presentation if there is no meaningful responses, so we do a bit of work to see if we have no podcast information, so we know what to display.
                    if (lSs.Result.Total == 1)
                    {
                        // Read delivers by callback, so this event turns it into a wait. Both the
                        // data path and the error path set it.
                        ManualResetEvent lWH = new ManualResetEvent(false);
                        lSs.Result.Read(0, 1, Client.CancellationToken,
                            lFragment =>
                            {
                                ITopic lSp = lFragment.Data.Single<ITopic>();
                                if (lSp.Title == "No podcasts available")
                                {
                                    // Once this is set, later calls skip the request and return
                                    // the local placeholder.
                                    this.hasTopics = false;
                                }
                                lWH.Set();
                            }, ex =>
                            {
                                lWH.Set();
                            }, null);
                        // Waits at most 2000 ms. On timeout, the snapshot is returned with
                        // hasTopics unchanged.
                        if (lWH.WaitOne(2000))
                        {
                            lWH.Dispose();
                        }
                    }

                    // The single placeholder topic is still returned as the service's own
                    // snapshot.
                    return lSs;
                }
            }

            // A completed task, so callers await the same type as for a live request.
            TaskCompletionSource<ISnapshot<ITopic>> lTask = new TaskCompletionSource<ISnapshot<ITopic>>();
            // The title must match the text checked above so that both paths look the same to
            // callers.
            lTask.SetResult(new ListSnapshot<ITopic>(new List<ITopic>() { new Topic() { Title = "No podcasts available", Id = string.Empty, SubText = string.Empty, Duration = 0 } }, "TAG"));
            return lTask.Task;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Program ({0})", Title);
        }
    }
}
