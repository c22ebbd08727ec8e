/*
 * Holds the bindable state behind an extended-warranty purchase screen: product and warranty
 * results, four panel visibility flags, buyer and payer form fields each paired with a "Tag"
 * message field, price figures and several payment-option lists. Every property setter stores its
 * value and then raises change notification under the property's own name, so bound controls
 * refresh. Initial wires event handlers, loads the state and city tables from XML resources
 * embedded in the assembly, and pulls country lists from the shared parameter manager into private
 * caches. The GetRegionList, GetStateList and GetCityList methods then turn those caches into
 * ComboBoxItemInfo lists chosen by a culture name or a three-letter region code. Until Initial has
 * run, those caches are empty, so every lookup returns an empty list.
 */
using BriveriaApi.Utils.BasicParameter;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Xml;
using UserCenter.Utils;

namespace UserCenter.ViewModel
{
    public class ExtendedWarrantyV4Model : ViewModelBase
    {
        /// <summary>
        /// Takes the shared BasicParameterManager through GetInstance rather than creating one;
        /// Initial, RefreshForLanguageChange and _GetFullRegionList all read country data through
        /// this single reference.
        /// </summary>
        public ExtendedWarrantyV4Model(UserCenterPluginModel pluginModel, UserCenterRootV3 root) : base(pluginModel, root)
        {
            ClassName = "WEPModel";
            this.m_BasicParameterManager = BasicParameterManager.GetInstance();
        }

        #region Ext War 4 property ------------------------------------------------
        /// <summary>
        /// Like every property in this class, the setter stores the value and then calls
        /// NotifyPropertyChanged with a hard-coded string that must match the property name
        /// exactly; renaming a property without updating that string leaves bindings showing stale
        /// values.
        /// </summary>
        private ProductInfoItemExtended _mProductInfoItem;
        /// <summary>
        /// 產品基本資訊
        /// </summary>
        public ProductInfoItemExtended mProductInfoItem
        {
            get
            {
                return _mProductInfoItem;
            }
            set
            {
                _mProductInfoItem = value;
                NotifyPropertyChanged("mProductInfoItem");
            }
        }

        private ExtendedWarrantyItem1 _mExtendedWarrantyItem1;
        /// <summary>
        /// 產品延保結果
        /// </summary>
        public ExtendedWarrantyItem1 mExtendedWarrantyItem1
        {
            get
            {
                return _mExtendedWarrantyItem1;
            }
            set
            {
                _mExtendedWarrantyItem1 = value;
                NotifyPropertyChanged("mExtendedWarrantyItem1");
            }
        }

        /// <summary>
        /// All four panel visibility flags start as Collapsed, so nothing is shown until other code
        /// sets one of them to Visible.
        /// </summary>
        private Visibility _WarrantyNoWarrantyViewVisible = Visibility.Collapsed;
        /// <summary>
        /// 無保固資訊檢視可視性
        /// </summary>
        public Visibility WarrantyNoWarrantyViewVisible
        {
            get
            {
                return _WarrantyNoWarrantyViewVisible;
            }
            set
            {
                _WarrantyNoWarrantyViewVisible = value;
                NotifyPropertyChanged("WarrantyNoWarrantyViewVisible");
            }
        }

        private Visibility _WarrantyHasWarrantyViewVisible = Visibility.Collapsed;
        /// <summary>
        /// 保固資訊檢視可視性
        /// </summary>
        public Visibility WarrantyHasWarrantyViewVisible
        {
            get { return _WarrantyHasWarrantyViewVisible; }
            set
            {
                _WarrantyHasWarrantyViewVisible = value;
                NotifyPropertyChanged("WarrantyHasWarrantyViewVisible");
            }
        }

        private Visibility _WarrantyBuyWarrantyViewVisible = Visibility.Collapsed;
        /// <summary>
        /// 購買擴保介面可視性
        /// </summary>
        public Visibility WarrantyBuyWarrantyViewVisible
        {
            get
            {
                return _WarrantyBuyWarrantyViewVisible;
            }
            set
            {
                _WarrantyBuyWarrantyViewVisible = value;
                NotifyPropertyChanged("WarrantyBuyWarrantyViewVisible");
            }
        }

        private Visibility _WarrantyWEPGuideViewVisible = Visibility.Collapsed;
        /// <summary>
        /// UPGRADE售後服務與延長保固導引介面可視性
        /// </summary>
        public Visibility WarrantyWEPGuideViewVisible
        {
            get
            {
                return _WarrantyWEPGuideViewVisible;
            }
            set
            {
                _WarrantyWEPGuideViewVisible = value;
                NotifyPropertyChanged("WarrantyWEPGuideViewVisible");
            }
        }

        private string _WarrantyContractNumberText = string.Empty;
        /// <summary>
        /// 購買相關 - 延長保固合約代碼文字
        /// </summary>
        public string WarrantyContractNumberText
        {
            get
            {
                return _WarrantyContractNumberText;
            }
            set
            {
                _WarrantyContractNumberText = value;
                NotifyPropertyChanged("WarrantyContractNumberText");
            }
        }

        private string _WarrantyActiveDateText = string.Empty;
        /// <summary>
        /// 購買相關 - 延長保固合約啟動日期
        /// </summary>
        public string WarrantyActiveDateText
        {
            get
            {
                return _WarrantyActiveDateText;
            }
            set
            {
                _WarrantyActiveDateText = value;
                NotifyPropertyChanged("WarrantyActiveDateText");
            }
        }

