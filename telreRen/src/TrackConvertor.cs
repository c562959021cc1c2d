using Newtonsoft.Json.Converters;
using System;

namespace telreRen
{
    // custom converter which creates a Track
    internal class TrackConvertor : CustomCreationConverter<ITrack>
    {
        public override ITrack Create(Type objectType)
        {
            return new Track();
        }
    }
}
