// Stand-in for the vendor association-management API: orders, order lines, badges, downloads and order views.
using System;
using System.Collections.Generic;
using TIMSS.API.Core;

namespace TIMSS.API.OrderInfo
{
    public interface IOrderMasters : IBusinessObjectCollection
    {
        new IOrderMaster this[int index] { get; }
        new IOrderMaster AddNew();
        bool CreateOrderInPreviewMode { get; set; }
        IOrderMaster CreateNewOrder(string masterCustomerId, int subCustomerId);
        void Fill(string orderNumber);
    }

    public interface IOrderMaster : IBusinessObject
    {
        string OrderNumber { get; set; }
        DateTime OrderDate { get; set; }
        string BillMasterCustomerId { get; set; }
        int BillSubCustomerId { get; set; }
        string ShipMasterCustomerId { get; set; }
        int ShipSubCustomerId { get; set; }
        string OrderMethodCodeString { get; set; }
        string MarketCode { get; set; }
        string CouponCode { get; set; }
        ICode CurrencyCode { get; set; }
        string CurrencyCodeString { get; set; }
        string PONumber { get; set; }
        string Batch { get; set; }
        string RateStructureString { get; set; }
        bool DeferOrderCalculations { get; set; }
        bool IsDirtyLineExists { get; }
        decimal OrderBalance { get; set; }
        decimal TotalDiscountAmount { get; set; }
        decimal TotalOrderAmount { get; set; }
        decimal TotalOrderPaid { get; set; }
        decimal TotalOrderPaidInclDeferred { get; set; }
        decimal TotalProductAmount { get; set; }
        decimal TotalShippingAmount { get; set; }
        decimal TotalTaxAmount { get; set; }
        decimal TotalUnitPrice { get; set; }
        decimal TotalWebBillMeNowOrderAmount { get; set; }
        IOrderDetails Details { get; }
        TIMSS.API.CustomerInfo.ICustomerAddress BillAddressInfo { get; }
        TIMSS.API.CustomerInfo.ICustomerAddress ShipAddressInfo { get; }
        TIMSS.API.CustomerInfo.ICustomerAddressDetail ShipAddressDetailInfo { get; }
        IOrderInvoiceSummaryViews OrderInvoiceSummaryInfo { get; }
        IOrderReceiptInfoViews ReceiptInfo { get; }
        IOrderTransactions Transactions { get; }
        void AddProduct(long productId);
        void AddSubProduct(long productId, int relatedLineNumber);
        void RemoveDirtyOrderLines();
        void SetShoppingCartShippingLocation(string postalCode, string countryCode);
    }

    public interface IOrderTransactions : IBusinessObjectCollection
    {
        new IOrderTransaction this[int index] { get; }
    }

    public interface IOrderTransaction : IBusinessObject
    {
        long ReceiptNumber { get; set; }
        int OrderLineNumber { get; set; }
        decimal PaymentAmount { get; set; }
        TIMSS.API.AccountingInfo.IARReceipt ReceiptInfo { get; }
    }

    public interface IOrderDetails : IBusinessObjectCollection, IEnumerable<IOrderDetail>
    {
        new IOrderDetail this[int index] { get; }
        new IOrderDetail AddNew();
        int GetMostRecentItemIndex { get; }
    }

