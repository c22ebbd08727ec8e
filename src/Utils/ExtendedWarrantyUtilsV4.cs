/*
 * Resolves a device serial through the product-info service, following any redirect the service
 * reports in its otherList message until the serial stops changing. It then builds warranty status
 * and the requests used to price and pay for an extended warranty. GetProductServiceByS4 is the
 * shared entry point for serial resolution: GetDeviceSnById and GetExtendedWarrantyStatus both
 * call it and read the productService node of its response. The payment flow runs in order:
 * GetPaymentList fetches products, the tax call prices one of them, and GetPaymentUrl posts the
 * purchase, reusing the tax response's order number when one is given. Log entries go through
 * MiscUtils, tagged with ClassName and the calling member.
 */
using BriveriaApi.Api.WarrantyExtend;

using Newtonsoft.Json.Linq;

using Win32Utils;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using BriveriaApi;
using BriveriaApi.Api;
using System.Runtime.CompilerServices;

using System.Net.Sockets;

using System.Management;

using System.ComponentModel;

using System.Runtime;
using System.Windows.Interop;

using System.Windows;

namespace UserCenter.Utils
{
    public static class ExtendedWarrantyUtilsV4
    {
        /// <summary>
        /// Used as the log source prefix, so every log line from this class reads
        /// "WepUtils.&lt;caller&gt;".
        /// </summary>
        private const string ClassName = "WepUtils";
        /// <summary>
        /// Returns a two-element array: slot 0 is the serial to use next, and slot 1 is
        /// COMPONENT_STRING for component messages and empty otherwise. An empty or unmatched
        /// message leaves the input serial unchanged, and that unchanged serial is what tells
        /// GetProductServiceByS4 to stop looping.
        /// </summary>
        static string[] ParseOtherListMessage(string message, string sn)
        {
            string[] ResultArray = new string[2];
            ResultArray[0] = sn;
            ResultArray[1] = string.Empty;

            // The greedy ".*" before " S/N:" means the capture starts after the last "S/N:" in the
            // message.
            string componentMatch = "^This is component.* by .* S/N:(.*)$";
            // This pattern only decides which branch runs; the pairs themselves are pulled out by
            // the splits below.
            string refurbishMatch = "^(.*) refurbish to (.*)$";

            if (string.IsNullOrWhiteSpace(message))
            {
                return ResultArray;
            }
            else if (Regex.IsMatch(message, componentMatch))
            {
                // Because the pattern anchors the whole message, replacing it with "$1" keeps only
                // the captured serial. For example, "This is component of A by B S/N: XYZ" yields
                // "XYZ" after Trim.
                sn = Regex.Replace(message, componentMatch, "$1").Trim();
                ResultArray[0] = sn;
                ResultArray[1] = COMPONENT_STRING;
                return ResultArray;
            }
            else if (Regex.IsMatch(message, refurbishMatch))
            {
                var refurbishDict = new Dictionary<string, string>();
                // The message may hold several comma-separated "old refurbish to new" pairs, and
                // each becomes a map entry. A piece that doesn't split into exactly two parts is
                // skipped, and a repeated old serial makes Add throw.
                var refurbishArray = Regex.Split(message.Trim(), ",", RegexOptions.None);
                foreach (var refurbish in refurbishArray)
                {
                    var result = Regex.Split(refurbish.Trim(), "refurbish to", RegexOptions.None);
                    if (result.Length == 2)
                    {
                        refurbishDict.Add(result[0].Trim(), result[1].Trim());
                    }
                }

                // Follows the chain from the current serial to its last replacement. With "A
                // refurbish to B, B refurbish to C" and sn "A", sn becomes B, then C, and stops
                // because C has no entry. A serial not in the map is returned unchanged.
                while (refurbishDict.ContainsKey(sn))
                {
                    sn = refurbishDict[sn];
                }

                ResultArray[0] = sn;
                return ResultArray;
            }
            else
            {
                return ResultArray;
            }
        }

