/*
 * Plain data carriers for placing and summarising orders, with no behaviour of their own.
 * OrderEntryParameters and AdditionalOrderLineParameters describe lines to add, and each can hold
 * badge entries and sub-products that carry their own badges. CreditCardParameters and
 * EcheckParameters hold payment details, and EntireOrderSummaryParameters gathers totals,
 * validation issues and a list of OrderDetailSummaryParameters lines. No list property is
 * initialised, so each stays null until a caller assigns it, and unset numbers, flags and dates
 * take their type defaults.
 */
using System;
using System.Collections.Generic;

namespace EVROLIN.Data
{
    public class OrderEntryParameters
    {
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public long ProductId { get; set; }
        public string ProductTypeCode { get; set; }
        public string Subsystem { get; set; }
        public string Description { get; set; }
        public string RateStructure { get; set; }
        public string RateCode { get; set; }
        public decimal Price { get; set; }
        public string OrderMethodCode { get; set; }
        public string MarketCode { get; set; }
        public bool BillMeLater { get; set; }
        /// <summary>
        /// Nesting goes one level: a SubProductOrderEntryParameters carries its own badge list but
        /// no further sub-products.
        /// </summary>
        public List<OrderEntryParametersForBadges> Badges { get; set; }
        public List<SubProductOrderEntryParameters> SubProducts { get; set; }
        public List<AdditionalOrderLineParameters> AdditionalLines { get; set; }
        public EmergencyContact EmergencyContact { get; set; }
    }

    /// <summary>
    /// Holds only a product id and badges, so a sub-product's price, rate and quantity are not
    /// carried here.
    /// </summary>
    public class SubProductOrderEntryParameters
    {
        public long ProductId { get; set; }
        public List<OrderEntryParametersForBadges> Badges { get; set; }
    }

    public class AdditionalOrderLineParameters
    {
        /// <summary>
        /// Billing and shipping are held as separate master and sub id pairs; when unset, the
        /// string ids stay null and the int ids stay 0.
        /// </summary>
        public string BillMasterCustomerId { get; set; }
        public int BillSubCustomerId { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        /// <summary>
        /// Product ids here are int, while the other classes use long, so values beyond Int32 range
        /// cannot be carried on an additional line.
        /// </summary>
        public int ProductId { get; set; }
        public int SubProductId { get; set; }
        public int Quantity { get; set; }
        public string RateStructure { get; set; }
        public string RateCode { get; set; }
        public string Subsystem { get; set; }
        public string ProductTypeCode { get; set; }
        public bool IsDirectPriceUpdate { get; set; }
        /// <summary>
        /// UnitPrice is a plain decimal that defaults to 0; nothing here links it to
        /// IsDirectPriceUpdate, Quantity or NoOfUnits.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public string MarketCode { get; set; }
        public int NoOfUnits { get; set; }
        public string PayFrequency { get; set; }
        public List<OrderEntryParametersForBadges> Badges { get; set; }
        public List<SubProductOrderEntryParameters> SubProducts { get; set; }
    }

    /// <summary>
    /// Serves as the element type of every Badges list in these classes; FullName is stored apart
    /// from FirstName and LastName, and nothing here keeps them in step.
    /// </summary>
    public class OrderEntryParametersForBadges
    {
        public long ProductId { get; set; }
        public int BadgeNumber { get; set; }
        public string BadgeTypeCode { get; set; }
        public string NickName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }

