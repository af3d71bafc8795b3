using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Stubs;
using VendorStandIn;

namespace Tests
{
    /// <summary>
    /// Does the host's part for a test: starts the stand-ins and the library once (Connection_Start), then gives each
    /// test empty stand-in data, an empty cache and a new HttpContext with an in-process session.
    /// </summary>
    public static class Host
    {
        static bool started;

        public static HttpSessionState Begin()
        {
            if (!started)
            {
                // Under Mono, settings can only be read while an HttpContext is set when the app paths are known.
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
                ShopDatabase.Start(int.Parse(new System.Data.SqlClient.SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ShopDB"].ConnectionString).DataSource.Split(',')[1]));
                App.BAL.BusinessLayer.Connection_Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Personify.Config"));
                started = true;
            }
            VendorStore.Reset();
            EVROLIN.Data.SSOLoginWS.service.Reset();
            SqlEngine.Reset();
            foreach (DictionaryEntry entry in HttpRuntime.Cache) HttpRuntime.Cache.Remove((string)entry.Key);
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            var session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            HttpContext.Current = context;
            return context.Session;
        }
    }
}
