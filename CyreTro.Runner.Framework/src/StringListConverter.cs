using System.Text.Json;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// A list of strings as one string: a JSON array.
    /// </summary>
    public static class StringListConverter
    {
        public static string ListToString(string[] aList)
        {
            return JsonSerializer.Serialize(aList);
        }

        public static string[] StringToList(string aValue)
        {
            return JsonSerializer.Deserialize<string[]>(aValue);
        }
    }
}
