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

-- vendor database: the tables and views that the portal's SQL (vendor API GetData/Execute) and the vendor stored
-- procedures (sql/USP_*.sql, USR_*.sql, usr_*.sql, se_*.sql) read and write, as plain tables with the columns used.
-- The vendor database compares text case-insensitively: columns that queries compare with literals in another case
-- ('y', 'mbr', 'a', 'Fleet') are COLLATE NOCASE.
CREATE TABLE CUSTOMER (MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int NOT NULL DEFAULT 0, LABEL_NAME nvarchar(100));
CREATE TABLE CUS_RELATIONSHIP (MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int NOT NULL DEFAULT 0, RELATIONSHIP_CODE nvarchar(24));
CREATE TABLE CUS_DEMOGRAPHIC (MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int NOT NULL DEFAULT 0,
    DEMOGRAPHIC_CODE nvarchar(24), DEMOGRAPHIC_SUBCODE nvarchar(24));
CREATE TABLE CUS_ALIAS (MASTER_CUSTOMER_ID nvarchar(24), ALIAS_CODE nvarchar(24), SEARCH_NAME nvarchar(100));
CREATE TABLE CUS_BIOGRAPHY (MASTER_CUSTOMER_ID nvarchar(24), BIOGRAPHY_TEXT nvarchar(4000));
CREATE TABLE CUS_ADDRESS (CUS_ADDRESS_ID bigint, FORMATTED_ADDRESS nvarchar(500), SFDC_FORMATTED_ADDRESS nvarchar(500),
    CITY nvarchar(50), STATE nvarchar(20), POSTAL_CODE nvarchar(20));
CREATE TABLE CUS_ADDRESS_DETAIL (MASTER_CUSTOMER_ID nvarchar(24), CUS_ADDRESS_ID bigint, PRIORITY_SEQ int NOT NULL DEFAULT 0,
    COMPANY_NAME nvarchar(100));
-- Opt-ins (GDPR consent: OPTION_TYPE_CODE 'INTEREST_AREA', OPTION_SHORT_NAME 'GDPR_CONSENT').
CREATE TABLE CUS_OPT_IN (MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int NOT NULL DEFAULT 0, OPTION_TYPE_CODE nvarchar(24),
    OPTION_SHORT_NAME nvarchar(24), OPTED_IN_FLAG nvarchar(1), CHANGEDATE datetime);
CREATE TABLE APP_CODE (SUBSYSTEM nvarchar(10), TYPE nvarchar(24), CODE nvarchar(24), DESCR nvarchar(100), OPTION_1 nvarchar(24));
CREATE TABLE APP_SUBCODE (SUBSYSTEM nvarchar(10), TYPE nvarchar(24), CODE nvarchar(24), SUBCODE nvarchar(24), DESCR nvarchar(100),
    ACTIVE_FLAG nvarchar(1) COLLATE NOCASE, AVAILABLE_TO_WEB_FLAG nvarchar(1));
CREATE TABLE APP_STATE (COUNTRY_CODE nvarchar(10), STATE_CODE nvarchar(10), STATE_DESCR nvarchar(50));
CREATE TABLE APP_PRODUCT_QUESTION (PRODUCT_ID decimal(15,0), APP_QUESTION_ID bigint, APP_QUESTION_CODE nvarchar(24),
    QUESTION_CATEGORY_CODE nvarchar(24), QUESTION_TEXT nvarchar(500), SORT_ORDER int, ANSWER_TYPE_CODE nvarchar(24),
    ANSWER_VALIDATION_CODE nvarchar(24), ANSWER_REQUIRED_FLAG nvarchar(1), ACTIVE_FLAG nvarchar(1));
CREATE TABLE PRODUCT (PRODUCT_ID decimal(15,0), PRODUCT_CODE nvarchar(24), PARENT_PRODUCT nvarchar(24), SUBSYSTEM nvarchar(10),
    PRODUCT_CLASS_CODE nvarchar(24), SHORT_NAME nvarchar(100), LONG_NAME nvarchar(200), PRODUCT_STATUS_CODE nvarchar(1),
    VALID_FLAG nvarchar(1) COLLATE NOCASE, AVAILABLE_DATE datetime, EXPIRATION_DATE datetime);
