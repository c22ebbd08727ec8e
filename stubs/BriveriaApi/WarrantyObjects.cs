// Stand-in for the maker's web-API library (BriveriaApi): the request and response objects of the extended
// warranty purchase (product list, tax, payment), with the members the plug-in's ExtendedWarrantyUtilsV4 sets and
// reads. The answers are computed by the services that take them (Win32Utils.ApiUtils, ApiUtility.GetResults).
using System.Collections.Generic;

namespace BriveriaApi
{
    /// <summary>One warranty product offered for a serial number: Price its list price, DiscountedPX the price after
    /// the promotion code (the one paid).</summary>
    public class BriveriaProductObject
    {
        public string ProductId { get; set; }
        public string ProductDesc { get; set; }
        public string Currency { get; set; }
        public double Price { get; set; }
        public double DiscountedPX { get; set; }
    }

    /// <summary>Asks which warranty products a device can buy.</summary>
    public class GetBriveriaProductFromMMRequestObject
    {
        public string ProductLine { get; set; }
        public string Warranty { get; set; }
        public string Model { get; set; }
        public string PurchaseCountry { get; set; }
        public string RevenueCountry { get; set; }
        public string PromoteCode { get; set; }
        public string CategoryType { get; set; }
        public string Segment { get; set; }
        public string SerialNumber { get; set; }
        public bool WithPromoCode { get; set; }

        public GetBriveriaProductFromMMRequestObject(string productLine, string warranty, string model, string purchaseCountry,
            string revenueCountry, string promoteCode, string categoryType, string segment, string serialNumber, bool withPromoCode)
        {
            ProductLine = productLine;
            Warranty = warranty;
            Model = model;
            PurchaseCountry = purchaseCountry;
            RevenueCountry = revenueCountry;
            PromoteCode = promoteCode;
            CategoryType = categoryType;
            Segment = segment;
            SerialNumber = serialNumber;
            WithPromoCode = withPromoCode;
        }
    }

    /// <summary>The warranty products offered; PromoMsg says why a promotion code was refused (empty when none was
    /// given or it was applied).</summary>
    public class GetBriveriaProductFromMMResponseObject
    {
        public List<BriveriaProductObject> Products { get; set; } = new List<BriveriaProductObject>();
        public string PromoMsg { get; set; } = string.Empty;
    }

    /// <summary>Asks the tax on one warranty product shipped to an address.</summary>
    public class GetAvalaraTaxRequestObject
    {
        public string RefOrderNo { get; set; }
        public string ShipToAddr { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToState { get; set; }
        public string ShipToZipCode { get; set; }
        public string ShipToCountryCode { get; set; }
        public double ProductPrice { get; set; }
        public string ProductId { get; set; }
        public string ProductDesc { get; set; }
        public string CurrencyCode { get; set; }
        public string RevenueCountry { get; set; }
    }

    /// <summary>The tax: TaxP the rate, TaxAMT the amount.</summary>
    public class GetAvalaraTaxResponseObject
    {
        public string RefOrderNo { get; set; }
        public double TaxP { get; set; }
        public double TaxAMT { get; set; }
    }

    /// <summary>The order that a payment is asked for.</summary>
    public class PostBriveriaPurchasePaymentToMMRequestObject
    {
        public string Entity { get; set; }
        public string CurrencyCode { get; set; }
        public string BriveriaRefOrderNo { get; set; }
        public string ProductLine { get; set; }
        public string Warranty { get; set; }
        public string Model { get; set; }
        public string ShipoutCountry { get; set; }
        public string RevenueCountry { get; set; }
        public string MemberCountry { get; set; }
        public string MemberCountryCode { get; set; }
        public string LanguageCode { get; set; }
        public string EmailId { get; set; }
        public string ShipToName { get; set; }
        public string BillToName { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string VATCompany { get; set; }
        public string VATNumber { get; set; }
        public string SerialNumber { get; set; }
        public List<BriveriaProductObject> Products { get; set; }
        public string CustId { get; set; }
        public string PromoCode { get; set; }
        public double TaxP { get; set; }
        public double TaxAMT { get; set; }
    }
}