        private string _WepPinProductDesc = string.Empty;
        /// <summary>
        /// WEP 延長保固類型資訊
        /// </summary>
        public string WepPinProductDesc
        {
            get
            {
                return _WepPinProductDesc;
            }
            set
            {
                _WepPinProductDesc = value;
                NotifyPropertyChanged("WepPinProductDesc");
            }
        }
        private string _UpgradePinProductDesc = string.Empty;
        /// <summary>
        /// WEP 延長保固類型資訊
        /// </summary>
        public string UpgradePinProductDesc
        {
            get
            {
                return _UpgradePinProductDesc;
            }
            set
            {
                _UpgradePinProductDesc = value;
                NotifyPropertyChanged("UpgradePinProductDesc");
            }
        }

        /// <summary>
        /// Plain public field with no change notification, so a binding to it would not update when
        /// it is assigned.
        /// </summary>
        public string selectedWarrantyProductId = string.Empty;

        // extended warranty pay category csale
        #region ext war payment information

        private List<ExtendedWarrantyPaymentItem> _mExtendedWarrantyPaymentItemList = new List<ExtendedWarrantyPaymentItem>();
        /// <summary>
        /// 延保付費方式資訊列表
        /// </summary>
        public List<ExtendedWarrantyPaymentItem> mExtendedWarrantyPaymentItemList
        {
            get
            {
                return _mExtendedWarrantyPaymentItemList;
            }
            // Only assigning a whole new list raises notification; adding to or removing from the
            // existing List<T> raises nothing, because List<T> has no change events.
            set
            {
                _mExtendedWarrantyPaymentItemList = value;
                NotifyPropertyChanged("mExtendedWarrantyPaymentItemList");
            }
        }
        /// <summary>
        /// Starts at -1, an index no list can hold, and as a plain field it raises no notification
        /// when changed.
        /// </summary>
        public int WepPaymentSelected = -1;

        private List<ExtendedWarrantyPaymentItem> _mWepPaymentItemList = new List<ExtendedWarrantyPaymentItem>();
        /// <summary>
        /// A-DCARE付費方式資訊列表
        /// </summary>
        public List<ExtendedWarrantyPaymentItem> mWepPaymentItemList
        {
            get
            {
                return _mWepPaymentItemList;
            }
            set
            {
                _mWepPaymentItemList = value;
                NotifyPropertyChanged("mWepPaymentItemList");
            }
        }

        private List<ExtendedWarrantyPaymentItem> _mPinPaymentItemList = new List<ExtendedWarrantyPaymentItem>();
        /// <summary>
        /// UPGRADE付費方式資訊列表
        /// </summary>
        public List<ExtendedWarrantyPaymentItem> mPinPaymentItemList
        {
            get
            {
                return _mPinPaymentItemList;
            }
            set
            {
                _mPinPaymentItemList = value;
                NotifyPropertyChanged("mPinPaymentItemList");
            }
        }

        /// <summary>
        /// UPGRADE - 額外售後服務付費方式資訊列表
        /// </summary>
        private List<ExtendedWarrantyPaymentItem> _mUpgradeServicePaymentItemList = new List<ExtendedWarrantyPaymentItem>();
        /// <summary>
        /// 延保付費方式資訊列表
        /// </summary>
        public List<ExtendedWarrantyPaymentItem> mUpgradeServicePaymentItemList
        {
            get
            {
                return _mUpgradeServicePaymentItemList;
            }
            set
            {
                _mUpgradeServicePaymentItemList = value;
                NotifyPropertyChanged("mUpgradeServicePaymentItemList");
            }
        }
        #endregion

        /// <summary>
        /// The Text properties hold what the user typed; their matching Tag properties hold the
        /// message shown for that field and are cleared together by ResetWarrantyTags.
        /// </summary>
        private string _WarrantyAccountText = string.Empty;
        /// <summary>
        /// 購買相關 - ASUS會員帳號
        /// </summary>
        public string WarrantyAccountText
        {
            get
            {
                return _WarrantyAccountText;
            }
            set
            {
                _WarrantyAccountText = value;
                NotifyPropertyChanged("WarrantyAccountText");
            }
        }

        private string _WarrantyFirstNameText = string.Empty;
        /// <summary>
        /// 購買相關 - 姓氏
        /// </summary>
        public string WarrantyFirstNameText
        {
            get
            {
                return _WarrantyFirstNameText;
            }
            set
            {
                _WarrantyFirstNameText = value;
                NotifyPropertyChanged("WarrantyFirstNameText");
            }
        }

        /// <summary>
        /// Tag counterpart of WarrantyFirstNameText; it starts empty and ResetWarrantyTags returns
        /// it to empty.
        /// </summary>
        private string _WarrantyFirstNameTag = string.Empty;
        /// <summary>
        /// 購買相關 - 姓氏回報訊息
        /// </summary>
        public string WarrantyFirstNameTag
        {
            get
            {
                return _WarrantyFirstNameTag;
            }
            set
            {
                _WarrantyFirstNameTag = value;
                NotifyPropertyChanged("WarrantyFirstNameTag");
            }
        }

        private string _WarrantyLastNameText = string.Empty;
        /// <summary>
        /// 購買相關 - 姓名
        /// </summary>
        public string WarrantyLastNameText
        {
            get
            {
                return _WarrantyLastNameText;
            }
            set
            {
                _WarrantyLastNameText = value;
                NotifyPropertyChanged("WarrantyLastNameText");
            }
        }

        private string _WarrantyLastNameTag = string.Empty;
        /// <summary>
        /// 購買相關 - 姓名回報訊息
        /// </summary>
        public string WarrantyLastNameTag
        {
            get
            {
                return _WarrantyLastNameTag;
            }
            set
            {
                _WarrantyLastNameTag = value;
                NotifyPropertyChanged("WarrantyLastNameTag");
            }
        }

