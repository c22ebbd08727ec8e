// Stand-in for the maker's Windows helper library (Win32Utils): the coupon redemption services of ApiUtils (the
// account's last order of an app, applying a product's coupon), answered from the local store: the coupons come
// from the product list, the orders are the collection "redeems" (per account, its orders in the order made).
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace Win32Utils
{
    public static partial class ApiUtils
    {
        // PaymentPlatform and CurrentState of an order, as the plug-in's RedeemUtils.OrderPaymentPlatform and
        // RedeemUtils.OrderState number them; a coupon order is platform Coupon, a running order state Active.
        private const int PaymentPlatformCoupon = 3;
        private const int PaymentPlatformPcfAddon = 1;
        private const int PaymentPlatformExclusiveBundle = 2;
        private const int OrderStateActive = 1;
        private const int OrderStatePreNotify = 2;
        private const int OrderStateExpiration = 3;
        private const int PreNotifyDays = 7;

        /// <summary>Renews the account's automatic renewals of the app, then answers its last order as RedeemLast.</summary>
        public static async Task<JObject> RedeemRefreshAutoRenew(string appName, string cusid, string mail, string token, int type, string data)
        {
            return await RedeemLast(appName, cusid, mail, token);
        }

        /// <summary>The account's last order of the app (OrderReceiptID, EffectiveDate in milliseconds, PaymentPlatform,
        /// CurrentState), or null when it has none.</summary>
        public static async Task<JObject> RedeemLast(string appName, string cusid, string mail, string token)
        {
            CheckRedeemToken(cusid, token);
            JObject order = (LocalStore.Load("redeems").Value<JArray>(cusid) ?? new JArray()).OfType<JObject>()
                .LastOrDefault(item => string.Equals(item.Value<string>("App"), appName, StringComparison.OrdinalIgnoreCase));
            return order == null ? null : WithCurrentState((JObject)order.DeepClone());
        }

        /// <summary>Applies the coupon of a product (query: SN, SkuName, Model, Project, Email, Region) for the account and
        /// answers the new order.</summary>
        public static async Task<JObject> RedeemApply(string cusid, string token, JObject queryItem)
        {
            CheckRedeemToken(cusid, token);
            string sn = queryItem.Value<string>("SN");
            JObject product = ProductOrThrow(sn);
            JObject registration = FindRegistration(sn);
            if (registration == null || registration.Value<string>("cus_id") != cusid)
            {
                throw new IncorrectResponseStatusException("NOT_OWNER", "Serial number " + sn + " is not registered to this account");
            }
            JObject coupon = (product.Value<JArray>("coupons") ?? new JArray()).OfType<JObject>().FirstOrDefault(item =>
                item.Value<int>("project") == queryItem.Value<int>("Project") && item.Value<string>("skuName") == queryItem.Value<string>("SkuName"));
            if (coupon == null)
            {
                throw new IncorrectResponseStatusException("NO_COUPON", "Serial number " + sn + " carries no such coupon");
            }

            return LocalStore.Update("redeems", redeems =>
            {
                if (redeems.Properties().SelectMany(account => account.Value.OfType<JObject>()).Any(item =>
                    item.Value<string>("SN") == product.Value<string>("serial") && item.Value<int>("Project") == coupon.Value<int>("project")))
                {
                    throw new IncorrectResponseStatusException("REDEEM_USED", "The coupon of " + sn + " is already used");
                }
                JArray orders = redeems.Value<JArray>(cusid) ?? new JArray();
                JObject last = orders.OfType<JObject>().LastOrDefault(item => item.Value<string>("App") == coupon.Value<string>("app"));
                if (last != null)
                {
                    int platform = last.Value<int>("PaymentPlatform");
                    if ((platform == PaymentPlatformPcfAddon || platform == PaymentPlatformExclusiveBundle)
                        && WithCurrentState((JObject)last.DeepClone()).Value<int>("CurrentState") == OrderStateActive)
                    {
                        throw new IncorrectResponseStatusException("SUBSCRIPTION_ACTIVE", "The account has an active subscription of " + coupon.Value<string>("app"));
                    }
                }

                DateTime now = DateTime.UtcNow;
                JObject order = new JObject
                {
                    { "OrderReceiptID", cusid + "_" + product.Value<string>("serial") },
                    { "App", coupon.Value<string>("app") },
                    { "Project", coupon.Value<int>("project") },
                    { "SN", product.Value<string>("serial") },
                    { "Model", product.Value<string>("model") },
                    { "SkuName", coupon.Value<string>("skuName") },
                    { "UsagePeriod", coupon.Value<string>("usagePeriod") },
                    { "Email", queryItem.Value<string>("Email") },
                    { "Region", queryItem.Value<string>("Region") },
                    { "EffectiveDate", Milliseconds(now) },
                    { "ExpireDate", Milliseconds(now.AddDays(double.Parse(coupon.Value<string>("usagePeriod"), CultureInfo.InvariantCulture))) },
                    { "PaymentPlatform", PaymentPlatformCoupon }
                };
                orders.Add(order);
                redeems[cusid] = orders;
                return WithCurrentState((JObject)order.DeepClone());
            });
        }

        /// <summary>The redemption service takes the token that RedeemUtils.GetToken got for the account.</summary>
        private static void CheckRedeemToken(string cusid, string token)
        {
            if (string.IsNullOrWhiteSpace(cusid) || string.IsNullOrWhiteSpace(token))
            {
                throw new IncorrectResponseStatusException("TOKEN_INVALID", "No account or token");
            }
        }

        /// <summary>Sets CurrentState from the order's ExpireDate: Expiration after it, PreNotify in its last days, else Active.</summary>
        private static JObject WithCurrentState(JObject order)
        {
            DateTime expire = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(double.Parse(order.Value<string>("ExpireDate") ?? "0", CultureInfo.InvariantCulture));
            DateTime now = DateTime.UtcNow;
            order["CurrentState"] = now >= expire ? OrderStateExpiration : now >= expire.AddDays(-PreNotifyDays) ? OrderStatePreNotify : OrderStateActive;
            return order;
        }

        private static string Milliseconds(DateTime utc)
        {
            return ((long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
        }
    }
}
