/*
 * Contracts shared by the data sources. A source is asked about one artist and returns a
 * disposable query. The query's watchables report an IQueryResult that starts in progress and ends
 * complete or failed. Biography and image types expose only the text or Uri a consumer needs.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    public interface IArtistBiography : IDisposable
    {
        IWatchable<IQueryResult<IBiography>> Biography { get; }
        IWatchable<IQueryResult<IImage>> ProfileImage { get; }
    }

    public interface IArtistBiographySource
    {
        IArtistBiography GetArtistBiography(string aArtistName);
    }

    public interface IRelatedImages : IDisposable
    {
        IWatchable<IQueryResult<IEnumerable<IImage>>> RelatedImages { get; }
    }

    public interface IRelatedImagesSource
    {
        IRelatedImages GetRelatedImages(string aArtistName);
    }

    public interface IBiography
    {
        string Text { get; }
    }

    public interface IImage
    {
        Uri Uri { get; }
    }
}