        // Use Gsm and S4 to get PPID
        public static async Task<string> GetDeviceSnById(string DeviceCategory, string DeviceId)
        {
            try
            {
                // Only the "MB" category is resolved: the serial goes through
                // GetProductServiceByS4, and the productSn of the final response's productService
                // node is returned. Any other category throws with status "0".
                if ("MB".Equals(DeviceCategory))
                {
                    var response = await GetProductServiceByS4(DeviceId);
                    var serviceInfo = response.Value;
                    dynamic productService = serviceInfo.Value<JObject>(productServiceTag);
                    string PPID = productService.Value<string>("productSn");
                    return PPID;
                }
                else
                {
                    throw new BriveriaApi.IncorrectResponseStatusException("0", "Not Supported DeviceCatogory: " + DeviceCategory);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the unsupported category, reaches the caller as an
                // exception.
                throw ex;
            }
        }


        /// <summary>
        /// Re-queries the service until the serial parsed from the otherList message equals the
        /// serial just queried, so the pair holds the final serial and that serial's response. For
        /// example, querying "A" reports "A refurbish to B"; the loop then queries "B", whose
        /// message has no entry for B, so the result is (B, response for B).
        /// </summary>
        public static async Task<KeyValuePair<string, JObject>> GetProductServiceByS4(string sn)
        {
            JObject psItem = new JObject();
            try
            {
                while (true)
                {
                    WriteLog("GetProductServiceByS4 : " + sn);
                    psItem = await ApiUtils.gsmProductInfoBySys(sn);
                    // A missing otherList node or message makes the following lines throw; the
                    // catch below logs the exception and rethrows it.
                    JObject otherList = psItem.Value<JObject>(otherListTag);

                    string message = otherList.Value<string>("message").Trim();
                    string[] ppidResult = ParseOtherListMessage(message, sn);
                    // An empty serial, such as one from a component message ending in "S/N:", ends
                    // the search with an error rather than sending another query with an empty
                    // serial.
                    if (string.IsNullOrEmpty(ppidResult[0]))
                    {
                        throw new BriveriaApi.IncorrectResponseStatusException("0", "PPID not found");
                    }
                    else
                    {
                        if (ppidResult[0].Equals(sn))
                        {
                            break;
                        }
                        else
                        {
                            sn = ppidResult[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "GetProductServiceByS4 error");
                throw ex;
            }

            // Key is the serial after all redirects, which may differ from the argument; warranty
            // data is then queried with it.
            return new KeyValuePair<string, JObject>(sn, psItem);
        }

        /// <summary>
        /// Blank input gives an empty item without any service call. Otherwise the item comes from
        /// the first WEP info record for the resolved serial, with the product-info warranty end
        /// and product type copied in and the extended-warranty contracts merged. Any failure
        /// returns an item instead of throwing.
        /// </summary>
        public static async Task<ExtendedWarrantyItem1> GetExtendedWarrantyStatus(string sn, string contractNameTitle, string defaultContractName)
        {
            if (!string.IsNullOrWhiteSpace(sn))
            {
                // Starts as the default pair, so its Key stays null unless GetProductServiceByS4
                // succeeded; the catch relies on this to tell which stage failed.
                KeyValuePair<string, JObject> SnProductService = new KeyValuePair<string, JObject>();
                string warrantyEndString = string.Empty;

                try
                {
                    SnProductService = await GetProductServiceByS4(sn);
                    dynamic productService = SnProductService.Value.Value<JObject>(productServiceTag);
                    // Strips parenthesized text. The pattern is greedy, so everything from the
                    // first "(" to the last ")" goes: "X (a) Y (b)" becomes "X".
                    warrantyEndString = Regex.Replace(productService.Value<string>("warrantyEnd"), @"\(.*\)", "").Trim();
                    string cnProductType = productService.Value<string>("productType");

                    JArray wepInfoArray = await ApiUtils.QueryWepInfoBySnList(SnProductService.Key);
                    // Only the first record is used; an empty array throws here and ends in the
                    // catch.
                    JObject wepInfo = (JObject)wepInfoArray[0];
                    var result = new ExtendedWarrantyItem1(wepInfo);
                    result.warrantyEndDate = warrantyEndString;
                    result.CnProductType = cnProductType;

                    dynamic extWarrantyList = SnProductService.Value.Value<JObject>("extWarrantiesList");

                    // The item's contract list is replaced only when the service returns at least
                    // one extended warranty; otherwise it keeps whatever the item already held.
                    if (extWarrantyList.ContainsKey("extWarranties"))
                    {
                        var contractList = extWarrantyList.Value<JArray>("extWarranties");
                        WriteLog("contractList count: " + contractList.Count);
                        if (contractList.Count > 0)
                        {
                            result.ContractList.Clear();
                            foreach (dynamic contract in contractList)
                            {
                                string contractNameId = contract.Value<string>("servicePackageName").Trim();
                                string contractName = contract.Value<string>("certificatePackageName").Trim();
                                contractName = contractName.Replace("<br/>", ", ");
                                // Blank names, and any name containing "null" in any letter case,
                                // fall back to defaultContractName. The check is a substring test,
                                // so a name such as "Nullable plan" also falls back.
                                if (string.IsNullOrWhiteSpace(contractName) || contractName.ToLower().Contains("null"))
                                {
                                    contractName = defaultContractName;
                                }
                                string warrantyEnd = contract.Value<string>("extWarrantyEnd");
                                // Contracts are de-duplicated by servicePackageName, and display
                                // names separately by their full titled text. Two packages sharing
                                // one certificate name therefore add two contracts but only one
                                // name.
                                if (!result.ContractList.Exists(item => item.InternalId == contractNameId))
                                {
                                    result.ContractList.Add(new ExtendedWarrantyItem1.ContractItem("NowKnown", warrantyEnd, contractNameId, contractNameTitle + contractName));
                                }
                                if (!result.ContractNameList.Contains(contractNameTitle + contractName))
                                {
                                    result.ContractNameList.Add(contractNameTitle + contractName);
                                }
                            }
                        }
                    }
                    return result;
                }
                catch (Exception exp)
                {
                    WriteExceptionLog(exp, "GetExtendedWarrantyStatus exception");
                    ExtendedWarrantyItem1 errorResult = new ExtendedWarrantyItem1();

                    // A non-null Key means serial resolution finished and the failure came from
                    // the WEP query or later, so any warranty end already read is kept. Otherwise
                    // the product-info lookup itself failed and the other error code is written.
                    // The inner catch runs only if that logging throws.
                    if (SnProductService.Key != null)
                    {
                        try
                        {
                            WriteLog("GetExtendedWarrantyStatus: S4 still OK");
                            MiscUtils.WriteErrorCode(4195591, "query WEP: " + exp.Message);
                            // This is still empty if the failure happened before the warranty end
                            // was read.
                            errorResult.warrantyEndDate = warrantyEndString;
                        }
                        catch (Exception)
                        {
                            WriteExceptionLog(exp, "GetExtendedWarrantyStatus: S4 also ERROR");
                            MiscUtils.WriteErrorCode(4195076, "Get Warranty: " + exp.Message);
                        }
                    }
                    else
                    {
                        WriteExceptionLog(exp, "GetExtendedWarrantyStatus: S4 also ERROR");
                        MiscUtils.WriteErrorCode(4195076, "Get Warranty: " + exp.Message);
                    }

                    return errorResult;
                }
            }
            else
            {
                return new ExtendedWarrantyItem1();
            }
        }

        public static async Task<GetBriveriaProductFromMMResponseObject> GetPaymentList(GetBriveriaProductFromMMRequestObject requestObject)
        {
            return await ApiUtils.GetBriveriaProductsFromMMSegment(requestObject);
        }

        /// <summary>
        /// Builds the product request from the warranty item's fields plus the promo code, passes
        /// true as the final argument, and sends it through the overload above.
        /// </summary>
        public static async Task<GetBriveriaProductFromMMResponseObject> GetPaymentList(ExtendedWarrantyItem1 item, string promoteCode)
        {
            GetBriveriaProductFromMMRequestObject requestObject = new GetBriveriaProductFromMMRequestObject(item.productLine, item.warrantyPeriod,
                item.model, item.shipoutCountry, item.revenueCountry, promoteCode, item.categoryType, item.segment, item.sn, true);

            return await GetPaymentList(requestObject);
        }

        /// <summary>
        /// Builds the tax request from the product serial, the member's address and the chosen
        /// product's discounted price, then sends it and returns the service's response.
        /// </summary>
        public static async Task<GetAvalaraTaxResponseObject> GetAvalaraTax(ProductInfoItem productInfoItem, ExtendedWarrantyItem1 extendedWarrantyItem,
            BriveriaProductObject briveriaProduct, Dictionary<string, string> memberInfo, string payerFirstName, string payerLastName, string promoteCode)
        {
            GetAvalaraTaxRequestObject requestObject = CreateAvalaraTaxRequest(productInfoItem, extendedWarrantyItem, briveriaProduct,
                memberInfo, payerFirstName, payerLastName, promoteCode);

            return await ApiUtils.GetAvalaraTaxSegment(requestObject);
        }

        static GetAvalaraTaxRequestObject CreateAvalaraTaxRequest(ProductInfoItem productInfoItem, ExtendedWarrantyItem1 extendedWarrantyItem,
            BriveriaProductObject briveriaProduct, Dictionary<string, string> memberInfo, string payerFirstName, string payerLastName, string promoteCode)
        {
            // memberInfo must hold Address, City, State and Zipcode, or the indexer throws
            // KeyNotFoundException. RefOrderNo joins the serial, the current minutes, seconds and
            // hundredths, and "_WINDOWS": serial "SN1" at 10:07:42.35 gives "SN1_074235_WINDOWS".
            return new GetAvalaraTaxRequestObject()
            {
                RefOrderNo = productInfoItem.SerialNo + "_" + DateTime.Now.ToString("mmssff", EnUsCultureInfo) + "_WINDOWS",
                ShipToAddr = memberInfo["Address"],
                ShipToCity = memberInfo["City"],
                ShipToState = memberInfo["State"],
                ShipToZipCode = memberInfo["Zipcode"],
                ShipToCountryCode = extendedWarrantyItem.shipoutCountry,
                ProductPrice = briveriaProduct.DiscountedPX,
                ProductId = briveriaProduct.ProductId,
                ProductDesc = briveriaProduct.ProductDesc,
                CurrencyCode = briveriaProduct.Currency,
                RevenueCountry = extendedWarrantyItem.revenueCountry
            };
        }

        /// <summary>
        /// Posts the payment request and returns its string result. Passing the tax response makes
        /// the payment carry the same order number and tax figures; passing null sends it without
        /// tax.
        /// </summary>
        public static async Task<string> GetPaymentUrl(GetBriveriaProductFromMMRequestObject getProductRequest,
            BriveriaProductObject briveriaProduct, Dictionary<string, string> memberInfo, GetAvalaraTaxResponseObject taxResponse)
        {
            PostBriveriaPurchasePaymentToMMRequestObject requestObject = CreatePostBriveriaPurchasePaymentToMMRequest(getProductRequest, briveriaProduct, memberInfo, taxResponse);

            return await ApiUtility.GetResults<string>(new PostBriveriaPurchasePaymentToMMwPromoCodeSegment(requestObject));
        }

        static PostBriveriaPurchasePaymentToMMRequestObject CreatePostBriveriaPurchasePaymentToMMRequest(GetBriveriaProductFromMMRequestObject getProductRequest,
            BriveriaProductObject briveriaProduct, Dictionary<string, string> memberInfo, GetAvalaraTaxResponseObject taxResponse)
        {
            PostBriveriaPurchasePaymentToMMRequestObject requestObject = new PostBriveriaPurchasePaymentToMMRequestObject();

            requestObject.Entity = "ASUSWEP";
            requestObject.CurrencyCode = briveriaProduct.Currency;

            // Reusing the tax call's order number ties the tax and the payment to one order.
            // Without a tax response, a new number is built in the same format as
            // CreateAvalaraTaxRequest.
            if (taxResponse != null)
            {
                requestObject.BriveriaRefOrderNo = taxResponse.RefOrderNo;
            }
            else
            {
                requestObject.BriveriaRefOrderNo = getProductRequest.SerialNumber + "_" + DateTime.Now.ToString("mmssff", EnUsCultureInfo) + "_WINDOWS";
            }
            requestObject.ProductLine = getProductRequest.ProductLine;
            requestObject.Warranty = getProductRequest.Warranty;
            requestObject.Model = getProductRequest.Model;
            requestObject.ShipoutCountry = getProductRequest.PurchaseCountry;
            requestObject.RevenueCountry = getProductRequest.RevenueCountry;
            // Each memberInfo key read in this method must be present or the indexer throws; note
            // that the customer id is read under the key "CusId".
            requestObject.MemberCountry = memberInfo["MemberCountry"];
            requestObject.MemberCountryCode = memberInfo["MemberCountryCode"];
            requestObject.LanguageCode = memberInfo["LanguageCode"];
            requestObject.EmailId = memberInfo["EmailId"];
            requestObject.ShipToName = memberInfo["ShipToName"];
            requestObject.BillToName = memberInfo["BillToName"];

            requestObject.Phone = string.Empty;
            requestObject.Country = memberInfo["Country"];
            
            // Street address, state, city and zip are sent only for shipout countries US, CA and
            // IN. For every other country they go as empty strings, and memberInfo's address keys
            // aren't read.
            if (requestObject.ShipoutCountry == "US" || requestObject.ShipoutCountry == "CA" || requestObject.ShipoutCountry == "IN")
            {
                // Only the first two pieces returned by SplitStrByLength with a limit of 50 are
                // kept, with an empty string filling any missing one; further pieces are not sent.
                var addrList = MiscUtils.SplitStrByLength(memberInfo["Address"], 50).ToArray();
                requestObject.Address1 = addrList.Length > 0 ? addrList[0] : "";
                requestObject.Address2 = addrList.Length > 1 ? addrList[1] : "";
                requestObject.State = memberInfo["State"];
                requestObject.City = memberInfo["City"];
                requestObject.ZipCode = memberInfo["Zipcode"];
            }
            else
            {
                requestObject.Address1 = string.Empty;
                requestObject.Address2 = string.Empty;
                requestObject.State = string.Empty;
                requestObject.City = string.Empty;
                requestObject.ZipCode = string.Empty;
            }

            requestObject.VATCompany = memberInfo["VATCompany"];
            requestObject.VATNumber = memberInfo["VATNumber"];

            requestObject.SerialNumber = getProductRequest.SerialNumber;
            requestObject.Products = new List<BriveriaProductObject>() { briveriaProduct };
            requestObject.CustId = memberInfo["CusId"];
            requestObject.PromoCode = getProductRequest.PromoteCode;

            // When no tax response is given, the tax fields keep the request object's defaults.
            if (taxResponse != null)
            {
                requestObject.TaxP = taxResponse.TaxP;
                requestObject.TaxAMT = taxResponse.TaxAMT;
            }
            return requestObject;
        }

        /// <summary>
        /// Each helper tags the entry with "WepUtils.&lt;caller&gt;" and the caller's line, both
        /// filled in by the compiler through the caller-info attributes, so call sites pass only
        /// the message.
        /// </summary>
        private static void WriteDebugLog(string message,
           [CallerMemberName] string caller = "",
           [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, ClassName + "." + caller, line);
        }

        private static void WriteExceptionLog(Exception ex, string prefix = "",
          [CallerMemberName] string caller = "",
          [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, ClassName + "." + caller, line);
        }

        private static void WriteLog(string message,
           [CallerMemberName] string caller = "",
           [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountLog(message, ClassName + "." + caller, line);
        }

        /// <summary>
        /// These are the keys of the response nodes read by GetDeviceSnById, GetProductServiceByS4
        /// and GetExtendedWarrantyStatus.
        /// </summary>
        static string productServiceTag = "productService";
        static string otherListTag = "otherList";



        /// <summary>
        /// Placed in the second slot of ParseOtherListMessage's result when the message is a
        /// component message.
        /// </summary>
        private static string COMPONENT_STRING = "Component";

        /// <summary>
        /// A fixed culture keeps the order-number timestamp formatted the same regardless of the
        /// user's locale.
        /// </summary>
        private static readonly CultureInfo EnUsCultureInfo = new CultureInfo("en-US");
    }
}
