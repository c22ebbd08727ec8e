/*
 * Gathers warranty-purchase payer data into one flat set of string fields, drawing on a product
 * record, an extended-warranty record, a payment record and a member JSON object. Create is the
 * full path: the constructor copies and derives most fields, the object initializer sets
 * PromoteCode, and setMemberCountry and SetPayerName fill in the member country pair and the payer
 * name. Building through the constructor alone leaves PayerFullName, MemberCountry,
 * MemberCountryLang3 and PromoteCode null. Several values come from process-wide state: the
 * current region's language code, the logged-in member's country and the clock.
 */
using BriveriaApi.Utils.BasicParameter;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;

namespace UserCenter.Utils
{
    public class WepPayerItem
    {
        public String Price, //price
            Currency, //currency
            Type, //productline
            WarrantyPeriod,
            Model, //product
            PurchaseCountry, //shipout country
            LangCode, //lng
            Account, //Account
            BuyerFullName, //buyerfullname
            PayerFullName, //payerfullname
            Address1, //address1
            Address2, //address2
            State, //state
            City, //city
            ZipCode, //zipcode
            Phone, //phone
            Country, //country
            Serial_no,
            ProductId,
            RequestDate, //request_date eg:01/04/2014
            CusId,    //cus_id
            MemberCountry, //member country
            MemberCountryLang3, //member country lang3
            AuthCode, //auth_code
            OrderNo,   //ORDERNO
            PromoteCode, //PROMOTECODE
            DiscountedPrice; //discounted price

        /// <summary>
        /// Tag passed to the logging calls in GetAppendName.
        /// </summary>
        private const string className = "WepPayerItem"; //for debug

        public static WepPayerItem Create( ProductInfoItem productInfoItem, ExtendedWarrantyItem1 extendedWarrantyItem, ExtendedWarrantyPaymentItem paymentItem,
                                                JObject memberInfo, string payerFirstName, string payerLastName, string promoteCode )
        {

            // The initializer assigns PromoteCode after the constructor body has run. The two
            // setters then fill the member country and the payer name last.
            WepPayerItem wepPayerItem = new WepPayerItem( productInfoItem, extendedWarrantyItem, paymentItem, memberInfo )
            {
                PromoteCode = promoteCode
            };

            wepPayerItem.setMemberCountry();
            wepPayerItem.SetPayerName( payerFirstName, payerLastName );

            return wepPayerItem;
        }

        public WepPayerItem( ProductInfoItem productInfoItem, ExtendedWarrantyItem1 extendedWarrantyItem, ExtendedWarrantyPaymentItem paymentItem,
                             JObject memberInfo )
        {
            // Only the first two pieces returned by SplitStrByLength(50) are kept, as Address1 and
            // Address2. A missing piece becomes an empty string, and any third or later piece is
            // dropped.
            string[] addressParts = memberInfo.Value<string>( "Address" ).SplitStrByLength( 50 ).ToArray();

            Price = paymentItem.PRICE;
            Currency = paymentItem.CURRENCY;
            Type = extendedWarrantyItem.productLine;
            WarrantyPeriod = extendedWarrantyItem.warrantyPeriod;
            Model = extendedWarrantyItem.model;
            PurchaseCountry = extendedWarrantyItem.shipoutCountry;
            // The language comes from the region that is current when the item is built, not from
            // memberInfo.
            LangCode = BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion.LangFour.ToLower();
            Account = memberInfo.Value<string>( "Account" );
            // String concatenation turns a missing name part into empty text. A member with only
            // FirstName "Ann" therefore gets "Ann " with a trailing space.
            BuyerFullName = memberInfo.Value<string>( "FirstName" ) + " " + memberInfo.Value<string>( "LastName" );
            Address1 = addressParts.Length > 0 ? addressParts[ 0 ] : "" ;
            Address2 = addressParts.Length > 1 ? addressParts[ 1 ] : ""; ;
            State = memberInfo.Value<string>( "State" );
            City = memberInfo.Value<string>( "City" );
            ZipCode = memberInfo.Value<string>( "Zipcode" );
            Phone = memberInfo.Value<string>( "Phone" );
            Country = memberInfo.Value<string>( "Country" );
            Serial_no = productInfoItem.SerialNo;
            ProductId = paymentItem.PRODUCT_ID;
            // The invariant culture keeps the separators as slashes, with the day first.
            RequestDate = DateTime.Now.ToString( "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture );
            CusId = memberInfo.Value<string>( "CusId" );
            AuthCode = "WEP_AUTH_CODE_PLACEHOLDER_" + DateTime.Now.ToString( "ddMMyyyy" );
            // Here mm is minutes, not month, and ff is hundredths of a second. Serial ABC at 42
            // minutes 7.35 seconds past the hour gives ABC_420735. The suffix carries no hour or
            // date part.
            OrderNo = productInfoItem.SerialNo + "_" + DateTime.Now.ToString( "mmssff" );
            DiscountedPrice = paymentItem.DISCOUNTEDPX;

        }

        public void SetPayerName( string firstName, string lastName )
        {
            // Unlike BuyerFullName, which comes from memberInfo, this name comes from the
            // arguments passed to Create.
            PayerFullName = GetAppendName( firstName, lastName );
        }

        public void setMemberCountry()
        {
            // The country comes from the logged-in member's singleton, not from the memberInfo
            // given to the constructor. It is upper-cased before the region name is looked up from
            // it.
            MemberCountryLang3 = BriveriaApi.Api.MemberCenter.LoginData.GetInstance().Country.ToString().ToUpper();
            MemberCountry = BasicParameterManager.GetInstance().GetRegionNameFromLang3( MemberCountryLang3 );
        }

        private string GetAppendName( string firstName, string lastName )
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut( className, BriveriaApi.InAndOut.In, "GetAppendName" );

            StringBuilder append = new StringBuilder();
            // The parts are joined with one space. StringBuilder appends nothing for a null part,
            // so a null first name with "Lee" gives " Lee".
            append.Append( firstName ).Append( " " ).Append( lastName );

            BriveriaApi.MetroEventSource.Log.FunctionReturn( className, 0, "GetAppendName" );

            return append.ToString();
        }
    }
}
