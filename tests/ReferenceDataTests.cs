/*
 * Checks the reference data that both layers read from the stored set-up: the shop's BAL and the
 * portal's EB. That data covers countries, states, address and phone forms, company lookup, code
 * and sub-code lists, and the log files. Each test first calls Host.Begin, seeds rows through the
 * static helpers at the end of the class, and then asserts what the layers return. Each helper
 * adds one row to a named collection and saves it at once. Several steps seed more rows after a
 * first read and then show that those rows are missing, so within a test the order of seeding and
 * reading matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.BO;
using Shopping.Data;
using Shopping.Data.DataObjects;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CustomerInfo;
using VendorStandIn;
using Xunit;
using BAL = App.BAL.BusinessLayer;
using EB = EVROLIN.Business.BusinessLayer;

namespace Tests
{
    public class ReferenceDataTests
    {
        [Fact]
        public void CountriesStatesAndAddressFormComeFromTheStoredSetUpInBothLayers()
        {
            Host.Begin();
            // Of the four countries only CAN and USA appear in the list checked below, sorted by
            // code; the [ALL] row with an empty phone code and the inactive XXX row are left out.
            Country("USA", "United States", "1"); Country("CAN", "Canada", "1"); Country("[ALL]", "All", ""); Country("XXX", "Closed", "", false);
            // This USR/ZIPREQUIRED4CC code exists only for USA, and the ZIPisRequired values
            // expected below are "True" for USA and "False" for CAN.
            Data.AppCode("USR", "ZIPREQUIRED4CC", "USA", "Zip");
            State("USA", "VA", "Virginia"); State("USA", "AL", "Alabama"); State("CAN", "ON", "Ontario");
            // The leading "*" in the street caption stays in the shop's AddressStructure but is
            // gone from the portal's caption.
            Structure("USA", "ADDRESS_1", "*Street", 40, true); Structure("USA", "CITY", "City", 30, false);
            Structure("USA", "STATE", "State", 2, true); Structure("USA", "COUNTRY_CODE", "Country code", 3, true);
            // ADDRESS_2 has its screen flag off, so the shop's ADDRESS2CAPTION comes back null.
            // The [ALL] row is what CAN gets, since CAN has no structure rows of its own.
            Structure("USA", "ADDRESS_2", "Hidden", 40, false, screen: false); Structure("[ALL]", "ADDRESS_1", "Line 1", 50, false);

            var countries = new BAL().GetCountries();
            Assert.Equal(new[] { "CAN", "USA" }, countries.Select(c => c.CountryCode));
            Assert.Equal(new[] { "False", "True" }, countries.Select(c => c.ZIPisRequired));
            // Only USA's states come back, ordered by description (Alabama before Virginia);
            // Ontario belongs to CAN and is filtered out.
            Assert.Equal(new[] { "Alabama", "Virginia" }, new EB().GetStates("USA").Select(s => s.StateDescription));

            // Each layer keeps what it read in the cache, and the other layer reads it from there.
            State("USA", "NY", "New York"); Country("MEX", "Mexico", "52");
            // NY was seeded after the portal's GetStates read USA, so the shop gets only AL and
            // VA.
            Assert.Equal(new[] { "AL", "VA" }, new BAL().GetStates("USA").Select(s => s.StateCode));
            // Two countries, not three: MEX was added after the shop's GetCountries had read the
            // list.
            Assert.Equal(2, EB.GetCountries().Count);
            // The shop's static GetCustomerAddressStructures returns a type that must be cast to
            // AddressStructure before its captions can be read.
            var shop = (AddressStructure)BAL.GetCustomerAddressStructures("USA");
            Assert.Equal("*Street", shop.ADDRESS1CAPTION);
            Assert.Null(shop.ADDRESS2CAPTION);
            var portal = EB.GetCustomerAddressStructures("USA");
            Assert.Equal("Street", portal.ADDRESS1CAPTION);
            // Each required flag becomes the string "required" or an empty string: street yes,
            // city no, state yes.
            Assert.Equal(new[] { "required", "", "required" }, new[] { portal.ADDRESS1REQUIRED, portal.CITYREQUIRED, portal.STATEREQUIRED });
            Assert.Equal(40, portal.ADDRESS1MAXLENGTH);
            // The country options mark the country the structure was asked for with "selected".
            Assert.Equal("selected", portal.COUNTRYOPTIONS.Single(o => o.VALUE == "USA").SELECTED);
            // The state options for USA come from the list read before NY was added, so NY is
            // absent here too.
            Assert.Equal(new[] { "AL", "VA" }, portal.STATEOPTIONS.Select(o => o.VALUE));
            // CAN has no rows of its own, so its caption comes from the [ALL] row.
            Assert.Equal("Line 1", EB.GetCustomerAddressStructures("CAN").ADDRESS1CAPTION);
        }

        [Fact]
        public void PhoneFormCompanyLookupAndShippingCountries()
        {
            Host.Begin();
            Country("USA", "United States", "1"); Country("GBR", "United Kingdom", "44");
            // Phone rows exist only for [ALL], and GBR falls back to them. The extension is not
            // available, so the extension caption expected below is null.
            Phone("[ALL]", "PHONE_AREA_CODE", 3, true); Phone("[ALL]", "PHONE_NUMBER", 7, true); Phone("[ALL]", "PHONE_EXTENSION", 5, false);
            var phone = EB.GetCustomerPhoneStructures("GBR");
            // The rows above carry no captions, yet the captions "City/Area Code" and "Phone
            // Number" come back, while the lengths 3 and 7 come from the stored rows.
            Assert.Equal(new object[] { "City/Area Code", 3, "Phone Number", 7, null }, new object[] { phone.PHONE_AREA_CODE, phone.PHONE_AREA_CODE_MAXLENGTH, phone.PHONE_NUMBER, phone.PHONE_NUMBER_MAXLENGTH, phone.PHONE_EXTENSION });
            // The selected option is the country asked for, and its PROPERTY holds that country's
            // phone code: 44 for GBR.
            var gbr = phone.COUNTRYOPTIONS.Single(o => o.SELECTED == "selected");
            Assert.Equal(new[] { "GBR", "44" }, new[] { gbr.VALUE, gbr.PROPERTY });

            // Only C1 has record type C, status ACTIVE and the search text in its label. C2 is
            // inactive, P1 is a person and C3 does not match, so C1 is the single company. The
            // lower-case search term still matches the capitalised label.
            Customer("C1", "C", "ACTIVE", "Acme Tools"); Customer("C2", "C", "INACTIVE", "Acme Old"); Customer("P1", "P", "ACTIVE", "Acme Person");
            Customer("C3", "C", "ACTIVE", "Globex");
            var companies = EB.GetCompany("acme");
            Assert.Equal("C1", companies.Single().companyMasterCustomerID);
            Assert.Equal("Acme Tools", companies.Single().CompanyName);

            // GBR is stored with web set to false, so only USA is returned as a shipping country.
            Data.AppCode("CUS", "SHIPPINGCOUNTRY", "USA", "United States"); Data.AppCode("CUS", "SHIPPINGCOUNTRY", "GBR", "United Kingdom", web: false);
            Assert.Equal("USA", EVROLIN.Data.AppProvider.GetShippingEligibleCountryCodes().Single().VALUE);
        }

        [Fact]
        public void PortalCodeListsAreSortedFilteredAndKeptPerList()
        {
            Host.Begin();
            Data.AppCode("CUS", "DEMOGRAPHIC", "SOCIETYMBR", "Societies"); Data.AppCode("CUS", "DEMOGRAPHIC", "BALLOT", "Ballot");
            // HIDDEN is not for web and is left out of the list checked below.
            Data.AppCode("CUS", "DEMOGRAPHIC", "HIDDEN", "Hidden", web: false);
            // By description "Ballot" sorts before "Societies", so SOCIETYMBR comes first only
            // because its DisplayOrder is lowered to -1.
            Codes(c => c.DisplayOrder = c.Code == "SOCIETYMBR" ? -1 : c.DisplayOrder);
            // The sub-codes are added in B, A order but come back sorted by description: Alpha,
            // then Beta.
            SubCode("SOCIETYMBR", "B", "Beta"); SubCode("SOCIETYMBR", "A", "Alpha"); SubCode("BALLOT", "Y", "Yes");
            Assert.Equal(new[] { "SOCIETYMBR", "BALLOT" }, EB.GetCodes("CUS", "DEMOGRAPHIC").Select(o => o.VALUE));
            Assert.Equal(new[] { "Alpha", "Beta" }, EB.GetSubCodes("CUS", "DEMOGRAPHIC", "SOCIETYMBR").Select(o => o.TEXT));
            Assert.Equal("Y", EB.GetSubCodes("CUS", "DEMOGRAPHIC", "BALLOT").Single().VALUE);

            // The data layers' sub-code lists are kept per subsystem, type and code, the portal's apart from the shop's.
            SubCode("DIET", "VEG", "Vegetarian"); SubCode("DIET", "HALAL", "Halal"); SubCode("DIET", "GF", "Gluten free", "SPECIAL_NEEDS");
            // The shop's list holds the two DEMOGRAPHIC DIET sub-codes; GF was stored under
            // SPECIAL_NEEDS and is not counted.
            Assert.Equal(2, AppProvider.APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "DIET").Count);   // the shop layer reads it first
            // The portal reads the same DIET sub-codes on its own and returns them as HALAL, then
            // VEG.
            Assert.Equal(new[] { "HALAL", "VEG" }, EVROLIN.Data.AppProvider.APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "DIET").Select(c => c.SubCode));
            // Asking with type SPECIAL_NEEDS gives a separate list that holds only GF.
            Assert.Equal("GF", EVROLIN.Data.AppProvider.APIGetAppSubCodes("CUS", "SPECIAL_NEEDS", "DIET").Single().SubCode);

            Data.AppCode("CUS", "COMM_LOCATION", "WORK", "Work"); Data.AppCode("CUS", "COMM_LOCATION", "HOME", "Home");
            Data.AppCode("CUS", "COMM_LOCATION", "WEB", "Web site");
            // Every code except WEB gets Option5 "PHONE,EMAIL", and only HOME and WORK are
            // expected as phone codes. The OrderBy makes the check independent of the order
            // GetPhoneCodes returns.
            Codes(c => c.Option5 = c.Code == "WEB" ? c.Option5 : "PHONE,EMAIL");
            Assert.Equal(new[] { "HOME", "WORK" }, EB.GetPhoneCodes().Select(o => o.VALUE).OrderBy(v => v));

            // The shop layer fills the list of a type first; the portal's list of that type stays sorted by description.
            Data.AppCode("CUS", "ADDRESS_TYPE", "WORK", "Work"); Data.AppCode("CUS", "ADDRESS_TYPE", "HOME", "Home");
            // The shop's GetAddressTypes has to be cast to a list before it can be counted; it is
            // called before the portal's so that it fills the ADDRESS_TYPE list first.
            Assert.Equal(2, ((List<SELECTOPTION>)BAL.GetAddressTypes()).Count);
            Assert.Equal(new[] { "HOME", "WORK" }, ((List<SELECTOPTION>)EB.GetAddressTypes()).Select(o => o.VALUE));
        }

        [Fact]
        public void LogWriterWritesEnabledLevelsToTheDaysFileAndAppLogRecordsErrors()
        {
            Host.Begin();
            // The file names carry today's date as yyyy_MM_dd, and a fresh id makes the text
            // searched for unique to this run.
            string day = DateTime.Now.ToString("yyyy_MM_dd"), id = Guid.NewGuid().ToString("N");
            // One file per level per day, under a logs folder relative to the working directory.
            Func<string, string> file = level => Path.Combine("logs", "test_log_" + level + "_" + day + ".txt");
            LogWriter.LogWrite(LogWriter.Level.Debug, "debug " + id);
            LogWriter.LogWrite(LogWriter.Level.Info, "info " + id);
            AppLog.Write("Catalogue failed ", AppLog.LogMessageType.Error, new InvalidOperationException("boom " + id), typeof(ReferenceDataTests));
            // Debug is written, so this run's debug line is in the debug file.
            Assert.Contains("debug " + id, File.ReadAllText(file("debug")));
            // Info is not written: either there is no info file for today, or it does not hold
            // this run's id.
            Assert.False(File.Exists(file("info")) && File.ReadAllText(file("info")).Contains(id));
            // The error entry expected is the message, the full name of the type passed, a colon,
            // and then the exception's ToString text, in the day's error file.
            Assert.Contains("Catalogue failed Tests.ReferenceDataTests: System.InvalidOperationException: boom " + id, File.ReadAllText(file("error")));
        }

        /// <summary>Changes every stored application code and saves them.</summary>
        static void Codes(Action<IApplicationCode> change)
        {
            // Fill loads the stored codes so that the loop can change each one; Save then writes
            // all of them back.
            var all = Data.Collection<IApplicationCodes>("ApplicationCodes");
            all.Fill();
            foreach (IApplicationCode c in all) change(c);
            all.Save();
        }

        static void Country(string code, string description, string phone, bool active = true)
        {
            // Adds one country and saves it at once; active is true unless the caller says
            // otherwise.
            var all = Data.Collection<IApplicationCountries>("ApplicationCountries");
            var c = (IApplicationCountry)all.AddNew();
            c.CountryCode = code; c.CountryDescription = description; c.PhoneCountryCode = phone; c.ActiveFlag = active;
            all.Save();
        }

        static void State(string country, string code, string description)
        {
            var all = Data.Collection<IApplicationStates>("ApplicationStates");
            var s = (IApplicationState)all.AddNew();
            s.CountryCode = country; s.StateCode = code; s.StateDescription = description;
            all.Save();
        }

        static void Structure(string country, string field, string caption, int max, bool required, bool screen = true)
        {
            // Address structures live in the vendor's CustomerInfo collection for organization ATA
            // and unit ATA. The screen flag is on unless the caller says otherwise, and every row
            // is active.
            var all = (ICustomerAddressStructures)TIMSS.Global.GetCollection("ATA", "ATA", TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerAddressStructures");
            var s = (ICustomerAddressStructure)all.AddNew();
            s.CountryCode = country; s.FieldName = field; s.Caption = caption; s.MaxLength = max; s.RequiredFlag = required; s.ScreenFlag = screen; s.ActiveFlag = true;
            all.Save();
        }

        static void Phone(string country, string field, int max, bool available)
        {
            // The phone structure's country code is set through the indexer that VendorProxy.Of
            // returns, not through a typed property. No caption is stored.
            var all = (ICustomerPhoneStructures)TIMSS.Global.GetCollection("ATA", "ATA", TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerPhoneStructures");
            var p = (ICustomerPhoneStructure)all.AddNew();
            VendorProxy.Of(p)["CountryCode"] = country; p.FieldName = field; p.MaxLength = max; p.AvailableFlag = available;
            all.Save();
        }

        static void Customer(string id, string recordType, string status, string label)
        {
            // Adds one customer with the given record type, status string and label name, which
            // the company lookup filters on.
            var all = (ICustomers)TIMSS.Global.GetCollection("ATA", "ATA", TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
            var c = (ICustomer)all.AddNew();
            c.MasterCustomerId = id; c.RecordType = recordType; c.CustomerStatusCodeString = status; c.LabelName = label;
            all.Save();
        }

        static void SubCode(string code, string subcode, string description, string type = "DEMOGRAPHIC")
        {
            // The subsystem is always CUS, and the type is DEMOGRAPHIC unless the caller gives
            // another.
            Data.SubCode("CUS", type, code, subcode, description);
        }
    }
}