        private string _WarrantyEMailText = string.Empty;
        /// <summary>
        /// 購買相關 - 電子郵件地址
        /// </summary>
        public string WarrantyEMailText
        {
            get
            {
                return _WarrantyEMailText;
            }
            set
            {
                _WarrantyEMailText = value;
                NotifyPropertyChanged("WarrantyEMailText");
            }
        }

        private string _WarrantyEMailTag = string.Empty;
        /// <summary>
        /// 購買相關 - 電子郵件地址回報訊息
        /// </summary>
        public string WarrantyEMailTag
        {
            get
            {
                return _WarrantyEMailTag;
            }
            set
            {
                _WarrantyEMailTag = value;
                NotifyPropertyChanged("WarrantyEMailTag");
            }
        }

        private string _WarrantyPhoneText = string.Empty;
        /// <summary>
        /// 購買相關 - 手機號碼
        /// </summary>
        public string WarrantyPhoneText
        {
            get
            {
                return _WarrantyPhoneText;
            }
            set
            {
                _WarrantyPhoneText = value;
                NotifyPropertyChanged("WarrantyPhoneText");
            }
        }

        private string _WarrantyPhoneTag = string.Empty;
        /// <summary>
        /// 購買相關 - 手機號碼回報訊息
        /// </summary>
        public string WarrantyPhoneTag
        {
            get
            {
                return _WarrantyPhoneTag;
            }
            set
            {
                _WarrantyPhoneTag = value;
                NotifyPropertyChanged("WarrantyPhoneTag");
            }
        }

        private string _WarrantyPayerLastNameText = string.Empty;
        /// <summary>
        /// 更新保固附加資訊 付款方姓氏
        /// </summary>
        public string WarrantyPayerLastNameText
        {
            get
            {
                return _WarrantyPayerLastNameText;
            }
            set
            {
                _WarrantyPayerLastNameText = value;
                NotifyPropertyChanged("WarrantyPayerLastNameText");
            }
        }

        private string _WarrantyPayerLastNameTag = string.Empty;
        /// <summary>
        /// 更新保固附加資訊 付款方姓氏
        /// </summary>
        public string WarrantyPayerLastNameTag
        {
            get
            {
                return _WarrantyPayerLastNameTag;
            }
            set
            {
                _WarrantyPayerLastNameTag = value;
                NotifyPropertyChanged("WarrantyPayerLastNameTag");
            }
        }

        private string _WarrantyPayerFirstNameText = string.Empty;
        /// <summary>
        /// 更新保固附加資訊 付款方名字
        /// </summary>
        public string WarrantyPayerFirstNameText
        {
            get
            {
                return _WarrantyPayerFirstNameText;
            }
            set
            {
                _WarrantyPayerFirstNameText = value;
                NotifyPropertyChanged("WarrantyPayerFirstNameText");
            }
        }
        private string _WarrantyPayerFirstNameTag = string.Empty;
        /// <summary>
        /// 更新保固附加資訊 付款方回報訊息
        /// </summary>
        public string WarrantyPayerFirstNameTag
        {
            get
            {
                return _WarrantyPayerFirstNameTag;
            }
            set
            {
                _WarrantyPayerFirstNameTag = value;
                NotifyPropertyChanged("WarrantyPayerFirstNameTag");
            }
        }

        /// <summary>
        /// The setter fires notification only when a new list object is assigned, so callers
        /// replace the list, for example with the result of GetRegionList, rather than editing it
        /// in place.
        /// </summary>
        private List<ComboBoxItemInfo> _WarrantyRegionList = new List<ComboBoxItemInfo>();
        /// <summary>
        /// 購買相關 - 可選擇的國家/區域/地區列表
        /// </summary>
        public List<ComboBoxItemInfo> WarrantyRegionList
        {
            get
            {
                return _WarrantyRegionList;
            }
            set
            {
                _WarrantyRegionList = value;
                NotifyPropertyChanged("WarrantyRegionList");
            }
        }

        /// <summary>
        /// Starts at 0, the first entry, before any region list has been loaded; if the list is
        /// still empty, that index points at nothing.
        /// </summary>
        private int _WarrantySelectedRegionIndex = 0;
        /// <summary>
        /// 購買相關 - 選定之國家/區域/地區索引值
        /// </summary>
        public int WarrantySelectedRegionIndex
        {
            get
            {
                return _WarrantySelectedRegionIndex;
            }
            set
            {
                _WarrantySelectedRegionIndex = value;
                NotifyPropertyChanged("WarrantySelectedRegionIndex");
            }
        }

        private string _WarrantyRegionText = string.Empty;
        /// <summary>
        /// 購買相關 - 地區
        /// </summary>
        public string WarrantyRegionText
        {
            get
            {
                return _WarrantyRegionText;
            }
            set
            {
                _WarrantyRegionText = value;
                NotifyPropertyChanged("WarrantyRegionText");
            }
        }

        /// <summary>
        /// Filled from GetStateList; for a region code with no state table the result is an empty
        /// list.
        /// </summary>
        private List<ComboBoxItemInfo> _WarrantyStateList = new List<ComboBoxItemInfo>();
        /// <summary>
        /// 購買相關 - 可選擇的州/省/地區列表
        /// </summary>
        public List<ComboBoxItemInfo> WarrantyStateList
        {
            get
            {
                return _WarrantyStateList;
            }
            set
            {
                _WarrantyStateList = value;
                NotifyPropertyChanged("WarrantyStateList");
            }
        }

