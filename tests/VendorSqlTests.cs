using System.Collections.Generic;
using System.Linq;
using EVROLIN.Data;
using Stubs;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using VendorStandIn;
using Xunit;
using EAP = EVROLIN.Data.AppProvider;

namespace Tests
{
    /// <summary>Jobs whose SQL goes through the vendor API to the vendor database (SQLite stand-in).</summary>
    public class VendorSqlTests
    {
        [Fact]
        public void ChildCareApplicationsAreReadBackForTheMeetingAndTheApplicant()
        {
            Host.Begin();
            Assert.True(EAP.AddChildCareInfo(new ChildCareData { MasterCustomerId = "C1", ProductCode = "MTG26", Employer = "Acme", Career = "Faculty", NoOfChildren = 1, Cost = 80m, Needs = "none" }));
            EAP.AddChildCareInfo(new ChildCareData { MasterCustomerId = "C2", ProductCode = "MTG26", Employer = "Beta", Career = "Student", NoOfChildren = 3, Cost = 200m, Needs = "" });
            EAP.AddChildCareInfo(new ChildCareData { MasterCustomerId = "C1", ProductCode = "MTG26", Employer = "O'Hare U", Career = "Faculty", NoOfChildren = 2, Cost = 150.5m, Needs = "Nut allergy" });
            // Every application for the meeting comes back, both of C1's rows included, in the
            // order they were added.
            Assert.Equal(new[] { "C1", "C2", "C1" }, EAP.GetChildCareInfo("MTG26").Rows.Cast<System.Data.DataRow>().Select(r => (string)r["MASTER_CUSTOMER_ID"]));
            // A meeting with no applications gives null rather than an empty table.
            Assert.Null(EAP.GetChildCareInfo("MTG27"));
            // Single asserts that exactly one row comes back for C1, and the checks below show it
            // carries the values of the later application.
            var mine = EAP.GetChildCareInfoForUser("MTG26", "C1").Rows.Cast<System.Data.DataRow>().Single();
            // Convert is used so the check does not depend on the numeric type the column holds.
            Assert.Equal(2, System.Convert.ToInt32(mine["NUMBER_OF_CHILDREN"]));
            Assert.Equal(150.5m, System.Convert.ToDecimal(mine["ESTIMATED_COST"]));
            // The apostrophe in the affiliation survives the round trip.
            Assert.Equal("O'Hare U", mine["AFFILIATION"]);
            Assert.Equal("Nut allergy", mine["DESCRIPTION"]);
            // An applicant with nothing on file also gives null.
            Assert.Null(EAP.GetChildCareInfoForUser("MTG26", "C3"));
        }
        [Fact]
        public void MemberDirectoryFindsCurrentMembersByNameAndBusinessFocus()
        {
            Host.Begin();
            Member("1001", "Acme Freight", "Freight Services", "Trucking", "acme.example");
            Member("1002", "Acme Tools", "Equipment", "Tools");
            Member("1003", "Beta Freight", "Freight Services", "Rail");
            // Line status C is not current, so 1004 is missing from every listing below.
            Member("1004", "Acme Freight West", "Freight Services", "Trucking", line: "C");
            Data.AppCode("CUS", "DEMOGRAPHIC", "FOCUS", "Freight Services", option1: "DIR");
            Data.SubCode("CUS", "DEMOGRAPHIC", "FOCUS", "TRUCK", "Trucking");
            Data.SubCode("CUS", "DEMOGRAPHIC", "FOCUS", "RAIL", "Rail");
            var focus = Data.Collection<ICustomerDemographics>("CustomerDemographics");
            foreach (var f in new[] { "1001 TRUCK", "1003 RAIL" })
            {
                var d = focus.AddNew();
                // The demographic code is set through VendorProxy by property name.
                d.MasterCustomerId = f.Split(' ')[0]; VendorProxy.Of(d)["DemographicCodeString"] = "FOCUS"; d.DemographicSubcodeString = f.Split(' ')[1];
            }
            focus.Save();
            var memberships = Data.Collection<IOrderMembershipInfoViewList>("OrderMembershipInfoViewList");
            // E1 gets a current ATA membership and an expired TMC one from 2001.
            foreach (var m in new[] { (1L, "ATA", System.DateTime.Parse(YearStart), System.DateTime.Parse(YearEnd)), (2L, "TMC", new System.DateTime(2001, 1, 1), new System.DateTime(2001, 12, 31)) })
            {
                var v = (IOrderMembershipInfoView)memberships.AddNew();
                VendorProxy.Of(v)["ShipMasterCustomerId"] = "E1"; VendorProxy.Of(v)["ShipSubCustomerId"] = 0;
                v.ProductId = m.Item1; v.ParentProduct = m.Item2; v.LineStatusCode = "A"; v.CycleBeginDate = m.Item3; v.CycleEndDate = m.Item4;
            }
            memberships.Save();
            Data.Sql("INSERT INTO VW_ATA_User_Mbr_IMS_Directory_Movers VALUES ('E1', '1001', 'Acme Freight')");
            // Only the current-cycle membership is reported.
            Assert.Equal("ATA", EAP.GetParentProduct("E1").Single()["PARENT_PRODUCT"]);
            Assert.Equal("1001", EAP.IsUserMOVMember("E1").Single()["AgentMCID"]);

            var category = EAP.GetBusinessFocusCats().Single();
            Assert.Equal("Freight Services", category["BUSINESS_FOCUS_CATEGORY"]);
            var subcategories = EAP.GetBusinessFocusSubCats((string)category["CODE"]);
            // Subcategories come back sorted by name.
            Assert.Equal(new[] { "Rail", "Trucking" }, subcategories.Select(r => r["BUSINESS_FOCUS_SUBCATEGORY"]));
            // 1002 fails the category filter and 1004 fails the line status, which leaves 1001.
            var found = EAP.SearchMembers("acme", "Freight Services", "Trucking").Single();
            Assert.Equal("1001", found["CUSTOMER"]);
            // The exact anchor text is asserted, unquoted attributes included.
            Assert.Equal("<a href= http://acme.example target=_blank>acme.example</a>", found["CompanyWeb"]);
            // The category filter ignores case, and the names come back sorted.
            Assert.Equal(new[] { "Acme Freight", "Beta Freight" }, Names(EAP.SearchMembers(null, "freight services", null)));
            Assert.Equal(new[] { "Beta Freight" }, Names(EAP.SearchMembersByLetter("b")));
            Assert.Equal(new[] { "Acme Freight", "Acme Tools", "Beta Freight" }, Names(EAP.GetAllMembers()));
            var member = EAP.GetMember(1001).Single();
            // The exact spacing of the composed fields is asserted, a leading space on the
            // category and a trailing one on the address.
            Assert.Equal(" Freight Services", member["BUSINESS_FOCUS_CATEGORY"]);
            Assert.Equal("1 Main St ", member["FULL_ADDR"]);
        }