    public class CreditCardParameters
    {
        /// <summary>
        /// All card fields are optional plain values: Year and Month are ints that stay 0 when
        /// unset, and UseSavedCC sits alongside the number fields without clearing them.
        /// </summary>
        public bool POSMode { get; set; }
        public bool IsCardSelected { get; set; }
        public string Cvv2 { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string Type { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
        public bool UseSavedCC { get; set; }
    }

    public class EcheckParameters
    {
        /// <summary>
        /// IsEcheck is only a flag kept next to the account fields; nothing here requires those
        /// fields to be filled when it is true.
        /// </summary>
        public bool IsEcheck { get; set; }

        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string AccountName { get; set; }
        public string ECheckType { get; set; }
        public string RoutingNumber { get; set; }
        public string AccountNumber { get; set; }
        public string CheckNumber { get; set; }
        public string IDType { get; set; }
        public string DriversLicense { get; set; }
        public string DriversLicenseState { get; set; }
        public string FederalTaxId { get; set; }
        /// <summary>
        /// DateOfBirth is held as text, and this type enforces no format on it.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string AccountType { get; set; }
    }

    public class ValidCreditCardParameters
    {
        /// <summary>
        /// Three strings only; this type holds no validation and no link to CreditCardParameters.
        /// </summary>
        public string ReceiptCode { get; set; }
        public string ReceiptDescription { get; set; }
        public string ReceiptType { get; set; }
    }

    public class EntireOrderSummaryParameters
    {
        public string BillMasterCustomerId { get; set; }
        public int BillSubCustomerId { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }

        public string MarketCode { get; set; }
        /// <summary>
        /// The total, paid, due, deferred and balance amounts are independent decimals; nothing
        /// here computes one from another or checks that they agree.
        /// </summary>
        public decimal TotalOrderAmount { get; set; }
        public decimal TotalAmountPaid { get; set; }
        public decimal TotalAmountDue { get; set; }
        public decimal DeferredAmount { get; set; }
        public string RateStructure { get; set; }
        public string OrderNumber { get; set; }
        public string strAssociation { get; set; }
        /// <summary>
        /// Details and ValidationIssues are null until assigned, so readers should expect null as
        /// well as empty lists.
        /// </summary>
        public List<OrderDetailSummaryParameters> Details { get; set; }

        public decimal TotalProductAmount { get; set; }
        public decimal TotalShippingAmount { get; set; }
        public decimal TotalTaxAmount { get; set; }
        /// <summary>
        /// TotalUnitPrice and ItemsCount are stored values, not derived from Details.
        /// </summary>
        public decimal TotalUnitPrice { get; set; }
        public int ItemsCount { get; set; }
        public string ShipViaCode { get; set; }
        public List<App.BO.ValidationIssue> ValidationIssues { get; set; }
        public decimal OrderBalance { get; set; }
    }

    public class OrderDetailSummaryParameters
    {
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        public long ProductId { get; set; }
        public string ParentProduct { get; set; }
        public string ProductCode { get; set; }
        public string ProductClass { get; set; }
        /// <summary>
        /// Quantity is long here but int on AdditionalOrderLineParameters.
        /// </summary>
        public long Quantity { get; set; }
        public string ProductDescription { get; set; }
        public string EventDate { get; set; }
        public string Subsystem { get; set; }
        public string ProductTypeCode { get; set; }
        public decimal UnitPrice { get; set; }
        public string MarketCode { get; set; }
        public string PayFrequency { get; set; }
        public string RateCode { get; set; }
        public string RateStructure { get; set; }
        public List<OrderEntryParametersForBadges> Badges { get; set; }
        /// <summary>
        /// Both line numbers default to 0 when unset, and readers cannot tell that apart from a
        /// real 0.
        /// </summary>
        public long OrderLineNumber { get; set; }
        public long RelatedLineNumber { get; set; }
        /// <summary>
        /// Cycle dates default to DateTime.MinValue when unset, while EventDate above is plain
        /// text.
        /// </summary>
        public DateTime CycleBeginDate { get; set; }
        public DateTime CycleEndDate { get; set; }
        public string OrderNumber { get; set; }
        public string Level1 { get; set; }
        /// <summary>
        /// TotalLinePrice is stored rather than computed from UnitPrice and Quantity, and IsInCart
        /// defaults to false.
        /// </summary>
        public decimal TotalLinePrice { get; set; }
        public bool IsInCart { get; set; }
    }
}
