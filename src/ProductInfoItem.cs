/*
 * Builds a product record from a JSON object, filling in fallback names and turning the image path
 * into an HTTPS URL. It then blocks while GetMoreInfo asks a product-info service, by serial
 * number, for the warranty end date, an ADP flag and a finer product type. Each of these steps has
 * its own try block, so one bad field does not stop the others. A thrown or null service reply
 * leaves those fields unchanged. ToJObject writes every property back out under keys named like
 * the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Win32Utils;
using MiscUtils = UserCenter.Utils.MiscUtils;
using UserCenter.Utils;
using System.Text.RegularExpressions;

namespace UserCenter
{
    public class ProductInfoItem
    {
        /// <summary>
        /// Part numbers compared with each extended-warranty entry's trimmed partNo; the comparison
        /// is exact and case-sensitive.
        /// </summary>
        private static List<string> AdpWhiteList = new List<string>()
        {
            "ACX12-0021G5NB",
            "ACX12-002772NB",
            "ACX12-0021G5NR",
            "ACX12-002772NR",
            "ACX12-0021G5NX",
            "ACX12-002041NX"
        };

        public string SerialNo { get; set; }
        public string ProductHashID { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string ProductMarketName { get; set; }
        public string parentLevel2Name { get; set; }
        public string PurchaseDate { get; set; }
        public string RegisterDate { get; set; }

        public string ProductImgFilePath { get; set; }
        public string ProductImgsmallFilePath { get; set; }
        public bool AdpEnabled { get; set; }
        public string BriveriaAdpText { get; set; }
        public string WarrantyEndDate { get; set; }

        public ProductInfoItem()
        {

        }

        /// <summary>
        /// serial_no, model, type, ProductMarketName, ProductLevel2Name and ProductImgFilePath are
        /// read with GetValue and ToString and are not null-checked, so they must be present; the
        /// two dates are optional.
        /// </summary>
        public ProductInfoItem(JObject jsonObject)
        {
            SerialNo = jsonObject.GetValue("serial_no").ToString().Trim();
            ProductHashID = string.Empty;
            Model = jsonObject.GetValue("model").ToString().Trim();
            Type = jsonObject.GetValue("type").ToString().Trim();
            ProductMarketName = jsonObject.GetValue("ProductMarketName").ToString().Trim();
            // Fallback chain: a blank market name becomes Model, and if Model is also blank, the
            // fixed product label.
            if (string.IsNullOrWhiteSpace(ProductMarketName)) ProductMarketName = Model;
            if (string.IsNullOrWhiteSpace(ProductMarketName)) ProductMarketName = "BRIVERIA Product";

            parentLevel2Name = jsonObject.GetValue("ProductLevel2Name").ToString().Trim();
            // The same chain for the level-2 name, falling back to Type and then to the fixed
            // label.
            if (string.IsNullOrWhiteSpace(parentLevel2Name)) parentLevel2Name = Type;
            if (string.IsNullOrWhiteSpace(parentLevel2Name)) parentLevel2Name = "BRIVERIA Product";

            //Related Property treat as a variable, which key may or may not present
            JToken jtoken;
            if (jsonObject.TryGetValue("purchase_date", out jtoken))
            {
                // Only string tokens are kept; a null or non-string date leaves the property null.
                if (jtoken.Type == JTokenType.String)
                {
                    PurchaseDate = jtoken.ToString().Trim();
                }
            }
            if (jsonObject.TryGetValue("register_date", out jtoken))
            {
                if (jtoken.Type == JTokenType.String)
                {
                    RegisterDate = jtoken.ToString().Trim();
                }
            }

            var rawImgpath = jsonObject.GetValue("ProductImgFilePath").ToString().Trim();
            if (rawImgpath.StartsWith("http"))
            {
                ProductImgFilePath = rawImgpath;
            }
            else
            {
                ProductImgFilePath = "https:" + rawImgpath.Replace("end_100.png", "end_200.png");
            }
            ProductImgsmallFilePath = string.Empty;
            // Runs the enrichment on the thread pool and waits for it, so the fields are filled
            // when the constructor returns; Task.Run keeps the awaited continuations off the
            // caller's synchronization context.
            Task.Run(() => GetMoreInfo()).Wait();
        }

        public async Task GetMoreInfo()
        {
            // Reset first, so the flag is true only when this call finds a matching entry.
            AdpEnabled = false;
            var sn = SerialNo;

            JObject jo = null;
            try
            {
                jo = await ApiUtils.gsmProductInfoBySys(sn);
            }
            catch (Exception e)
            {
                MiscUtils.WriteExceptionLog(e);
                BriveriaApi.MetroEventSource.Log.FunctionException("UserCenter:ProductInfoItem", e.Message, e.StackTrace, nameof(GetMoreInfo));
            }
            // A failed or null reply ends the enrichment early, leaving WarrantyEndDate and Type
            // as they were.
            if (jo == null)
            {
                return;
            }
            try
            {
                var productServiceToken = jo.Value<JObject>("productService");
                // The greedy pattern removes everything from the first "(" to the last ")", e.g.
                // "end (extended)" becomes "end". A missing productService or warrantyEnd throws
                // here and is logged.
                WarrantyEndDate = Regex.Replace(productServiceToken.Value<string>("warrantyEnd"), @"\(.*\)", "").Trim();
            }
            catch (Exception e)
            {
                MiscUtils.WriteExceptionLog(e);
                BriveriaApi.MetroEventSource.Log.FunctionException("UserCenter:ProductInfoItem.WarrantyEnd", e.Message, e.StackTrace, nameof(GetMoreInfo));
            }
            try
            {
                var extWarrantiesArrayToken = jo.Value<JObject>("extWarrantiesList").Value<JArray>("extWarranties");
                if (extWarrantiesArrayToken != null)
                {
                    // Each element is cast to JObject, so a non-object element throws, ends the
                    // scan and leaves the flag false unless a match came earlier.
                    foreach (JObject tempJObject in extWarrantiesArrayToken)
                    {
                        // An entry counts only if its productSn equals this serial exactly and its
                        // trimmed partNo is in the whitelist; the first match stops the loop.
                        if (tempJObject.ContainsKey("productSn")
                            && sn.Equals(tempJObject.GetValue("productSn").ToString())
                            && tempJObject.ContainsKey("partNo")
                            && AdpWhiteList.Contains(tempJObject.GetValue("partNo").ToString().Trim())
                            )
                        {
                            AdpEnabled = true;
                            break;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                MiscUtils.WriteExceptionLog(e);
                BriveriaApi.MetroEventSource.Log.FunctionException("UserCenter:ProductInfoItem.Adp", e.Message, e.StackTrace, nameof(GetMoreInfo));
            }

            try
            {
                var productServiceToken = jo.Value<JObject>("productService");
                if (productServiceToken != null)
                {
                    // A missing or null productTypeDesc keeps the Type that the constructor read
                    // from the JSON.
                    Type = productServiceToken.Value<string>("productTypeDesc") ?? Type;
                }
            }
            catch (Exception e)
            {
                MiscUtils.WriteExceptionLog(e);
                BriveriaApi.MetroEventSource.Log.FunctionException("UserCenter:ProductInfoItem.Type", e.Message, e.StackTrace, nameof(GetMoreInfo));
            }
        }

        /// <summary>
        /// Key names follow the property names, including the lower-case parentLevel2Name.
        /// </summary>
        public JObject ToJObject()
        {
            var returnJobject = new JObject();
            returnJobject.Add("SerialNo", SerialNo);
            returnJobject.Add("ProductHashID", ProductHashID);
            returnJobject.Add("Model", Model);
            returnJobject.Add("Type", Type);
            returnJobject.Add("ProductMarketName", ProductMarketName);
            returnJobject.Add("parentLevel2Name", parentLevel2Name);
            returnJobject.Add("PurchaseDate", PurchaseDate);
            returnJobject.Add("RegisterDate", RegisterDate);
            returnJobject.Add("ProductImgFilePath", ProductImgFilePath);
            returnJobject.Add("ProductImgsmallFilePath", ProductImgsmallFilePath);
            returnJobject.Add("AdpEnabled", AdpEnabled);
            returnJobject.Add("BriveriaAdpText", BriveriaAdpText);
            returnJobject.Add("WarrantyEndDate", WarrantyEndDate);
            return returnJobject;
        }
    }
}
