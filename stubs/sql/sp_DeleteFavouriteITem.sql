-- sp_DeleteFavouriteITem(@pProductId, @pCustomerID): removes the product from the customer's favourites (its ordered
-- lines); the rows affected go back to the caller.
DELETE FROM PurchasedItems WHERE ProductID = @pProductId AND CustomerID = @pCustomerID;
