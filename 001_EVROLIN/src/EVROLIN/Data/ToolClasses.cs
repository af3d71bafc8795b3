/*
 * Plain data holders made of auto-properties with no behaviour. They carry application codes, user
 * info, referrals, chapters, orders, dues, meetings, downloads, preferences, contacts and
 * committee positions between the data layer and its callers.
 */
using System;
using System.Collections.Generic;
using App.BO;

namespace EVROLIN.Data
{
    /// <summary>
    /// One application code with six free-form option strings, help text and a DisplayOrder;
    /// nothing here sorts or validates them.
    /// </summary>
    public class AppCodeParameters
    {
        public string Subsystem { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public string Option4 { get; set; }
        public string Option5 { get; set; }
        public string Option6 { get; set; }
        public string HelpText { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// Shaped like AppCodeParameters but for a subcode under a Code, with three option slots and no
    /// help text or display order.
    /// </summary>
    public class AppSubCodeParameters
    {
        public string Subsystem { get; set; }
        public string SubCode { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
    }

    public class APIGetUserInfoResult
    {
        public string Message { get; set; }
        /// <summary>
        /// A public field rather than a property, holding the customer records that go with
        /// Message.
        /// </summary>
        public CustomerOutputParameters[] userinfos;

    }

    public class Referral
    {
        public string name { get; set; }
        public string email { get; set; }

    }
    /// <summary>
    /// The begin and end dates are kept as strings, so their format is whatever the code that fills
    /// them writes.
    /// </summary>
    public class Chapter
    {
        public string CustomerRelationshipId { get; set; }
        public string RelatedMasterCustomerId { get; set; }
        public string RelatedName { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }

    }

    public class SubcriptionOrder
    {
        public string OrderNumber { get; set; }
        public int OrderLineNumber { get; set; }
        public string LabelName { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public string ProductName { get; set; }

    }

    /// <summary>
    /// Holds the whole file content in memory, together with its document name.
    /// </summary>
    public class DownloadFile
    {
        public byte[] filebytes { get; set; }
        public string Document { get; set; }

    }

    /// <summary>
    /// Downloaded and DownloadAvailable are counts stored as long values. isCanDownload is stored
    /// separately and is not derived from them here.
    /// </summary>
    public class DownloadDoc
    {

        public string Product { get; set; }
        public string Document { get; set; }
        public string Available { get; set; }
        public long Downloaded { get; set; }
        public string Expire { get; set; }
        public string OrderNo { get; set; }
        public string OrderLineNo { get; set; }
        public long ProductId { get; set; }
        public long FileId { get; set; }
        public string FileName { get; set; }
        public bool isCanDownload { get; set; }
        public long DownloadAvailable { get; set; }



    }

    /// <summary>
    /// The DateTime members are non-nullable, so an unset InvoiceDate or DueDate reads as
    /// DateTime.MinValue.
    /// </summary>
    public class Due
    {
        public string OrderNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public int OrderLineNumber { get; set; }
        public long OrderQuantity { get; set; }
        public long ProductId { get; set; }
        public string ProductCode { get; set; }
        public string Description { get; set; }
        public string CurrencyCodeString { get; set; }
        public decimal Amount { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string InvoiceNumber { get; set; }
        public bool InvoicePostedFlag { get; set; }
        public DateTime DueDate { get; set; }

    }

    /// <summary>
    /// OrderLineNumber is a decimal here, while SubcriptionOrder and Due use int for the same kind
    /// of value.
    /// </summary>
    public class MyMeetingDetails
    {
        public DateTime EndDate { get; set; }
        public string FacilityCity { get; set; }
        public string FacilityState { get; set; }
        public string Location { get; set; }
        public string OrderNumber { get; set; }
        public decimal OrderLineNumber { get; set; }
        public Int64 ProductId { get; set; }
        public string ProductUrl { get; set; }
        public DateTime StartDate { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        public string ShortName { get; set; }

    }

    public class CommunicationPreferences
    {
        public bool AllowEmailFlag { get; set; }
        public bool AllowFaxFlag { get; set; }
        public bool AllowInternalMailFlag { get; set; }
        public bool AllowPhoneFlag { get; set; }
        public bool InformationFromPartners { get; set; }
        public bool MemberDirectoryFlag { get; set; }
        public bool OnlineDirectoryFlag { get; set; }
        public string PreferredCommMethodCode { get; set; }
        public bool PreferredElectionMethodElectronics { get; set; }
        public bool PreferredElectionMethodPaper { get; set; }
    }

    public class MembershipDetails
    {
        public string MemberType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class Purchase
    {
        public List<OrderSummary> PurchaseHistory { get; set; }
    }

    /// <summary>
    /// SubscriptionDetails reuses MembershipDetails, so a subscription carries only a type and
    /// start and end dates.
    /// </summary>
    public class MyAccount
    {
        public List<MembershipDetails> MembershipDetails { get; set; }
        public List<MembershipDetails> SubscriptionDetails { get; set; }
        public List<MyMeetingDetails> MeetingDetails { get; set; }
    }

    /// <summary>
    /// The phone number is split into area code, number and extension, alongside a general Contact
    /// string and the flags for primary, do-not-call and web directory.
    /// </summary>
    public class ContactInfo
    {
        public string CountryCode { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsDoNotCall { get; set; }
        public int ID { get; set; }
        public string PhoneAreaCode { get; set; }
        public string PhoneExtention { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsInWebDirectory { get; set; }
    }

    public class EmergencyContact
    {
        public string ContactName { get; set; }
        public string Relationship { get; set; }
        public string PhoneType { get; set; }
        public string PhoneNumber { get; set; }
        public int Priority { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// EmergencyContactId is a long, while ContactInfo.ID is an int.
        /// </summary>
        public long EmergencyContactId { get; set; }
    }

    public class CommitteePositions
    {
        public string CommitteeName { get; set; }
        public string CommitteeMemberId { get; set; }
        public string PositionCode { get; set; }
        public string Position { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
    /// <summary>
    /// Three lists of the same position type; nothing in this class decides which list a position
    /// belongs to.
    /// </summary>
    public class Committees
    {
        public List<CommitteePositions> CurrentPositions { get; set; }
        public List<CommitteePositions> PastPositions { get; set; }
        public List<CommitteePositions> FuturePositions { get; set; }
    }
}
