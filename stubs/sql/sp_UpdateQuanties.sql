-- sp_UpdateQuanties(@intProductId, @intStockAvailable: the ordered quantity, @nvarOrderReferenceNumber, @nvarCustomerID):
-- takes the quantity from the product's stock and records the ordered line.
UPDATE Products SET StockAvailable = IFNULL(StockAvailable, 0) - @intStockAvailable WHERE ID = @intProductId;
INSERT INTO PurchasedItems (OrderReferenceNumber, CustomerID, ProductID, Quantity, OrderDate)
VALUES (@nvarOrderReferenceNumber, @nvarCustomerID, @intProductId, @intStockAvailable, datetime('now', 'localtime'));
