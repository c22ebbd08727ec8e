using BaseUI.Dialog;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using UserCenter.Utils;
using UserCenter.ViewModel;

using BriveriaApi;
using BriveriaApi.Api;
using BriveriaApi.Api.WarrantyExtend;

using ComboBoxItemInfo = UserCenter.ViewModel.ViewModelBase.ComboBoxItemInfo;
using Briveria.Custom;

namespace UserCenter.Pages
{
    /// <summary>
    /// ExtendedWarrantyPageV3.xaml 的互動邏輯
    /// 產品保固與延長保固購買頁面
    /// </summary>
    public partial class ExtendedWarrantyPageV3 : PageBase
    {
        private const string EMAIL_REG_EX = @"^([a-zA-Z0-9][a-zA-Z0-9_]?|[a-zA-Z0-9][a-zA-Z0-9\-_\.]*[a-zA-Z0-9])@[a-zA-Z0-9][a-zA-Z0-9\-_]*(\.[a-zA-Z0-9\-_]+)*$";
        private const string ORDER_STATUS_UNPAID = "Unpaid";

        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_PluginModel;
        private ExtendedWarrantyV4Model m_Model;
        private ResourceDictionary PrevLanguageDict;

        private bool m_WarrantyLoaded = false;
        private bool m_FormInitialized = false;

        // 延保方案 (與 m_Model.mExtendedWarrantyPaymentItemList 同順序)
        private List<BriveriaProductObject> m_BriveriaProducts = new List<BriveriaProductObject>();
        // 已套用的優惠碼
        private string m_PromoteCode = string.Empty;
        private GetAvalaraTaxResponseObject m_TaxResponse = null;
        // 此產品未付款的上一筆訂單
        private GetBriveriaOrderHistoryResponseObject m_LastOrder = null;

        public ExtendedWarrantyPageV3(UserCenterRootV3 root)
        {
            InitializeComponent();
            ClassName = nameof(ExtendedWarrantyPageV3);
            m_Root = root;
            m_PluginModel = m_Root.PluginModel;

            // The root and the home page choose the product and reset the warranty views on the plug-in model
            // before they open this page: the page's model takes them from there.
            m_Model = new ExtendedWarrantyV4Model(m_PluginModel, m_Root);
            m_Model.mProductInfoItem = m_PluginModel.mProductInfoItem;
            m_Model.selectedWarrantyProductId = m_PluginModel.selectedWarrantyProductId;
            m_Model.WarrantyHasWarrantyViewVisible = m_PluginModel.WarrantyHasWarrantyViewVisible;
            m_Model.WarrantyNoWarrantyViewVisible = m_PluginModel.WarrantyNoWarrantyViewVisible;
            m_Model.WarrantyBuyWarrantyViewVisible = m_PluginModel.WarrantyBuyWarrantyViewVisible;
            m_Model.Initial();
            DataContext = m_Model;

            PrevLanguageDict = (ResourceDictionary)Resources["StringResourceDictionary"];
            SetLanguage();

            Loaded += ExtendedWarrantyPageV3_Loaded;
            Unloaded += ExtendedWarrantyPageV3_Unloaded;
        }

        public void SetLanguage()
        {
            if (PrevLanguageDict != null)
            {
                Resources.MergedDictionaries.Remove(PrevLanguageDict);
            }
            ResourceDictionary NewLanguageDict = LanguageManager.GetCurrentLanguageDictionary();
            Resources.MergedDictionaries.Add(NewLanguageDict);
            PrevLanguageDict = NewLanguageDict;
        }

        private async void ExtendedWarrantyPageV3_Loaded(object sender, RoutedEventArgs e)
        {
            m_Root.EventLanguageChanged -= M_Root_EventLanguageChanged;
            m_Root.EventLanguageChanged += M_Root_EventLanguageChanged;

            // 此頁的導向參數已處理
            m_Root.NavigationItem = null;

            if (!m_WarrantyLoaded)
            {
                m_WarrantyLoaded = true;
                await LoadWarranty();
            }
        }

