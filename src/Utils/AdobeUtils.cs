/*
 * The Adobe offer of the local device: once the host has said the device qualifies (the data of its
 * BriveriaAdobeStatus command) and the device is registered to the signed-in account, the offer's
 * event site gives the personal redemption URL that the account page opens in the browser.
 * The event site's call is Win32Utils.ApiUtils.AdobeRedemptionUrl.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UserCenter.Utils
{
    public static class AdobeUtils
    {
        private const string ClassName = "AdobeUtils";

        /// <summary>
        /// The redemption URL for the device, or an empty string when the device does not qualify, a value
        /// is missing or the event site gives none (the failure is logged).
        /// </summary>
        /// <param name="qualifiedData">what the host sent with a qualified BriveriaAdobeStatus</param>
        /// <param name="sn">the local device's serial number</param>
        /// <param name="shipOutCountry">the country the device was shipped to</param>
        public static async Task<string> GetRedemptionUrlEventSite(string qualifiedData, string sn, string shipOutCountry, string cusId, string email)
        {
            if (string.IsNullOrWhiteSpace(qualifiedData) || string.IsNullOrWhiteSpace(sn) || string.IsNullOrWhiteSpace(cusId))
            {
                MiscUtils.WriteAccountLog("Not qualified, or no device or account", ClassName + ".GetRedemptionUrlEventSite");
                return string.Empty;
            }

            JObject request = new JObject
            {
                { "Data", qualifiedData },
                { "SN", sn },
                { "ShipOutCountry", shipOutCountry ?? string.Empty },
                { "CusId", cusId },
                { "Email", email ?? string.Empty }
            };

            try
            {
                string url = await Win32Utils.ApiUtils.AdobeRedemptionUrl(request);
                MiscUtils.WriteAccountLog("Redemption URL " + (string.IsNullOrWhiteSpace(url) ? "not given" : "given"), ClassName + ".GetRedemptionUrlEventSite");
                return url ?? string.Empty;
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "Get redemption URL", ClassName + ".GetRedemptionUrlEventSite");
                return string.Empty;
            }
        }
    }
}
