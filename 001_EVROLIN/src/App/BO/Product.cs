using System;
using System.Collections.Generic;

namespace App.BO
{
    /// <summary>
    /// A catalogue product as the shop database lists it; prices and ratings are floats.
    /// </summary>
    public class Product
    {
        public long ProductId { get; set; }
        public long ParentProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductURL { get; set; }
        public string CartDescription { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string ProductImage { get; set; }
        public string[] ProductGalleryImgs { get; set; }
        public string SubSystem { get; set; }
        public string Format { get; set; }
        public string Formats { get; set; }
        public string Categories { get; set; }
        public string Topics { get; set; }
        public string TopicCode { get; set; }
        public string TopicCategoryIds { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public float Price { get; set; }
        public float MemberPrice { get; set; }
        public float MinListPrice { get; set; }
        public float MaxListPrice { get; set; }
        public float MinMemberPrice { get; set; }
        public float MaxMemberPrice { get; set; }
        public float Rating { get; set; }
        public int RatingCount { get; set; }
        public int StockAvailable { get; set; }
        public int AvailableQty { get; set; }
        public int Discount { get; set; }
        public bool IsMemberOnly { get; set; }
        public bool IsInWishList { get; set; }
        public bool IsUmbrellaProduct { get; set; }
        public bool IsFeatureProduct { get; set; }
        public bool BackorderAvailable { get; set; }
        public bool Inventoried { get; set; }
        public bool Discontinued { get; set; }
        public bool IsCustom { get; set; }
        public bool IsNew { get; set; }
        public bool IsForthcoming { get; set; }
        public bool PreorderAvailable { get; set; }
        public DateTime? PreorderAvailableDate { get; set; }
        public List<Components> Component { get; set; }
    }

    public class Components
    {
        public int ProductID { get; set; }
        public int ComponentID { get; set; }
        public string ComponentName { get; set; }
        public int StockAvailable { get; set; }
        public int NoOfQtyInKit { get; set; }
        public int AvailableInQuantitiesOf { get; set; }
        public bool BackorderAvailable { get; set; }
        public bool Discontinued { get; set; }
        public bool IsUmbrellaProduct { get; set; }
        public bool IsMainProduct { get; set; }
        public bool Inventoried { get; set; }
    }

    public class FavouriteProduct : Product
    {
        public int Quantity { get; set; }
        public DateTime LastPurchasedDate { get; set; }
    }

    public class LastViewedProduct : Product
    {
        public DateTime LastViewedDate { get; set; }
    }

    public class ShareProduct
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string ProductImage { get; set; }
    }

    public class UmbrellaSubProduct
    {
        public long ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string CartDescription { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string ProductImage { get; set; }
        public string[] ProductGalleryImgs { get; set; }
        public string Option1Subcode { get; set; }
        public string Option2Subcode { get; set; }
        public float Price { get; set; }
        public float MemberPrice { get; set; }
        public float Rating { get; set; }
        public int RatingCount { get; set; }
        public int StockAvailable { get; set; }
        public int AvailableQty { get; set; }
        public bool IsMemberOnly { get; set; }
        public bool IsInWishList { get; set; }
        public bool IsCustom { get; set; }
        public bool BackorderAvailable { get; set; }
        public bool Inventoried { get; set; }
        public bool PreorderAvailable { get; set; }
        public DateTime? PreorderAvailableDate { get; set; }
    }

    public class SubProductOption1
    {
        public string OptionDescription { get; set; }
        public string OptionMasterListCode { get; set; }
        public string OptionMasterListDescription { get; set; }
    }

    public class SubProductOption2
    {
        public string OptionDescription { get; set; }
        public string OptionMasterListCode { get; set; }
        public string OptionMasterListDescription { get; set; }
    }

    /// <summary>
    /// The sub-products of an umbrella product and the two option lists they are chosen by.
    /// </summary>
    public class SubProductList
    {
        public List<UmbrellaSubProduct> UmbrellaSubProducts { get; set; }
        public List<SubProductOption1> SubProductOption01 { get; set; }
        public List<SubProductOption2> SubProductOption02 { get; set; }
    }

    /// <summary>
    /// The catalogue filter lists, plus the caller's session details.
    /// </summary>
    public class Items
    {
        public List<Format> Formats { get; set; }
        public List<Category> Categories { get; set; }
        public List<Topic> Topics { get; set; }
        public List<SessionInfo> SessionInfos { get; set; }
    }

    public class Format
    {
        public string UniqueId { get; set; }
        public int FormatId { get; set; }
        public string Description { get; set; }
    }

    public class Category
    {
        public string UniqueId { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
    }

    public class Topic
    {
        public string UniqueId { get; set; }
        public int TopicID { get; set; }
        public string TopicDescription { get; set; }
        public string TopicCode { get; set; }
    }

    public class SessionInfo
    {
        public string Token { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string IsMember { get; set; }
    }

    /// <summary>
    /// A product review; reviews are not served yet, so no member is read.
    /// </summary>
    public class PWCReview
    {
    }

    public class ProductInfoFromOrder
    {
        public long ProductId { get; set; }
        public string Subsystem { get; set; }
        public string RateCode { get; set; }
        public string RateStructure { get; set; }
        public DateTime CycleBeginDate { get; set; }
        public DateTime CycleEndDate { get; set; }
        public decimal Price { get; set; }
    }
}
