// Stand-in for the maker's Windows helper library (Win32Utils): the coupon redemption services of ApiUtils (the
// account's redeem token, the coupons of its products, the account's last order of an app, applying a product's
// coupon) and the Adobe offer's event site (a device's redemption address), answered from the local store: the
// coupons come from the product list, the orders are the collection "redeems" (per account, its orders in the order
// made), the tokens "redeemTokens" (per account: the sign-in ticket it was given for and the token), the Adobe
// redemptions "adobeRedemptions" (per serial number); a redemption's page is a file in the store folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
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

        /// <summary>The account's redeem token; the ticket must be the account's current sign-in ticket. The token stays
        /// the same for the same ticket.</summary>
        public static async Task<string> RedeemToken(string cusid, string ticket)
        {
            if (string.IsNullOrWhiteSpace(cusid) || string.IsNullOrWhiteSpace(ticket) || CurrentTicket(cusid) != ticket)
            {
                throw new IncorrectResponseStatusException("TICKET_INVALID", "The ticket is not the account's current one");
            }
            return LocalStore.Update("redeemTokens", tokens =>
            {
                JObject kept = tokens.Value<JObject>(cusid);
                if (kept == null || kept.Value<string>("Ticket") != ticket)
                {
                    kept = new JObject { { "Ticket", ticket }, { "Token", Guid.NewGuid().ToString("N") } };
                    tokens[cusid] = kept;
                }
                return kept.Value<string>("Token");
            });
        }

        /// <summary>The coupons of the app (project) on the products of one query (at most 20 of {SN, Model, WarrantyDate}):
        /// for each product of the list registered to the account, each of its coupons of the project with SN, Model,
        /// SkuName, UsagePeriod, UsedRedeem and, when used, the EffectiveDate of the order that used it.</summary>
        public static async Task<JArray> RedeemQuery(string cusid, string token, int project, JArray skus)
        {
            CheckRedeemToken(cusid, token);
            if (skus.Count > 20)
            {
                throw new IncorrectResponseStatusException("TOO_MANY_SN", "At most 20 serial numbers per query");
            }
            JObject[] orders = LocalStore.Load("redeems").Properties().SelectMany(account => account.Value.OfType<JObject>()).ToArray();
            JArray result = new JArray();
            foreach (JObject sku in skus.OfType<JObject>())
            {
                JObject product = FindProduct(sku.Value<string>("SN"));
                JObject registration = FindRegistration(sku.Value<string>("SN"));
                if (product == null || registration == null || registration.Value<string>("cus_id") != cusid)
                {
                    continue;
                }
                foreach (JObject coupon in (product.Value<JArray>("coupons") ?? new JArray()).OfType<JObject>().Where(item => item.Value<int>("project") == project))
                {
                    JObject used = orders.FirstOrDefault(item => item.Value<string>("SN") == product.Value<string>("serial") && item.Value<int>("Project") == project);
                    result.Add(new JObject
                    {
                        { "SN", product.Value<string>("serial") },
                        { "Model", product.Value<string>("model") },
                        { "SkuName", coupon.Value<string>("skuName") },
                        { "EffectiveDate", used == null ? string.Empty : used.Value<string>("EffectiveDate") },
                        { "UsagePeriod", coupon.Value<string>("usagePeriod") },
                        { "UsedRedeem", used != null }
                    });
                }
            }
            return result;
        }

        /// <summary>Answers the account's last order of the app, as RedeemLast: the store holds no automatic renewals to renew.</summary>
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

        /// <summary>The Adobe offer's event site: the redemption address of a device (request: Data, SN, ShipOutCountry, CusId,
        /// Email). The device must be in the product list and registered to the account, and the host's qualification data
        /// given; its first redemption is kept, and another account then gets none.</summary>
        public static async Task<string> AdobeRedemptionUrl(JObject request)
        {
            string cusid = request.Value<string>("CusId");
            JObject product = ProductOrThrow(request.Value<string>("SN"));
            string serial = product.Value<string>("serial");
            JObject registration = FindRegistration(serial);
            if (registration == null || registration.Value<string>("cus_id") != cusid)
            {
                throw new IncorrectResponseStatusException("NOT_OWNER", "Serial number " + serial + " is not registered to this account");
            }
            if (string.IsNullOrWhiteSpace(request.Value<string>("Data")))
            {
                throw new IncorrectResponseStatusException("NOT_QUALIFIED", "No qualification data");
            }

            JObject redemption = LocalStore.Update("adobeRedemptions", redemptions =>
            {
                JObject kept = redemptions.Value<JObject>(serial);
                if (kept == null)
                {
                    kept = new JObject
                    {
                        { "CusId", cusid },
                        { "Email", request.Value<string>("Email") },
                        { "ShipOutCountry", request.Value<string>("ShipOutCountry") },
                        { "Data", request.Value<string>("Data") },
                        { "Date", DateTime.UtcNow.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) }
                    };
                    redemptions[serial] = kept;
                }
                return (JObject)kept.DeepClone();
            });
            if (redemption.Value<string>("CusId") != cusid)
            {
                throw new IncorrectResponseStatusException("REDEEMED", "The offer of " + serial + " was redeemed by another account");
            }

            string folder = Path.Combine(LocalStore.Folder, "adobe");
            Directory.CreateDirectory(folder);
            string page = Path.Combine(folder, serial + ".html");
            File.WriteAllText(page, "<html><body><p>Adobe offer of " + WebUtility.HtmlEncode(product.Value<string>("model") + " " + serial)
                + " for " + WebUtility.HtmlEncode(redemption.Value<string>("Email")) + ", redeemed " + redemption.Value<string>("Date") + "</p></body></html>");
            return new Uri(page).AbsoluteUri;
        }

        /// <summary>The redemption service takes the token that RedeemToken gave for the account's current ticket.</summary>
        private static void CheckRedeemToken(string cusid, string token)
        {
            JObject kept = string.IsNullOrWhiteSpace(cusid) ? null : LocalStore.Load("redeemTokens").Value<JObject>(cusid);
            if (kept == null || string.IsNullOrWhiteSpace(token) || kept.Value<string>("Token") != token || kept.Value<string>("Ticket") != CurrentTicket(cusid))
            {
                throw new IncorrectResponseStatusException("TOKEN_INVALID", "The token is not the account's");
            }
        }

        /// <summary>The account's current sign-in ticket, as the sign-in stand-in keeps it (empty once signed out).</summary>
        private static string CurrentTicket(string cusid)
        {
            return LocalStore.Load("sso").Value<JObject>("Accounts")?.Value<JObject>(cusid)?.Value<string>("Ticket") ?? string.Empty;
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
