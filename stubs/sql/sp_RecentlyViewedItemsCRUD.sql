-- sp_RecentlyViewedItemsCRUD(@CustomerID, @ProductID: the product being viewed, 0 for none): records the view, then
-- returns the customer's last ten viewed products, latest first.
DELETE FROM RecentlyViewed WHERE CustomerID = @CustomerID AND ProductID = @ProductID;
INSERT INTO RecentlyViewed (CustomerID, ProductID, LastViewDate)
SELECT @CustomerID, @ProductID, datetime('now', 'localtime') WHERE @ProductID > 0;
SELECT p.*, 'False' AS IsInWishlist, r.LastViewDate FROM RecentlyViewed r JOIN ProductView p ON p.ID = r.ProductID
WHERE r.CustomerID = @CustomerID ORDER BY r.rowid DESC LIMIT 10;
