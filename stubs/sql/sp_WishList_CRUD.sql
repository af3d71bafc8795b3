-- sp_WishList_CRUD(@pProductId, @pCustomerID, @poperation_type: 1 add, 2 remove, 3 list; OUTPUT @opreturn_status:
-- 1 when the add or remove is done, else 0). Operation 3 returns the customer's wish list.
INSERT INTO WishList (CustomerID, ProductID) SELECT @pCustomerID, @pProductId
WHERE @poperation_type = 1 AND NOT EXISTS (SELECT 1 FROM WishList WHERE CustomerID = @pCustomerID AND ProductID = @pProductId);
DELETE FROM WishList WHERE @poperation_type = 2 AND CustomerID = @pCustomerID AND ProductID = @pProductId;
SELECT p.*, 'True' AS IsInWishlist FROM WishList w JOIN ProductView p ON p.ID = w.ProductID
WHERE @poperation_type = 3 AND w.CustomerID = @pCustomerID ORDER BY w.rowid;
SELECT CASE @poperation_type
    WHEN 1 THEN EXISTS (SELECT 1 FROM WishList WHERE CustomerID = @pCustomerID AND ProductID = @pProductId)
    WHEN 2 THEN NOT EXISTS (SELECT 1 FROM WishList WHERE CustomerID = @pCustomerID AND ProductID = @pProductId)
    ELSE 0 END AS "@opreturn_status";
