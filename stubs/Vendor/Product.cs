// Stand-in for the vendor association-management API: products, rate codes, prices, rate structures and product files.
using System;
using TIMSS.API.Core;

namespace TIMSS.API.ProductInfo
{
    public interface IProducts : IBusinessObjectCollection
    {
        new IProduct this[int index] { get; }
    }

    public interface IProduct : IBusinessObject
    {
        long ProductId { get; set; }
        string ProductCode { get; set; }
        string ParentProduct { get; set; }
        string LongName { get; set; }
        string ShortName { get; set; }
        string ProductUrl { get; set; }
        string ProductTypeCodeString { get; set; }
        string ProductClassCodeString { get; set; }
        string SubsystemString { get; set; }
        bool MembersOnlyFlag { get; set; }
        bool MasterProductFlag { get; set; }
        bool RenewableFlag { get; set; }
        bool DirectPriceUpdateFlag { get; set; }
        DateTime AvailableDate { get; set; }
        DateTime ExpirationDate { get; set; }
        DateTime MeetingStartDate { get; set; }
        IMeetingProduct MeetingProduct { get; }
        IMembershipProduct MembershipProduct { get; }
        IProductWebControl WebControl { get; }
        IProductRateCodes RateCodes { get; }
        IProductRelatedCustomers RelatedCustomers { get; }
        IDCDFiles DCDFiles { get; }
    }

    public interface IMeetingProduct : IBusinessObject
    {
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
        DateTime LastRegistrationDate { get; set; }
        string FacilityLabelName { get; set; }
        string Location { get; set; }
        int Capacity { get; set; }
        int Registrations { get; set; }
        int WaitListCapacity { get; set; }
        int WaitListRegistrations { get; set; }
        bool AllowRegistrationOfOthersFlag { get; set; }
        bool AllowSessionConflictFlag { get; set; }
        ICode SessionTrackCode { get; set; }
    }

    public interface IMembershipProduct : IBusinessObject
    {
        string Level1 { get; set; }
        string Level2 { get; set; }
    }

    public interface IProductWebControl : IBusinessObject
    {
        bool AllowBillMeFlag { get; set; }
        bool EcommerceFlag { get; set; }
        DateTime EcommerceBeginDate { get; set; }
        DateTime EcommerceEndDate { get; set; }
        string ProductUrl { get; set; }
        IProductWebText WebShortText { get; }
        IProductWebText WebLongText { get; }
    }

    public interface IProductWebText : IBusinessObject
    {
        string Text { get; set; }
    }

    public interface IProductRelatedCustomers : IBusinessObjectCollection
    {
        new IProductRelatedCustomer this[int index] { get; }
    }

    public interface IProductRelatedCustomer : IBusinessObject
    {
        string CusrelationCodeString { get; set; }
        string LabelName { get; set; }
    }

    public interface IDCDFiles : IBusinessObjectCollection
    {
        new IDCDFile this[int index] { get; }
    }

    public interface IDCDFile : IBusinessObject
    {
        long FileId { get; set; }
    }

    public interface IDCDFileDetails : IBusinessObjectCollection
    {
        new IDCDFileDetail this[int index] { get; }
    }

    public interface IDCDFileDetail : IBusinessObject
    {
        long FileId { get; set; }
        string FileName { get; set; }
        string DocumentTitle { get; set; }
        long ProductId { get; set; }
        bool LimitedDownloadsFlag { get; set; }
        int AllowedTimeToDownload { get; set; }
        string TimeToDownloadUnitCodeString { get; set; }
        DateTime ValidFrom { get; set; }
        DateTime ValidTo { get; set; }
        int DownloadsAllowed { get; set; }
    }

    public interface IProductRateCodes : IBusinessObjectCollection
    {
        new IProductRateCode this[int index] { get; }
    }

    public interface IProductRateCode : IBusinessObject
    {
        ICode RateStructure { get; set; }
        string RateStructureString { get; set; }
        ICode RateCode { get; set; }
        string RateCodeString { get; set; }
        bool DefaultRateFlag { get; set; }
        int MaxBadges { get; set; }
        int NumberOfUnits { get; set; }
        string DefaultShipViaCodeString { get; set; }
        IProductPricingList PricingList { get; }
    }

    public interface IProductPricingList : IBusinessObjectCollection
    {
        new IProductPricing this[int index] { get; }
    }

    public interface IProductPricing : IBusinessObject
    {
        ICode CurrencyCode { get; set; }
        bool IsActive { get; set; }
        decimal Price { get; set; }
        string RateCodeString { get; set; }
        string RateStructureString { get; set; }
    }

    public interface IRateStructures : IBusinessObjectCollection
    {
        new IRateStructure this[int index] { get; }
    }

    public interface IRateStructure : IBusinessObject
    {
        string RateStructure { get; set; }
        bool DefaultStructureFlag { get; set; }
        bool MemberPriceFlag { get; set; }
    }
}