        /// <summary>
        /// Starts Collapsed; the state picker stays hidden until other code makes it visible.
        /// </summary>
        private Visibility _WarrantyStateVisibility = Visibility.Collapsed;
        /// <summary>
        /// 購買相關 - 州/省/地區可視性
        /// </summary>
        public Visibility WarrantyStateVisibility
        {
            get
            {
                return _WarrantyStateVisibility;
            }
            set
            {
                _WarrantyStateVisibility = value;
                NotifyPropertyChanged("WarrantyStateVisibility");
            }
        }

        private string _WarrantyStateText = string.Empty;
        /// <summary>
        /// 購買相關 - 州/省/地區
        /// </summary>
        public string WarrantyStateText
        {
            get
            {
                return _WarrantyStateText;
            }
            set
            {
                _WarrantyStateText = value;
                NotifyPropertyChanged("WarrantyStateText");
            }
        }

        /// <summary>
        /// Filled from GetCityList, which only returns entries for the CHN and TWN codes.
        /// </summary>
        private List<ComboBoxItemInfo> _WarrantyCityList = new List<ComboBoxItemInfo>();
        /// <summary>
        /// 購買相關 - 可選擇的城市列表
        /// </summary>
        public List<ComboBoxItemInfo> WarrantyCityList
        {
            get
            {
                return _WarrantyCityList;
            }
            set
            {
                _WarrantyCityList = value;
                NotifyPropertyChanged("WarrantyCityList");
            }
        }

        private Visibility _WarrantyCityInputVisibility = Visibility.Collapsed;
        /// <summary>
        /// 購買相關 - 城市輸入可視性
        /// </summary>
        public Visibility WarrantyCityInputVisibility
        {
            get
            {
                return _WarrantyCityInputVisibility;
            }
            set
            {
                _WarrantyCityInputVisibility = value;
                NotifyPropertyChanged("WarrantyCityInputVisibility");
            }
        }

        private string _WarrantyCityText = string.Empty;
        /// <summary>
        /// 購買相關 - 城市
        /// </summary>
        public string WarrantyCityText
        {
            get
            {
                return _WarrantyCityText;
            }
            set
            {
                _WarrantyCityText = value;
                NotifyPropertyChanged("WarrantyCityText");
            }
        }

        private string _WarrantyCityTag = string.Empty;
        /// <summary>
        /// 購買相關 - 城市
        /// </summary>
        public string WarrantyCityTag
        {
            get
            {
                return _WarrantyCityTag;
            }
            set
            {
                _WarrantyCityTag = value;
                NotifyPropertyChanged("WarrantyCityTag");
            }
        }

        private string _WarrantyPostalCodeText = string.Empty;
        /// <summary>
        /// 購買相關 - 郵遞區號
        /// </summary>
        public string WarrantyPostalCodeText
        {
            get
            {
                return _WarrantyPostalCodeText;
            }
            set
            {
                _WarrantyPostalCodeText = value;
                NotifyPropertyChanged("WarrantyPostalCodeText");
            }
        }

        private string _WarrantyPostalCodeTag = string.Empty;
        /// <summary>
        /// 購買相關 - 郵遞區號回報訊息
        /// </summary>
        public string WarrantyPostalCodeTag
        {
            get
            {
                return _WarrantyPostalCodeTag;
            }
            set
            {
                _WarrantyPostalCodeTag = value;
                NotifyPropertyChanged("WarrantyPostalCodeTag");
            }
        }

        private string _WarrantyAddressText = string.Empty;
        /// <summary>
        /// 購買相關 - 地址
        /// </summary>
        public string WarrantyAddressText
        {
            get
            {
                return _WarrantyAddressText;
            }
            set
            {
                _WarrantyAddressText = value;
                NotifyPropertyChanged("WarrantyAddressText");
            }
        }

        private string _WarrantyAddressTag = string.Empty;
        /// <summary>
        /// 購買相關 - 地址回報訊息
        /// </summary>
        public string WarrantyAddressTag
        {
            get
            {
                return _WarrantyAddressTag;
            }
            set
            {
                _WarrantyAddressTag = value;
                NotifyPropertyChanged("WarrantyAddressTag");
            }
        }

        private string _WarrantyPromoteCodeText = string.Empty;
        /// <summary>
        /// 購買相關 - 優惠碼
        /// </summary>
        public string WarrantyPromoteCodeText
        {
            get
            {
                return _WarrantyPromoteCodeText;
            }
            set
            {
                _WarrantyPromoteCodeText = value;
                NotifyPropertyChanged("WarrantyPromoteCodeText");
            }
        }

        private string _WarrantyPromoteCodeTag = string.Empty;
        /// <summary>
        /// 購買相關 - 優惠碼回報訊息
        /// </summary>
        public string WarrantyPromoteCodeTag
        {
            get
            {
                return _WarrantyPromoteCodeTag;
            }
            set
            {
                _WarrantyPromoteCodeTag = value;
                NotifyPropertyChanged("WarrantyPromoteCodeTag");
            }
        }

        /// <summary>
        /// 購買相關 - 目前選定的付款方式說明文字
        /// </summary>
        private string _WarrantyCurrentPaymentDescription = string.Empty;
        /// <summary>
        /// 購買相關 - 目前選定的付款方式說明文字
        /// </summary>
        public string WarrantyCurrentPaymentDescription
        {
            get
            {
                return _WarrantyCurrentPaymentDescription;
            }
            set
            {
                _WarrantyCurrentPaymentDescription = value;
                NotifyPropertyChanged("WarrantyCurrentPaymentDescription");
            }
        }

