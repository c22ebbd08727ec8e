/*
 * The extended-warranty data of one product: what the warranty service knows of its serial number
 * (product line, model, countries, warranty period, category and segment: what the plan query asks
 * for), its warranty end date from the product service, and the extended-warranty contracts it already
 * has. ExtendedWarrantyUtilsV4.GetExtendedWarrantyStatus fills it; an item made with no data stands for
 * a product whose warranty could not be read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UserCenter.Utils
{
    public class ExtendedWarrantyItem1
    {
        /// <summary>
        /// One extended-warranty contract of the product.
        /// </summary>
        public class ContractItem
        {
            public string Status { get; set; }
            public string WarrantyEndDate { get; set; }
            /// <summary>
            /// The service package name, which tells contracts apart.
            /// </summary>
            public string InternalId { get; set; }
            /// <summary>
            /// The name shown, with its title before it.
            /// </summary>
            public string Name { get; set; }

            public ContractItem(string status, string warrantyEndDate, string internalId, string name)
            {
                Status = status;
                WarrantyEndDate = warrantyEndDate;
                InternalId = internalId;
                Name = name;
            }
        }

        public string sn { get; set; } = string.Empty;
        public string model { get; set; } = string.Empty;
        public string productLine { get; set; } = string.Empty;
        public string shipoutCountry { get; set; } = string.Empty;
        public string revenueCountry { get; set; } = string.Empty;
        public string warrantyPeriod { get; set; } = string.Empty;
        public string categoryType { get; set; } = string.Empty;
        public string segment { get; set; } = string.Empty;

        /// <summary>
        /// End of the product's warranty, as the product service gives it.
        /// </summary>
        public string warrantyEndDate { get; set; } = string.Empty;

        /// <summary>
        /// The product type code as the product service gives it (its productType).
        /// </summary>
        public string CnProductType { get; set; } = string.Empty;

        public List<ContractItem> ContractList { get; set; } = new List<ContractItem>();

        /// <summary>
        /// The names of the contracts, each once.
        /// </summary>
        public List<string> ContractNameList { get; set; } = new List<string>();

        public ExtendedWarrantyItem1()
        {
        }

        /// <summary>
        /// From the warranty service's entry of the serial number (keys sn, model, productLine,
        /// shipoutCountry, revenueCountry, warrantyPeriod, categoryType, segment; case ignored). A key that
        /// is missing leaves its value empty.
        /// </summary>
        public ExtendedWarrantyItem1(JObject wepInfo)
        {
            sn = ReadString(wepInfo, "sn");
            model = ReadString(wepInfo, "model");
            productLine = ReadString(wepInfo, "productLine");
            shipoutCountry = ReadString(wepInfo, "shipoutCountry");
            revenueCountry = ReadString(wepInfo, "revenueCountry");
            warrantyPeriod = ReadString(wepInfo, "warrantyPeriod");
            categoryType = ReadString(wepInfo, "categoryType");
            segment = ReadString(wepInfo, "segment");
        }

        private static string ReadString(JObject jsonObject, string key)
        {
            JToken token = jsonObject == null ? null : jsonObject.GetValue(key, StringComparison.OrdinalIgnoreCase);
            return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString().Trim();
        }
    }
}
