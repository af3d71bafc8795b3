using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVROLIN.Business;
using EVROLIN.Data;
using Stubs;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.API.WebInfo;
using VendorStandIn;
using Xunit;
using EAP = EVROLIN.Data.AppProvider;
using EB = EVROLIN.Business.BusinessLayer;

namespace Tests
{
    /// <summary>Meetings: listing and detail, registration, payment and confirmation, calendar.</summary>
    public class MeetingTests
    {
        static readonly DateTime Start = new DateTime(DateTime.Today.AddDays(60).Ticks).AddHours(9);   // Kind Unspecified, as read from a database

        [Fact]
        public void MeetingDetailGivesMemberAndListPricesSessionsAndRules()
        {
            Host.Begin();
            Meeting();
            Member("M1");
            // These codes are keyed by the product id as the code.
            Code("ORD", "DISCLAIMER", "500", instruction: "No refunds");
            Code("ORD", "MINSESSIONS", "500", option1: "2");
            Product(600, "FM30", "FM30", "Fall Meeting", Start.AddDays(-30));
            FileService.Start();
            FileService.Put("meetings/an30", new byte[] { 1 });   // AN30 has a meeting page, FM30 has none
            var listing = EB.GetListing();
            Assert.Equal(new[] { "FM30", "AN30" }, listing.Select(m => m.ProductCode));
            // Meetings are listed FM30 then AN30. A meeting with a page in the file service gets
            // the base url plus its lowercase code; one without gets the calendar url.
            Assert.Equal(new[] { Setting("siamorgmtgcalendarurl"), Setting("siamorgmtgbaseurl") + "an30" }, listing.Select(m => m.MeetingUrl));

            var detail = EB.GetMeetingDetailInfo(500, "M1", 0);
            Assert.Equal("Annual Meeting", detail.ProductName);
            Assert.Equal(Start.ToString("M/d/yyyy"), detail.BeginDate);
            Assert.Equal("Hall A", detail.Location);
            // The maximum of two badges comes from the meeting's rate codes.
            Assert.Equal(2, detail.MaxBadges);

            var member = EB.GetProducts(500, new List<UserInfo> { new UserInfo { MasterCustomerId = "M1", FirstName = "Mia", LabelName = "Mia Moss" } }, false).Single();
            var guest = EB.GetProducts(500, new List<UserInfo> { new UserInfo { MasterCustomerId = "N1" } }, false).Single();
            // M1 holds a membership with a future grace date, so M1 pays the member rate of 300.
            // N1 has none and pays the list price of 400.
            Assert.Equal(new[] { 300m, 400m, 300m }, new[] { member.Price, member.ListPrice, member.MemberPrice });
            Assert.Equal(400m, guest.Price);
            Assert.Equal("Three days of talks", member.Description);
            Assert.Equal(2, member.MinSessions);
            // There is one badge slot per allowed badge: the user's label name first, then blanks.
            Assert.Equal(new[] { "Mia Moss", "" }, member.Badges.Select(b => b.FullName));
            Assert.Equal(new[] { "Opening", "Workshop" }, member.SubProducts.Select(s => s.Description));
            // The workshop costs 40 for members and 50 at list price.
            Assert.Equal(new[] { 40m, 50m }, new[] { member.SubProducts[1].Price, guest.SubProducts[1].Price });
            var slots = EB.GetBadges(new UserInfo { MasterCustomerId = "M1", LabelName = "Mia Moss", OrderNo = "" }, 500, 3);   // no order: the user, then blanks
            Assert.Equal(new[] { "Mia Moss", "", "" }, slots.Select(b => b.FullName));
            // Every slot carries the product and the customer it was made for.
            Assert.All(slots, b => Assert.Equal((500L, "M1"), (b.ProductId, b.MasterCustomerId)));

            var sessions = EAP.APIGetMeetingSessionsInfo(500, "AN30", "M1", 0);
            // Speakers are joined with ", " in the order they were added.
            Assert.Equal("Dr. Ada Lane, Bo Reyes", sessions.Sessions[1].SessionPresenters);
            var workshop = EAP.APIGetMeetingDetail(501, null, 0);   // no long web text: the long description falls back, the short one stays
            Assert.Equal(new[] { "Hands-on", "Workshop" }, new[] { workshop.ShortDescription, workshop.LongDescription });
            Assert.Equal("No refunds", EAP.GetMeetingDisclaimer(500));
            // The minimum comes from Option1 of the MINSESSIONS code, read as a number.
            Assert.Equal(2, EAP.GetMinSession(500));
        }

