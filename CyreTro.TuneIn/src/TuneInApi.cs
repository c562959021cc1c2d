/*
 * Defines the contracts for items read from the TuneIn directory service and for the envelopes
 * that carry them. Response roots pair a Head with a list of concrete body items. The item
 * contracts expose mostly string fields plus async calls that move on to related data: BrowseInto
 * yields a snapshot of further IBody items, Describe yields an IRadioRoot, and GetSchedule and
 * GetTopics yield snapshots of schedule and topic entries. A folder contract exposes a watchable
 * folder list that callers refresh through Update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using RestSharp;
using RestSharp.Deserializers;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// A browse entry whose Children carry nested items already present in the response, while
    /// BrowseInto asynchronously loads another level as a snapshot of IBody.
    /// </summary>
    public interface IBody
    {
        string Type { get; set; }
        string Text { get; set; }
        string Key { get; set; }
        string Id { get; set; }
        string Link { get; set; }
        string Image { get; set; }
        string Playing { get; set; }
        string CurrentTrack { get; set; }
		bool isPreset { get; set; }
        List<Child> Children { get; set; }

        Task<ISnapshot<IBody>> BrowseInto();
        Task<IRadioRoot> Describe();
    }

    /// <summary>
    /// A nested entry under a browse entry. Unlike IBody it has no BrowseInto, so moving on from a
    /// child goes through Describe, which returns a station description root.
    /// </summary>
    public interface IChild
    {
        string Type { get; set; }
        string Text { get; set; }
        string Link { get; set; }
        int Bitrate { get; set; }
        int Reliability { get; set; }
        string Id { get; set; }
        string Subtext { get; set; }
        string Genre { get; set; }
        string Formats { get; set; }
        string Show { get; set; }
        string Item { get; set; }
        string Image { get; set; }
        string CurrentTrack { get; set; }
        string NowPlaying { get; set; }
        string Preset { get; set; }
        string Playing { get; set; }
        bool isPreset { get; set; }
        Task<IRadioRoot> Describe();
    }

    /// <summary>
    /// Generic form of the response envelopes below, holding the Head status and title alongside a
    /// list of body items of type T.
    /// </summary>
    public interface IExactResponse<T>
    {
        Head Head { get; set; }
        List<T> Body { get; set; }
    }

    public interface IFolder
    {
	    string Name { get; set; }
	    string Link { get; set; }
	    string Id { get; set; }
	    bool isDefault { get; set; }
    }

    /// <summary>
    /// Callers read the current folders through WatchableFolders and call Update to refresh them.
    /// AddTo takes a folder id and a media datum, and the provider must be disposed when it is no
    /// longer used.
    /// </summary>
    public interface IFolderProvider : IDisposable
    {
        IWatchable<IEnumerable<IFolder>> WatchableFolders { get; }

        void Update();
        void AddTo(string aFolderId, IMediaDatum aDataumID);
        
    }

    public interface IHead
    {
        int Status { get; set; }
        string Title { get; set; }
    }

    public interface IProgram
    {
        string Title { get; set; }
        string Hosts { get; set; }
        string Id { get; set; }
        string Description { get; set; }
        string Link { get; set; }
        string Twitter { get; set; }
        string Location { get; set; }
        string Email { get; set; }
        string Phone { get; set; }
        string Language { get; set; }
        string TuneInURL { get; set; }
        DateTime Start { get; set; }
        DateTime StartUTC { get; set; }
        /// <summary>
        /// Duration is text here, while ISchedule and ITopic hold it as an int.
        /// </summary>
        string Duration { get; set; }
	    bool hasTopics { get; set; }
	    bool isPreset { get; set; }
        Task<ISnapshot<ITopic>> GetTopics();
    }

    public interface IProgramRoot
    {
        Head Head { get; set; }
        List<Program> Body { get; set; }
    }

    public interface IRadio
    {
        string Text { get; set; }
        string Link { get; set; }
        int Bitrate { get; set; }
        int Reliability { get; set; }
        string Id { get; set; }
        string Subtext { get; set; }
        string Formats { get; set; }
        string Image { get; set; }
        string CurrentTrack { get; set; }
        string CurrentTrackArtist { get; set; }
        string Slogan { get; set; }
        string Frequency { get; set; }
        string Band { get; set; }
        string Location { get; set; }
        string Email { get; set; }
        string Phone { get; set; }
        string Language { get; set; }
        string TimeZone { get; set; }
        string Twitter { get; set; }
        string Address { get; set; }
        string CallSign { get; set; }
        string TuneInURL { get; set; }
        bool isPreset { get; set; }
        bool hasSchedule { get; set; }
        Task<ISnapshot<ISchedule>> GetSchedule();
    }

    /// <summary>
    /// Every Describe call in these contracts returns this type, so station details always arrive
    /// wrapped in this root with a list of Radio items.
    /// </summary>
    public interface IRadioRoot
    {
        Head Head { get; set; }
        List<Radio> Body { get; set; }
    }

    public interface IResponse
    {
        Head Head { get; set; }
        List<Body> Body { get; set; }
    }

    public interface ISchedule
    {
        string Type { get; set; }
        string Title { get; set; }
        string Link { get; set; }
        string Id { get; set; }
        DateTime Start { get; set; }
        DateTime StartUTC { get; set; }
        int Duration { get; set; }
        string TimeZone { get; set; }
        string Image { get; set; }
        string PresetId { get; set; }

        string Convert();
        Task<IRadioRoot> Describe();
    }

    public interface ITopic
    {
        string Title { get; set; }
        string Link { get; set; }
        string Id { get; set; }
        string StreamType { get; set; }
        int Duration { get; set; }
        string SubText { get; set; }
        string Image { get; set; }
    }
}
