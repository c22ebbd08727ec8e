// Stand-in for the maker's web-API library (BriveriaApi): the "products of an account" request. It answers the
// products that the local store records as registered to the account, as a JArray of product objects.
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Api.MyProduct
{
    public class GetOwnershipOnly : ApiRequest
    {
        private readonly string m_CusId;

        public GetOwnershipOnly(string cusid)
        {
            m_CusId = cusid;
        }

        internal override Task<object> Execute()
        {
            JObject registrations = LocalStore.Load(StoreProducts.RegistrationsName);
            JArray owned = new JArray(StoreProducts.List().Children<JObject>()
                .Select(product => new { product, registration = registrations[product.Value<string>("serial") ?? string.Empty] as JObject })
                .Where(item => !string.IsNullOrEmpty(m_CusId) && item.registration != null && item.registration.Value<string>("cus_id") == m_CusId)
                .Select(item => ToOwnership(item.product, item.registration)));
            return Task.FromResult<object>(owned);
        }

        private static JObject ToOwnership(JObject product, JObject registration)
        {
            string model = product.Value<string>("model") ?? string.Empty;
            return new JObject
            {
                { "serial_no", product.Value<string>("serial") ?? string.Empty },
                { "model", model },
                { "type", product.Value<string>("type") ?? string.Empty },
                { "ProductMarketName", product.Value<string>("marketName") ?? string.Empty },
                { "ProductLevel2Name", product.Value<string>("level2Name") ?? string.Empty },
                { "purchase_date", product.Value<string>("purchaseDate") ?? string.Empty },
                { "register_date", registration.Value<string>("register_date") ?? string.Empty },
                // the product picture: the store's file that the product record names, at the store's address
                { "ProductImgFilePath", StoreAddress.Of(product.Value<string>("image") ?? string.Empty) }
            };
        }
    }
}
