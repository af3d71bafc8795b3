// Stand-in for the vendor association-management API: what the portal's cart checkout, order summaries and downloads
// read besides the order and receipt operations: the lines of saved orders as rows of "OrderDetails" (the order-line
// table) and an order's receipt information (one row per receipt that paid it).
using System;
using System.Collections.Generic;
using System.Linq;
using TIMSS.API.AccountingInfo;
using TIMSS.API.OrderInfo;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void PortalCart()
        {
            Computed("ReceiptInfo", p => ReceiptRows((IOrderMaster)p.Object), typeof(IOrderMaster));
            Func<VendorProxy, object[], object> save = VendorProxy.Handlers["Save"];
            VendorProxy.Handlers["Save"] = (p, a) =>
            {
                object saved = save(p, a);
                if (saved is bool && (bool)saved && p.Type != null && typeof(IOrderMasters).IsAssignableFrom(p.Type))
                    foreach (IOrderMaster m in p.Items) KeepLines(m);
                return saved;
            };
        }

        /// <summary>The order's lines kept among the stored "OrderDetails" rows, unless a row of that order and line number is there.</summary>
        static void KeepLines(IOrderMaster m)
        {
            List<object> rows = VendorStore.Get("OrderDetails");
            foreach (IOrderDetail line in m.Details)
                if (!rows.Cast<IOrderDetail>().Any(r => r.OrderNumber == line.OrderNumber && r.OrderLineNumber == line.OrderLineNumber)) VendorStore.Put("OrderDetails", line);
        }

        /// <summary>The receipts recorded in the order's transactions: card number, amount paid on the order, currency, date, type.</summary>
        static object ReceiptRows(IOrderMaster order)
        {
            VendorProxy rows = new VendorProxy(typeof(IOrderReceiptInfoViews));
            foreach (var paid in order.Transactions.Cast<IOrderTransaction>().Where(t => t.ReceiptInfo != null).GroupBy(t => t.ReceiptNumber))
            {
                IARReceipt r = paid.First().ReceiptInfo;
                IOrderReceiptInfoView row = (IOrderReceiptInfoView)rows.AddNew();
                row.CreditCardIssuerNumber = r.PartialCCAccountNumber;
                row.BaseDeferredAmount = -paid.Sum(t => t.PaymentAmount);
                row.CurrencyCode = r.CurrencyCode;
                row.ReceiptDate = r.ReceiptDate;
                row.ReceiptTypeCode = r.ReceiptTypeCodeString;
            }
            return rows.Object;
        }
    }
}
