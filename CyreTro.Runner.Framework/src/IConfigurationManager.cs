/*
 * Reads configuration values by key; the runner options are built from one.
 */
namespace CyreTro.Runner.Framework
{
    public interface IConfigurationManager
    {
        string GetConfigurationValue(string aKey, string aDefault);
    }
}
