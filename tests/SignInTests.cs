using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using App.BAL.Providers;
using App.BO;
using EVROLIN.Data.SSOLoginWS;
using TIMSS.API.CustomerInfo;
using TIMSS.Enumerations;
using Xunit;
using EB = EVROLIN.Business.BusinessLayer;
using EAP = EVROLIN.Data.AppProvider;

namespace Tests
{
    public class SignInTests
    {
        /// <summary>Host.Begin, then the test config's settings back: Mono's System.Web swaps in its own configuration
        /// system when the first HttpContext is made, and that one reads no appSettings here (Host lacks this).</summary>
        static System.Web.SessionState.HttpSessionState Begin()
        {
            var session = Host.Begin();
            Type cm = typeof(ConfigurationManager);
            if (ConfigurationManager.AppSettings.Count == 0)
                cm.GetMethod("ChangeConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new[] { Activator.CreateInstance(cm.Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true) });
            return session;
        }

        /// <summary>A sign-in account, linked to a customer id, as the service's own calls make it.</summary>
        static void Account(string user, string password, string email, string customerId)
        {
            var sso = new service();
            Assert.True(sso.SSOCustomerRegister("vendor", null, user, password, email, "F", "L").Result);
            Assert.True(sso.TIMSSCustomerIdentifierSet("vendor", null, user, customerId).Result);
        }

        static ICustomer Customer(string mcid, string first, string last, string email, string status = "ACTIVE")
        {
            var customers = (ICustomers)TIMSS.Global.GetCollection("ATA", "ATA", NamespaceEnum.CustomerInfo, "Customers");
            ICustomer c = customers.AddNew();
            c.MasterCustomerId = mcid; c.FirstName = first; c.LastName = last; c.LabelName = first + " " + last;
            c.PrimaryEmailAddress = email; c.CustomerStatusCodeString = status; c.RecordType = "I";
            Assert.True(customers.Save());
            return c;
        }

        /// <summary>The vt token of a sign-in URL, decrypted with the vendor key and block from settings.</summary>
        static string[] TokenParts(string url)
        {
            string hex = url.Substring(url.IndexOf("&vt=") + 4);
            byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            Func<string, byte[]> key = s => Enumerable.Range(0, 16).Select(i => Convert.ToByte(ConfigurationManager.AppSettings[s].Substring(i * 2, 2), 16)).ToArray();
            using (var aes = new RijndaelManaged())
            using (var reader = new StreamReader(new CryptoStream(new MemoryStream(data), aes.CreateDecryptor(key("VendorPassword"), key("VendorBlock")), CryptoStreamMode.Read), Encoding.ASCII))
                return reader.ReadToEnd().Split('|');
        }

        [Fact]
        public void SignInChecksPasswordsAndBuildsLoginUrls()
        {
            Begin();
            Account("jdoe", "Secret1!", "jdoe@example.org", "000123|0");
            var cp = new CustomerProvider();
            Identity me = cp.Login("jdoe", "Secret1!");
            Assert.Equal("000123", me.MasterCustomerId);
            Assert.Equal(0, me.SubCustomerId);
            Assert.Null(cp.Login("jdoe", "wrong"));

            string url = cp.GetSSORedirectURL(null, "http://127.0.0.1/back", null, null, null, null);
            Assert.StartsWith("http://127.0.0.1:14393/sso/Login.aspx?vi=7&vt=", url);
            string[] parts = TokenParts(url);
            Assert.Equal(17, parts[0].Length);
            Assert.Equal("http://127.0.0.1/back", parts[1]);
            Assert.Equal("http://127.0.0.1/cart", TokenParts(cp.ConstructSSOURL("http://127.0.0.1/cart"))[1]);
            string auto = cp.ConstructSSOURLForAutoLogin("http://127.0.0.1/back", "jdoe", "Secret1!", true);
            Assert.StartsWith("http://127.0.0.1:14393/sso/AutoLogin.aspx?vi=7&vt=", auto);
            Assert.Equal(new[] { "http://127.0.0.1/back", "jdoe", "Secret1!", "True" }, TokenParts(auto).Skip(1));
            Assert.Equal("http://127.0.0.1:14393/sso/Login.aspx?returnURL=/x", EB.GetLoginURL("/x"));
        }

        [Fact]
        public void SignInTokensLogoutAndCredentialChanges()
        {
            var session = Begin();
            Account("jdoe", "Secret1!", "jdoe@example.org", "000123|0");
            var cp = new CustomerProvider();
            string ct = cp.CustomerTokenDecrypt(SignInPage.Login("jdoe", "Secret1!"));
            Assert.Equal(ct, session["token"]);
            Assert.Equal("000123|0", cp.TIMSSCustomerIdentifierGet(ct));
            cp.SSOCustomerLogout("vendor", null, ct);
            Assert.Null(cp.TIMSSCustomerIdentifierGet(ct));

            Assert.False(cp.ChangePassword("jdoe@example.org", "wrong", "New2!"));
            Assert.True(cp.ChangePassword("jdoe@example.org", "Secret1!", "New2!"));
            Assert.NotNull(cp.Login("jdoe", "New2!"));
            Assert.True(cp.ChangeUserName("jdoe@example.org", "janedoe"));
            Assert.True(cp.CheckUserName("janedoe"));
            Assert.False(cp.CheckUserName("jdoe"));
            Assert.True(EB.SearchUserByForLogin("janedoe"));
            Assert.False(EB.SearchUserByForLogin("jdoe"));
        }
    }
}
