/*
 * Holds one coupon entry for a data-bound view: identity fields for the target app, display texts,
 * status and qualification flags, an icon, and tracking tags. Each bindable property setter stores
 * its value and then raises PropertyChanged through NotifyPropertyChanged, so the UI refreshes on
 * every assignment, even when the value is unchanged. The display name, subtitle and description
 * setters also rebuild RedeemAutoName, so setting it directly lasts only until the next of those
 * setters runs. Setting ImageIconUri loads the icon bitmap or falls back to a packaged default.
 * GetActivationString turns Protocol and Parameters into a query-style string.
 */
using BI.Event.Defines;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace UserCenter.Utils
{
        /// <summary>
        /// With opt-out serialization, Json.NET writes every public field and property unless it is
        /// marked JsonIgnore, so new public members become part of the serialized coupon.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
    public class CouponItemBase: INotifyPropertyChanged
    {
                /// <summary>
                /// Tracking page and behavior tags; nothing sets them here, and the
                /// CouponNormalItem factory fills them in through an object initializer.
                /// </summary>
                public BI_PAGES BIPage;
        public BI_BEHAVIOR BIAction;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument and the event names the property that changed.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));                
            }
        }

                public string AppId = string.Empty;
        public string AppName = string.Empty;
        public string PFN = string.Empty;
        public string Protocol = string.Empty;
        /// <summary>
        /// Readonly only stops reassignment after construction; the constructor replaces this
        /// default dictionary with the caller's, which may be null.
        /// </summary>
        public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public BI_SUBJECTS BISubject = BI_SUBJECTS.MYASUS_ACCOUNT_CENTER;
        public string BICategory = string.Empty;
        public string BIActivateCategory = string.Empty;
        private string _AppDisplayName = string.Empty;
        public string AppDisplayName
        {
            get { return _AppDisplayName; }
            set
            {
                _AppDisplayName = value;
                NotifyPropertyChanged();
                // Empty parts still get their separators. For example, display name "Notes" with
                // empty subtitle and description gives "Notes" followed by two spaces.
                this.RedeemAutoName = _AppDisplayName + " " + this.RedeemSubTitle + " " + this.RedeemDesc;
            }
        }
        
        private CouponStatus _CouponStatus = CouponStatus.Empty;
        public CouponStatus CouponStatus
        {
            get { return _CouponStatus; }
            set
            {
                _CouponStatus = value;
                // The message uses this object's ToString() (the type name unless a subclass
                // overrides it) and the new status, giving one debug line per assignment.
                MiscUtils.WriteAccountDebugLog(string.Format("{0} => {1}", this, value));
                NotifyPropertyChanged();
            }
        }
        
        private string _ImageIconUri = string.Empty;
        public string ImageIconUri
        {
            get => _ImageIconUri;
            // On success, the setter stores the string and builds the bitmap. On any failure it
            // logs the error, shows the default image and keeps the previous string, so the getter
            // may not return what was last assigned.
            set
            {                
                try
                {   
                    // A null value or a relative string such as "icon.png" makes the Uri
                    // constructor throw, which sends control to the fallback branch.
                    Uri uri = new Uri(value);
                    ImageSource = new BitmapImage(uri);

                    // This is assigned only after the bitmap is created, so a failed load never
                    // records the rejected string.
                    _ImageIconUri = value;
                }
                catch (Exception exp)
                {
                    MiscUtils.WriteAccountExceptionLog(exp, "CouponItemBase");
                    // A pack URI loads the default image from the application's own resources, so
                    // the fallback does not depend on the failed input.
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/GarteDor;component/Images/Redeem/Project/redeem_default.png"));
                }
            }
        }

        private string _RedeemTitle = string.Empty;
        private string _RedeemSubTitle = string.Empty;
        private string _RedeemDesc = string.Empty;

                /// <summary>
                /// Starts empty and stays empty until one of the composing setters runs.
                /// </summary>
                private string _RedeemAutoName = "";

        
        private bool _RedeemQualified = false;
        public bool RedeemQualified
        {
            get { return _RedeemQualified; }
            set
            {
                _RedeemQualified = value;
                NotifyPropertyChanged();
            }
        }
        
        private bool _RedeemReadyToRedeem = false;
        public bool RedeemReadyToRedeem
        {
            get { return _RedeemReadyToRedeem; }
            set
            {
                _RedeemReadyToRedeem = value;
                NotifyPropertyChanged();
            }
        }
        
        private bool _IsRedeemVisibility = false;
        public bool IsRedeemVisibility
        {
            get { return _IsRedeemVisibility; }
            set
            {
                _IsRedeemVisibility = value;
                NotifyPropertyChanged();
            }
        }

        private string _RedeemDetailSubTitle = string.Empty;
        private string _RedeemDetailQualifiedActionTitle = string.Empty;
        private string _RedeemDetailQualifiedActionBody = string.Empty;
        private string _RedeemDetailQualifiedActionFoot = string.Empty;
        private string _RedeemDetailQualifiedButtonContent = string.Empty;
        /// <summary>
        /// Unlike the other flags, this starts true, so the qualified button is enabled unless a
        /// caller turns it off.
        /// </summary>
        private bool _RedeemDetailQualifiedButtonEnabled = true;
        private string _RedeemDetailNotQualifiedActionTitle = string.Empty;
        private string _RedeemDetailNotQualifiedActionGet = string.Empty;
        private string _RedeemDetailNotQualifiedActionGetUrl = string.Empty;
        private string _RedeemDetailQualifiedDescriptionBody = string.Empty;
        private string _RedeemDetailNotQualifiedDescriptionTitle = string.Empty;
        private string _RedeemDetailNotQualifiedDescriptionBody = string.Empty;        
        
        /// <summary>
        /// Excluded from serialization because it is built from ImageIconUri on assignment, not
        /// stored state.
        /// </summary>
        [JsonIgnore]
        public BitmapImage ImageSource
        {
            get => _ImageSource;
            set
            {                
                _ImageSource = value;
                NotifyPropertyChanged();
            }
        }
        
        
        private BitmapImage _ImageSource;
        
        /// <summary>
        /// Only the identity fields are set here; display texts, flags, icon and tracking tags are
        /// assigned afterwards, each raising its own change notification.
        /// </summary>
        public CouponItemBase(string appId, string pfn, string protocol, Dictionary<string, string> parameters)
        {
            AppId = appId;
            PFN = pfn;
            Protocol = protocol;
            // The caller's dictionary is used directly, so later changes the caller makes to it
            // show up in GetActivationString.
            Parameters = parameters;
        }
        public string RedeemTitle
        {
            get { return _RedeemTitle; }
            set
            {
                _RedeemTitle = value;
                NotifyPropertyChanged();
                // This recomputes RedeemAutoName from the display name, subtitle and description,
                // the same expression the other composing setters use.
                this.RedeemAutoName = _AppDisplayName + " " + this.RedeemSubTitle + " " + this.RedeemDesc;
            }
        }

        public string RedeemSubTitle
        {
            get { return _RedeemSubTitle; }
            set
            {
                _RedeemSubTitle = value;
                NotifyPropertyChanged();
                this.RedeemAutoName = _AppDisplayName + " " + this.RedeemSubTitle + " " + this.RedeemDesc;
            }
        }

        public string RedeemDesc
        {
            get { return _RedeemDesc; }
            set
            {
                _RedeemDesc = value;
                NotifyPropertyChanged();
                this.RedeemAutoName = _AppDisplayName + " " + this.RedeemSubTitle + " " + this.RedeemDesc;
            }
        }

        /// <summary>
        /// The public setter lets a caller override the composed name, but any later change to the
        /// display name, title, subtitle or description rebuilds it.
        /// </summary>
        public string RedeemAutoName
        {
            get { return _RedeemAutoName; }
            set
            {
                _RedeemAutoName = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailSubTitle
        {
            get { return _RedeemDetailSubTitle; }
            set
            {
                _RedeemDetailSubTitle = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailQualifiedActionTitle
        {
            get { return _RedeemDetailQualifiedActionTitle; }
            set
            {
                _RedeemDetailQualifiedActionTitle = value;
                NotifyPropertyChanged();
            }
        }
        public string RedeemDetailQualifiedActionBody
        {
            get { return _RedeemDetailQualifiedActionBody; }
            set
            {
                _RedeemDetailQualifiedActionBody = value;
                NotifyPropertyChanged();
            }
        }
        public string RedeemDetailQualifiedActionFoot
        {
            get { return _RedeemDetailQualifiedActionFoot; }
            set
            {
                _RedeemDetailQualifiedActionFoot = value;
                NotifyPropertyChanged();
            }
        }
        public string RedeemDetailQualifiedButtonContent
        {
            get { return _RedeemDetailQualifiedButtonContent; }
            set
            {
                _RedeemDetailQualifiedButtonContent = value;
                NotifyPropertyChanged();
            }
        }

        public bool RedeemDetailQualifiedButtonEnabled
        {
            get { return _RedeemDetailQualifiedButtonEnabled; }
            set
            {
                _RedeemDetailQualifiedButtonEnabled = value;
                NotifyPropertyChanged();
            }
        }
        public string RedeemDetailNotQualifiedActionTitle
        {
            get { return _RedeemDetailNotQualifiedActionTitle; }
            set
            {
                _RedeemDetailNotQualifiedActionTitle = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailNotQualifiedActionGet
        {
            get { return _RedeemDetailNotQualifiedActionGet; }
            set
            {
                _RedeemDetailNotQualifiedActionGet = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailNotQualifiedActionGetUrl
        {
            get { return _RedeemDetailNotQualifiedActionGetUrl; }
            set
            {
                _RedeemDetailNotQualifiedActionGetUrl = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailQualifiedDescriptionBody
        {
            get { return _RedeemDetailQualifiedDescriptionBody; }
            set
            {
                _RedeemDetailQualifiedDescriptionBody = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailNotQualifiedDescriptionTitle
        {
            get { return _RedeemDetailNotQualifiedDescriptionTitle; }
            set
            {
                _RedeemDetailNotQualifiedDescriptionTitle = value;
                NotifyPropertyChanged();
            }
        }

        public string RedeemDetailNotQualifiedDescriptionBody
        {
            get { return _RedeemDetailNotQualifiedDescriptionBody; }
            set
            {
                _RedeemDetailNotQualifiedDescriptionBody = value;
                NotifyPropertyChanged();
            }
        }

                /// <summary>
                /// Virtual so subclasses can build a different activation string; callers get the
                /// protocol alone when there are no parameters.
                /// </summary>
                public virtual string GetActivationString()
        {
            if (Parameters != null && Parameters.Count > 0)
            {
                // Keys and values are joined as given, with no escaping, in the dictionary's
                // enumeration order. For example, Protocol "app:open" with {id: 7, tab: a} gives
                // "app:open?id=7&tab=a".
                return Protocol + "?" + string.Join("&", Parameters.Keys.Select(k => k + "=" + Parameters[k]).ToArray());
            }

            // A null or empty Parameters dictionary yields just Protocol, with no trailing "?".
            return Protocol;
        }
    }
}
