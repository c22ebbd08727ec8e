/*
 * Holds the bindable state of the account page: profile-edit and password flags, the service list,
 * and the account name, account and region labels. It also covers the user image choice, the
 * product grid and loading indicators, the product item width, the add-product content and the
 * no-coupon reason. Each property stores its value and raises PropertyChanged through
 * ViewModelBase, so the page updates whenever code assigns it. None of the setters validate the
 * value or compare it with the old one.
 */
using System;
using System.Collections.ObjectModel;

using System.Runtime.CompilerServices;

namespace UserCenter.ViewModel
{
    public class UserCenterPageV3Model : ViewModelBase
    {
        private bool _EditProfileEnabled = false;
        private bool _HasPassword = false;

        /// <summary>
        /// Starts as an empty collection. Items added to it notify through the collection itself,
        /// while assigning a whole new collection goes through the ServiceList setter.
        /// </summary>
        private ObservableCollection<ComboBoxItemInfo> _ServiceList = new ObservableCollection<ComboBoxItemInfo>();

        private string _CenterAccountNameText = String.Empty;
        private string _CenterAccountText = String.Empty;
        private string _CenterRegionText = String.Empty;

        /// <summary>
        /// Starts true, so the default image stays in use until code sets it false.
        /// </summary>
        private bool _UseDefaultUserImage = true;
        /// <summary>
        /// A plain private field with no property, so it raises no change notification and can't be
        /// bound.
        /// </summary>
        private string UserImageUrl = String.Empty;

        /// <summary>
        /// The page starts with the product grid hidden and the products list box shown, and both
        /// loading indicators off.
        /// </summary>
        private bool _MyProductGridVisible = false;
        private bool _ShowProductsListBox = true;

        private bool _ShowRefreshProductsLoading = false;

        private bool _CenterProductGridLoadingVisible = false;

        /// <summary>
        /// The item width stays at 220 until code assigns another value.
        /// </summary>
        private double _CenterProductItemWidth = 220;

        // Add Product Tab
        private string _CenterAddProductContent = String.Empty;

        /// <summary>
        /// Starts as an empty string, like the other text values, and is exposed through
        /// NoCouponReason.
        /// </summary>
        private string _NoCouponReason = "";

        public UserCenterPageV3Model(UserCenterPluginModel pluginModel, UserCenterRootV3 root) : base(pluginModel, root)
        {
            // Log lines from this model read "PageV3Model.<caller>".
            ClassName = "PageV3Model";
        }

        public bool EditProfileEnabled
        {
            get { return _EditProfileEnabled; }
            set
            {
                _EditProfileEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasPassword
        {
            get { return _HasPassword; }
            set
            {
                _HasPassword = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the whole collection raises PropertyChanged for ServiceList, so bindings
        /// switch to the new instance.
        /// </summary>
        public ObservableCollection<ComboBoxItemInfo> ServiceList
        {
            get
            {
                return _ServiceList;
            }
            set
            {
                _ServiceList = value;
                NotifyPropertyChanged();
            }
        }

        public string CenterAccountNameText
        {
            get
            {
                return _CenterAccountNameText;
            }
            set
            {
                _CenterAccountNameText = value;
                NotifyPropertyChanged();
            }
        }
        public string CenterAccountText
        {
            get
            {
                return _CenterAccountText;
            }
            set
            {
                _CenterAccountText = value;

                NotifyPropertyChanged();
            }
        }
        public string CenterRegionText
        {
            get
            {
                return _CenterRegionText;
            }
            set
            {
                _CenterRegionText = value;

                NotifyPropertyChanged();
            }
        }

        public bool UseDefaultUserImage
        {
            get
            {
                return _UseDefaultUserImage;
            }
            set
            {
                _UseDefaultUserImage = value;

                NotifyPropertyChanged();
            }
        }

        public bool MyProductGridVisible
        {
            get
            {
                return _MyProductGridVisible;
            }
            set
            {
                _MyProductGridVisible = value;

                NotifyPropertyChanged();
            }
        }

        public bool ShowProductsListBox
        {
            get
            {
                return _ShowProductsListBox;
            }
            set
            {
                _ShowProductsListBox = value;

                NotifyPropertyChanged();
            }
        }

        public bool ShowRefreshProductsLoading
        {
            get
            {
                return _ShowRefreshProductsLoading;
            }
            set
            {
                _ShowRefreshProductsLoading = value;

                NotifyPropertyChanged();
            }
        }

        public bool CenterProductGridLoadingVisible
        {
            get
            {
                return _CenterProductGridLoadingVisible;
            }
            set
            {
                _CenterProductGridLoadingVisible = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Any double is accepted; zero or negative widths are stored as given.
        /// </summary>
        public double CenterProductItemWidth
        {
            get
            {
                return _CenterProductItemWidth;
            }
            set
            {
                _CenterProductItemWidth = value;

                NotifyPropertyChanged();
            }
        }

        public string CenterAddProductContent
        {
            get { return _CenterAddProductContent; }
            set
            {
                _CenterAddProductContent = value;
                NotifyPropertyChanged();
            }
        }

        public string NoCouponReason
        {
            get
            {
                return _NoCouponReason;
            }
            set
            {
                _NoCouponReason = value;
                NotifyPropertyChanged();
            }
        }
    }
}
