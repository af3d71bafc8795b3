-- sp_GetProdcutsById(@pProductId): one product's details, then its components (kit parts) in a second result set.
SELECT p.*, 'False' AS IsInWishlist FROM ProductView p WHERE p.ID = @pProductId;
SELECT pc.ProductID, pc.ComponentID, c.Name AS ComponentName, c.BackorderAvailable, c.Discontinued,
    CAST(c.IsUmbrellaProduct AS int) AS IsUmbrellaProduct, c.StockAvailable, pc.ComponentQty,
    c.AvailableInQty AS NumberInStock, pc.IsMainProduct, c.IsInventoried
FROM ProductComponents pc JOIN Products c ON c.ID = pc.ComponentID
WHERE pc.ProductID = @pProductId ORDER BY pc.IsMainProduct DESC, pc.ComponentID;