        [Fact]
        public void CompanyAndCouncilDirectoriesFilterByNameParentStateAndLetter()
        {
            Host.Begin();
            Mover("A1", "Mover One", "P1", "Parent Co", "TX", "75001");
            Mover("A2", "Mover Two", "P1", "Parent Co", "OK", "73001");
            Mover("A3", "Movers Inc", "Independ", "Independent", "TX", "75002");
            // A4 has no parent id but carries the parent name Independent.
            Mover("A4", "Mover Solo", null, "Independent", "KS", "66002");
            Mover("A5", "Haulers", "P2", "Other Co", "TX", "75003");
            var states = Data.Collection<IApplicationStates>("ApplicationStates");
            foreach (var s in new[] { "USA TX Texas", "CAN ON Ontario" })
            {
                var row = (IApplicationState)states.AddNew();
                row.CountryCode = s.Split(' ')[0]; row.StateCode = s.Split(' ')[1]; row.StateDescription = s.Split(' ')[2];
            }
            states.Save();
            var parent = (string)EAP.GetMOSParentCompanies().First(r => (string)r["ParentName"] == "Parent Co")["ParentMCID"];
            // Only TX both has movers and a state row, so exactly one state comes back; ON has no
            // movers, and OK and KS have no state rows.
            var state = (string)EAP.GetMOSCompanyStates().Single()["STATE_CODE"];
            // A2 shares the parent but is in OK, so only A1 remains.
            Assert.Equal(new[] { "Mover One" }, EAP.SearchMOSMembers("mover", parent, state).Select(r => r["AgentName"]));
            // The Independ filter also picks up A4, whose parent id is null. The order follows the
            // ids A3, A4 rather than the names.
            Assert.Equal(new[] { "Movers Inc", "Mover Solo" }, EAP.SearchMOSMembers(null, "Independ", null).Select(r => r["AgentName"]));
            // An empty parent means no parent filter. The zip filter matches part of 75002, and
            // A1's 75001 fails it.
            Assert.Equal(new[] { "Movers Inc" }, EAP.SearchProMoverMembers("mover", "", "TX", "5002").Select(r => r["AgentName"]));
            Assert.Equal(new[] { "A1", "A2", "A3", "A4", "A5" }, EAP.GetAllMOSMembers().Select(r => r["AgentMCID"]));
            // Gives each directory a distinct text per mover, so the tests below can tell which
            // source COMMENTS came from.
            Data.Sql("UPDATE VW_ATA_User_Mbr_Directory_MOV SET Prd_Description = 'Moving ' || AgentMCID; UPDATE VW_ATA_User_Directory_PROMOVER_Sub SET Long_Name = 'Pro ' || AgentMCID");
            Data.Sql("INSERT INTO CUS_BIOGRAPHY VALUES ('A1', 'Since 1950'), ('A1', 'Family owned')");
            Data.Sql("INSERT INTO [View_ATA_PKG_ADDR_PFE V2] (CUS_ADDRESS_ID, MASTER_CUSTOMER_ID, FACEBOOK) VALUES (1, 'A1', 'fb/moverone')");
            var details = EAP.GetMOSMemberDetails("A1").Single();
            Assert.Equal(("Mover One", "fb/moverone"), (details["AgentName"], details["FACEBOOK"]));
            // When biography rows exist, COMMENTS comes from one of them. Which one is not fixed,
            // so either is accepted.
            Assert.Contains(details["COMMENTS"], new[] { "Since 1950", "Family owned" });
            // A2 has no biography, so the MOS description is used.
            Assert.Equal("Moving A2", EAP.GetMOSMemberDetails("A2").Single()["COMMENTS"]);
            Assert.Equal("Pro A2", EAP.GetProMoverMemberDetails("A2").Single()["COMMENTS"]);
            // An unknown mover gives an empty list, not null.
            Assert.Empty(EAP.GetMOSMemberDetails("A9"));
            Data.Sql("INSERT INTO VIew_ATA_subscription_boc3 VALUES ('A1', 'Mover One'), ('A5', 'Haulers')");
            // A5 has two addresses, and the one with priority 0 supplies the company name, so Zed
            // never appears.
            foreach (var a in new[] { ("A1", 11L, "Dallas", 0, "Mover One LLC"), ("A5", 15L, "Tulsa", 0, "Haulers Ltd"), ("A5", 16L, "Waco", 1, "Zed") })
            {
                var addresses = Data.Collection<ICustomerAddresses>("CustomerAddresses");
                var address = addresses.AddNew();
                VendorProxy.Of(address)["MasterCustomerId"] = a.Item1; address.CustomerAddressId = a.Item2; address.City = a.Item3;
                // Details is reached through VendorProxy to add a detail row under the address.
                var detail = (ICustomerAddressDetail)VendorProxy.Of(address.Details).AddNew();
                detail.CustomerAddressId = a.Item2; detail.PrioritySeq = a.Item4; detail.CompanyName = a.Item5;
                addresses.Save();
            }
            // BOC3 members are sorted by company name.
            Assert.Equal(new[] { "Haulers Ltd", "Mover One LLC" }, EAP.GetAllBOC3Members().Select(r => r["CNAME"]));

            Councillor("S1", "Ann", "Smith", "SMC");
            Councillor("S2", "Bob", "Stone", "SMC");
            Councillor("S3", "Cy", "Jones", "SMC");
            Councillor("T1", "Dee", "Sands", "TMC");
            // Status C keeps S4 out, even though Swan starts with S.
            Councillor("S4", "Eve", "Swan", "SMC", status: "C");
            var council = EAP.GetCouncilMembers("SMC", new Dictionary<string, object> { { "Letter", "S" } });
            // The letter S drops Jones, T1 belongs to another council, and the rest are sorted by
            // last name.
            Assert.Equal(new[] { "Smith", "Stone" }, council.Select(r => r["LastName"]));
            Assert.Equal("Stone", EAP.GetCouncilMember("SMC", "S2").Single()["LastName"]);
            var products = Data.Collection<IProducts>("Products");
            // Each entry gives the id, the parent product, the ValidFlag, Level1 and an optional
            // Level2.
            foreach (var p in new[] { "1 TMC Y OO A", "2 TMC Y OO B", "3 TMC N SE", "4 SMC Y SP", "5 TMC Y GOLD", "6 TMC Y FLEET", "7 TMC Y TECH" })
            {
                var v = p.Split(' ');
                var product = (IProduct)products.AddNew();
                product.ProductId = long.Parse(v[0]); product.ParentProduct = v[1]; VendorProxy.Of(product)["ValidFlag"] = v[2];
                product.MembershipProduct.Level1 = v[3]; product.MembershipProduct.Level2 = v.Length > 4 ? v[4] : null;
            }
            products.Save();
            // The TMC products that are valid give the distinct Level1 codes, with OO listed once.
            // SE is invalid and SP belongs to SMC. No descriptions are seeded, so the expected
            // texts come from the query itself, with GOLD keeping its code. The test sorts the
            // rows because their order is not asserted.
            Assert.Equal(new[] { "FLEET Fleet", "GOLD GOLD", "OO Owner Operator", "TECH Technician" }, EAP.GetCouncilLevels1().Select(r => r["LEVEL1"] + " " + r["LEVEL1_DESCR"]).OrderBy(x => x));
        }

