// Stand-in for the vendor association-management API: customer interfaces (customers, addresses, communications, demographics, relationships, education, cards)
using System;
using TIMSS.API.Core;

namespace TIMSS.API.CustomerInfo
{
    public interface ICustomers : IBusinessObjectCollection
    {
        new ICustomer this[int index] { get; }
        new ICustomer AddNew();
        void Fill(string masterCustomerId, int subCustomerId);
    }

    public interface ICustomer : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string LastFirstName { get; set; }
        string LabelName { get; set; }
        ICode NamePrefix { get; set; }
        string NamePrefixString { get; set; }
        ICode NameSuffix { get; set; }
        string NameSuffixString { get; set; }
        ICode EthnicityCode { get; set; }
        string EthnicityCodeString { get; set; }
        ICode GenderCode { get; set; }
        string GenderCodeString { get; set; }
        ICode JobFunctionCode { get; set; }
        string JobFunctionCodeString { get; set; }
        ICode CustomerClassCode { get; set; }
        string CustomerClassCodeString { get; set; }
        ICode CustomerStatusCode { get; set; }
        string CustomerStatusCodeString { get; set; }
        string CurrencyCodeString { get; set; }
        string PreferredCommMethodCode { get; set; }
        ICodeList PreferredCommMethodCodeList { get; }
        DateTime BirthDate { get; set; }
        string RecordType { get; set; }
        object ParentCompany { get; set; }
        string PrimaryEmailAddress { get; set; }
        string PrimaryPhone { get; set; }
        string PrimaryJobTitle { get; set; }
        bool AllowEmailFlag { get; set; }
        bool AllowFaxFlag { get; set; }
        bool AllowInternalMailFlag { get; set; }
        bool AllowLabelSalesFlag { get; set; }
        bool AllowPhoneFlag { get; set; }
        bool IncludeInDirectoryFlag { get; set; }
        bool IncludeInWebMobileDirectoryFlag { get; set; }
        string WebUserID { get; set; }
        string WebPassword { get; set; }
        string SSOWebUserID { get; set; }
        bool SSOCustomerTokenNeeded { get; set; }
        ICustomer BillToCustomer { get; }
        ICustomerAddressDetail PrimaryAddress { get; }
        ICustomerAddresses Addresses { get; }
        ICustomerAddressDetails AddressDetails { get; }
        ICustomerCommunications Communications { get; }
        ICustomerCommunicationEmergencyContacts CommunicationEmergencyContacts { get; }
        ICustomerDemographics Demographics { get; }
        ICustomerRelationships Relationships { get; }
        ICustomerEducationList EducationList { get; }
        ICustomerCreditCards CreditCards { get; }
        TIMSS.API.CommitteeInfo.ICommitteeMembers CommitteeMemberships { get; }
        TIMSS.API.CommitteeInfo.ICommitteeMemberListViewList CommitteeMembershipsCurrent { get; }
        /// <summary>Server operation: a new address with its detail (returned), among the customer's Addresses once the customer is saved.</summary>
        ICustomerAddressDetail CreateDefaultAddress();
        /// <summary>Server operation: removes the customer's address (and its details) with that id and type.</summary>
        bool DeleteCustomerAddress(long customerAddressId, string addressTypeCode);
        /// <summary>Server operation: adds a card of record to CreditCards from the given card data.</summary>
        void CreateCreditCardOfRecord(string receiptTypeCode, string ccNumber, DateTime ccExpirationDate, string ccName, string ccAddress1, string ccCity, string ccState, string ccPostalCode, string ccCountryCode, DateTime ccStartDate, int ccIssueNumber);
    }

    public interface ICustomerAddresses : IBusinessObjectCollection
    {
        new ICustomerAddress this[int index] { get; }
        new ICustomerAddress AddNew();
    }

    public interface ICustomerAddress : IBusinessObject
    {
        long CustomerAddressId { get; set; }
        int SubCustomerId { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string Address3 { get; set; }
        string Address4 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string County { get; set; }
        ICode CountryCode { get; set; }
        string CountryCodeString { get; set; }
        string AddressStatusCodeString { get; set; }
        string FormattedAddress { get; set; }
        bool IsAddressValidated { get; set; }
        bool IsAddressValidationAutoRespond { get; set; }
        ICustomerAddressDetails Details { get; }
    }

    public interface ICustomerAddressDetails : IBusinessObjectCollection
    {
        new ICustomerAddressDetail this[int index] { get; }
    }

    public interface ICustomerAddressDetail : IBusinessObject
    {
        long CustomerAddressId { get; set; }
        ICustomerAddress Address { get; }
        ICode AddressTypeCode { get; set; }
        string AddressTypeCodeString { get; set; }
        ICode AddressStatusCode { get; set; }
        string AddressLabel { get; set; }
        string AddressLabelWithoutAddressTypeCode { get; set; }
        string AttentionLine { get; set; }
        string CompanyName { get; set; }
        string CompanyMasterCustomer { get; set; }
        string JobTitle { get; set; }
        string LabelName { get; set; }
        string MailStop { get; set; }
        string PersonalLine { get; set; }
        string FormattedDetail { get; set; }
        bool BillToFlag { get; set; }
        bool ShipToFlag { get; set; }
        bool ConfidentialFlag { get; set; }
        bool DirectoryFlag { get; set; }
        bool RecurFlag { get; set; }
        bool WebMobileDirectory { get; set; }
        int PrioritySeq { get; set; }
        DateTime SeasonalStartDate { get; set; }
        DateTime SeasonalEndDate { get; set; }
    }

    public interface ICustomerAddressStructures : IBusinessObjectCollection
    {
        new ICustomerAddressStructure this[int index] { get; }
    }

    public interface ICustomerAddressStructure : IBusinessObject
    {
        string CountryCode { get; set; }
        string FieldName { get; set; }
        string Caption { get; set; }
        int LineNumber { get; set; }
        int MaxLength { get; set; }
        bool LabelFlag { get; set; }
        bool RequiredFlag { get; set; }
        bool ScreenFlag { get; set; }
        bool ActiveFlag { get; set; }
    }

    public interface ICustomerPhoneStructures : IBusinessObjectCollection
    {
        new ICustomerPhoneStructure this[int index] { get; }
    }

    public interface ICustomerPhoneStructure : IBusinessObject
    {
        string FieldName { get; set; }
        int MinLength { get; set; }
        int MaxLength { get; set; }
        bool AvailableFlag { get; set; }
    }

    public interface ICustomerCommunications : IBusinessObjectCollection
    {
        new ICustomerCommunication this[int index] { get; }
        new ICustomerCommunication AddNew();
        new ICustomerCommunication CreateNew();
    }

    public interface ICustomerCommunication : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        ICode CommTypeCode { get; set; }
        string CommTypeCodeString { get; set; }
        ICode CommLocationCode { get; set; }
        string CommLocationCodeString { get; set; }
        string CountryCode { get; set; }
        string FormattedPhoneAddress { get; set; }
        string SearchPhoneAddress { get; set; }
        string PhoneAreaCode { get; set; }
        string PhoneCountryCode { get; set; }
        string PhoneNumber { get; set; }
        string PhoneExtension { get; set; }
        bool ActiveFlag { get; set; }
        bool PrimaryFlag { get; set; }
        bool PublishFlag { get; set; }
        bool DoNotCallFlag { get; set; }
        bool WebMobileDirectory { get; set; }
        ICustomer CustomerInfo { get; }
    }

    public interface ICustomerCommunicationEmergencyContacts : IBusinessObjectCollection
    {
        new ICustomerCommunicationEmergencyContact this[int index] { get; }
        new ICustomerCommunicationEmergencyContact AddNew();
    }

    public interface ICustomerCommunicationEmergencyContact : IBusinessObject
    {
        long CustomerCommunicationEmergencyContactId { get; set; }
        string EmergencyContactName { get; set; }
        string EmergencyContactRelationship { get; set; }
        ICode PhoneTypeCode { get; set; }
        string PhoneTypeCodeString { get; set; }
        string PhoneNumber { get; set; }
        int Priority { get; set; }
        string Comments { get; set; }
        void MovePriorityUp(int index);
        void MovePriorityDown(int index);
    }

    public interface ICustomerDemographics : IBusinessObjectCollection
    {
        new ICustomerDemographic this[int index] { get; }
        new ICustomerDemographic AddNew();
    }

    public interface ICustomerDemographic : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        ICode DemographicCode { get; set; }
        ICode DemographicSubcode { get; set; }
        string DemographicSubcodeString { get; set; }
        string Comments { get; set; }
    }

    public interface ICustomerRelationships : IBusinessObjectCollection
    {
        new ICustomerRelationship this[int index] { get; }
        new ICustomerRelationship AddNew();
    }

    public interface ICustomerRelationship : IBusinessObject
    {
        long CustomerRelationshipId { get; set; }
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        ICode RelationshipType { get; set; }
        string RelationshipTypeString { get; set; }
        string RelationshipTypeDescription { get; set; }
        ICode RelationshipCode { get; set; }
        string RelationshipCodeString { get; set; }
        ICode ReciprocalCode { get; set; }
        string ReciprocalCodeString { get; set; }
        string RelatedMasterCustomerId { get; set; }
        string RelatedName { get; set; }
        ICustomer RelatedCustomer { get; }
        DateTime BeginDate { get; set; }
        DateTime EndDate { get; set; }
        bool ActiveFlag { get; set; }
        bool PrimaryEmployerFlag { get; set; }
        bool FullTimeFlag { get; set; }
        string Comments { get; set; }
    }

    public interface ICustomerRelationshipCodes : IBusinessObjectCollection
    {
    }

    public interface ICustomerRelationshipCode : IBusinessObject
    {
        string RelationshipType { get; set; }
        string RelationshipCode { get; set; }
        string RelationshipCodeDescription { get; set; }
        bool ActiveFlag { get; set; }
    }

    public interface ICustomerEducationList : IBusinessObjectCollection
    {
        new ICustomerEducation this[int index] { get; }
        new ICustomerEducation AddNew();
    }

    public interface ICustomerEducation : IBusinessObject
    {
        long CustomerEducationId { get; set; }
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        ICode ProgDegreeCode { get; set; }
        string ProgDegreeCodeString { get; set; }
        ICode ProgTypeCode { get; set; }
        string ProgTypeCodeString { get; set; }
        string Institution { get; set; }
        string InstitutionName { get; set; }
        DateTime BeginDate { get; set; }
        DateTime EndDate { get; set; }
        string Comments { get; set; }
    }

    public interface ICustomerSpecialNeeds : IBusinessObjectCollection
    {
        new ICustomerSpecialNeed this[int index] { get; }
        new ICustomerSpecialNeed CreateNew();
    }

    public interface ICustomerSpecialNeed : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        ICode NeedTypeCode { get; set; }
        string NeedTypeCodeString { get; set; }
        ICode NeedCode { get; set; }
        string NeedCodeString { get; set; }
        string Subsystem { get; set; }
        string Description { get; set; }
        string Comments { get; set; }
    }

    public interface ICustomerOptIns : IBusinessObjectCollection
    {
        new ICustomerOptIn this[int index] { get; }
    }

    public interface ICustomerOptIn : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        string OptionTypeCode { get; set; }
        string OptionShortName { get; set; }
        bool OptedInFlag { get; set; }
    }

    public interface ICustomerMeetingInfoViewList : IBusinessObjectCollection
    {
        new ICustomerMeetingInfoView this[int index] { get; }
    }

    public interface ICustomerMeetingInfoView : IBusinessObject
    {
        string ShipMasterCustomerId { get; set; }
        int ShipSubCustomerId { get; set; }
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        long ProductId { get; set; }
        string ProductUrl { get; set; }
        string ShortName { get; set; }
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
        string FacilityCity { get; set; }
        string FacilityState { get; set; }
        string Location { get; set; }
    }

    public interface ICustomerSubscriptionInfoViewList : IBusinessObjectCollection
    {
    }

    public interface ICustomerSubscriptionInfoView : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        long ProductId { get; set; }
        string ShortName { get; set; }
        DateTime CycleBeginDate { get; set; }
        DateTime CycleEndDate { get; set; }
        DateTime OptedOutDate { get; set; }
    }

    public interface ICustomerCreditCards : IBusinessObjectCollection
    {
        new ICustomerCreditCard this[int index] { get; }
    }

    public interface ICustomerCreditCard : IBusinessObject
    {
        long CustomerCreditCardProfileId { get; set; }
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        string OrganizationId { get; set; }
        string OrganizationUnitId { get; set; }
        string AddedBy { get; set; }
        string ChangedBy { get; set; }
        string CreditCardType { get; set; }
        string PartialCCAccountNumber { get; set; }
        string ReceiptTypeCodeString { get; set; }
        string CCName { get; set; }
        string CCReferenceDecrypted { get; set; }
        DateTime CCExpirationDate { get; set; }
        string Cvv2Number { get; set; }
        string CCAddress1 { get; set; }
        string CCCity { get; set; }
        string CCState { get; set; }
        string CCPostalCode { get; set; }
        string CCCountryCode { get; set; }
    }
}

namespace TIMSS.API.User.CustomerInfo
{
    // The files cast collections and rows to these names; declared as interfaces so that the
    // stand-in's generic object can serve them like the others.
    public interface CustomerEducationList : TIMSS.API.CustomerInfo.ICustomerEducationList
    {
    }

    public interface CustomerEducation : TIMSS.API.CustomerInfo.ICustomerEducation
    {
    }

    public interface CustomerRelationships : TIMSS.API.CustomerInfo.ICustomerRelationships
    {
    }

    public interface CustomerRelationship : TIMSS.API.Base.CustomerInfo.CustomerRelationship
    {
    }
}

namespace TIMSS.API.Base.CustomerInfo
{
    public interface CustomerRelationship : TIMSS.API.CustomerInfo.ICustomerRelationship
    {
    }
}
