// Stand-in for the maker's web-API library (BriveriaApi): the cached "where is this IP" lookup. It answers the
// local store's current region instead of a location service.
using System.Threading.Tasks;
using BriveriaApi.Params;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Utils
{
    public static class ApiCacheManager
    {
        /// <summary>{ "location_code": two-letter region code }; isCN names the service asked (China or worldwide).</summary>
        public static Task<JObject> QueryIP2Location(bool isCN)
        {
            return Task.FromResult(new JObject { { "location_code", CountryParams.RegionCode.Current } });
        }
    }
}
