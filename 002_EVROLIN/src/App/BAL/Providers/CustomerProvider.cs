/*
 * Handles customer account work for the site. SSO URL construction, login, logout, token handling
 * and credential changes are forwarded to SSOProvider, profile loading goes through AppProvider,
 * and address creation goes through BusinessLayer. GetCustomerInfo carries the only real logic: it
 * loads the user record, works out membership, writes membership and name into the ASP.NET
 * session, triggers address and card fetches, then maps the record into a Customer. Login turns
 * the SSO result into an Identity only when a master customer id is present.
 */
using Shopping.Data;
using App.BO;

namespace App.BAL.Providers
{
    public class CustomerProvider
    {
        /// <summary>
        /// Get the SSO redirection URl
        /// </summary>
        /// <returns></returns>
        public string GetSSORedirectURL(string SSOUrl, string SSORedirectUrl, string VendorPassword, string VendorBlock, string VendorIdentifier, string VendorUserName)
        {
            // Only SSORedirectUrl reaches the provider, so this gives the same result as
            // ConstructSSOURL below for the same URL.
            return SSOProvider.ConstructSSOURL(SSORedirectUrl);
        }


        public void SSOCustomerLogout(string VendorUserName, string VendorPassword, string Token)
        {
            // Only the token is passed to the provider.
            SSOProvider.LogoutUser(Token);
        }

        /// <summary>
        /// Get the Customer Information
        /// </summary>
        /// <param name="masterid"></param>
        /// <returns></returns>
        public object GetCustomerInfo(string masterid)
        {
            Customer customer = null;
            // The lookup and the calls below use sub-customer id 0. A null record gives a null
            // result and leaves the session untouched.
            var res = AppProvider.APIGetUserInfoById(masterid, 0);
            if (res != null)
            {
                bool IsMember = false;

                //check if customer is a member
                IsMember = AppProvider.CheckIfCustomerIsMember(masterid, 0);

                // A customer counts as a member when CheckIfCustomerIsMember says so; otherwise
                // the record's IsEmployeeRelationExist decides. For example, a check result of
                // false with an employee relation of true still gives a member.
                IsMember = (IsMember == true ? true : res.IsEmployeeRelationExist);

                // Needs a live HTTP request, since HttpContext.Current is null outside one. The
                // session holds the CustomerType enum value cast to int, not the bool.
                System.Web.HttpContext.Current.Session["CustomerIsMember"] = (IsMember == true ? (int)Enums.CustomerType.IsMember : (int)Enums.CustomerType.IsNonMember);
                System.Web.HttpContext.Current.Session["CustomerName"] = res.LabelName;

                // Both results are discarded here; the calls are made only for what the provider
                // does when it fetches addresses and cards.
                AppProvider.GetCustomerAddresses(masterid, 0);
                AppProvider.GetCustomerCC(masterid, 0);

                // DOB is formatted with the current culture's short date pattern, so its text
                // depends on the server culture. SubCustomerId comes from the record, not from the
                // 0 used in the lookup.
                customer = new Customer
                {
                    CurrencyCodeString = res.CurrencyCode,
                    CustomerClassCodeString = res.CustomerClassCode,
                    Email = res.Email,
                    FirstName = res.FirstName,
                    LastName = res.LastName,
                    LabelName = res.LabelName,
                    MasterCustomerId = masterid,
                    Phone = res.PrimaryPhone,
                    SubCustomerId = res.SubCustomerId,
                    IsMember = IsMember,
                    DOB = res.BirthDate.ToShortDateString(),
                    Gender = res.Gender,
                    JobTitle = res.Title,
                    MiddleName = res.MiddleName,
                    Prefix = res.Prefix,
                    Race = res.Race,
                    Suffix = res.Suffix,
                    PrimaryAddressId = res.PrimaryAddressId
                };

            }
            return customer;

        }

        /// <summary>
        /// Create the customer address
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public object CreateCustomerAddress(AddressInput a)
        {
            // Delegates to a new BusinessLayer instance and returns its result unchanged.
            var addressSaveResult = new BusinessLayer().CreateCustomerAddress(a);
            return addressSaveResult;
        }


        /// <summary>
        /// Login
        /// </summary>
        /// <param name="Email"></param>
        /// <param name="Password"></param>
        public Identity Login(string Email, string Password)
        {
            var customer = SSOProvider.Login(Email, Password);

            // A customer with a null or empty MasterCustomerId counts as a failed login and gives
            // null, the same as a null customer.
            if (customer != null && !string.IsNullOrEmpty(customer.MasterCustomerId))
            {
                return new Identity { MasterCustomerId = customer.MasterCustomerId, SubCustomerId = customer.SubCustomerId };
            }
            else
                return null;
        }

        /// <summary>
        /// Construct SSO URL for automatically log in the site
        /// </summary>
        /// <param name="strSSORedirectUrl"></param>
        /// <param name="UserId"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public string ConstructSSOURLForAutoLogin(string strSSORedirectUrl, string UserId, string Password, bool RememberMe)
        {
            return SSOProvider.ConstructSSOURLForAutoLogin(strSSORedirectUrl, UserId, Password, RememberMe);
        }

        /// <summary>
        /// Customer token decrypt for separate login
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public string CustomerTokenDecrypt(string ct)
        {
            return SSOProvider.CustomerTokenDecrypt(ct);
        }

        /// <summary>
        /// Custoemr identifier
        /// </summary>
        /// <param name="ctd"></param>
        /// <returns></returns>
        public string TIMSSCustomerIdentifierGet(string ctd)
        {
            return SSOProvider.TIMSSCustomerIdentifierGet(ctd);
        }

        public string ConstructSSOURL(string returnURL)
        {
            return SSOProvider.ConstructSSOURL(returnURL);
        }

        /// <summary>
        /// Change Password
        /// </summary>
        /// <param name="email"></param>
        /// <param name="currentpassword"></param>
        /// <param name="confirmpassword"></param>
        /// <returns></returns>
        public bool ChangePassword(string email, string currentpassword, string confirmpassword)
        {
            return SSOProvider.ChangePassword(email, currentpassword, confirmpassword);
        }
        /// <summary>
        /// Change USerName
        /// </summary>
        /// <param name="email"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public bool ChangeUserName(string email, string username)
        {
            return SSOProvider.ChangeUserName(email, username);
        }

        public bool CheckUserName(string username)
        {
            return SSOProvider.CheckUserName(username);
        }
    }
}
