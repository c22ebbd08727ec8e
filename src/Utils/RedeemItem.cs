/*
 * One coupon of one product, as the redeem query lists it (SN, model, SKU name, effective date, usage
 * period in days), plus what the redeem dialog works out for it: whether it is used, whether it is the
 * coupon of the account's running order, whether it may or did get removed from the list. The app's
 * name, icon, PFN, protocol and project are stamped on it by the AppRedeemItem it is added to.
 * A second kind of item, made by the two-string constructor, is the empty slot shown at the end of an
 * app's list when no coupon is left to show; it starts removed (hidden).
 * Removed coupons are saved as JSON and compared with the next query through IsSameRedeem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UserCenter.Utils
{
    public class RedeemItem : CouponItemBase
    {
        /// <summary>
        /// Serialised removed items come back through this one.
        /// </summary>
        [JsonConstructor]
        private RedeemItem() : base(string.Empty, string.Empty, string.Empty, new Dictionary<string, string>())
        {
        }

        /// <summary>
        /// A coupon from the redeem query.
        /// </summary>
        public RedeemItem(string sn, string model, string skuName, string effectiveDate, string usagePeriod, string moreInfo, string moreInfoUrl)
            : this()
        {
            SN = sn ?? string.Empty;
            Model = model ?? string.Empty;
            RedeemSkuName = skuName ?? string.Empty;
            RedeemEffectiveDate = effectiveDate ?? string.Empty;
            RedeemUsagePeriod = usagePeriod ?? string.Empty;
            MoreInfo = moreInfo ?? string.Empty;
            MoreInfoUrl = moreInfoUrl ?? string.Empty;
        }

        /// <summary>
        /// The empty slot of an app's list: hidden until the list has nothing else to show.
        /// </summary>
        public RedeemItem(string emptyTitle, string moreInfoUrl)
            : this()
        {
            IsEmpty = true;
            RedeemTitle = emptyTitle ?? string.Empty;
            MoreInfoUrl = moreInfoUrl ?? string.Empty;
            RedeemRemoved = true;
        }

        private string _SN = string.Empty;
        public string SN
        {
            get { return _SN; }
            set
            {
                _SN = value;
                NotifyPropertyChanged();
            }
        }

        private string _Model = string.Empty;
        public string Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                NotifyPropertyChanged();
            }
        }

        private string _RedeemSkuName = string.Empty;
        /// <summary>
        /// The coupon's SKU name; "coupon_N_" in it gives the plan (see RedeemCouponType).
        /// </summary>
        public string RedeemSkuName
        {
            get { return _RedeemSkuName; }
            set
            {
                _RedeemSkuName = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("RedeemCouponType");
            }
        }

        /// <summary>
        /// The plan named by "coupon_1_" (Plus), "coupon_2_" (Pro) or "coupon_3_" (Ultra) in the SKU name;
        /// Pro when the name carries no number.
        /// </summary>
        [JsonIgnore]
        public CouponType RedeemCouponType
        {
            get
            {
                Match match = Regex.Match(RedeemSkuName ?? string.Empty, "coupon_([0-9]+)_");
                if (match.Success && Enum.IsDefined(typeof(CouponType), int.Parse(match.Groups[1].Value)))
                {
                    return (CouponType)int.Parse(match.Groups[1].Value);
                }
                return CouponType.CouponTypePro;
            }
        }

        private string _RedeemEffectiveDate = string.Empty;
        /// <summary>
        /// When the coupon was activated, in milliseconds since 1970 as the service gives it; empty while
        /// unused.
        /// </summary>
        public string RedeemEffectiveDate
        {
            get { return _RedeemEffectiveDate; }
            set
            {
                _RedeemEffectiveDate = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("RedeemValidity");
            }
        }

        private string _RedeemUsagePeriod = string.Empty;
        /// <summary>
        /// How many days the plan runs once the coupon is activated.
        /// </summary>
        public string RedeemUsagePeriod
        {
            get { return _RedeemUsagePeriod; }
            set
            {
                _RedeemUsagePeriod = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("RedeemValidity");
            }
        }

        /// <summary>
        /// The used coupon's validity, "start - end" as the activation dialog words it: from its effective date
        /// for its usage period. Empty while unused or when a date is missing.
        /// </summary>
        [JsonIgnore]
        public string RedeemValidity
        {
            get
            {
                string start = RedeemUtils.ConvertMillisecondToDateString(RedeemEffectiveDate);
                double days;
                if (!Redeemed || string.IsNullOrEmpty(start) || !double.TryParse(RedeemUsagePeriod, NumberStyles.Float, CultureInfo.InvariantCulture, out days))
                {
                    return string.Empty;
                }
                long end = long.Parse(RedeemEffectiveDate.Trim(), CultureInfo.InvariantCulture) + (long)TimeSpan.FromDays(days).TotalMilliseconds;
                return start + " - " + RedeemUtils.ConvertMillisecondToDateString(end.ToString(CultureInfo.InvariantCulture));
            }
        }

        private string _MoreInfo = string.Empty;
        public string MoreInfo
        {
            get { return _MoreInfo; }
            set
            {
                _MoreInfo = value;
                NotifyPropertyChanged();
            }
        }

        private string _MoreInfoUrl = string.Empty;
        public string MoreInfoUrl
        {
            get { return _MoreInfoUrl; }
            set
            {
                _MoreInfoUrl = value;
                NotifyPropertyChanged();
            }
        }

        private int _Project = 0;
        /// <summary>
        /// The redeem service's number of the app (a key of RedeemUtils.CouponAppDictionary).
        /// </summary>
        public int Project
        {
            get { return _Project; }
            set
            {
                _Project = value;
                NotifyPropertyChanged();
            }
        }

        private bool _IsEmpty = false;
        public bool IsEmpty
        {
            get { return _IsEmpty; }
            set
            {
                _IsEmpty = value;
                NotifyPropertyChanged();
            }
        }

        private bool _Redeemed = false;
        /// <summary>
        /// The coupon was activated.
        /// </summary>
        public bool Redeemed
        {
            get { return _Redeemed; }
            set
            {
                _Redeemed = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("RedeemValidity");
            }
        }

        private bool _RedeemToBeRemoved = false;
        /// <summary>
        /// The coupon was used and another order now runs: its button removes it from the list.
        /// </summary>
        public bool RedeemToBeRemoved
        {
            get { return _RedeemToBeRemoved; }
            set
            {
                _RedeemToBeRemoved = value;
                NotifyPropertyChanged();
            }
        }

        private bool _RedeemRemoved = false;
        /// <summary>
        /// The user removed the coupon from the list (or, for the empty slot, there is something else to show).
        /// </summary>
        public bool RedeemRemoved
        {
            get { return _RedeemRemoved; }
            set
            {
                _RedeemRemoved = value;
                NotifyPropertyChanged();
            }
        }

        private bool _IsLastValidOrder = false;
        /// <summary>
        /// The account's running order is this coupon's.
        /// </summary>
        public bool IsLastValidOrder
        {
            get { return _IsLastValidOrder; }
            set
            {
                _IsLastValidOrder = value;
                NotifyPropertyChanged();
            }
        }

        private LastOrderType _LastValidOrderType = LastOrderType.LastOrderNo;
        public LastOrderType LastValidOrderType
        {
            get { return _LastValidOrderType; }
            set
            {
                _LastValidOrderType = value;
                NotifyPropertyChanged();
            }
        }

        private string _LastValidOrderStartDate = string.Empty;
        /// <summary>
        /// Start date of the account's running order, as RedeemUtils.GetDateString writes it.
        /// </summary>
        public string LastValidOrderStartDate
        {
            get { return _LastValidOrderStartDate; }
            set
            {
                _LastValidOrderStartDate = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The same coupon: same product (SN and model) and same SKU. The app stamp is not compared, as a
        /// freshly queried item does not carry it yet.
        /// </summary>
        public bool IsSameRedeem(RedeemItem item)
        {
            if (item == null || IsEmpty || item.IsEmpty)
            {
                return false;
            }
            return string.Equals(SN, item.SN, StringComparison.Ordinal)
                && string.Equals(Model, item.Model, StringComparison.Ordinal)
                && string.Equals(RedeemSkuName, item.RedeemSkuName, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return "RedeemItem(" + AppName + ", " + Project + ", " + SN + ", " + RedeemSkuName + ")";
        }
    }
}
