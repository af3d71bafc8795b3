/*
 * Runs the library from a console process: after building an HttpContext with a session, it starts
 * the business layer from Personify.Config and runs three demos in order. The first writes gender
 * codes, a country and its states into TIMSS collections and prints what BusinessLayer reads back.
 * The second starts ShopDatabase, seeds two products through SqlEngine, searches them, saves and
 * lists a wish-list item, then stops the database. The third builds an iCalendar holding one
 * meeting and prints its text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using EVROLIN.Business;
using TIMSS.API.ApplicationInfo;

namespace Example
{
    /// <summary>
    /// The library's short example: does the host's part (an HttpContext with an in-process session, the stand-ins),
    /// starts the library, then runs a few jobs on data it puts into the stand-ins and prints what they return.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // System.Web's HttpRuntime reads the application's physical and virtual paths from
            // these AppDomain values, which a plain console process never sets.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            // The session has a 20-minute timeout, is marked new and is not read-only; after this
            // call context.Session is this container, so the Session writes further down land in
            // it.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // Set as current so that code reading HttpContext.Current, such as the Session writes
            // below, sees this context.
            HttpContext.Current = context;
            App.BAL.BusinessLayer.Connection_Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Personify.Config"));

            var codes = (IApplicationCodes)TIMSS.Global.GetCollection("ATA", "ATA", TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationCodes");
            // Each entry is code|description: "F|Female" splits into Code "F" and Description
            // "Female"; the states below use the same form.
            foreach (var gender in new[] { "M|Male", "F|Female" })
            {
                var code = (IApplicationCode)codes.AddNew();
                code.SubsystemString = "CUS"; code.Type = "GENDER"; code.Code = gender.Split('|')[0]; code.Description = gender.Split('|')[1];
                code.ActiveFlag = true; code.AvailableToWebFlag = true;
            }
            codes.Save();
            Console.WriteLine("Genders:");
            foreach (var gender in App.BAL.BusinessLayer.GetGenders()) Console.WriteLine("  " + gender.Key + " = " + gender.Value);

            var countries = (IApplicationCountries)TIMSS.Global.GetCollection("ATA", "ATA", TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationCountries");
            var usa = (IApplicationCountry)countries.AddNew();
            usa.CountryCode = "USA"; usa.CountryDescription = "United States"; usa.PhoneCountryCode = "1"; usa.ActiveFlag = true;
            countries.Save();
            var states = (IApplicationStates)TIMSS.Global.GetCollection("ATA", "ATA", TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationStates");
            foreach (var state in new[] { "VA|Virginia", "MD|Maryland", "DC|District of Columbia" })
            {
                var row = (IApplicationState)states.AddNew();
                row.CountryCode = "USA"; row.StateCode = state.Split('|')[0]; row.StateDescription = state.Split('|')[1];
            }
            states.Save();
            Console.WriteLine("States of USA:");
            foreach (var state in new App.BAL.BusinessLayer().GetStates("USA")) Console.WriteLine("  " + state.StateCode + " = " + state.StateDescription);

            Stubs.ShopDatabase.Start(int.Parse(new System.Data.SqlClient.SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.ConnectionStrings["ShopDB"].ConnectionString).DataSource.Split(',')[1]));
            Stubs.SqlEngine.Reset();
            // Of the two rows only 'Flight manual' has 'Flight' in its name, and the Map case's ID
            // 2 is the one saved to the wish list below.
            Stubs.SqlEngine.Execute("INSERT INTO Products (ID, ProductCode, Name, Price, MemberPrice, ThumbImage, StockAvailable) VALUES (1, 'FM-1', 'Flight manual', 20, 15, 'fm.jpg', 10), (2, 'MC-1', 'Map case', 12, 10, 'mc.jpg', 4)");
            var shop = new App.BAL.clsProductsBAL();
            foreach (var p in shop.GetProducts("Flight")) Console.WriteLine("Found: " + p.ProductCode + " " + p.ProductName + " " + p.Price + ", stock " + p.StockAvailable);
            HttpContext.Current.Session["CustomerName"] = "Ann Lee";
            // The customer id 000001 matches the one passed to SaveWishList and GetWishListItems
            // below.
            HttpContext.Current.Session["CustomerDetails"] = new App.BO.Customer { MasterCustomerId = "000001" };
            Console.WriteLine("Saved to wish list: " + shop.SaveWishList(2, "000001", 1));
            foreach (var p in shop.GetWishListItems("000001")) Console.WriteLine("Wish list: " + p.ProductName);
            Stubs.ShopDatabase.Stop();

            // Start and end are given as New York wall-clock times and passed through
            // TimeZoneHelper.GetUTCDateTime; DtStamp takes the current UTC time, so the printed
            // calendar differs from run to run.
            var meeting = new iEvent
            {
                ProductId = 1001, ShortName = "Annual Meeting", ShortDescr = "<p>Three days of sessions.</p>", Location = "Convention Center",
                StartDateTime = TimeZoneHelper.GetUTCDateTime(new DateTime(2025, 6, 2, 9, 0, 0), "America/New_York"),
                EndDateTime = TimeZoneHelper.GetUTCDateTime(new DateTime(2025, 6, 4, 17, 0, 0), "America/New_York"),
                DtStamp = DateTime.UtcNow
            };
            // ProductId is the string "1001" here, while the event holds the number 1001.
            var calendar = new iCalendar { ProductId = "1001", EventList = new List<iEvent> { meeting } };
            Console.WriteLine(calendar.GetIcalString());
        }
    }
}
