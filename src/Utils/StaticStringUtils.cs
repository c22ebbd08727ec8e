/*
 * The redeem dialog's texts, read from the current language table at each use, so they follow a
 * language change. The table's values have already been through LanguageManager.ModifyAppName.
 */
namespace UserCenter.Utils
{
    public static class StaticStringUtils
    {
        public static string RedeemActivate
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_ACTIVATE); }
        }

        public static string RedeemActivateBriveriaPcFriendCoupon
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_ACTIVATE_BRIVERIA_PC_FRIEND_COUPON); }
        }

        /// <summary>
        /// Holds "&lt;%plan%&gt;", which the dialog replaces with the plan's name (RedeemPlus, RedeemPro or
        /// RedeemUltra). The table key is this property's name; RedeemEnjoyGlideXForOneYear has no plan in it.
        /// </summary>
        public static string RedeemGlidexOneYearTrial
        {
            get { return LanguageManager.GetDynamicMember("RedeemGlidexOneYearTrial"); }
        }

        public static string RedeemHaveBriveriaPcFriendCoupon
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_HAVE_BRIVERIA_PC_FRIEND_COUPON); }
        }

        public static string RedeemNotNow
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_NOT_NOW); }
        }

        public static string RedeemPlus
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_PLUS); }
        }

        public static string RedeemPro
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_PRO); }
        }

        public static string RedeemUltra
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_ULTRA); }
        }

        /// <summary>
        /// Followed by "start - end" in the activation dialog.
        /// </summary>
        public static string RedeemValidityPeriod
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_VALIDATY_PERIOD); }
        }

        /// <summary>
        /// The page listing the products whose coupons the terms cover, opened from the terms' first line.
        /// </summary>
        public static string RedeemTCMessage1FaqUrl
        {
            get { return LanguageManager.GetDynamicMember(LanguageManager.TEXT_REDEEM_TC_PRDUCT_LIST_FAQ_URL); }
        }
    }
}
