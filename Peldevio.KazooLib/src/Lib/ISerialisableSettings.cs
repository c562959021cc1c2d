namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Marks a settings type that is stored as JSON through an IJsonSerialiser.
    /// </summary>
    public interface ISerialisableSettings
    {
    }
}
