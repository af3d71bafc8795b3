/*
 * Runs the shop's business layer against seeded vendor collections and SQL rows: cart, checkout
 * totals and coupons, card payment, saved cards, direct and zero-priced orders, order history with
 * counted downloads, and customer addresses and demographics. Shop seeds the shared set-up: rate
 * structures, product 1001 at 50 list and 40 member, member M1 and non-member N1, shipping at 5 a
 * unit, and 10% tax for USA. Add adds and saves one row in a named collection, and Product writes
 * each product to both the vendor collections and the SQL Products table. Several steps read what
 * earlier calls leave in the session, such as OrderProducts and OrderMasters, so the order of
 * calls within a test matters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.SessionState;
using App.BAL;
using App.BAL.Providers;
using App.BO;
using Shopping.Data.DataObjects;
using Stubs;
using TIMSS.API.Core;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using VendorStandIn;
using Xunit;
using SAP = Shopping.Data.AppProvider;

namespace Tests
{
    /// <summary>The shop's cart, checkout, orders with downloads, and customer (J10-J13).</summary>
    public class ShopOrderTests
    {
        static T Add<T>(string collection, Action<T> set)
        {
            // Any collection is fetched as IBusinessObjectCollection, and the cast through object
            // lets the new row be filled as the caller's interface type T.
            var rows = Data.Collection<IBusinessObjectCollection>(collection);
            var row = (T)(object)rows.AddNew();
            set(row);
            // The row is saved before it is returned, so any later read in the test finds it.
            rows.Save();
            return row;
        }

        /// <summary>A product with a LIST and a MEMBER rate STD (both shipped by UPS), in the vendor API and the shop database.</summary>
        static IProduct Product(long id, string name, string subsystem, decimal list, decimal member, Action<IProduct> set = null)
        {
            // Each product gets status A and an available date in the past; set runs last, so a
            // caller can add fields such as download files before the save.
            var product = Add<IProduct>("Products", p => { p.ProductId = id; p.ShortName = name; p.SubsystemString = subsystem; VendorProxy.Of(p)["ProductStatusCode"] = "A"; p.AvailableDate = new DateTime(2020, 1, 1); set?.Invoke(p); });
            // Two rate rows, LIST at the list price and MEMBER at the member price, each of which
            // is the default STD rate shipped by UPS.
            foreach (var rate in new[] { Tuple.Create("LIST", list), Tuple.Create("MEMBER", member) })
                Add<IProductRateCode>("ProductRateCodes", r =>
                {
                    VendorProxy.Of(r)["ProductId"] = id;
                    VendorProxy.Of(r)["EcommerceFlag"] = true;
                    r.RateStructureString = rate.Item1; r.RateCodeString = "STD"; r.DefaultRateFlag = true; r.DefaultShipViaCodeString = "UPS";
                    // Each rate gets one active USD price equal to its amount.
                    var price = (IProductPricing)VendorProxy.Of(r.PricingList).AddNew();
                    // The currency code is looked up in the code's own list and assigned as a code
                    // object, not as a plain string.
                    price.CurrencyCode = price.CurrencyCode.List["USD"].ToCodeObject();
                    price.IsActive = true; price.Price = rate.Item2; price.RateStructureString = rate.Item1; price.RateCodeString = "STD";
                });
            // The same product goes into the shop's SQL Products table, with 10 in stock.
            SqlEngine.Execute("INSERT INTO Products (ID, Name, SubSystem, Price, MemberPrice, StockAvailable, AvailableInQty) VALUES (@id, @name, @sub, @list, @member, 10, 1)",
                new Dictionary<string, object> { { "id", id }, { "name", name }, { "sub", subsystem }, { "list", list }, { "member", member } });
            return product;
        }

        static void Customer(string id, bool member)
        {
            // Every customer made here is named Ann Lee, which is why "Ann Lee" appears in the
            // addresses and session values checked later.
            Add<TIMSS.API.CustomerInfo.ICustomer>("Customers", c => { c.MasterCustomerId = id; c.FirstName = "Ann"; c.LastName = "Lee"; c.LabelName = "Ann Lee"; });
            // Only a member gets an active, primary membership row shipped to it, with a grace
            // date a year from today. This is the one difference between M1 and N1, and M1 pays 40
            // where N1 pays 50.
            if (member)
                Add<IOrderMembershipInfoView>("OrderMembershipInfoViewList", m =>
                {
                    VendorProxy.Of(m)["ShipMasterCustomerId"] = id; VendorProxy.Of(m)["ShipSubCustomerId"] = 0;
                    m.GraceDate = DateTime.Today.AddYears(1); m.LineStatusCode = m.FulfillStatusCode = "A"; m.CorporateMasterCustomerID = "";
                    m.PrimaryAssociationFlag = m.PrimaryLevelFlag = true; m.OrganizationId = m.OrganizationUnitId = "ATA";
                });
        }

        /// <summary>Rate structures, product 1001 (list 50, member 40), member M1 and non-member N1, UPS at 5 a unit, 10% tax in the USA.</summary>
        static void Shop()
        {
            Data.CustomerCodes();
            Add<IBusinessObject>("ApplicationCurrencies", c => VendorProxy.Of(c)["CurrencyCode"] = "USD");
            Add<IRateStructure>("RateStructures", s => { s.RateStructure = "LIST"; s.DefaultStructureFlag = true; });
            Add<IRateStructure>("RateStructures", s => { s.RateStructure = "MEMBER"; s.MemberPriceFlag = true; });
            Product(1001, "Field Guide", "INV", 50, 40);
            Customer("M1", true);
            Customer("N1", false);
            Data.AppCode("ORD", "SHIP_VIA", "UPS", "UPS Ground");
            Data.AppCode("FAR", "RECEIPT_TYPE", "VISA", "Visa");
            // Shipping is 5 a unit, so one item gives TotalShipping 5.
            Add<IBusinessObject>("ShippingRates", r => { VendorProxy.Of(r)["ShipViaCode"] = "UPS"; VendorProxy.Of(r)["Amount"] = 5m; });
            // With 10% tax for USA, one item at the member price of 40 gives tax 4.
            Add<IBusinessObject>("TaxRates", r => { VendorProxy.Of(r)["CountryCode"] = "USA"; VendorProxy.Of(r)["Rate"] = 10m; });
        }

        static bool Address(string customer, string street, bool shipTo)
        {
            // Every address is in Springfield, IL, USA; CreateCustomerAddress gives back an object
            // that holds a bool.
            return (bool)new BusinessLayer().CreateCustomerAddress(new AddressInput { MasterCustomerId = customer, SubCustomerId = 0, Address1 = street, City = "Springfield", State = "IL", CountryCode = "USA", PostalCode = "62701", ShipToFlag = shipTo });
        }

        static PaymentInput Card(string number, bool onFile)
        {
            // With onFile true, the tests pass only the last four digits as the number, and
            // payment uses the card saved for the customer.
            return new PaymentInput { ReceiptType = "VISA", CreditCardNumber = number, NameOnCard = "Ann Lee", Cvv2 = "123", ExpirationMonth = 12, ExpirationYear = 2030, BillingAddressStreet = "1 Main St", BillingAddressCity = "Springfield", BillingAddressState = "IL", BillingAddressPostalCode = "62701", BillingAddressCountryCode = "USA", UseCreditCardOnFile = onFile };
        }

        [Fact]
        public void CartHoldsItemsAtTheCustomersPriceAndEmptiesByIdsOrWhole()
        {
            var session = Host.Begin();
            Shop();
            var bal = new BusinessLayer();
            // AddItemToCart returns the new cart row, whose id is a string and is parsed here.
            long member = long.Parse(bal.AddItemToCart(1001, 0, "M1", "M1").WebShoppingCartItemId);
            bal.AddItemToCart(1001, 0, "N1", "N1");
            // Member M1 is charged the 40 member price and non-member N1 the 50 list price.
            Assert.Equal(40m, EVROLIN.Data.AppProvider.GetWebShoppingCartItems("M1", 0, null).Cast<TIMSS.API.WebInfo.IWebShoppingCartItem>().Single().Amount);
            Assert.Equal(50m, EVROLIN.Data.AppProvider.GetWebShoppingCartItems("N1", 0, null).Cast<TIMSS.API.WebInfo.IWebShoppingCartItem>().Single().Amount);

            // Sets the member's row to quantity 3. The second argument is the delivery method, as
            // the call with "PST" below shows.
            bal.UpdateCartItem(member, "", 3);
            var cart = OrderProvider.GetWebCartItems("M1").Single();
            // The cart's product holds the member price as a float, so 40f is the expected value.
            Assert.Equal(new object[] { member, 3, "Field Guide", 40f }, new object[] { cart.WebCartItemId, cart.Quantity, cart.product.ProductName, cart.product.MemberPrice });
            long second = long.Parse(bal.AddItemToCart(1001, 0, "M1", "M1").WebShoppingCartItemId);
            var updated = bal.UpdateCartItem(second, "PST");
            Assert.Equal(new[] { second.ToString(), "PST" }, new[] { updated.WebShoppingCartItemId, updated.DeliveryMethodCode });   // the updated row, not the cart's first
            // Removing by a list of ids takes out only that row, and M1's second row stays.
            bal.RemoveWebCartItems(new List<long> { member }, "M1");
            Assert.NotEqual(member, OrderProvider.GetWebCartItems("M1").Single().WebCartItemId);
            // A null id list empties the whole cart of N1 and leaves M1's cart alone.
            bal.RemoveWebCartItems(null, "N1");
            Assert.Empty(OrderProvider.GetWebCartItems("N1"));
            Assert.Single(OrderProvider.GetWebCartItems("M1"));

            // With no customer, the item is kept under an anonymous id that the session holds as
            // AnonymousUserId.
            bal.AddItemToCart(1001, 0, null, null);
            string visitor = (string)session["AnonymousUserId"];
            Assert.Equal(1001, SAP.GetWebCartItems(null, 0, visitor).Single().product.ProductId);
            // With IsAnnonymousUser set, the session's anonymous visitor's cart is emptied even
            // though the customer id is empty.
            bal.RemoveWebCartItems(null, "", IsAnnonymousUser: true);
            Assert.Empty(SAP.GetWebCartItems(null, 0, visitor));
        }

        [Fact]
        public void CheckoutGivesTotalsTakesACouponAndIsPaidOnlyByAnApprovedCard()
        {
            var session = Host.Begin();
            Shop();
            Assert.True(Address("M1", "1 Main St", true));
            Add<IOrderCoupon>("Coupons", c => { c.CouponCode = "SAVE5"; c.Description = "Five off"; c.CouponAmount = 5; });
            var bal = new BusinessLayer();
            bal.AddItemToCart(1001, 0, "M1", "M1");
            Add<IBusinessObject>("TaxRates", r => { VendorProxy.Of(r)["CountryCode"] = "CAN"; VendorProxy.Of(r)["Rate"] = 5m; });
            // Given a Canadian postal code and country, the 5% CAN rate applies: 5% of 40 is 2.
            Assert.Equal(2m, bal.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, true, "K1A 0B1", "CAN").TotalTax);   // taxed by the preview's ship-to

            // Without a ship-to, M1's USA address applies: shipping is 5 for one unit, and tax is
            // 10% of 40, which is 4.
            var totals = bal.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, false, null, null);
            Assert.Equal(new[] { 5m, 4m }, new[] { totals.TotalShipping, totals.TotalTax });
            // SAVE5 takes 5 off, and tax then falls to 10% of 35, which is 3.5.
            var coupon = (TaxAndShippingResult)new OrderProvider().ApplyCouponforOrder("SAVE5");
            Assert.Equal(new object[] { "SAVE5", 5m, 3.5m }, new object[] { coupon.Coupons.Single().Code, coupon.Coupons.Single().Amount, coupon.TotalTax });

            // Cards are declined until VendorProxy.ApproveCards is set, and a declined payment
            // leaves the cart as it was.
            Assert.False(bal.APIPayOrder(Card("4111111111111111", false)));
            Assert.Single(OrderProvider.GetWebCartItems("M1"));
            VendorProxy.ApproveCards = true;
            Assert.True(bal.APIPayOrder(Card("4111111111111111", false)));
            var order = (OrderSummary)session["OrderProducts"];
            // The total is 40 − 5 + 5 shipping + 3.5 tax = 43.5. It is paid in full, so the
            // balance is 0, and the card number is masked to its last four digits.
            Assert.Equal(new object[] { 43.5m, 0m, 43.5m, "************1111", 5m }, new object[] { order.TotalAmount, order.BalanceAmount, order.ReceiptAmount, order.PartialCrediCardNumber, order.Coupons.Single().Amount });
            // The ship address lines are the label name, the street, "city, state postal code" and
            // the country.
            Assert.Equal(new[] { "Ann Lee", "1 Main St", "Springfield, IL 62701", "USA" }, order.ShipAddress.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            Assert.Equal(order.ShipAddress, order.BillAddress);   // the one address is ship-to and bill-to
            Assert.Empty(OrderProvider.GetWebCartItems("M1"));
        }

        [Fact]
        public void ACardSavedOnFilePaysTheNextOrderAndADirectOrderKeepsItsRate()
        {
            var session = Host.Begin();
            Shop();
            Assert.True(Address("M1", "1 Main St", true));
            new CustomerProvider().GetCustomerInfo("M1");
            var bal = new BusinessLayer();
            // Saves a card of record for M1 that ends in 0004.
            Assert.True(bal.SaveCreditCardForCustomer(new CreditCardInput { MasterCustomerId = "M1", SubCustomerId = 0, ReceiptType = "VISA", CreditCardNumber = "5500000000000004", NameOnCard = "Ann Lee", Cvv2 = "321", ExpirationMonth = 2, ExpirationYear = 2030 }));
            bal.AddItemToCart(1001, 0, "M1", "M1");
            bal.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, true, null, null);
            VendorProxy.ApproveCards = true;
            // Paid with the card on file and no coupon: 40 + 5 shipping + 4 tax = 49.
            Assert.True(bal.APIPayOrder(Card("0004", true)));
            var order = (OrderSummary)session["OrderProducts"];
            Assert.Equal(new object[] { "************0004", "VISA", 49m }, new object[] { order.PartialCrediCardNumber, order.ReceiptType, order.TotalAmount });

            // A second card saved replaces the card of record: paying with the card on file names the second card.
            Assert.True(bal.SaveCreditCardForCustomer(new CreditCardInput { MasterCustomerId = "M1", SubCustomerId = 0, ReceiptType = "VISA", CreditCardNumber = "4111111111111111", NameOnCard = "Ann Lee", Cvv2 = "456", ExpirationMonth = 3, ExpirationYear = 2031 }));
            bal.AddItemToCart(1001, 0, "M1", "M1");
            bal.CreateOrderFromShoppingCart("M1", 0, null, null, null, null, null, true, null, null);
            Assert.True(bal.APIPayOrder(Card("1111", true)));
            Assert.Equal("************1111", ((OrderSummary)session["OrderProducts"]).PartialCrediCardNumber);

            // A direct order line that names the LIST rate STD.
            var lines = new List<OrderEntryParameters> { new OrderEntryParameters { MasterCustomerId = "M1", ProductId = 1001, AdditionalLines = new List<AdditionalOrderLineParameters> { new AdditionalOrderLineParameters { RateStructure = "LIST", RateCode = "STD" } } } };
            var direct = SAP.APICreateOrder(lines, "M1", 0);
            // The direct order is priced at 50, not the member 40, and has no shipping. Tax is 10%
            // of 50, which is 5, and the total read from the session's OrderMasters is 55.
            Assert.Equal(new[] { 0m, 5m, 55m }, new[] { direct.TotalShipping, direct.TotalTax, ((IOrderMasters)session["OrderMasters"])[0].TotalOrderAmount });
            // APISaveOrderIfZeroDollar works on the order left in the session by the last
            // APICreateOrder.
            Assert.False(SAP.APISaveOrderIfZeroDollar().Status);   // 55 due: not saved without payment

            // Product 1002 costs 0 at both rates, so its order is due nothing.
            Product(1002, "Free Guide", "INV", 0, 0);
            SAP.APICreateOrder(new List<OrderEntryParameters> { new OrderEntryParameters { MasterCustomerId = "M1", ProductId = 1002 } }, "M1", 0);
            Assert.True(SAP.APISaveOrderIfZeroDollar().Status);
            var free = ((IOrderMasters)session["OrderMasters"])[0];
            // The saved zero-dollar order is in the vendor store, and its one line has status A.
            Assert.Contains(free, VendorStore.Get("OrderMasters").Cast<IOrderMaster>());
            Assert.Equal(new[] { "A" }, free.Details.Cast<IOrderDetail>().Select(d => d.LineStatusCodeString));
        }

        /// <summary>An order saved through the vendor API as the portal does it: one line per product, with the product's files.</summary>
        static string Order(string customer, DateTime date, params long[] products)
        {
            // CreateNewOrder starts an order for sub-customer 0. Each product then adds a line,
            // and GetMostRecentItemIndex finds that new line so the product's file ids can be
            // attached to it. The order number is read after the save has been asserted.
            var orders = Data.Collection<IOrderMasters>("OrderMasters");
            var order = orders.CreateNewOrder(customer, 0);
            order.OrderDate = date;
            foreach (long product in products)
            {
                order.AddProduct(product);
                var line = order.Details[order.Details.GetMostRecentItemIndex];
                if (line.Product.DCDFiles.Count > 0) line.AddDCDFiles(line.Product.DCDFiles.Cast<IDCDFile>().Select(f => f.FileId).ToArray());
            }
            Assert.True(orders.Save());
            return order.OrderNumber;
        }

        [Fact]
        public void OrderHistoryPagesSearchesSummariesAndCountedDownloads()
        {
            var session = Host.Begin();
            Shop();
            Assert.True(Address("M1", "1 Main St", true));
            // Product 2001 belongs to subsystem ECD and carries one file, id 7, with 3 downloads
            // allowed. The member price is 15.
            Product(2001, "Webinar Recording", "ECD", 20, 15, p =>
            {
                var file = (IDCDFileDetail)VendorProxy.Of(p.DCDFiles).AddNew();
                file.FileId = 7; file.FileName = "talk.mp4"; file.DocumentTitle = "Talk"; file.DownloadsAllowed = 3; file.ProductId = 2001;
            });
            FileService.Start();
            FileService.Put("DCDFiles/2001/talk.mp4", new byte[] { 1, 2, 3 });
            // o3 has three lines (2001, 1001, 2001), so its third line is a download line.
            string o1 = Order("M1", new DateTime(2024, 1, 10), 1001), o2 = Order("M1", new DateTime(2024, 2, 10), 2001), o3 = Order("M1", new DateTime(2024, 3, 10), 2001, 1001, 2001);
            // N1's order must not show up in any of M1's results.
            Order("N1", new DateTime(2024, 2, 1), 1001);
            var op = new OrderProvider();

            Assert.Equal(new[] { o2 }, op.GetSearchedOrderHistroy(o2, "OrderNo", "M1", 0, 2).Select(o => o.OrderNumber));
            Assert.Equal(new[] { o3 }, op.GetOrderReOrder(o3, "OrderNo", "M1", 0, 2).Select(o => o.OrderNumber));
            // The date range covers the orders made in the first two months, o1 and o2, but not
            // o3.
            Assert.Equal(new[] { o1, o2 }, op.GetSearchedOrderHistroyByDates("01/01/2024", "02/29/2024", "M1", 0, 2).Select(o => o.OrderNumber));
            var byText = op.GetSearchedOrderHistroy("Webinar", "ProductDesc", "M1", 0, 2);
            Assert.Equal(new[] { o2, o3 }, byText.Select(o => o.OrderNumber));
            // The text search matches product descriptions, and o3's products list only its two
            // matching 2001 lines.
            Assert.Equal(new long[] { 2001, 2001 }, byText[1].Products.Select(p => p.ProductID));

            // Clears what the session holds as OrderHistory before the paged read.
            session.Remove("OrderHistory");
            var page = op.GetOrderHistroy("M1", 0, 2);
            Assert.Equal(new[] { o1, o2, o3 }, page.Select(o => o.OrderNumber));
            // The page returns all three orders, but only the first two have their products
            // filled.
            Assert.Equal(new[] { true, true, false }, page.Select(o => o.Products != null));
            // On the read with 1, o3 is at index 2 and now has its products. Its lines at member
            // prices come to 15 + 40 + 15 = 70, and 10% tax makes 77; no shipping is included.
            Assert.Equal(77m, op.GetOrderHistroy("M1", 1, 2)[2].TotalAmount);   // with the tax of the ship-to address's country

            var link = op.GetOrderedECDFileLinks("M1").Single(l => l.OrderNumber == o3 && l.OrderLineNumber == 3);
            // Before any download, o3's third line shows count 0 and 3 remaining.
            Assert.Equal(new object[] { "talk.mp4", 2001L, 0L, 3L }, new object[] { link.FileName, link.ProductId, link.DownloadsCount, link.DownloadsRemaining });
            Assert.Equal(new byte[] { 1, 2, 3 }, op.DownLoadFile(link.FileName, "2001", "7", o3, "3"));
            link = op.GetOrderedECDFileLinks("M1").Single(l => l.OrderNumber == o3 && l.OrderLineNumber == 3);
            Assert.Equal(new[] { 1L, 2L }, new[] { link.DownloadsCount, link.DownloadsRemaining });
            var line = op.GetOrderSummary(o3, null, "M1").Products[2];
            Assert.Equal(new long?[] { 7, 3, 1, 2 }, new[] { line.ECDFileId, line.ECDDownloadsAllowed, line.ECDDownloadsCount, line.ECDDownloadsRemaining });
            line = op.GetOrderHistroy("M1", 1, 2)[2].Products[2];   // the history page counts the download too
            Assert.Equal(new long?[] { 1, 2 }, new[] { line.ECDDownloadsCount, line.ECDDownloadsRemaining });
            // An unknown file name gives null, not an exception.
            Assert.Null(op.DownLoadFile("missing.mp4", "2001", "7", o3, "3"));
        }

        [Fact]
        public void CustomerInfoAddressesAndDemographicsAreReadAndSaved()
        {
            var session = Host.Begin();
            Shop();
            var info = (Customer)new CustomerProvider().GetCustomerInfo("M1");
            // M1 is a member, so the session gets CustomerIsMember 1 and CustomerName set to the
            // label name.
            Assert.Equal(new object[] { true, 1, "Ann Lee", "Lee" }, new object[] { info.IsMember, session["CustomerIsMember"], session["CustomerName"], info.LastName });
            var customers = Data.Collection<TIMSS.API.CustomerInfo.ICustomers>("Customers");
            customers.Fill("N1", 0);
            customers[0].CreateDefaultAddress().Address.Address1 = "9 Elm St";   // neither ship-to nor bill-to
            Assert.True(customers.Save());
            new CustomerProvider().GetCustomerInfo("N1");
            // N1 is not a member, so the session value is 2.
            Assert.Equal(2, session["CustomerIsMember"]);
            Assert.True(Address("N1", "1 Main St", true));   // valid as it is: no other ship-to address
            // Addresses come back in the order they were created.
            Assert.Equal(new[] { "9 Elm St", "1 Main St" }, BusinessLayer.GetCustomerAddresses("N1", 0).Select(a => a.Address1));

            Assert.True(Address("M1", "1 Main St", true));
            Assert.Single(BusinessLayer.GetCustomerAddresses("M1", 0));
            // A second address for M1 that is not ship-to.
            Assert.True(Address("M1", "2 Mill Rd", false));
            var addresses = BusinessLayer.GetCustomerAddresses("M1", 0);
            Assert.Equal(new[] { "1 Main St:True:False", "2 Mill Rd:False:True" }, addresses.Select(a => a.Address1 + ":" + a.ShipToFlag + ":" + a.BillToFlag));   // the bill-to flag moved
            var mill = addresses[1];
            mill.ShipToFlag = true;
            // Saving Mill Rd with its ship-to flag set moves both flags to it and clears them on
            // Main St.
            Assert.True(new BusinessLayer().ChangeDefaultAddress(mill));
            Assert.Equal(new[] { "1 Main St:False:False", "2 Mill Rd:True:True" }, BusinessLayer.GetCustomerAddresses("M1", 0).Select(a => a.Address1 + ":" + a.ShipToFlag + ":" + a.BillToFlag));

            Data.AppCode("CUS", "GENDER", "F", "Female");
            // DOB is passed as an MM/dd/yyyy string, and the gender is the CUS GENDER code seeded
            // just above.
            Assert.True(BusinessLayer.SaveCustomerDemographics(new Customer { MasterCustomerId = "M1", FirstName = "Ann", MiddleName = "B", LastName = "Smith", Prefix = "", Suffix = "", DOB = "05/17/1980", Race = "", Gender = "F", JobTitle = "Editor" }));
            info = (Customer)new CustomerProvider().GetCustomerInfo("M1");
            // Reading the customer again shows the saved values; the year is parsed back out of
            // the DOB string.
            Assert.Equal(new object[] { "Smith", "B", "F", "Editor", 1980 }, new object[] { info.LastName, info.MiddleName, info.Gender, info.JobTitle, DateTime.Parse(info.DOB).Year });
        }
    }
}
