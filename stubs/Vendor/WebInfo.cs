// Stand-in for the vendor association-management API: web interfaces (shopping cart items and badges, web product and renewal views)
using System;
using TIMSS.API.Core;

namespace TIMSS.API.WebInfo
{
    public interface IWebShoppingCartItems : IBusinessObjectCollection
    {
        new IWebShoppingCartItem this[int index] { get; }
        new IWebShoppingCartItem AddNew();
    }

    public interface IWebShoppingCartItem : IBusinessObject
    {
        long WebShoppingCartItemId { get; set; }
        long RelatedWebShoppingCartItemId { get; set; }
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        string ShipMasterCustomerId { get; set; }
        int ShipSubCustomerId { get; set; }
        string AnonymousUserId { get; set; }
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        string WorkflowId { get; set; }
        string WorkflowName { get; set; }
        long ProductId { get; set; }
        string ProductCode { get; set; }
        string ParentProduct { get; set; }
        string ShortName { get; set; }
        string ProductURL { get; set; }
        long UmbrellaOptionProductId { get; set; }
        long DCDFileId { get; set; }
        decimal Amount { get; set; }
        decimal ListPrice { get; set; }
        decimal MemberPrice { get; set; }
        string PreferredCurrency { get; set; }
        string DeliveryMethodCode { get; set; }
        string Subsystem { get; set; }
        int Quantity { get; set; }
        int InvCountAvailable { get; set; }
        int MTGAvailableCount { get; set; }
        string RateStructure { get; set; }
        string RateCode { get; set; }
        string MarketCode { get; set; }
        string SegmentQualifier1 { get; set; }
        string SegmentQualifier2 { get; set; }
        bool AddToOrderFlag { get; set; }
        bool AlwaysRenewFlag { get; set; }
        bool MbrSubBenefitFlag { get; set; }
        bool MembersOnlyFlag { get; set; }
        bool OptedOutFlag { get; set; }
        bool ShippableFlag { get; set; }
        bool WishListFlag { get; set; }
        bool HasValidScheduledPriceFlag { get; set; }
        IWebShoppingCartBadges ShoppingCartBadges { get; }
    }

    public interface IWebShoppingCartBadges : IBusinessObjectCollection
    {
        new IWebShoppingCartBadge this[int index] { get; }
        new IWebShoppingCartBadge AddNew();
    }

    public interface IWebShoppingCartBadge : IBusinessObject
    {
        long WebShoppingCartItemId { get; set; }
        string NickName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string FullName { get; set; }
        string CompanyName { get; set; }
        string City { get; set; }
        string State { get; set; }
        string BadgeTypeCodeString { get; set; }
    }

    public interface ITmarWebProductViewList : IBusinessObjectCollection
    {
        new ITmarWebProductView this[int index] { get; }
    }

    public interface ITmarWebProductView : IBusinessObject
    {
        long ProductId { get; set; }
        string ShortName { get; set; }
        string LongName { get; set; }
    }
}

namespace TIMSS.API.Generated.WebInfo
{
    // The files cast the collection to this name; declared as an interface so that the stand-in's
    // generic object can serve it like the others.
    public interface WebMembershipRenewalOrderViewList : IBusinessObjectCollection
    {
        new IWebMembershipRenewalOrderView this[int index] { get; }
    }

    public interface IWebMembershipRenewalOrderView : IBusinessObject
    {
        string OrderNumber { get; set; }
        long ProductId { get; set; }
        string ProductCode { get; set; }
        string ParentProduct { get; set; }
        string ShortName { get; set; }
        DateTime CycleBeginDate { get; set; }
        DateTime CycleEndDate { get; set; }
        string RateCodeString { get; set; }
        string RateStructureString { get; set; }
    }
}
