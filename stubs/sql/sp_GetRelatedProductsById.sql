-- sp_GetRelatedProductsById(@pProductId, sent as text): the products related to a product.
SELECT p.*, 'False' AS IsInWishlist FROM RelatedProducts r JOIN ProductView p ON p.ID = r.RelatedProductID
WHERE r.ProductID = CAST(@pProductId AS integer) ORDER BY r.rowid;
