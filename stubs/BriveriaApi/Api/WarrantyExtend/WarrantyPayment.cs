// Stand-in for the maker's web-API library (BriveriaApi): the warranty purchase requests. Billing is a stand-in:
// asking for a payment records the order as unpaid in the local store (collection "orders", by reference number)
// and hands out a file URL of the order's summary in the store folder; no payment is ever taken.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Api.WarrantyExtend
{
    /// <summary>Asks the payment URL of an order; GetResults&lt;string&gt; gives the URL.</summary>
    public class PostBriveriaPurchasePaymentToMMwPromoCodeSegment : ApiRequest
    {
        private readonly PostBriveriaPurchasePaymentToMMRequestObject m_Request;

        public PostBriveriaPurchasePaymentToMMwPromoCodeSegment(PostBriveriaPurchasePaymentToMMRequestObject requestObject)
        {
            m_Request = requestObject;
        }

        internal override Task<object> Execute()
        {
            JObject order = JObject.FromObject(m_Request);
            order["Status"] = "Unpaid";
            order["Created"] = DateTime.Now.ToString("s");
            string refNo = m_Request.BriveriaRefOrderNo ?? string.Empty;
            LocalStore.Update("orders", orders => orders[refNo] = order);

            string folder = Path.Combine(LocalStore.Folder, "payments");
            Directory.CreateDirectory(folder);
            string fileName = new string(refNo.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            string path = Path.Combine(folder, fileName + ".txt");
            BriveriaProductObject product = m_Request.Products?.FirstOrDefault();
            File.WriteAllText(path, "Order " + refNo + Environment.NewLine
                + (product == null ? string.Empty : product.ProductDesc + ": " + product.DiscountedPX + " " + product.Currency + Environment.NewLine)
                + "Tax: " + m_Request.TaxAMT + " " + m_Request.CurrencyCode + Environment.NewLine
                + "Status: unpaid (the local stand-in takes no payment)" + Environment.NewLine);
            return Task.FromResult<object>(new Uri(path).AbsoluteUri);
        }
    }

    /// <summary>A previous order, as the unpaid-order dialog shows it.</summary>
    public class GetBriveriaOrderHistoryResponseObject
    {
        public string ProductDesc { get; set; }
        public string CurrencyCode { get; set; }
        public double TotalPrice { get; set; }
        public double TaxAMT { get; set; }
        public string ShipToName { get; set; }
        public string EmailId { get; set; }
        public string Phone { get; set; }
        public string BillToName { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string VATCompany { get; set; }
        public string VATNumber { get; set; }
    }
}
