using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// The coupon list and the Adobe offer below their WPF screens: RedeemUtils, RedeemItem and
    /// AdobeUtils against the stand-in services. Each test has its own store folder and its own signed-in account.
    /// </summary>
    [Collection("Store")]
    public class RedeemTests
    {
        private const int GlideX = 1;
        private const string ProSn = "R1NRCX00A123456";     // coupon GlideX_coupon_2_...
        private const string PlusSn = "R2NRDE00B654321";    // coupon GlideX_coupon_1_...
        private const string BoardSn = "MB7A0C1234567890";  // no coupon

        private readonly string m_CusId = Guid.NewGuid().ToString("N");
        private readonly string m_Ticket = Guid.NewGuid().ToString("N");
        private const string Mail = "ann@mail.example";

        public RedeemTests()
        {
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, Path.Combine(Path.GetTempPath(), "redeem-tests-" + Guid.NewGuid().ToString("N")));
            SignIn(m_CusId, m_Ticket);
        }

        private static void SignIn(string cusid, string ticket)
        {
            LocalStore.Update("sso", sso =>
            {
                sso["Current"] = cusid;
                if (!(sso["Accounts"] is JObject accounts))
                {
                    accounts = new JObject();
                    sso["Accounts"] = accounts;
                }
                accounts[cusid] = new JObject { { "CusId", cusid }, { "Account", cusid }, { "Ticket", ticket }, { "Profile", new JObject() } };
                return true;
            });
        }

        private static void Register(string cusid, params string[] serials)
        {
            LocalStore.Update("registrations", registrations =>
            {
                foreach (string serial in serials)
                {
                    registrations[serial] = new JObject { { "cus_id", cusid }, { "register_date", "2026/01/01" } };
                }
                return true;
            });
        }

        /// <summary>One query of the products, in the shape the redeem dialog sends them.</summary>
        private static JArray Skus(params string[] serials)
        {
            return new JArray(serials.Select(sn => new JObject { { "SN", sn }, { "Model", "" }, { "WarrantyDate", "" } }));
        }

        /// <summary>The item the redeem dialog makes of one answered coupon.</summary>
        private static RedeemItem ItemOf(JToken coupon)
        {
            RedeemItem item = new RedeemItem(coupon.Value<string>("SN"), coupon.Value<string>("Model"), coupon.Value<string>("SkuName"),
                coupon.Value<string>("EffectiveDate"), coupon.Value<string>("UsagePeriod"), "More Info", "http://www.vendor.example/");
            item.Redeemed = coupon.Value<bool>("UsedRedeem");
            return item;
        }

        private static string Milliseconds(DateTime utc)
        {
            return new DateTimeOffset(utc).ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
        }

        [Fact]
        public async Task CouponsOfTheAccountsProductsAreListedAppliedAndListedAgainAsUsedWithTheirDates()
        {
            Register(m_CusId, ProSn, PlusSn, BoardSn);
            string token = await RedeemUtils.GetToken(m_CusId, m_Ticket);
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Null(await Win32Utils.ApiUtils.RedeemRefreshAutoRenew("glidex", m_CusId, Mail, token, 4, ""));

            // two queries, as the dialog splits the products; the board has no coupon, the other device is not the account's
            JArray coupons = await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, new List<JArray> { Skus(ProSn, BoardSn), Skus(PlusSn, "R0NRDE00C000777") });
            Assert.Equal(new[] { ProSn, PlusSn }, coupons.Select(c => c.Value<string>("SN")));
            RedeemItem pro = ItemOf(coupons[0]);
            RedeemItem plus = ItemOf(coupons[1]);
            Assert.Equal(CouponType.CouponTypePro, pro.RedeemCouponType);
            Assert.Equal(CouponType.CouponTypePlus, plus.RedeemCouponType);
            Assert.False(pro.Redeemed);
            Assert.Equal(string.Empty, pro.RedeemValidity);

            JObject order = await Win32Utils.ApiUtils.RedeemApply(m_CusId, token, new JObject
            {
                { "SN", pro.SN }, { "SkuName", pro.RedeemSkuName }, { "Model", pro.Model }, { "Project", GlideX }, { "Email", Mail }, { "Region", "USA" }
            });
            // the dialog tells the running coupon by "<CusId>_<SN>"; the new last order drops the kept coupons of the app
            Assert.Equal(m_CusId + "_" + ProSn, order.Value<string>("OrderReceiptID"));
            await RedeemUtils.SetLastOrderReceiptIdAsync(GlideX, order.Value<string>("OrderReceiptID"));

            JArray again = await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, new List<JArray> { Skus(ProSn, BoardSn, PlusSn) });
            RedeemItem used = ItemOf(again.First(c => c.Value<string>("SN") == ProSn));
            Assert.True(used.Redeemed);
            Assert.Equal(order.Value<string>("EffectiveDate"), used.RedeemEffectiveDate);
            DateTime start = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(order.Value<string>("EffectiveDate"))).LocalDateTime;
            Assert.Equal(start.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " - " + start.AddDays(365).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
                used.RedeemValidity);
            Assert.False(ItemOf(again.First(c => c.Value<string>("SN") == PlusSn)).Redeemed);

            // a coupon removed from the list before is recognised in the next answer
            Assert.True(pro.IsSameRedeem(used));
            Assert.False(plus.IsSameRedeem(used));
            Assert.False(new RedeemItem("Empty", "http://www.vendor.example/").IsSameRedeem(used));
        }

        [Fact]
        public async Task KeptCouponsServeTheSameAccountUntilTheProductsOrTheLastOrderChange()
        {
            Register(m_CusId, ProSn);
            string token = await RedeemUtils.GetToken(m_CusId, m_Ticket);
            List<JArray> skus = new List<JArray> { Skus(ProSn, PlusSn) };
            Assert.Single(await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, skus));

            Register(m_CusId, PlusSn);
            Assert.Single(await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, skus));
            await RedeemUtils.SetLastOrderReceiptIdAsync(GlideX, string.Empty);  // no order, as before: still kept
            Assert.Single(await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, skus));
            await RedeemUtils.SetLastOrderReceiptIdAsync(GlideX, "order-2");
            Assert.Equal(2, (await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, skus)).Count);

            Register(m_CusId, BoardSn);
            await RedeemUtils.SetTaskSetRedeemQueryArrayInvalidAsync(-1);       // as after a device registration
            Assert.Equal(2, (await RedeemUtils.RedeemQuery(m_CusId, token, GlideX, new List<JArray> { Skus(ProSn, PlusSn, BoardSn) })).Count);

            // another account is not served this account's coupons
            string other = Guid.NewGuid().ToString("N");
            string otherTicket = Guid.NewGuid().ToString("N");
            SignIn(other, otherTicket);
            string otherToken = await RedeemUtils.GetToken(other, otherTicket);
            Assert.Empty(await RedeemUtils.RedeemQuery(other, otherToken, GlideX, skus));
        }

        [Fact]
        public async Task ARunningPaidSubscriptionIsTheLastOrderThatRefusesCouponsUntilItExpires()
        {
            Register(m_CusId, ProSn);
            // a paid subscription, set by the test only
            LocalStore.Save("redeems", new JObject
            {
                { m_CusId, new JArray(new JObject
                    {
                        { "OrderReceiptID", "PAID-1" }, { "App", "GlideX" }, { "PaymentPlatform", (int)RedeemUtils.OrderPaymentPlatform.PcfAddon },
                        { "EffectiveDate", Milliseconds(DateTime.UtcNow.AddDays(-30)) }, { "ExpireDate", Milliseconds(DateTime.UtcNow.AddDays(300)) }
                    })
                }
            });
            string token = await RedeemUtils.GetToken(m_CusId, m_Ticket);
            JObject apply = new JObject { { "SN", ProSn }, { "SkuName", "GlideX_coupon_2_Pro_1year" }, { "Model", "BX1402CVA" }, { "Project", GlideX }, { "Email", Mail }, { "Region", "USA" } };

            // what the dialog reads before it offers the activation: a running add-on order refuses it
            JObject last = await Win32Utils.ApiUtils.RedeemRefreshAutoRenew("glidex", m_CusId, Mail, token, 4, "");
            Assert.Equal((int)RedeemUtils.OrderPaymentPlatform.PcfAddon, last.Value<int>("PaymentPlatform"));
            Assert.Equal((int)RedeemUtils.OrderState.Active, last.Value<int>("CurrentState"));
            Assert.Equal("SUBSCRIPTION_ACTIVE", (await Assert.ThrowsAsync<IncorrectResponseStatusException>(() => Win32Utils.ApiUtils.RedeemApply(m_CusId, token, apply))).StatusCode);

            LocalStore.Update("redeems", redeems => redeems[m_CusId][0]["ExpireDate"] = Milliseconds(DateTime.UtcNow.AddDays(-1)));
            last = await Win32Utils.ApiUtils.RedeemLast("glidex", m_CusId, Mail, token);
            Assert.Equal((int)RedeemUtils.OrderState.Expiration, last.Value<int>("CurrentState"));
            Assert.Equal(m_CusId + "_" + ProSn, (await Win32Utils.ApiUtils.RedeemApply(m_CusId, token, apply)).Value<string>("OrderReceiptID"));
        }

        [Fact]
        public async Task ATokenNeedsTheAccountsCurrentTicket()
        {
            Assert.Equal(string.Empty, await RedeemUtils.GetToken(m_CusId, "not-the-ticket"));
            Assert.Equal(string.Empty, await RedeemUtils.GetToken(Guid.NewGuid().ToString("N"), m_Ticket));

            string token = await RedeemUtils.GetToken(m_CusId, m_Ticket);
            SignIn(m_CusId, Guid.NewGuid().ToString("N"));  // signed in again elsewhere: the old ticket's token is void
            await Assert.ThrowsAsync<IncorrectResponseStatusException>(() =>
                RedeemUtils.RedeemQuery(m_CusId, token, GlideX, new List<JArray> { Skus(ProSn) }));
        }

        [Fact]
        public void DatesAreYearMonthDayInEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
                // 2024-03-15 12:00 UTC
                Assert.Equal("2024/03/15", RedeemUtils.ConvertMillisecondToDateString("1710504000000"));
                Assert.Equal("2024/03/15", RedeemUtils.GetDateString(new DateTime(2024, 3, 15)));
                Assert.Equal(string.Empty, RedeemUtils.ConvertMillisecondToDateString(""));
                Assert.Equal(string.Empty, RedeemUtils.ConvertMillisecondToDateString(null));
                Assert.Equal(string.Empty, RedeemUtils.ConvertMillisecondToDateString("not a date"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task TheAdobeOfferOfADeviceRegisteredToTheAccountIsAPageInTheStore()
        {
            Register(m_CusId, ProSn);
            string url = await AdobeUtils.GetRedemptionUrlEventSite("qualified-data", ProSn, "US", m_CusId, Mail);

            Uri uri = new Uri(url);
            Assert.True(uri.IsFile);
            Assert.StartsWith(Path.GetFullPath(LocalStore.Folder), Path.GetFullPath(uri.LocalPath));
            Assert.Contains(ProSn, File.ReadAllText(uri.LocalPath));
            Assert.Equal(url, await AdobeUtils.GetRedemptionUrlEventSite("qualified-data", ProSn, "US", m_CusId, Mail));
        }

        [Fact]
        public async Task NoAdobeOfferWithoutQualificationOrForAnotherAccountsDevice()
        {
            Register(m_CusId, ProSn);
            Assert.Equal(string.Empty, await AdobeUtils.GetRedemptionUrlEventSite("", ProSn, "US", m_CusId, Mail));
            Assert.Equal(string.Empty, await AdobeUtils.GetRedemptionUrlEventSite("qualified-data", ProSn, "US", Guid.NewGuid().ToString("N"), Mail));
            Assert.Equal(string.Empty, await AdobeUtils.GetRedemptionUrlEventSite("qualified-data", "UNKNOWN0000000", "US", m_CusId, Mail));

            // redeemed by this account, the device then registered to another: the offer is spent
            Assert.NotEqual(string.Empty, await AdobeUtils.GetRedemptionUrlEventSite("qualified-data", ProSn, "US", m_CusId, Mail));
            string other = Guid.NewGuid().ToString("N");
            Register(other, ProSn);
            Assert.Equal(string.Empty, await AdobeUtils.GetRedemptionUrlEventSite("qualified-data", ProSn, "US", other, "bob@mail.example"));
        }
    }
}
