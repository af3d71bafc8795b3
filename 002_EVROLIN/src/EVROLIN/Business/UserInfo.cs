/*
 * Plain data types for a customer registration and ordering flow, with no behavior of their own.
 * UserInfo gathers one customer's identity, contact, billing, cart, product, membership and answer
 * data. ProductInfo nests SubProductsInfo, and both hold BadgeInfo lists tied back to an order
 * number and line. AdditionalOrderInfoList holds a question with its AdditionalOrderInfo choices,
 * ReviewInfo wraps several UserInfo objects with totals, and ConfirmationInfo and CCInfo carry
 * summary and receipt-type values. No constructor initializes any list, so each one is null until
 * a caller assigns it.
 */
using System;
using System.Collections.Generic;
using EVROLIN.Data;
using App.BO;
using SELECTOPTION = Shopping.Data.DataObjects.SELECTOPTION;

namespace EVROLIN.Business
{
    /// <summary>
    /// Aggregates the data for one customer. Reference-type properties default to null and bool
    /// flags default to false, so readers must check a value before using it.
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public string RecordType { get; set; }
        /// <summary>
        /// isLoggedIn is a string rather than a bool, so any test against it is a text comparison.
        /// </summary>
        public string isLoggedIn { get; set; }
        public string Email { get; set; }
        public string MasterCustomerId { get; set; }
        public string AnonymousUserID { get; set; }
        public int SubCustomerId { get; set; }
        public string ReleatedMasterCustomerId { get; set; }
        public string CustomerClass { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string LabelName { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string BillingAddress { get; set; }
        public string PrimaryPhone { get; set; }
        public string Affiliate { get; set; }
        public string BillingAddress1 { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingPostalcode { get; set; }
        public string BillingCountryCode { get; set; }
        public string OrderNo { get; set; }
        public bool isActive { get; set; }
        /// <summary>
        /// This is separate from CustomerClass above because C# names are case-sensitive. The two
        /// hold independent values, and nothing here keeps them equal.
        /// </summary>
        public string CUSTOMERCLASS { get; set; }
        public List<ProductInfo> Products { get; set; }
        public List<ProductInfo> MTGProducts { get; set; }
        public List<ProductInfo> MBRProducts { get; set; }
        public List<ProductInfo> Donations { get; set; }
        public bool anonymous { get; set; }
        /// <summary>
        /// Infos and AdditionalInfo share the same element type but are independent lists.
        /// </summary>
        public List<AdditionalOrderInfoList> Infos { get; set; }
        public bool isStaff { get; set; }
        public string needmembership { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string MiddleName { get; set; }
        public string BirthDate { get; set; }
        public string Race { get; set; }
        public string Gender { get; set; }
        public string JobFunction { get; set; }
        public List<WebShoppingCartItem> CartItems { get; set; }
        /// <summary>
        /// The element type is the SELECTOPTION alias from the using directive at the top, which
        /// resolves to Shopping.Data.DataObjects.SELECTOPTION.
        /// </summary>
        public List<SELECTOPTION> ShippViaCodes { get; set; }
        public List<Address> Addresses { get; set; }
        public EntireOrderSummaryParameters OrderSummary { get; set; }
        /// <summary>
        /// Reads as 0 when never assigned, since Int64 is a value type.
        /// </summary>
        public Int64 PrimaryAddressId { get; set; }
        public Committees Committees { get; set; }
        public List<ContactInfo> Communications { get; set; }
        public List<EmergencyContact> EmergencyContactInfos { get; set; }
        /// <summary>
        /// Stored as text separately from BirthDate, and nothing here derives one from the other.
        /// </summary>
        public String BirthYear { get; set; }
        public List<OrderDetailInfo> CurrentMemberships { get; set; }
        public List<OrderDetailInfo> FutureMemberships { get; set; }
        public List<OrderDetailInfo> PastMemberships { get; set; }
        public List<OrderDetailInfo> subScriptions { get; set; }
        public OrderDetailInfo MembershipSummary { get; set; }
        /// <summary>
        /// The three CartInfo flags are independent bools, and this class does not limit how many
        /// of them are set at once.
        /// </summary>
        public bool CartInfo_isJoin { get; set; }
        public bool CartInfo_isMember { get; set; }
        public bool CartInfo_isRenew { get; set; }
        public List<CCInfo> CCTypes { get; set; }
        public bool MembershipExists { get; set; }
        public bool RenewalExists { get; set; }
        public bool AddonExists { get; set; }
        public bool OutstandingExists { get; set; }
        public List<AdditionalOrderInfoList> AdditionalInfo { get; set; }
        public bool IsECToSave { get; set; }
    }

    /// <summary>
    /// Holds the begin and end both as display strings and as DateTime values. The two forms are
    /// assigned separately and are not kept in sync here.
    /// </summary>
    public class MeetingInfo
    {
        public Int64 ProductId { get; set; }
        public String ProductName { get; set; }
        public String ProductClassCode { get; set; }
        public String Description { get; set; }
        public String Location { get; set; }
        public String BeginDate { get; set; }
        public DateTime MeetingBeginDate { get; set; }
        public DateTime MeetingEndDate { get; set; }
        public String EndDate { get; set; }
        public int MaxBadges { get; set; }
        public Boolean AllowRegistrationforOther { get; set; }
    }

    /// <summary>
    /// Identifies a badge by ProductId plus the OrderNo and OrderLineNo pair. The matching line
    /// field is named OrderLineNumber on ProductInfo and SubProductsInfo.
    /// </summary>
    public class BadgeInfo
    {
        public Int64 ProductId { get; set; }
        public String MasterCustomerId { get; set; }
        public String NickName { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String FullName { get; set; }
        public String Company { get; set; }
        public String City { get; set; }
        public String State { get; set; }
        public string OrderNo { get; set; }
        public int OrderLineNo { get; set; }
    }

    /// <summary>
    /// Holds one question with its choices. IsRequired is a string rather than a bool, and
    /// DisplayOrder is an Int64 key that is not sorted here.
    /// </summary>
    public class AdditionalOrderInfoList
    {
        public string OptionDescription { get; set; }
        public string OptionCode { get; set; }
        public string OptionType { get; set; }
        public string IsRequired { get; set; }
        public List<AdditionalOrderInfo> AdditionalSubCodes { get; set; }
        public Int64 DisplayOrder { get; set; }
        public string Code { get; set; }
        public Int64 QuestionId { get; set; }
        public string AnswerText { get; set; }
        public bool IsAnswered { get; set; }
        public string productID { get; set; }
    }

    public class AdditionalOrderInfo
    {
        public string OptionDescription { get; set; }
        public string OptionCode { get; set; }
        public string OptionSubcode { get; set; }
        public string Comments { get; set; }
        public Boolean Selected { get; set; }
    }

    /// <summary>
    /// Prices use decimal, so currency amounts add without binary rounding error. Price, ListPrice
    /// and MemberPrice are independent values, and nothing here chooses among them.
    /// </summary>
    public class ProductInfo
    {
        public Int64 ProductId { get; set; }
        public Int64 MinSessions { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public bool Selected { get; set; }
        public bool inOrder { get; set; }
        public string ProductTypeCode { get; set; }
        public string ProductClassCode { get; set; }
        public List<SubProductsInfo> SubProducts { get; set; }
        public string RateStructure { get; set; }
        public string RateCode { get; set; }
        /// <summary>
        /// An unset DateTime reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime CycleBeginDate { get; set; }
        public DateTime CycleEndDate { get; set; }
        public decimal ListPrice { get; set; }
        public decimal MemberPrice { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCode { get; set; }
        public int MaxFreeBadges { get; set; }
        public string ProductCode { get; set; }
        public string ProductType { get; set; }
        public bool AllowSessionConflictFlag { get; set; }
        public List<BadgeInfo> Badges { get; set; }
        public string OrderNo { get; set; }
        public int OrderLineNumber { get; set; }
    }
    /// <summary>
    /// Repeats many ProductInfo fields for a child item and adds IsBadgesEligible, StartDateTime
    /// and EndDateTime, but has no nested product list of its own.
    /// </summary>
    public class SubProductsInfo
    {
        public Int64 ProductId { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public bool Selected { get; set; }
        public bool inOrder { get; set; }
        public Boolean IsBadgesEligible { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public decimal ListPrice { get; set; }
        public decimal MemberPrice { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string ProductCode { get; set; }
        public string ProductType { get; set; }
        public int MaxFreeBadges { get; set; }
        public List<BadgeInfo> Badges { get; set; }
        public string OrderNo { get; set; }
        public int OrderLineNumber { get; set; }
    }

    /// <summary>
    /// Total and DeferredAmount are stored values, not computed from Users, so callers must keep
    /// them consistent.
    /// </summary>
    public class ReviewInfo
    {
        public List<UserInfo> Users { get; set; }
        public decimal Total { get; set; }
        public decimal DeferredAmount { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// EventDate is preformatted text. TotalPaid, TotalDue and TotalOrder are stored separately,
    /// and no relation between them is enforced here.
    /// </summary>
    public class ConfirmationInfo
    {
        public string EventName { get; set; }
        public string EventDate { get; set; }
        public string CreditCard { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal TotalDue { get; set; }
        public decimal TotalOrder { get; set; }
        public string OrderNo { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Three strings describing one receipt type. UserInfo.CCTypes holds a list of these.
    /// </summary>
    public class CCInfo
    {
        public string ReceiptType { get; set; }
        public string ReceiptCode { get; set; }
        public string ReceiptDescription { get; set; }
    }
}
