/*
 * Plain data holders for an account confirmation: a receipt record with its message, amount,
 * receipt type and partial card number, plus the order lines that receipt covers, each with order
 * and line numbers, short name and amount.
 */
using System.Collections.Generic;

namespace EVROLIN.Data
{
    public class AccountConfirmationInfo
    {
        public string ReceiptNumber { get; set; }
        public string Message { get; set; }
        public List<AccountConfirmationLine> Lines { get; set; }
        public string Amount { get; set; }
        public string ReceiptType { get; set; }
        public string PartialCCAccountNumber { get; set; }
    }

    public class AccountConfirmationLine
    {
        public string OrderNumber { get; set; }
        public string OrderLineNumber { get; set; }
        public string ShortName { get; set; }
        public string ActualAmount { get; set; }
    }
}
