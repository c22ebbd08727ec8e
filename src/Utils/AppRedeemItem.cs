/*
 * One app of the redeem dialog with the coupons of the account's products for it. CreateItem builds it
 * from the app's name in RedeemUtils.CouponAppDictionary: the project number comes from there, the
 * PFN, launch protocol and icon from the app's coupon category (CouponAppItem), so the dialog can start
 * the app or open its store page. AddRedeem stamps this app on each coupon it lists, the way the coupon
 * categories stamp theirs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UserCenter.Utils
{
    public class AppRedeemItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public AppRedeemItem(int project, string appName, string pfn, string protocol, string iconUriPath)
        {
            Project = project;
            AppName = appName;
            PFN = pfn;
            Protocol = protocol;
            ImageIconUri = iconUriPath;
        }

        /// <summary>
        /// The app under its name in RedeemUtils.CouponAppDictionary. An app without a coupon category
        /// gets no PFN or protocol (its coupons can be activated, not launched) and the default icon.
        /// </summary>
        public static AppRedeemItem CreateItem(string appName)
        {
            int project = RedeemUtils.CouponAppDictionary.FirstOrDefault(pair => pair.Value == appName).Key;
            CouponAppItem category = CouponAppItem.CreateItem(appName, appName);
            if (category == null)
            {
                return new AppRedeemItem(project, appName, string.Empty, string.Empty, string.Empty);
            }
            return new AppRedeemItem(project, appName, category.PFN, category.Protocol, category.ImageIconUri);
        }

        public int Project { get; private set; }

        public string AppName { get; private set; }

        public string PFN { get; private set; }

        public string Protocol { get; private set; }

        public string ImageIconUri { get; private set; }

        private ObservableCollection<RedeemItem> _RedeemList = new ObservableCollection<RedeemItem>();
        public ObservableCollection<RedeemItem> RedeemList
        {
            get { return _RedeemList; }
            set
            {
                _RedeemList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Lists the coupon under this app, after stamping the app's name, project, PFN, protocol and icon
        /// on it. The icon goes only when there is one, so the coupon keeps its default image otherwise.
        /// </summary>
        public void AddRedeem(RedeemItem item)
        {
            item.AppId = AppName;
            item.AppName = AppName;
            item.AppDisplayName = AppName;
            item.Project = Project;
            item.PFN = PFN;
            item.Protocol = Protocol;
            if (!string.IsNullOrEmpty(ImageIconUri))
            {
                item.ImageIconUri = ImageIconUri;
            }
            RedeemList.Add(item);
        }
    }
}
