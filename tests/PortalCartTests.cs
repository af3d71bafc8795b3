using System.Collections.Generic;
using System.Linq;
using App.BO;
using EVROLIN.Business;
using EVROLIN.Data;
using TIMSS.API.ProductInfo;
using VendorStandIn;
using Xunit;
using EB = EVROLIN.Business.BusinessLayer;

namespace Tests
{
    /// <summary>The portal's cart and its checkout (J36), orders and downloads (J35).</summary>
    public class PortalCartTests
    {
        [Fact]
        public void CartListsFoldsChildrenUpdatesAndRemovesItemsWithTheirChildren()
        {
            var session = Host.Begin();
            Products();
            session["users"] = new List<UserInfo> { new UserInfo { OrderSummary = new EntireOrderSummaryParameters() } };
            long child = EB.AddProductToWebCart(501, 2, "M1", "M1");   // the child's row comes first
            long parent = EB.AddProductToWebCart(500, 0, "M1", "M1");
            Assert.Equal(2, parent);
            Assert.True(EB.AddToShoppingCart(new List<OrderEntryParameters> { Line(600), Line(601) }, null, "W1"));
            Assert.Equal(new long[] { 501, 500, 600, 601 }, EB.GetWebShoppingCartItems("M1", 0, null, null).Select(i => i.ProductId));
            Assert.Equal(new[] { "INV", "INV" }, EB.GetShoppingCart("M1", 0, "W1").Select(i => i.Subsystem));

            var view = EB.GetWebShoppingCartItemsForView("M1", 0, null, null);
            Assert.Equal(new long[] { 500, 600, 601 }, view.Select(i => i.ProductId));
            Assert.Equal(450m, view[0].Amount);
            Assert.Equal(child, view[0].SubCartItems.Single().WebShoppingCartItemId);

            Assert.True(EB.UpdateCartItem("M1", 0, null, new List<OrderedItems> { new OrderedItems { cartid = parent, qty = 2 } }, "UPS"));
            Assert.Equal(2, EB.GetWebShoppingCartItems("M1", 0, null, null)[1].Quantity);
            Assert.Null(((List<UserInfo>)session["users"])[0].OrderSummary);

            Assert.True(EB.RemoveWebCartItems("M1", 0, null, parent));
            Assert.Equal(new long[] { 600, 601 }, EB.GetWebShoppingCartItems("M1", 0, null, null).Select(i => i.ProductId));
            Assert.True(EB.RemoveProductWebCartItems("M1", 0, null, "INV"));
            Assert.Empty(EB.GetWebShoppingCartItems("M1", 0, null, null));

            EB.AddProductToWebCart(500, 0, "M1", "M1");
            EB.AddToShoppingCart(new List<OrderEntryParameters> { Line(600) }, null, "W2");
            Assert.True(EB.DeleteFromShoppingCart("M1", 0, null, "W2"));
            Assert.Null(EB.GetShoppingCart("M1", 0, "W2"));
            Assert.Equal(500, EB.GetWebShoppingCartItems("M1", 0, null, null).Single().ProductId);
            EB.RemoveAllWebCartItems("M1");
            Assert.Empty(EB.GetWebShoppingCartItems("M1", 0, null, null));
        }

        // ---- data: a meeting (500) with a workshop (501), two books (600, 601), list prices

        static void Products()
        {
            Product(500, "MTG", 400m);
            Product(501, "MTG", 50m);
            Product(600, "INV", 20m);
            Product(601, "INV", 30m);
            var structures = Data.Collection<IRateStructures>("RateStructures");
            var s = (IRateStructure)structures.AddNew();
            s.RateStructure = "LIST"; s.DefaultStructureFlag = true;
            structures.Save();
        }

        static void Product(long id, string subsystem, decimal price)
        {
            var products = Data.Collection<IProducts>("Products");
            var p = (IProduct)products.AddNew();
            p.ProductId = id; p.ProductCode = "P" + id; p.ShortName = "Product " + id; p.SubsystemString = subsystem;
            VendorProxy.Of(p)["ProductStatusCode"] = "A";
            products.Save();
            var rates = Data.Collection<IProductRateCodes>("ProductRateCodes");
            var r = (IProductRateCode)rates.AddNew();
            VendorProxy.Of(r)["ProductId"] = id; VendorProxy.Of(r)["EcommerceFlag"] = true;
            r.RateStructureString = "LIST"; r.RateCodeString = "STD"; r.DefaultRateFlag = true;
            var pricing = (IProductPricing)r.PricingList.AddNew();
            VendorProxy.Of(pricing)["CurrencyCodeString"] = "USD"; pricing.IsActive = true; pricing.Price = price;
            rates.Save();
        }

        static OrderEntryParameters Line(long productId)
        {
            return new OrderEntryParameters { MasterCustomerId = "M1", ProductId = productId, RateStructure = "LIST", RateCode = "STD", Price = productId == 600 ? 20m : 30m };
        }
    }
}
