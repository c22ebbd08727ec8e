using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BriveriaApi.Api;
using BriveriaApi.Api.MyProduct;
using BriveriaApi.Api.ProductRegistration;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UserCenter.Tests
{
    /// <summary>
    /// Products and device registration below their WPF screens: the registration call as the
    /// root and RegisterDeviceDialogV3 make it, the product list item that RefreshProductTask makes of each owned
    /// product, and the model's device state. Each test has its own store folder.
    /// </summary>
    [Collection("Store")]
    public class ProductTests
    {
        private const string BookSn = "R1NRCX00A123456";     // note book, ADP part ACX12-0021G5NB, warranty end 2028/05/31
        private const string Book16Sn = "R2NRDE00B654321";   // note book without ADP
        private const string BoardSn = "MB7A0C1234567890";   // motherboard
        private const string UnknownSn = "ZZ0000000000000";  // in no product list

        private const string Ann = "cus-ann";
        private const string Bob = "cus-bob";

        public ProductTests()
        {
            Environment.SetEnvironmentVariable(LocalStore.FolderVariable, Path.Combine(Path.GetTempPath(), "product-tests-" + Guid.NewGuid().ToString("N")));
        }

        // _RegisterDevice and RegisterDeviceDialogV3._Register: the same call, then a switch on its code
        private static Task<int> Register(string sn, string cusid)
        {
            return ApiUtility.GetResults<int>(new RegisterProductApi(sn, cusid, Win32Utils.MiscUtils.GetUwpVersion()));
        }

        [Fact]
        public async Task RegistrationAnswersTheCodesTheRegisterSwitchReads()
        {
            Assert.Equal(1, await Register(BookSn, Ann));
            Assert.Equal(1, await Register(BoardSn, Ann));
            Assert.Equal(3, await Register(BookSn, Ann));
            Assert.Equal(2, await Register(BookSn, Bob));
            Assert.Equal(6, await Register(UnknownSn, Ann));
        }

        [Fact]
        public async Task TheModelTellsMyDeviceFromAnotherAccountsAndAnUnregisteredOne()
        {
            await Register(BookSn, Ann);
            await Register(BoardSn, Bob);
            UserCenterPluginModel model = UserCenterPluginModel.GetInstance();
            model.UserProfile = new JObject { { "CusId", Ann } };
            model.HasLogin = true;
            try
            {
                Assert.Equal(UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered, await model.CheckDeviceRegister(BookSn));
                Assert.Equal(UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther, await model.CheckDeviceRegister(BoardSn));
                Assert.Equal(UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered, await model.CheckDeviceRegister(Book16Sn));
                Assert.Equal(UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown, await model.CheckDeviceRegister(UnknownSn));
                Assert.True(model.IsMyDevice(BookSn, Ann));
                Assert.False(model.IsMyDevice(BoardSn, Bob));

                model.HasLogin = false;
                Assert.Equal(UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredGeneral, await model.CheckDeviceRegister(BookSn));
            }
            finally
            {
                model.HasLogin = false;
                model.UserProfile = new JObject();
            }
        }

        [Fact]
        public async Task OwnedProductsBecomeItemsWithWarrantyAdpAndAnImageAddressThatLoads()
        {
            await Register(BookSn, Ann);
            await Register(Book16Sn, Ann);
            await Register(BoardSn, Bob);

            // RefreshProductTask: GetOwnershipOnly, then one ProductInfoItem (its constructor runs GetMoreInfo) per product
            JArray owned = await ApiUtility.GetResults<JArray>(new GetOwnershipOnly(Ann));
            ProductInfoItem[] items = owned.Select(product => new ProductInfoItem((JObject)product)).ToArray();

            Assert.Equal(new[] { BookSn, Book16Sn }, items.Select(item => item.SerialNo).OrderBy(sn => sn));
            ProductInfoItem book = items.Single(item => item.SerialNo == BookSn);
            Assert.Equal("2028/05/31", book.WarrantyEndDate);
            Assert.Equal("NoteBook", book.Type);
            Assert.Equal("Briveria Book 14", book.ProductMarketName);
            Assert.False(string.IsNullOrEmpty(book.RegisterDate));
            Assert.True(book.AdpEnabled);
            Assert.False(items.Single(item => item.SerialNo == Book16Sn).AdpEnabled);

            // RefreshProductImageAsync downloads the image from the address the item keeps
#pragma warning disable SYSLIB0014
            byte[] image = new WebClient().DownloadData(book.ProductImgFilePath);
#pragma warning restore SYSLIB0014
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
        }

        [Fact]
        public void ItemOfAProductTheServiceCannotFindKeepsTheOwnershipData()
        {
            JObject ownership = new JObject
            {
                { "serial_no", " " + UnknownSn + " " }, { "model", "BX9" }, { "type", "NoteBook" }, { "ProductMarketName", "" },
                { "ProductLevel2Name", "" }, { "purchase_date", null }, { "register_date", "2026/01/02" },
                { "ProductImgFilePath", "//img.example/BX9_end_100.png" }
            };

            ProductInfoItem item = new ProductInfoItem(ownership);

            Assert.Equal(UnknownSn, item.SerialNo);
            Assert.Equal("BX9", item.ProductMarketName);
            Assert.Equal("NoteBook", item.parentLevel2Name);
            Assert.Null(item.PurchaseDate);
            Assert.Equal("2026/01/02", item.RegisterDate);
            Assert.Equal("https://img.example/BX9_end_200.png", item.ProductImgFilePath);
            Assert.Null(item.WarrantyEndDate);
            Assert.False(item.AdpEnabled);
            Assert.Equal("NoteBook", item.Type);
        }
    }
}
