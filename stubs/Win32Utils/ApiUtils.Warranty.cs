// Stand-in for the maker's Windows helper library (Win32Utils): the extended-warranty services of ApiUtils (the
// warranty data of serial numbers, the plans a device can buy, the tax on a plan), answered from the local store's
// product list: each product names its product line and its plans, each plan its price and tax rates per country
// and the promotion codes it takes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace Win32Utils
{
    public static partial class ApiUtils
    {
        /// <summary>The warranty data of each serial number of a comma-separated list.</summary>
        public static async Task<JArray> QueryWepInfoBySnList(string snList)
        {
            JArray result = new JArray();
            foreach (string sn in (snList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                JObject product = ProductOrThrow(sn);
                result.Add(new JObject
                {
                    { "sn", product.Value<string>("serial") },
                    { "model", product.Value<string>("model") },
                    { "productLine", product.Value<string>("productLine") },
                    { "shipoutCountry", product.Value<string>("shipToCountry") },
                    { "revenueCountry", product.Value<string>("revenueCountry") },
                    { "warrantyPeriod", product.Value<string>("warrantyPeriod") },
                    { "categoryType", product.Value<string>("categoryType") },
                    { "segment", product.Value<string>("segment") }
                });
            }
            if (result.Count == 0)
            {
                throw new IncorrectResponseStatusException("INVALID_SN", "No serial number given");
            }
            return result;
        }

        /// <summary>The plans of the request's product line that are priced in its purchase country. A promotion code
        /// that a plan lists ("promoCodes": { code: percent off }) lowers that plan's DiscountedPX; a code that no plan
        /// offered takes is refused with PromoMsg.</summary>
        public static async Task<GetBriveriaProductFromMMResponseObject> GetBriveriaProductsFromMMSegment(GetBriveriaProductFromMMRequestObject request)
        {
            ProductOrThrow(request.SerialNumber);
            string promoCode = (request.PromoteCode ?? string.Empty).Trim();
            bool promoTaken = false;
            GetBriveriaProductFromMMResponseObject response = new GetBriveriaProductFromMMResponseObject();
            foreach (JObject plan in AllPlans().Where(p => string.Equals(p.Key, request.ProductLine, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value))
            {
                JObject price = PlanPrice(plan, request.PurchaseCountry);
                if (price != null && !response.Products.Exists(item => item.ProductId == plan.Value<string>("productId")))
                {
                    double listPrice = price.Value<double>("price");
                    JToken percentOff = promoCode.Length == 0 ? null
                        : (plan.Value<JObject>("promoCodes") ?? new JObject()).GetValue(promoCode, StringComparison.OrdinalIgnoreCase);
                    promoTaken |= percentOff != null;
                    response.Products.Add(new BriveriaProductObject
                    {
                        ProductId = plan.Value<string>("productId"),
                        ProductDesc = plan.Value<string>("productDesc"),
                        Currency = price.Value<string>("currency"),
                        Price = listPrice,
                        DiscountedPX = percentOff == null ? listPrice : Math.Round(listPrice * (100 - percentOff.Value<double>()) / 100, 2)
                    });
                }
            }
            if (promoCode.Length > 0 && !promoTaken)
            {
                response.PromoMsg = "Promotion code " + promoCode + " does not apply to the plans of this product";
            }
            return response;
        }

        /// <summary>The tax on a plan: the rate of the ship-to state in the ship-to country ("*" for any other state).</summary>
        public static async Task<GetAvalaraTaxResponseObject> GetAvalaraTaxSegment(GetAvalaraTaxRequestObject request)
        {
            JObject plan = AllPlans().Select(p => p.Value).FirstOrDefault(p => p.Value<string>("productId") == request.ProductId);
            if (plan == null)
            {
                throw new IncorrectResponseStatusException("INVALID_PRODUCT", "Unknown warranty product: " + request.ProductId);
            }
            JObject price = PlanPrice(plan, request.ShipToCountryCode);
            if (price == null)
            {
                throw new IncorrectResponseStatusException("INVALID_COUNTRY", request.ProductId + " is not sold in " + request.ShipToCountryCode);
            }
            JObject rates = price.Value<JObject>("taxRates") ?? new JObject();
            JToken rate = (string.IsNullOrEmpty(request.ShipToState) ? null : rates[request.ShipToState]) ?? rates["*"];
            double taxP = rate == null ? 0 : rate.Value<double>();
            return new GetAvalaraTaxResponseObject
            {
                RefOrderNo = request.RefOrderNo,
                TaxP = taxP,
                TaxAMT = Math.Round(request.ProductPrice * taxP / 100, 2)
            };
        }

        /// <summary>Every plan of the product list, with the product line of the product that names it.</summary>
        private static IEnumerable<KeyValuePair<string, JObject>> AllPlans()
        {
            JArray products = LocalStore.Load("products").Value<JArray>("products") ?? new JArray();
            return products.OfType<JObject>().SelectMany(product => (product.Value<JArray>("warrantyPlans") ?? new JArray()).OfType<JObject>()
                .Select(plan => new KeyValuePair<string, JObject>(product.Value<string>("productLine"), plan)));
        }

        private static JObject PlanPrice(JObject plan, string country)
        {
            JObject prices = plan.Value<JObject>("prices");
            return prices == null || string.IsNullOrEmpty(country) ? null : prices.Value<JObject>(country.ToUpperInvariant());
        }
    }
}
