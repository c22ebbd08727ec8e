/*
 * What the redeem dialog needs besides its pages: the apps that have coupons (project number -> app
 * name), the order states and payment platforms of the service's orders, the account's redeem token,
 * the coupons of the account's products per app (asked 20 serial numbers at a time and kept until the
 * product list or the app's last order changes), the receipt id of each app's last order (kept in the
 * local settings), and when the next last-order call should refresh the automatic renewals first: at
 * the first call after start or sign-out, and again once the last-order timer runs out.
 * The token and the coupon query are the redeem service's calls Win32Utils.ApiUtils.RedeemToken and
 * RedeemQuery.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UserCenter.Utils
{
    public static class RedeemUtils
    {
        private const string ClassName = "RedeemUtils";

        /// <summary>
        /// State of an order (CurrentState): a running order blocks new coupons of its app unless it is a
        /// coupon order; one about to expire (PreNotify) or expired does not.
        /// </summary>
        public enum OrderState
        {
            None = 0,
            Active = 1,
            PreNotify = 2,
            Expiration = 3
        }

        /// <summary>
        /// How an order was paid (PaymentPlatform): a subscription bought as an add-on or in a bundle, or a
        /// coupon. NoPlatform stands for no order at all.
        /// </summary>
        public enum OrderPaymentPlatform
        {
            NoPlatform = 0,
            PcfAddon = 1,
            ExclusiveBundle = 2,
            Coupon = 3
        }

        /// <summary>
        /// The apps that have coupons, under the redeem service's project number.
        /// </summary>
        public static readonly Dictionary<int, string> CouponAppDictionary = new Dictionary<int, string>()
        {
            { 1, CouponCatoeryItem.CouponAppIdGlideX }
        };

        private const string SettingDebugMode = "RedeemDebugMode";
        private const string SettingLastOrderReceiptId = "RedeemLastOrderReceiptId_";

        private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan LastTimerInterval = TimeSpan.FromHours(1);
        private static readonly TimeSpan LastTimerIntervalDebug = TimeSpan.FromMinutes(1);

        private static readonly object Locker = new object();

        private static bool DebugMode = false;
        private static bool AutoRenewFirstCall = true;
        private static Timer LastTimer = null;
        private static int LastTimerId = 0;

        private static string TokenCusId = string.Empty;
        private static string TokenTicket = string.Empty;
        private static string Token = string.Empty;
        private static DateTime TokenExpire = DateTime.MinValue;

        /// <summary>
        /// The coupons last queried per project, with the account they were queried for, and a counter per
        /// project that each invalidation raises, so a query that was running meanwhile is not kept.
        /// </summary>
        private static readonly Dictionary<int, KeyValuePair<string, JArray>> RedeemQueryArrays = new Dictionary<int, KeyValuePair<string, JArray>>();
        private static readonly Dictionary<int, int> RedeemQueryGenerations = new Dictionary<int, int>();

        #region Debug mode and last-order timer

        /// <summary>
        /// Reads the "RedeemDebugMode" local setting: in debug mode the last-order timer runs for a minute
        /// instead of an hour.
        /// </summary>
        public static void CheckDebugMode()
        {
            object value = Win32Utils.MiscUtils.GetLocalSettingValue(SettingDebugMode);
            bool debugMode;
            DebugMode = value is bool ? (bool)value : (value != null && bool.TryParse(value.ToString(), out debugMode) && debugMode);
            MiscUtils.WriteAccountDebugLog("Redeem debug mode: " + DebugMode, ClassName + ".CheckDebugMode");
        }

        /// <summary>
        /// Whether the next last-order call should refresh the automatic renewals first.
        /// </summary>
        public static Task<bool> GetAutoRenewFirstCallAsync()
        {
            lock (Locker)
            {
                return Task.FromResult(AutoRenewFirstCall);
            }
        }

        /// <summary>
        /// Set at sign-out (and by the last-order timer), so the next last-order call refreshes the renewals.
        /// </summary>
        public static void SetAutoRenewFirstCall(bool firstCall)
        {
            lock (Locker)
            {
                AutoRenewFirstCall = firstCall;
                if (firstCall && LastTimer != null)
                {
                    LastTimer.Dispose();
                    LastTimer = null;
                    LastTimerId++;
                }
            }
            MiscUtils.WriteAccountDebugLog("AutoRenewFirstCall = " + firstCall, ClassName + ".SetAutoRenewFirstCall");
        }

        /// <summary>
        /// Called after each answered last-order call: the following calls use the plain last order until
        /// the timer runs out, then the renewals are refreshed again.
        /// </summary>
        public static void StartLastTimer()
        {
            TimeSpan interval = DebugMode ? LastTimerIntervalDebug : LastTimerInterval;
            lock (Locker)
            {
                AutoRenewFirstCall = false;
                if (LastTimer != null)
                {
                    LastTimer.Dispose();
                }
                LastTimerId++;
                LastTimer = new Timer(LastTimer_Elapsed, LastTimerId, interval, Timeout.InfiniteTimeSpan);
            }
            MiscUtils.WriteAccountDebugLog("Last timer started: " + interval, ClassName + ".StartLastTimer");
        }

        /// <summary>
        /// state is the id the timer was started with: a timer replaced or stopped meanwhile does nothing.
        /// </summary>
        private static void LastTimer_Elapsed(object state)
        {
            lock (Locker)
            {
                if ((int)state != LastTimerId)
                {
                    return;
                }
            }
            SetAutoRenewFirstCall(true);
        }

        #endregion Debug mode and last-order timer

        #region Token and coupon query

        /// <summary>
        /// The account's redeem token, kept for half an hour per account and ticket. Empty when the service
        /// does not give one (the failure is logged).
        /// </summary>
        public static async Task<string> GetToken(string cusid, string ticket)
        {
            lock (Locker)
            {
                if (!string.IsNullOrEmpty(Token) && TokenCusId == cusid && TokenTicket == ticket && DateTime.UtcNow < TokenExpire)
                {
                    return Token;
                }
            }

            try
            {
                string token = await Win32Utils.ApiUtils.RedeemToken(cusid, ticket);
                lock (Locker)
                {
                    TokenCusId = cusid;
                    TokenTicket = ticket;
                    Token = token ?? string.Empty;
                    TokenExpire = DateTime.UtcNow + TokenLifetime;
                    return Token;
                }
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "Get redeem token", ClassName + ".GetToken");
                return string.Empty;
            }
        }

        /// <summary>
        /// The coupons of the products for one app (project): one entry per coupon with SN, Model, SkuName,
        /// EffectiveDate, UsagePeriod and UsedRedeem. Each array of skus is one query of at most 20
        /// products ({SN, Model, WarrantyDate}). The answer is kept for the account until
        /// SetTaskSetRedeemQueryArrayInvalid; each call gets its own copy.
        /// </summary>
        public static async Task<JArray> RedeemQuery(string cusid, string token, int project, List<JArray> skus)
        {
            int generation;
            lock (Locker)
            {
                KeyValuePair<string, JArray> cached;
                if (RedeemQueryArrays.TryGetValue(project, out cached) && cached.Key == cusid)
                {
                    MiscUtils.WriteAccountDebugLog("Use kept coupons of project " + project, ClassName + ".RedeemQuery");
                    return (JArray)cached.Value.DeepClone();
                }
                RedeemQueryGenerations.TryGetValue(project, out generation);
            }

            JArray redeems = new JArray();
            foreach (JArray sku in skus)
            {
                if (sku == null || sku.Count == 0)
                {
                    continue;
                }
                JArray answer = await Win32Utils.ApiUtils.RedeemQuery(cusid, token, project, sku);
                if (answer != null)
                {
                    foreach (JToken redeem in answer)
                    {
                        redeems.Add(redeem);
                    }
                }
            }
            MiscUtils.WriteAccountDebugLog(redeems.Count + " coupons of project " + project, ClassName + ".RedeemQuery");

            lock (Locker)
            {
                int currentGeneration;
                RedeemQueryGenerations.TryGetValue(project, out currentGeneration);
                if (currentGeneration == generation)
                {
                    RedeemQueryArrays[project] = new KeyValuePair<string, JArray>(cusid, (JArray)redeems.DeepClone());
                }
            }
            return redeems;
        }

        /// <summary>
        /// Drops the kept coupons of one project, or of every project for -1 (the products or the account
        /// changed).
        /// </summary>
        public static void SetTaskSetRedeemQueryArrayInvalid(int project = -1)
        {
            lock (Locker)
            {
                HashSet<int> projects = new HashSet<int>();
                if (project == -1)
                {
                    projects.UnionWith(CouponAppDictionary.Keys);
                    projects.UnionWith(RedeemQueryArrays.Keys);
                }
                else
                {
                    projects.Add(project);
                }

                foreach (int item in projects)
                {
                    RedeemQueryArrays.Remove(item);
                    int generation;
                    RedeemQueryGenerations.TryGetValue(item, out generation);
                    RedeemQueryGenerations[item] = generation + 1;
                }
            }
            MiscUtils.WriteAccountDebugLog("Kept coupons dropped: " + project, ClassName + ".SetTaskSetRedeemQueryArrayInvalid");
        }

        public static Task SetTaskSetRedeemQueryArrayInvalidAsync(int project)
        {
            SetTaskSetRedeemQueryArrayInvalid(project);
            return Task.CompletedTask;
        }

        #endregion Token and coupon query

        #region Last order receipt

        /// <summary>
        /// Receipt id of the app's last order as last seen on this machine, empty if none.
        /// </summary>
        public static string GetLastOrderReceiptId(int project)
        {
            object value = Win32Utils.MiscUtils.GetLocalSettingValue(SettingLastOrderReceiptId + project);
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Keeps the receipt id of the app's last order. A new one means a new order, which may have used
        /// one of the kept coupons, so the app's kept coupons are dropped.
        /// </summary>
        public static Task SetLastOrderReceiptIdAsync(int project, string receiptId)
        {
            return Task.Run(() =>
            {
                string newReceiptId = receiptId ?? string.Empty;
                if (newReceiptId != GetLastOrderReceiptId(project))
                {
                    SetTaskSetRedeemQueryArrayInvalid(project);
                }
                Win32Utils.MiscUtils.SetLocalSettingValue(SettingLastOrderReceiptId + project, newReceiptId);
            });
        }

        #endregion Last order receipt

        #region Dates

        /// <summary>
        /// A service date (milliseconds since 1970, UTC) as a local date string; empty when it is none.
        /// </summary>
        public static string ConvertMillisecondToDateString(string milliseconds)
        {
            long value;
            if (string.IsNullOrWhiteSpace(milliseconds) || !long.TryParse(milliseconds.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return string.Empty;
            }

            try
            {
                return GetDateString(DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, milliseconds, ClassName + ".ConvertMillisecondToDateString");
                return string.Empty;
            }
        }

        /// <summary>
        /// The date as the coupon texts show it: yyyy/MM/dd.
        /// </summary>
        public static string GetDateString(DateTime date)
        {
            return date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        #endregion Dates
    }
}
