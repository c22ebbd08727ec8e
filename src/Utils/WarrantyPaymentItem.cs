/*
 * Wraps one warranty payment record, copying its upper-case JSON keys CURRENCY, PRICE, PRODUCT_ID
 * and PRODUCT_DESC into string properties that only the constructor sets.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UserCenter.Utils
{
    public class WarrantyPaymentItem
    {
        public WarrantyPaymentItem( JObject WarrantyPaymentJsonObj )
        {
            // Value<string> yields null for an absent key, so a missing entry leaves that property
            // null instead of failing.
            currency = WarrantyPaymentJsonObj.Value<string>( "CURRENCY" );
            price = WarrantyPaymentJsonObj.Value<string>( "PRICE" );
            productId = WarrantyPaymentJsonObj.Value<string>( "PRODUCT_ID" );
            productDesc = WarrantyPaymentJsonObj.Value<string>( "PRODUCT_DESC" );
        }

        /// <summary>
        /// Returns the same instance, not a copy.
        /// </summary>
        public WarrantyPaymentItem warrantyPaymentItem
        {
            get
            {
                return this;
            }
        }

        public string currency { get; private set; }
        public string price { get; private set; }
        public string productId { get; private set; }
        public string productDesc { get; private set; }

    }
}
