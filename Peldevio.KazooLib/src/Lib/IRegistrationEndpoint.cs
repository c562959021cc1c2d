/*
 * Posts JSON to a registration service asynchronously, and defers topology registrations for an
 * install id.
 */
using System.Collections.Generic;
using CyreTro.Os.App;
using System.Threading.Tasks;

namespace Peldevio.KazooLib.Lib
{
    public interface IRegistrationEndpoint
    {
        Task<JsonValue> Post( JsonValue aValue );
        bool RemindMeLater( IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId );
    }
}
