// Stand-in for the vendor association-management API: receipts, receipt transactions and e-commerce batches.
using System;
using TIMSS.API.Core;

namespace TIMSS.API.AccountingInfo
{
    public interface IARReceipts : IBusinessObjectCollection
    {
        new IARReceipt this[int index] { get; }
        new IARReceipt AddNew();
        void CreateReceiptForUnsavedOrder(TIMSS.API.OrderInfo.IOrderMasters orders, string receiptType, decimal amount);
        void CreateReceiptForUnsavedOrder(TIMSS.API.OrderInfo.IOrderMasters orders, string receiptType, decimal amount,
            bool flag1, bool flag2, bool flag3, int number);
    }

    public interface IARReceipt : IBusinessObject
    {
        string ReceiptNumber { get; set; }
        DateTime ReceiptDate { get; set; }
        ICode ReceiptTypeCode { get; set; }
        string ReceiptTypeCodeString { get; set; }
        string ReceiptTypeDescription { get; set; }
        ICode ReceiptStatusCode { get; set; }
        string CurrencyCode { get; set; }
        decimal ActualAmount { get; set; }
        decimal PaymentAmount { get; set; }
        decimal BaseDeferredAmount { get; set; }
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        string BillMasterCustomerId { get; set; }
        int BillSubCustomerId { get; set; }
        string CCName { get; set; }
        string CCReference { get; set; }
        string CCReferenceDecrypted { get; set; }
        DateTime CCExpirationDate { get; set; }
        string Cvv2Number { get; set; }
        string CCAddress1 { get; set; }
        string CCCity { get; set; }
        string CCState { get; set; }
        string CCPostalCode { get; set; }
        string CCCountryCode { get; set; }
        string PartialCCAccountNumber { get; set; }
        long CustomerCreditCardProfileId { get; set; }
        string BankRoutingNumber { get; set; }
        string BankAccountNumber { get; set; }
        string PersonalIdentifier { get; set; }
        string DriversLicenseStateCode { get; set; }
        string DriversLicenseNumber { get; set; }
        string FederalTaxId { get; set; }
        DateTime BirthDate { get; set; }
        string CheckReference { get; set; }
        ICode CheckTypeCode { get; set; }
        IARTransactions Transactions { get; }
        IAROrderlineSummaryViews ReceiptOrderlineInfo { get; }
        void AddOrderLineToPayWithReceipt(Tuple<string, int>[] orderLines);
        void ApplyCash(decimal amount);
        bool AuthorizeCreditCard();
        string RetrieveCreditCardOfRecord();
    }

    public interface IARTransactions : IBusinessObjectCollection
    {
        new IARTransaction this[int index] { get; }
    }

    public interface IARTransaction : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
    }

    public interface IAROrderlineSummaryViews : IBusinessObjectCollection
    {
        new IAROrderlineSummaryView this[int index] { get; }
    }

    public interface IAROrderlineSummaryView : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        string ShortName { get; set; }
        decimal ActualAmount { get; set; }
    }

    public interface IARBatches : IBusinessObjectCollection
    {
        new IARBatch this[int index] { get; }
    }

    public interface IARBatch : IBusinessObject
    {
        IARBatchDetails Details { get; }
    }

    public interface IARBatchDetails : IBusinessObjectCollection
    {
        new IARBatchDetail this[int index] { get; }
    }

    public interface IARBatchDetail : IBusinessObject
    {
        string CurrencyCodeString { get; set; }
        ICode ReceiptTypeCode { get; set; }
        IARReceiptTypeInfo ReceiptTypeInfo { get; }
    }

    public interface IARReceiptTypeInfo : IBusinessObject
    {
        bool CreditCardReceiptFlag { get; set; }
        string WebDescription { get; set; }
    }
}
