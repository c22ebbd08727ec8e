/*
 * Models coupon categories for the account center: each category carries a display name, an icon
 * and launch data, and holds an observable list of coupon items. CouponCatoeryItem keeps the
 * shared display state and raises PropertyChanged on every set, so WPF bindings refresh.
 * CouponAppItem and CouponNormalAppItem add launch data. Their AddRedeem methods accept only one
 * item type each and stamp the category's name, icon and launch data onto every item they add, so
 * each listed coupon carries its category's identity. Static factory methods build the known
 * categories with fixed icon and launch strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace UserCenter.Utils
{
    public class CouponCatoeryItem : INotifyPropertyChanged
    {
        public const string CouponAppIdGlideX = "GlideX";
        public const string CouponAppIdMyBRIVERIA = "MyBRIVERIA";

        public enum CouponCategory
        {
            CouponCategoryApp,
            CouponCategoryNormal
        };

        /// <summary>
        /// These three fields are assigned only in the constructor.
        /// </summary>
        public readonly CouponCategory Category;
        public readonly string Id;
        public readonly string AppName;

        private string _AppDisplayName = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; the properties below pass their names
        /// explicitly instead of relying on the caller-name default.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string AppDisplayName
        {
            get { return _AppDisplayName; }
            set
            {
                // The event fires on every assignment, even when the value is unchanged.
                _AppDisplayName = value;
                NotifyPropertyChanged("AppDisplayName");
            }
        }

        private string _ImageIconUri = string.Empty;

        public string ImageIconUri
        {
            get { return _ImageIconUri; }
            set
            {
                // If building the Uri or the image throws, for example on the default empty icon
                // path, the error is logged and the packaged default image is shown; _ImageIconUri
                // keeps its previous value, so after construction with "" the getter still returns
                // "" while an image is displayed.
                try
                {
                    Uri imageUri = new Uri(value);
                    ImageSource = new BitmapImage(imageUri);
                    _ImageIconUri = value;
                }
                catch (Exception e)
                {
                    MiscUtils.WriteAccountExceptionLog(e, "CouponItemBase", "ImageIconUri", 73);
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/GarteDor;component/Images/Redeem/Project/redeem_default.png"));
                }
            }
        }

        private BitmapImage _ImageSource = null;

        public BitmapImage ImageSource
        {
            get => _ImageSource;
            set
            {
                _ImageSource = value;
                // Any assignment, including the fallback image or null, sets ShowImage to true,
                // and ShowImage raises its notification before ImageSource raises its own.
                ShowImage = true;
                NotifyPropertyChanged("ImageSource");
            }
        }

        private bool _ShowImage = false;
        public bool ShowImage
        {
            get { return _ShowImage; }
            set
            {
                _ShowImage = value;
                NotifyPropertyChanged("ShowImage");
            }
        }

        /// <summary>
        /// Adding or removing items is reported by the collection itself, while replacing the whole
        /// list goes through the setter's notification.
        /// </summary>
        private ObservableCollection<CouponItemBase> _CouponItemList = new ObservableCollection<CouponItemBase>();

        public ObservableCollection<CouponItemBase> CouponItemList
        {
            get { return _CouponItemList; }
            set
            { 
                _CouponItemList = value;
                NotifyPropertyChanged("CouponItemList");
            }
        }

        /// <summary>
        /// The display name and icon go through their property setters, so the icon is loaded, or
        /// replaced by the default, while the object is being constructed.
        /// </summary>
        public CouponCatoeryItem(CouponCategory category, string appId, string appName, string appDisplayName, string iconUriPath = "")
        {
            Category = category;
            Id = appId;
            AppName = appName;
            AppDisplayName = appDisplayName;
            ImageIconUri = iconUriPath;
        }

        private bool _ShowShadow = false;
        public bool ShowShadow
        {
            get { return _ShowShadow; }
            set
            {
                _ShowShadow = value;
                NotifyPropertyChanged("ShowShadow");
            }
        }
    }

    public class CouponAppItem : CouponCatoeryItem
    {
        public readonly string PFN;
        public readonly string Protocol;
        public readonly Dictionary<string, string> Parameters;

        /// <summary>
        /// A null parameters argument becomes a new empty dictionary, so Parameters is never null;
        /// a dictionary that is passed in is stored as the same instance.
        /// </summary>
        public CouponAppItem(string appId, string appName, string appDisplayName, string iconUriPath, string pfn, string protocol, Dictionary<string, string> parameters = null)
            : base(CouponCategory.CouponCategoryApp, appId, appName, appDisplayName, iconUriPath)
        {
            PFN = pfn;
            Protocol = protocol;

            if (parameters == null)
            {
                Parameters = new Dictionary<string, string>();
            }
            else
            {
                Parameters = parameters;
            }
        }

        /// <summary>
        /// Returns a category only for the one recognised app name and null for any other name, so
        /// callers must check the result.
        /// </summary>
        public static CouponAppItem CreateItem(string appName, string displayName)
        {
            if (appName == CouponCatoeryItem.CouponAppIdGlideX)
            {
                return CouponAppItem.CreateCouponGlideXItem(displayName);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same constant for both Id and AppName, passes a fixed package name and shell
        /// launch path, and leaves Parameters empty.
        /// </summary>
        public static CouponAppItem CreateCouponGlideXItem(string displayName)
        {
            return new CouponAppItem(
                CouponCatoeryItem.CouponAppIdGlideX,
                CouponCatoeryItem.CouponAppIdGlideX,
                displayName,
                "pack://application:,,,/GarteDor;component/Images/Redeem/Project/GlideX.png",
                "B9ECED6F.Glidex_qmba6cd70vzyy",
                "shell:appsFolder\\B9ECED6F.Glidex_qmba6cd70vzyy!App");
        }

        /// <summary>
        /// Returns an empty string for every category.
        /// </summary>
        public string GetActivateString()
        {
            switch (Category)
            {
                case CouponCatoeryItem.CouponCategory.CouponCategoryApp:
                    return "";
                case CouponCatoeryItem.CouponCategory.CouponCategoryNormal:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only RedeemItem instances are added; other items are ignored without notice. Before an
        /// item is added, its name, display name, icon URI, PFN and Protocol are overwritten with
        /// this category's values.
        /// </summary>
        public void AddRedeem(CouponItemBase item)
        {
            if (item is RedeemItem)
            {
                item.AppName = AppName;
                item.AppDisplayName = AppDisplayName;
                item.ImageIconUri = ImageIconUri;
                item.PFN = PFN;
                item.Protocol = Protocol;
                CouponItemList.Add(item);
            }
        }
    }
    public class CouponNormalAppItem : CouponCatoeryItem
    {
        /// <summary>
        /// Unlike in CouponAppItem, Protocol here is a writable field, and this class has no PFN.
        /// </summary>
        public string Protocol;
        public readonly Dictionary<string, string> Parameters;
        /// <summary>
        /// CouponNormalAppItem Constructor.
        /// </summary>
        /// <param name="appId"> Application Id</param>
        /// <param name="appName"></param>
        /// <param name="appDisplayName"></param>
        /// <param name="iconUriPath"></param>
        /// <param name="protocol"></param>
        public CouponNormalAppItem(string appId, string appName, string appDisplayName, string iconUriPath, string protocol, Dictionary<string, string> parameters = null) : base(CouponCategory.CouponCategoryNormal, appId, appName, appDisplayName, iconUriPath)
        {
            Protocol = protocol;
            if (parameters == null)
            {
                Parameters = new Dictionary<string, string>();
            }
            else
            {
                Parameters = parameters;
            }
        }

        /// <summary>
        /// Creates the MyBRIVERIA category with a fixed protocol string that names a route inside
        /// the main window, using the caller's name, icon and parameters.
        /// </summary>
        public static CouponNormalAppItem CreateMyBRIVERIAWepAppItem(string appName, string appDisplayName, string iconUriPath, Dictionary<string, string> parameters)
        {
            return new CouponNormalAppItem(
                CouponCatoeryItem.CouponAppIdMyBRIVERIA,
                appName,
                appDisplayName,
                iconUriPath,
                "MainWindow:UserCenterRoot/ExtendedWarranty",
                parameters);
        }

        /// <summary>
        /// Only CouponNormalItem instances are added. They receive the category's name, display
        /// name, icon URI and Protocol but no PFN, and any other item type is ignored.
        /// </summary>
        public void AddRedeem (CouponItemBase item)
        {
            if (item is CouponNormalItem)
            {
                item.AppName = AppName;
                item.AppDisplayName = AppDisplayName;
                item.ImageIconUri = ImageIconUri;
                item.Protocol = Protocol;
                CouponItemList.Add(item);
            }
        }
    }
}
