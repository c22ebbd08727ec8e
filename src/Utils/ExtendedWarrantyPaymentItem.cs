namespace UserCenter.Utils
{
    /// <summary>
    /// One extended-warranty plan that a product can buy, with its price: the list price, the price
    /// after a promotion code (DISCOUNTEDPX, the one paid) and their currency. The names are the plan
    /// service's keys, as in WarrantyPaymentItem.
    /// </summary>
    public class ExtendedWarrantyPaymentItem
    {
        public string PRODUCT_ID { get; set; } = string.Empty;
        public string PRODUCT_DESC { get; set; } = string.Empty;
        public string PRICE { get; set; } = string.Empty;
        public string DISCOUNTEDPX { get; set; } = string.Empty;
        public string CURRENCY { get; set; } = string.Empty;
    }
}
