/*
 * Immutable tag value: an id fixed when it is made and a full name, which ToString returns so a
 * tag prints as its name.
 */
namespace CyreTro.Os.App
{
    internal class Tag : ITag
    {
        private readonly uint iId;
        private readonly string iFullName;

        public Tag(uint aId, string aFullName)
        {
            iId = aId;
            iFullName = aFullName;
        }

        public uint Id
        {
            get { return iId; }
        }

        public string FullName
        {
            get { return iFullName; }
        }

        public override string ToString()
        {
            return iFullName;
        }
    }
}