        private void ExtendedWarrantyPageV3_Unloaded(object sender, RoutedEventArgs e)
        {
            m_Root.EventLanguageChanged -= M_Root_EventLanguageChanged;
        }

        private void M_Root_EventLanguageChanged(string fromLanguageCode, string toLanguageCode)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                SetLanguage();
                m_Model.RefreshForLanguageChange(fromLanguageCode, toLanguageCode);
            }));
        }

        #region 保固狀態
        /// <summary>
        /// 讀取產品保固狀態、延保合約、可購買的延保方案與未付款訂單
        /// </summary>
        private async Task LoadWarranty()
        {
            ProductInfoItemExtended product = m_Model.mProductInfoItem;
            if (product == null)
            {
                WriteLog("No product chosen");
                m_Model.WarrantyNoWarrantyViewVisible = Visibility.Visible;
                return;
            }

            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);
            try
            {
                ExtendedWarrantyItem1 item = await ExtendedWarrantyUtilsV4.GetExtendedWarrantyStatus(product.SerialNo,
                    LanguageManager.GetDynamicMember("WarrantyBriveriaPremiumCare") + " - ", LanguageManager.GetDynamicMember("WarrantyContractNameDefault"));
                m_Model.mExtendedWarrantyItem1 = item;

                bool hasWarranty = !string.IsNullOrWhiteSpace(item.warrantyEndDate);
                m_Model.WarrantyHasWarrantyViewVisible = hasWarranty ? Visibility.Visible : Visibility.Collapsed;
                m_Model.WarrantyNoWarrantyViewVisible = hasWarranty ? Visibility.Collapsed : Visibility.Visible;
                m_Model.IsNA = item.shipoutCountry == "US" || item.shipoutCountry == "CA";

                if (!string.IsNullOrWhiteSpace(item.productLine))
                {
                    await RefreshPaymentList(string.Empty);
                }
                bool hasPlan = m_Model.mExtendedWarrantyPaymentItemList.Count > 0;
                m_Model.WarrantyWEPGuideViewVisible = hasPlan && m_Model.WarrantyBuyWarrantyViewVisible != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
                NoPlanText.Visibility = hasPlan ? Visibility.Collapsed : Visibility.Visible;

                await RefreshLastOrder();
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
            finally
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }
        }

        /// <summary>
        /// 取得延保方案與價格；promoteCode 為空時取得原價
        /// </summary>
        private async Task<GetProductFromMMResult> RefreshPaymentList(string promoteCode)
        {
            GetBriveriaProductFromMMResponseObject response = await ExtendedWarrantyUtilsV4.GetPaymentList(m_Model.mExtendedWarrantyItem1, promoteCode);

            GetProductFromMMResult result = new GetProductFromMMResult();
            result.PromoMsg = response.PromoMsg ?? string.Empty;
            foreach (BriveriaProductObject briveriaProduct in response.Products)
            {
                result.items.Add(new ExtendedWarrantyPaymentItem()
                {
                    PRODUCT_ID = briveriaProduct.ProductId,
                    PRODUCT_DESC = briveriaProduct.ProductDesc,
                    PRICE = briveriaProduct.Price.ToString("0.00", CultureInfo.InvariantCulture),
                    DISCOUNTEDPX = briveriaProduct.DiscountedPX.ToString("0.00", CultureInfo.InvariantCulture),
                    CURRENCY = briveriaProduct.Currency
                });
            }

            // 換了方案列表後選回原本的方案
            string selectedId = m_Model.selectedWarrantyProductId;
            m_BriveriaProducts = response.Products;
            m_Model.mExtendedWarrantyPaymentItemList = result.items;
            PaymentListBox.SelectedIndex = result.items.FindIndex(item => item.PRODUCT_ID == selectedId);
            SetTaxDirty();
            return result;
        }

        /// <summary>
        /// 此產品的最後一筆訂單未付款時，顯示立即付款
        /// </summary>
        private async Task RefreshLastOrder()
        {
            m_LastOrder = null;
            try
            {
                List<GetBriveriaOrderHistoryResponseObject> orders = await ApiUtility.GetResults<List<GetBriveriaOrderHistoryResponseObject>>(
                    new GetBriveriaOrderHistorySegment(new GetBriveriaOrderHistoryRequestObject()
                    {
                        SerialNumber = m_Model.mProductInfoItem.SerialNo,
                        CustId = m_PluginModel.CusId
                    }));
                GetBriveriaOrderHistoryResponseObject lastOrder = orders.FirstOrDefault();
                if (lastOrder != null && string.Equals(lastOrder.OrderStatus, ORDER_STATUS_UNPAID, StringComparison.OrdinalIgnoreCase))
                {
                    m_LastOrder = lastOrder;
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }

            m_Model.WarrantySCProduct = m_LastOrder == null ? string.Empty : m_LastOrder.ProductDesc;
            m_Model.WarrantySCPleaseWireText = m_LastOrder == null ? string.Empty : LanguageManager.GetDynamicMember("WarrantySCPleaseWire");
            UnpaidOrderPanel.Visibility = m_LastOrder == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BuyWarrantyButton_Click(object sender, RoutedEventArgs e)
        {
            m_Model.WarrantyWEPGuideViewVisible = Visibility.Collapsed;
            m_Model.WarrantyBuyWarrantyViewVisible = Visibility.Visible;
            InitialForm();
        }
        #endregion

        #region 方案與價格
        private BriveriaProductObject SelectedProduct
        {
            get
            {
                int index = m_Model.WepPaymentSelected;
                return index >= 0 && index < m_BriveriaProducts.Count ? m_BriveriaProducts[index] : null;
            }
        }

        private ExtendedWarrantyPaymentItem SelectedPaymentItem
        {
            get
            {
                int index = m_Model.WepPaymentSelected;
                return index >= 0 && index < m_Model.mExtendedWarrantyPaymentItemList.Count ? m_Model.mExtendedWarrantyPaymentItemList[index] : null;
            }
        }

        private void PaymentListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_Model.WepPaymentSelected = PaymentListBox.SelectedIndex;
            ExtendedWarrantyPaymentItem paymentItem = SelectedPaymentItem;
            m_Model.selectedWarrantyProductId = paymentItem == null ? string.Empty : paymentItem.PRODUCT_ID;
            SetTaxDirty();
            SetSendButton();
        }

        private async void PromoteCodeButton_Click(object sender, RoutedEventArgs e)
        {
            string promoteCode = m_Model.WarrantyPromoteCodeText.Trim();
            m_Model.WarrantyPromoteCodeTag = string.Empty;

            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);
            try
            {
                GetProductFromMMResult result = await RefreshPaymentList(promoteCode);
                m_PromoteCode = string.IsNullOrEmpty(result.PromoMsg) ? promoteCode : string.Empty;
                if (!string.IsNullOrEmpty(promoteCode))
                {
                    m_Model.WarrantyPromoteCodeTag = LanguageManager.GetDynamicMember(string.IsNullOrEmpty(result.PromoMsg) ? "WarrantyPromoteCodeValid" : "WarrantyPromoteCodeInvalid");
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
                m_Model.WarrantyPromoteCodeTag = LanguageManager.GetDynamicMember("WarrantyPromoteCodeInvalid");
            }
            finally
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }
        }

        /// <summary>
        /// 方案、優惠碼或地址改變後，稅金需重新計算
        /// </summary>
        private void SetTaxDirty()
        {
            m_Model.TaxDirty = true;
            m_TaxResponse = null;
            m_Model.WarrantyTaxText = 0;
            UpdatePrices();
        }

        private void UpdatePrices()
        {
            BriveriaProductObject briveriaProduct = SelectedProduct;
            if (briveriaProduct == null)
            {
                m_Model.WarrantyCurrentPaymentDescription = string.Empty;
                m_Model.WarrantyOriginPriceText = 0;
                m_Model.WarrantyPromotionText = 0;
                m_Model.WarrantyDiscountText = 0;
                m_Model.WarrantyTotalPriceText = 0;
                return;
            }
            m_Model.WarrantyCurrentPaymentDescription = briveriaProduct.ProductDesc + ": " + briveriaProduct.Currency + " " + briveriaProduct.Price.ToString("0.00", CultureInfo.InvariantCulture);
            m_Model.WarrantyOriginPriceText = briveriaProduct.Price;
            m_Model.WarrantyPromotionText = briveriaProduct.DiscountedPX;
            m_Model.WarrantyDiscountText = Math.Round(briveriaProduct.Price - briveriaProduct.DiscountedPX, 2);
            m_Model.WarrantyTotalPriceText = Math.Round(briveriaProduct.DiscountedPX + m_Model.WarrantyTaxText, 2);
        }

        private async void CheckTaxButton_Click(object sender, RoutedEventArgs e)
        {
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);
            try
            {
                await CheckTax();
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
            finally
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }
        }

        /// <summary>
        /// 北美訂單依收件地址計算稅金；地址未填完整時回傳 false
        /// </summary>
        private async Task<bool> CheckTax()
        {
            if (!m_Model.IsNA || (!m_Model.TaxDirty && m_TaxResponse != null))
            {
                return true;
            }
            if (SelectedProduct == null || !CheckForm())
            {
                return false;
            }

            WepPayerItem payerItem = CreatePayerItem();
            m_TaxResponse = await ExtendedWarrantyUtilsV4.GetAvalaraTax(m_Model.mProductInfoItem, m_Model.mExtendedWarrantyItem1, SelectedProduct,
                CreateMemberInfo(payerItem), m_Model.WarrantyPayerFirstNameText.Trim(), m_Model.WarrantyPayerLastNameText.Trim(), m_PromoteCode);
            m_Model.TaxDirty = false;
            m_Model.WarrantyTaxText = m_TaxResponse.TaxAMT;
            UpdatePrices();
            return true;
        }
        #endregion

        #region 購買人與付款人
        private void InitialForm()
        {
            if (m_FormInitialized)
            {
                return;
            }

            UserProfileData profile = m_PluginModel.UserProfileData;
            m_Model.WarrantyAccountText = string.IsNullOrWhiteSpace(profile.EMail) ? profile.Login : profile.EMail;
            m_Model.WarrantyFirstNameText = profile.FirstName;
            m_Model.WarrantyLastNameText = profile.LastName;
            m_Model.WarrantyEMailText = profile.EMail;
            m_Model.WarrantyPhoneText = profile.Mobile;
            m_Model.WarrantyCityText = profile.City;
            m_Model.WarrantyPostalCodeText = profile.Zipcode;
            m_Model.WarrantyAddressText = (profile.Address1 + " " + profile.Address2).Trim();

            // 地區預設為會員的國家
            m_Model.WarrantyRegionList = m_Model.GetRegionList(m_PluginModel.CurrentBcp47Code);
            string memberCountry = BriveriaApi.Api.MemberCenter.LoginData.GetInstance().Country;
            int regionIndex = m_Model.WarrantyRegionList.FindIndex(item => string.Equals(item.User1, memberCountry, StringComparison.OrdinalIgnoreCase));
            m_Model.WarrantySelectedRegionIndex = regionIndex < 0 ? 0 : regionIndex;
            RefreshStateList();

            m_FormInitialized = true;
        }

        private ComboBoxItemInfo SelectedRegion
        {
            get
            {
                int index = m_Model.WarrantySelectedRegionIndex;
                return index >= 0 && index < m_Model.WarrantyRegionList.Count ? m_Model.WarrantyRegionList[index] : null;
            }
        }

        private void RegionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_FormInitialized)
            {
                return;
            }
            m_Model.WarrantySelectedRegionIndex = RegionComboBox.SelectedIndex;
            m_Model.WarrantyCityText = string.Empty;
            RefreshStateList();
        }

        /// <summary>
        /// 依地區更新州/省列表 (中國、美國、加拿大、印度) 與中國用的須知
        /// </summary>
        private void RefreshStateList()
        {
            ComboBoxItemInfo region = SelectedRegion;
            string lang3 = region == null ? string.Empty : region.User1;
            m_Model.WarrantyRegionText = region == null ? string.Empty : region.User2;

            bool isCN = lang3 == ExtendedWarrantyV4Model.REGION_CN_LANG3;
            CNNoticePanel.Visibility = isCN ? Visibility.Visible : Visibility.Collapsed;
            Notice4Text.SetResourceReference(TextBlock.TextProperty, isCN ? "WarrantyWarrantyNotice4Cn" : "WarrantyWarrantyNotice4");

            m_Model.WarrantyStateList = m_Model.GetStateList(lang3);
            m_Model.WarrantyStateVisibility = m_Model.WarrantyStateList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (m_Model.WarrantyStateList.Count > 0)
            {
                int stateIndex = m_Model.WarrantyStateList.FindIndex(item => item.User1 == m_PluginModel.UserProfileData.State);
                StateComboBox.SelectedIndex = stateIndex < 0 ? 0 : stateIndex;
            }
            RefreshCityList();
            SetSendButton();
        }

        private void StateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshCityList();
        }

        /// <summary>
        /// 中國與台灣從列表選擇城市，其他地區輸入城市
        /// </summary>
        private void RefreshCityList()
        {
            ComboBoxItemInfo region = SelectedRegion;
            string lang3 = region == null ? string.Empty : region.User1;
            ComboBoxItemInfo state = StateComboBox.SelectedItem as ComboBoxItemInfo;
            m_Model.WarrantyStateText = state == null ? string.Empty : state.User1;

            m_Model.WarrantyCityList = m_Model.GetCityList(lang3, lang3 == ExtendedWarrantyV4Model.REGION_TW_LANG3 ? "0" : m_Model.WarrantyStateText);
            bool cityFromList = m_Model.WarrantyCityList.Count > 0;
            CityComboBox.Visibility = cityFromList ? Visibility.Visible : Visibility.Collapsed;
            m_Model.WarrantyCityInputVisibility = cityFromList ? Visibility.Collapsed : Visibility.Visible;
            if (cityFromList)
            {
                int cityIndex = m_Model.WarrantyCityList.FindIndex(item => item.DisplayText == m_Model.WarrantyCityText);
                CityComboBox.SelectedIndex = cityIndex < 0 ? 0 : cityIndex;
            }
            SetTaxDirty();
        }

        private void CityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItemInfo city = CityComboBox.SelectedItem as ComboBoxItemInfo;
            if (city != null)
            {
                m_Model.WarrantyCityText = city.DisplayText;
            }
        }

        private void AddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetTaxDirty();
        }

        private void SameWithFormerCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SameWithFormerCheckBox.IsChecked == true)
            {
                m_Model.WarrantyPayerFirstNameText = m_Model.WarrantyFirstNameText;
                m_Model.WarrantyPayerLastNameText = m_Model.WarrantyLastNameText;
            }
        }

        /// <summary>
        /// 北美與印度的訂單需要收件地址
        /// </summary>
        private bool AddressRequired
        {
            get
            {
                string shipoutCountry = m_Model.mExtendedWarrantyItem1 == null ? string.Empty : m_Model.mExtendedWarrantyItem1.shipoutCountry;
                return shipoutCountry == "US" || shipoutCountry == "CA" || shipoutCountry == "IN";
            }
        }

        /// <summary>
        /// 檢查必填欄位，未填或格式錯誤的欄位顯示其回報訊息
        /// </summary>
        private bool CheckForm()
        {
            m_Model.ResetWarrantyTags();
            if (SameWithFormerCheckBox.IsChecked == true)
            {
                m_Model.WarrantyPayerFirstNameText = m_Model.WarrantyFirstNameText;
                m_Model.WarrantyPayerLastNameText = m_Model.WarrantyLastNameText;
            }

            bool result = true;
            if (string.IsNullOrWhiteSpace(m_Model.WarrantyFirstNameText))
            {
                m_Model.WarrantyFirstNameTag = LanguageManager.GetDynamicMember("WarrantyFirstName");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(m_Model.WarrantyLastNameText))
            {
                m_Model.WarrantyLastNameTag = LanguageManager.GetDynamicMember("WarrantyLastName");
                result = false;
            }
            if (!Regex.IsMatch(m_Model.WarrantyEMailText.Trim(), EMAIL_REG_EX))
            {
                m_Model.WarrantyEMailTag = LanguageManager.GetDynamicMember("ErrorEMailFormat");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(m_Model.WarrantyPhoneText))
            {
                m_Model.WarrantyPhoneTag = LanguageManager.GetDynamicMember("WarrantyPhone");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(m_Model.WarrantyPayerFirstNameText))
            {
                m_Model.WarrantyPayerFirstNameTag = LanguageManager.GetDynamicMember("WarrantyPayerFirstName");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(m_Model.WarrantyPayerLastNameText))
            {
                m_Model.WarrantyPayerLastNameTag = LanguageManager.GetDynamicMember("WarrantyPayerLastName");
                result = false;
            }
            if (AddressRequired)
            {
                if (string.IsNullOrWhiteSpace(m_Model.WarrantyCityText))
                {
                    m_Model.WarrantyCityTag = LanguageManager.GetDynamicMember("WarrantyCityErrorInvalid");
                    result = false;
                }
                if (string.IsNullOrWhiteSpace(m_Model.WarrantyPostalCodeText))
                {
                    m_Model.WarrantyPostalCodeTag = LanguageManager.GetDynamicMember("WarrantyPostalCodeErrorInvalid");
                    result = false;
                }
                if (string.IsNullOrWhiteSpace(m_Model.WarrantyAddressText))
                {
                    m_Model.WarrantyAddressTag = LanguageManager.GetDynamicMember("WarrantyAddress");
                    result = false;
                }
            }
            return result;
        }

        private WepPayerItem CreatePayerItem()
        {
            JObject memberInfo = new JObject()
            {
                { "Account", m_Model.WarrantyAccountText },
                { "FirstName", m_Model.WarrantyFirstNameText.Trim() },
                { "LastName", m_Model.WarrantyLastNameText.Trim() },
                { "Address", m_Model.WarrantyAddressText.Trim() },
                { "State", m_Model.WarrantyStateText },
                { "City", m_Model.WarrantyCityText.Trim() },
                { "Zipcode", m_Model.WarrantyPostalCodeText.Trim() },
                { "Phone", m_Model.WarrantyPhoneText.Trim() },
                { "Country", m_Model.WarrantyRegionText },
                { "CusId", m_PluginModel.CusId }
            };
            return WepPayerItem.Create(m_Model.mProductInfoItem, m_Model.mExtendedWarrantyItem1, SelectedPaymentItem, memberInfo,
                m_Model.WarrantyPayerFirstNameText.Trim(), m_Model.WarrantyPayerLastNameText.Trim(), m_PromoteCode);
        }

        /// <summary>
        /// 稅金與付款要求的會員資料
        /// </summary>
        private Dictionary<string, string> CreateMemberInfo(WepPayerItem payerItem)
        {
            return new Dictionary<string, string>()
            {
                { "Address", payerItem.Address1 + payerItem.Address2 },
                { "City", payerItem.City },
                { "State", payerItem.State },
                { "Zipcode", payerItem.ZipCode },
                { "MemberCountry", payerItem.MemberCountry },
                { "MemberCountryCode", payerItem.MemberCountryLang3 },
                { "LanguageCode", payerItem.LangCode },
                { "EmailId", m_Model.WarrantyEMailText.Trim() },
                { "ShipToName", payerItem.BuyerFullName },
                { "BillToName", payerItem.PayerFullName },
                { "Country", payerItem.Country },
                { "VATCompany", VATCompanyTextBox.Text.Trim() },
                { "VATNumber", VATNumberTextBox.Text.Trim() },
                { "CusId", payerItem.CusId }
            };
        }
        #endregion

        #region 同意與付款
        private void SetSendButton()
        {
            SendButton.IsEnabled = SelectedProduct != null
                && WarrantyAgreeCheckBox.IsChecked == true
                && (CNNoticePanel.Visibility != Visibility.Visible || WarrantyMMAgreeCheckBox.IsChecked == true);
        }

        private void AgreeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetSendButton();
        }

        private void PremiumCareLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MiscUtils.StartProcess(BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion.PremiumCarePolicyURL);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        private async void SendButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedProduct == null || !CheckForm())
            {
                return;
            }

            // 有未付款的訂單：選擇付上一筆或下新訂單
            if (m_LastOrder != null)
            {
                WarrantySCPayNewConfirmDialog confirmDialog = new WarrantySCPayNewConfirmDialog(m_Root, SelectedProduct.ProductDesc);
                confirmDialog.SetLanguage();
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
                bool? payNew = confirmDialog.ShowDialog();
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
                if (payNew != true)
                {
                    PayLastOrder();
                    return;
                }
            }

            string paymentUrl = null;
            bool formReady = true;
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);
            try
            {
                formReady = await CheckTax();
                if (formReady)
                {
                    WepPayerItem payerItem = CreatePayerItem();
                    ExtendedWarrantyItem1 item = m_Model.mExtendedWarrantyItem1;
                    GetBriveriaProductFromMMRequestObject productRequest = new GetBriveriaProductFromMMRequestObject(payerItem.Type, payerItem.WarrantyPeriod,
                        payerItem.Model, payerItem.PurchaseCountry, item.revenueCountry, payerItem.PromoteCode, item.categoryType, item.segment, payerItem.Serial_no, true);
                    paymentUrl = await ExtendedWarrantyUtilsV4.GetPaymentUrl(productRequest, SelectedProduct, CreateMemberInfo(payerItem), m_Model.IsNA ? m_TaxResponse : null);
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
            finally
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }

            if (!formReady)
            {
                // 欄位未填完整
                return;
            }

            CustomizedAlertDialog dialog;
            if (string.IsNullOrWhiteSpace(paymentUrl))
            {
                dialog = MessageDialogCreator.Create1BtnDialog(m_Root.m_ThemeDelegator,
                    LanguageManager.GetDynamicMember("WarrantyPurchaseFailGeneral"), LanguageManager.GetDynamicMember("PostiveButtonContent"), string.Empty,
                    Resources.Contains("GeneralCautionImage") ? (BitmapImage)Resources["GeneralCautionImage"] : null);
            }
            else
            {
                // 於瀏覽器付款
                MiscUtils.StartProcess(paymentUrl);
                bool isCN = SelectedRegion != null && SelectedRegion.User1 == ExtendedWarrantyV4Model.REGION_CN_LANG3;
                dialog = MessageDialogCreator.Create1BtnDialog(m_Root.m_ThemeDelegator,
                    LanguageManager.GetDynamicMember(isCN ? "WarrantySuccessMessage1Cn" : "WarrantySuccessMessage1") + " " + LanguageManager.GetDynamicMember("WarrantySuccessMessage2"),
                    LanguageManager.GetDynamicMember("WarrantySuccessButton"), LanguageManager.GetDynamicMember(isCN ? "WarrantySuccessMessageCn" : "WarrantySuccessMessage"));
            }
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);

            await RefreshLastOrder();
        }

        private void PayNowButton_Click(object sender, RoutedEventArgs e)
        {
            PayLastOrder();
        }

        /// <summary>
        /// 顯示未付款訂單，確認後於瀏覽器付款
        /// </summary>
        private void PayLastOrder()
        {
            if (m_LastOrder == null)
            {
                return;
            }
            WarrantySCPaynowDialog paynowDialog = new WarrantySCPaynowDialog(m_Root, m_LastOrder);
            paynowDialog.SetLanguage();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            bool? pay = paynowDialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            if (pay == true)
            {
                MiscUtils.StartProcess(m_LastOrder.PaymentUrl);
            }
        }
        #endregion
    }
}