        [Fact]
        public void CalendarGivesTheMeetingInUtc()
        {
            Host.Begin();
            Meeting();
            string zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // .NET on Unix reads the local zone from TZ. The cache must be cleared for the
                // change to take effect, and both steps are undone in finally so later tests keep
                // the machine's zone.
                Environment.SetEnvironmentVariable("TZ", "America/New_York");
                TimeZoneInfo.ClearCachedData();
                var user = new UserInfo { MasterCustomerId = "M1", MTGProducts = new List<ProductInfo> { new ProductInfo { ProductId = 500 } } };
                string ics = Encoding.UTF8.GetString(EB.GetCalendar(user));
                Assert.Contains("DTSTART:" + TimeZoneInfo.ConvertTimeToUtc(Start).ToString("yyyyMMddTHHmmss") + "Z", ics);
                // This guards the first check: were the zone UTC, it would prove no conversion.
                Assert.NotEqual(Start, TimeZoneInfo.ConvertTimeToUtc(Start));
                Assert.Contains("SUMMARY:Annual Meeting", ics);
                Assert.Contains("LOCATION:Hall A", ics);
                // Removing the value from the proxy bag leaves the location empty; the line is
                // still written.
                Product(510, "WK31", "WK31", "Winter Workshop", Start, p => VendorProxy.Of(p.MeetingProduct).Bag.Remove("FacilityLabelName"));   // no facility
                user.MTGProducts[0].ProductId = 510;
                Assert.Contains("LOCATION:" + Environment.NewLine, Encoding.UTF8.GetString(EB.GetCalendar(user)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void RegistrationFindsTheAttendeeAndSavesEachLinesBadgesOnce()
        {
            Host.Begin();
            Meeting();
            Customer("M1", "Mia", "Moss", "mia@example.org");
            // The attendee is registered with the sign-on service as well as stored as a customer.
            new EVROLIN.Data.SSOLoginWS.service().SSOCustomerRegister("v", "v", "mia@example.org", "pw", "mia@example.org", "Mia", "Moss");
            Line("R1", 1, 500, "AN30");
            Line("R1", 2, 501, "AN30-W");
            var user = EB.SearchUserByEmail(true, 500, "mia@example.org", null, null, null).userinfos.Single();
            // The search finds the customer's existing order for the meeting.
            Assert.Equal(new[] { "M1", "R1", "Mia Moss" }, new[] { user.MasterCustomerId, user.OrderNo, user.LabelName });
            // A customer with no registration for the meeting gives null.
            Assert.Null(EB.VerifyIfAlreadyRegistered(500, "N1", 0));

            var meeting = EB.GetProducts(500, new List<UserInfo> { user }, false).Single();
            Assert.Equal(2, meeting.Badges.Count(b => b.FullName == "Mia Moss"));   // an order with no saved badges: all slots from the profile
            meeting.Badges[1].FullName = "Guest One";
            meeting.OrderNo = "R1"; meeting.OrderLineNumber = 1;
            meeting.SubProducts[1].OrderNo = "R1"; meeting.SubProducts[1].OrderLineNumber = 2;
            user.MTGProducts = new List<ProductInfo> { meeting };
            Assert.True(EB.SaveBadgeInOrder(user));

            Assert.Equal(new[] { "Mia Moss", "Guest One" }, EB.GetOrderBadges("R1", 500).Select(b => b.FullName));
            Assert.Equal(new[] { "Mia Moss", "Guest One" }, EB.GetProducts(500, new List<UserInfo> { user }, false)[0].Badges.Select(b => b.FullName));
            var badges = EB.GetBadges(user, 500, 3);   // the saved badges, then slots from the profile up to 3
            Assert.Equal(new[] { "Mia Moss:R1", "Guest One:R1", "Mia Moss:" }, badges.Select(b => b.FullName + ":" + b.OrderNo));
            var lines = Data.Collection<IOrderDetails>("OrderDetails");
            lines.Fill();
            Assert.Equal(new[] { 2, 2 }, lines.Cast<IOrderDetail>().Select(l => l.Badges.Count));   // each line's badges, saved once
            Assert.True(EAP.APISaveBadgesInExistingOrder("R1", 2, new List<SavedBadgeParameters> { new SavedBadgeParameters { FullName = "Guest Two" } }));
        }

        [Fact]
        public void QuestionnaireAnswersAreReadBackLinkedToTheOrderAndRemoved()
        {
            Host.Begin();
            Code("USR", "QUESTION_CATEGORY", "GEN", description: "General");
            // Rows with sort orders 2 and 1 belong to product 500. The row for 5000 must not
            // appear in its questionnaire.
            Data.Sql("INSERT INTO APP_PRODUCT_QUESTION VALUES (500, 8, 'SHIRT', 'GEN', 'Shirt size?', 2, 'RADIO', 'SIZES', 'N', 'Y'), (500, 7, 'MEAL', 'GEN', 'Meals?', 1, 'CHECKBOX', 'MEALS', 'Y', 'Y'), (5000, 6, 'HOTEL', 'GEN', 'Hotel?', 3, 'RADIO', 'SIZES', 'N', 'Y')");   // 5000: another product
            foreach (var s in new[] { "MEALS VEG Vegetarian", "MEALS GF Gluten-free", "MEALS FISH Fish", "SIZES M Medium", "SIZES L Large" })
                Data.SubCode("MTG", "Q", s.Split(' ')[0], s.Split(' ')[1], s.Split(' ')[2]);
            // Several answers to a checkbox question are passed as space-separated codes.
            Assert.True(EB.AddAdditionalOrderInfo("M1", 0, 7, "Meals?", 1, "MEAL", "", "VEG GF", "", 500, null));
            Assert.True(EB.AddAdditionalOrderInfo("M1", 0, 8, "Shirt size?", 2, "SHIRT", "L", "Large", "", 500, null));

            var infos = EB.GetAdditionalOrderInfo("500", "M1", 0);
            // Questions come in sort order: Meals (1), then Shirt size (2).
            Assert.Equal(new[] { "Meals?", "Shirt size?" }, infos.Select(i => i.OptionDescription));
            // OptionCode holds the description of the question's category code, not the code.
            Assert.Equal("General", infos[0].OptionCode);
            Assert.Equal(new[] { "VEG", "GF" }, infos[0].AdditionalSubCodes.Where(o => o.Selected).Select(o => o.OptionCode));
            Assert.Equal(new[] { "L" }, infos[1].AdditionalSubCodes.Where(o => o.Selected).Select(o => o.OptionCode));

            EB.UpdateOrderNoToAdditionlInfo("M1", "0", "R1");
            Assert.True(EB.AddAdditionalOrderInfo("M1", 0, 9, "Badge note?", 3, "NOTE", "", "Hi", "", 500, null));
            EB.UpdateOrderNoToAdditionlInfo("M1", "0", "R2");   // the answers of no order yet only
            var answers = Data.Collection<IApplicationQuestionAnswers>("ApplicationQuestionAnswers");
            answers.Fill();
            // MEAL and SHIRT were linked to R1 before NOTE was added, so only NOTE goes to R2.
            Assert.Equal(new[] { "MEAL:R1", "SHIRT:R1", "NOTE:R2" }, answers.Cast<IApplicationQuestionAnswer>().Select(x => x.ApplicationQuestionCode + ":" + x.OrderNumber));
            Assert.True(EB.RemoveAdditionalOrderInfo("M1", 0, "SHIRT", "L"));
            // Removing the only answer to a question leaves it unanswered.
            Assert.False(EB.GetAdditionalOrderInfo("500", "M1", 0)[1].IsAnswered);
            Data.Sql("INSERT INTO APP_PRODUCT_QUESTION VALUES (500, 10, 'DIET', 'GEN', 'Allergies?', NULL, 'TEXT_BOX', '', 'N', 'Y')");   // no sort order
            // A question with no sort order comes before those with one.
            Assert.Equal("Allergies?", EB.GetAdditionalOrderInfo("500", "M1", 0)[0].OptionDescription);
        }

        [Fact]
        public void OrderReviewPutsTheRegistrationInTheCartThenUpdatesTheOrderAndReadsItBack()
        {
            Host.Begin();
            Meeting();
            var user = new UserInfo { MasterCustomerId = "M1", FirstName = "Mia", LabelName = "Mia Moss" };
            var users = new List<UserInfo> { user };
            var meeting = EB.GetProducts(500, users, false).Single();
            meeting.SubProducts.RemoveAt(0);   // the workshop only
            user.Products = new List<ProductInfo> { new ProductInfo { ProductId = 502 }, meeting };   // a product without sessions first
            Assert.Equal("Success", EB.GetReviewInfo("500", users, false).Message);
            var cart = VendorStore.Get("WebShoppingCartItems").Cast<IWebShoppingCartItem>().ToList();
            // The cart rows are the product without sessions, the meeting, then its workshop. The
            // workshop row points at the meeting's row.
            Assert.Equal(new long[] { 502, 500, 501 }, cart.Select(c => c.ProductId));
            Assert.Equal(new[] { 0, 0, cart[1].WebShoppingCartItemId }, cart.Select(c => c.RelatedWebShoppingCartItemId));
            Assert.Equal(new[] { 0m, 400m, 50m }, cart.Select(c => c.Amount));   // the opening session is free
            Assert.Equal(new[] { "Mia Moss" }, cart[1].ShoppingCartBadges.Cast<IWebShoppingCartBadge>().Select(b => b.FullName));
            // 400 + 50 + 0 = 450.
            Assert.Equal(450m, EB.APIGetOrderSummary("").TotalAmountDue);   // the order made from those rows

            Order("R1", "M1", 500, 501);
            user.OrderNo = "R1";
            meeting.SubProducts.Add(new SubProductsInfo { ProductId = 502 });
            user.Products = new List<ProductInfo> { meeting };
            var review = EB.GetReviewInfo_Working_ForCreateFlow("500", users, false);
            Assert.Equal("R1", cart[0].OrderNumber);   // the opening session now goes with the order
            var product = review.Users.Single().Products.Single();
            // The meeting is priced at the list rate of 400, since M1 has no membership here.
            Assert.Equal((500L, 400m), (product.ProductId, product.Price));
            Assert.Equal(new long[] { 501 }, product.SubProducts.Select(s => s.ProductId));
            // 400 for the meeting + 50 for the workshop; the opening session is free.
            Assert.Equal(450m, review.Total);
            user.Products = new List<ProductInfo> { new ProductInfo { ProductId = 502 }, meeting };   // a product without sessions, then the meeting with its sessions
            Assert.Equal("Success", EB.GetReviewInfo("500", users, false).Message);
            user.Products = new List<ProductInfo>();   // nothing left to update the order with: the update fails
            review = EB.GetReviewInfo_Working_ForCreateFlow("500", users, false);
            Assert.Null(review.Users);
            Assert.False(string.IsNullOrEmpty(review.Message));
        }

        [Fact]
        public void AnOrderUpdatedTheOldWayAddsNewSessionsToTheCartAndDropsTheOnesLeftOut()
        {
            Host.Begin();
            Meeting();
            Order("R1", "M1", 500, 501);
            EAP.AddToWebShoppingCart(500, 0, "M1", "M1", "R1", 1);   // the meeting is in the cart already
            var meeting = new OrderEntryParameters { MasterCustomerId = "M1", ProductId = 500, RateStructure = "LIST", RateCode = "STD", SubProducts = new List<SubProductOrderEntryParameters> { new SubProductOrderEntryParameters { ProductId = 502 } } };
            Assert.True(EAP.APIUpdateOrder_Old("R1", new List<OrderEntryParameters> { meeting }).Status);
            var cart = VendorStore.Get("WebShoppingCartItems").Cast<IWebShoppingCartItem>().ToList();
            // The added session is put in the cart against the meeting's cart row.
            Assert.Equal(new[] { "500:0", "502:" + cart[0].WebShoppingCartItemId }, cart.Select(c => c.ProductId + ":" + c.RelatedWebShoppingCartItemId));
            meeting.SubProducts = null;   // no sessions now
            Assert.True(EAP.APIUpdateOrder_Old("R1", new List<OrderEntryParameters> { meeting }).Status);
            // With no sessions given, the workshop line is dropped from the order.
            Assert.Equal(new long[] { 500 }, VendorStore.Get("OrderMasters").Cast<IOrderMaster>().Single().Details.Cast<IOrderDetail>().Select(d => d.ProductId));
        }

        [Fact]
        public void PaymentByCardOrPurchaseOrderConfirmsTheRegistrationAndMailsIt()
        {
            var session = Host.Begin();
            Meeting();
            // Only the types flagged as credit card receipts are offered as cards.
            var batch = Receipts(("VISA", "Visa", true), ("CHK", "Check", false));
            Code("ORD", "MARKET", "SPRING");
            Order("R1", "M1", 500, 501);
            Assert.Equal(450m, EB.APIGetOrderSummary("R1").TotalAmountDue);   // the review reads the order into the session
            // SPRING exists as an ORD MARKET code; NOPE does not.
            Assert.True(EB.ApplyPromoCode("SPRING").Status);
            Assert.False(EB.ApplyPromoCode("NOPE").Status);
            string error = null;
            Assert.Equal(new[] { "VISA" }, EB.GetCCTypes(ref error).Select(c => c.ReceiptCode));
            Assert.Equal(new[] { "Visa", "CHK" }, new[] { EB.GetCreditCardDescription("visa"), EB.GetCreditCardDescription("CHK") });   // a code not among the cards stays as is

            Assert.Equal("Card does not authorize.", Card().Message);
            VendorProxy.ApproveCards = true;
            var paid = Card();
            // 400 + 50 is paid in full, leaving nothing due.
            Assert.Equal(new object[] { "R1", "Visa", 450m, 0m, "Annual Meeting", Start.ToString("M/d/yyyy") }, new object[] { paid.OrderNo, paid.CreditCard, paid.TotalPaid, paid.TotalDue, paid.EventName, paid.EventDate });

            // This clears the order held in the session so the next summary loads R2.
            session.Remove("OrderMasters");
            Order("R2", "M1", 500);
            EB.APIGetOrderSummary("R2");
            // With no card details, the purchase order number is stored and the 400 stays due.
            var billed = EB.SavePayment(false, null, null, null, null, null, null, null, null, null, null, null, null, "PO-77");
            Assert.Equal(new object[] { "R2", "PURCHASE ORDER", 400m }, new object[] { billed.OrderNo, billed.CreditCard, billed.TotalDue });
            Assert.Equal("PO-77", VendorStore.Get("OrderMasters").Cast<IOrderMaster>().Single(o => o.OrderNumber == "R2").PONumber);

            session.Remove("OrderMasters");
            Order("R3", "M1", 502);
            EB.APIGetOrderSummary("R3");
            // R3 holds only the free opening session, so nothing is due.
            var free = EB.ZeroBalance(new UserInfo { OrderNo = "R3" });
            Assert.Equal(("R3", "Opening"), (free.OrderNo, free.EventName));

            string mail = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail");
            // Earlier runs' mail is cleared so exactly one file is found below.
            if (System.IO.Directory.Exists(mail)) System.IO.Directory.Delete(mail, true);
            Assert.True(EB.Send("R1", "mia@example.org").Status);
            string sent = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(mail).Single());
            Assert.Contains("To: mia@example.org", sent);
            Assert.Contains("R1", sent);

            session.Remove("OrderMasters");
            Order("R4", "M1", 500);
            EB.APIGetOrderSummary("R4");
            ((IOrderMasters)session["OrderMasters"])[0].AddProduct(999);   // a line that cannot be ordered
            // Authorizations are counted through a wrapper, and the handler is put back in
            // finally.
            int authorizations = 0;
            var authorize = VendorProxy.Handlers["AuthorizeCreditCard"];
            VendorProxy.Handlers["AuthorizeCreditCard"] = (p, a) => { authorizations++; return authorize(p, a); };
            try { Assert.Contains("Product 999 cannot be ordered", Card().Message); }
            finally { VendorProxy.Handlers["AuthorizeCreditCard"] = authorize; }
            Assert.Equal(0, authorizations);   // no hold on the card for an order that is not saved

            VendorProxy.Of(batch).AddIssue("BatchClosed", "The batch is closed.");
            Assert.Null(EB.GetCCTypes(ref error));
            // Each issue message ends in <br/>, and the card list is null.
            Assert.Equal("The batch is closed.<br/>", error);
        }

        [Fact]
        public void ANewRegistrationIsReviewedAsOneOrderAndPaid()
        {
            Host.Begin();
            Meeting();
            Receipts(("VISA", "Visa", true));
            var users = new List<UserInfo> { new UserInfo { MasterCustomerId = "M1", LabelName = "Mia Moss" } };
            users[0].Products = EB.GetProducts(500, users, false);
            var review = EB.GetReviewInfo_Working_ForCreateFlow("500", users, false);
            // Both sessions are kept with the meeting, the opening before the workshop.
            Assert.Equal(new long[] { 502, 501 }, review.Users.Single().Products.Single().SubProducts.Select(p => p.ProductId));
            // 400 + 0 + 50.
            Assert.Equal(450m, review.Total);
            VendorProxy.ApproveCards = true;
            var paid = Card();
            Assert.Equal(new object[] { 450m, 0m }, new object[] { paid.TotalPaid, paid.TotalDue });
            // The review and the payment make one order, and it is the one paid.
            Assert.Equal(paid.OrderNo, VendorStore.Get("OrderMasters").Cast<IOrderMaster>().Single().OrderNumber);
        }

        static ConfirmationInfo Card() => EB.SavePayment(false, "VISA", "4111111111111111", "2030", "7", "123", "Mia Moss", "1 Main St", "", "Austin", "TX", "78701", "USA", null);

        // ---- data: a meeting AN30 (500) with two sessions, list and member rates, a member

        static void Meeting()
        {
            Product(500, "AN30", "AN30", "Annual Meeting", Start, p => p.WebControl.WebLongText.Text = "Three days of talks");
            Product(501, "AN30-W", "AN30", "Workshop", Start.AddHours(3), p => p.WebControl.WebShortText.Text = "Hands-on", "Dr. Ada Lane", "Bo Reyes");
            Product(502, "AN30-O", "AN30", "Opening", Start.AddHours(1));
            Structure("LIST", false);
            Structure("MEMBER", true);
            Rate(500, "LIST", 400m, 2);
            Rate(500, "MEMBER", 300m, 2);
            Rate(501, "LIST", 50m, 0);
            Rate(501, "MEMBER", 40m, 0);
            Rate(502, "LIST", 0m, 0);
        }

        /// <summary>
        /// A product is a master when its code equals its parent. It is active, available since
        /// 2020, and on sale since yesterday. Speakers become related customers. The set action
        /// runs before Save, so its changes are stored.
        /// </summary>
        static IProduct Product(long id, string code, string parent, string name, DateTime start, Action<IProduct> set = null, params string[] speakers)
        {
            var products = Data.Collection<IProducts>("Products");
            var p = (IProduct)products.AddNew();
            p.ProductId = id; p.ProductCode = code; p.ParentProduct = parent; p.LongName = name; p.ShortName = code;
            p.SubsystemString = "MTG"; p.MasterProductFlag = code == parent; p.ProductTypeCodeString = "MEETING";
            // IProduct has no status member, so the status goes into the proxy's bag.
            VendorProxy.Of(p)["ProductStatusCode"] = "A"; p.AvailableDate = new DateTime(2020, 1, 1);
            p.MeetingStartDate = p.MeetingProduct.StartDate = start; p.MeetingProduct.EndDate = start.AddHours(2);
            p.MeetingProduct.FacilityLabelName = "Hall A"; p.MeetingProduct.Capacity = 100;
            p.WebControl.EcommerceFlag = true; p.WebControl.EcommerceBeginDate = DateTime.Today.AddDays(-1);
            foreach (string speaker in speakers)
            {
                var c = (IProductRelatedCustomer)p.RelatedCustomers.AddNew();
                c.CusrelationCodeString = "Speaker"; c.LabelName = speaker;
            }
            set?.Invoke(p);
            products.Save();
            return p;
        }

        static void Structure(string name, bool member)
        {
            var structures = Data.Collection<IRateStructures>("RateStructures");
            var s = (IRateStructure)structures.AddNew();
            // LIST is the default structure; MEMBER gives member prices.
            s.RateStructure = name; s.DefaultStructureFlag = !member; s.MemberPriceFlag = member;
            structures.Save();
        }

        static void Rate(long productId, string structure, decimal amount, int maxBadges)
        {
            var rates = Data.Collection<IProductRateCodes>("ProductRateCodes");
            var r = (IProductRateCode)rates.AddNew();
            // IProductRateCode has no product id or e-commerce flag, so both go through the bag.
            VendorProxy.Of(r)["ProductId"] = productId; VendorProxy.Of(r)["EcommerceFlag"] = true;
            r.RateStructureString = structure; r.RateCodeString = "STD"; r.DefaultRateFlag = true; r.MaxBadges = maxBadges;
            var price = (IProductPricing)r.PricingList.AddNew();
            // The currency is set by its code string through the bag, since IProductPricing only
            // has an ICode.
            VendorProxy.Of(price)["CurrencyCodeString"] = "USD"; price.IsActive = true; price.Price = amount;
            rates.Save();
        }

        static void Member(string mcid)
        {
            var memberships = Data.Collection<IOrderMembershipInfoViewList>("OrderMembershipInfoViewList");
            var m = (IOrderMembershipInfoView)memberships.AddNew();
            VendorProxy.Of(m)["ShipMasterCustomerId"] = mcid; VendorProxy.Of(m)["ShipSubCustomerId"] = 0;
            // The grace date lies 30 days ahead.
            m.GraceDate = DateTime.Today.AddDays(30);
            memberships.Save();
        }

        static void Customer(string mcid, string first, string last, string email)
        {
            var customers = Data.Collection<TIMSS.API.CustomerInfo.ICustomers>("Customers");
            var c = (TIMSS.API.CustomerInfo.ICustomer)customers.AddNew();
            c.MasterCustomerId = mcid; c.FirstName = first; c.LastName = last; c.LabelName = first + " " + last;
            c.PrimaryEmailAddress = email; c.CustomerStatusCodeString = "ACTIVE"; c.CustomerClassCodeString = "INDIV";
            customers.Save();
        }

        static IOrderDetail Line(string order, int line, long productId, string code)
        {
            var details = Data.Collection<IOrderDetails>("OrderDetails");
            var d = details.AddNew();
            d.OrderNumber = order; d.OrderLineNumber = line; d.RelatedLineNumber = 1; d.ProductId = productId;
            d.ProductCode = code; d.ParentProduct = "AN30"; d.ShipMasterCustomerId = "M1"; d.LineStatusCodeString = "A";
            details.Save();
            return d;
        }

        static IOrderMasters Order(string number, string mcid, long product, params long[] sessions)
        {
            var orders = Data.Collection<IOrderMasters>("OrderMasters");
            var order = orders.CreateNewOrder(mcid, 0);
            order.OrderNumber = number;
            order.AddProduct(product);
            foreach (long session in sessions) order.AddSubProduct(session, 1);
            orders.Save();
            return orders;
        }

        static TIMSS.API.AccountingInfo.IARBatch Receipts(params (string code, string description, bool card)[] types)
        {
            var units = Data.Collection<IApplicationOrganizationUnits>("ApplicationOrganizationUnits");
            var unit = (IApplicationOrganizationUnit)units.AddNew();
            // The organization and the unit are both ATA.
            VendorProxy.Of(unit)["OrganizationId"] = VendorProxy.Of(unit)["OrganizationUnitId"] = "ATA";
            units.Save();
            var batches = unit.SetCurrentECommerceBatch();
            foreach (var t in types)
            {
                Data.AppCode("FAR", "RECEIPT_TYPE", t.code, t.description);
                var d = (TIMSS.API.AccountingInfo.IARBatchDetail)batches[0].Details.AddNew();
                d.CurrencyCodeString = "USD"; VendorProxy.Of(d)["ReceiptTypeCodeString"] = t.code;
                // This flag decides which receipt types GetCCTypes lists.
                d.ReceiptTypeInfo.WebDescription = t.description; d.ReceiptTypeInfo.CreditCardReceiptFlag = t.card;
            }
            batches.Save();
            return (TIMSS.API.AccountingInfo.IARBatch)VendorStore.Get("FinancialBatches").Single();
        }

        static void Code(string subsystem, string type, string code, string instruction = null, string option1 = null, string description = null)
        {
            var codes = Data.Collection<IApplicationCodes>("ApplicationCodes");
            var c = (IApplicationCode)codes.AddNew();
            // The description defaults to the code.
            c.SubsystemString = subsystem; c.Type = type; c.Code = code; c.Description = description ?? code; c.ActiveFlag = true; c.AvailableToWebFlag = true;
            c.UserInstruction = instruction; c.Option1 = option1;
            codes.Save();
        }

        static string Setting(string name) => System.Configuration.ConfigurationManager.AppSettings[name];

    }
}
