-- sp_GetProducts(@pSearchCondition: text searched in name, code and short description, empty for all;
-- @PCustomerID: the customer whose wish list sets IsInWishlist, empty when anonymous): the product listing,
-- top-level products only.
SELECT p.*, CASE WHEN EXISTS (SELECT 1 FROM WishList w WHERE w.ProductID = p.ID AND w.CustomerID = @PCustomerID)
    THEN 'True' ELSE 'False' END AS IsInWishlist
FROM ProductView p
WHERE p.ParentProductId = 0 AND (IFNULL(@pSearchCondition, '') = '' OR p.Name LIKE '%' || @pSearchCondition || '%'
    OR p.ProductCode LIKE '%' || @pSearchCondition || '%' OR p.ShortDesc LIKE '%' || @pSearchCondition || '%')
ORDER BY p.Name;
