/*
 * Exercises the member portal's membership, offer, pricing, dues payment, renewal and employee
 * subscription calls against rows put into the vendor API collections and SQL views. Each test
 * starts with Host.Begin, which empties the stored rows, cache and session. It then seeds
 * products, rate codes, customers, orders and view rows through the private helpers at the end,
 * and asserts on what the data layer (EAP) and business layer (EB) return. Most helpers add one
 * row to a named collection and save it, and the VendorProxy.Of indexer sets the columns that the
 * typed interfaces don't expose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVROLIN.Data;
using Stubs;
using TIMSS.API.CustomerInfo;
using TIMSS.API.MembershipInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.API.WebInfo;
using VendorStandIn;
using Xunit;
using EAP = EVROLIN.Data.AppProvider;
using EB = EVROLIN.Business.BusinessLayer;

namespace Tests
{
    /// <summary>Memberships, dues, offers and prices, renewal orders and journal subscriptions of the member portal.</summary>
    public class MembershipTests
    {
        /// <summary>
        /// Read once when the class is initialized, so every date a test seeds and every date it
        /// compares against share one base day.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// M1 holds a current membership and a lapsed one, M2 a fulfill-status E membership that
        /// ended long ago plus a proforma line, and M3 one starting in 30 days. M4 has nothing. The
        /// asserts check how each call sorts these into active, past, future and proforma.
        /// </summary>
        [Fact]
        public void MembershipStatusFollowsTheCustomersMembershipOrders()
        {
            // Empties the stored rows, cache and session, so the rows below are the only data the
            // calls see.
            Host.Begin();
            Product(10, "MBR", "INDIVIDUAL", "REG");
            // The cycle runs from 300 days ago to 65 days ahead and the grace date falls 95 days
            // ahead, so this is M1's one active membership.
            Membership("M1", "O1", 10, Today.AddDays(-300), Today.AddDays(65));
            // The grace date is the end plus 30 days, which is 405 days ago, so 163 expects O9 as
            // M1's only past membership.
            Membership("M1", "O9", 10, Today.AddDays(-800), Today.AddDays(-435));   // lapsed: left out of the active ones by its grace date
            // Fulfill status E and a cycle that ended 300 days ago: the asserts expect O0 among
            // M2's past memberships and M2 not to count as a member.
            Membership("M2", "O0", 10, Today.AddDays(-665), Today.AddDays(-300), "E");
            // Begins in 30 days, so it is expected only as a future membership. The line at 135
            // supplies the LIST/2YEAR rate that the future record reports.
            Membership("M3", "O2", 10, Today.AddDays(30), Today.AddDays(395));
            Line("M3", "O2", 10, "A", "LIST", "2YEAR");
            // A direct order line for product 20, which the SQL at 138 lists as a membership
            // product. With status A and a cycle covering today, it is expected as M1's one active
            // group, O5.
            Row<IOrderDetail>("OrderDetails", "M1", d => { d.OrderNumber = "O5"; d.OrderLineNumber = 1; d.ProductId = 20; d.LineStatusCodeString = "A"; d.CycleBeginDate = Today.AddDays(-30); d.CycleEndDate = Today.AddDays(335); });
            // A proforma line (status P). GetProformaPrimaryMembership and GetAddonOrder are both
            // expected to return its order number, O3.
            Line("M2", "O3", 10, "P");
            Data.Sql("INSERT INTO USR_VELNEVEX_WEB_MBR_PRODUCT_VW VALUES (20, 'SIAG Rail')");
            // These two views answer IsCurrentMembershipExists and IsFutureMembershipExists. M1 is
            // only in the active view and M3 only in the future one.
            Data.Sql("INSERT INTO USR_SIAM_WEB_USERS_WITH_ACTIVE_SIAM_MEMBERSHIP_VW VALUES ('M1', 0)");
            Data.Sql("INSERT INTO USR_SIAM_WEB_USERS_WITH_FUTURE_SIAM_MEMBERSHIP_VW VALUES ('M3', 0)");
            // This view row gives GetMyMemberships its member type INDIV. M2's row carries the
            // proforma status P of O3.
            MembershipView("M1", "O1", "A", Today.AddDays(65));
            MembershipView("M2", "O3", "P", Today.AddDays(65));
            Row<ICustomerSubscriptionInfoView>("CustomerSubscriptionInfoViewList", "M1", s => { s.ShortName = "Rail Journal"; s.CycleEndDate = Today.AddDays(100); });
            // Opted out yesterday, so only the Rail Journal is expected from GetActivSubscription
            // at 154.
            Row<ICustomerSubscriptionInfoView>("CustomerSubscriptionInfoViewList", "M1", s => { s.ShortName = "Air Journal"; s.CycleEndDate = Today.AddDays(100); s.OptedOutDate = Today.AddDays(-1); });
            // The renewal order view row that GetCustomerMembershipRenewalInfo is expected to
            // return for M1.
            Row<TIMSS.API.Generated.WebInfo.IWebMembershipRenewalOrderView>("WebMembershipRenewalOrderViewList", "M1", r => { r.OrderNumber = "O4"; r.RateCodeString = "1YEAR"; });

            Assert.True(EAP.CheckIfCustomerIsMember("M1", 0));
            Assert.False(EAP.CheckIfCustomerIsMember("M2", 0));
            Assert.True(EB.HasMembeship("M1", 0));
            Assert.False(EB.HasMembeship("M4", 0));
            var active = EB.GetActiveMemberships("M1", 0, true).Single();
            // The two levels match product 10's Level1 and Level2, seeded at 130.
            Assert.Equal(("O1", "MEMBER", "1YEAR", "INDIVIDUAL", "REG"), (active.OrderNumber, active.RateStructure, active.RateCode, active.pLevel1, active.pLevel2));
            Assert.Equal("O5", EB.GetActiveGroups("M1", 0).Single().OrderNumber);
            Assert.Equal("Rail Journal", EB.GetActivSubscription("M1", 0).Single().Description);
            Assert.Equal("INDIV", EB.GetMyMemberships("M1", 0).Single().MemberType);
            Assert.Equal("O3", EB.GetProformaPrimaryMembership("M2", 0));
            Assert.Equal("O3", EAP.GetAddonOrder("M2", 0));
            Assert.True(EAP.IsCurrentMembershipExists("M1", 0) && !EAP.IsCurrentMembershipExists("M3", 0));
            Assert.True(EAP.IsFutureMembershipExists("M3", 0) && !EAP.IsFutureMembershipExists("M1", 0));
            var future = EAP.GetFutureMemberships("M3", 0, true).Single();
            Assert.Equal(("O2", "LIST", "2YEAR"), (future.OrderNumber, future.RateStructure, future.RateCode));
            Assert.Equal("O0", EAP.GetPastMemberships("M2", 0, true).Single().OrderNumber);
            Assert.Equal(new[] { "O9" }, EAP.GetPastMemberships("M1", 0, true).Select(m => m.OrderNumber));
            Assert.Equal("O4", EAP.GetCustomerMembershipRenewalInfo("M1", 0).Single().OrderNumber);
        }

        /// <summary>
        /// Product 20 has three prices: 12MD at 25 and 12MF at 35 up to the day before renewal, and
        /// 12MD at 30 from the renewal day on. Product 40 is priced at 3 per unit for 12, 15 and 18
        /// units.
        /// </summary>
        [Fact]
        public void JoinRenewalAndAddOnOffersArePricedForTheTermAndTheCustomersRegion()
        {
            Host.Begin();
            // M1's address is in USA, which 173 makes a domestic ship country. M2's address, in
            // CAN, is not domestic.
            Customer("M1", "USA");
            Customer("M2", "CAN");
            Domestic("USA");
            Product(10, "MBR", "INDIVIDUAL", "REG");
            RateCode(10, "MEMBER", "1YEAR", 150m, 12);
            var renewal = Today.AddDays(65);
            Product(20, "MBR", null, null, p => { p.ProductCode = "SIAG-R"; p.ParentProduct = "ATA"; p.ProductClassCodeString = "SIAG"; p.ShortName = "Rail group"; p.LongName = "Rail interest group"; });
            Product(40, "SUB", null, null, p => { p.ProductCode = "J-RAIL"; p.ParentProduct = "ATA"; p.ProductClassCodeString = "JOURNAL"; p.ShortName = "Rail Journal - 18 Month"; p.LongName = "Rail Journal"; });
            RateCode(20, "MEMBER", "12MD", 25m, 12, end: renewal.AddDays(-1));
            RateCode(20, "MEMBER", "12MF", 35m, 12, end: renewal.AddDays(-1));
            RateCode(20, "MEMBER", "12MD", 30m, 12, begin: renewal);
            RateCode(40, "MEMBER", "12MD", 36m, 12);
            RateCode(40, "MEMBER", "15MD", 45m, 15);
            RateCode(40, "MEMBER", "18MD", 54m, 18);

            // A join term starting today: the domestic M1 is expected to be offered only 12MD at
            // the pre-renewal price 25. Each offer is written as the rate code and price, then the
            // rate structure after a bar.
            var join = Offers(EB.GetGroupProductsWithPrice("JOINRENEW", null, "SIAG", "M1", 0, 10, "MEMBER", "1YEAR", Today, Today, ""));
            Assert.Equal("20 Rail group: 12MD $25.00|MEMBER", join);
            // M2, outside the domestic countries, is offered 12MF at 35 instead of 12MD.
            Assert.Equal("20 Rail group: 12MF $35.00|MEMBER", Offers(EB.GetGroupProductsWithPrice("JOINRENEW", null, "SIAG", "M2", 0, 10, "MEMBER", "1YEAR", Today, Today, "")));
            // A term starting on the renewal day with order O1 picks the price whose begin date is
            // that day, 30.
            var renew = EB.GetGroupProductsWithPrice("JOINRENEW", null, "SIAG", "M1", 0, 10, "MEMBER", "1YEAR", renewal, renewal.AddYears(1).AddDays(-1), "O1");
            Assert.Equal("20 Rail group: 12MD $30.00|MEMBER", Offers(renew));

            // The expected journal term follows the current month: June to August gives 18 units,
            // September to November gives 15, and any other month gives 12. In July, units is 18
            // and the expected offer is 18MD at 54, the rate from 184.
            int month = DateTime.Now.Month, units = month >= 6 && month <= 8 ? 18 : month >= 9 && month <= 11 ? 15 : 12;
            var endOfNextYear = new DateTime(DateTime.Now.Year + 1, 12, 31);
            var addOn = EB.GetGroupProductsWithPrice("ADDON", "USP_VELNEVEX_WEB_GET_SUB_PRODUCT_DETAILS", "JOURNAL", "M1", 0, 10, "MEMBER", "1YEAR", Today.AddDays(-300), endOfNextYear, "O1");
            // The expected price is units times 3, matching 36/12, 45/15 and 54/18.
            Assert.Equal($"40 Rail Journal: {units}MD ${units * 3}.00|MEMBER", Offers(addOn));
            // M3 was never added as a customer in this test and the order number is empty, so the
            // whole response is expected to be null.
            Assert.Null(EB.GetGroupProductsWithPrice("ADDON", "USP_VELNEVEX_WEB_GET_SUB_PRODUCT_DETAILS", "JOURNAL", "M3", 0, 10, "MEMBER", "1YEAR", Today.AddDays(1), endOfNextYear, ""));
            // Offer type OTHER is neither JOINRENEW nor ADDON and is expected to yield null.
            Assert.Null(EB.GetGroupProductsWithPrice("OTHER", null, "SIAG", "M1", 0, 10, "MEMBER", "1YEAR", Today, Today, ""));
        }

        /// <summary>
        /// M1 is a domestic USA customer, and M2's address is in HTI, which the UsrIsOutreach
        /// column marks as outreach. Product 12 has level 2 OUT, which isOutreachMembership is
        /// expected to report.
        /// </summary>
        [Fact]
        public void MembershipProductsDonationsAndPricesAreOfferedToTheCustomer()
        {
            Host.Begin();
            Customer("M1", "USA");
            Customer("M2", "HTI");
            Domestic("USA");
            var outreach = Data.Collection<TIMSS.API.ApplicationInfo.IApplicationCountries>("ApplicationCountries");
            var haiti = (TIMSS.API.ApplicationInfo.IApplicationCountry)outreach.AddNew();
            // UsrIsOutreach isn't on the typed country interface, so it is set through the proxy's
            // indexer.
            haiti.CountryCode = "HTI"; haiti.ActiveFlag = true; VendorProxy.Of(haiti)["UsrIsOutreach"] = "Y";
            outreach.Save();
            Product(10, "MBR", "INDIVIDUAL", "REG");
            Product(12, "MBR", "INDIVIDUAL", "OUT");
            // Sort values: Student 1, Individual 2, Corporate 3, and both funds 0.
            WebProduct(10, "MBR", "Individual", "INDIVIDUAL", 2, "REG");
            WebProduct(11, "MBR", "Student", "INDIVIDUAL", 1, "STU");
            WebProduct(30, "MBR", "Corporate", "CORPORATE", 3);
            WebProduct(50, "FND", "Scholarship fund", null, 0);
            WebProduct(51, "FND", "Building fund", null, 0);
            RateCode(10, "MEMBER", "1YEAR", 150m, 12);
            RateCode(10, "LIST", "1YEAR", 200m, 12);

            var products = (List<ProductListingInfo>)EB.GetProductsWithPrice("M1", 0, 0).Data;
            // Expected in sort order, Student before Individual. The Corporate product is not
            // expected in M1's list.
            Assert.Equal(new[] { "Student", "Individual" }, products.Select(p => p.ShortName));
            // Individual shows only its MEMBER price, not the LIST rate of 200 from 219.
            Assert.Equal("MEMBER 1YEAR 150", string.Join(",", products[1].priceList.Select(p => $"{p.RateStructure} {p.RateCode} {p.Price:0}")));
            Assert.Equal(150m, EB.GetAllPrices(10).Single().Price);
            // Both funds have sort 0 and are expected back ordered by name.
            Assert.Equal(new[] { "Building fund", "Scholarship fund" }, ((List<ProductListingInfo>)EB.GetDonations().Data).Select(p => p.ShortName));
            Assert.Equal("P10", EB.GetProductCode(10));
            // An unknown product id gives an empty string, not null.
            Assert.Equal("", EB.GetProductCode(99));
            Assert.Equal(10, EAP.GetMBRProduct(10)[0].ProductId);
            Data.Sql("INSERT INTO USR_VELNEVEX_WEB_SUBSCRIPTIONS_VW VALUES (40, 'Rail Journal'), (41, 'Air Journal')");
            // Product 10 is also inserted into the group view, yet 232 expects only 20 and 21 from
            // GetAllGroups.
            Data.Sql("INSERT INTO USR_VELNEVEX_WEB_MBR_PRODUCT_VW VALUES (20, 'SIAG Rail'), (21, 'Rail SIAG'), (10, 'Individual')");
            Assert.Equal(new[] { 40m, 41m }, EAP.GetAllJournals());
            Assert.Equal(new[] { 20m, 21m }, EAP.GetAllGroups());
            Assert.True(EB.isOutreachMembership(12) && !EB.isOutreachMembership(10));
            // Lowercase "usa" still matches the domestic country USA.
            Assert.True(EAP.IsLoggedInCustomerDomestic("usa") && !EAP.IsLoggedInCustomerDomestic("CAN"));
            // Compares the country of each customer's ship-to address: HTI is outreach and USA is
            // not.
            Assert.True(EAP.ShippingAddressIsOutreach(EAP.GetCustomer("M2", 0)) && !EAP.ShippingAddressIsOutreach(EAP.GetCustomer("M1", 0)));
        }

        /// <summary>
        /// By these asserts, REG passes with every flag false and each student level needs the
        /// third flag. SG1 also needs the second flag and SU1 the first. STU fails with the first
        /// two set but not the third.
        /// </summary>
        [Fact]
        public void StudentLevelsNeedACurrentStudyAndAChapterOrAcademicMembership()
        {
            Host.Begin();
            Assert.True(EAP.IsStudentEligible(false, false, false, "REG"));
            Assert.False(EAP.IsStudentEligible(true, true, false, "STU"));
            Assert.True(EAP.IsStudentEligible(false, false, true, "STU"));
            Assert.True(EAP.IsStudentEligible(false, true, true, "SG1"));
            Assert.False(EAP.IsStudentEligible(false, false, true, "SG1"));
            Assert.False(EAP.IsStudentEligible(false, true, true, "SU1"));
            Assert.True(EAP.IsStudentEligible(true, false, true, "SU1"));
        }

        /// <summary>
        /// M1 has proforma O1, with a 150 individual line and a 12000 corporate line, plus O8 with
        /// a 25 gift line. M2 has only a corporate line.
        /// </summary>
        [Fact]
        public void OpenBalancesShowAsDuesAndAnApprovedCardPaysTheLinesNamed()
        {
            Host.Begin();
            Product(10, "MBR", "INDIVIDUAL", "REG", p => p.ParentProduct = "ATA");
            Product(11, "MBR", "CORPORATE", null, p => p.ParentProduct = "ATA");
            Product(50, "MISC", null, null);
            RateCode(10, "MEMBER", "1YEAR", 150m, 12);
            RateCode(11, "MEMBER", "1YEAR", 12000m, 12);
            RateCode(50, "LIST", "GIFT", 25m, 0);
            // The asserts treat these lines as numbered 1 and 2 in the order given, since Order
            // itself sets no line numbers.
            Order("M1", "O1", (10, "MEMBER", "1YEAR"), (11, "MEMBER", "1YEAR"));
            Order("M1", "O8", (50, "LIST", "GIFT"));
            Order("M2", "O9", (11, "MEMBER", "1YEAR"));
            Assert.True(EAP.IsOutstandingBalanceExists("M1", 0));
            // M2's only proforma line is the 12000 corporate one, which is not counted as an
            // outstanding balance.
            Assert.False(EAP.IsOutstandingBalanceExists("M2", 0));
            Assert.Equal("O1-1 150 USD, O8-1 25 USD", string.Join(", ", EAP.GetDues("M1", 0).Select(d => $"{d.OrderNumber}-{d.OrderLineNumber} {d.Amount:0} {d.CurrencyCodeString}")));
            Assert.Empty(EAP.GetDues("M1", 0, "O1", "2"));

            // Receipt type VISA with its description, which the receipt later reports as its
            // ReceiptType.
            Data.AppCode("FAR", "RECEIPT_TYPE", "VISA", "Visa");
            // The organization unit row. With it but with no financial batch, the payment stops
            // when the batch is opened, as 275 checks.
            var unit = Data.Collection<TIMSS.API.Core.IBusinessObjectCollection>("ApplicationOrganizationUnits");
            VendorProxy.Of(unit.AddNew())["OrganizationId"] = "ATA";
            VendorProxy.Of(unit[0])["OrganizationUnitId"] = "ATA";
            unit.Save();
            // Pays lines O1-1 and O8-1, written as order-line pairs joined by a bar, for 175 (150
            // plus 25). The expiry year is two years ahead.
            Func<AccountConfirmationInfo> pay = () => EB.PayBalanceDue("M1", 0, "1 Main St", "Dallas", "TX", "75001", "USA", "O1-1|O8-1", 175m, "VISA", "Ann Lee", "4111111111111111", "123", 12, Today.Year + 2);
            Assert.Equal("Cannot open eCommerce batch", pay().Message);
            var batches = Data.Collection<TIMSS.API.Core.IBusinessObjectCollection>("FinancialBatches");
            VendorProxy.Of(batches.AddNew())["OrganizationId"] = "ATA";
            VendorProxy.Of(batches[0])["OrganizationUnitId"] = "ATA";
            batches.Save();
            // Once a batch exists, the payment reaches the card, which is declined while
            // ApproveCards is false.
            Assert.Equal("Card does not authorize.", pay().Message);

            VendorProxy.ApproveCards = true;
            var paid = pay();
            // Only the card's last four digits stay readable, and the amount is formatted as
            // currency in the current culture.
            Assert.Equal(("Visa", "************1111", 175m.ToString("C")), (paid.ReceiptType, paid.PartialCCAccountNumber, paid.Amount));
            Assert.False(string.IsNullOrEmpty(paid.ReceiptNumber));
            Assert.Equal($"O1-1 {150m:C}, O8-1 {25m:C}", string.Join(", ", paid.Lines.Select(l => $"{l.OrderNumber}-{l.OrderLineNumber} {l.ActualAmount}")));
            Assert.False(EAP.IsOutstandingBalanceExists("M1", 0));
            // M1's remaining corporate line is still not counted as due.
            Assert.Empty(EAP.GetDues("M1", 0));   // the paid lines are gone, the large membership balance is left out
        }

        /// <summary>
        /// O1 has a membership line, a MISC line treated as a donation and an INV line. The test
        /// reads O1, changes and removes the donation, reprices the session's membership, then adds
        /// a journal under the membership.
        /// </summary>
        [Fact]
        public void ARenewalOrderIsReadChangedShortenedAndRepriced()
        {
            var session = Host.Begin();
            Product(10, "MBR", "INDIVIDUAL", "REG");
            Product(50, "MISC", null, null);
            Product(60, "INV", null, null);
            RateCode(10, "MEMBER", "1YEAR", 150m, 12);
            RateCode(10, "MEMBER", "2YEAR", 280m, 24);
            RateCode(50, "LIST", "GIFT", 25m, 0);
            RateCode(60, "LIST", "STD", 5m, 0);
            Order("M1", "O1", (10, "MEMBER", "1YEAR"), (50, "LIST", "GIFT"), (60, "LIST", "STD"));
            var user = new EVROLIN.Business.UserInfo();
            EB.ReadRenewalOrder(user, "O1");
            // The MBR line lands in MBRProducts and the MISC line in Donations. The INV line,
            // product 60, is in neither.
            Assert.Equal(("10 150", "50 25"), (Prices(user.MBRProducts), Prices(user.Donations)));
            // The donation's description is the LongName that the Product helper gives product 50.
            Assert.Equal("Product 50", user.Donations.Single().Description);

            // Clears the session's cached order so that UpdateRenewal reads O1 afresh.
            session["OrderMasters"] = null;
            var donation = new EVROLIN.Business.ProductInfo { ProductId = 50, Price = 40m, RateStructure = "LIST", RateCode = "GIFT" };
            // The call reports success, but without DirectPriceUpdateFlag on product 50 the
            // summary still shows the rate price 25, not 40.
            Assert.True(EB.UpdateRenewal("O1", "M1", 0, new List<EVROLIN.Business.ProductInfo> { donation }, "Donations").Status);
            Assert.Equal("10 150, 50 25", Summary("O1"));
            var products = Data.Collection<IProducts>("Products");
            products.Filter.Add("ProductId", "50");
            products.Fill();
            // Once the flag is set, the same update at 317 stores the given price, 40.
            products[0].DirectPriceUpdateFlag = true;
            products.Save();
            Assert.True(EB.UpdateRenewal("O1", "M1", 0, new List<EVROLIN.Business.ProductInfo> { donation }, "Donations").Status);
            Assert.Equal("10 150, 50 40", Summary("O1"));
            // Removing by product id drops the donation line, leaving only the membership.
            Assert.True(EB.RemoveLine("O1", "50").Status);
            Assert.Equal("10 150", Summary("O1"));

            // Changes the order held in the session, not the stored one. Summary("") reads that
            // session order without clearing it.
            Assert.True(EB.SavePrice(10, "M1", 0, "MEMBER", "2YEAR", 280m).Status);
            Assert.Equal("10 280", Summary(""));
            // A price below the rate's 280 is kept as given.
            Assert.True(EB.SavePrice(10, "M1", 0, "MEMBER", "2YEAR", 250m).Status);
            Assert.Equal("10 250", Summary(""));

            // A journal selected under the membership joins the order under its line.
            Product(40, "SUB", null, null);
            // The journal's price of 36 and the LIST rate structure row. Together with the view
            // row at 333, product 40 is listed as a journal.
            RateCode(40, "LIST", "STD", 36m, 12);
            var structures = Data.Collection<IRateStructures>("RateStructures");
            ((IRateStructure)structures.AddNew()).RateStructure = "LIST";
            structures.Save();
            Data.Sql("INSERT INTO USR_VELNEVEX_WEB_SUBSCRIPTIONS_VW VALUES (40, 'Rail Journal')");
            // Only product 40 is selected; 41 is neither selected nor in the view, and 337 expects
            // only the 40 line to join.
            var journals = new List<EVROLIN.Business.SubProductsInfo> { new EVROLIN.Business.SubProductsInfo { ProductId = 40, Selected = true }, new EVROLIN.Business.SubProductsInfo { ProductId = 41 } };
            var membership = new EVROLIN.Business.ProductInfo { ProductId = 10, RateStructure = "MEMBER", RateCode = "2YEAR", SubProducts = journals };
            Assert.True(EB.UpdateRenewal("O1", "M1", 0, new List<EVROLIN.Business.ProductInfo> { membership }, "Journals").Status);
            Assert.Equal("10 280, 40 36", Summary("O1"));   // the session's price change was never saved
            Assert.Equal(1, EB.APIGetOrderSummary("O1").Details[1].RelatedLineNumber);
        }

        /// <summary>
        /// C9 holds a corporate MBR line on O7. Employees E1 and E2 subscribe to journals 40 and 41
        /// on that line, which records its associates and subscriptions.
        /// </summary>
        [Fact]
        public void AnEmployeeSubscribesToJournalsOnTheCompanysMembershipLine()
        {
            Host.Begin();
            var customers = Data.Collection<ICustomers>("Customers");
            var company = customers.AddNew();
            company.MasterCustomerId = "C9"; company.LastFirstName = company.LabelName = "Acme Freight";
            customers.Save();
            Product(30, "MBR", "CORPORATE", null);
            Row<IOrderDetail>("OrderDetails", "C9", d =>
            {
                d.OrderNumber = "O7"; d.OrderLineNumber = 1; d.Subsystem = "MBR"; d.LineStatusCodeString = "A"; d.ProductId = 30;
            });
            // The label name and ship customer come from C9's customer row, and the product name
            // from product 30's LongName.
            var order = EB.GetSubcriptionOrderbyNumber("O7", 1);
            Assert.Equal(("Acme Freight", "C9", "Product 30"), (order.LabelName, order.ShipMasterCustomerId, order.ProductName));
            Assert.Null(EB.GetSubcriptionOrderbyNumber("O7", 2));

            var structures = Data.Collection<IRateStructures>("RateStructures");
            ((IRateStructure)structures.AddNew()).RateStructure = "MEMBER";
            structures.Save();
            RateCode(40, "MEMBER", "GOOD", 0m, 12);   // the journals' rate for members
            // A null result means success. Journal 41 has no rate code, yet its subscriptions are
            // still recorded at 369.
            Assert.Null(EB.AddSubcription(order, "E1", 0, new List<long> { 40, 41 }));
            Assert.Null(EB.AddSubcription(order, "E2", 0, new List<long> { 41 }));   // a second employee on the same line
            // E1's second call lists only 41, so E1's subscription to 40 is expected to be opted
            // out today while 41 stays.
            Assert.Null(EB.AddSubcription(order, "E1", 0, new List<long> { 41 }));
            var lines = Data.Collection<IOrderDetails>("OrderDetails");
            lines.Fill();
            var line = lines[0];
            Assert.Equal("E1 EMPLOYEE, E2 EMPLOYEE", string.Join(", ", line.MembershipAssociates.Cast<IOrderMembershipAssociate>().Select(a => a.MasterCustomerId + " " + VendorProxy.Of(a)["AssociateClassCode"])));   // each inserted once, by SQL
            // The subscriptions in the order added: E1's 40 opted out, then E1's 41 and E2's 41
            // still active.
            Assert.Equal("E1 40 True, E1 41 False, E2 41 False", string.Join(", ", line.MembershipSubscriptions.Cast<IOrderMembershipSubscription>().Select(x => $"{x.MasterCustomerId} {x.SubProductId} {x.OptedOut}")));
            Assert.Equal(Today, line.MembershipSubscriptions[0].OptedOutDate);
            // The structure and code of E1's 41 subscription are expected as MEMBER and GOOD, the
            // rate seeded at 361.
            Assert.Equal("MEMBER GOOD", line.MembershipSubscriptions[1].SubRateStructure.Code + " " + line.MembershipSubscriptions[1].SubRateCode.Code);
            // Once the line is cancelled with status C, further subscriptions fail with the
            // not-found message and code 3.
            line.LineStatusCodeString = "C";
            lines.Save();
            Assert.Equal("Order not found (3)", EB.AddSubcription(order, "E1", 0, new List<long> { 41 }));
        }

        // ---- data the tests put into the stand-ins

        static string Offers(EAP.Response response)
        {
            // One entry per product, with its id, short name and formatted rate prices. Products
            // are joined by "; " and prices by ", ".
            return string.Join("; ", ((List<ProductListingInfo>)response.Data).Select(p => $"{p.ProductId} {p.ShortName}: " + string.Join(", ", p.prices.Select(x => x.FormattedRateCodePrice))));
        }

        static string Prices(List<EVROLIN.Business.ProductInfo> products)
        {
            // Formats each price with no decimals, e.g. 150.00 becomes "150".
            return string.Join(", ", products.Select(p => $"{p.ProductId} {p.Price:0}"));
        }

        /// <summary>The order's lines as a page shows them after reading the order afresh ("" for the session's order).</summary>
        static string Summary(string order)
        {
            // A non-empty order number clears the session's cached OrderMasters, so the summary
            // reads the stored order. An empty one reads what the session holds.
            if (order != "") System.Web.HttpContext.Current.Session["OrderMasters"] = null;
            return string.Join(", ", EB.APIGetOrderSummary(order).Details.Select(d => $"{d.ProductId} {d.UnitPrice:0}"));
        }

        /// <summary>A proforma order (lines of status P) of the customer.</summary>
        static void Order(string customer, string number, params (long product, string structure, string code)[] lines)
        {
            // Every line gets status P and no line number.
            var orders = Data.Collection<IOrderMasters>("OrderMasters");
            var m = orders.AddNew();
            m.OrderNumber = number; m.ShipMasterCustomerId = customer;
            foreach (var l in lines)
            {
                var d = m.Details.AddNew();
                d.RateStructureString = l.structure; d.RateCodeString = l.code; d.ProductId = l.product; d.LineStatusCodeString = "P";
            }
            orders.Save();
        }

        /// <summary>A row of a customer's view (membership, subscription, renewal), stored under the ship-to customer.</summary>
        static void Row<T>(string collection, string customer, Action<T> set)
        {
            // Loosely typed so that any customer view collection can use it; the new row is cast
            // to the caller's interface.
            var rows = Data.Collection<TIMSS.API.Core.IBusinessObjectCollection>(collection);
            var row = (T)rows.AddNew();
            // The ship-to columns are set before the callback runs, so a callback may override
            // them.
            VendorProxy.Of(row)["ShipMasterCustomerId"] = customer;
            VendorProxy.Of(row)["ShipSubCustomerId"] = 0;
            set(row);
            rows.Save();
        }

        /// <summary>A row of the customer's membership view: a primary-level MBR line of the order, fulfilled.</summary>
        static void MembershipView(string customer, string order, string status, DateTime end)
        {
            Row<IMembershipInfoView>("MembershipInfoViewList", customer, v =>
            {
                v.OrderNumber = order; v.ProductTypeCodeString = "INDIV"; v.CycleEndDate = end;
                // Each entry is a column name and a value separated by a space, and the value is
                // only the second word, so values must not contain spaces. These columns aren't on
                // the typed view.
                foreach (var column in new[] { "Subsystem MBR", "FulfillStatusCode A", "LineStatusCode " + status, "PrimaryLevel1Flag Y" }) VendorProxy.Of(v)[column.Split(' ')[0]] = column.Split(' ')[1];
            });
        }

        /// <summary>A customer's primary membership line (grace period 30 days after the cycle).</summary>
        static void Membership(string customer, string order, long product, DateTime begin, DateTime end, string fulfill = "A")
        {
            Row<IOrderMembershipInfoView>("OrderMembershipInfoViewList", customer, m =>
            {
                m.OrderNumber = order; m.OrderLineNumber = 1; m.ProductId = product; m.Membership = "Individual";
                // E.g. an end 65 days ahead gives a grace date 95 days ahead.
                m.CycleBeginDate = begin; m.CycleEndDate = end; m.GraceDate = end.AddDays(30);
                // The line status is fixed at A and both primary flags are set. The fulfill status
                // defaults to A, and 133 passes E.
                m.LineStatusCode = "A"; m.FulfillStatusCode = fulfill; m.PrimaryAssociationFlag = m.PrimaryLevelFlag = true;
                m.OrganizationId = m.OrganizationUnitId = "ATA"; m.CorporateMasterCustomerID = "";
            });
        }

        static void Line(string customer, string order, long product, string status, string structure = null, string rate = null)
        {
            Row<IOrderDetail>("OrderDetails", customer, d =>
            {
                d.OrderNumber = order; d.OrderLineNumber = 1; d.ProductId = product; d.LineStatusCodeString = status;
                d.RateStructureString = structure; d.RateCodeString = rate;
            });
        }

        static void Product(long id, string subsystem, string level1, string level2, Action<IProduct> set = null)
        {
            var products = Data.Collection<IProducts>("Products");
            var p = (IProduct)products.AddNew();
            // These are what GetProductCode and the descriptions return: id 10 gives P10 and
            // "Product 10".
            p.ProductId = id; p.ProductCode = "P" + id; p.LongName = "Product " + id; p.SubsystemString = subsystem;
            p.MembershipProduct.Level1 = level1; p.MembershipProduct.Level2 = level2;
            VendorProxy.Of(p)["ProductStatusCode"] = "A"; VendorProxy.Of(p)["ValidFlag"] = "Y"; p.AvailableDate = new DateTime(2020, 1, 1);
            // Runs after the defaults, so callers can override the code, names or parent.
            set?.Invoke(p);
            products.Save();
        }

        static void WebProduct(long id, string subsystem, string name, string level1, int sort, string level2 = null)
        {
            var products = Data.Collection<ITmarWebProductViewList>("TmarWebProductViewList");
            var p = (ITmarWebProductView)products.AddNew();
            p.ProductId = id; p.ShortName = name; p.LongName = name + " membership";
            // These columns aren't on the typed view. SpecialFeatureSort orders the listing
            // checked at 222.
            VendorProxy.Of(p)["SubSystem"] = subsystem; VendorProxy.Of(p)["Level1"] = level1; VendorProxy.Of(p)["Level2"] = level2; VendorProxy.Of(p)["SpecialFeatureSort"] = sort;
            products.Save();
        }

        /// <summary>A rate code of the product with one price, for the given dates (null: always).</summary>
        static void RateCode(long product, string structure, string code, decimal price, int units, DateTime? begin = null, DateTime? end = null)
        {
            var rates = Data.Collection<IProductRateCodes>("ProductRateCodes");
            var r = (IProductRateCode)rates.AddNew();
            r.RateStructureString = structure; r.RateCodeString = code; r.NumberOfUnits = units;
            // ProductId and EcommerceFlag aren't on the typed rate code, so they are set through
            // the proxy.
            VendorProxy.Of(r)["ProductId"] = product; VendorProxy.Of(r)["EcommerceFlag"] = "Y";
            // Exactly one USD pricing row per rate code. The begin and end dates are stored even
            // when null, which 179 and 181 use to split 12MD's price at the renewal day.
            var pricing = (IProductPricing)VendorProxy.Of(r.PricingList).AddNew();
            pricing.Price = price; pricing.IsActive = true; VendorProxy.Of(pricing)["CurrencyCodeString"] = "USD";
            VendorProxy.Of(pricing)["BeginDate"] = begin; VendorProxy.Of(pricing)["EndDate"] = end;
            rates.Save();
        }

        /// <summary>A customer whose one address (bill-to and ship-to) is in the country.</summary>
        static void Customer(string id, string country)
        {
            var customers = Data.Collection<ICustomers>("Customers");
            var c = customers.AddNew();
            c.MasterCustomerId = id;
            var address = c.Addresses.AddNew();
            // Address id 1 ties the address to its one detail row, which is both ship-to and
            // bill-to.
            address.CustomerAddressId = 1; address.CountryCodeString = country;
            var detail = (ICustomerAddressDetail)VendorProxy.Of(address.Details).AddNew();
            detail.CustomerAddressId = address.CustomerAddressId; detail.ShipToFlag = detail.BillToFlag = true;
            customers.Save();
        }

        static void Domestic(string country)
        {
            var countries = Data.Collection<IOrderDomesticShipCountries>("OrderDomesticShipCountries");
            var c = (IOrderDomesticShipCountry)countries.AddNew();
            c.CountryCode = country;
            // The organization ids are ATA, the organization the membership rows use.
            VendorProxy.Of(c)["OrgId"] = "ATA"; VendorProxy.Of(c)["OrgUnitId"] = "ATA";
            countries.Save();
        }
    }
}
