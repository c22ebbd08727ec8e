namespace UserCenter.Utils
{
    /// <summary>
    /// The plan a coupon activates. The number is the one in the coupon's SKU name ("coupon_2_..." is Pro)
    /// and in the coupon BI event names.
    /// </summary>
    public enum CouponType
    {
        CouponTypePlus = 1,
        CouponTypePro = 2,
        CouponTypeUltra = 3
    }
}
