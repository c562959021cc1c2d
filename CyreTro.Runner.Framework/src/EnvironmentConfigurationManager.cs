using System;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// A configuration value is the environment variable of the same name, else the default.
    /// </summary>
    public class EnvironmentConfigurationManager : IConfigurationManager
    {
        public string GetConfigurationValue(string aKey, string aDefault)
        {
            string value = Environment.GetEnvironmentVariable(aKey);
            return value != null ? value : aDefault;
        }
    }
}
