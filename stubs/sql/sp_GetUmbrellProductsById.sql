-- sp_GetUmbrellProductsById(@pProductId): the sub-products of an umbrella product.
SELECT p.*, 'False' AS IsInWishlist FROM ProductView p WHERE p.ParentProductId = @pProductId ORDER BY p.ID;
