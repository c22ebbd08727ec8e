namespace UserCenter.Utils
{
    /// <summary>
    /// What the account's last order of an app, while it has not expired, means for its coupons.
    /// </summary>
    public enum LastOrderType
    {
        LastOrderNo,            // no order, or the last one expired or about to: any coupon can be activated
        LastOrderNonCoupon,     // a paid plan is running: used coupons are only kept to be removed
        LastOrderCoupon         // a coupon is running: only that coupon stays, the other used ones can be removed
    }
}
