// Stand-in for the maker's Windows helper library (Win32Utils): the product look-ups of ApiUtils (product info by
// serial number, ship-to country, warranty service data, the accidental-damage check), answered from the local
// store's product list ("products", see BriveriaApi/Data/products.json) and its registrations.
using System;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace Win32Utils
{
    public static partial class ApiUtils
    {
        /// <summary>The serial number's ship-to data: DATA_1[0].SO_SHIP_TO_COUNTRY.</summary>
        public static async Task<JObject> AscGetSsnInfo(string sn)
        {
            JObject product = ProductOrThrow(sn);
            return new JObject
            {
                { "DATA_1", new JArray(new JObject
                    {
                        { "SO_SHIP_TO_COUNTRY", product.Value<string>("shipToCountry") }
                    })
                }
            };
        }

        /// <summary>The product of a serial number; register_date and cus_id only when an account registered it.</summary>
        public static async Task<JObject> GetProductInfoBySNApi(string sn)
        {
            JObject product = ProductOrThrow(sn);
            JObject result = new JObject
            {
                { "serial_no", product.Value<string>("serial") }
            };
            JObject registration = FindRegistration(sn);
            if (registration != null)
            {
                result["register_date"] = registration.Value<string>("register_date");
                result["cus_id"] = registration.Value<string>("cus_id");
            }
            return result;
        }

        /// <summary>The warranty service data of a serial number: productService, extWarrantiesList and the otherList
        /// message that names the serial number a refurbished or component device now goes by.</summary>
        public static async Task<JObject> gsmProductInfoBySys(string sn)
        {
            JObject product = ProductOrThrow(sn);
            string serial = product.Value<string>("serial");

            JArray extWarranties = new JArray();
            foreach (JObject extWarranty in product.Value<JArray>("extWarranties") ?? new JArray())
            {
                JObject item = (JObject)extWarranty.DeepClone();
                item["productSn"] = serial;
                extWarranties.Add(item);
            }

            string message = string.Empty;
            if (!string.IsNullOrWhiteSpace(product.Value<string>("refurbishedTo")))
            {
                message = serial + " refurbish to " + product.Value<string>("refurbishedTo");
            }
            else if (!string.IsNullOrWhiteSpace(product.Value<string>("componentOf")))
            {
                JObject device = FindProduct(product.Value<string>("componentOf"));
                message = "This is component of " + (device?.Value<string>("model") ?? string.Empty) + " by BRIVERIA S/N:" + product.Value<string>("componentOf");
            }

            return new JObject
            {
                { "productService", new JObject
                    {
                        { "productSn", serial },
                        { "productType", product.Value<string>("productType") },
                        { "productTypeDesc", product.Value<string>("type") },
                        { "warrantyEnd", product.Value<string>("warrantyEnd") }
                    }
                },
                { "extWarrantiesList", new JObject { { "extWarranties", extWarranties } } },
                { "otherList", new JObject { { "message", message } } }
            };
        }

        /// <summary>Checks the accidental damage protection of a registered serial number; throws when it has none.</summary>
        public static async Task LADPCheck(string sn)
        {
            JObject product = ProductOrThrow(sn);
            if (FindRegistration(sn) == null)
            {
                throw new IncorrectResponseStatusException("NOT_REGISTERED", "Serial number " + sn + " is not registered");
            }
            if (!product.Value<bool>("adp"))
            {
                throw new IncorrectResponseStatusException("NO_ADP", "Serial number " + sn + " has no accidental damage protection");
            }
        }

        /// <summary>The entry of the store's product list with this serial number, or null.</summary>
        internal static JObject FindProduct(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn))
            {
                return null;
            }
            JArray products = LocalStore.Load("products").Value<JArray>("products") ?? new JArray();
            return products.OfType<JObject>().FirstOrDefault(product =>
                string.Equals(product.Value<string>("serial"), sn.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The product of a serial number; a serial number the list lacks is invalid.</summary>
        internal static JObject ProductOrThrow(string sn)
        {
            JObject product = FindProduct(sn);
            if (product == null)
            {
                throw new IncorrectResponseStatusException("INVALID_SN", "Unknown serial number: " + sn);
            }
            return product;
        }

        /// <summary>The registration of a serial number ({cus_id, register_date}), or null.</summary>
        internal static JObject FindRegistration(string sn)
        {
            JObject product = FindProduct(sn);
            return product == null ? null : LocalStore.Load("registrations").Value<JObject>(product.Value<string>("serial"));
        }
    }
}
