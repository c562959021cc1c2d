/*
 * Classifies TuneIn items by the leading character of their Id and by phrases in their text, and
 * turns folder-list children into a body snapshot. Stations start with "s" or "u", shows with "p"
 * and episodes with "t". The IBody and IChild overloads delegate to the string checks, so every
 * check uses the same prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;


using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// Utility class for tunein service
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// IsValid accepts an id that starts with any of these prefixes.
        /// </summary>
        private static readonly List<string> aValues = new List<string> { "s", "p", "r", "c", "f", "g" }; // ids we can recogniese

        /// <summary>
        /// ORs StartsWith over every prefix and does not stop early. For example, "s12345" is valid
        /// through "s", while "t98" is not.
        /// </summary>
        public static bool IsValid(this IBody aBody)
        {
            bool lValid = false;
            foreach (var lValue in aValues)
            {
                lValid |= aBody.Id.StartsWith(lValue);
            }
            return lValid;
        }

        public static bool IsStation(this IBody aBody)
        {
            return aBody.Id.IsStation();
        }

        public static bool IsStation(this string aString)
        {
            return (aString.StartsWith("s") || aString.StartsWith("u"));
        }

        public static bool IsShow(this IBody aBody)
        {
            return aBody.Id.IsShow();
        }

        public static bool IsShow(this string aString)
        {
            return (aString.StartsWith("p"));
        }

        public static bool IsStationOrShow(this IBody aBody)
        {
            return (aBody.Id.IsStation() || aBody.Id.IsShow());
        }

        public static bool IsStationOrShow(this IChild aChild)
        {
            return (aChild.Id.IsStation() || aChild.Id.IsShow());
        }

        /// <summary>
        /// True for ids starting with "t" (episode) or "p" (show), so this covers both IsEpisode
        /// and IsShow.
        /// </summary>
        public static bool IsShowOrEpisode(this string aId)
        {
            return (aId.StartsWith("t") || aId.StartsWith("p"));
        }

        public static bool IsEpisode(this string aId)
        {
            return (aId.StartsWith("t"));
        }

        /// <summary>
        /// Returns true when Text contains any of the four phrases. string.Contains compares
        /// ordinally, so the case must match exactly.
        /// </summary>
        public static bool IsInvalidSearchResult(this IBody aBody)
        {
            // music id results in the following messages 
            if (aBody.Text.Contains("No results for") 
                || aBody.Text.Contains("not playable")
                || aBody.Text.Contains("Other results:")
                || aBody.Text.Contains("Did you mean")) // this is all mad but tunein seems to give results like this.
            {
                return true;
            }

            return false;
        }

        // converter used between folder list and tunein responses
        public static ISnapshot<IBody> ChildToBody(this IEnumerable<IChild> aChild)
        {
            List<IBody> lBody = new List<IBody>();
            // The loop variable is the concrete Child, so each element is cast, and any other
            // IChild implementation throws InvalidCastException.
            foreach (Child lChild in aChild)
            {
                lBody.Add(new Body()
                {
                    Text = lChild.Text,
                    Client = lChild.Client,
                    CurrentTrack = lChild.CurrentTrack,
                    ETag = lChild.ETag,
                    Id = lChild.Id,
                    Image = lChild.Image,
                    isPreset = lChild.isPreset,
                    Link = lChild.Link,
                    Playing = lChild.NowPlaying,
                    Type = lChild.Type
                });
            }
            // The bodies keep the input order, and the snapshot is tagged with an empty string.
            return new ListSnapshot<IBody>(lBody, string.Empty);
        }
    }
}