        /// <summary>
        /// The price figures are stored as double despite the Text suffix and stay at 0 until
        /// assigned.
        /// </summary>
        private double _WarrantyOriginPriceText;
        /// <summary>
        /// 購買相關 - 原價格
        /// </summary>
        public double WarrantyOriginPriceText
        {
            get
            {
                return _WarrantyOriginPriceText;
            }
            set
            {
                _WarrantyOriginPriceText = value;
                NotifyPropertyChanged("WarrantyOriginPriceText");
            }
        }

        private double _WarrantyPromotionText;
        /// <summary>
        /// 購買相關 - 促銷價格
        /// </summary>
        public double WarrantyPromotionText
        {
            get
            {
                return _WarrantyPromotionText;
            }
            set
            {
                _WarrantyPromotionText = value;
                NotifyPropertyChanged("WarrantyPromotionText");
            }
        }

        private double _WarrantyDiscountText;
        /// <summary>
        /// 購買相關 - 折扣價格
        /// </summary>
        public double WarrantyDiscountText
        {
            get
            {
                return _WarrantyDiscountText;
            }
            set
            {
                _WarrantyDiscountText = value;
                NotifyPropertyChanged("WarrantyDiscountText");
            }
        }
        

        /// <summary>
        /// Defaults to false and raises notification when set, like the other bound properties.
        /// </summary>
        private bool _IsNA = false;
        /// <summary>
        /// 此機是否為NA
        /// </summary>
        public bool IsNA
        {
            get
            {
                return _IsNA;
            }
            set
            {
                _IsNA = value;
                NotifyPropertyChanged("IsNA");
            }
        }
        private double _WarrantyTaxText;
        /// <summary>
        /// 購買相關 - 稅金
        /// </summary>
        public double WarrantyTaxText
        {
            get
            {
                return _WarrantyTaxText;
            }
            set
            {
                _WarrantyTaxText = value;
                NotifyPropertyChanged("WarrantyTaxText");
            }
        }

        private double _WarrantyTotalPriceText;
        /// <summary>
        /// 購買相關 - 總價格
        /// </summary>
        public double WarrantyTotalPriceText
        {
            get
            {
                return _WarrantyTotalPriceText;
            }
            set
            {
                _WarrantyTotalPriceText = value;
                NotifyPropertyChanged("WarrantyTotalPriceText");
            }
        }

        /// <summary>
        /// Clears the ten message Tag fields: first and last name, e-mail, phone, both payer names,
        /// city, postal code, address and promotion code. Each assignment raises its own change
        /// notification. The matching Text fields are not touched, so the user's input stays in
        /// place while old messages disappear.
        /// </summary>
        public void ResetWarrantyTags()
        {
            WarrantyFirstNameTag = string.Empty;
            WarrantyLastNameTag = string.Empty;
            WarrantyEMailTag = string.Empty;
            WarrantyPhoneTag = string.Empty;
            WarrantyPayerFirstNameTag = string.Empty;
            WarrantyPayerLastNameTag = string.Empty;
            WarrantyCityTag = string.Empty;
            WarrantyPostalCodeTag = string.Empty;
            WarrantyAddressTag = string.Empty;
            WarrantyPromoteCodeTag = string.Empty;
        }

        /// <summary>
        /// Backed by _WarrantySCProduct, which is declared further down with an empty-string
        /// default.
        /// </summary>
        public string WarrantySCProduct
        {
            get
            {
                return _WarrantySCProduct;
            }
            set
            {
                _WarrantySCProduct = value;
                NotifyPropertyChanged("WarrantySCProduct");
            }
        }

        /// <summary>
        /// Backed by _WarrantySCPleaseWireText, which is declared further down with an empty-string
        /// default.
        /// </summary>
        public string WarrantySCPleaseWireText
        {
            get
            {
                return _WarrantySCPleaseWireText;
            }
            set
            {
                _WarrantySCPleaseWireText = value;
                NotifyPropertyChanged("WarrantySCPleaseWireText");
            }
        }
        #endregion

        public string BISource = "UserCenterUpgradeWarranty";

        /// <summary>
        /// Three-letter region codes compared by exact string match in GetStateList and
        /// GetCityList. CHN is handled by both methods, TWN only by GetCityList, and USA, CAN and
        /// IND only by GetStateList.
        /// </summary>
        public const string REGION_CN_LANG3 = "CHN";
        public const string REGION_TW_LANG3 = "TWN";
        public const string REGION_USA_LANG3 = "USA";
        public const string REGION_CAN_LANG3 = "CAN";
        public const string REGION_IN_LANG3 = "IND";

        public bool TaxDirty = true;
        private string _WarrantySCProduct = "";
        private string _WarrantySCPleaseWireText = "";

        /// <summary>
        /// Assigned once in the constructor from BasicParameterManager.GetInstance; every
        /// country-list read in this class goes through it.
        /// </summary>
        BasicParameterManager m_BasicParameterManager;

        #region State & City Part
        /// <summary>
        /// One state or province entry: the value attribute of an "id" node in a state table,
        /// paired with the text of that node's language child.
        /// </summary>
        public class StateInfo
        {
            public string state_id;
            public string state_name;

            public StateInfo(string sid, string sname)
            {
                state_id = sid;
                state_name = sname;
            }
        }

        /// <summary>
        /// One city entry carrying three name forms. The CN table supplies distinct cn, tw and en
        /// names. The TW table repeats the single city name in every slot, uses that name as the
        /// city id and uses "0" as the state id.
        /// </summary>
        public class CityInfo
        {
            public string state_id;
            public string city_id;
            public string city_name_cn;
            public string city_name_tw;
            public string city_name_en;

            public CityInfo(string sid, string cid, string cname_cn, string cname_tw, string cname_en)
            {
                state_id = sid;
                city_id = cid;
                city_name_cn = cname_cn;
                city_name_tw = cname_tw;
                city_name_en = cname_en;
            }
        }