    public interface IOrderDetail : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        int RelatedLineNumber { get; set; }
        string OriginalOrderNumber { get; set; }
        int OriginalOrderLineNumber { get; set; }
        DateTime OrderDate { get; set; }
        long ProductId { get; set; }
        string ProductCode { get; set; }
        string ProductDescription { get; set; }
        string ParentProduct { get; set; }
        string Description { get; set; }
        string Subsystem { get; set; }
        ICode ProductTypeCode { get; set; }
        string ProductTypeCodeString { get; set; }
        string ShipMasterCustomerId { get; set; }
        int ShipSubCustomerId { get; set; }
        string ShipCustomerLastFirstName { get; }
        ICode RateStructure { get; set; }
        string RateStructureString { get; set; }
        ICode RateCode { get; set; }
        string RateCodeString { get; set; }
        TIMSS.API.ProductInfo.IProductRateCode RateCodeItem { get; }
        string MarketCode { get; set; }
        string CouponCode { get; set; }
        IOrderCoupon Coupon { get; }
        ICode ShipViaCode { get; set; }
        string ShipViaCodeString { get; set; }
        string LineStatusCodeString { get; set; }
        string AutoPayMethodCodeString { get; set; }
        string PayFrequencyCodeString { get; set; }
        int OrderQuantity { get; set; }
        decimal UnitAmount { get; set; }
        decimal DisplayUnitPrice { get; set; }
        decimal ActualUnitPrice { get; set; }
        decimal ActualUnitDiscount { get; set; }
        decimal ActualTotalAmount { get; set; }
        decimal BaseUnitPrice { get; set; }
        decimal BaseExtendedAmount { get; set; }
        decimal BaseTotalAmount { get; set; }
        decimal DeferredAmount { get; set; }
        DateTime CycleBeginDate { get; set; }
        DateTime CycleEndDate { get; set; }
        DateTime ScheduleStartDate { get; set; }
        bool RenewToCCFlag { get; set; }
        bool IsBillMe { get; set; }
        bool IsHotelReservationFlag { get; set; }
        bool IsLineDirty { get; }
        bool IsLineValid { get; }
        string MeetingFacilityLocation { get; }
        TIMSS.API.CustomerInfo.ICustomerAddress FacilityAddressInfo { get; }
        TIMSS.API.CustomerInfo.ICustomerAddress ShipAddress { get; }
        long WebShoppingCartItemId { get; set; }
        int TotalFreeBadgeRemaining { get; }
        int TotalPaidBadgesRemaining { get; }
        IOrderMaster OrderMaster { get; }
        TIMSS.API.ProductInfo.IProduct Product { get; }
        IOrderDetailCCInfo CCInfo { get; }
        IOrderDetailBadges Badges { get; }
        IOrderFundRaisingDetail OrderFundRaisingDetail { get; }
        IOrderMembershipAssociates MembershipAssociates { get; }
        IOrderMembershipSubscriptions MembershipSubscriptions { get; }
        IOrderDetailECDInfoList DCDInfoList { get; }
        TIMSS.API.DigitalContentDeliveryInfo.IDigitalContentDeliverySendLogs DCDFileDownLoadInfoList { get; }
        TIMSS.API.Core.Validation.IIssuesCollection ValidationIssuesForMe { get; }
        void AddDCDFiles(long[] fileIds);
        void set_ReadOnly(string propertyName, bool readOnly);
    }

    public interface IOrderCoupon : IBusinessObject
    {
        string CouponCode { get; set; }
        string Description { get; set; }
        decimal CouponAmount { get; set; }
    }

    public interface IOrderFundRaisingDetail : IBusinessObject
    {
        bool AnonymousFlag { get; set; }
    }

    public interface IOrderDetailCCInfo : IBusinessObject
    {
        string ReceiptTypeCodeString { get; set; }
        string CCReferenceDecrypted { get; set; }
        DateTime CCExpirationDate { get; set; }
        string Cvv2Number { get; set; }
        string CCName { get; set; }
        string CCAddress1 { get; set; }
        string CCCity { get; set; }
        string CCState { get; set; }
        string CCPostalCode { get; set; }
        string CCCountryCode { get; set; }
        long CustomerCreditCardProfileId { get; set; }
    }

    public interface IOrderDetailBadges : IBusinessObjectCollection
    {
        new IOrderDetailBadge this[int index] { get; }
        new IOrderDetailBadge AddNew();
    }

    public interface IOrderDetailBadge : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        int BadgeSeq { get; set; }
        string BadgeTypeCodeString { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string FullName { get; set; }
        string Nickname { get; set; }
        string CompanyName { get; set; }
        string PrimaryJobTitle { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string CountryCodeString { get; set; }
        bool PaidFlag { get; set; }
        string RateCodeString { get; set; }
        long MeetingBadgeConfigMasterId { get; set; }
        long RelatedProductId { get; set; }
        IBusinessObjectCollection BadgeFields { get; }
    }

    public interface IOrderMembershipAssociates : IBusinessObjectCollection
    {
        new IOrderMembershipAssociate this[int index] { get; }
    }

    public interface IOrderMembershipAssociate : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
    }

    public interface IOrderMembershipSubscriptions : IBusinessObjectCollection
    {
        new IOrderMembershipSubscription this[int index] { get; }
        new IOrderMembershipSubscription AddNew();
    }

    public interface IOrderMembershipSubscription : IBusinessObject
    {
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        long SubProductId { get; set; }
        bool OptedOut { get; set; }
        DateTime OptedOutDate { get; set; }
        int OrderQuantity { get; set; }
        ICode SubRateStructure { get; set; }
        ICode SubRateCode { get; set; }
    }

    public interface IOrderDetailECDInfoList : IBusinessObjectCollection
    {
        new IOrderDetailECDInfo this[int index] { get; }
        void Fill(string orderNumber, int orderLineNumber, long fileId);
    }

    public interface IOrderDetailECDInfo : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        long FileId { get; set; }
        string FileName { get; set; }
        int DownloadCount { get; set; }
        int NumberOfDownloadsPurchased { get; set; }
        DateTime DownloadUntilDate { get; set; }
        ICode Status { get; set; }
        string StatusString { get; set; }
        DateTime StatusDate { get; set; }
        IOrderDetail OrderDetail { get; }
        TIMSS.API.ProductInfo.IDCDFileDetails DCDFileDetails { get; }
    }

    public interface IOrderDomesticShipCountries : IBusinessObjectCollection
    {
        new IOrderDomesticShipCountry this[int index] { get; }
    }

    public interface IOrderDomesticShipCountry : IBusinessObject
    {
        string CountryCode { get; set; }
    }

    public interface IOrderMembershipInfoViewList : IBusinessObjectCollection
    {
        new IOrderMembershipInfoView this[int index] { get; }
        void Fill(bool ignoreContext);
    }

    public interface IOrderMembershipInfoView : IBusinessObject
    {
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        string OrganizationId { get; set; }
        string OrganizationUnitId { get; set; }
        long ProductId { get; set; }
        string ProductCode { get; set; }
        string ParentProduct { get; set; }
        string CorporateMasterCustomerID { get; set; }
        DateTime CycleBeginDate { get; set; }
        DateTime CycleEndDate { get; set; }
        DateTime GraceDate { get; set; }
        string FulfillStatusCode { get; set; }
        string LineStatusCode { get; set; }
        bool PrimaryAssociationFlag { get; set; }
        bool PrimaryLevelFlag { get; set; }
        string Membership { get; set; }
    }

    public interface IOrderBalanceViewList : IBusinessObjectCollection
    {
        new IOrderBalanceView this[int index] { get; }
    }

    public interface IOrderBalanceView : IBusinessObject
    {
        string ShipMasterCustomerId { get; set; }
        int ShipSubCustomerId { get; set; }
        string LineStatusCode { get; set; }
        string OrderNumber { get; set; }
        int OrderLineNumber { get; set; }
        DateTime OrderDate { get; set; }
        decimal ActualBalanceAmount { get; set; }
        string CurrencyCodeString { get; set; }
        string Description { get; set; }
        DateTime DueDate { get; set; }
        DateTime InvoiceDate { get; set; }
        string InvoiceNumber { get; set; }
        bool InvoicePostedFlag { get; set; }
        int OrderQuantity { get; set; }
        string ParentProduct { get; set; }
        string ProductCode { get; set; }
        long ProductId { get; set; }
        string Subsystem { get; set; }
    }

    public interface IOrderDetailInfoViewList : IBusinessObjectCollection
    {
        new IOrderDetailInfoView this[int index] { get; }
    }

    public interface IOrderDetailInfoView : IBusinessObject
    {
        string OrderNumber { get; set; }
    }

    public interface IOrderReceiptInfoViews : IBusinessObjectCollection
    {
        new IOrderReceiptInfoView this[int index] { get; }
    }

    public interface IOrderReceiptInfoView : IBusinessObject
    {
        string CreditCardIssuerNumber { get; set; }
        decimal BaseDeferredAmount { get; set; }
        string CurrencyCode { get; set; }
        DateTime ReceiptDate { get; set; }
        string ReceiptTypeCode { get; set; }
    }

    public interface IOrderInvoiceSummaryViews : IBusinessObjectCollection
    {
        new IOrderInvoiceSummaryView this[int index] { get; }
        int GetMostRecentItemIndex { get; }
    }

    public interface IOrderInvoiceSummaryView : IBusinessObject
    {
    }
}

