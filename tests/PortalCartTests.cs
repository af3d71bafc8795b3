/*
 * Exercises the portal cart through EB and EAP: adding items, checkout, card payment, the order
 * summary and file downloads. Most tests begin with Host.Begin and Products, which store the code
 * lists, a default LIST rate structure and six priced products; Customer, Order and Line then add
 * a customer, a saved order or an order-entry line. Two carts are involved: the web cart, keyed by
 * customer, and the shopping cart, whose rows are grouped by the workflow id given to
 * AddToShoppingCart. In the checkout test a card payment is refused until VendorProxy.ApproveCards
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BO;
using EVROLIN.Business;
using EVROLIN.Data;
using Stubs;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using VendorStandIn;
using Xunit;
using EAP = EVROLIN.Data.AppProvider;
using EB = EVROLIN.Business.BusinessLayer;

namespace Tests
{
    /// <summary>The portal's cart and its checkout (J36), orders and downloads (J35).</summary>
    public class PortalCartTests
    {
        [Fact]
        public void CartListsFoldsChildrenUpdatesAndRemovesItemsWithTheirChildren()
        {
            // The returned session is indexed below: "users" holds the user list the test places
            // there, and "OrderProducts" holds the last order summary.
            var session = Host.Begin();
            Products();
            // A user with an order summary is placed in the session so the later quantity update
            // can be seen clearing it.
            session["users"] = new List<UserInfo> { new UserInfo { OrderSummary = new EntireOrderSummaryParameters() } };
            // The second argument is the parent's cart id; 2 is given before that row exists, and
            // the next assert shows the parent does receive id 2.
            long child = EB.AddProductToWebCart(501, 2, "M1", "M1");   // the child's row comes first
            long parent = EB.AddProductToWebCart(500, 0, "M1", "M1");
            Assert.Equal(2, parent);
            // Books 600 and 601 go into the shopping cart under workflow W1, yet the next line
            // lists them in the web cart after the two products as well.
            Assert.True(EB.AddToShoppingCart(new List<OrderEntryParameters> { Line(600), Line(601) }, null, "W1"));
            Assert.Equal(new long[] { 501, 500, 600, 601 }, EB.GetWebShoppingCartItems("M1", 0, null, null).Select(i => i.ProductId));
            Assert.Equal(new[] { "INV", "INV" }, EB.GetShoppingCart("M1", 0, "W1").Select(i => i.Subsystem));

            // The view folds the workshop under its parent: 500 appears alone with an amount of
            // 450, its own 400 plus the child's 50, and the child becomes its single sub-item.
            var view = EB.GetWebShoppingCartItemsForView("M1", 0, null, null);
            Assert.Equal(new long[] { 500, 600, 601 }, view.Select(i => i.ProductId));
            Assert.Equal(450m, view[0].Amount);
            Assert.Equal(child, view[0].SubCartItems.Single().WebShoppingCartItemId);

            // Setting quantity 2 on the parent's cart id changes index 1 of the unfolded listing,
            // which is product 500, and also clears the session user's order summary.
            Assert.True(EB.UpdateCartItem("M1", 0, null, new List<OrderedItems> { new OrderedItems { cartid = parent, qty = 2 } }, "UPS"));
            Assert.Equal(2, EB.GetWebShoppingCartItems("M1", 0, null, null)[1].Quantity);
            Assert.Null(((List<UserInfo>)session["users"])[0].OrderSummary);

            // Removing the parent also removes its child 501, leaving the two books;
            // RemoveProductWebCartItems then clears by subsystem, here INV.
            Assert.True(EB.RemoveWebCartItems("M1", 0, null, parent));
            Assert.Equal(new long[] { 600, 601 }, EB.GetWebShoppingCartItems("M1", 0, null, null).Select(i => i.ProductId));
            Assert.True(EB.RemoveProductWebCartItems("M1", 0, null, "INV"));
            Assert.Empty(EB.GetWebShoppingCartItems("M1", 0, null, null));

            // Both carts are refilled to show that DeleteFromShoppingCart drops only the W2
            // workflow while the web cart's product stays, before RemoveAllWebCartItems empties
            // the rest.
            EB.AddProductToWebCart(500, 0, "M1", "M1");
            EB.AddToShoppingCart(new List<OrderEntryParameters> { Line(600) }, null, "W2");
            Assert.True(EB.DeleteFromShoppingCart("M1", 0, null, "W2"));
            Assert.Null(EB.GetShoppingCart("M1", 0, "W2"));
            Assert.Equal(500, EB.GetWebShoppingCartItems("M1", 0, null, null).Single().ProductId);
            EB.RemoveAllWebCartItems("M1");
            Assert.Empty(EB.GetWebShoppingCartItems("M1", 0, null, null));
        }

        [Fact]
        public void CartCheckoutMakesAnOrderPaidOnlyByAnApprovedCardAndSummarisesIt()
        {
            var session = Host.Begin();
            Products();
            Customer();
            var units = Data.Collection<TIMSS.API.ApplicationInfo.IApplicationOrganizationUnits>("ApplicationOrganizationUnits");
            VendorProxy.Of(units.AddNew())["OrganizationId"] = VendorProxy.Of(units[0])["OrganizationUnitId"] = "ATA";   // the checkout opens its e-commerce batch
            units.Save();
            Assert.Empty(EB.GetPurchaseHistory("M1", 0));   // nothing bought yet
            long parent = EB.AddProductToWebCart(500, 0, "M1", "M1");
            EB.AddProductToWebCart(501, parent, "M1", "M1");
            // File product 700, priced 25, joins the meeting and the workshop for the checkout
            // below.
            EB.AddToShoppingCart(new List<OrderEntryParameters> { Line(700) }, null, null, 0);   // no workflow
            // A rate of 10 for CAN is saved so the preview shipping to CAN is taxed: 10 percent of
            // the 475 total gives 47.5.
            var rates = Data.Collection<TIMSS.API.Core.IBusinessObjectCollection>("TaxRates");
            VendorProxy.Of(rates.AddNew())["CountryCode"] = "CAN"; VendorProxy.Of(rates[0])["Rate"] = 10m;
            rates.Save();
            Assert.Equal(47.5m, EB.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, true, "K1A 0B1", "CAN").TotalTaxAmount);   // a preview ships to Canada
            // Without the preview flag or a country the order is really created; the details come
            // out as 500, 700, 501, and the total 475 is 400 + 25 + 50 with no tax added.
            var order = EB.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, false, null, null);
            Assert.Equal(new long[] { 500, 700, 501 }, order.Details.Select(d => d.ProductId));
            Assert.Equal(475m, order.TotalOrderAmount);

            var card = new CreditCardParameters { IsCardSelected = true, Type = "VISA", Name = "Mia Moss", Number = "4111111111111111", Cvv2 = "123", Month = 12, Year = 2030 };
            // Cards are not approved yet, so both the business-layer and the data-layer pay calls
            // fail, the latter with its error message.
            Assert.False(new EB().APIPayOrder(card));
            Assert.Equal("Card does not authorize.", EAP.APIMyCartPayOrder(card, null).ErrorMessage);
            VendorProxy.ApproveCards = true;
            Assert.True(EAP.APIMyCartPayOrder(card, null).Status);
            // A successful payment leaves its summary in the session: paid in full, with the card
            // number masked down to its last four digits.
            var paid = (OrderSummary)session["OrderProducts"];
            Assert.Equal(new object[] { 475m, 0m, "************1111" }, new object[] { paid.TotalAmount, paid.BalanceAmount, paid.PartialCrediCardNumber });
            // Products[1] is the file line; it allows 2 downloads and none have been used yet.
            Assert.Equal(new long?[] { 2, 0, 2 }, new[] { paid.Products[1].ECDDownloadsAllowed, paid.Products[1].ECDDownloadsCount, paid.Products[1].ECDDownloadsRemaining });
            Assert.Empty(EB.GetWebShoppingCartItems("M1", 0, null, null));
            Assert.Equal("talk.pdf", EB.Downloads("M1", 0).Single().FileName);   // the file bought
            Assert.Equal(new[] { paid.OrderNumber }, EB.GetPurchaseHistory("M1", 0).Select(o => o.OrderNumber));
            var saved = Data.Collection<IOrderMasters>("OrderMasters");
            saved.Filter.Add("OrderNumber", paid.OrderNumber);
            saved.Fill();
            Assert.Equal(new object[] { 475m, 0m }, new object[] { saved[0].TotalOrderPaid, saved[0].OrderBalance });   // paid in full once
            // The file service must be running and hold the file under DCDFiles/<product
            // id>/<name> before DownLoadFile can return its bytes.
            FileService.Start();
            FileService.Put("DCDFiles/700/talk.pdf", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, new EAP().DownLoadFile("talk.pdf", "700", "7", paid.OrderNumber, "2"));   // from the confirmation page
            Assert.Equal(1, EAP.GetECDFileLinks(paid.OrderNumber)[0].DownloadCount);   // the count is saved

            // After the session entry is cleared, MyCartOrderSummary rebuilds the last order's
            // summary, with workshop 501 as the component of the first product line.
            session["OrderProducts"] = null;
            Assert.True(EAP.MyCartOrderSummary().Status);
            var summary = (OrderSummary)session["OrderProducts"];
            Assert.Equal(new object[] { paid.OrderNumber, 475m, "************1111" }, new object[] { summary.OrderNumber, summary.ReceiptAmount, summary.PartialCrediCardNumber });
            Assert.Equal(501, summary.Products[0].Components.Single().ProductID);
        }

        [Fact]
        public void AFileWhoseNameHoldsQuerySignsIsDownloaded()
        {
            // A name containing & and # is stored and fetched in the same product folder; the test
            // checks that these characters do not break the download.
            Host.Begin();
            FileService.Start();
            FileService.Put("DCDFiles/700/Q&A #1.pdf", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, new EAP().DownLoadFile("Q&A #1.pdf", "700", "7", "1", "1"));
        }

        [Fact]
        public void CartOnAnOrderPaidInPartsCountsEveryPayment()
        {
            Host.Begin();
            Products();
            string no = Order(DateTime.Today, 500);   // a meeting at 400
            // An organization unit and a financial batch, both with id ATA, are saved before the
            // balance is paid.
            foreach (string name in new[] { "ApplicationOrganizationUnits", "FinancialBatches" })
            {
                var rows = Data.Collection<TIMSS.API.Core.IBusinessObjectCollection>(name);
                VendorProxy.Of(rows.AddNew())["OrganizationId"] = VendorProxy.Of(rows[0])["OrganizationUnitId"] = "ATA";
                rows.Save();
            }
            VendorProxy.ApproveCards = true;
            // Two card payments, 100 and then 50, are made against the order number with -1
            // appended.
            foreach (decimal part in new[] { 100m, 50m })
                EB.PayBalanceDue("M1", 0, "1 Main St", "Austin", "TX", "73301", "USA", no + "-1", part, "VISA", "Mia Moss", "4111111111111111", "123", 12, 2030);
            // Adding book 600 with the order number ties the cart to that order, so the preview
            // gives a total of 420 (the meeting's 400 plus the book's 20), 150 paid (100 + 50) and
            // a balance of 270 (420 - 150).
            EB.AddToShoppingCart(new List<OrderEntryParameters> { Line(600) }, no, null, 0);
            var order = EB.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, true, null, null);
            Assert.Equal(new[] { 420m, 150m, 270m }, new[] { order.TotalOrderAmount, order.TotalAmountPaid, order.OrderBalance });
        }

        [Fact]
        public void PurchasesAreListedAndBoughtFilesDownloadedUpToThePurchasedNumber()
        {
            Host.Begin();
            Products();
            string book = Order(new DateTime(2024, 1, 10), 600, 600), files = Order(new DateTime(2024, 3, 10), 700, 701);   // two books at 20
            foreach (var o in new[] { Tuple.Create(book, "INV"), Tuple.Create(files, "ECD") })
            {
                // Each order gets one detail-view row naming M1 as bill-to and ship-to customer,
                // with its subsystem and date, so it can be listed and searched by those fields.
                var views = Data.Collection<IOrderDetailInfoViewList>("OrderDetailInfoViewList");
                var v = (IOrderDetailInfoView)views.AddNew();
                v.OrderNumber = o.Item1; VendorProxy.Of(v)["BillMasterCustomerId"] = VendorProxy.Of(v)["ShipMasterCustomerId"] = "M1"; VendorProxy.Of(v)["Subsystem"] = o.Item2;
                VendorProxy.Of(v)["OrderDate"] = o.Item1 == book ? new DateTime(2024, 1, 10) : new DateTime(2024, 3, 10);
                views.Save();
            }
            // File contents are stored by file name and product, so downloads have bytes to
            // return.
            var stored = Data.Collection<TIMSS.API.Core.IBusinessObjectCollection>("DownloadFiles");
            foreach (var f in new[] { ("talk.pdf", 700L), ("notes.pdf", 701L) })
            {
                var content = VendorProxy.Of(stored.AddNew());
                content["FileName"] = f.Item1; content["ProductId"] = f.Item2; content["Content"] = new byte[] { 1, 2, 3 };
            }
            stored.Save();

            // Newest first: the files order is 25 + 25 = 50 and the book order 2 x 20 = 40.
            Assert.Equal(new[] { (files, 50m), (book, 40m) }, EB.GetPurchaseHistory("M1", 0).Select(o => (o.OrderNumber, o.TotalAmount)));
            Assert.Empty(EB.GetPurchaseHistory("M2", 0));   // another customer in the same session
            // Only the files order matches PAID status together with the ECD subsystem.
            Assert.Equal(new[] { files }, EAP.SearchedOrders("M1", null, "PAID", "ECD", 0, false).Select(o => o.OrderNumber));
            Assert.Equal(new[] { book }, EAP.SearchedOrders("M1", book, "ALL", "ALL", 0, false).Select(o => o.OrderNumber));   // by order number
            // The day count reaches back to a point between the two order dates, so only the later
            // files order falls inside it.
            Assert.Equal(new[] { files }, EAP.SearchedOrders("M1", null, "ALL", "ALL", (DateTime.Today - new DateTime(2024, 2, 10)).Days, false).Select(o => o.OrderNumber));
            var docs = EB.Downloads("M1", 0);
            Assert.Equal(new[] { "talk.pdf", "notes.pdf" }, docs.Select(d => d.FileName));
            // Before any download the first file shows 0 used of 2 available.
            Assert.Equal(new long[] { 0, 2 }, new[] { docs[0].Downloaded, docs[0].DownloadAvailable });

            // The pair 1 and 7 selects talk.pdf and the pair 2 and 8 selects notes.pdf, and each
            // call counts one download.
            Assert.Equal(new byte[] { 1, 2, 3 }, EB.Download("M1", 0, files, 1, 7, "127.0.0.1").filebytes);
            Assert.Equal("notes.pdf", EB.Download("M1", 0, files, 2, 8, "127.0.0.1").Document);
            var lines = EB.GetOrderSummary(files, null, "M1").Products;
            Assert.Equal(new[] { "talk.pdf", "notes.pdf" }, lines.Select(p => p.ECDFileName));
            // After one download each, talk.pdf shows 2 allowed, 1 used and 1 remaining.
            Assert.Equal(new long?[] { 2, 1, 1 }, new[] { lines[0].ECDDownloadsAllowed, lines[0].ECDDownloadsCount, lines[0].ECDDownloadsRemaining });
            var link = EAP.GetOrderedECDFileLinks("M1")[0];
            Assert.Equal(new long[] { 1, 1 }, new[] { link.DownloadsCount, link.DownloadsRemaining });
            // A second download of file 7 reaches the limit of 2, so the third returns null and
            // the stored count stays at 2.
            Assert.NotNull(EB.Download("M1", 0, files, 1, 7, "127.0.0.1"));
            Assert.Null(EB.Download("M1", 0, files, 1, 7, "127.0.0.1"));   // past the two purchased
            Assert.Equal(2, EAP.GetECDFileLinks(files)[0].DownloadCount);
            // talk.pdf has used both of its downloads and drops out of the list, leaving notes.pdf
            // with one used.
            var left = EB.Downloads("M1", 0).Single();
            Assert.Equal(("notes.pdf", 1L), (left.FileName, left.Downloaded));
        }

        // ---- data: a meeting (500) with a workshop (501), two books (600, 601), two files (700, 701) of 2 limited downloads, list prices

        static void Products()
        {
            // VISA matches the card type used in the payments, and the two ECD status codes cover
            // file availability.
            Data.AppCode("FAR", "RECEIPT_TYPE", "VISA", "Visa");
            Data.AppCode("ECD", "STATUS", "AVAILABLE", "Available"); Data.AppCode("ECD", "STATUS", "NOT_AVAILABLE", "Not available");
            Product(500, "MTG", 400m);
            Product(501, "MTG", 50m);
            Product(600, "INV", 20m);
            Product(601, "INV", 30m);
            File(700, 7, "talk.pdf");
            File(701, 8, "notes.pdf");
            // The default LIST structure matches the rate structure that each product rate and
            // Line use.
            var structures = Data.Collection<IRateStructures>("RateStructures");
            var s = (IRateStructure)structures.AddNew();
            s.RateStructure = "LIST"; s.DefaultStructureFlag = true;
            structures.Save();
        }

        /// <summary>The customer M1 with one address, ship-to and bill-to.</summary>
        static void Customer()
        {
            // The customer gets one address flagged both ship-to and bill-to.
            var customers = Data.Collection<TIMSS.API.CustomerInfo.ICustomers>("Customers");
            var c = customers.AddNew();
            c.MasterCustomerId = "M1"; c.LabelName = "Mia Moss";
            var detail = c.CreateDefaultAddress();
            detail.LabelName = c.LabelName; detail.ShipToFlag = detail.BillToFlag = true;
            detail.Address.Address1 = "1 Main St"; detail.Address.City = "Austin"; detail.Address.CountryCodeString = "USA";
            customers.Save();
        }

        /// <summary>
        /// Saves a product with status A, lets set adjust it before the save, and then saves one
        /// default LIST/STD e-commerce rate with an active USD price.
        /// </summary>
        static IProduct Product(long id, string subsystem, decimal price, Action<IProduct> set = null)
        {
            var products = Data.Collection<IProducts>("Products");
            var p = (IProduct)products.AddNew();
            p.ProductId = id; p.ProductCode = "P" + id; p.ShortName = "Product " + id; p.SubsystemString = subsystem;
            VendorProxy.Of(p)["ProductStatusCode"] = "A"; p.AvailableDate = new DateTime(2020, 1, 1);
            set?.Invoke(p);
            products.Save();
            var rates = Data.Collection<IProductRateCodes>("ProductRateCodes");
            var r = (IProductRateCode)rates.AddNew();
            VendorProxy.Of(r)["ProductId"] = id; VendorProxy.Of(r)["EcommerceFlag"] = true;
            r.RateStructureString = "LIST"; r.RateCodeString = "STD"; r.DefaultRateFlag = true;
            var pricing = (IProductPricing)r.PricingList.AddNew();
            VendorProxy.Of(pricing)["CurrencyCodeString"] = "USD"; pricing.IsActive = true; pricing.Price = price;
            rates.Save();
            return p;
        }

        static void File(long productId, long fileId, string name)
        {
            // Every file product costs 25 and carries one file record that allows 2 downloads,
            // with the limited-downloads flag on.
            Product(productId, "ECD", 25m, p =>
            {
                var file = (IDCDFileDetail)VendorProxy.Of(p.DCDFiles).AddNew();
                file.FileId = fileId; file.FileName = name; file.DocumentTitle = name; file.DownloadsAllowed = 2; file.LimitedDownloadsFlag = true; file.ProductId = productId;
            });
        }

        /// <summary>An order of M1 saved through the vendor API as the portal makes it: one line per product, with its files.</summary>
        static string Order(DateTime date, params long[] products)
        {
            var orders = Data.Collection<IOrderMasters>("OrderMasters");
            var order = orders.CreateNewOrder("M1", 0);
            order.OrderDate = date; order.Batch = "WEB";
            foreach (long product in products)
            {
                order.AddProduct(product);
                // AddProduct appends a line, and the most recent index finds that line so the
                // product's file ids can be attached to it.
                var line = order.Details[order.Details.GetMostRecentItemIndex];
                if (line.Product.DCDFiles.Count > 0) line.AddDCDFiles(line.Product.DCDFiles.Cast<IDCDFile>().Select(f => f.FileId).ToArray());
            }
            orders.Save();
            return order.OrderNumber;
        }

        static OrderEntryParameters Line(long productId)
        {
            // Prices mirror Products: 20 for 600, 30 for 601 and 25 for anything else, which fits
            // the file products 700 and 701.
            return new OrderEntryParameters { MasterCustomerId = "M1", ProductId = productId, RateStructure = "LIST", RateCode = "STD", Price = productId == 600 ? 20m : productId == 601 ? 30m : 25m };
        }
    }
}
