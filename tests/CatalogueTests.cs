/*
 * Tests the product catalogue's business and data layers against the SQL engine. Each test starts
 * from Host.Begin, seeds rows and session values, then checks what clsProductsBAL and
 * clsProductsDAL return. The areas covered are filter lists, search, detail, umbrella
 * sub-products, related items, sharing, wish list, favourites, recently viewed items, stock
 * updates from an order, and results for unknown or bad input.
 */
using System.Collections.Generic;
using System.Linq;
using App.BAL;
using App.BO;
using Stubs;
using Xunit;

namespace Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// The arguments alternate name and value. An odd count makes the last nameValues[i + 1]
        /// read past the array and throw.
        /// </summary>
        static void Sql(string sql, params object[] nameValues)
        {
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < nameValues.Length; i += 2) parameters[(string)nameValues[i]] = nameValues[i + 1];
            SqlEngine.Execute(sql, parameters);
        }

        /// <summary>
        /// MemberPrice is always price minus 5, and ShortDesc is the name wrapped in b tags.
        /// IsUmbrellaProduct is true only for a product with no parent that has options. Option1
        /// and Option2 both get the same options value. The default image list has leading and
        /// trailing commas.
        /// </summary>
        static void Product(long id, string name, long parent = 0, int stock = 10, decimal price = 20m, string options = null, string images = ",a.jpg,b.jpg,")
        {
            Sql("INSERT INTO Products (ID, ParentProductId, ProductCode, Name, SubSystem, Format, Price, MemberPrice, CartDesc, ShortDesc, LongDesc, ThumbImage, ProductImages, StockAvailable, AvailableInQty, IsUmbrellaProduct, Option1, Option2) " +
                "VALUES (@id, @parent, @code, @name, 'INV', 'BOOK', @price, @price - 5, @name, '<b>' || @name || '</b>', 'Long &amp; more', 'p' || @id || '.jpg', @images, @stock, 1, @umbrella, @o1, @o2)",
                "id", id, "parent", parent, "code", "P" + id, "name", name, "price", price, "stock", stock, "umbrella", parent == 0 && options != null, "o1", options, "o2", options, "images", images);
        }

        [Fact]
        public void CatalogueGivesFiltersSearchDetailSubProductsRelatedAndShare()
        {
            var session = Host.Begin();
            Data.AppCode("INV", "PRODUCT_CLASS", "BOOK", "Books");
            // The check on GetItems expects Books, dvd and seat: the INV format 'book' shown under
            // its app-code description, and the FND format left out.
            Sql("INSERT INTO Formats VALUES (1, 'book', 'INV'), (2, 'dvd', 'INV'), (3, 'seat', 'MTG'), (4, 'gift', 'FND')");
            Sql("INSERT INTO Categories VALUES (1, 'Safety')");
            Sql("INSERT INTO Topics VALUES (1, 'Aviation', 'AV')");
            Product(1, "Flight manual", stock: 10);
            Product(2, "Flight cap");
            Product(3, "Map case");
            Product(4, "Uniform", options: "S");
            Product(5, "Uniform small", parent: 4, price: 30m, options: "S");
            Product(6, "Uniform large", parent: 4, price: 40m, options: "L", images: null);
            Sql("INSERT INTO ProductOptions VALUES (4, 1, 'Size', 'S', 'Small'), (4, 1, 'Size', 'L', 'Large')");
            Sql("INSERT INTO ProductComponents VALUES (1, 3, 2, 0)");
            Sql("INSERT INTO RelatedProducts VALUES (1, 2), (1, 3)");
            // A cart line of 3 of product 1 is why its stock of 10 comes back as 7 in the detail
            // check below.
            session["AddToCartProducts"] = new List<Cart> { new Cart { Quantity = 3, product = new Product { ProductId = 1 } } };
            var bal = new clsProductsBAL();   // a page keeps one for all its calls

            Items items = bal.GetItems();
            Assert.Equal(new[] { "Books", "dvd", "seat" }, items.Formats.Select(f => f.Description));
            Assert.Equal("Safety", items.Categories.Single().CategoryName);
            Assert.Equal("AV", items.Topics.Single().TopicCode);
            // No customer is signed in yet, so the session info carries an empty customer id.
            Assert.Equal("", items.SessionInfos.Single().CustomerId);

            // The expected order is cap before manual, which is name order rather than id order.
            Assert.Equal(new[] { "Flight cap", "Flight manual" }, bal.GetProducts("Flight").Select(p => p.ProductName));
            // A single result is expected for Uniform. Its price range of 30 to 40 comes from
            // sub-products 5 and 6, not from its own price of 20.
            Assert.Equal(new float[] { 30, 40 }, bal.GetProducts("Uniform").Select(p => new[] { p.MinListPrice, p.MaxListPrice }).Single());

            Product manual = bal.GetProducts(1L);
            Assert.Equal(7, manual.StockAvailable);
            // Each name in ProductImages gets the /images// prefix, and the empty entries from the
            // outer commas are dropped.
            Assert.Equal(new[] { "/images//a.jpg", "/images//b.jpg" }, manual.ProductGalleryImgs);
            Assert.Equal("Map case", manual.Component.Single().ComponentName);
            // The component row says product 1 contains 2 of product 3.
            Assert.Equal(2, manual.Component.Single().NoOfQtyInKit);

            var umbrella = bal.GetUmbrellProducts(4);
            Assert.Equal(new long[] { 5, 6 }, umbrella.Select(p => p.ProductId));
            Assert.Null(umbrella[1].ProductGalleryImgs);   // not the images of the row before
            SubProductList sub = bal.GetSubProductDetails(4);
            Assert.Null(sub.UmbrellaSubProducts[1].ProductGalleryImgs);
            // The expected order follows the order of the two ProductOptions rows.
            Assert.Equal(new[] { "S", "L" }, sub.UmbrellaSubProducts.Select(p => p.Option1Subcode));
            Assert.Equal(new[] { "Small", "Large" }, sub.SubProductOption01.Select(o => o.OptionMasterListDescription));
            // Expected empty even though Product sets Option2 equal to Option1.
            Assert.Empty(sub.SubProductOption02);

            Assert.Equal(new long[] { 2, 3 }, bal.GetRelatedItems(1).Select(p => p.ProductId));

            ShareProduct share = bal.GetProductDetails(1);
            Assert.Equal("Flight manual", share.ShortDescription);
            // The entity is removed but the spaces around it stay, so 'Long &amp; more' becomes
            // 'Long  more' with two spaces.
            Assert.Equal("Long  more", share.LongDescription);
            // The share image comes from the thumbnail 'p1.jpg', not from the gallery list.
            Assert.Equal("/images//p1.jpg", share.ProductImage);

            session["token"] = "T2"; session["CustomerName"] = "Bo Ray"; session["CustomerDetails"] = new Customer { MasterCustomerId = "C2" };   // another customer
            Assert.Equal("C2", bal.GetItems().SessionInfos.Single().CustomerId);
            Assert.Equal("", items.SessionInfos.Single().CustomerId);   // the first caller's filter lists keep its own session
        }

        [Fact]
        public void WishListFavouritesAndRecentlyViewedAreAddedListedAndRemoved()
        {
            var session = Host.Begin();
            session["CustomerName"] = "Ann Lee";   // signed in
            session["CustomerDetails"] = new Customer { MasterCustomerId = "C1" };
            Product(1, "Flight manual");
            Product(2, "Flight cap");
            // Columns are order, customer, product, quantity and time. Product 2 has the later
            // purchase, which is why favourites are expected to list it first.
            Sql("INSERT INTO PurchasedItems VALUES ('O1', 'C1', 1, 2, '2024-03-05 10:00:00'), ('O2', 'C1', 2, 1, '2024-04-01 09:00:00')");
            var bal = new clsProductsBAL();

            // The third argument 1 adds product 2 to the wish list; later the value 2 removes it.
            // Each call returns 1.
            Assert.Equal(1, bal.SaveWishList(2, "C1", 1));
            Assert.Equal(2, bal.GetWishListItems("C1").Single().ProductId);
            Assert.True(bal.GetProducts("Flight").Single(p => p.ProductId == 2).IsInWishList);

            Assert.Empty(bal.GetRecentlyViewedItems("C1", 0));
            bal.GetRecentlyViewedItems("C1", 1);
            // The calls with ids 1 and 2 are expected to record those views. The list comes newest
            // first and includes the current call's own product.
            var viewed = bal.GetRecentlyViewedItems("C1", 2);
            Assert.Equal(new long[] { 2, 1 }, viewed.Select(p => p.ProductId));
            // Only product 2 is still on the wish list at this point.
            Assert.Equal(new[] { true, false }, viewed.Select(p => p.IsInWishList));

            Assert.Equal(1, bal.SaveWishList(2, "C1", 2));
            Assert.Empty(bal.GetWishListItems("C1"));

            var favourites = bal.GetFavouriteItems("C1");
            Assert.Equal(new long[] { 2, 1 }, favourites.Select(p => p.ProductId));
            // Product 1's favourite quantity of 2 is the quantity from its purchase row.
            Assert.Equal(2, favourites[1].Quantity);
            // The product id is passed as a string here; one removed row gives 1.
            Assert.Equal(1, bal.RemoveFavouriteItem("2", "C1"));
            Assert.Equal(1, bal.GetFavouriteItems("C1").Single().ProductId);
            Assert.Equal(0, bal.RemoveFavouriteItem("2", "C1"));   // no favourite any more: no rows
        }

        [Fact]
        public void AnOrderTakesItsQuantitiesFromStockAndBecomesFavourites()
        {
            var session = Host.Begin();
            Product(1, "Flight manual", stock: 10);
            Product(2, "Flight cap", stock: 4);
            // UpdateQuanties reads the order's lines from this session value.
            session["OrderProducts"] = new OrderSummary { Products = new List<CartProduct> {
                new CartProduct { ProductID = 1, Quantity = 3 }, new CartProduct { ProductID = 2, Quantity = 1 } } };

            Assert.Equal("Updated", new Shopping.Data.clsProductsDAL().UpdateQuanties("O100", "C1"));
            var bal = new clsProductsBAL();
            Assert.Equal(7, bal.GetProducts(1L).StockAvailable);
            // The stock of 10 minus 3 gives 7, and 4 minus 1 gives 3.
            Assert.Equal(3, bal.GetProducts(2L).StockAvailable);
            // The ordered quantity becomes a favourite for the customer passed with the order.
            Assert.Equal(3, bal.GetFavouriteItems("C1").Single(p => p.ProductId == 1).Quantity);
        }

        [Fact]
        public void UnknownIdsGiveEmptyResultsAndFailuresGiveMinus101()
        {
            Host.Begin();
            var bal = new clsProductsBAL();
            Product unknown = bal.GetProducts(99L);
            // An unknown id is expected to give an empty Product with id 0 and an empty component
            // list, not null.
            Assert.Equal(0, unknown.ProductId);
            Assert.Empty(unknown.Component);
            Assert.Null(bal.GetProductDetails(99).ProductName);
            Assert.Empty(bal.GetProducts("nothing"));
            // A product id that is not numeric gives -101 rather than an exception.
            Assert.Equal(-101, bal.RemoveFavouriteItem("abc", "C1"));
            // A null customer id also gives -101.
            Assert.Equal(-101, bal.SaveWishList(1, null, 1));
            Assert.Null(new Shopping.Data.clsProductsDAL().UpdateQuanties("O1", "C1"));   // no order in session
        }
    }
}
