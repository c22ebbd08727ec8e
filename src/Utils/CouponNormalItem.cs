/*
 * A concrete coupon type that adds a factory for one preset coupon and otherwise keeps the base
 * behavior.
 */
using BI.Event.Defines;
using System.Collections.Generic;

namespace UserCenter.Utils
{
        public class CouponNormalItem : CouponItemBase
    {
        /// <summary>
        /// This builds a coupon with a fixed app id and in-app navigation path, an empty package
        /// name and preset tracking tags; the given parameters become its activation query.
        /// </summary>
        public static CouponNormalItem CreateWepCouponItem(Dictionary<string, string> parameters)
        {
            return new CouponNormalItem("MyBRIVERIA", string.Empty, "MainWindow:UserCenterRoot/ExtendedWarranty", parameters)
            {
                BIPage = BI_PAGES.MYASUS_MEMBER_CENTER_COUPON,
                BICategory = "COUPON_WEP_APCARE",
                BIActivateCategory = "COUPON_WEP_APCARE_Activate",
                BIAction = BI_BEHAVIOR.Click
            };
        }
        /// <summary>
        /// Passes everything to the base constructor unchanged.
        /// </summary>
        public CouponNormalItem(string appId, string pfn, string protocol, Dictionary<string, string> parameters)
            : base(appId, pfn, protocol, parameters) {  }
    }
}
