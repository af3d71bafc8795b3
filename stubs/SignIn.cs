// Stand-in for the sign-in web service (the SOAP proxy EVROLIN.Data.SSOLoginWS that the data layers call): a plain
// in-memory service that keeps accounts, customer ids and tokens; an account the service disables (Disable) is kept
// but signs in no more and reads with DisableAccountFlag. The sign-in pages themselves are not rebuilt:
// SignInPage.Login does what their form does, handing back the customer token the site receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EVROLIN.Data.SSOLoginWS
{
    public class CustomerAuthenticateAndGetCustomerIdResult { public bool Result; public string CustomerId; }
    public class SSOCustomerGetResult { public bool UserExists; public bool DisableAccountFlag; public string UserName; public string Email; }
    public class VendorTokenEncryptResult { public string VendorToken; }
    public class CustomerTokenDecryptResult { public string CustomerToken; }
    public class TIMSSCustomerIdentifierGetResult { public string CustomerIdentifier; }
    public class SSOCustomerLogoutResult { public bool Result; }
    public class SSOCustomerUpdateResult { public bool Result; }
    public class SSOCustomerRegisterResult { public bool Result; }
    public class TIMSSCustomerIdentifierSetResult { public bool Result; }

    public class service
    {
        class Account { public string UserName, Password, Email, FirstName, LastName, CustomerIdentifier; public bool Disabled; }

        static readonly List<Account> Accounts = new List<Account>();
        static readonly Dictionary<string, string> CustomerTokens = new Dictionary<string, string>();   // customer token -> user name
        static readonly Dictionary<string, string> EncryptedTokens = new Dictionary<string, string>();  // token handed to the site -> customer token

        /// <summary>
        /// Url is only stored in this stub and no call reads it, whereas in a .NET SOAP client
        /// proxy derived from SoapHttpClientProtocol, Url sets the endpoint that each request is
        /// sent to.
        /// </summary>
        public string Url { get; set; }

        static Account ByName(string userName) => Accounts.Find(a => string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase));
        static Account ByEmail(string email) => Accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        static SSOCustomerGetResult Get(Account a) => new SSOCustomerGetResult { UserExists = a != null, DisableAccountFlag = a != null && a.Disabled, UserName = a?.UserName, Email = a?.Email };

        public CustomerAuthenticateAndGetCustomerIdResult CustomerAuthenticateAndGetId(string vendorUserName, string vendorPassword, string userName, string password)
        {
            lock (Accounts)
            {
                Account a = ByName(userName);
                bool ok = a != null && !a.Disabled && a.Password == password;
                return new CustomerAuthenticateAndGetCustomerIdResult { Result = ok, CustomerId = ok ? a.CustomerIdentifier : null };
            }
        }

        public SSOCustomerGetResult SSOCustomerGetByEmail(string vendorUserName, string vendorPassword, string email) { lock (Accounts) return Get(ByEmail(email)); }

        public SSOCustomerGetResult SSOCustomerGetByUsername(string vendorUserName, string vendorPassword, string userName) { lock (Accounts) return Get(ByName(userName)); }

        /// <summary>Encrypts the text with the vendor's key (vendor password) and block, both hex, as hex.</summary>
        public VendorTokenEncryptResult VendorTokenEncrypt(string vendorUserName, string vendorPassword, string vendorBlock, string text)
        {
            using (var crypt = new RijndaelManaged())
            using (var stream = new MemoryStream())
            {
                using (var cs = new CryptoStream(stream, crypt.CreateEncryptor(Hex(vendorPassword), Hex(vendorBlock)), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(text);
                    cs.Write(bytes, 0, bytes.Length);
                }
                return new VendorTokenEncryptResult { VendorToken = BitConverter.ToString(stream.ToArray()).Replace("-", "").ToLowerInvariant() };
            }
        }

        static byte[] Hex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public CustomerTokenDecryptResult CustomerTokenDecrypt(string vendorUserName, string vendorPassword, string vendorBlock, string encryptedToken)
        {
            lock (Accounts)
                return new CustomerTokenDecryptResult { CustomerToken = encryptedToken != null && EncryptedTokens.TryGetValue(encryptedToken, out string t) ? t : null };
        }

        public TIMSSCustomerIdentifierGetResult TIMSSCustomerIdentifierGet(string vendorUserName, string vendorPassword, string customerToken)
        {
            lock (Accounts)
                return new TIMSSCustomerIdentifierGetResult { CustomerIdentifier = CustomerTokens.TryGetValue(customerToken, out string user) ? ByName(user)?.CustomerIdentifier : null };
        }

        public SSOCustomerLogoutResult SSOCustomerLogout(string vendorUserName, string vendorPassword, string customerToken)
        {
            lock (Accounts) return new SSOCustomerLogoutResult { Result = customerToken != null && CustomerTokens.Remove(customerToken) };
        }

        public SSOCustomerUpdateResult SSOCustomerUpdatePassword(string vendorUserName, string vendorPassword, string email, string password)
        {
            lock (Accounts)
            {
                Account a = ByEmail(email) ?? ByName(email);
                if (a != null) a.Password = password;
                return new SSOCustomerUpdateResult { Result = a != null };
            }
        }

        public SSOCustomerUpdateResult SSOCustomerUpdateUserName(string vendorUserName, string vendorPassword, string email, string userName)
        {
            lock (Accounts)
            {
                Account a = ByEmail(email);
                bool ok = a != null && (ByName(userName) == null || ByName(userName) == a);
                if (ok) a.UserName = userName;
                return new SSOCustomerUpdateResult { Result = ok };
            }
        }

        public SSOCustomerRegisterResult SSOCustomerRegister(string vendorUserName, string vendorPassword, string userName, string password, string email, string firstName, string lastName)
        {
            lock (Accounts)
            {
                bool ok = !string.IsNullOrEmpty(userName) && ByName(userName) == null && (string.IsNullOrEmpty(email) || ByEmail(email) == null);
                if (ok) Accounts.Add(new Account { UserName = userName, Password = password, Email = email, FirstName = firstName, LastName = lastName });
                return new SSOCustomerRegisterResult { Result = ok };
            }
        }

        public TIMSSCustomerIdentifierSetResult TIMSSCustomerIdentifierSet(string vendorUserName, string vendorPassword, string userName, string customerIdentifier)
        {
            lock (Accounts)
            {
                Account a = ByName(userName);
                if (a != null) a.CustomerIdentifier = customerIdentifier;
                return new TIMSSCustomerIdentifierSetResult { Result = a != null };
            }
        }

        /// <summary>What the sign-in page does on a good login: a new customer token, handed to the site encrypted.</summary>
        internal static string IssueToken(string userName, string password)
        {
            lock (Accounts)
            {
                Account a = ByName(userName);
                if (a == null || a.Disabled || a.Password != password) return null;
                string customerToken = Guid.NewGuid().ToString("N"), encrypted = Guid.NewGuid().ToString("N");
                CustomerTokens[customerToken] = a.UserName;
                EncryptedTokens[encrypted] = customerToken;
                return encrypted;
            }
        }

        /// <summary>What the service's own administration does to an account: it is kept, disabled.</summary>
        public static void Disable(string userName) { lock (Accounts) ByName(userName).Disabled = true; }

        public static void Reset() { lock (Accounts) { Accounts.Clear(); CustomerTokens.Clear(); EncryptedTokens.Clear(); } }
    }

    /// <summary>The sign-in site's login form: returns the encrypted customer token it would send back to the site, or null.</summary>
    public static class SignInPage
    {
        public static string Login(string userName, string password) => service.IssueToken(userName, password);
    }
}
