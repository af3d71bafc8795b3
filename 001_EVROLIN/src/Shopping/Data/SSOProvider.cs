/*
 * Wraps a single sign-on web service and builds redirect URLs for its login pages. Most public
 * methods create a new service proxy, point it at the configured endpoint and pass the vendor
 * username and password from app settings with each call. Vendor tokens come in two forms: the
 * one-argument GetVendorToken has the service encrypt a timestamp and return URL, while the
 * four-argument overload encrypts a timestamp, URL, user, password and remember-me flag locally
 * with Rijndael, keyed by the hex vendor password and block. The Construct methods append those
 * tokens to login URLs; the rest look up, log out, update or register customers.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Shopping.Data
{
    public class SSOProvider
    {
        /// <summary>
        /// These settings are read once, when the class is first used; a missing key leaves the
        /// field null.
        /// </summary>
        private static string SSOWebReferenceURL = System.Configuration.ConfigurationManager.AppSettings["SSOWebReferenceURL"];
        private static string VendorUserName = System.Configuration.ConfigurationManager.AppSettings["VendorUsername"];
        private static string VendorPassword = System.Configuration.ConfigurationManager.AppSettings["VendorPassword"];
        private static string VendorBlock = System.Configuration.ConfigurationManager.AppSettings["VendorBlock"];
        private static string VendorIdentifier = System.Configuration.ConfigurationManager.AppSettings["VendorIdentifier"];
        private static string SSO_BASE_URL = System.Configuration.ConfigurationManager.AppSettings["SSO_BASE_URL"];
        /// <summary>
        /// Static initializers run in textual order, so this must stay after SSO_BASE_URL; the base
        /// URL needs its own trailing separator because none is added.
        /// </summary>
        private static string SSOLoginURL = SSO_BASE_URL + "Login.aspx";

        #region Login
        /// <summary>
        /// Returns null for an empty username, a failed or null result, or an id that does not
        /// split into exactly two parts; "000123|0" gives MasterCustomerId "000123" and
        /// SubCustomerId 0.
        /// </summary>
        public static App.BO.CustomerOutputParameters Login(string username, string password)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            if (!string.IsNullOrEmpty(username))
            {
                EVROLIN.Data.SSOLoginWS.CustomerAuthenticateAndGetCustomerIdResult loginResult =
                    SSOLoginProxy.CustomerAuthenticateAndGetId(VendorUserName, VendorPassword, username, password);
                if (loginResult != null && loginResult.Result && !string.IsNullOrEmpty(loginResult.CustomerId))
                {
                    string[] customerId = loginResult.CustomerId.Split('|');
                    if (customerId != null && customerId.Length == 2)
                    {
                        // Convert.ToInt32 throws if the second part is not numeric.
                        return new App.BO.CustomerOutputParameters { MasterCustomerId = customerId[0], SubCustomerId = Convert.ToInt32(customerId[1]) };
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A disabled account counts as not found, as does a null result.
        /// </summary>
        public static bool IsEmailInSSO(string Email)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerGetResult result = SSOLoginProxy.SSOCustomerGetByEmail(VendorUserName, VendorPassword, Email);
            if (result != null && !result.DisableAccountFlag)
            {
                return result.UserExists;
            }
            return false;
        }
        public static bool IsUsernameInSSO(string UserName)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerGetResult result = SSOLoginProxy.SSOCustomerGetByUsername(VendorUserName, VendorPassword, UserName);
            if (result != null && !result.DisableAccountFlag)
            {
                return result.UserExists;
            }
            return false;
        }
        /// <summary>
        /// Returns an empty string, not null, when the email is unknown or the account is disabled.
        /// </summary>
        public static string UserNameFromEmail(string Email)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerGetResult result = SSOLoginProxy.SSOCustomerGetByEmail(VendorUserName, VendorPassword, Email);
            if (result != null && !result.DisableAccountFlag)
            {
                return result.UserName;
            }
            return string.Empty;
        }

        /// <summary>
        /// The service encrypts "timestamp|returnUrl" with the vendor block; a null result or empty
        /// token yields null.
        /// </summary>
        public static string GetVendorToken(string returnUrl)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            EVROLIN.Data.SSOLoginWS.VendorTokenEncryptResult loginResult =
                SSOLoginProxy.VendorTokenEncrypt(VendorUserName, VendorPassword, VendorBlock, GetTimeStamp() + "|" + returnUrl);

            if (loginResult != null && !string.IsNullOrEmpty(loginResult.VendorToken))
            {
                return loginResult.VendorToken;
            }

            return null;
        }
        /// <summary>
        /// Plaintext order is timestamp, URL, user, password, remember-me, joined by pipes;
        /// Convert.ToString renders the flag as "True" or "False".
        /// </summary>
        public static string GetVendorToken(string returnUrl, string User, string Password, bool RememberMe)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            string EncryptedVendorToken = Encrypt(GetTimeStamp() + "|" + returnUrl + "|" + User + "|" + Password + "|" + Convert.ToString(RememberMe), VendorPassword, VendorBlock);

            if (EncryptedVendorToken != null && !string.IsNullOrEmpty(EncryptedVendorToken))
            {
                return EncryptedVendorToken;
            }

            return null;
        }

        /// <summary>
        /// Uses RijndaelManaged defaults, a 128-bit block with CBC and PKCS7 padding; text is
        /// encoded as ASCII and the ciphertext comes back as lowercase hex.
        /// </summary>
        private static string Encrypt(string text, string password, string block)
        {
            SymmetricAlgorithm crypt = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;

            try
            {
                crypt = new RijndaelManaged();
                memoryStream = new MemoryStream(text.Length);
                // The decoded password is the key and must be 16, 24 or 32 bytes (32, 48 or 64 hex
                // characters); the decoded block is the IV and must be 16 bytes.
                cryptoStream = new CryptoStream(memoryStream, crypt.CreateEncryptor(FromHexaDecimal(password), FromHexaDecimal(block)), CryptoStreamMode.Write);

                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] bytArray = encoding.GetBytes(text);

                cryptoStream.Write(bytArray, 0, bytArray.Length);
                // Closing writes the final padded block, so it must come before ToArray;
                // MemoryStream.ToArray still works after the stream is closed.
                cryptoStream.Close();
                return ToHexaDecimal(memoryStream.ToArray());
            }
            finally
            {
                crypt.Clear();
                memoryStream.Close();
            }
        }

        /// <summary>
        /// Formats each byte into a two-character field and turns the space padding into zero, so
        /// 0x0A becomes " a" and then "0a"; null gives "".
        /// </summary>
        private static string ToHexaDecimal(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();
            int length = bytes.Length;

            for (int i = 0; i <= length - 1; i++)
            {
                builder.Append(string.Format("{0,2:x}", bytes[i]).Replace(" ", "0"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Null or empty input gives null, odd length throws, and each pair is read as base 16, so
        /// "0aff" becomes 0x0A, 0xFF; a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        private static byte[] FromHexaDecimal(string hexadecimal)
        {
            if (hexadecimal == null || hexadecimal.Length == 0)
            {
                return null;
            }

            bool isOdd = (hexadecimal.Length & 1) == 1;

            if (isOdd)
            {
                throw new Exception("The hexadecimal string must have an even length (2 characters per byte).");
            }

            int length = hexadecimal.Length;
            byte[] bytes = new byte[Convert.ToInt32(length / 2)];

            for (int i = 0; i <= length - 2; i += 2)
            {
                string strHexa = hexadecimal.Substring(i, 2);
                bytes[Convert.ToInt32(i / 2)] = Convert.ToByte(strHexa, 16);
            }

            return bytes;
        }

        /// <summary>
        /// Pads with zeros to two places, so 7 becomes "07"; longer numbers are not cut.
        /// </summary>
        private static string GetAsTwoDigits(int number)
        {
            return string.Format("{0,2:d}", number).Replace(" ", "0");
        }

        /// <summary>
        /// Pads with zeros to three places, so 42 becomes "042".
        /// </summary>
        private static string GetAsThreeDigits(int number)
        {
            return string.Format("{0,3:d}", number).Replace(" ", "0");
        }

        /// <summary>
        /// Local time as year, month, day, hour, minute, second and millisecond with no separators,
        /// 17 characters for a four-digit year.
        /// </summary>
        private static string GetTimeStamp()
        {
            StringBuilder builder = new StringBuilder();
            DateTime dateTime = DateTime.Now;

            builder.Append(dateTime.Year);
            builder.Append(GetAsTwoDigits(dateTime.Month));
            builder.Append(GetAsTwoDigits(dateTime.Day));
            builder.Append(GetAsTwoDigits(dateTime.Hour));
            builder.Append(GetAsTwoDigits(dateTime.Minute));
            builder.Append(GetAsTwoDigits(dateTime.Second));
            builder.Append(GetAsThreeDigits(dateTime.Millisecond));

            return builder.ToString();
        }

        #region Constructs the URL of SSO for redirection (For Login).
        /// <summary>
        /// Plain concatenation with no URL encoding; a null token leaves the vt value empty.
        /// </summary>
        public static string ConstructSSOURL(string strSSORedirectUrl)
        {
            string VendorTokenNew = GetVendorToken(strSSORedirectUrl);
            string URLRedirectSSO = SSOLoginURL + "?vi=" + VendorIdentifier + "&vt=" + VendorTokenNew;
            return URLRedirectSSO;
        }

        /// <summary>
        /// Same shape as ConstructSSOURL, but aimed at the auto-login page with the locally
        /// encrypted token.
        /// </summary>
        public static string ConstructSSOURLForAutoLogin(string strSSORedirectUrl, string UserId, string Password, bool RememberMe)
        {
            string VendorTokenNew = GetVendorToken(strSSORedirectUrl, UserId, Password, RememberMe);
            string URLRedirectSSO = SSO_BASE_URL + "AutoLogin.aspx?vi=" + VendorIdentifier + "&vt=" + VendorTokenNew;
            return URLRedirectSSO;
        }

        #endregion
        #endregion

        #region Logout

        /// <summary>
        /// On success the decrypted token is also stored in the session under "token", so this
        /// needs a current request with session state.
        /// </summary>
        public static string CustomerTokenDecrypt(string ct)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            EVROLIN.Data.SSOLoginWS.CustomerTokenDecryptResult result =
                SSOLoginProxy.CustomerTokenDecrypt(VendorUserName, VendorPassword, VendorBlock, ct);

            if (result != null && !string.IsNullOrEmpty(result.CustomerToken))
            {
                System.Web.HttpContext.Current.Session["token"] = result.CustomerToken;
                return result.CustomerToken;
            }

            return null;
        }

        /// <summary>
        /// An empty ct returns null without calling the service.
        /// </summary>
        public static string TIMSSCustomerIdentifierGet(string ct)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            if (!string.IsNullOrEmpty(ct))
            {
                EVROLIN.Data.SSOLoginWS.TIMSSCustomerIdentifierGetResult result =
                    SSOLoginProxy.TIMSSCustomerIdentifierGet(VendorUserName, VendorPassword, ct);

                if (result != null && !string.IsNullOrEmpty(result.CustomerIdentifier))
                {
                    return result.CustomerIdentifier;
                }
            }

            return null;
        }

        /// <summary>
        /// The service result is discarded, so callers get no sign of success or failure.
        /// </summary>
        public static void LogoutUser(string ct)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerLogoutResult result =
                    SSOLoginProxy.SSOCustomerLogout(VendorUserName, VendorPassword, ct);
        }

        #endregion

        #region ChangePassword, ChangeUserName
        /// <summary>
        /// Finds the username by email, checks the current password against it, then sets
        /// confirmpassword as the new password by email; a failed lookup or check returns false.
        /// </summary>
        public static bool ChangePassword(string email, string currentpassword, string confirmpassword)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            EVROLIN.Data.SSOLoginWS.SSOCustomerGetResult loginResult = SSOLoginProxy.SSOCustomerGetByEmail(VendorUserName, VendorPassword, email);
            if (loginResult != null)
            {
                EVROLIN.Data.SSOLoginWS.CustomerAuthenticateAndGetCustomerIdResult oldresult = SSOLoginProxy.CustomerAuthenticateAndGetId(
                    VendorUserName, VendorPassword, loginResult.UserName, currentpassword);
                if (oldresult.Result == true)
                {
                    EVROLIN.Data.SSOLoginWS.SSOCustomerUpdateResult result = SSOLoginProxy.SSOCustomerUpdatePassword(VendorUserName, VendorPassword, email, confirmpassword);
                    return result.Result;

                }
            }
            return false;
        }

        public static bool ChangeUserName(string email, string username)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerUpdateResult result = SSOLoginProxy.SSOCustomerUpdateUserName(VendorUserName, VendorPassword, email, username);
            return result.Result;

        }

        /// <summary>
        /// Alias that forwards to ChangeUserName.
        /// </summary>
        public static bool SSOCustomerUpdateUsername(string email, string username)
        {
            return ChangeUserName(email, username);
        }

        public static bool SSOCustomerUpdatePassword(string email, string password)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerUpdateResult result = SSOLoginProxy.SSOCustomerUpdatePassword(VendorUserName, VendorPassword, email, password);
            return result.Result;
        }

        /// <summary>
        /// Unlike IsUsernameInSSO, this ignores the disabled flag, so a disabled account still
        /// returns true.
        /// </summary>
        public static bool CheckUserName(string username)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;

            EVROLIN.Data.SSOLoginWS.SSOCustomerGetResult loginResult = SSOLoginProxy.SSOCustomerGetByUsername(VendorUserName, VendorPassword, username);
            if (loginResult != null && loginResult.UserExists == true)
            {
                return true;
            }
            else
                return false;

        }
        #endregion

        #region Register
        public static bool SSOCustomerRegister(string username, string password, string email, string firstname, string lastname)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.SSOCustomerRegisterResult result = SSOLoginProxy.SSOCustomerRegister(VendorUserName, VendorPassword, username, password, email, firstname, lastname);
            return result.Result;
        }

        /// <summary>
        /// Stores the id as "MasterCustomerId|SubCustomerId", the form Login splits; "000123" and 0
        /// give "000123|0".
        /// </summary>
        public static bool TIMSSCustomerIdentifierSet(string username, string MasterCustomerId, int SubCustomerId)
        {
            EVROLIN.Data.SSOLoginWS.service SSOLoginProxy = new EVROLIN.Data.SSOLoginWS.service();
            SSOLoginProxy.Url = SSOWebReferenceURL;
            EVROLIN.Data.SSOLoginWS.TIMSSCustomerIdentifierSetResult result = SSOLoginProxy.TIMSSCustomerIdentifierSet(VendorUserName, VendorPassword, username, MasterCustomerId + "|" + SubCustomerId);
            return result.Result;
        }
        #endregion

    }
}
