// Stand-in for the maker's web-API library (BriveriaApi): the warranty purchase requests. Billing is a stand-in:
// asking for a payment records the order as unpaid in the local store (collection "orders", by reference number)
// and hands out a file URL of the order's summary in the store folder; no payment is ever taken. The order history
// of a serial number answers from the same collection.
using System;
using System.Collections.Generic;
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
            string refNo = m_Request.BriveriaRefOrderNo ?? string.Empty;
            string folder = Path.Combine(LocalStore.Folder, "payments");
            Directory.CreateDirectory(folder);
            string fileName = new string(refNo.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            string path = Path.Combine(folder, fileName + ".txt");
            BriveriaProductObject product = m_Request.Products?.FirstOrDefault();
            File.WriteAllText(path, "Order " + refNo + Environment.NewLine
                + (product == null ? string.Empty : product.ProductDesc + ": " + product.DiscountedPX + " " + product.Currency + Environment.NewLine)
                + "Tax: " + m_Request.TaxAMT + " " + m_Request.CurrencyCode + Environment.NewLine
                + "Status: unpaid (the local stand-in takes no payment)" + Environment.NewLine);
            string paymentUrl = new Uri(path).AbsoluteUri;

            JObject order = JObject.FromObject(m_Request);
            order["Status"] = "Unpaid";
            order["Created"] = DateTime.Now.ToString("o");
            order["PaymentUrl"] = paymentUrl;
            LocalStore.Update("orders", orders => orders[refNo] = order);
            return Task.FromResult<object>(paymentUrl);
        }
    }

    /// <summary>Which orders GetBriveriaOrderHistorySegment asks for: those of a serial number placed by a member.</summary>
    public class GetBriveriaOrderHistoryRequestObject
    {
        public string SerialNumber { get; set; }
        public string CustId { get; set; }
    }

    /// <summary>Asks the orders of a serial number; GetResults&lt;List&lt;GetBriveriaOrderHistoryResponseObject&gt;&gt;
    /// gives them, the newest first.</summary>
    public class GetBriveriaOrderHistorySegment : ApiRequest
    {
        private readonly GetBriveriaOrderHistoryRequestObject m_Request;

        public GetBriveriaOrderHistorySegment(GetBriveriaOrderHistoryRequestObject requestObject)
        {
            m_Request = requestObject;
        }

        internal override Task<object> Execute()
        {
            List<GetBriveriaOrderHistoryResponseObject> history = LocalStore.Load("orders").Properties()
                .Select(p => (JObject)p.Value)
                .Where(order => string.Equals(order.Value<string>("SerialNumber"), m_Request.SerialNumber, StringComparison.OrdinalIgnoreCase)
                    && order.Value<string>("CustId") == m_Request.CustId)
                .OrderByDescending(order => order.Value<DateTime>("Created"))
                .Select(order =>
                {
                    JObject product = (order.Value<JArray>("Products") ?? new JArray()).FirstOrDefault() as JObject ?? new JObject();
                    GetBriveriaOrderHistoryResponseObject item = order.ToObject<GetBriveriaOrderHistoryResponseObject>();
                    item.OrderStatus = order.Value<string>("Status");
                    item.ProductDesc = product.Value<string>("ProductDesc");
                    item.TaxAMT = order.Value<double>("TaxAMT");
                    item.TotalPrice = Math.Round(product.Value<double>("DiscountedPX") + item.TaxAMT, 2);
                    return item;
                })
                .ToList();
            return Task.FromResult<object>(history);
        }
    }

    /// <summary>A previous order, as the unpaid-order dialog shows it, with its state ("Unpaid" until paid) and the
    /// address where it is paid.</summary>
    public class GetBriveriaOrderHistoryResponseObject
    {
        public string BriveriaRefOrderNo { get; set; }
        public string SerialNumber { get; set; }
        public string OrderStatus { get; set; }
        public string PaymentUrl { get; set; }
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
