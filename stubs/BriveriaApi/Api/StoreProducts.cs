// Stand-in for the maker's web-API library (BriveriaApi): the product records of the local store, shared by the
// product requests (and read the same way by the Win32Utils stand-in). The collection "products" holds
// { "products": [ record, ... ] }, a record naming serial, model, type, marketName, level2Name, purchaseDate (and the
// warranty data Win32Utils reads); the collection "registrations" holds { serial: { cus_id, register_date } }.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using BriveriaApi.Utils;

namespace BriveriaApi.Api
{
    internal static class StoreProducts
    {
        public const string RegistrationsName = "registrations";

        public static JArray List()
        {
            return LocalStore.Load("products").Value<JArray>("products") ?? new JArray();
        }

        /// <summary>The product with this serial number (case and spaces aside), or null.</summary>
        public static JObject Find(string serialNo)
        {
            string wanted = (serialNo ?? string.Empty).Trim();
            return List().Children<JObject>().FirstOrDefault(product =>
                string.Equals((product.Value<string>("serial") ?? string.Empty).Trim(), wanted, StringComparison.OrdinalIgnoreCase));
        }
    }
}
