-- sp_GetSubProduectDetailsProdcutsById(@pProductId): an umbrella product's sub-products, then its option 1 list,
-- then its option 2 list.
SELECT ID AS ProductId, ProductCode, Name AS ProductShortName, Price, MemberPrice, ShortDesc AS ShortDescription,
    LongDesc AS LongDescription, StockAvailable AS NumberInstock, AvailableInQty, ThumbImage, Rating, RatingCount,
    IsMemberOnly AS MembersOnly, 'False' AS IsInWishlist, ProductImages, Option1 AS Option1Subcode,
    Option2 AS Option2Subcode, IsCustom, BackorderAvailable, IsInventoried, PreorderAvailable, PreorderAvailableDate
FROM Products WHERE ParentProductId = @pProductId ORDER BY ID;
SELECT OptionDescription, OptionMasterListCode, OptionMasterListDescription FROM ProductOptions
WHERE ProductID = @pProductId AND OptionNumber = 1 ORDER BY rowid;
SELECT OptionDescription, OptionMasterListCode, OptionMasterListDescription FROM ProductOptions
WHERE ProductID = @pProductId AND OptionNumber = 2 ORDER BY rowid;
