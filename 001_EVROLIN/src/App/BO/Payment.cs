using System;

namespace App.BO
{
    /// <summary>
    /// A card payment as the shop page sends it; the expiry and UseCreditCardOnFile must be set.
    /// </summary>
    public class PaymentInput
    {
        public string ReceiptType { get; set; }
        public string CreditCardNumber { get; set; }
        public string NameOnCard { get; set; }
        public string Cvv2 { get; set; }
        public int? ExpirationMonth { get; set; }
        public int? ExpirationYear { get; set; }
        public string BillingAddressStreet { get; set; }
        public string BillingAddressCity { get; set; }
        public string BillingAddressState { get; set; }
        public string BillingAddressPostalCode { get; set; }
        public string BillingAddressCountryCode { get; set; }
        public bool? UseCreditCardOnFile { get; set; }
    }

    /// <summary>
    /// A card to keep on file for a customer.
    /// </summary>
    public class CreditCardInput
    {
        public string MasterCustomerId { get; set; }
        public int? SubCustomerId { get; set; }
        public string ReceiptType { get; set; }
        public string CreditCardNumber { get; set; }
        public string NameOnCard { get; set; }
        public string Cvv2 { get; set; }
        public int? ExpirationMonth { get; set; }
        public int? ExpirationYear { get; set; }
        public string BillingAddressStreet { get; set; }
        public string BillingAddressCity { get; set; }
        public string BillingAddressState { get; set; }
        public string BillingAddressPostalCode { get; set; }
        public string BillingAddressCountryCode { get; set; }
    }

    /// <summary>
    /// A card on file, without its number (only the partial one).
    /// </summary>
    public class CreditCardDetails
    {
        public string EntityGUID { get; set; }
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string OrganizationId { get; set; }
        public string OrganizationUnitId { get; set; }
        public long CCProfileId { get; set; }
        public string CreditCardType { get; set; }
        public string ReceiptTypeCodeString { get; set; }
        public string PartialCardNumber { get; set; }
        public string NameOnCard { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string AddedBy { get; set; }
        public string ChangedBy { get; set; }
    }

    public class CCType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class AppCode
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