        /// <summary>
        /// The full per-country state tables are filled once by _InitializeStaticPart and then read
        /// by GetStateList; each stays empty if loading its resource fails.
        /// </summary>
        private List<StateInfo> _FullCnStateInfoList = new List<StateInfo>();
        private List<StateInfo> _FullUsStateInfoList = new List<StateInfo>();
        private List<StateInfo> _FullCaStateInfoList = new List<StateInfo>();
        private List<StateInfo> _FullInStateInfoList = new List<StateInfo>();
        private List<StateInfo> _CurrentStateList = new List<StateInfo>();

        /// <summary>
        /// The full CN and TW city tables are filled once by _InitializeStaticPart and then
        /// filtered by GetCityList.
        /// </summary>
        private List<CityInfo> _FullCnCityInfoList = new List<CityInfo>();
        private List<CityInfo> _FullTwCityInfoList = new List<CityInfo>();
        private List<CityInfo> _CurrentCityInfoList = new List<CityInfo>();

        private object _RegionListLocker = new object();

        /// <summary>
        /// Sets up the model in order: network event subscription, embedded state and city tables,
        /// the region-list change handler, the full country list, and finally both the CN and
        /// worldwide country lists through RefreshForLanguageChange. The handlers are added with
        /// +=, so each call to Initial adds one more subscription to each event.
        /// </summary>
        public void Initial()
        {
            WriteLog("In", "Initial", 663);
            NetworkDetector.GetInstance().ChangedEvent += new NetworkDetector.Changed(_NetworkStatusChanged);

            _InitializeStaticPart();
            m_BasicParameterManager.RegionListChangedHandler += EventRegionListChangeCallback;
            _FullRegionInfoList = m_BasicParameterManager.GetFullCountryCodeList();
            // Passes null culture names and force = true; the call fills _FullWwRegionInfoList and
            // _FullCnRegionInfoList, which GetRegionList reads.
            RefreshForLanguageChange(null, null, true);
            WriteLog("Out", "Initial", 683);
        }

        /// <summary>
        /// _FullRegionInfoList feeds GetFullRegionList, while the separate CN and worldwide lists
        /// feed GetRegionList; the manager can replace the latter two at any time through
        /// EventRegionListChangeCallback.
        /// </summary>
        List<BriveriaApi.Utils.BasicParameter.CountryCodeItem> _FullRegionInfoList = new List<BriveriaApi.Utils.BasicParameter.CountryCodeItem>();
        List<BriveriaApi.Utils.BasicParameter.CountryCodeItem> _FullCnRegionInfoList = new List<BriveriaApi.Utils.BasicParameter.CountryCodeItem>();
        List<BriveriaApi.Utils.BasicParameter.CountryCodeItem> _FullWwRegionInfoList = new List<BriveriaApi.Utils.BasicParameter.CountryCodeItem>();
        /// <summary>
        /// Raised by the parameter manager. isCN chooses which cache gets the new list, and the
        /// list reference it receives is stored as is. A later GetRegionList call therefore sees
        /// the new countries at once.
        /// </summary>
        private void EventRegionListChangeCallback(bool isCN, List<BriveriaApi.Utils.BasicParameter.CountryCodeItem> countryList)
        {
            if (isCN)
            {
                _FullCnRegionInfoList = countryList;
            }
            else
            {
                _FullWwRegionInfoList = countryList;
            }
        }

        /// <summary>
        /// Reloads both country caches from the manager: GetCountryCodeList(false) for the
        /// worldwide list and GetCountryCodeList(true) for the CN list. This overwrites whatever
        /// EventRegionListChangeCallback stored before.
        /// </summary>
        public void RefreshForLanguageChange(string fromCiName, string toCiName, bool force = false)
        {
            _FullWwRegionInfoList = m_BasicParameterManager.GetCountryCodeList(false);
            _FullCnRegionInfoList = m_BasicParameterManager.GetCountryCodeList(true);
            WriteLog("Out", "RefreshForLanguageChange", 702);
        }
        
        /// <summary>
        /// Loads four state tables (CN, US, CA, IN) and two city tables (CN, TW) from embedded XML.
        /// Each loader catches its own exceptions, so one failed table leaves only that list empty
        /// and the others still load.
        /// </summary>
        public void _InitializeStaticPart()
        {
            WriteLog("Initial CN/US/CA States, CN/TW Cities, Education/Profession", "_InitializeStaticPart", 707);
             
            _FullCnStateInfoList = _GetFullStateList("zh-Hans-CN");
            _FullUsStateInfoList = _GetFullStateList("en-US");
            _FullCaStateInfoList = _GetFullStateList("en-CA");
            _FullInStateInfoList = _GetFullStateList("en-IN");

            _FullCnCityInfoList = _GetFullCityList("zh-Hans-CN");
            _FullTwCityInfoList = _GetFullCityList("zh-Hant-TW");
            WriteLog("Out", "_InitializeStaticPart", 717);
        }
        private void _NetworkStatusChanged(bool connected)
        {
        }

