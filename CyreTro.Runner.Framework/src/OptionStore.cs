/*
 * Persists option values as one flat JSON object of id-to-text pairs. The file is read once, when
 * the store is built. On every change the whole dictionary is rewritten, including values of
 * options not added during this run.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// Keeps the options' values in a JSON file: an option added takes its saved value, and each
    /// change is written at once.
    /// </summary>
    internal class OptionStore
    {
        private readonly string iPath;
        private readonly Dictionary<string, string> iValues;

        public OptionStore(string aPath)
        {
            iPath = aPath;
            iValues = File.Exists(aPath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(aPath))
                : new Dictionary<string, string>();
        }

        public void Add(Option aOption)
        {
            lock (iValues)
            {
                string value;
                if (iValues.TryGetValue(aOption.Id, out value))
                {
                    aOption.Set(value);
                }
            }
            // The handler is subscribed after the saved value is applied, so loading a value does
            // not rewrite the file.
            aOption.EventValueChanged += (s, e) => Save(aOption.Id, aOption.Value);
        }

        private void Save(string aId, string aValue)
        {
            lock (iValues)
            {
                iValues[aId] = aValue;
                // The folder is created if it does not exist yet, as on a first run.
                Directory.CreateDirectory(Path.GetDirectoryName(iPath));
                File.WriteAllText(iPath, JsonSerializer.Serialize(iValues));
            }
        }
    }
}
