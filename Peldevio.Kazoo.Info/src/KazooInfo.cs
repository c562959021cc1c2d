/*
 * Forwards artist biography and related image requests to whichever sources were set on a
 * KazooInfoOptions. The options are filled in through the chaining With methods before lookups
 * start. Each getter throws if its source was never set, so a KazooInfo built from partial options
 * serves only the lookups that were configured.
 */
using System;

namespace Peldevio.Kazoo.Info
{
    public class KazooInfo
    {
        private readonly KazooInfoOptions iOptions;

        public KazooInfo(KazooInfoOptions aOptions)
        {
            iOptions = aOptions;
        }

        public IArtistBiography GetArtistBiography(string aArtistName)
        {
            // Reads the source on every call, so later changes to the shared options object take
            // effect here.
            return iOptions.ArtistBiographySource.GetArtistBiography(aArtistName);
        }

        public IRelatedImages GetRelatedImages(string aArtistName)
        {
            return iOptions.RelatedImagesSource.GetRelatedImages(aArtistName);
        }
    }

    public class KazooInfoOptions
    {
        private IArtistBiographySource iArtistBioSource;
        private IRelatedImagesSource iRelatedImagesSource;

        public IArtistBiographySource ArtistBiographySource
        {
            get
            {
                // An unset source throws with a message naming the missing setting instead of
                // returning null.
                if (iArtistBioSource == null)
                {
                    throw new NullReferenceException("ArtistBiographySource has not been set");
                }
                return iArtistBioSource;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Can't set ArtistBiographySource to null");
                }
                iArtistBioSource = value;
            }
        }

        public IRelatedImagesSource RelatedImagesSource
        {
            get
            {
                if (iRelatedImagesSource == null)
                {
                    throw new NullReferenceException("RelatedImagesSource has not been set");
                }
                return iRelatedImagesSource;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Can't set RelatedImagesSource to null");
                }
                iRelatedImagesSource = value;
            }
        }

        /// <summary>
        /// Returns the same instance so calls chain, e.g. new
        /// KazooInfoOptions().WithArtistBiographySource(a).WithRelatedImagesSource(b). A null
        /// argument throws from the setter.
        /// </summary>
        public KazooInfoOptions WithArtistBiographySource(IArtistBiographySource aSource)
        {
            ArtistBiographySource = aSource;
            return this;
        }

        public KazooInfoOptions WithRelatedImagesSource(IRelatedImagesSource aSource)
        {
            RelatedImagesSource = aSource;
            return this;
        }
    }
}