        [Fact]
        public void BlankSearchFiltersListEveryoneAndQuotesStayInsideTheLiterals()
        {
            Host.Begin();
            Member("1001", "O'Brien Hauling", "Freight Services", "Trucking");
            Member("1002", "Acme Tools", "Equipment", "Tools");
            // A blank, an empty or a null filter each means no filter, so both members come back
            // sorted.
            Assert.Equal(new[] { "Acme Tools", "O'Brien Hauling" }, Names(EAP.SearchMembers(" ", null, "")));
            // The apostrophe stays inside the literal, and the match ignores case.
            Assert.Equal(new[] { "O'Brien Hauling" }, Names(EAP.SearchMembers("o'brien", null, null)));
            // The subcategory matches on part of its text.
            Assert.Equal(new[] { "O'Brien Hauling" }, Names(EAP.SearchMembers(null, null, "truck")));
            Assert.Equal(2, EAP.SearchMembersByLetter(" ").Count);
            // The letter filter accepts a prefix of two characters, apostrophe included.
            Assert.Equal(new[] { "O'Brien Hauling" }, Names(EAP.SearchMembersByLetter("O'")));
            Mover("A1", "O'Neil Moving", "P1", "Parent Co", "TX", "75001");
            Mover("A2", "Haulers", "P'2", "Other Co", "OK", "73001");
            Assert.Equal(2, EAP.SearchMOSMembers("", "", null).Count);
            Assert.Equal("A1", EAP.SearchMOSMembers("o'neil", null, "TX").Single()["AgentMCID"]);
            Assert.Equal("A2", EAP.SearchMOSMembers(null, "P'2", "").Single()["AgentMCID"]);
            Assert.Equal("A1", EAP.SearchMOSMembersByLetter("O'").Single()["AgentMCID"]);
        }

