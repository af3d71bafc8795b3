using System;
using System.Collections.Generic;

namespace App.BO
{
    public class Cart
    {
        public long WebCartItemId { get; set; }
        public int Quantity { get; set; }
        public Product product { get; set; }
    }

    /// <summary>
    /// Outcome of a cart change: whether it succeeded, the cart item id (empty when none) and
    /// the item's delivery method code.
    /// </summary>
    public class ShoppingCartOperationResult
    {
        public ShoppingCartOperationResult(bool success, string webShoppingCartItemId, string deliveryMethodCode)
        {
            Success = success;
            WebShoppingCartItemId = webShoppingCartItemId;
            DeliveryMethodCode = deliveryMethodCode;
        }

        public bool Success { get; }
        public string WebShoppingCartItemId { get; }
        public string DeliveryMethodCode { get; }
    }

    public class TaxAndShippingResult
    {
        public decimal TotalShipping { get; set; }
        public decimal TotalTax { get; set; }
        public List<CouponDetails> Coupons { get; set; }
        public List<ValidationIssue> ValidationIssues { get; set; }
    }

    public class ValidationIssue
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Caption { get; set; }
        public string Message { get; set; }
        public string FriendlyMessage { get; set; }
        public int Severity { get; set; }
        public string SeverityDescription { get; set; }
        public bool Responded { get; set; }
        public bool ResponseRequired { get; set; }
        public string SelectedResponse { get; set; }
        public List<ResponseOption> ResponseOptions { get; set; }
    }

    public class ResponseOption
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// A web shopping cart line; child lines (RelatedWebShoppingCartItemId set) can be folded
    /// into their parent's SubCartItems.
    /// </summary>
    public class WebShoppingCartItem
    {
        public long WebShoppingCartItemId { get; set; }
        public long RelatedWebShoppingCartItemId { get; set; }
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        public string ShipLabelName { get; set; }
        public string LabelName { get; set; }
        public string AnonymousUserId { get; set; }
        public string OrganizationId { get; set; }
        public string OrganizationUnitId { get; set; }
        public string OrderNumber { get; set; }
        public int OrderLineNumber { get; set; }
        public bool IsInOrder { get; set; }
        public string WorkflowId { get; set; }
        public string WorkflowName { get; set; }
        public string QuestionnaireWorkflowId { get; set; }
        public string SegmentName { get; set; }
        public string SegmentQualifier1 { get; set; }
        public string SegmentQualifier2 { get; set; }
        public string SegmentRuleCode { get; set; }
        public string ShoppingCartTag { get; set; }
        public long ProductId { get; set; }
        public long ComponentProductId { get; set; }
        public string ProductCode { get; set; }
        public string ParentProduct { get; set; }
        public string ProductTypeCode { get; set; }
        public string ProductURL { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string Subsystem { get; set; }
        public string Level1 { get; set; }
        public string Level2 { get; set; }
        public long UmbrellaOptionProductId { get; set; }
        public string UmbrellaOption1 { get; set; }
        public string UmbrellaOption2 { get; set; }
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal ListPrice { get; set; }
        public decimal MemberPrice { get; set; }
        public decimal YourPrice { get; set; }
        public decimal TotalOfYourPrice { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencyLockCode { get; set; }
        public string PreferredCurrency { get; set; }
        public string PreferredCurrencySymbol { get; set; }
        public string RateStructure { get; set; }
        public string RateStructureDescr { get; set; }
        public string RateCode { get; set; }
        public string RateCodeDescr { get; set; }
        public string QualifiedRateStructures { get; set; }
        public string PayFrequencyCode { get; set; }
        public string MarketCode { get; set; }
        public string DeliveryMethodCode { get; set; }
        public bool AddToOrderFlag { get; set; }
        public bool AlwaysRenewFlag { get; set; }
        public bool DirectPriceUpdateFlag { get; set; }
        public bool HasValidScheduledPriceFlag { get; set; }
        public bool MbrSubBenefitFlag { get; set; }
        public bool MembersOnlyFlag { get; set; }
        public bool OptedOutFlag { get; set; }
        public bool ShippableFlag { get; set; }
        public bool WishListFlag { get; set; }
        public int InvCountAvailable { get; set; }
        public int MTGAvailableCount { get; set; }
        public int MTGWaitListAvailableCount { get; set; }
        public int MaxBadges { get; set; }
        public int MaxTickets { get; set; }
        public long MeetingBadgeConfigId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string FacilityMCID { get; set; }
        public int FacilitySCId { get; set; }
        public string FaciltiyName { get; set; }
        public string SessionRoom { get; set; }
        public decimal CECredits { get; set; }
        public string CECreditType { get; set; }
        public long DCDFileId { get; set; }
        public string DCDFileName { get; set; }
        public string DCDFileTitle { get; set; }
        public string AddedBy { get; set; }
        public DateTime AddedOn { get; set; }
        public string ChangedBy { get; set; }
        public DateTime ChangedOn { get; set; }
        public long ConcurrencyId { get; set; }
        public List<WebShoppingCartItem> SubCartItems { get; set; }
        public List<WebShoppingCartItemBadge> ShoppingCartBadges { get; set; }
    }

    public class WebShoppingCartItemBadge
    {
        public long WebShoppingCartItemBadgeId { get; set; }
        public long WebShoppingCartItemId { get; set; }
        public string BadgeType { get; set; }
        public string RateCodeDescription { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string NickName { get; set; }
        public string JobTitle { get; set; }
        public string CompanyName { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// A cart line id and the quantity asked for it.
    /// </summary>
    public class OrderedItems
    {
        public long cartid { get; set; }
        public int qty { get; set; }
    }
}
