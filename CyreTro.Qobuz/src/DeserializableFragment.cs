/*
 * Models one page of a list response: Items holds the entries, and Total, Limit and Offset carry
 * the paging figures sent alongside them.
 */
using System.Collections.Generic;
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class DeserializableFragment<T> where T : IDeserializable<QobuzClient>
    {
        public DeserializableFragment()
        {
        }

        public uint Total { get; set; }
        public uint Limit { get; set; }
        public uint Offset { get; set; }
        public List<T> Items { get; set; }
    }
}
