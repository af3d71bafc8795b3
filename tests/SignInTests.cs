/*
 * Runs sign-in through the sign-on service and both layers: password checks, disabled accounts,
 * login URLs with an encrypted token, customer tokens and logout, credential changes, the portal's
 * profile and user lookup, and account creation. Account registers a service user and links it to
 * a customer id of the form "id|sub", and Customer adds a vendor customer row. TokenParts reads
 * the vt value of a URL as hex, decrypts it with the key and block taken from the VendorPassword
 * and VendorBlock settings, and splits the text on "|". The CustomerProvider tests check the parts
 * of those tokens, and the EB tests check the profiles, lookups and new accounts built on the
 * stored customers.
 */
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
        /// <summary>A sign-in account, linked to a customer id, as the service's own calls make it.</summary>
        static void Account(string user, string password, string email, string customerId)
        {
            var sso = new service();
            Assert.True(sso.SSOCustomerRegister("vendor", null, user, password, email, "F", "L").Result);
            // The customer id is stored as given, sub-customer part included, and
            // TIMSSCustomerIdentifierGet returns it in that same form.
            Assert.True(sso.TIMSSCustomerIdentifierSet("vendor", null, user, customerId).Result);
        }

        static ICustomer Customer(string mcid, string first, string last, string email, string status = "ACTIVE", Action<ICustomer> set = null)
        {
            var customers = (ICustomers)TIMSS.Global.GetCollection("ATA", "ATA", NamespaceEnum.CustomerInfo, "Customers");
            ICustomer c = customers.AddNew();
            c.MasterCustomerId = mcid; c.FirstName = first; c.LastName = last; c.LabelName = first + " " + last;
            c.PrimaryEmailAddress = email; c.CustomerStatusCodeString = status; c.RecordType = "I"; c.CustomerClassCodeString = "INDIV";
            set?.Invoke(c);
            // Birth date, gender and other fields are set through set before this save, so they
            // are stored with the row.
            Assert.True(customers.Save());
            return c;
        }

        /// <summary>The vt token of a sign-in URL, decrypted with the vendor key and block from settings.</summary>
        static string[] TokenParts(string url)
        {
            // Takes everything after "&vt=", so vt has to be the last query value.
            string hex = url.Substring(url.IndexOf("&vt=") + 4);
            // Two hex characters make one byte, so a hex string of length n gives n/2 bytes.
            byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            // Key and block each use the first 32 hex characters of their setting, which is 16
            // bytes.
            Func<string, byte[]> key = s => Enumerable.Range(0, 16).Select(i => Convert.ToByte(ConfigurationManager.AppSettings[s].Substring(i * 2, 2), 16)).ToArray();
            using (var aes = new RijndaelManaged())
            using (var reader = new StreamReader(new CryptoStream(new MemoryStream(data), aes.CreateDecryptor(key("VendorPassword"), key("VendorBlock")), CryptoStreamMode.Read), Encoding.ASCII))
                return reader.ReadToEnd().Split('|');
        }

        [Fact]
        public void SignInChecksPasswordsAndBuildsLoginUrls()
        {
            Host.Begin();
            Account("jdoe", "Secret1!", "jdoe@example.org", "000123|0");
            var cp = new CustomerProvider();
            Identity me = cp.Login("jdoe", "Secret1!");
            Assert.Equal("000123", me.MasterCustomerId);
            Assert.Equal(0, me.SubCustomerId);
            // A wrong password gives null rather than an exception.
            Assert.Null(cp.Login("jdoe", "wrong"));
            Account("mroe", "Secret2!", "mroe@example.org", "000124|0");
            service.Disable("mroe");   // disabled by the service: no sign-in, not found for login, the name still taken
            Assert.Null(cp.Login("mroe", "Secret2!"));
            Assert.False(EB.SearchUserByForLogin("mroe"));
            Assert.True(cp.CheckUserName("mroe"));

            // With only a return URL, the token holds a 17-character first part and then that URL.
            string url = cp.GetSSORedirectURL(null, "http://127.0.0.1/back", null, null, null, null);
            Assert.StartsWith(ConfigurationManager.AppSettings["SSO_BASE_URL"] + "Login.aspx?vi=7&vt=", url);
            string[] parts = TokenParts(url);
            Assert.Equal(17, parts[0].Length);
            Assert.Equal("http://127.0.0.1/back", parts[1]);
            Assert.Equal("http://127.0.0.1/cart", TokenParts(cp.ConstructSSOURL("http://127.0.0.1/cart"))[1]);
            // The auto-login token holds the return URL, the user name, the password and the flag
            // written as "True", after the first part.
            string auto = cp.ConstructSSOURLForAutoLogin("http://127.0.0.1/back", "jdoe", "Secret1!", true);
            Assert.StartsWith(ConfigurationManager.AppSettings["SSO_BASE_URL"] + "AutoLogin.aspx?vi=7&vt=", auto);
            Assert.Equal(new[] { "http://127.0.0.1/back", "jdoe", "Secret1!", "True" }, TokenParts(auto).Skip(1));
            // GetLoginURL puts the return URL in the query as plain text, with no token.
            Assert.Equal(ConfigurationManager.AppSettings["SSO_BASE_URL"] + "Login.aspx?returnURL=/x", EB.GetLoginURL("/x"));
        }

        [Fact]
        public void SignInTokensLogoutAndCredentialChanges()
        {
            var session = Host.Begin();
            Account("jdoe", "Secret1!", "jdoe@example.org", "000123|0");
            var cp = new CustomerProvider();
            // SignInPage.Login returns an encrypted customer token, and decrypting it gives the
            // same token the session holds as "token".
            string ct = cp.CustomerTokenDecrypt(SignInPage.Login("jdoe", "Secret1!"));
            Assert.Equal(ct, session["token"]);
            Assert.Equal("000123|0", cp.TIMSSCustomerIdentifierGet(ct));
            // After logout, the token no longer maps to a customer id.
            cp.SSOCustomerLogout("vendor", null, ct);
            Assert.Null(cp.TIMSSCustomerIdentifierGet(ct));

            // ChangePassword finds the account by email and refuses a wrong old password.
            Assert.False(cp.ChangePassword("jdoe@example.org", "wrong", "New2!"));
            Assert.True(cp.ChangePassword("jdoe@example.org", "Secret1!", "New2!"));
            Assert.NotNull(cp.Login("jdoe", "New2!"));
            // After the rename, the new name is taken and found for login, while the old name is
            // free and not found.
            Assert.True(cp.ChangeUserName("jdoe@example.org", "janedoe"));
            Assert.True(cp.CheckUserName("janedoe"));
            Assert.False(cp.CheckUserName("jdoe"));
            Assert.True(EB.SearchUserByForLogin("janedoe"));
            Assert.False(EB.SearchUserByForLogin("jdoe"));
        }
    

        [Fact]
        public void PortalLoginReadsTheProfileAndFindsUsersByEmail()
        {
            Host.Begin();
            Data.AppCode("CUS", "GENDER", "F", "Female");
            Data.AppCode("CUS", "CUSTOMER_CLASS", "INDIV", "Individual");
            // These codes let the profile show descriptions: gender F comes back as "Female" and
            // class INDIV as "Individual".
            Data.AppCode("CUS", "CUSTOMER_STATUS", "ACTIVE", "Active");
            // The birth date set here comes back as an empty BirthDate in the profile.
            Customer("000123", "Jane", "Doe", "jane@example.org", set: jane => { jane.GenderCodeString = "F"; jane.SSOWebUserID = "jdoe"; jane.PrimaryJobTitle = "Editor"; jane.BirthDate = new DateTime(1900, 1, 1); });
            Customer("000124", "Bob", "Roe", "bob@example.org", "INACTIVE");
            Account("jdoe", "Secret1!", "jane@example.org", "000123|0");

            EVROLIN.Business.UserInfo me = EB.Login("jdoe", "Secret1!");
            // USA is expected as the billing country although no address was added for Jane.
            Assert.Equal(new[] { "000123", "Jane", "jane@example.org", "jdoe", "Female", "Editor", "USA", "" },
                new[] { me.MasterCustomerId, me.FirstName, me.Email, me.UserName, me.Gender, me.Title, me.BillingCountryCode, me.BirthDate });
            Assert.Null(EB.Login("jdoe", "wrong"));
            Assert.Equal("Bob Roe", EB.APIGetUserInfoById("000124", 0).LabelName);
            Assert.Equal("Jane Doe", EB.GetLabelName("000123", 0));
            string type = null;
            Assert.True(EB.IsCustomerActive("000123", 0, ref type));
            Assert.Equal("I", type);
            // Bob's status is INACTIVE, so he is not active.
            Assert.False(EB.IsCustomerActive("000124", 0, ref type));

            // The email search ignores case: the upper-case name still finds Bob's lower-case
            // address.
            CustomerOutputParameters bob = EAP.APIGetUserInformation("BOB@example.org", null, null, null).Single();
            Assert.Equal(("000124", "bob@example.org"), (bob.MasterCustomerId, bob.Email));
            Assert.False(bob.isActive);
            CustomerOutputParameters found = EAP.APIGetUserInfo("jane@example.org", null, null, null).userinfos.Single();
            Assert.Equal(new[] { "000123", "jane@example.org", "Editor", "Individual" }, new[] { found.MasterCustomerId, found.Email, found.Title, found.CUSTOMERCLASS });
            // The vCard bytes are UTF-8 text with FN as the full name, N as "last;first;" and
            // TITLE as the job title.
            string card = Encoding.UTF8.GetString(EAP.APIGetVCard(found));
            Assert.Contains("FN:Jane Doe", card);
            Assert.Contains("N:Doe;Jane;", card);
            Assert.Contains("TITLE:Editor", card);
        }

        [Fact]
        public void NewAccountsCreateTheCustomerAndTheSignInAccount()
        {
            Host.Begin();
            Data.CustomerCodes();
            Data.AppCode("CUS", "GENDER", "F", "Female");
            Data.AppCode("CUS", "NAME_PREFIX", "DR", "Dr.");
            string error = null;
            // The arguments are positional, and their order matters: the prefix DR comes early,
            // gender F and job title follow, then the address type HOME and country USA, and the
            // company name comes last before the error.
            EVROLIN.Business.UserInfo ann = EB.CreateNewUser("ann@example.org", "ann", "Pw1!", "DR", "", "Ann", null, "Lee", "F", null, "Editor", "HOME", "USA",
                "1 Main St", null, null, null, "Town", "VA", "22000", "WORK", null, null, null, null, null, "Acme", ref error);
            Assert.Equal(("Ann Lee", "Acme"), (ann.LabelName, ann.Company));   // the company on the new address
            EVROLIN.Business.UserInfo read = EB.Login("ann", "Pw1!");
            // Stored codes are read back as descriptions: F as Female and DR as "Dr.".
            Assert.Equal(new[] { ann.MasterCustomerId, "Female", "Dr.", "Editor" }, new[] { read.MasterCustomerId, read.Gender, read.Prefix, read.Title });
            var byId = EB.APIGetUserInfoById(ann.MasterCustomerId, 0);
            // The new customer's only address is its primary address.
            Assert.Equal(EB.GetCustomerAddresses(ann.MasterCustomerId, 0).Single().CustomerAddressId, byId.PrimaryAddressId);
            Assert.Equal(new[] { "1 Main St", "Town, VA 22000", "USA" }, byId.BillingAddress.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            Assert.Equal(byId.BillingAddress, EB.SearchUserByEmail(false, 500, "ann@example.org", null, null, null).userinfos.Single().BillingAddress);   // the bill-to customer's primary address
            Assert.Equal(ann.MasterCustomerId, EB.PersonifyUserExistsByEmail("ann@example.org"));
            // Using the same email again returns null and sets an error that starts with
            // "Duplicate Customer Found".
            Assert.Null(EB.CreateNewUser("ann@example.org", "ann2", "Pw1!", "", "", "Ann", null, "Lee", "", null, null, "HOME", "USA",
                "1 Main St", null, null, null, "Town", "VA", "22000", "WORK", null, null, null, null, null, null, ref error));
            Assert.StartsWith("Duplicate Customer Found", error);

            error = null;
            // This overload has no company argument, takes the prefix as a named argument, and
            // returns a result with Status and mcid.
            var bo = EB.CreateNewUser("bo@example.org", "bo", "Pw2!", "Bo", null, "Ray", "", null, null, "HOME", "USA",
                "2 Oak St", null, null, null, "City", "NY", "10001", "WORK", null, null, null, null, null, ref error, prefix: "DR");
            Assert.True(bo.Status);
            Assert.Null(error);
            read = EB.Login("bo", "Pw2!");
            Assert.Equal(new[] { bo.mcid, "Dr." }, new[] { read.MasterCustomerId, read.Prefix });
            // A duplicate email through this overload gives Status false rather than null.
            Assert.False(EB.CreateNewUser("bo@example.org", "bo3", "Pw2!", "Bo", null, "Ray", "", null, null, "HOME", "USA",
                "2 Oak St", null, null, null, "City", "NY", "10001", "WORK", null, null, null, null, null, ref error).Status);

            error = null;
            Assert.Null(EB.CreateNewUser("cy@example.org", "cy", "Pw1!", "", "", "Cy", null, "Ng", "", null, null, "NOSUCHTYPE", "XX-NONE",
                "3 Elm St", null, null, null, "Town", "VA", "22000", "WORK", null, null, null, null, null, null, ref error));   // an unknown code
            // An address type with no stored code stops the creation with null, and the error
            // names the code.
            Assert.Contains("NOSUCHTYPE", error);
            Customer("C9", "Acme", "Freight", "office@acme.example");
            // CreateSubscriber links the new person to the existing customer C9 by its id, and the
            // search then shows C9's label as the affiliate.
            var sub = EB.CreateSubscriber("sub@example.org", "Sam", "Sub", "", "Reader", null, "Acme", "C9", null, null, null, null);
            Assert.True(sub.Status);
            Assert.Equal("Acme Freight", EB.SearchUserByEmail(false, 500, "sub@example.org", null, null, null).userinfos.Single().Affiliate);   // the employer
            Assert.Equal(sub.mcid, EB.PersonifyUserExistsByEmail("sub@example.org"));
            // An email with no customer gives null.
            Assert.Null(EB.PersonifyUserExistsByEmail("nobody@example.org"));

            var eb = new EB();
            // The EB instance's ChangePassword also finds the account by email and refuses a wrong
            // old password; after the rename, login works with the new name and password.
            Assert.False(eb.ChangePassword("bo@example.org", "wrong", "Pw3!"));
            Assert.True(eb.ChangePassword("bo@example.org", "Pw2!", "Pw3!"));
            Assert.True(eb.ChangeUserName("bo@example.org", "bobo"));
            Assert.True(eb.CheckUserName("bobo"));
            Assert.NotNull(EB.Login("bobo", "Pw3!"));
        }
    }
}
