-- sp_GetFavouriteItems(@CustomerID): the customer's ordered lines (see sp_UpdateQuanties), newest first.
SELECT p.*, 'False' AS IsInWishlist, f.Quantity, f.OrderDate FROM PurchasedItems f JOIN ProductView p ON p.ID = f.ProductID
WHERE f.CustomerID = @CustomerID ORDER BY f.rowid DESC;
