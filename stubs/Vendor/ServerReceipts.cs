// Stand-in for the vendor association-management API: the server operations on receipts. A receipt for unsaved
// orders (CreateReceiptForUnsavedOrder) or for saved order lines (AddOrderLineToPayWithReceipt, ApplyCash) spreads its
// amount over the lines' open amounts; a card of record fills the receipt's card (RetrieveCreditCardOfRecord); saving
// receipts gives each new one the next receipt number and the masked card number, and records its payments on the
// orders (IOrderMaster.Transactions, a payment as a negative amount, which the order balance reads); a receipt's
// BaseDeferredAmount is what it applied (its transactions' payments). AuthorizeCreditCard is the card processor in
// Proxy.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TIMSS.API.AccountingInfo;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void Receipts()
        {
            On("CreateReceiptForUnsavedOrder", (p, a) => NewReceipt(p, ((IEnumerable)a[0]).Cast<IOrderMaster>().ToList(), (string)a[1], (decimal)a[2]), typeof(IARReceipts));
            On("AddOrderLineToPayWithReceipt", (p, a) => AddLines((IARReceipt)p.Object, (Tuple<string, int>[])a[0]), typeof(IARReceipt));
            On("ApplyCash", (p, a) => Spread((IARReceipt)p.Object, (decimal)a[0]), typeof(IARReceipt));
            On("RetrieveCreditCardOfRecord", (p, a) => CardOfRecord((IARReceipt)p.Object), typeof(IARReceipt));
            On("Save", (p, a) => p.Valid(true) && SaveReceipts(p) && p.Save(), typeof(IARReceipts));
            Computed("BaseDeferredAmount", p => ((IARReceipt)p.Object).Transactions.Cast<IARTransaction>().Sum(t => Convert.ToDecimal(VendorProxy.Of(t)["PaymentAmount"])), typeof(IARReceipt));
            // A payment's receipt is the stored receipt of its number.
            Computed("ReceiptInfo", p => VendorStore.Get("ARReceipts").Cast<IARReceipt>().FirstOrDefault(r => r.ReceiptNumber == VendorProxy.Text(p.GetValue("ReceiptNumber"))), typeof(IOrderTransaction));
        }

        static object NewReceipt(VendorProxy receipts, List<IOrderMaster> orders, string receiptType, decimal amount)
        {
            IARReceipt r = (IARReceipt)receipts.AddNew();
            IOrderMaster first = orders.FirstOrDefault();
            r.ReceiptTypeCodeString = receiptType;
            r.ReceiptDate = DateTime.Now;
            if (first != null)
            {
                r.BillMasterCustomerId = r.MasterCustomerId = first.BillMasterCustomerId;
                r.BillSubCustomerId = r.SubCustomerId = first.BillSubCustomerId;
                r.CurrencyCode = first.CurrencyCodeString;
            }
            foreach (IOrderMaster m in orders)
                foreach (IOrderDetail d in m.Details)
                    AddTransaction(r, d);
            r.ActualAmount = amount;
            return Spread(r, amount);
        }

        static void AddTransaction(IARReceipt r, IOrderDetail line)
        {
            IARTransaction t = (IARTransaction)VendorProxy.Of(r.Transactions).AddNew();
            t.OrderNumber = line.OrderNumber;
            t.OrderLineNumber = line.OrderLineNumber;
            VendorProxy.Of(t).Bag["_line"] = line;
        }

        static object AddLines(IARReceipt r, Tuple<string, int>[] lines)
        {
            foreach (Tuple<string, int> l in lines.Where(x => x != null))
            {
                IARTransaction t = (IARTransaction)VendorProxy.Of(r.Transactions).AddNew();
                t.OrderNumber = l.Item1;
                t.OrderLineNumber = l.Item2;
            }
            return null;
        }

        /// <summary>The order line a receipt transaction pays: the one it was made for, else the saved line with its numbers.</summary>
        static IOrderDetail LineOf(IARTransaction t)
        {
            object line;
            if (VendorProxy.Of(t).Bag.TryGetValue("_line", out line)) return (IOrderDetail)line;
            return VendorStore.Get("OrderMasters").Cast<IOrderMaster>().Where(m => m.OrderNumber == t.OrderNumber)
                .SelectMany(m => m.Details.Cast<IOrderDetail>()).FirstOrDefault(d => d.OrderLineNumber == t.OrderLineNumber);
        }

        static decimal PaidOn(IOrderDetail line)
        {
            IOrderMaster m = MasterOf(line);
            return m == null ? 0 : m.Transactions.Cast<IOrderTransaction>().Where(t => t.OrderLineNumber == line.OrderLineNumber).Sum(t => -t.PaymentAmount);
        }

        /// <summary>The receipt's amount over its lines in turn, each up to its open amount (bill-me lines get none);
        /// what is left (tax, shipping) goes to the last line.</summary>
        static object Spread(IARReceipt r, decimal amount)
        {
            r.PaymentAmount = amount;
            List<IARTransaction> transactions = r.Transactions.Cast<IARTransaction>().Where(t => LineOf(t) != null).ToList();
            foreach (IARTransaction t in transactions)
            {
                IOrderDetail line = LineOf(t);
                decimal pay = line.IsBillMe ? 0 : Math.Min(amount, Math.Max(0, line.ActualTotalAmount - PaidOn(line)));
                VendorProxy.Of(t)["PaymentAmount"] = pay;
                amount -= pay;
            }
            IARTransaction last = transactions.LastOrDefault(t => !LineOf(t).IsBillMe);
            if (last != null && amount > 0) VendorProxy.Of(last)["PaymentAmount"] = Convert.ToDecimal(VendorProxy.Of(last)["PaymentAmount"]) + amount;
            return null;
        }

        /// <summary>Fills the receipt's card from the stored customers' card of record with the receipt's profile id;
        /// returns the card's partial number (null when there is none).</summary>
        static object CardOfRecord(IARReceipt r)
        {
            ICustomerCreditCard card = VendorStore.Get("Customers").Cast<ICustomer>().SelectMany(c => c.CreditCards.Cast<ICustomerCreditCard>())
                .FirstOrDefault(c => c.CustomerCreditCardProfileId == r.CustomerCreditCardProfileId);
            if (card == null) return null;
            if (string.IsNullOrEmpty(r.MasterCustomerId))
            {
                r.MasterCustomerId = card.MasterCustomerId;
                r.SubCustomerId = card.SubCustomerId;
            }
            r.CCName = card.CCName;
            r.CCReferenceDecrypted = card.CCReferenceDecrypted;
            r.CCExpirationDate = card.CCExpirationDate;
            r.Cvv2Number = card.Cvv2Number;
            r.CCAddress1 = card.CCAddress1;
            r.CCCity = card.CCCity;
            r.CCState = card.CCState;
            r.CCPostalCode = card.CCPostalCode;
            r.CCCountryCode = card.CCCountryCode;
            return card.PartialCCAccountNumber;
        }

        internal static string Masked(string cardNumber)
        {
            return string.IsNullOrEmpty(cardNumber) || cardNumber.Length < 4 ? cardNumber : new string('*', cardNumber.Length - 4) + cardNumber.Substring(cardNumber.Length - 4);
        }

        /// <summary>Saving receipts: a new receipt gets the next receipt number and its payments go to the orders' transactions.</summary>
        static bool SaveReceipts(VendorProxy receipts)
        {
            foreach (IARReceipt r in receipts.Items)
            {
                if (!string.IsNullOrEmpty(r.ReceiptNumber)) continue;
                r.ReceiptNumber = VendorStore.NextId("ReceiptNumber").ToString();
                r.PartialCCAccountNumber = r.CCReference = Masked(r.CCReferenceDecrypted);
                r.ReceiptTypeDescription = r.ReceiptTypeCode.Description;
                foreach (IARTransaction t in r.Transactions)
                {
                    IOrderDetail line = LineOf(t);
                    IOrderMaster m = line == null ? null : MasterOf(line);
                    decimal pay = Convert.ToDecimal(VendorProxy.Of(t)["PaymentAmount"]);
                    if (m == null || pay == 0) continue;
                    t.OrderNumber = line.OrderNumber;
                    // The payment is one row of the stored order, also on the copy of it that paid (an order saved before).
                    VendorProxy stored = VendorProxy.Of(m).Origin, row = null;
                    foreach (IOrderMaster order in new[] { stored == null ? null : (IOrderMaster)stored.Object, m }.Where(o => o != null))
                    {
                        IOrderTransaction paid = (IOrderTransaction)VendorProxy.Of(order.Transactions).AddNew();
                        paid.ReceiptNumber = long.Parse(r.ReceiptNumber);
                        paid.OrderLineNumber = line.OrderLineNumber;
                        paid.PaymentAmount = -pay;
                        if (row != null) VendorProxy.Of(paid).Origin = row;
                        row = VendorProxy.Of(paid);
                    }
                    IAROrderlineSummaryView view = (IAROrderlineSummaryView)VendorProxy.Of(r.ReceiptOrderlineInfo).AddNew();
                    view.OrderNumber = line.OrderNumber;
                    view.OrderLineNumber = line.OrderLineNumber;
                    view.ShortName = line.Description;
                    view.ActualAmount = pay;
                }
            }
            return true;
        }
    }
}
