using System;
using System.Collections.Generic;

namespace App.BO
{
    public class OrderSummary
    {
        public string OrderNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public string OrderTrackNo { get; set; }
        public string BillAddress { get; set; }
        public string ShipAddress { get; set; }
        public string ShipViaCode { get; set; }
        public string CurrencyCode { get; set; }
        public short NumberOfItems { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal BalanceAmount { get; set; }
        public decimal MemberSavingsAmount { get; set; }
        public decimal ShippingAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public string PartialCrediCardNumber { get; set; }
        public decimal? ReceiptAmount { get; set; }
        public string ReceiptCurrency { get; set; }
        public DateTime? ReceiptDate { get; set; }
        public string ReceiptType { get; set; }
        public List<CartProduct> Products { get; set; }
        public List<CouponDetails> Coupons { get; set; }
    }

    /// <summary>
    /// One order line; the ECD members are set for downloadable products only.
    /// </summary>
    public class CartProduct
    {
        public long ProductID { get; set; }
        public string ProductCode { get; set; }
        public string ParentProduct { get; set; }
        public string ProductClassCode { get; set; }
        public string ProductTypeCode { get; set; }
        public string Description { get; set; }
        public string Subsystem { get; set; }
        public string Status { get; set; }
        public short Quantity { get; set; }
        public short? RelatedLineNumber { get; set; }
        public string RateCodeDescription { get; set; }
        public decimal PackageUnitPrice { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal MemberPrice { get; set; }
        public decimal TotalAmount { get; set; }
        public string DeliveryMethodCode { get; set; }
        public string ShipViaCode { get; set; }
        public string ShipViaDescription { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string FacilityAddress { get; set; }
        public string MeetingLocation { get; set; }
        public bool AllowHotelReservation { get; set; }
        public bool IsOldItem { get; set; }
        public string ProductImage { get; set; }
        public List<ProductComponent> Components { get; set; }
        public List<WebShoppingCartItemBadge> Badges { get; set; }
        public long? ECDFileId { get; set; }
        public string ECDFileName { get; set; }
        public long? ECDDownloadsAllowed { get; set; }
        public long? ECDDownloadsCount { get; set; }
        public long? ECDDownloadsRemaining { get; set; }
        public DateTime? ECDDownloadUntilDate { get; set; }
    }

    public class ProductComponent
    {
        public long ProductID { get; set; }
        public string Description { get; set; }
    }

    public class CouponDetails
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// A purchased downloadable file and how many downloads are left on it.
    /// </summary>
    public class ECDFileInfo
    {
        public string OrderNumber { get; set; }
        public int OrderLineNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public long ProductId { get; set; }
        public string ProductImage { get; set; }
        public long FileId { get; set; }
        public string FileName { get; set; }
        public string FileStatus { get; set; }
        public string DocumentTitle { get; set; }
        public bool LimitedDownloadsFlag { get; set; }
        public long NumberOfDownloadsPurchased { get; set; }
        public long DownloadsAllowed { get; set; }
        public long DownloadsCount { get; set; }
        public long DownloadsRemaining { get; set; }
        public DateTime DownloadUntilDate { get; set; }
        public DateTime OrderValidFrom { get; set; }
        public DateTime OrderValidTo { get; set; }
    }
}