        /// <summary>
        /// Maps a culture name to an embedded state table: zh-Hans-CN reads the "cn" child of each
        /// node, while en-US, en-CA, fr-CA and en-IN read the "en" child. Any other name returns an
        /// empty list without loading anything. Any failure while loading or reading nodes is
        /// logged and also yields an empty list.
        /// </summary>
        private List<StateInfo> _GetFullStateList(string cultureInfoName)
        {
            try
            {
                List<StateInfo> result = new List<StateInfo>();
                Assembly asm = Assembly.GetExecutingAssembly();
                XmlDocument doc = new XmlDocument();
                string nodeName = "en";
                if (cultureInfoName == "zh-Hans-CN")
                {
                    doc.Load(asm.GetManifestResourceStream("UserCenter.RegionParams.cn_state_table.xml"));
                    nodeName = "cn";
                }
                else if (cultureInfoName == "en-US")
                {
                    doc.Load(asm.GetManifestResourceStream("UserCenter.RegionParams.us_state_table.xml"));
                }
                else if (cultureInfoName == "en-CA" || cultureInfoName == "fr-CA")
                {
                    doc.Load(asm.GetManifestResourceStream("UserCenter.RegionParams.ca_state_table.xml"));
                }
                else if (cultureInfoName == "en-IN")
                {
                    doc.Load(asm.GetManifestResourceStream("UserCenter.RegionParams.in_state_table.xml"));
                }
                else return result;//返回空的列表

                // GetElementsByTagName finds "id" elements at any depth. For example, <id
                // value="01"><en>Alpha</en></id> becomes StateInfo("01", "Alpha") when nodeName is
                // "en".
                XmlNodeList xmlnl = doc.DocumentElement.GetElementsByTagName("id");
                foreach (XmlNode node in xmlnl)
                {
                    // If a node lacks the value attribute or the language child, the lookup
                    // returns null and dereferencing it throws. The catch then discards every
                    // state read so far, not just the bad node.
                    string stateId = node.Attributes.GetNamedItem("value").Value;
                    string stateName = node.SelectSingleNode(nodeName).InnerText;
                    result.Add(new StateInfo(stateId, stateName));
                }
                       
                return result;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e, "", "_GetFullStateList", 789);
                return new List<StateInfo>();
            }
        }

        /// <summary>
        /// Exposes _CurrentStateList for binding; nothing here assigns it besides its empty initial
        /// value and this setter.
        /// </summary>
        public List<StateInfo> CurrentStateInfoList
        {
            get
            {
                return _CurrentStateList;
            }
            set
            {
                _CurrentStateList = value;
                NotifyPropertyChanged("CurrentStateInfoList");
            }
        }