        [Fact]
        public void CouncilFiltersCombineAndAnUnknownCouncilListsTheTmcMembers()
        {
            Host.Begin();
            Councillor("T1", "Ann", "O'Hara", "TMC", company: "O'Hare Freight", state: "TX", level1: "OO");
            Councillor("T2", "Bob", "Baker", "TMC", company: "Hare Lines", state: "OK", level1: "OO");
            Councillor("T3", "Cy", "Cole", "TMC", company: null, state: "TX", level1: "FLEET");
            Councillor("S1", "Dee", "Dunn", "SMC");
            // An unknown council lists the TMC members sorted by last name, and S1 of SMC is left
            // out. Null filters are accepted.
            Assert.Equal(new[] { "Baker", "Cole", "O'Hara" }, EAP.GetCouncilMembers("XYZ", null).Select(r => r["LastName"]));
            var filters = new Dictionary<string, object> { { "CompanyName", "hare" }, { "Level1", "OO" }, { "Region", "South" } };
            // The company name matches on part of its text and ignores case, Level1 OO drops T3,
            // and Region South drops neither TX nor OK.
            Assert.Equal(new[] { "Baker", "O'Hara" }, EAP.GetCouncilMembers("TMC", filters).Select(r => r["LastName"]));
            filters["State"] = "TX";
            filters["FirstName"] = "an";
            filters["Letter"] = "O'";
            // The state, the part of the first name and the letter O' together leave only T1.
            Assert.Equal("T1", EAP.GetCouncilMembers("TMC", filters).Single()["CustomerID"]);
            // A null company name comes back as an empty string.
            Assert.Equal("", EAP.GetCouncilMember("TMC", "T3").Single()["CompanyName"]);
            // S1 is not a TMC member, so the result is empty.
            Assert.Empty(EAP.GetCouncilMember("TMC", "S1"));
        }