CREATE TABLE MBR_PRODUCT (PRODUCT_ID decimal(15,0), LEVEL1 nvarchar(24) COLLATE NOCASE, LEVEL2 nvarchar(24));
CREATE TABLE MTG_PRODUCT (PRODUCT_ID decimal(15,0), START_DATE datetime);
-- A product's prices by rate structure and rate code (NUMBER_OF_UNITS: months of a membership or subscription term;
-- BEGIN_DATE/END_DATE: when the price applies, NULL for always).
CREATE TABLE PRODUCT_RATE (PRODUCT_ID decimal(15,0), RATE_STRUCTURE nvarchar(24), RATE_CODE nvarchar(24), NUMBER_OF_UNITS int,
    PRICE decimal(18,2), CURRENCY_CODE nvarchar(3) NOT NULL DEFAULT 'USD', BEGIN_DATE datetime, END_DATE datetime);
CREATE TABLE TMAR_WEB_PRODUCT_VW (PRODUCT_ID decimal(15,0), PRODUCT_CODE nvarchar(24), PARENT_PRODUCT nvarchar(24), START_DATE datetime);
CREATE TABLE USR_VELNEVEX_WEB_SUBSCRIPTIONS_VW (PRODUCT_ID decimal(15,0), SHORT_NAME nvarchar(100));
CREATE TABLE USR_VELNEVEX_WEB_MBR_PRODUCT_VW (PRODUCT_ID decimal(15,0), SHORT_NAME nvarchar(100));
CREATE TABLE ORDER_MASTER (ORDER_NO nvarchar(13), SHIP_MASTER_CUSTOMER_ID nvarchar(24), SHIP_SUB_CUSTOMER_ID int NOT NULL DEFAULT 0,
    BILL_MASTER_CUSTOMER_ID nvarchar(24), BILL_SUB_CUSTOMER_ID int NOT NULL DEFAULT 0);
CREATE TABLE ORDER_DETAIL (ORDER_NO nvarchar(13), ORDER_LINE_NO int, PRODUCT_ID decimal(15,0), SUBSYSTEM nvarchar(10),
    LINE_STATUS_CODE nvarchar(1), SHIP_MASTER_CUSTOMER_ID nvarchar(24), SHIP_SUB_CUSTOMER_ID int NOT NULL DEFAULT 0,
    CURRENCY_CODE nvarchar(3), ACTUAL_TOTAL_AMOUNT decimal(18,2), RATE_CODE nvarchar(24), RATE_STRUCTURE nvarchar(24));
CREATE TABLE ORDER_MBR_ASSOCIATE (ORDER_NO nvarchar(13), ORDER_LINE_NO int, MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int,
    ADDOPER nvarchar(24), CONCURRENCY_ID int, ASSOCIATE_STATUS_DATE datetime, ASSOCIATE_CLASS_CODE nvarchar(24),
    ASSOCIATE_STATUS_CODE nvarchar(24));
CREATE TABLE ORD_MEMBERSHIP_INFO_VW (SHIP_MASTER_CUSTOMER_ID nvarchar(24), SHIP_SUB_CUSTOMER_ID int NOT NULL DEFAULT 0,
    PRODUCT_ID decimal(15,0), PARENT_PRODUCT nvarchar(24), LINE_STATUS_CODE nvarchar(1), CYCLE_BEGIN_DATE datetime, CYCLE_END_DATE datetime);
CREATE TABLE USR_SIAM_WEB_USERS_WITH_ACTIVE_SIAM_MEMBERSHIP_VW (MasterCustomerID nvarchar(24), SubCustomerID int NOT NULL DEFAULT 0);
CREATE TABLE USR_SIAM_WEB_USERS_WITH_FUTURE_SIAM_MEMBERSHIP_VW (MasterCustomerID nvarchar(24), SubCustomerID int NOT NULL DEFAULT 0);
CREATE TABLE USR_VELNEVEX_EDUCATION_MASTER_RECORDS_VW (MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int NOT NULL DEFAULT 0,
    LABEL_NAME nvarchar(100));
CREATE TABLE USR_VELNEVEX_MTG_CHILDCAREAPPLICATION (APPLICATION_ID INTEGER PRIMARY KEY, MEETING_PRODUCT_CODE nvarchar(24),
    MASTER_CUSTOMER_ID nvarchar(24), SUB_CUSTOMER_ID int NOT NULL DEFAULT 0, AFFILIATION nvarchar(100), CAREER_STATUS nvarchar(50),
    NUMBER_OF_CHILDREN int, ESTIMATED_COST decimal(18,2), DESCRIPTION nvarchar(2000), ADDOPER nvarchar(24), ADDDATE datetime);