        /// <summary>
        /// Reads the CN city table, where "State" elements carry an id attribute and contain "id"
        /// child elements. Each child holds a value attribute plus cn, tw and en name elements. A
        /// missing attribute or name element anywhere throws and empties the whole result.
        /// </summary>
        private List<CityInfo> _GetFullCnCityInfoList()
        {
            try
            {
                List<CityInfo> result = new List<CityInfo>();
                Assembly asm = Assembly.GetExecutingAssembly();
                XmlDocument doc = new XmlDocument();
                doc.Load(asm.GetManifestResourceStream("UserCenter.RegionParams.cn_city_table.xml"));

                // GetElementsByTagName matches State elements at any depth, but SelectNodes("id")
                // only takes direct children of each State, so deeper id elements are not read as
                // cities.
                foreach (XmlNode snode in doc.DocumentElement.GetElementsByTagName("State"))
                {
                    string stateId = snode.Attributes.GetNamedItem("id").Value;
                    foreach (XmlNode cnode in snode.SelectNodes("id"))
                    {
                        string cityId = cnode.Attributes.GetNamedItem("value").Value;
                        // The city keeps its parent State's id, which is what GetCityList later
                        // compares against the state_id argument.
                        result.Add(new CityInfo(stateId, cityId, cnode.SelectSingleNode("cn").InnerText,
                            cnode.SelectSingleNode("tw").InnerText, cnode.SelectSingleNode("en").InnerText));
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e, "", "_GetFullCnCityInfoList", 857);
                return new List<CityInfo>();
            }
        }

        /// <summary>
        /// Reads the TW city table, where each "City" element has only a name attribute. That name
        /// fills the city id and all three name slots, and every entry gets the state id "0".
        /// </summary>
        private List<CityInfo> _GetFullTwCityInfoList()
        {
            try
            {
                List<CityInfo> result = new List<CityInfo>();
                Assembly asm = Assembly.GetExecutingAssembly();
                XmlDocument doc = new XmlDocument();
                doc.Load(asm.GetManifestResourceStream("UserCenter.RegionParams.tw_city_table.xml"));

                foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName("City"))
                {
                    string cityName = node.Attributes.GetNamedItem("name").Value;
                    result.Add(new CityInfo("0", cityName, cityName, cityName, cityName));
                }
                return result;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e, "", "_GetFullTwCityInfoList", 887);
                return new List<CityInfo>();
            }
        }

        /// <summary>
        /// Two separate checks choose the loader: zh-Hans-CN gives the CN cities, zh-Hant-TW gives
        /// the TW cities, and any other name returns the empty list created at the start.
        /// </summary>
        private List<CityInfo> _GetFullCityList(string cultureInfoName)
        {
            List<CityInfo> cityList = new List<CityInfo>();

            if (cultureInfoName == "zh-Hans-CN")
            {
                cityList = _GetFullCnCityInfoList();
            }
            if (cultureInfoName == "zh-Hant-TW")
            {
                cityList = _GetFullTwCityInfoList();
            }

            return cityList;
        }

        /// <summary>
        /// Exposes _CurrentCityInfoList for binding; the setter raises notification only when a
        /// whole list is assigned.
        /// </summary>
        public List<CityInfo> CurrentCityInfoList
        {
            get
            {
                return _CurrentCityInfoList;
            }
            set
            {
                _CurrentCityInfoList = value;
                NotifyPropertyChanged("CurrentCityInfoList");
            }
        }

        /// <summary>
        /// Returns the manager's full country list directly, without converting it.
        /// </summary>
        private List<CountryCodeItem> _GetFullRegionList()
        {
            return this.m_BasicParameterManager.GetFullCountryCodeList();
        }
        
        private List<CountryCodeItem> _RegionInfoList = new List<CountryCodeItem>();
        public List<CountryCodeItem> RegionInfoList
        {
            get
            {
                return _RegionInfoList;
            }
            set
            {
                _RegionInfoList = value;
                NotifyPropertyChanged("RegionInfoList");
            }
        }

        /// <summary>
        /// Builds one combo entry per country in _FullRegionInfoList. The display text is the
        /// country name followed by the local name in parentheses when that name is not blank, for
        /// example "Taiwan" with local "臺灣" gives "Taiwan(臺灣)", while a blank local name leaves
        /// just "Taiwan". The abbreviation and the plain country name go in as the second and third
        /// constructor arguments.
        /// </summary>
        public List<ComboBoxItemInfo> GetFullRegionList()
        {
            List<ComboBoxItemInfo> result = new List<ComboBoxItemInfo>();
            _FullRegionInfoList.ForEach(item =>
            {
                ComboBoxItemInfo cbItem = new ComboBoxItemInfo(
                    item.country + (string.IsNullOrWhiteSpace(item.country_local) ? "" : "(" + item.country_local + ")"),
                        item.countryabbr, item.country, "");
                result.Add(cbItem);
            }
            );
            return result;
        }

        /// <summary>
        /// Only the exact string "zh-Hans-CN" selects the CN country list; any other code,
        /// including null or "zh-CN", selects the worldwide list. Entries are then built the same
        /// way as in GetFullRegionList.
        /// </summary>
        public List<ComboBoxItemInfo> GetRegionList(string bcp47Code)
        {
            bool isCN = bcp47Code == "zh-Hans-CN";
            List<ComboBoxItemInfo> result = new List<ComboBoxItemInfo>();
            // The cache chosen here may have been replaced by EventRegionListChangeCallback since
            // Initial ran, so two calls with the same code can return different lists.
            var regionInfoList = isCN ? _FullCnRegionInfoList : _FullWwRegionInfoList;
            regionInfoList.ForEach(item =>
            {
                ComboBoxItemInfo cbItem = new ComboBoxItemInfo(
                    item.country + (string.IsNullOrWhiteSpace(item.country_local) ? "" : "(" + item.country_local + ")"),
                        item.countryabbr, item.country, "");
                result.Add(cbItem);
            }
            );
            return result;
        }
        
        /// <summary>
        /// Converts the matching state table into combo entries, with the state name as display
        /// text and the state id as the second argument. TWN or any unknown code falls through
        /// every branch and returns an empty list, as does a table that failed to load.
        /// </summary>
        public List<ComboBoxItemInfo> GetStateList(string lang3)
        {
            List<ComboBoxItemInfo> result = new List<ComboBoxItemInfo>();

            if (lang3 == REGION_CN_LANG3)
            {
                _FullCnStateInfoList.ForEach(item =>
                {
                    ComboBoxItemInfo cbItem = new ComboBoxItemInfo(item.state_name, item.state_id, "", "");
                    result.Add(cbItem);
                });
            }
            else if (lang3 == REGION_USA_LANG3)
            {
                _FullUsStateInfoList.ForEach(item =>
                {
                    ComboBoxItemInfo cbItem = new ComboBoxItemInfo(item.state_name, item.state_id, "", "");
                    result.Add(cbItem);
                });
            }
            else if (lang3 == REGION_CAN_LANG3)
            {
                _FullCaStateInfoList.ForEach(item =>
                {
                    ComboBoxItemInfo cbItem = new ComboBoxItemInfo(item.state_name, item.state_id, "", "");
                    result.Add(cbItem);
                });
            }
            else if (lang3 == REGION_IN_LANG3)
            {
                _FullInStateInfoList.ForEach(item =>
                {
                    ComboBoxItemInfo cbItem = new ComboBoxItemInfo(item.state_name, item.state_id, "", "");
                    result.Add(cbItem);
                });
            }

            return result;
        }

        /// <summary>
        /// Returns the cities whose state_id equals the given one. For CHN the display text is the
        /// simplified-Chinese name; for TWN it is the traditional-Chinese slot. Every TW city
        /// carries state id "0", so GetCityList("TWN", "0") returns all of them, while any other
        /// state id returns none. Codes such as USA give an empty list.
        /// </summary>
        public List<ComboBoxItemInfo> GetCityList(string lang3, string state_id)
        {
            List<ComboBoxItemInfo> result = new List<ComboBoxItemInfo>();

            if (lang3 == REGION_CN_LANG3)
            {
                _FullCnCityInfoList.ForEach(item =>
                {
                    if (item.state_id == state_id)
                    {
                        // The parent state id goes in as the second argument and the city id as
                        // the third, so a selected entry identifies both levels.
                        ComboBoxItemInfo cbItem = new ComboBoxItemInfo(item.city_name_cn, item.state_id, item.city_id, "");
                        result.Add(cbItem);
                    }
                }
                );
            }
            else if (lang3 == REGION_TW_LANG3)
            {
                _FullTwCityInfoList.ForEach(item =>
                {
                    if (item.state_id == state_id)
                    {
                        // For TW entries the display text and the city id are the same string,
                        // because _GetFullTwCityInfoList copies the name into both.
                        ComboBoxItemInfo cbItem = new ComboBoxItemInfo(item.city_name_tw, item.state_id, item.city_id, "");
                        result.Add(cbItem);
                    }
                }
                );
            }
            return result;
        }
        #endregion
    }
}