        /// <summary>
        /// The current year's bounds are written as text, so seeded rows always fall in the cycle
        /// that is current when the tests run.
        /// </summary>
        static string YearStart => System.DateTime.Now.Year + "-01-01 00:00:00";
        static string YearEnd => System.DateTime.Now.Year + "-12-31 00:00:00";

        /// <summary>
        /// Projects the label column that the member searches return.
        /// </summary>
        static IEnumerable<object> Names(IEnumerable<System.Data.DataRow> rows) => rows.Select(r => r["Company_Label_Name"]);

        /// <summary>A member company of the current cycle, with its address and business focus.</summary>
        static void Member(string id, string name, string focus, string subfocus, string web = null, string line = "A")
        {
            // The parameters @p0 to @p4 are bound in order to the trailing arguments. Ship address
            // 1 joins the address row written next.
            Data.Sql("INSERT INTO View_ATA_MBR_LIST (SHIP_MASTER_CUSTOMER_ID, LABEL_NAME, SHIP_ADDRESS_ID, PARENT_PRODUCT, LINE_STATUS_CODE, ORDER_STATUS_CODE, LEVEL2, LEVEL3, CYCLE_BEGIN_DATE, CYCLE_END_DATE) "
                + "VALUES (@p0, @p1, 1, 'ATA', @p2, 'A', 'AL', 'REG', @p3, @p4)", id, name, line, YearStart, YearEnd);
            Data.Sql("INSERT INTO [View_ATA_PKG_ADDR_PFE V2] (CUS_ADDRESS_ID, MASTER_CUSTOMER_ID, ADDRESS_1, WEB) VALUES (1, @p0, '1 Main St', @p1)", id, web);
            Data.Sql("INSERT INTO View_ATA_NT_ALBusinessFocus_New VALUES (@p0, @p1, @p2)", id, focus, subfocus);
        }

        /// <summary>A company in the movers' and the ProMover directories.</summary>
        static void Mover(string id, string name, string parentId, string parent, string state, string zip)
        {
            // The same row goes into both directories, so the MOS and ProMover queries see the
            // same companies.
            foreach (var view in new[] { "VW_ATA_User_Mbr_Directory_MOV", "VW_ATA_User_Directory_PROMOVER_Sub" })
                Data.Sql("INSERT INTO " + view + " (AgentMCID, AgentName, ParentMCID, ParentName, State, POSTAL_CODE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", id, name, parentId, parent, state, zip);
        }

        /// <summary>A council member: a current-year membership order of the council's parent product.</summary>
        static void Councillor(string id, string first, string last, string council, string status = "A", string company = null, string state = "TX", string level1 = "FLEET")
        {
            // The order number is the id prefixed with O. Ship address 7 ties the order to the
            // address row below, which holds the state.
            Data.Sql("INSERT INTO View_ATA_PKG_ORDER (ORDER_NO, SHIP_MASTER_CUSTOMER_ID, SHIP_ADDRESS_ID, FIRST_NAME, LAST_NAME, COMPANY_NAME, SUBSYSTEM, PARENT_PRODUCT, ORDER_STATUS_CODE, LINE_STATUS_CODE, LEVEL1, CYCLE_BEGIN_DATE, CYCLE_END_DATE) "
                + "VALUES ('O' || @p0, @p0, 7, @p1, @p2, @p3, 'MBR', @p4, @p5, 'A', @p6, @p7, @p8)", id, first, last, company, council, status, level1, YearStart, YearEnd);
            Data.Sql("INSERT INTO [View_ATA_PKG_ADDR_PFE V2] (CUS_ADDRESS_ID, MASTER_CUSTOMER_ID, COMPANY_NAME, STATE) VALUES (7, @p0, @p1, @p2)", id, company, state);
        }
    }
}
