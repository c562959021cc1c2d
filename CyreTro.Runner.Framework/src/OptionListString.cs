namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// A list of strings, set in the form StringListConverter.ListToString gives.
    /// </summary>
    public class OptionListString : Option
    {
        public OptionListString(string aId, string aName, string aDescription, string[] aDefault)
            : base(aId, aName, aDescription, StringListConverter.ListToString(aDefault))
        {
        }

        public string[] Native
        {
            get { return StringListConverter.StringToList(Value); }
        }
    }
}
