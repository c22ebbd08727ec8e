/*
 * Holds a list of ExtendedWarrantyPaymentItem entries and a promotion message string, both
 * starting empty rather than null.
 */
using System.Collections.Generic;
using BriveriaApi;

namespace UserCenter.Utils
{
    public class GetProductFromMMResult
    {
        public List<ExtendedWarrantyPaymentItem> items = new List<ExtendedWarrantyPaymentItem>();
        public string PromoMsg = string.Empty;
    }
}