-- Member directory (parent product ATA): member orders, their addresses, primary contacts, business focus, booths.
CREATE TABLE View_ATA_MBR_LIST (SHIP_MASTER_CUSTOMER_ID nvarchar(24), LABEL_NAME nvarchar(100), SHIP_ADDRESS_ID bigint,
    PARENT_PRODUCT nvarchar(24), LINE_STATUS_CODE nvarchar(1), ORDER_STATUS_CODE nvarchar(1), LEVEL1 nvarchar(24),
    LEVEL2 nvarchar(24), LEVEL3 nvarchar(24), CYCLE_BEGIN_DATE datetime, CYCLE_END_DATE datetime, COMMENTS nvarchar(2000),
    BITMAP_IMAGE nvarchar(200));
CREATE TABLE View_ATA_MBR_PC_V2 (RELATED_MASTER_CUSTOMER_ID nvarchar(24), LABEL_NAME nvarchar(100), PC_ADDR1 nvarchar(100),
    PC_ADDR2 nvarchar(100), PC_CITY nvarchar(50), PC_STATE nvarchar(20), PC_ZIP nvarchar(20), PC_PHONE nvarchar(30));
CREATE TABLE "View_ATA_PKG_ADDR_PFE V2" (CUS_ADDRESS_ID bigint, MASTER_CUSTOMER_ID nvarchar(24), COMPANY_NAME nvarchar(100),
    ADDRESS_1 nvarchar(100), ADDRESS_2 nvarchar(100), CITY nvarchar(50), STATE nvarchar(20), POSTAL_CODE nvarchar(20),
    COUNTRY_CODE nvarchar(10), PHONE nvarchar(30), PHONE800 nvarchar(30), CELL nvarchar(30), FAX nvarchar(30), EMAIL nvarchar(100),
    WEB nvarchar(200), FACEBOOK nvarchar(200), TWITTER nvarchar(200), LINKEDIN nvarchar(200));
CREATE TABLE View_ATA_NT_ALBusinessFocus (MASTER_CUSTOMER_ID nvarchar(24), DEMOGRAPHIC_CODE nvarchar(24), DEMOGRAPHIC_SUBCODE nvarchar(24));
CREATE TABLE View_ATA_NT_ALBusinessFocus_New (MASTER_CUSTOMER_ID nvarchar(24), BUSINESS_FOCUS_CATEGORY nvarchar(100),
    BUSINESS_FOCUS_SUBCATEGORY nvarchar(100));
CREATE TABLE View_ATA_NT_XBT_10MCE (SHIP_MASTER_CUSTOMER_ID nvarchar(24), BOOTH_NO nvarchar(20));
-- Company directories: movers (MOV), ProMover subscribers, BOC-3 subscribers.
CREATE TABLE VW_ATA_User_Mbr_Directory_MOV (AgentMCID nvarchar(24), AgentName nvarchar(100), ParentMCID nvarchar(24),
    ParentName nvarchar(100), City nvarchar(50), State nvarchar(20), POSTAL_CODE nvarchar(20), Prd_Description nvarchar(200));
CREATE TABLE VW_ATA_User_Directory_PROMOVER_Sub (AgentMCID nvarchar(24), AgentName nvarchar(100), ParentMCID nvarchar(24),
    ParentName nvarchar(100), City nvarchar(50), State nvarchar(20), POSTAL_CODE nvarchar(20), Long_Name nvarchar(200));
CREATE TABLE VW_ATA_User_Mbr_IMS_Directory_Movers (EmployeeMCID nvarchar(24), AgentMCID nvarchar(24), AgentName nvarchar(100));
CREATE TABLE VIew_ATA_subscription_boc3 (SHIP_MASTER_CUSTOMER_ID nvarchar(24), LABEL_NAME nvarchar(100));
-- Council directories (parent products TMC, SMC, SC, ITLC).
CREATE TABLE View_ATA_PKG_ORDER (ORDER_NO nvarchar(13), SHIP_MASTER_CUSTOMER_ID nvarchar(24), SHIP_ADDRESS_ID bigint,
    FIRST_NAME nvarchar(50), LAST_NAME nvarchar(50), COMPANY_NAME nvarchar(100), PRIMARY_JOB_TITLE nvarchar(100),
    SUBSYSTEM nvarchar(10) COLLATE NOCASE, PARENT_PRODUCT nvarchar(24), ORDER_STATUS_CODE nvarchar(1) COLLATE NOCASE, LINE_STATUS_CODE nvarchar(1),
    LEVEL1 nvarchar(24), LEVEL2 nvarchar(24), CYCLE_BEGIN_DATE datetime, CYCLE_END_DATE datetime);
CREATE TABLE View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS (PARENT_PRODUCT nvarchar(24), ORDER_NO nvarchar(13));