namespace TIMSS.API.Base.OrderInfo
{
    /// <summary>Raises a web warning on an order: when the condition holds, the object gets a warning issue.</summary>
    public static class GenericWarningForWeb
    {
        public static void Assert(bool condition, IBusinessObject businessObject, string key, string message, string caption)
        {
            if (condition)
                VendorStandIn.VendorProxy.Of(businessObject).AddIssue(key, message, TIMSS.Enumerations.IssueSeverityEnum.Warning);
        }
    }

    /// <summary>The rate structures a customer qualifies for, best first: the member-priced structures when the
    /// customer has a membership row ("OrderMembershipInfoViewList") whose grace date is today or later, then the others.</summary>
    public class OrderDefaultStructure
    {
        public System.Collections.ArrayList GetRateStructuresForCustomer(string organizationId, string organizationUnitId,
            string masterCustomerId, int subCustomerId, string shipMasterCustomerId, int shipSubCustomerId)
        {
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList memberships = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(
                organizationId, organizationUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");
            memberships.Filter.Add("ShipMasterCustomerId", masterCustomerId);
            memberships.Filter.Add("ShipSubCustomerId", subCustomerId.ToString());
            memberships.Fill();
            bool member = false;
            foreach (TIMSS.API.OrderInfo.IOrderMembershipInfoView row in memberships)
                member = member || row.GraceDate >= DateTime.Today;

            TIMSS.API.ProductInfo.IRateStructures structures = (TIMSS.API.ProductInfo.IRateStructures)TIMSS.Global.GetCollectionReadOnly(
                organizationId, organizationUnitId, TIMSS.Enumerations.NamespaceEnum.ProductInfo, "RateStructures");
            structures.Fill();
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (TIMSS.API.ProductInfo.IRateStructure structure in structures)
                if (member && structure.MemberPriceFlag)
                    list.Add(structure.RateStructure);
            foreach (TIMSS.API.ProductInfo.IRateStructure structure in structures)
                if (!structure.MemberPriceFlag)
                    list.Add(structure.RateStructure);
            return list;
        }
    }
}

namespace TIMSS.API.User.OrderInfo
{
    /// <summary>Concrete order class the callers cast an order to; the proxy serving IOrderMaster stands for it.</summary>
    public class OrderMaster : MarshalByRefObject
    {
    }
}
