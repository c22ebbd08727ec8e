using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Api;
using BriveriaApi.Api.MemberCenter;
using BriveriaApi.Api.WarrantyExtend;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// The extended warranty (with the root's GetDeviceWarrantyEnd / GetDeviceSnById) below ExtendedWarrantyPageV3
    /// and the root: ExtendedWarrantyUtilsV4 and WepPayerItem called as the page calls them, over the store's product
    /// list. Each test has its own store folder. ExtendedWarrantyV4Model cannot be loaded here (its Visibility fields
    /// need PresentationCore, which the net10.0 runtime lacks).
    /// </summary>
    [Collection("Store")]
    public class WarrantyTests
    {
        private const string BookSn = "R1NRCX00A123456";        // US note book, contract ADP-12, plans EW-NB-12 / EW-NB-24
        private const string Book16Sn = "R2NRDE00B654321";      // DE note book, plan EW-NB-DE-12
        private const string RefurbishedSn = "R0NRDE00C000777"; // refurbished to Book16Sn
        private const string BoardSn = "MB7A0C1234567890";      // motherboard on its own
        private const string DeskBoardSn = "MB7B0D2468101214";  // motherboard, component of DeskSn
        private const string DeskSn = "D7NRTW00E246810";
        private const string UnknownSn = "ZZ0000000000000";

        public WarrantyTests()
        {
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, Path.Combine(Path.GetTempPath(), "warranty-tests-" + Guid.NewGuid().ToString("N")));
        }

        // LoadWarranty of ExtendedWarrantyPageV3
        private static Task<ExtendedWarrantyItem1> Status(string sn)
        {
            return ExtendedWarrantyUtilsV4.GetExtendedWarrantyStatus(sn, "Premium Care - ", "Standard");
        }

        // CreatePayerItem and CreateMemberInfo of ExtendedWarrantyPageV3
        private static JObject BuyerInfo(string address, string state)
        {
            return new JObject
            {
                { "Account", "ann@mail.example" }, { "FirstName", "Ann" }, { "LastName", "Buyer" }, { "Address", address },
                { "State", state }, { "City", "Sacramento" }, { "Zipcode", "95814" }, { "Phone", "5550100" },
                { "Country", "United States" }, { "CusId", "cus-ann" }
            };
        }

        private static Dictionary<string, string> MemberInfo(WepPayerItem payer)
        {
            return new Dictionary<string, string>
            {
                { "Address", payer.Address1 + payer.Address2 }, { "City", payer.City }, { "State", payer.State }, { "Zipcode", payer.ZipCode },
                { "MemberCountry", payer.MemberCountry }, { "MemberCountryCode", payer.MemberCountryLang3 }, { "LanguageCode", payer.LangCode },
                { "EmailId", "ann@mail.example" }, { "ShipToName", payer.BuyerFullName }, { "BillToName", payer.PayerFullName },
                { "Country", payer.Country }, { "VATCompany", string.Empty }, { "VATNumber", string.Empty }, { "CusId", payer.CusId }
            };
        }

        private static ExtendedWarrantyPaymentItem PaymentItem(BriveriaProductObject product)
        {
            return new ExtendedWarrantyPaymentItem
            {
                PRODUCT_ID = product.ProductId, PRODUCT_DESC = product.ProductDesc, CURRENCY = product.Currency,
                PRICE = product.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                DISCOUNTEDPX = product.DiscountedPX.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        private static Task<List<GetBriveriaOrderHistoryResponseObject>> Orders(string sn, string cusid)
        {
            return ApiUtility.GetResults<List<GetBriveriaOrderHistoryResponseObject>>(
                new GetBriveriaOrderHistorySegment(new GetBriveriaOrderHistoryRequestObject { SerialNumber = sn, CustId = cusid }));
        }

        [Fact]
        public async Task StatusHoldsTheWarrantyEndTheWepDataAndTheContracts()
        {
            ExtendedWarrantyItem1 item = await Status(BookSn);

            Assert.Equal("2028/05/31", item.warrantyEndDate);
            Assert.Equal(new[] { BookSn, "NB", "US", "US", "BX1402CVA" }, new[] { item.sn, item.productLine, item.shipoutCountry, item.revenueCountry, item.model });
            ExtendedWarrantyItem1.ContractItem contract = Assert.Single(item.ContractList);
            Assert.Equal("ADP-12", contract.InternalId);
            Assert.Equal("Premium Care - Accidental Damage Protection 1 year", contract.Name);
            Assert.Equal("2028/05/31", contract.WarrantyEndDate);
            Assert.Equal(new[] { contract.Name }, item.ContractNameList);
        }

        [Fact]
        public async Task StatusFoldsRepeatedContractsNamesUnnamedOnesAndDropsTheEndDateRemark()
        {
            JObject products = LocalStore.Load("products");
            JObject book = products.Value<JArray>("products").OfType<JObject>().Single(p => p.Value<string>("serial") == BookSn);
            book["warrantyEnd"] = "2028/05/31 (on site)";
            book["extWarranties"] = new JArray
            {
                new JObject { { "servicePackageName", "PC-24 " }, { "certificatePackageName", "Pick-up<br/>Battery" }, { "extWarrantyEnd", "2029/05/31" } },
                new JObject { { "servicePackageName", "PC-24" }, { "certificatePackageName", "Pick-up<br/>Battery" }, { "extWarrantyEnd", "2029/05/31" } },
                new JObject { { "servicePackageName", "OS-12" }, { "certificatePackageName", "null" }, { "extWarrantyEnd", "2028/11/30" } }
            };
            LocalStore.Save("products", products);

            ExtendedWarrantyItem1 item = await Status(BookSn);

            Assert.Equal("2028/05/31", item.warrantyEndDate);
            Assert.Equal(new[] { "PC-24", "OS-12" }, item.ContractList.Select(c => c.InternalId));
            Assert.Equal(new[] { "Premium Care - Pick-up, Battery", "Premium Care - Standard" }, item.ContractNameList);
        }

        [Fact]
        public async Task StatusOfASerialNumberNoServiceKnowsIsEmpty()
        {
            ExtendedWarrantyItem1 unknown = await Status(UnknownSn);
            ExtendedWarrantyItem1 none = await Status(" ");

            Assert.All(new[] { unknown, none }, item =>
            {
                Assert.Equal(string.Empty, item.warrantyEndDate);
                Assert.Equal(string.Empty, item.productLine);
                Assert.Empty(item.ContractList);
            });
        }

        [Fact]
        public async Task AServiceLookUpFollowsTheOtherListToTheSerialNumberInUse()
        {
            // refurbished: the warranty is the one of the new serial number
            ExtendedWarrantyItem1 item = await Status(RefurbishedSn);
            Assert.Equal(Book16Sn, item.sn);
            Assert.Equal("DE", item.shipoutCountry);
            Assert.Equal(Book16Sn, (await ExtendedWarrantyUtilsV4.GetProductServiceByS4(RefurbishedSn)).Key);

            // GetDeviceSnById (the root's command): a board gives the serial number of the system it sits in
            Assert.Equal(DeskSn, await ExtendedWarrantyUtilsV4.GetDeviceSnById("MB", DeskBoardSn));
            Assert.Equal(BoardSn, await ExtendedWarrantyUtilsV4.GetDeviceSnById("MB", BoardSn));
            await Assert.ThrowsAsync<IncorrectResponseStatusException>(() => ExtendedWarrantyUtilsV4.GetDeviceSnById("NB", BookSn));
            await Assert.ThrowsAsync<IncorrectResponseStatusException>(() => ExtendedWarrantyUtilsV4.GetDeviceSnById("MB", UnknownSn));
        }

        [Fact]
        public async Task PlansArePricedForTheProductLineInTheShipoutCountryAndAPromotionCodeLowersThoseThatTakeIt()
        {
            ExtendedWarrantyItem1 book = await Status(BookSn);

            GetBriveriaProductFromMMResponseObject plain = await ExtendedWarrantyUtilsV4.GetPaymentList(book, string.Empty);
            Assert.Equal(new[] { "EW-NB-12:USD:79:79", "EW-NB-24:USD:139:139" }, plain.Products.Select(p => $"{p.ProductId}:{p.Currency}:{p.Price}:{p.DiscountedPX}"));
            Assert.Equal(string.Empty, plain.PromoMsg);

            GetBriveriaProductFromMMResponseObject promoted = await ExtendedWarrantyUtilsV4.GetPaymentList(book, "care24");
            Assert.Equal(new[] { 79.0, 111.2 }, promoted.Products.Select(p => p.DiscountedPX));
            Assert.Equal(string.Empty, promoted.PromoMsg);

            GetBriveriaProductFromMMResponseObject refused = await ExtendedWarrantyUtilsV4.GetPaymentList(book, "NOPE");
            Assert.Equal(new[] { 79.0, 139.0 }, refused.Products.Select(p => p.DiscountedPX));
            Assert.NotEqual(string.Empty, refused.PromoMsg);

            Assert.Equal(new[] { "EW-NB-DE-12:EUR:69" }, (await ExtendedWarrantyUtilsV4.GetPaymentList(await Status(Book16Sn), string.Empty)).Products
                .Select(p => $"{p.ProductId}:{p.Currency}:{p.DiscountedPX}"));
            Assert.Empty((await ExtendedWarrantyUtilsV4.GetPaymentList(await Status(BoardSn), string.Empty)).Products);
        }

        [Fact]
        public async Task TaxFollowsTheShipToStateOfTheShipoutCountry()
        {
            ProductInfoItem product = new ProductInfoItem { SerialNo = BookSn };
            ExtendedWarrantyItem1 book = await Status(BookSn);
            BriveriaProductObject plan = (await ExtendedWarrantyUtilsV4.GetPaymentList(book, string.Empty)).Products[0];
            WepPayerItem payer = WepPayerItem.Create(product, book, PaymentItem(plan), BuyerInfo("1 Main St", "NY"), "Pat", "Payer", string.Empty);

            GetAvalaraTaxResponseObject newYork = await ExtendedWarrantyUtilsV4.GetAvalaraTax(product, book, plan, MemberInfo(payer), "Pat", "Payer", string.Empty);
            Assert.Equal(4.0, newYork.TaxP);
            Assert.Equal(3.16, newYork.TaxAMT);
            Assert.StartsWith(BookSn + "_", newYork.RefOrderNo);
            Assert.EndsWith("_WINDOWS", newYork.RefOrderNo);

            payer.State = "TX";
            Assert.Equal(0, (await ExtendedWarrantyUtilsV4.GetAvalaraTax(product, book, plan, MemberInfo(payer), "Pat", "Payer", string.Empty)).TaxAMT);
        }

        [Fact]
        public async Task PaymentRecordsAnUnpaidOrderWhoseAddressIsOnThisMachineAndTheNextVisitFindsIt()
        {
            ProductInfoItem product = new ProductInfoItem { SerialNo = BookSn };
            ExtendedWarrantyItem1 book = await Status(BookSn);
            BriveriaProductObject plan = (await ExtendedWarrantyUtilsV4.GetPaymentList(book, "CARE10")).Products[1];
            string address = "1234 Long Street Name That Goes On, Building 5, Floor 6, Suite 789";
            WepPayerItem payer = WepPayerItem.Create(product, book, PaymentItem(plan), BuyerInfo(address, "CA"), "Pat", "Payer", "CARE10");
            GetAvalaraTaxResponseObject tax = await ExtendedWarrantyUtilsV4.GetAvalaraTax(product, book, plan, MemberInfo(payer), "Pat", "Payer", payer.PromoteCode);
            GetBriveriaProductFromMMRequestObject request = new GetBriveriaProductFromMMRequestObject(payer.Type, payer.WarrantyPeriod, payer.Model,
                payer.PurchaseCountry, book.revenueCountry, payer.PromoteCode, book.categoryType, book.segment, payer.Serial_no, true);

            string url = await ExtendedWarrantyUtilsV4.GetPaymentUrl(request, plan, MemberInfo(payer), tax);

            Uri paymentAddress = new Uri(url);
            Assert.True(paymentAddress.IsFile);
            Assert.True(File.Exists(paymentAddress.LocalPath));
            Assert.Empty(await Orders(BookSn, "cus-bob"));
            GetBriveriaOrderHistoryResponseObject order = Assert.Single(await Orders(BookSn, "cus-ann"));
            Assert.Equal("Unpaid", order.OrderStatus);
            Assert.Equal(url, order.PaymentUrl);
            Assert.Equal(tax.RefOrderNo, order.BriveriaRefOrderNo);
            Assert.Equal("Extended warranty, 2 more years", order.ProductDesc);
            Assert.Equal(Math.Round(125.1 + tax.TaxAMT, 2), order.TotalPrice);
            Assert.Equal(new[] { "Ann Buyer", "Pat Payer", "CA", "95814" }, new[] { order.ShipToName, order.BillToName, order.State, order.ZipCode });
            Assert.Equal(address, order.Address1 + order.Address2);
            Assert.Equal(50, order.Address1.Length);
            Assert.Equal("CARE10", LocalStore.Load("orders").Value<JObject>(order.BriveriaRefOrderNo).Value<string>("PromoCode"));

            // outside North America and India the order carries no address, and without a tax answer it makes its own number
            ExtendedWarrantyItem1 book16 = await Status(Book16Sn);
            BriveriaProductObject plan16 = (await ExtendedWarrantyUtilsV4.GetPaymentList(book16, string.Empty)).Products[0];
            WepPayerItem payer16 = WepPayerItem.Create(new ProductInfoItem { SerialNo = Book16Sn }, book16, PaymentItem(plan16), BuyerInfo(address, "BY"), "Pat", "Payer", string.Empty);
            await ExtendedWarrantyUtilsV4.GetPaymentUrl(new GetBriveriaProductFromMMRequestObject(payer16.Type, payer16.WarrantyPeriod, payer16.Model,
                payer16.PurchaseCountry, book16.revenueCountry, string.Empty, book16.categoryType, book16.segment, payer16.Serial_no, true), plan16, MemberInfo(payer16), null);
            GetBriveriaOrderHistoryResponseObject order16 = Assert.Single(await Orders(Book16Sn, "cus-ann"));
            Assert.Equal(new[] { string.Empty, string.Empty, string.Empty }, new[] { order16.Address1, order16.State, order16.ZipCode });
            Assert.StartsWith(Book16Sn + "_", order16.BriveriaRefOrderNo);
            Assert.Equal(69.0, order16.TotalPrice);
        }

        [Fact]
        public async Task PayerItemTakesTheSignedInMembersCountryTheRegionsLanguageAndThePayersName()
        {
            BriveriaSsoLoginManager.GetInstance().Login("ann@mail.example");
            ExtendedWarrantyItem1 book = await Status(BookSn);
            BriveriaProductObject plan = (await ExtendedWarrantyUtilsV4.GetPaymentList(book, "CARE10")).Products[0];

            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            WepPayerItem payer;
            try
            {
                payer = WepPayerItem.Create(new ProductInfoItem { SerialNo = BookSn }, book, PaymentItem(plan), BuyerInfo("1 Main St", "CA"), "Pat", "Payer", "CARE10");
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal("USA", payer.MemberCountryLang3);
            Assert.Equal("United States", payer.MemberCountry);
            Assert.Equal("en-us", payer.LangCode);
            Assert.Equal(new[] { "Ann Buyer", "Pat Payer" }, new[] { payer.BuyerFullName, payer.PayerFullName });
            Assert.Equal(new[] { "NB", "24", "BX1402CVA", "US" }, new[] { payer.Type, payer.WarrantyPeriod, payer.Model, payer.PurchaseCountry });
            Assert.Equal(new[] { "79.00", "71.10", "CARE10", "EW-NB-12" }, new[] { payer.Price, payer.DiscountedPrice, payer.PromoteCode, payer.ProductId });
            Assert.Equal(new[] { "1 Main St", string.Empty }, new[] { payer.Address1, payer.Address2 });
            Assert.StartsWith(BookSn + "_", payer.OrderNo);
            Assert.Matches(@"^\d\d/\d\d/\d{4}$", payer.RequestDate);
        }
    }
}
