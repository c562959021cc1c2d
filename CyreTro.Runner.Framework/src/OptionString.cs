/*
 * Declares a text option; the id, name, description and default string pass unchanged to the
 * Option base.
 */
namespace CyreTro.Runner.Framework
{
    public class OptionString : Option
    {
        public OptionString(string aId, string aName, string aDescription, string aDefault)
            : base(aId, aName, aDescription, aDefault)
        {
        }
    }
}
