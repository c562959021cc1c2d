namespace CyreTro.Runner.Framework
{
    public interface IPlatformPaths
    {
        /// <summary>
        /// The folder the program and its web files were installed in.
        /// </summary>
        string AppPath { get; }

        /// <summary>
        /// The user's own folder for this app: options, app data.
        /// </summary>
        string UserDataPath { get; }
    }
}
