-- Tables of the SQLite stand-in databases (stubs/Sql/SqlEngine.cs). Flags are bit columns (read back as True/False),
-- money and ratings decimal, dates datetime (stored as text 'yyyy-MM-dd HH:mm:ss').

-- shop database: the tables that the shop's stored procedures (sql/sp_*.sql) read and write
CREATE TABLE Formats (ID int PRIMARY KEY, Description nvarchar(100), SubSystem nvarchar(10));
CREATE TABLE Categories (ID int PRIMARY KEY, Name nvarchar(100));
CREATE TABLE Topics (ID int PRIMARY KEY, Description nvarchar(100), Code nvarchar(50));
CREATE TABLE Products (
    ID bigint PRIMARY KEY,
    ParentProductId bigint NOT NULL DEFAULT 0,          -- the umbrella product of a sub-product, else 0
    ProductCode nvarchar(50), Name nvarchar(200), SubSystem nvarchar(10), Format nvarchar(50),
    Price decimal(18,2), MemberPrice decimal(18,2),
    CartDesc nvarchar(500), ShortDesc nvarchar(2000), LongDesc nvarchar(4000),
    ThumbImage nvarchar(200), ProductImages nvarchar(2000),  -- ProductImages: file names separated by commas
    StockAvailable int, AvailableInQty int,
    Rating decimal(5,2) NOT NULL DEFAULT 0, RatingCount int NOT NULL DEFAULT 0,
    IsMemberOnly bit NOT NULL DEFAULT 0, IsUmbrellaProduct bit NOT NULL DEFAULT 0, IsFeatureProduct bit NOT NULL DEFAULT 0,
    BackorderAvailable bit NOT NULL DEFAULT 0, Discontinued bit NOT NULL DEFAULT 0, IsInventoried bit NOT NULL DEFAULT 1,
    IsCustom bit NOT NULL DEFAULT 0, IsNew bit NOT NULL DEFAULT 0, IsForthcoming bit NOT NULL DEFAULT 0,
    PreorderAvailable bit NOT NULL DEFAULT 0, PreorderAvailableDate datetime, Discount decimal(5,2),
    Formats nvarchar(200), Categories nvarchar(200), Topics nvarchar(200), TopicCategoryIds nvarchar(200), TopicCode nvarchar(200),
    Option1 nvarchar(50), Option2 nvarchar(50)           -- a sub-product's codes in its umbrella's option lists
);
-- The option lists of an umbrella product (OptionNumber 1 or 2).
CREATE TABLE ProductOptions (ProductID bigint, OptionNumber int, OptionDescription nvarchar(100),
    OptionMasterListCode nvarchar(50), OptionMasterListDescription nvarchar(100));
CREATE TABLE ProductComponents (ProductID bigint, ComponentID bigint, ComponentQty int, IsMainProduct bit NOT NULL DEFAULT 0);
CREATE TABLE RelatedProducts (ProductID bigint, RelatedProductID bigint);
CREATE TABLE WishList (CustomerID nvarchar(50), ProductID bigint);
CREATE TABLE RecentlyViewed (CustomerID nvarchar(50), ProductID bigint, LastViewDate datetime);
-- Ordered lines, written by sp_UpdateQuanties; the customer's favourites are read from them.
CREATE TABLE PurchasedItems (OrderReferenceNumber nvarchar(50), CustomerID nvarchar(50), ProductID bigint,
    Quantity int, OrderDate datetime);
-- A product with the price ranges of its sub-products (its own prices when it has none).
CREATE VIEW ProductView AS SELECT p.*,
    IFNULL((SELECT MIN(s.Price) FROM Products s WHERE s.ParentProductId = p.ID), IFNULL(p.Price, 0)) AS MinListPrice,
    IFNULL((SELECT MAX(s.Price) FROM Products s WHERE s.ParentProductId = p.ID), IFNULL(p.Price, 0)) AS MaxListPrice,
    IFNULL((SELECT MIN(s.MemberPrice) FROM Products s WHERE s.ParentProductId = p.ID), IFNULL(p.MemberPrice, 0)) AS MinMemberPrice,
    IFNULL((SELECT MAX(s.MemberPrice) FROM Products s WHERE s.ParentProductId = p.ID), IFNULL(p.MemberPrice, 0)) AS MaxMemberPrice
FROM Products p;
