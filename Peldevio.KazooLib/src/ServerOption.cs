/*
 * Holds an id and name pair that outside code can read but change only through the constructor or
 * Upate.
 */
namespace Peldevio.KazooLib
{
    public class ServerOption
    {
        public ServerOption(string aId, string aName)
        {
            Id = aId;
            Name = aName;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        
        /// <summary>
        /// Replaces both values at once without checking them, so null or empty arguments are
        /// stored as given.
        /// </summary>
        public void Upate(string aId, string aName)
        {
            Id = aId;
            Name = aName;
        }
    }
}
