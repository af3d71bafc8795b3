/*
 * Plain data classes for meeting, session, presenter, badge, special-need, product-listing and
 * child-care records. They hold no logic, so every property keeps whatever a caller assigns.
 * Value-type members fall back to their defaults when not set: DateTime properties read
 * DateTime.MinValue, numbers 0 and flags false, so an unset date cannot be told from one set to
 * that minimum. Reference members, including both lists, stay null until assigned. Meetings,
 * sessions, presenters, badges, needs and listings each carry a ProductId (ProductID on meetings)
 * as a long.
 */
using System;
using System.Collections.Generic;
using EVROLIN.Data.Helper;
using Shopping.Data.DataObjects;

namespace EVROLIN.Data
{
    /// <summary>
    /// A meeting with its availability and its list, member and customer's own prices.
    /// </summary>
    public class MeetingOutputParameters
    {
        public long ProductID { get; set; }
        public string ProductCode { get; set; }
        public string ProductType { get; set; }
        public string ParentProduct { get; set; }
        public string ProductTypeCode { get; set; }
        public string ProductClassCode { get; set; }
        public string ProductName { get; set; }
        public DateTime MeetingBeginDate { get; set; }
        public DateTime MeetingEndDate { get; set; }
        public string Location { get; set; }
        public bool AllowRegistratationFlag { get; set; }
        public string Status { get; set; }
        public bool AvailableForWaitlist { get; set; }
        public bool MembersOnly { get; set; }
        public bool IsMasterProduct { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public DateTime RegistrationOpenDate { get; set; }
        public DateTime RegistrationCloseDate { get; set; }
        public bool AllowSessionConflictFlag { get; set; }
        /// <summary>
        /// Each of the three tiers is a decimal price with its own rate structure and rate code
        /// text, and nothing here checks that a tier's members agree; a price never set reads 0,
        /// the same as a rate that costs nothing.
        /// </summary>
        public decimal ListPrice { get; set; }
        public string ListRateStructure { get; set; }
        public string ListRateCode { get; set; }
        public decimal MemberPrice { get; set; }
        public string MemberRateStructure { get; set; }
        public string MemberRateCode { get; set; }
        public decimal YourPrice { get; set; }
        public string YourRateStructure { get; set; }
        public string YourRateCode { get; set; }
        /// <summary>
        /// A plain int like the session's YourPriceMaxBadges; when never set it reads 0, which
        /// cannot be told from an explicit limit of zero.
        /// </summary>
        public int YourPriceMaxBadges { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCode { get; set; }
    }

    /// <summary>
    /// SessionCount is a separate property, not computed from Sessions, so whoever fills this
    /// object must keep it equal to Sessions.Count; Sessions is null until assigned, not an empty
    /// list.
    /// </summary>
    public class MeetingSessionOutputParameters
    {
        public int SessionCount { get; set; }
        public List<MeetingSessionItemParameters> Sessions { get; set; }
    }

    /// <summary>
    /// One session of a meeting, with its availability and prices.
    /// </summary>
    public class MeetingSessionItemParameters
    {
        public long ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductType { get; set; }
        public string SessionName { get; set; }
        public DateTime SessionStartDateTime { get; set; }
        public DateTime SessionEndDateTime { get; set; }
        public bool MembersOnly { get; set; }
        public string SessionTrack { get; set; }
        public int WaitListRemaining { get; set; }
        public string Status { get; set; }
        public bool AvailableForWaitList { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string SessionLocation { get; set; }
        public string SessionPresenters { get; set; }
        public DateTime RegistrationOpenDate { get; set; }
        public DateTime RegistrationCloseDate { get; set; }
        /// <summary>
        /// False when never set, which cannot be told from a session marked as not eligible.
        /// </summary>
        public bool isBadgesEliglible { get; set; }
        public decimal ListPrice { get; set; }
        public decimal MemberPrice { get; set; }
        public decimal YourPrice { get; set; }
        public int YourPriceMaxBadges { get; set; }
    }

    /// <summary>
    /// Rows carry only a label, a speaker-session text and a ProductId; nothing here links them to
    /// MeetingSessionItemParameters, whose SessionPresenters is a single string.
    /// </summary>
    public class SessionPresenterListParameters
    {
        public string LabelName { get; set; }
        public string SpeakerSession { get; set; }
        public long ProductId { get; set; }
    }

    /// <summary>
    /// A name badge on an order line.
    /// </summary>
    public class SavedBadgeParameters
    {
        public long ProductId { get; set; }
        public string MasterCustomerId { get; set; }
        public string BadgeTypeCode { get; set; }
        public string NickName { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// BadgeSequenceNumber and OrderLineNumber are ints that read 0 when unset, while
        /// OrderNumber is text and null when unset.
        /// </summary>
        public int BadgeSequenceNumber { get; set; }
        public string OrderNumber { get; set; }
        public int OrderLineNumber { get; set; }
        public bool PaidBadge { get; set; }
    }

    /// <summary>
    /// A customer's special need or an answer to a meeting question.
    /// </summary>
    public class SpecialNeedsParameters
    {
        /// <summary>
        /// Identifiers come in mixed forms: MasterCustomerIdString and OrderNo are text,
        /// SubCustomerId an int, and QuestionId, DisplayOrder and ProductId longs, so ordering by
        /// DisplayOrder is numeric rather than textual.
        /// </summary>
        public string MasterCustomerIdString { get; set; }
        public int SubCustomerId { get; set; }
        public string NeedTypeCodeString { get; set; }
        public string NeedCodeString { get; set; }
        public string Subsystem { get; set; }
        public string Comments { get; set; }
        public long QuestionId { get; set; }
        public string QuestionText { get; set; }
        public string QuestionCode { get; set; }
        public long DisplayOrder { get; set; }
        public string OrderNo { get; set; }
        public long ProductId { get; set; }
        public string AnswerCode { get; set; }
        public string AnswerText { get; set; }
    }

    /// <summary>
    /// A product offered in a listing: a meeting, a membership or a donation.
    /// </summary>
    public class ProductListingInfo
    {
        public long ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductClassCode { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public DateTime MeetingStartDate { get; set; }
        public DateTime MeetingEndDate { get; set; }
        public string Location { get; set; }
        public string Speaker { get; set; }
        public bool IsChildCareAvailable { get; set; }
        public string MeetingUrl { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Two price lists sit side by side: prices holds ready-formatted text per rate and
        /// priceList holds PriceObject items; both are null until set, and nothing keeps them the
        /// same length or order.
        /// </summary>
        public List<ProductListingPriceInfo> prices { get; set; }
        public List<PriceObject> priceList { get; set; }
    }

    /// <summary>
    /// A child-care application for a meeting.
    /// </summary>
    public class ChildCareData
    {
        public string MasterCustomerId { get; set; }
        public string ProductCode { get; set; }
        public string Employer { get; set; }
        public string Career { get; set; }
        public int NoOfChildren { get; set; }
        /// <summary>
        /// Cost is a decimal and NoOfChildren an int; nothing here ties Cost to the number of
        /// children or rejects negative values.
        /// </summary>
        public decimal Cost { get; set; }
        public string Needs { get; set; }
    }
}
