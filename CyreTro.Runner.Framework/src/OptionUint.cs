/*
 * Declares an unsigned-integer option whose default reaches the Option base as its decimal text,
 * so 8080 becomes "8080".
 */
namespace CyreTro.Runner.Framework
{
    public class OptionUint : Option
    {
        public OptionUint(string aId, string aName, string aDescription, uint aDefault)
            : base(aId, aName, aDescription, aDefault.ToString())
        {
        }
    }
}
