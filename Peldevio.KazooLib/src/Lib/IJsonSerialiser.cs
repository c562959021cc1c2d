/*
 * Converts one settings type to and from a JSON object.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface IJsonSerialiser<TDataType> where TDataType : ISerialisableSettings
    {
        JsonObject Serialise( TDataType aSettings );
        TDataType Deserialise( JsonObject aData );
    }
}
