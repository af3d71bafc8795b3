/*
 * Sits between the pages and the data providers. Most members pass their arguments unchanged to
 * AppProvider or SSOProvider. The rest turn provider records into page models such as UserInfo,
 * ProductInfo, BadgeInfo, ReviewInfo and ConfirmationInfo. Meeting registration goes through
 * GetProducts and GetBadges, which build a product tree for each attendee. GetReviewInfo then
 * turns that tree into order entry lines and creates or updates the order, and SavePayment or
 * ZeroBalance settles it and reads back its summary. Within this class the only shared state is
 * the login URL read from configuration and the HTTP session, which UpdateCartItem reads and
 * GetCustomerInfo writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVROLIN.Data;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Net;
using System.Data;
using App.BO;
using SSOProvider = Shopping.Data.SSOProvider;
using MessageResult = Shopping.Data.DataObjects.MessageResult;
using SELECTOPTION = Shopping.Data.DataObjects.SELECTOPTION;
using CustomerAddressStructure = Shopping.Data.DataObjects.CustomerAddressStructure;
using CustomerPhoneStructure = Shopping.Data.DataObjects.CustomerPhoneStructure;
using PriceObject = Shopping.Data.DataObjects.PriceObject;

namespace EVROLIN.Business
{
    /// <summary>
    /// Most members are static. ChangePassword, ChangeUserName, CheckUserName, GetStates,
    /// GetCustomerInfo and APIPayOrder are instance methods, so callers need a BusinessLayer object
    /// only to reach those six.
    /// </summary>
    public class BusinessLayer
    {
        /// <summary>
        /// Read from the LoginURL app setting once, when the type is first used, and kept for the
        /// life of the application domain. GetLoginURL builds every login link from this value by
        /// adding a returnURL query parameter.
        /// </summary>
        static string VELNEVEXLoginURL = ConfigurationManager.AppSettings["LoginURL"];

        /// <summary>
        /// This member and the run of members after it forward straight to AppProvider with the
        /// same arguments in the same order. Any argument checking, null handling or error
        /// reporting is whatever the provider does; this layer adds none.
        /// </summary>
        public static bool HasMembeship(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.HasMembeship(MasterCustomerId, SubCustomerId);
        }

        /// <summary>
        /// PrimaryOnly is passed through untouched, so any filtering to primary memberships is done
        /// by the provider, not here.
        /// </summary>
        public static List<OrderDetailInfo> GetActiveMemberships(string MasterCustomerId, int SubCustomerId, bool PrimaryOnly)
        {
            return AppProvider.GetActiveMemberships(MasterCustomerId, SubCustomerId, PrimaryOnly);
        }

        public static List<OrderDetailInfo> GetActiveGroups(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetActiveGroups(MasterCustomerId, SubCustomerId);
        }

        public static List<OrderDetailInfo> GetActivSubscription(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetActivSubscription(MasterCustomerId, SubCustomerId);
        }

        public static bool isOutreachMembership(long ProductId)
        {
            return AppProvider.isOutreachMembership(ProductId);
        }

        /// <summary>
        /// The education, student chapter and employer members return the provider's Response
        /// object as is. Callers read the outcome and any data from that object, not from a value
        /// shaped by this layer.
        /// </summary>
        public static AppProvider.Response GetCustomerEducations(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetCustomerEducations(MasterCustomerId, SubCustomerId);
        }
        /// <summary>
        /// BeginDate and EndDate are non-nullable DateTime values, so the caller must supply a
        /// concrete date even where a record has no real end.
        /// </summary>
        public static AppProvider.Response SaveCustomerEducations(string MasterCustomerId, int SubCustomerId, long CustomerEducationId, string ProgDegreeCode, string ProgTypeCode, string Institution, string InstitutionName, DateTime BeginDate, DateTime EndDate)
        {
            return AppProvider.SaveCustomerEducations(MasterCustomerId, SubCustomerId, CustomerEducationId, ProgDegreeCode, ProgTypeCode, Institution, InstitutionName, BeginDate, EndDate);
        }

        public static AppProvider.Response DeleteCustomerEducations(string MasterCustomerId, int SubCustomerId, long CustomerEducationId)
        {
            return AppProvider.DeleteCustomerEducations(MasterCustomerId, SubCustomerId, CustomerEducationId);
        }

        public static AppProvider.Response GetStudentChapterMemberships(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetStudentChapterMemberships(MasterCustomerId, SubCustomerId);
        }
        /// <summary>
        /// CustomerRelationshipId and RelatedMasterCustomerId are forwarded as given. The link to
        /// the related customer is recorded by the provider, not checked here.
        /// </summary>
        public static AppProvider.Response SaveStudentChapterMemberships(string MasterCustomerId, int SubCustomerId, long CustomerRelationshipId, string RelatedMasterCustomerId, DateTime BeginDate, DateTime EndDate)
        {
            return AppProvider.SaveStudentChapterMemberships(MasterCustomerId, SubCustomerId, CustomerRelationshipId, RelatedMasterCustomerId, BeginDate, EndDate);
        }

        public static AppProvider.Response DeleteRelationship(string MasterCustomerId, int SubCustomerId, long CustomerRelationshipId)
        {
            return AppProvider.DeleteRelationship(MasterCustomerId, SubCustomerId, CustomerRelationshipId);
        }

        public static AppProvider.Response GetEmployer(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetEmployer(MasterCustomerId, SubCustomerId);
        }

        /// <summary>
        /// All twelve arguments are forwarded in the same order. A new employer field means
        /// changing this signature and the provider's together, and keeping the positions aligned.
        /// </summary>
        public static AppProvider.Response SaveEmployer(string MasterCustomerId, int SubCustomerId, long CustomerRelationshipId, string RelatedMasterCustomerId, string RelatedName, DateTime BeginDate, DateTime EndDate, string EmployerClassification, string Department, string IndustryType, string TypeOfWork, bool PrimaryEmployerFlag)
        {
            return AppProvider.SaveEmployer(MasterCustomerId, SubCustomerId, CustomerRelationshipId, RelatedMasterCustomerId, RelatedName, BeginDate, EndDate, EmployerClassification, Department, IndustryType, TypeOfWork, PrimaryEmployerFlag);
        }

        public static void CreateSFProspect_removed(string masterCustomerId, int subCustomerId, string membership)
        {
            // The prospect creation was removed from the data layer; nothing is left to call.
        }

        public static AppProvider.Response DeleteEmployer(string MasterCustomerId, int SubCustomerId, long CustomerRelationshipId)
        {
            return AppProvider.DeleteEmployer(MasterCustomerId, SubCustomerId, CustomerRelationshipId);
        }




        /// <summary>
        /// Forwards all eleven arguments in the order received. The cycle dates and
        /// OriginalOrderNumber reach the provider unchanged, so any pricing rule tied to them lives
        /// there.
        /// </summary>
        public static AppProvider.Response GetGroupProductsWithPrice(string FLOW, string SP, string ProductClassCode, string MasterCustomerId, int SubCustomerId, long productId, string RateStructure, string RateCode, DateTime CycleBeginDate, DateTime CycleEndDate, string OriginalOrderNumber)
        {
            return AppProvider.GetGroupProductsWithPrice(FLOW, SP, ProductClassCode, MasterCustomerId, SubCustomerId, productId, RateStructure, RateCode, CycleBeginDate, CycleEndDate, OriginalOrderNumber);
        }

        public static AppProvider.Response GetDonations()
        {
            return AppProvider.GetDonations();
        }

        /// <summary>
        /// CurrentMembershipID is forwarded as a long. This layer gives no meaning to zero or any
        /// other particular value.
        /// </summary>
        public static AppProvider.Response GetProductsWithPrice(string MasterCustomerId, int SubCustomerId, long CurrentMembershipID)        
        {
            return AppProvider.GetProductsWithPrice(MasterCustomerId, SubCustomerId, CurrentMembershipID);
        }

        public static string GetProductCode(long ProductId)
        {
            return AppProvider.GetProductCode(ProductId);
        }


        /// <summary>
        /// Builds the meeting listing. Each product's MeetingUrl is set to its own page when that
        /// page answers a HEAD request, or to a shared calendar page when it does not. The list is
        /// then ordered by meeting start and end.
        /// </summary>
        public static List<ProductListingInfo> GetListing()
        {
            List<ProductListingInfo> list = AppProvider.GetListing();
            string urlstring;
            if (list != null && list.Count > 0)
            {
                foreach (ProductListingInfo Product in list)
                {

                    // The candidate page is the configured base with the product code lower-cased
                    // and appended. For example, code "AB12" on a base ending in a slash yields
                    // that base followed by "ab12". A missing base setting is treated as an empty
                    // string by the concatenation.
                    urlstring = ConfigurationManager.AppSettings["siamorgmtgbaseurl"] + Product.ProductCode.ToLower();
                    // Each product costs one network round trip with a five second timeout, made
                    // one after another. A listing of ten unreachable pages can take about fifty
                    // seconds before this method returns.
                    if (UrlIsValid(urlstring))
                        Product.MeetingUrl = urlstring;
                    else
                        Product.MeetingUrl = ConfigurationManager.AppSettings["siamorgmtgcalendarurl"];

                }

                // OrderBy and ThenBy are stable sorts, so meetings with equal start and end dates
                // keep the order the provider returned them in.
                List<ProductListingInfo> listresult = list.OrderBy(x => x.MeetingStartDate).ThenBy(x => x.MeetingEndDate).ToList();

                return listresult;
            }
            else
            {
                // An empty or null provider result gives null, not an empty list, so callers must
                // check for null before enumerating.
                return null;
            }
        }

        /// <summary>
        /// Returns true only when a HEAD request to the address gets a response with a status from
        /// 100 to 399. Every other outcome returns false: an error status, a timeout, a name that
        /// does not resolve, a malformed address, or any other exception.
        /// </summary>
        public static bool UrlIsValid(string url)
        {
            try
            {
                // A scheme other than http or https does not produce an HttpWebRequest, so the
                // cast yields null. The property set on the next line then throws and is caught by
                // the general handler below, which returns false.
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Timeout = 5000; // set the timeout to 5 seconds to keep the user from waiting too long for the page to load
                // HEAD asks only for the status and headers, so checking a page does not download
                // its body.
                request.Method = "HEAD"; // Get only the header information -- no need to download any content

                // HttpWebRequest throws WebException for error statuses rather than returning
                // them. In practice, responses that reach the status checks below are almost
                // always the ones that succeeded.
                var response = request.GetResponse() as HttpWebResponse;
                int statusCode = (int)response.StatusCode;
                // The response is closed before its status is examined so the underlying
                // connection is released whichever branch is taken.
                response.Close();
                // The range 100 to 399 includes redirects, so a page that redirects elsewhere
                // still counts as valid.
                if (statusCode >= 100 && statusCode < 400) //Good requests
                {
                    return true;
                }
                else if (statusCode >= 500 && statusCode <= 510) //Server Errors
                {
                    return false;
                }
            }
            catch (WebException webEx)
            {
                // An error status still carries a response object. Closing it frees the
                // connection, as on the success path.
                if (webEx.Response != null)
                    webEx.Response.Close();
                // ProtocolError covers the server answering with an error status such as 404.
                // Other WebException kinds, such as Timeout or NameResolutionFailure, skip this
                // check and reach the final return false.
                if (webEx.Status == WebExceptionStatus.ProtocolError) //400 errors
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are written only to debug output, which is usually not
                // seen in a release build, and the method then returns false.
                System.Diagnostics.Debug.WriteLine("UrlIsValid:" + ex.Message);
            } return false;
        }

        /// <summary>
        /// Writes the badges on each meeting product back to its existing order line, then writes
        /// the same badge set to each of that product's sub-product lines. Each save goes through
        /// APISaveBadgesInExistingOrder using that line's order number and line number.
        /// </summary>
        public static bool SaveBadgeInOrder(UserInfo user)
        {
           List<SavedBadgeParameters> badgeinfo = new List<SavedBadgeParameters>();
            // A null user, a null product list or an empty product list skips all saving, and the
            // method still returns true.
            if (user != null && user.MTGProducts != null && user.MTGProducts.Count > 0)
            {
                foreach (ProductInfo Product in user.MTGProducts)
                {
                    // One list object is reused: it is cleared and refilled before each provider
                    // call, so each call receives only the badges built just before it.
                    badgeinfo.Clear();
                    // Product.Badges is enumerated without a null check, so every product in
                    // MTGProducts is expected to carry a badge list, even an empty one.
                    foreach (BadgeInfo badge in Product.Badges)
                    {
                        SavedBadgeParameters newparameter = new SavedBadgeParameters();
                        newparameter.NickName = badge.NickName;
                        newparameter.FirstName = badge.FirstName;
                        newparameter.LastName = badge.LastName;
                        newparameter.FullName = badge.FullName;
                        newparameter.Company = badge.Company;
                        newparameter.City = badge.City;
                        newparameter.State = badge.State;
                        badgeinfo.Add(newparameter);
                    }

                    // The main product's badges are saved against the product's own order line
                    // before any sub-product lines are handled.
                    AppProvider.APISaveBadgesInExistingOrder(Product.OrderNo, Product.OrderLineNumber, badgeinfo); 
                    if (Product.SubProducts != null && Product.SubProducts.Count > 0)
                    {
                        foreach (SubProductsInfo subproduct in Product.SubProducts)
                        {
                            bool isSuccess;
                            badgeinfo.Clear();
                            // Sub-product lines are filled from the parent product's Badges, not
                            // from any badges held on the sub-product itself.
                            foreach (BadgeInfo badge in Product.Badges)
                            {
                                SavedBadgeParameters newparameter = new SavedBadgeParameters();
                                newparameter.NickName = badge.NickName;
                                newparameter.FirstName = badge.FirstName;
                                newparameter.LastName = badge.LastName;
                                newparameter.FullName = badge.FullName;
                                newparameter.Company = badge.Company;
                                newparameter.City = badge.City;
                                newparameter.State = badge.State;
                                badgeinfo.Add(newparameter);
                            }
                            isSuccess = AppProvider.APISaveBadgesInExistingOrder(subproduct.OrderNo, subproduct.OrderLineNumber, badgeinfo); 
                        }
                    }
                    
                }
            }
            // The value is true once the loops finish. The provider results for the individual
            // lines are not combined into it.
            return true;
        }

        public static string GetLabelName(string mcid, int scid)
        {
            return AppProvider.GetLabelName(mcid, scid);
        }

        public static bool IsCustomerActive(string mcid, int scid, ref string CustomerType)
        {
            return AppProvider.IsCustomerActive(mcid, scid, ref CustomerType);
        }

        /// <summary>
        /// Wraps the provider's boolean in a MessageResult. On failure the message quotes the code
        /// the user typed, so an entry of "SPRING" gives "The SPRING you entered was not found...".
        /// </summary>
        public static MessageResult ApplyPromoCode(string promocode)
        {
            bool success = AppProvider.APIApplyPromoCode(promocode);
            if (!success)
            {
                return new MessageResult() { Status = false, ErrorMessage = "The " + promocode + " you entered was not found. It may no longer be valid, or it may not have been entered properly." };
            }
            else
                return new MessageResult() { Status = true };
            
        }

        /// <summary>
        /// Fetches the receipt types accepted for e-commerce and maps each one to a CCInfo with its
        /// code, description and type. ErrorMessage is passed by reference so the provider can
        /// report a failure to the caller.
        /// </summary>
        public static List<CCInfo> GetCCTypes(ref string ErrorMessage)
        {
             List<CCInfo> list=new List<CCInfo>();
            List<ValidCreditCardParameters> ccinfos = AppProvider.APIGetValidReceiptsForECommerceBatch(true, ref ErrorMessage);
            // The error check comes first, so a non-empty message from the provider makes the
            // result null even if a list was also returned.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return null;
            } 
            else if (ccinfos != null && ccinfos.Count > 0)
            {
                foreach (ValidCreditCardParameters p in ccinfos)
                {
                    CCInfo ccinfo = new CCInfo();
                    ccinfo.ReceiptCode = p.ReceiptCode;
                    ccinfo.ReceiptDescription = p.ReceiptDescription;
                    ccinfo.ReceiptType = p.ReceiptType;
                    list.Add(ccinfo);
                }
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Reads scid.Value, so a caller must pass a sub-customer id that has a value. An empty
        /// nullable throws InvalidOperationException here. The string returned is used by
        /// SearchUserByEmail as the user's existing OrderNo for the meeting.
        /// </summary>
        public static string VerifyIfAlreadyRegistered(long PID, string mcid, int? scid)
        {
            return AppProvider.APIIsUserAlreadyRegisteredForMeeting(PID, mcid, scid.Value);
        }

        public static bool isValidProduct(long ProductId)
        {
            return HelperFunctions.isValidProduct(ProductId);
        }

        /// <summary>
        /// True only when the username is non-empty and the SSO provider reports it. The empty
        /// check comes first, so SSOProvider is never asked about an empty or null name.
        /// </summary>
        public static bool SearchUserByForLogin(string username)
        {
            if (!string.IsNullOrEmpty(username) && SSOProvider.IsUsernameInSSO(username) )
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Finds customers for meeting registration in one of two modes. Login mode requires an
        /// email known to SSO and expects a single customer record. Blind mode, for users who are
        /// not logged in, accepts any combination of email, names and phone and may return many
        /// matches. Each full match is tagged with the order number of any existing registration
        /// for ProductId.
        /// </summary>
        public static SearchUserByEmailResult SearchUserByEmail(bool isLogin, long ProductId, string Email, string FirstName, string LastName, string PhoneNumber)
        {
            SearchUserByEmailResult result = new SearchUserByEmailResult();
            APIGetUserInfoResult user;
            if (isLogin)
            {
                // In login mode a missing email returns null rather than an empty result, so
                // callers must handle both null and a result with no users.
                if (string.IsNullOrEmpty(Email))
                {
                   return null;
                }
                
                // Login mode stops here with null when SSO does not know the email. Customer
                // records are searched only after SSO confirms the name.
                if (!SSOProvider.IsUsernameInSSO(Email)) 
                {
                   return null;
                }
                else
                {
                    user = AppProvider.APIGetUserInfo(Email, FirstName, LastName, PhoneNumber);
                    // A provider message is copied into the result even when users were also
                    // returned. The two are not exclusive.
                    if (user != null && !string.IsNullOrEmpty(user.Message))
                    {
                        result.Message = user.Message;
                    }
                    if (user != null && user.userinfos != null)
                    {
                        CustomerOutputParameters[] users = user.userinfos;
                        // Exactly one non-null match in login mode is expanded into a full
                        // UserInfo. Its OrderNo comes from VerifyIfAlreadyRegistered, so a
                        // non-empty OrderNo means this customer already has an order for
                        // ProductId.
                        if (users.Length == 1 && users[0] != null)
                        {
                            string OrderNo = VerifyIfAlreadyRegistered(ProductId, users[0].MasterCustomerId, users[0].SubCustomerId);
                            result.userinfos = new List<UserInfo>
                    {
                            new UserInfo(){MasterCustomerId = users[0].MasterCustomerId, SubCustomerId=users[0].SubCustomerId,Email=Email,
                        FirstName = users[0].FirstName , LastName = users[0].LastName,
                        BillingAddress = users[0].BillingAddress, PrimaryPhone=users[0].PrimaryPhone,
                        Affiliate=users[0].Affiliate, LabelName=users[0].LabelName, Company=users[0].Company, 
                        Title=users[0].Title, OrderNo=OrderNo, isActive=users[0].isActive, CUSTOMERCLASS=users[0].CUSTOMERCLASS}};
                        }
                        else if (users.Length > 0 && users[0] != null)
                        {
                            result.userinfos = new List<UserInfo>
                   {
                            new UserInfo(){Email = Email, LabelName = users[0].Email}};
                        }
                    }
                }
            }
            else //else from blind search--Only when user is not loggedin
            {
                // When no criterion is given at all, no search runs and the method returns an
                // empty result whose userinfos stays null.
                if (!string.IsNullOrEmpty(Email) || !string.IsNullOrEmpty(FirstName) ||
                   !string.IsNullOrEmpty(LastName) || !string.IsNullOrEmpty(PhoneNumber))
                {
                    user = AppProvider.APIGetUserInfo(Email, FirstName, LastName, PhoneNumber);
                    if (user != null && !string.IsNullOrEmpty(user.Message))
                    {
                        result.Message = user.Message;
                    }
                    if (user != null && user.userinfos != null && user.userinfos.Length > 0)
                    {
                        CustomerOutputParameters[] users = user.userinfos;
                        List<UserInfo> userinfos = new List<UserInfo>();
                        foreach (CustomerOutputParameters u in users)
                        {
                            // Null entries in the provider array are skipped rather than mapped,
                            // so userinfos can be shorter than the array returned.
                            if (u != null)
                            {
                                string OrderNo = VerifyIfAlreadyRegistered(ProductId, u.MasterCustomerId, u.SubCustomerId);
                                userinfos.Add(new UserInfo(){MasterCustomerId = u.MasterCustomerId, SubCustomerId = u.SubCustomerId
                            , Email=u.Email,FirstName = u.FirstName , LastName = u.LastName,BillingAddress = u.BillingAddress,
                            PrimaryPhone= u.PrimaryPhone, Affiliate=u.Affiliate, LabelName=u.LabelName, Company=u.Company, 
                            Title=u.Title, OrderNo=OrderNo, isActive=u.isActive, CUSTOMERCLASS=u.CUSTOMERCLASS});
                            }
                        }
                        result.userinfos = userinfos;
                    }
                }
            }
            // Outside the two early exits in login mode the result object is never null, though
            // its userinfos may be.
            return result;
        }

        /// <summary>
        /// Authenticates through the provider, then loads the full profile by the returned customer
        /// ids. Null means either the credentials failed, no MasterCustomerId came back, or the
        /// profile lookup found nothing.
        /// </summary>
        public static UserInfo Login(string username, string Password)
        {
            CustomerOutputParameters p = AppProvider.Login(username, Password);
            if (p != null && !string.IsNullOrEmpty(p.MasterCustomerId))
            {
                UserInfo userinfo = APIGetUserInfoById(p.MasterCustomerId, p.SubCustomerId);
                if (userinfo != null)
                {
                    return userinfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the provider's customer record to UserInfo, copying identity, contact, billing and
        /// demographic fields. Two fields are normalised on the way: the country code and the birth
        /// date.
        /// </summary>
        public static UserInfo APIGetUserInfoById(string MasterCustomerId, int SubCustomerId)
        {
            CustomerOutputParameters p = AppProvider.APIGetUserInfoById(MasterCustomerId, SubCustomerId);
            if (p != null)
            {
                UserInfo userinfo = new UserInfo() { MasterCustomerId = p.MasterCustomerId, SubCustomerId = p.SubCustomerId, ReleatedMasterCustomerId = p.RelatedMasterCustomerId, CustomerClass = p.CustomerClass, Email = p.Email, LastName = p.LastName,
                    FirstName = p.FirstName, LabelName = p.LabelName, Company = p.Company, Title = p.Title, JobFunction = p.JobFunction, BillingAddress = p.BillingAddress, PrimaryPhone = p.PrimaryPhone, Affiliate = p.Affiliate,
                    BillingAddress1 = p.BillingAddress1, BillingAddress2 = p.BillingAddress2, BillingCity = p.BillingCity, BillingState = p.BillingState, BillingPostalcode = p.BillingPostalcode
                };
                // An empty billing country becomes "USA", so address forms always get a country to
                // preselect.
                userinfo.BillingCountryCode = !string.IsNullOrEmpty(p.BillingCountryCode) ? p.BillingCountryCode : "USA";
                userinfo.PrimaryAddressId = p.PrimaryAddressId;
                userinfo.MiddleName = p.MiddleName;
                userinfo.Prefix = p.Prefix;
                userinfo.Suffix = p.Suffix;
                // BirthDate is a non-nullable DateTime here. A year of 1900 is treated as no birth
                // date and shown as an empty string. Any other year is formatted with
                // ToShortDateString, which follows the current culture's short date pattern.
                var tmpdate = p.BirthDate;
                userinfo.BirthDate = tmpdate.Year == 1900 ? "" : p.BirthDate.ToShortDateString();
                userinfo.Race = p.Race;
                userinfo.Gender = p.Gender;
                userinfo.BirthYear = p.BirthYear;
                userinfo.UserName = p.UserName;
                userinfo.RecordType = p.RecordType;

                return userinfo;
            }
            else
                return null;
        }

        /// <summary>
        /// Converts the provider's meeting detail into MeetingInfo. The dates are kept both as
        /// DateTime values and as "M/d/yyyy" strings, which have no leading zeros; for example the
        /// fifth day of March becomes "3/5/" followed by the year. GetCalendar uses the DateTime
        /// values.
        /// </summary>
        public static MeetingInfo GetMeetingDetailInfo(long ProductId, string MasterCustomerId, int SubCustomerId)
        {
            MeetingOutputParameters meetingInfo = AppProvider.APIGetMeetingDetail(ProductId, MasterCustomerId, SubCustomerId);
            if (meetingInfo != null)
            {
                // ProductId comes from the argument, not from the provider record, and Description
                // and ProductName both hold the provider's ProductName.
                return new MeetingInfo() {  ProductId = ProductId, 
                    Description = meetingInfo.ProductName, 
                    BeginDate = meetingInfo.MeetingBeginDate.ToString("M/d/yyyy"), 
                    MeetingBeginDate = meetingInfo.MeetingBeginDate, 
                    EndDate = meetingInfo.MeetingEndDate.ToString("M/d/yyyy"), 
                    MeetingEndDate = meetingInfo.MeetingEndDate, 
                    MaxBadges = meetingInfo.YourPriceMaxBadges, 
                    Location = meetingInfo.Location,
                    ProductName = meetingInfo.ProductName,
                    ProductClassCode = meetingInfo.ProductClassCode,
                    AllowRegistrationforOther = meetingInfo.AllowRegistratationFlag
                };
            }
            else
                return null;
        }

        /// <summary>
        /// Returns a deep copy of a product list, creating new ProductInfo, SubProductsInfo and
        /// BadgeInfo objects so the copies can be edited without touching the originals. Only the
        /// properties assigned below are carried over; a property added to these types must also be
        /// added here or it will be lost in the copy.
        /// </summary>
        public static List<ProductInfo> DuplicateProducts(List<ProductInfo> input)
        {
            List<ProductInfo> output = new List<ProductInfo>();
            // A null or empty input gives an empty list, not null.
            if (input != null && input.Count > 0)
            {
                foreach (ProductInfo p in input)
                {
                    ProductInfo p1 = new ProductInfo();
                    p1.ProductId = p.ProductId;
                    p1.ProductCode = p.ProductCode;
                    p1.ProductType = p.ProductType;
                    p1.Description = p.Description;
                    p1.Price = p.Price;
                    p1.RateStructure = p.RateStructure;
                    p1.RateCode = p.RateCode;
                    p1.Selected = p.Selected;
                    p1.inOrder = p.inOrder;
                    p1.ProductTypeCode = p.ProductTypeCode;
                    p1.ProductClassCode = p.ProductClassCode;
                    p1.MinSessions = p.MinSessions;
                    p1.CycleBeginDate = p.CycleBeginDate;
                    p1.CycleEndDate = p.CycleEndDate;
                    p1.ListPrice = p.ListPrice;
                    p1.MemberPrice = p.MemberPrice;
                    p1.CurrencyCode = p.CurrencyCode;
                    p1.CurrencySymbol = p.CurrencySymbol;
                    p1.AllowSessionConflictFlag = p.AllowSessionConflictFlag;
                    p1.MaxFreeBadges = p.MaxFreeBadges;
                    // A product whose Badges list is null or empty leaves the copy's Badges as the
                    // ProductInfo default, not as a fresh empty list.
                    if (p.Badges != null && p.Badges.Count > 0)
                    {
                        List<BadgeInfo> badgeinfos = new List<BadgeInfo>();
                        foreach (BadgeInfo badge in p.Badges)
                        {
                            badgeinfos.Add(new BadgeInfo()
                            {
                                City = badge.City,
                                Company = badge.Company,
                                FirstName = badge.FirstName,
                                LastName = badge.LastName,
                                FullName = badge.FullName,
                                MasterCustomerId = badge.MasterCustomerId,
                                NickName = badge.NickName,
                                ProductId = badge.ProductId,
                                State = badge.State,
                                OrderLineNo=badge.OrderLineNo,
                                OrderNo= badge.OrderNo
                            });
                        }
                        p1.Badges = badgeinfos;
                    }
                    // Sub-products follow the same rule: an empty source list leaves SubProducts
                    // at its default on the copy.
                    if (p.SubProducts != null && p.SubProducts.Count > 0)
                    {
                        List<SubProductsInfo> subproduct = new List<SubProductsInfo>();
                        foreach (SubProductsInfo sub in p.SubProducts)
                        {
                            SubProductsInfo s1 = new SubProductsInfo();
                            s1.ProductId = sub.ProductId;
                            s1.ProductCode = sub.ProductCode;
                            s1.ProductType = sub.ProductType;
                            s1.Description = sub.Description;
                            s1.Price = sub.Price;
                            s1.StartDateTime = sub.StartDateTime;
                            s1.EndDateTime = sub.EndDateTime;
                            s1.ListPrice = sub.ListPrice;
                            s1.MemberPrice = sub.MemberPrice;
                            s1.CurrencyCode = sub.CurrencyCode;
                            s1.CurrencySymbol = sub.CurrencySymbol;
                            s1.MaxFreeBadges = sub.MaxFreeBadges;
                            s1.Selected = sub.Selected;
                            s1.inOrder = sub.inOrder;
                            if (sub.Badges != null && sub.Badges.Count > 0)
                            {
                                List<BadgeInfo> badgeinfos = new List<BadgeInfo>();
                                foreach (BadgeInfo badge in sub.Badges)
                                {
                                    badgeinfos.Add(new BadgeInfo()
                                    {
                                        City = badge.City,
                                        Company = badge.Company,
                                        FirstName = badge.FirstName,
                                        LastName = badge.LastName,
                                        FullName = badge.FullName,
                                        MasterCustomerId = badge.MasterCustomerId,
                                        NickName = badge.NickName,
                                        ProductId = badge.ProductId,
                                        State = badge.State,
                                        OrderLineNo = badge.OrderLineNo,
                                        OrderNo = badge.OrderNo
                                    });
                                }
                                s1.Badges = badgeinfos;
                        }
                            subproduct.Add(s1);
                        }

                        p1.SubProducts = subproduct;
                    }
                    output.Add(p1);
                }
            }
            return output;
        }

        /// <summary>
        /// Builds a one-element product list for a meeting: the meeting as the main product, its
        /// sessions as sub-products, and pre-filled badges where badges apply. It returns null when
        /// the provider has no detail for the meeting.
        /// </summary>
        public static List<ProductInfo> GetProducts(long ProductId, List<UserInfo> users, bool POSMode)
        {
            List<ProductInfo> products = null;
            // users[0] is always the person whose badges are built. In POS mode users[1] supplies
            // the ids used for pricing and session lookups, so the list must then hold at least
            // two users.
            string _mcid = users[0].MasterCustomerId;
            int _scid = users[0].SubCustomerId;
            if (POSMode)
            {
                _mcid = users[1].MasterCustomerId;
                _scid = users[1].SubCustomerId;
            }
            MeetingOutputParameters meetingInfo = AppProvider.APIGetMeetingDetail(ProductId, _mcid, _scid);
            if (meetingInfo != null)
            {
                // The minimum session count is fetched separately and stored on the main product.
                // This method does not enforce it.
                int MinSessions = AppProvider.GetMinSession(ProductId) ;
                // Sessions are looked up by the meeting id together with the detail's
                // ParentProduct, using the same pricing customer as the meeting detail.
                MeetingSessionOutputParameters sessionInfo = AppProvider.APIGetMeetingSessionsInfo(ProductId, meetingInfo.ParentProduct, _mcid, _scid);
                products = new List<ProductInfo>();
                List<SubProductsInfo> subproduct = new List<SubProductsInfo>();
                // The description prefers LongDescription and falls back to ProductName when that
                // is empty. Price, rate structure and rate code are the "your price" values for
                // the pricing customer.
                products.Add(new ProductInfo() {
                    ProductId = meetingInfo.ProductID,
                    ProductCode = meetingInfo.ProductCode,
                    ProductType = meetingInfo.ProductType,
                    Description = string.IsNullOrEmpty(meetingInfo.LongDescription)? meetingInfo.ProductName: meetingInfo.LongDescription,
                    Price = meetingInfo.YourPrice,
                    ProductTypeCode = meetingInfo.ProductTypeCode,
                    ProductClassCode = meetingInfo.ProductClassCode,
                    MinSessions = MinSessions,
                    RateStructure = meetingInfo.YourRateStructure,
                    RateCode = meetingInfo.YourRateCode,
                    CycleBeginDate = meetingInfo.MeetingBeginDate,
                    CycleEndDate = meetingInfo.MeetingEndDate,
                    ListPrice = meetingInfo.ListPrice,
                    MemberPrice = meetingInfo.MemberPrice,
                    CurrencySymbol = meetingInfo.CurrencySymbol,
                    CurrencyCode = meetingInfo.CurrencyCode,
                    MaxFreeBadges = meetingInfo.YourPriceMaxBadges,
                    AllowSessionConflictFlag = meetingInfo.AllowSessionConflictFlag,
                    Badges = GetBadges(users[0], meetingInfo.ProductID, meetingInfo.YourPriceMaxBadges)
                });
                
                // SessionCount gates whether sessions are read at all, but the loop runs over
                // Sessions.Count. The two are expected to agree.
                if (sessionInfo != null && sessionInfo.SessionCount>0)
                {
                    for (int ctr = 0; ctr < sessionInfo.Sessions.Count; ctr++)
                    {
                        // Only sessions whose ProductType is "BADGE" get badges, and they use the
                        // meeting's YourPriceMaxBadges rather than the session's own
                        // MaxFreeBadges. Every other session has Badges set to null.
                        subproduct.Add(new SubProductsInfo() { ProductId = sessionInfo.Sessions[ctr].ProductId, 
                            ProductCode = sessionInfo.Sessions[ctr].ProductCode, 
                            ProductType = sessionInfo.Sessions[ctr].ProductType, 
                            Description = sessionInfo.Sessions[ctr].SessionName, 
                            Price = sessionInfo.Sessions[ctr].YourPrice, 
                            StartDateTime= sessionInfo.Sessions[ctr].SessionStartDateTime,
                            EndDateTime = sessionInfo.Sessions[ctr].SessionEndDateTime,
                            ListPrice= sessionInfo.Sessions[ctr].ListPrice,
                            MemberPrice= sessionInfo.Sessions[ctr].MemberPrice,
                            CurrencySymbol= sessionInfo.Sessions[ctr].CurrencySymbol,
                            CurrencyCode= sessionInfo.Sessions[ctr].CurrencyCode,
                            IsBadgesEligible = sessionInfo.Sessions[ctr].isBadgesEliglible,
                            MaxFreeBadges=sessionInfo.Sessions[ctr].YourPriceMaxBadges,
                            Badges = sessionInfo.Sessions[ctr].ProductType=="BADGE"? GetBadges(users[0], sessionInfo.Sessions[ctr].ProductId, meetingInfo.YourPriceMaxBadges):null

                        });
                    }
                    // SubProducts is assigned only when there are sessions, so a meeting without
                    // sessions has a null SubProducts, not an empty list.
                    products[0].SubProducts = subproduct;
                }
            }
            return products;
        }

        /// <summary>
        /// Builds the badge list for one product. When the user already has an order, saved badges
        /// come first and are topped up to MaxBadges with copies of the user's own details. Without
        /// an order, the first badge holds the user's details and the rest are blank. A null user
        /// gives null.
        /// </summary>
        public static List<BadgeInfo> GetBadges(UserInfo user, long ProductId, int MaxBadges)
        {
            if (user != null)
            {
                List<BadgeInfo> badges = new List<BadgeInfo>();

                // A non-empty OrderNo means earlier badges may have been saved against that order,
                // so they are loaded first.
                if (!string.IsNullOrEmpty(user.OrderNo))
                {
                    List<SavedBadgeParameters> Savedbadges = AppProvider.APIGetSavedMeetingBadges(user.OrderNo, ProductId);
                    if (Savedbadges != null && Savedbadges.Count > 0)
                    {
                        foreach (SavedBadgeParameters b in Savedbadges)
                        {
                            BadgeInfo newbadge = new BadgeInfo();
                            newbadge.MasterCustomerId = user.MasterCustomerId;
                            newbadge.ProductId = b.ProductId;
                            newbadge.NickName = b.NickName;
                            newbadge.FirstName = b.FirstName;
                            newbadge.LastName = b.LastName;
                            newbadge.FullName = b.FullName;
                            newbadge.Company = b.Company;
                            newbadge.City = b.City;
                            newbadge.State = b.State;
                            newbadge.OrderNo = b.OrderNumber;
                            newbadge.OrderLineNo = b.OrderLineNumber;
                            badges.Add(newbadge);
                        }
                        // Top-up example: MaxBadges 3 with one saved badge gives that badge plus
                        // two badges filled from the user. If more badges are saved than MaxBadges
                        // allows, all saved badges are kept and none are added.
                        if(Savedbadges.Count < MaxBadges)
                        {
                            // Top-up badges use the FirstName as NickName and LabelName as
                            // FullName, with city and state taken from the billing address.
                            for (int ctr = 0; ctr < (MaxBadges - Savedbadges.Count); ctr ++)
                                badges.Add(new BadgeInfo() { MasterCustomerId = user.MasterCustomerId, ProductId = ProductId, NickName = user.FirstName, FirstName = user.FirstName, LastName = user.LastName, FullName = user.LabelName, Company = user.Company, City = user.BillingCity, State = user.BillingState });
                        } 
                    }
                    else
                    {
                        // With an order but nothing saved, MaxBadges copies of the user's details
                        // are created. MaxBadges 0 then yields an empty list.
                        if (MaxBadges > 0)
                        {
                            for (int ctr = 0; ctr < MaxBadges; ctr++)
                                badges.Add(new BadgeInfo() { MasterCustomerId = user.MasterCustomerId, ProductId = ProductId, NickName = user.FirstName, FirstName = user.FirstName, LastName = user.LastName, FullName = user.LabelName, Company = user.Company, City = user.BillingCity, State = user.BillingState });
                        }
                    }
                }
                else
                {
                    // Without an order the user's own badge is always added, even when MaxBadges
                    // is 0 or less, so this branch never returns an empty list.
                    badges.Add(new BadgeInfo() { MasterCustomerId = user.MasterCustomerId, ProductId = ProductId, NickName = user.FirstName, FirstName = user.FirstName, LastName = user.LastName, FullName = user.LabelName, Company = user.Company, City = user.BillingCity, State = user.BillingState });
                   // The remaining slots are blank. For example, MaxBadges 4 gives one filled
                   // badge and three blank ones with empty strings, not nulls, in every text
                   // field.
                   if (MaxBadges > 1)
                    {
                        for (int ctr =1; ctr < MaxBadges; ctr++)
                            badges.Add(new BadgeInfo() { MasterCustomerId = user.MasterCustomerId, ProductId = ProductId, NickName = "", FirstName = "", LastName = "", FullName = "", Company = "", City = "", State = "" });
                    }

                }
                return badges;
            }
            else
                return null;
        }

        /// <summary>
        /// Reads the badges saved on an order line for a product. Unlike GetBadges,
        /// MasterCustomerId comes from each saved row, and the order number and line number are not
        /// copied onto the badges.
        /// </summary>
        public static List<BadgeInfo> GetOrderBadges(string OrderNo, long ProductId)
        {

            List<BadgeInfo> badges = new List<BadgeInfo>();

            if (!string.IsNullOrEmpty(OrderNo))
            {

               
                List<SavedBadgeParameters> Savedbadges = AppProvider.APIGetSavedMeetingBadges( OrderNo,  ProductId);
                if (Savedbadges != null && Savedbadges.Count > 0)
                {
                    foreach (SavedBadgeParameters b in Savedbadges)
                    {
                        BadgeInfo newbadge = new BadgeInfo();
                        newbadge.NickName = b.NickName;
                        newbadge.FirstName = b.FirstName;
                        newbadge.LastName = b.LastName;
                        newbadge.FullName = b.FullName;
                        newbadge.Company = b.Company;
                        newbadge.City = b.City;
                        newbadge.State = b.State;
                        newbadge.MasterCustomerId = b.MasterCustomerId;
                        newbadge.ProductId = b.ProductId;
                        badges.Add(newbadge);
                    }
                    return badges;
                }
            }
            // Null is returned both when OrderNo is empty and when nothing is saved, never an
            // empty list.
            return null;
        }


        private static bool ProductIdInOption3(string ProductId, string Option3)
        {
            if (!string.IsNullOrEmpty(Option3))
            {
                Option3 = Option3.Replace(" ", "");
                string[] options = Option3.Split(',');
                return options.Contains(ProductId);
            }
            return false;
        }

        /// <summary>
        /// Builds the additional-information questionnaire for a meeting. Each question row becomes
        /// an entry with its category description, answer options and the customer's earlier
        /// answers marked. Entries are then sorted by SORT_ORDER. The result is null when the
        /// meeting has no questions.
        /// </summary>
        public static List<AdditionalOrderInfoList> GetAdditionalOrderInfo(string ProductId, string MasterCustomerId, int? SubCustomerId)
        {

            List<AdditionalOrderInfoList> infos = null;

            // The question category codes are loaded once per call and searched for every row,
            // rather than fetched per question.
            List<AppCodeParameters> appCodes = AppProvider.APIGetAppCodes("USR", "QUESTION_CATEGORY");
            System.Data.DataTable DTAdditionInfos = AppProvider.GetMeetingAddtionalInformations(ProductId);
            string category = string.Empty;
            int DisplayOrder = 0;
            if (DTAdditionInfos != null && DTAdditionInfos.Rows.Count > 0)
            {
                
                for (int ctr = 0; ctr < DTAdditionInfos.Rows.Count; ctr++)
                {
                    // The list is created lazily inside the loop, so it stays null when there are
                    // no rows and the null return below reflects that.
                    if (infos == null)
                    {
                        infos = new List<AdditionalOrderInfoList>();
                    }
                    
                    
                    // One provider call per question fetches the customer's saved answers for that
                    // question id and product. A meeting with ten questions makes ten such calls
                    // plus ten option-table calls.
                    List<SpecialNeedsParameters> selectedneeds = AppProvider.APIGetCustomerSpecialNeeds(MasterCustomerId, SubCustomerId, DTAdditionInfos.Rows[ctr]["APP_QUESTION_ID"].ToString(), ProductId);
                   
                    // A lookup or SORT_ORDER conversion failure is swallowed. A row whose category
                    // is not found has none.
                    category = string.Empty;
                    try
                    {
                        // The category match uses exact string equality on the code, so
                        // differences in case or padding leave the row with no category.
                        AppCodeParameters appCode = appCodes.Where(x => x.Code == DTAdditionInfos.Rows[ctr]["QUESTION_CATEGORY_CODE"].ToString()).FirstOrDefault();
                        if (appCode != null)
                        {
                            category = appCode.Description;
                            DisplayOrder = Convert.ToInt32(DTAdditionInfos.Rows[ctr]["SORT_ORDER"]);
                        }
                    }
                    catch(Exception)
                    {
                    }

                    List <AdditionalOrderInfo> additionalinfo = null;
                    string anwertext = string.Empty;
                    bool isAnswered = false;

                    // For a free-text question the answer text is taken from saved answers whose
                    // NeedTypeCodeString is not blank. If several qualify, the last one wins.
                    if (DTAdditionInfos.Rows[ctr]["ANSWER_TYPE_CODE"].ToString() == "TEXT_BOX")
                    {
                        if (selectedneeds != null && selectedneeds.Count > 0)
                        {
                            for (int ctr2 = 0; ctr2 < selectedneeds.Count; ctr2++)
                            {
                                if (!string.IsNullOrWhiteSpace(selectedneeds[ctr2].NeedTypeCodeString))
                                {
                                    anwertext = selectedneeds[ctr2].NeedCodeString;
                                    isAnswered = true;
                                }
                            }
                        }
                    }

                    // The option list is chosen by the question's ANSWER_VALIDATION_CODE under the
                    // "MTG" subsystem. A question with no options keeps AdditionalSubCodes null.
                    System.Data.DataTable DTOptions_table = AppProvider.GetMeetingAddtionalInfo_Options("MTG", DTAdditionInfos.Rows[ctr]["ANSWER_VALIDATION_CODE"].ToString());
                    if (DTOptions_table != null && DTOptions_table.Rows.Count > 0)
                    {
                        additionalinfo = new List<AdditionalOrderInfo>();
                        List<string> codes = null;
                        // For a checkbox question the chosen option codes are stored as one
                        // space-separated string in the first saved answer's Comments.
                        if (DTAdditionInfos.Rows[ctr]["ANSWER_TYPE_CODE"].ToString() == "CHECKBOX")
                        {
                            if (selectedneeds != null && selectedneeds.Count > 0 && !string.IsNullOrWhiteSpace(selectedneeds[0].Comments))
                            {
                                // Splitting on single spaces and dropping empty tokens handles
                                // repeated spaces: Comments "A  B" becomes the codes A and B.
                                codes = selectedneeds[0].Comments.Split(' ').Select(tag => tag.Trim()).Where(tag => !string.IsNullOrEmpty(tag)).ToList();
                        }
                        }
                        for (int ctr1 = 0; ctr1 < DTOptions_table.Rows.Count; ctr1++)
                        {
                            AdditionalOrderInfo info = new AdditionalOrderInfo();
                            info.OptionCode = DTOptions_table.Rows[ctr1]["SUBCODE"].ToString();
                            info.OptionDescription = DTOptions_table.Rows[ctr1]["DESCR"].ToString();
                           
                            if (selectedneeds != null && selectedneeds.Count > 0)
                            {
                                for (int ctr2 = 0; ctr2 < selectedneeds.Count; ctr2++)
                                {
                                    // A checkbox option is selected when its SUBCODE is among the
                                    // stored codes. This check repeats once for every saved
                                    // answer, so it needs at least one saved answer to run at all.
                                    if (DTAdditionInfos.Rows[ctr]["ANSWER_TYPE_CODE"].ToString() == "CHECKBOX" && codes != null && codes.Count > 0 && codes.Contains(DTOptions_table.Rows[ctr1]["SUBCODE"].ToString()))
                                    {
                                        info.Selected = true;
                                        isAnswered = true;
                                    }
                                    else if (string.Compare(DTAdditionInfos.Rows[ctr]["APP_QUESTION_CODE"].ToString(), selectedneeds[ctr2].NeedTypeCodeString, true) == 0 && string.Compare(DTOptions_table.Rows[ctr1]["SUBCODE"].ToString(), selectedneeds[ctr2].NeedCodeString, true) == 0)
                                    {
                                        info.Selected = true;
                                        isAnswered = true;
                                    }

                                   
                                }
                            }
                            additionalinfo.Add(info);
                        }
                    }
                    // DisplayOrder reads SORT_ORDER again and uses 0 when it is DBNull, so
                    // unsorted questions sort to the front. OptionCode holds the category
                    // description found above, and an empty string if none matched.
                    infos.Add(new AdditionalOrderInfoList() {
                        AdditionalSubCodes = additionalinfo,
                        QuestionId = Convert.ToInt64(DTAdditionInfos.Rows[ctr]["APP_QUESTION_ID"]),
                        Code = DTAdditionInfos.Rows[ctr]["QUESTION_CATEGORY_CODE"].ToString(),
                        OptionCode = category,
                        OptionDescription = DTAdditionInfos.Rows[ctr]["QUESTION_TEXT"].ToString(),
                        OptionType = DTAdditionInfos.Rows[ctr]["ANSWER_TYPE_CODE"].ToString(),
                        DisplayOrder = DTAdditionInfos.Rows[ctr]["SORT_ORDER"]!=DBNull.Value? Convert.ToInt64(DTAdditionInfos.Rows[ctr]["SORT_ORDER"]) : 0,
                        IsRequired = DTAdditionInfos.Rows[ctr]["ANSWER_REQUIRED_FLAG"].ToString(),
                        AnswerText = anwertext,
                        IsAnswered = isAnswered
                    });
                    
                }
                // OrderBy is stable, so questions with equal DisplayOrder keep the order of the
                // rows from the provider.
                infos = infos.OrderBy(x => x.DisplayOrder).ToList();
            }
            return infos;
        }

        /// <summary>
        /// Saves one answer to an additional-information question under the "MTG" subsystem, tied
        /// to a product and order. It returns the provider's Status as a bool. scid must have a
        /// value, because .Value is read.
        /// </summary>
        public static bool AddAdditionalOrderInfo(string mcid, int? scid, long questionid, string questiontext, long displayorder, string qcode, string anscode, string anstext, string comment, long prodid,string orderno)
        {
            SpecialNeedsParameters spec = new SpecialNeedsParameters();
            spec.MasterCustomerIdString = mcid;
            spec.SubCustomerId = scid.Value;
            spec.ProductId = prodid;
            spec.OrderNo = orderno;
            spec.QuestionId = questionid;
            spec.QuestionText = questiontext;
            spec.DisplayOrder = displayorder;
            spec.QuestionCode = qcode;
            spec.AnswerCode = anscode;
            spec.AnswerText = anstext;
            spec.Comments = comment;
            spec.Subsystem = "MTG";
            

            MessageResult result = AppProvider.APIUpdateCustomerSpecialNeeds(spec);
            if (result.Status)
            {
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Removes a saved answer by question code and option code under the "CUS" subsystem, not
        /// the "MTG" subsystem used when saving. scid must have a value.
        /// </summary>
        public static bool RemoveAdditionalOrderInfo(string mcid, int? scid, string code, string subcode)
        {
            SpecialNeedsParameters spec = new SpecialNeedsParameters();
            spec.MasterCustomerIdString = mcid;
            spec.SubCustomerId = scid.Value;
            spec.NeedCodeString = subcode;
            spec.NeedTypeCodeString = code;
            spec.Subsystem = "CUS";

            MessageResult result = AppProvider.APIRemoveCustomerSpecialNeeds(spec);
            if (result.Status)
            {
                return true;
            }
            else
                return false;
        }

        public static Referral GetReferral(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetReferral( MasterCustomerId,  SubCustomerId);
        }

        public static AppProvider.Response CreateReferral(string MasterCustomerId, int SubCustomerId, string name, string email)
        {
            return AppProvider.CreateReferral(MasterCustomerId, SubCustomerId, name, email);
        }

        /// <summary>
        /// Sends a renewal order's lines to the provider. Each product becomes one "WEB" order
        /// entry for the given customer, carrying only its selected sub-products. The provider's
        /// result is rewrapped so only Status and ErrorMessage reach the caller.
        /// </summary>
        public static MessageResult UpdateRenewal(string OrderNo, string MasterCustomerId, int SubCustomerId, List<ProductInfo> products, string page)
        {
            // When products is null or empty, the empty list is still sent, so the provider
            // decides what an update with no lines means.
            List<OrderEntryParameters> items = new List<OrderEntryParameters>();
            
            if (products != null && products.Count > 0)
            {
                for (int products_ctr = 0; products_ctr < products.Count; products_ctr++)
                {
                    OrderEntryParameters item = new OrderEntryParameters();

                    item.MasterCustomerId = MasterCustomerId;
                    item.SubCustomerId = SubCustomerId;

                    item.ProductId = products[products_ctr].ProductId;
                    item.RateStructure = products[products_ctr].RateStructure;
                    item.RateCode = products[products_ctr].RateCode;
                    item.Price = products[products_ctr].Price;
                    item.ProductTypeCode = products[products_ctr].ProductTypeCode;
                    item.OrderMethodCode = "WEB";
                    if (products[products_ctr].SubProducts != null && products[products_ctr].SubProducts.Count > 0)
                    {
                        List<SubProductOrderEntryParameters> subproducts = new List<SubProductOrderEntryParameters>();
                        foreach (SubProductsInfo subproduct in products[products_ctr].SubProducts)
                        {
                            // Unselected sub-products are left out. A product whose sub-products
                            // are all unselected sends an empty SubProducts list rather than null.
                            if(subproduct.Selected)
                            { 
                                SubProductOrderEntryParameters subp = new SubProductOrderEntryParameters();
                            subp.ProductId = subproduct.ProductId;
                            subproducts.Add(subp);
                            }
                        }
                        item.SubProducts = subproducts;
                    }
                    items.Add(item);
                }
            }

            // The page argument is passed through for the provider's own use and has no effect on
            // how the lines are built.
            MessageResult result = AppProvider.APIUpdateRenewalOrder(OrderNo, items, page);
             if (!result.Status)
                {
                    return new MessageResult() { Status = false, ErrorMessage = result.ErrorMessage };
                }
             else
             {
                 return new MessageResult() { Status = true };
             }

        }

        /// <summary>
        /// Removes one product line from an order. The provider's result is rewrapped so callers
        /// see only Status and ErrorMessage.
        /// </summary>
        public static MessageResult RemoveLine(string OrderNo, string ProductID)
        {
            MessageResult result = new MessageResult();
            result = AppProvider.APIRemoveOrderDetailLine(OrderNo, ProductID);
            if (!result.Status)
            {
                return new MessageResult() { Status = false, ErrorMessage = result.ErrorMessage };
            }
            else
                return new MessageResult() { Status = true };
        }

        /// <summary>
        /// Refreshes a user's membership and donation lists from an order summary. It changes the
        /// UserInfo passed in and returns nothing.
        /// </summary>
        public static void ReadRenewalOrder(UserInfo user, string orderno)
        {
            EntireOrderSummaryParameters summary = APIGetOrderSummary(orderno);
            if (summary != null && summary.Details != null && summary.Details.Count > 0)
            {
                // Both lists are cleared only when the summary has detail lines. With an empty or
                // missing summary the user's existing lists stay as they were.
                user.MBRProducts = null;
                user.Donations = null; 
                foreach (OrderDetailSummaryParameters d in summary.Details)
                {
                    // Every line in the "MISC" subsystem is treated as a donation and keeps its
                    // unit price, description and rate.
                    if (d.Subsystem == "MISC")
                {
                        if (user.Donations == null)
                            user.Donations = new List<ProductInfo>();
                        user.Donations.Add(new ProductInfo() { ProductId = d.ProductId, Price = d.UnitPrice, Description = d.ProductDescription, RateStructure = d.RateStructure, RateCode = d.RateCode });
                }
                    // Only "MBR" lines whose Level1 is "INDIVIDUAL", ignoring case, become
                    // memberships, and they also keep their cycle dates. All other lines are
                    // ignored.
                    if (d.Subsystem == "MBR" && string.Compare(d.Level1, "INDIVIDUAL", true)==0)
                {
                        if (user.MBRProducts == null)
                            user.MBRProducts = new List<ProductInfo>();
                        user.MBRProducts.Add(new ProductInfo() { ProductId = d.ProductId, Price = d.UnitPrice, Description = d.ProductDescription, RateStructure = d.RateStructure, RateCode = d.RateCode, CycleBeginDate = d.CycleBeginDate, CycleEndDate=d.CycleEndDate });
                }
                }

                
            }
        }

        /// <summary>
        /// Builds order entry lines from each attendee's products, creates or updates the order,
        /// then reads the order summary back. It groups the summary lines into fresh UserInfo
        /// objects per attendee for the review page. It returns null when the attendee list is too
        /// short, the summary is empty, or a summary line belongs to a customer who is not in
        /// users.
        /// </summary>
        public static ReviewInfo GetReviewInfo_Working_ForCreateFlow (string ProductId, List<UserInfo> users, bool byStaff)
        {
            EntireOrderSummaryParameters summary = null;
            int user_ctr = 0;
            // With byStaff, users[0] is the staff member placing the order. Attendees then start
            // at index 1, and the order number is read from users[1].
            if (byStaff)
            {
                user_ctr = 1;
            }
            List<OrderEntryParameters> items = new List<OrderEntryParameters>();
            if (users != null && users.Count > user_ctr && users[user_ctr] != null)
            {
                int firstAttendeeIndex = 0;
                if (byStaff)
                {
                    firstAttendeeIndex = 1;
                }
                List<OrderEntryParameters> items1 = new List<OrderEntryParameters>();
              
                // Lines are built only when the first attendee has products. Otherwise an empty
                // line list is still sent to the provider below.
                if (users.Count > firstAttendeeIndex && users[firstAttendeeIndex].Products != null && users[firstAttendeeIndex].Products.Count > 0)
                {
                    for (int user_ctr1 = firstAttendeeIndex; user_ctr1 < users.Count; user_ctr1++)
                    {
                        OrderEntryParameters item = new OrderEntryParameters();
                        // An emergency contact is attached only when the attendee has one and
                        // IsECToSave is set. Only the first contact is used, and it is copied onto
                        // every line of that attendee.
                        if (users[user_ctr1].EmergencyContactInfos!=null && users[user_ctr1].EmergencyContactInfos.Count > 0 && users[user_ctr1].IsECToSave)
                        {
                            item.EmergencyContact = new EmergencyContact() { ContactName = users[user_ctr1].EmergencyContactInfos[0].ContactName, Relationship = users[user_ctr1].EmergencyContactInfos[0].Relationship, PhoneNumber = users[user_ctr1].EmergencyContactInfos[0].PhoneNumber };
                        }
                       
                        if (users[user_ctr1].Products != null && users[user_ctr1].Products.Count > 0)
                        {
                            
                            for (int Prod_Ctr = 0; Prod_Ctr < users[user_ctr1].Products.Count; Prod_Ctr++)
                            {
                                List<SubProductOrderEntryParameters> subproducts = null;


                            
                                // In this variant sub-products carry only their product id. Their
                                // badges are not sent, unlike in GetReviewInfo.
                                if (users[user_ctr1].Products[Prod_Ctr].SubProducts != null && users[user_ctr1].Products[Prod_Ctr].SubProducts.Count > 0)
                                {
                                    if (subproducts == null)
                                    {
                                        subproducts = new List<SubProductOrderEntryParameters>();
                                    }
                                    foreach (SubProductsInfo subproduct in users[user_ctr1].Products[Prod_Ctr].SubProducts)
                                    {
                                        subproducts.Add(new SubProductOrderEntryParameters() { ProductId = subproduct.ProductId });
                                    }
                                }

                                List<OrderEntryParametersForBadges> productBadges = new List<OrderEntryParametersForBadges>();
                                // Only badges with a non-empty FullName are sent. This is how the
                                // blank slots made by GetBadges are dropped.
                                if (users[user_ctr1].Products[Prod_Ctr].Badges != null && users[user_ctr1].Products[Prod_Ctr].Badges.Count > 0)
                                {
                                    foreach (BadgeInfo badge in users[user_ctr1].Products[Prod_Ctr].Badges)
                                    {
                                        if (!string.IsNullOrEmpty(badge.FullName))
                                        {
                                            OrderEntryParametersForBadges p = new OrderEntryParametersForBadges();
                                            p.ProductId = badge.ProductId;
                                            p.NickName = badge.NickName;
                                            p.FirstName = badge.FirstName;
                                            p.LastName = badge.LastName;
                                            p.FullName = badge.FullName;
                                            p.Company = badge.Company;
                                            p.City = badge.City;
                                            p.State = badge.State;
                                            productBadges.Add(p);
                                        }
                                            }
                                        item.Badges = productBadges;
                                }
                                
                                // Each product of each attendee becomes its own "WEB" line with
                                // that attendee's ids, so an attendee with two products adds two
                                // lines.
                                items1.Add(new OrderEntryParameters()
                                {
                                    MasterCustomerId = users[user_ctr1].MasterCustomerId,
                                    SubCustomerId = users[user_ctr1].SubCustomerId,
                                    ProductId = users[user_ctr1].Products[Prod_Ctr].ProductId,
                                    ProductTypeCode = users[user_ctr1].Products[Prod_Ctr].ProductTypeCode,
                                    RateStructure = users[user_ctr1].Products[Prod_Ctr].RateStructure,
                                    RateCode = users[user_ctr1].Products[Prod_Ctr].RateCode,
                                    Price = users[user_ctr1].Products[Prod_Ctr].Price,
                                    OrderMethodCode = "WEB",
                                    SubProducts = subproducts,
                                    Badges = productBadges,
                                    EmergencyContact = item.EmergencyContact
                                });
                            }
                        }
                    }

                    

                }
                // A non-empty order number on the ordering user means an order already exists and
                // is updated. Otherwise a new order is created.
                string OrderNo = users[user_ctr].OrderNo;
                if (!string.IsNullOrEmpty(OrderNo))
                {
                    MessageResult result1 = AppProvider.APIUpdateOrder(OrderNo, items1);

                    // A failed update returns a ReviewInfo holding only the error message, with no
                    // users or totals.
                    if (!result1.Status)
                    {
                        return new ReviewInfo() { Message = result1.ErrorMessage };
                    }
                    // After an update the summary is fetched by order number. After a create it is
                    // fetched without one, which relies on the provider tracking the order it just
                    // created.
                    summary = AppProvider.APIGetOrderSummary(OrderNo);
                }
                else
                {
                    MessageResult result1 = AppProvider.APICreateOrder(items1);

                    if (!result1.Status)
                    {
                        return new ReviewInfo() { Message = result1.ErrorMessage };
                    }
                    summary = AppProvider.APIGetOrderSummary();
                }
                // Details is not null-checked here, unlike the summary itself.
                if (summary != null && summary.Details.Count > 0)
                {
                    if (users != null && users.Count > 0)
                    {
                        List<UserInfo> info = new List<UserInfo>();
                        // Summary lines are grouped by ship-to customer. A customer already seen
                        // is found in info; a new one is copied from users, matching
                        // MasterCustomerId without regard to case and SubCustomerId exactly.
                        foreach (OrderDetailSummaryParameters s in summary.Details)
                        {
                            int index = -1;
                            if (info != null && info.Count>0)
                            {
                                for (int ctr = 0; ctr < info.Count; ctr++)
                                {
                                    if (info[ctr] != null && string.Compare(info[ctr].MasterCustomerId, s.ShipMasterCustomerId, true) == 0 && info[ctr].SubCustomerId == s.ShipSubCustomerId )
                                    {
                                        index = ctr;
                                        break;
                                    }
                                }
                            }
                            if(index<0)
                            {
                                if (users != null && users.Count > 0)
                                {
                                    for (int ctr = 0; ctr < users.Count; ctr++)
                                    {
                                        if (users[ctr] != null && string.Compare(users[ctr].MasterCustomerId, s.ShipMasterCustomerId, true) == 0 && users[ctr].SubCustomerId == s.ShipSubCustomerId)
                                        {
                                            // The copy takes only identity, name, address, phone
                                            // and affiliate fields from the matching user.
                                            // Products are rebuilt from the summary rather than
                                            // reused from the input.
                                            info.Add(new UserInfo() { LabelName = users[ctr].LabelName, MasterCustomerId = users[ctr].MasterCustomerId, SubCustomerId = users[ctr].SubCustomerId
                                                , FirstName = users[ctr].FirstName, LastName = users[ctr].LastName ,BillingAddress = users[ctr].BillingAddress,
                                                PrimaryPhone= users[ctr].PrimaryPhone, Affiliate= users[ctr].Affiliate});
                                            index = info.Count - 1;
                                            break;
                                        }
                                    }
                                }
                            }

                            // A line shipped to someone who is not among the users aborts the
                            // whole review with null.
                            if(index<0)
                            {
                                return null;
                            }
                            

                            if(info[index].Products!=null && info[index].Products.Count>0)
                            {
                                //record is already created 
                            }
                            else
                            {
                                info[index].Products = new List<ProductInfo>();
                            }

                            // A line whose line number equals its related line number is a main
                            // product. Any other line is a sub-product of the main product most
                            // recently added for that customer, so this relies on the summary
                            // listing each main line before its sub-lines.
                            if(s.OrderLineNumber== s.RelatedLineNumber)
                            {
                                ProductInfo product = new ProductInfo();
                                product.Selected = true;
                                product.ProductId = s.ProductId;
                                // The price shown is the line total, for example unit price 50
                                // with quantity 2 shows 100.
                                product.Price = s.UnitPrice * s.Quantity;
                                product.Description = s.ProductDescription;
                                product.RateStructure = s.RateStructure;
                                product.RateCode = s.RateCode;

                                if (product.Badges != null && product.Badges.Count > 0)
                                {
                                    //record is already created 
                                }
                                else
                                {
                                    product.Badges = new List<BadgeInfo>();
                                }

                                if (s.Badges != null && s.Badges.Count > 0)
                                {
                                    foreach (OrderEntryParametersForBadges _badge in s.Badges)
                                    {
                                        BadgeInfo badge = new BadgeInfo();
                                        badge.ProductId = _badge.ProductId;
                                        badge.NickName = _badge.NickName;
                                        badge.FirstName = _badge.FirstName;
                                        badge.LastName = _badge.LastName;
                                        badge.FullName = _badge.FullName;
                                        badge.Company = _badge.Company;
                                        badge.City = _badge.City;
                                        badge.State = _badge.State;
                                        product.Badges.Add(badge);

                                    }

                                }
                                info[index].Products.Add(product);
                            }
                            else
                            {
                                SubProductsInfo subproducts = new SubProductsInfo();
                                subproducts.Selected = true;
                                subproducts.ProductId = s.ProductId;
                                subproducts.Price = s.UnitPrice * s.Quantity;
                                subproducts.Description = s.ProductDescription;

                                // Sub-products attach to the last main product in this customer's
                                // list. A sub-line arriving before any main line for the customer
                                // would have no product to attach to.
                                if (info[index].Products[info[index].Products.Count - 1].SubProducts != null && info[index].Products[info[index].Products.Count - 1].SubProducts.Count > 0)
                                {
                                    //record is already created 
                                }
                                else
                                {
                                    info[index].Products[info[index].Products.Count - 1].SubProducts = new List<SubProductsInfo>();
                                }

                                if (subproducts.Badges != null && subproducts.Badges.Count > 0)
                                {
                                    //record is already created 
                                }
                                else
                                {
                                    subproducts.Badges = new List<BadgeInfo>();
                                }

                                if (s.Badges != null && s.Badges.Count > 0)
                                {
                                    foreach (OrderEntryParametersForBadges _badge in s.Badges)
                                    {
                                        BadgeInfo badge = new BadgeInfo();
                                        badge.ProductId = _badge.ProductId;
                                        badge.NickName = _badge.NickName;
                                        badge.FirstName = _badge.FirstName;
                                        badge.LastName = _badge.LastName;
                                        badge.FullName = _badge.FullName;
                                        badge.Company = _badge.Company;
                                        badge.City = _badge.City;
                                        badge.State = _badge.State;
                                        subproducts.Badges.Add(badge);

                                    }

                                }
                                info[index].Products[info[index].Products.Count - 1].SubProducts.Add(subproducts);
                            }
                        }
                        // Total is the amount still due on the order and DeferredAmount comes
                        // straight from the summary.
                        return new ReviewInfo() { Users = info, Total = summary.TotalAmountDue, DeferredAmount = summary.DeferredAmount  };
                    }
                }
            }
            
            return null;
        }


        /// <summary>
        /// Builds the same order entry lines as GetReviewInfo_Working_ForCreateFlow and creates or
        /// updates the order, but does not read the summary back. The result carries only a
        /// message: "Success" or the provider's error text. It returns null when users does not
        /// reach the ordering user's index.
        /// </summary>
        public static ReviewInfo GetReviewInfo(string ProductId, List<UserInfo> users, bool byStaff)
        {
            int user_ctr = 0;
            if (byStaff)
            {
                user_ctr = 1;
            }
            List<OrderEntryParameters> items = new List<OrderEntryParameters>();
            // When byStaff is set, index 1 must exist, because that user's OrderNo decides between
            // update and create.
            if (users != null && users.Count > user_ctr && users[user_ctr] != null)
            {
                int firstAttendeeIndex = 0;
                if (byStaff)
                {
                    firstAttendeeIndex = 1;
                }
                List<OrderEntryParameters> items1 = new List<OrderEntryParameters>();

                if (users.Count > firstAttendeeIndex && users[firstAttendeeIndex].Products != null && users[firstAttendeeIndex].Products.Count > 0)
                {
                    for (int user_ctr1 = firstAttendeeIndex; user_ctr1 < users.Count; user_ctr1++)
                    {
                        OrderEntryParameters item = new OrderEntryParameters();
                        if (users[user_ctr1].EmergencyContactInfos != null && users[user_ctr1].EmergencyContactInfos.Count > 0 && users[user_ctr1].IsECToSave)
                        {
                            item.EmergencyContact = new EmergencyContact() { ContactName = users[user_ctr1].EmergencyContactInfos[0].ContactName, Relationship = users[user_ctr1].EmergencyContactInfos[0].Relationship, PhoneNumber = users[user_ctr1].EmergencyContactInfos[0].PhoneNumber };
                        }

                        if (users[user_ctr1].Products != null && users[user_ctr1].Products.Count > 0)
                        {

                            for (int Prod_Ctr = 0; Prod_Ctr < users[user_ctr1].Products.Count; Prod_Ctr++)
                            {
                                List<SubProductOrderEntryParameters> subproducts = null;



                                if (users[user_ctr1].Products[Prod_Ctr].SubProducts != null && users[user_ctr1].Products[Prod_Ctr].SubProducts.Count > 0)
                                {
                                    if (subproducts == null)
                                    {
                                        subproducts = new List<SubProductOrderEntryParameters>();
                                    }
                                    foreach (SubProductsInfo subproduct in users[user_ctr1].Products[Prod_Ctr].SubProducts)
                                    {
                                        // Unlike the create-flow variant, each sub-product carries
                                        // its own badges, again keeping only those with a
                                        // FullName.
                                        List<OrderEntryParametersForBadges> subpBadges = new List<OrderEntryParametersForBadges>();
                                        if (subproduct.Badges != null && subproduct.Badges.Count > 0)
                                        {
                                            foreach (BadgeInfo badge in subproduct.Badges)
                                            {
                                                if (!string.IsNullOrEmpty(badge.FullName))
                                                {
                                                    OrderEntryParametersForBadges p = new OrderEntryParametersForBadges();
                                                    p.ProductId = badge.ProductId;
                                                    p.NickName = badge.NickName;
                                                    p.FirstName = badge.FirstName;
                                                    p.LastName = badge.LastName;
                                                    p.FullName = badge.FullName;
                                                    p.Company = badge.Company;
                                                    p.City = badge.City;
                                                    p.State = badge.State;
                                                    subpBadges.Add(p);
                                                }
                                            }
                                        }
                                        subproducts.Add(new SubProductOrderEntryParameters() { ProductId = subproduct.ProductId, Badges = subpBadges });
                                    }
                                }

                                List<OrderEntryParametersForBadges> productBadges = new List<OrderEntryParametersForBadges>();
                                if (users[user_ctr1].Products[Prod_Ctr].Badges != null && users[user_ctr1].Products[Prod_Ctr].Badges.Count > 0)
                                {
                                    foreach (BadgeInfo badge in users[user_ctr1].Products[Prod_Ctr].Badges)
                                    {
                                        if (!string.IsNullOrEmpty(badge.FullName))
                                        {
                                            OrderEntryParametersForBadges p = new OrderEntryParametersForBadges();
                                            p.ProductId = badge.ProductId;
                                            p.NickName = badge.NickName;
                                            p.FirstName = badge.FirstName;
                                            p.LastName = badge.LastName;
                                            p.FullName = badge.FullName;
                                            p.Company = badge.Company;
                                            p.City = badge.City;
                                            p.State = badge.State;
                                            productBadges.Add(p);
                                        }
                                    }
                                    item.Badges = productBadges;
                                }

                                items1.Add(new OrderEntryParameters()
                                {
                                    MasterCustomerId = users[user_ctr1].MasterCustomerId,
                                    SubCustomerId = users[user_ctr1].SubCustomerId,
                                    ProductId = users[user_ctr1].Products[Prod_Ctr].ProductId,
                                    ProductTypeCode = users[user_ctr1].Products[Prod_Ctr].ProductTypeCode,
                                    RateStructure = users[user_ctr1].Products[Prod_Ctr].RateStructure,
                                    RateCode = users[user_ctr1].Products[Prod_Ctr].RateCode,
                                    Price = users[user_ctr1].Products[Prod_Ctr].Price,
                                    OrderMethodCode = "WEB",
                                    SubProducts = subproducts,
                                    Badges = productBadges,
                                    EmergencyContact = item.EmergencyContact
                                });
                            }
                        }
                    }



                }
                // The order number of the ordering user, not of each attendee, decides whether the
                // lines update an existing order or start a new one.
                string OrderNo = users[user_ctr].OrderNo;
                MessageResult result1;
                if (!string.IsNullOrEmpty(OrderNo))
                {
                    result1 = AppProvider.APIUpdateOrder(OrderNo, items1);
                }
                else
                {
                    result1 = AppProvider.APICreateOrder(items1);
                }
                if (!result1.Status)
                {
                    return new ReviewInfo() { Message = result1.ErrorMessage  };
                }
                else
                {
                    // Callers test for success by comparing Message with the literal "Success".
                    return new ReviewInfo() { Message = "Success" };
                }
            }
            return null;
        }

        /// <summary>
        /// Completes an order with nothing to pay and then reads its summary by the user's order
        /// number. The confirmation takes its event name and date from the first detail line. It
        /// returns null when saving fails or the summary has no lines.
        /// </summary>
        public static ConfirmationInfo ZeroBalance(UserInfo user)
        {
            MessageResult result = new MessageResult();
            result = AppProvider.APISaveOrderIfZeroDollar();
            if (result.Status)
            {
                EntireOrderSummaryParameters summary = AppProvider.APIGetOrderSummary(user.OrderNo);
                if (summary != null && summary.Details.Count > 0)
                {
                    return new ConfirmationInfo()
                    {
                        EventName = summary.Details[0].ProductDescription,
                        EventDate = summary.Details[0].EventDate,
                        TotalPaid = summary.TotalAmountPaid,
                        TotalDue = summary.TotalAmountDue,
                        TotalOrder = summary.TotalOrderAmount,
                        OrderNo = summary.OrderNumber
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Settles the current order either by purchase order or by credit card, then reads the
        /// current order summary to build the confirmation. Any provider failure returns a
        /// ConfirmationInfo holding only the error message.
        /// </summary>
        public static ConfirmationInfo SavePayment(bool POSMode, string cardtype, string cardnumber, string cardyear, string cardmonth, string cwcode, string cardname,
            string address1, string address2, string city, string state, string postalcode, string countrycode, string purchaseorder)
        {
            // A non-empty purchase order number selects the purchase order path. All card
            // arguments are then ignored.
            bool IsPurchaseOrder = !string.IsNullOrEmpty(purchaseorder);
            if (IsPurchaseOrder)
            {
                MessageResult result = new MessageResult();
                if (!string.IsNullOrEmpty(purchaseorder))
                {
                    result = AppProvider.APIApplyPurchaseOrder(purchaseorder);
                    if (!result.Status)
                    {
                        return new ConfirmationInfo() { Message = result.ErrorMessage };
                    }
                }
                // After the purchase order is applied, the order is paid as bill-me-later. Both
                // steps must succeed for a confirmation to be built.
                result = AppProvider.APIPayOrderIfBillMeLater();
                if (!result.Status)
                {
                    return new ConfirmationInfo() { Message = result.ErrorMessage };
                }
            }
            else if (!IsPurchaseOrder)
            {
                //load credit card details
                CreditCardParameters ccinfo = new CreditCardParameters(); 
                ccinfo.POSMode = POSMode;
                ccinfo.IsCardSelected = true;
                ccinfo.Cvv2 = cwcode;
                ccinfo.Name = cardname;
                ccinfo.Number = cardnumber;
                ccinfo.Type = cardtype;
                // Year and month are parsed with Convert.ToInt32. A null string gives 0, and
                // non-numeric text throws FormatException before any payment is attempted.
                ccinfo.Year = Convert.ToInt32(cardyear);
                ccinfo.Month = Convert.ToInt32(cardmonth);
                ccinfo.Address1 = address1;
                ccinfo.City = city;
                ccinfo.State = state;
                ccinfo.PostalCode = postalcode;
                ccinfo.CountryCode = countrycode;


                // The ActiveOrder setting chooses the provider's payment call. A missing setting
                // is read as null, which Convert.ToBoolean turns into false, so the APIPayOrder0
                // call is used.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["ActiveOrder"]))
                {
                    MessageResult result = AppProvider.APIPayOrder(ccinfo, null);
                    if (!result.Status)
                    {
                        return new ConfirmationInfo() { Message = result.ErrorMessage };
                    }
                }
                else
                {
                    MessageResult result = AppProvider.APIPayOrder0(ccinfo, null);
                    if (!result.Status)
                    {
                        return new ConfirmationInfo() { Message = result.ErrorMessage };
                    }
                }
            }
            // The summary is read without an order number, so it reflects whatever order the
            // provider holds as current after payment.
            EntireOrderSummaryParameters summary = AppProvider.APIGetOrderSummary();
            if (summary != null && summary.Details.Count > 0)
            {
                // The card label is "PURCHASE ORDER" on the purchase order path. Otherwise it is
                // the card type's description, looked up again through GetCreditCardDescription.
                return new ConfirmationInfo()
                {
                    EventName = summary.Details[0].ProductDescription,
                    EventDate = summary.Details[0].EventDate,
                    CreditCard = IsPurchaseOrder ? "PURCHASE ORDER" : GetCreditCardDescription(cardtype),
                    TotalPaid = summary.TotalAmountPaid,
                    TotalDue = summary.TotalAmountDue,
                    TotalOrder = summary.TotalOrderAmount,
                    OrderNo = summary.OrderNumber
                };
            }
            else
                return null;
        }

        public static List<PriceObject> GetAllPrices( long ProductId)
        {
            return AppProvider.GetAllPrices(ProductId);
        }

        public static MessageResult SavePrice(long ProductId, string MasterCustomerId, int SubCustomerId, string RateStructure, string RateCode, decimal Price)
        {
            return AppProvider.SavePrice(ProductId, MasterCustomerId, SubCustomerId, RateStructure, RateCode, Price);
        }

        /// <summary>
        /// Turns a card type code into its description by matching receipt codes without regard to
        /// case. It returns the code itself when it is empty, when the lookup fails, or when no
        /// type matches. Each call fetches the card type list from the provider again.
        /// </summary>
        public static string GetCreditCardDescription(string cctype)
        {
            if (!string.IsNullOrEmpty(cctype))
            {
                string ErrorMessage = null;
                List<CCInfo> ccinfos = GetCCTypes(ref ErrorMessage);
                if (ccinfos != null && ccinfos.Count > 0)
                {
                    foreach (CCInfo cc in ccinfos)
                    {
                        if (string.Compare(cc.ReceiptCode, cctype, true) == 0)
                        {
                            return cc.ReceiptDescription;
                        }
                    }
                }
            }
            return cctype;
        }
        /// <summary>
        /// Forwards the order number and address to the provider, which does the sending. The
        /// MessageResult is returned unchanged.
        /// </summary>
        public static MessageResult Send(string OrderNo, string Email)
        {
            return AppProvider.Send(OrderNo, Email);
        }

    /// <summary>
    /// Builds an iCalendar file for the user's first meeting product and returns it as bytes. If
    /// the meeting detail is not found, the text stays empty and the bytes hold only a line break.
    /// </summary>
    public static byte[] GetCalendar(UserInfo user)
    {
        string txt = string.Empty;
        iCalendar iCal = new iCalendar();
        iEvent evt = new iEvent();
        iCal.EventList = new List<iEvent>();
        iCal.EventList.Add(evt);
        // Only MTGProducts[0] is used, so the user must have at least one meeting product. Any
        // further meetings are not added to the calendar.
        iCal.ProductId = user.MTGProducts[0].ProductId.ToString();
        MeetingInfo meetinginfo = GetMeetingDetailInfo(user.MTGProducts[0].ProductId, user.MasterCustomerId, user.SubCustomerId);
        if (meetinginfo != null)
        {
            // DtStamp records when the calendar was generated, in UTC as the property is set from
            // DateTime.UtcNow.
            evt.DtStamp = DateTime.UtcNow;
            // Meeting times, kept in the server's local time zone, are converted to UTC before being written to the event.
            evt.StartDateTime = TimeZoneHelper.GetUTCDateTime(meetinginfo.MeetingBeginDate);
            evt.EndDateTime = TimeZoneHelper.GetUTCDateTime(meetinginfo.MeetingEndDate);
            evt.Location = meetinginfo.Location;
            evt.ProductId = meetinginfo.ProductId;
            evt.ShortName = meetinginfo.ProductName;
            if (!string.IsNullOrWhiteSpace(meetinginfo.Description))
            {
                // Line breaks in the description become the two characters backslash and n, as
                // iCalendar text needs. The first Replace turns CRLF into CR followed by \n, and
                // the second Replace then removes the stray CR, so "a\r\nb" ends as "a\nb" with a
                // literal backslash.
                evt.ShortDescr = meetinginfo.Description.Replace("\n", "\\n").Replace("\r\\n", "\\n").Replace("\r\n", "\\n");
            }
            txt = iCal.GetIcalString();
        }

        // StreamWriter on a stream writes UTF-8 without a byte order mark by default. WriteLine
        // adds a line break after the calendar text.
        MemoryStream ms = new MemoryStream();
        StreamWriter sw = new StreamWriter(ms);
        sw.AutoFlush = true;
        sw.WriteLine(txt);
        // Closing the writer also closes the MemoryStream, but ToArray still returns the buffered
        // bytes after the stream is closed.
        sw.Close();
        return ms.ToArray();
    }

    static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

        public static List<Country> GetCountries()
        {
            return AppProvider.GetCountries();
        }

        public static List<EVROLIN.Data.Company> GetCompany(string text)
        {
            return AppProvider.GetCompany(text);
        }

        /// <summary>
        /// Builds phone form settings for a country. The captions are fixed English text, and the
        /// maximum lengths come from the provider's field definitions. It returns null when the
        /// provider has no definitions for the country.
        /// </summary>
        public static EVROLIN.Data.PhoneStructure GetCustomerPhoneStructures(string country)
        {
            EVROLIN.Data.PhoneStructure result = new EVROLIN.Data.PhoneStructure();

            List<CustomerPhoneStructure> info = AppProvider.GetCustomerPhoneStructures(country);
            if (info != null && info.Count > 0)
            {
                for (int ctr = 0; ctr < info.Count; ctr++)
                {
                    // Field names are matched without regard to case. A field the provider does
                    // not define leaves its caption and length at the structure's defaults.
                    if (string.Compare(info[ctr].FieldName, "PHONE_AREA_CODE", true) == 0)
                    {
                        result.PHONE_AREA_CODE = "City/Area Code";
                        result.PHONE_AREA_CODE_MAXLENGTH = info[ctr].MaxLength;
                    }


                    if (string.Compare(info[ctr].FieldName, "PHONE_NUMBER", true) == 0)
                    {
                        result.PHONE_NUMBER = "Phone Number";
                        result.PHONE_NUMBER_MAXLENGTH = info[ctr].MaxLength;
                    }

                    if (string.Compare(info[ctr].FieldName, "PHONE_EXTENSION", true) == 0)
                    {
                        result.PHONE_EXTENSION = "Extension";
                        result.PHONE_EXTENSION_MAXLENGTH = info[ctr].MaxLength;
                    }

                    // The country code field sets only a caption. The options are built separately
                    // below whether or not this field appears.
                    if (string.Compare(info[ctr].FieldName, "PHONE_COUNTRY_CODE", true) == 0)
                    {
                        result.PHONECOUNTRY = "Country";
                    }
                }
                // The country list is built from the full country table, with the requested
                // country marked as selected.
                result.COUNTRYOPTIONS = BuildPhoneCountries(country);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Builds address form settings for a country from the provider's field definitions:
        /// caption, maximum length and required marker for each field. Country and state option
        /// lists are added only when those fields are defined. It returns null when no definitions
        /// come back.
        /// </summary>
        public static Shopping.Data.DataObjects.AddressStructure GetCustomerAddressStructures(string country)
        {
            Shopping.Data.DataObjects.AddressStructure result = new Shopping.Data.DataObjects.AddressStructure();

            List<CustomerAddressStructure> info = AppProvider.GetCustomerAddressStructures(country);
            if (info != null && info.Count > 0)
            {
                for (int ctr = 0; ctr < info.Count; ctr++)
                {
                    if (string.Compare(info[ctr].FieldName, "ADDRESS_1", true) == 0)
                    {
                        // Asterisks in provider captions are replaced by spaces and trimmed away,
                        // so "City*" becomes "City".
                        result.ADDRESS1CAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.ADDRESS1MAXLENGTH = info[ctr].MaxLength;
                        // The required flag becomes the text "required" or an empty string, so it
                        // can be written straight into markup.
                        result.ADDRESS1REQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                    }
                    if (string.Compare(info[ctr].FieldName, "ADDRESS_2", true) == 0)
                    {
                        result.ADDRESS2CAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.ADDRESS2MAXLENGTH = info[ctr].MaxLength;
                        result.ADDRESS2REQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                    }
                    if (string.Compare(info[ctr].FieldName, "ADDRESS_3", true) == 0)
                    {
                        result.ADDRESS3CAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.ADDRESS3MAXLENGTH = info[ctr].MaxLength;
                        result.ADDRESS3REQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                    }
                    if (string.Compare(info[ctr].FieldName, "ADDRESS_4", true) == 0)
                    {
                        result.ADDRESS4CAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.ADDRESS4MAXLENGTH = info[ctr].MaxLength;
                        result.ADDRESS4REQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                    }
                    if (string.Compare(info[ctr].FieldName, "CITY", true) == 0)
                    {
                        result.CITYCAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.CITYMAXLENGTH = info[ctr].MaxLength;
                        result.CITYREQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                    }
                    if (string.Compare(info[ctr].FieldName, "POSTAL_CODE", true) == 0)
                    {
                        result.POSTALCODECAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.POSTALCODEMAXLENGTH = info[ctr].MaxLength;
                        result.POSTALCODEREQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                    }

                    if (string.Compare(info[ctr].FieldName, "COUNTRY_CODE", true) == 0)
                    {
                        result.COUNTRYCAPTION = "Country";
                        result.COUNTRYREQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                        // Country options are built only when COUNTRY_CODE is among the fields,
                        // and the caption is the fixed word "Country" rather than the provider's
                        // caption.
                        result.COUNTRYOPTIONS = BuildCountries(country);
                    }
                    if (string.Compare(info[ctr].FieldName, "STATE", true) == 0)
                    {
                        result.STATECAPTION = info[ctr].Caption.Replace('*', ' ').Trim();
                        result.STATEMAXLENGTH = info[ctr].MaxLength;
                        result.STATEREQUIRED = info[ctr].RequiredFlag == true ? "required" : "";
                        // State options come from the provider for the same country and are built
                        // only when a STATE field is defined.
                        result.STATEOPTIONS = BuildStates(country);
                    }
                }
                return result;
            }

            return null;
        }

        private static List<SELECTOPTION> BuildStates(string country)
        {
          return AppProvider.GetStates(country);
        }

        /// <summary>
        /// Both code lookups forward the subsystem and type, plus a parent code for sub-codes, and
        /// return the provider's option list as is.
        /// </summary>
        public static List<SELECTOPTION> GetCodes(string subsystem, string type)
        {
            return AppProvider.GetCodes(subsystem, type);
        }
        public static List<SELECTOPTION> GetSubCodes(string subsystem, string type, string code)
        {
            return AppProvider.GetSubCodes(subsystem, type, code);
        }

        public static List<SELECTOPTION> GetPhoneCodes()
        {
            return AppProvider.GetPhoneCodes();
        }

        /// <summary>
        /// Like BuildCountries, but each option also carries the country's phone code in PROPERTY.
        /// It returns null instead of an empty list when there are no countries.
        /// </summary>
        private static List<SELECTOPTION> BuildPhoneCountries(string country)
        {
            List<SELECTOPTION> options = new List<SELECTOPTION>();
            List<Country> countries = AppProvider.GetCountries();
            if (countries != null && countries.Count > 0)
            {
                for (int ctr = 0; ctr < countries.Count; ctr++)
                {
                    // SELECTED is the text "selected" only for the country whose code matches the
                    // argument, ignoring case. Every other option gets an empty string.
                    options.Add(new SELECTOPTION() { TEXT = countries[ctr].CountryDescription, VALUE = countries[ctr].CountryCode, PROPERTY = countries[ctr].PhoneCountryCode, SELECTED = string.Compare(countries[ctr].CountryCode, country, true) == 0 ? "selected" : "" });
                }
                return options;
            }
            else
                return null;
        }

        /// <summary>
        /// Lists every country as a select option with its description and code, marking the
        /// requested one as selected. It returns null when the provider has no countries.
        /// </summary>
        private static List<SELECTOPTION> BuildCountries(string country)
        {
            List<SELECTOPTION> options = new List<SELECTOPTION>();
            List<Country> countries = AppProvider.GetCountries();
            if (countries != null && countries.Count > 0)
            {
                for (int ctr = 0; ctr < countries.Count; ctr++)
                {
                    options.Add(new SELECTOPTION() { TEXT = countries[ctr].CountryDescription, VALUE = countries[ctr].CountryCode, SELECTED = string.Compare(countries[ctr].CountryCode, country, true)==0 ? "selected" : "" });
                }
                return options;
            }
            else
                return null;
        }

        /// <summary>
        /// Registers a new customer and returns a UserInfo built from the record then found by
        /// email. It returns null when registration fails or the lookup does not give exactly one
        /// record. ErrorMessage is filled only when the provider reports a failure with message
        /// text.
        /// </summary>
        public static UserInfo CreateNewUser(string email, string username, string password, string prefix, string sufix, string firstname, string middlename, string lastname, string gender, string position,
            string jobtitle, string addresstype, string country, string address_1, string address_2, string address_3, string address_4, string city, string state, string postal_code,
            string location, string phone_country, string phone_country_code, string phone_area_code, string phone_number, string ReleatedMasterCustomerId, string CompanyName, ref string ErrorMessage)
        {
            MessageResult result = AppProvider.APIRegisterUser(email, username, password, prefix, sufix,  firstname, middlename, lastname, gender, position, jobtitle,
            addresstype, country, address_1, address_2, address_3, address_4, city,
            state, postal_code, location, phone_country, phone_country_code, phone_area_code,
            phone_number, ReleatedMasterCustomerId, CompanyName);

            // Success needs both a true Status and a non-empty customer id from the provider.
            if (result != null && result.Status && result.mcid != null && result.mcid.Length > 0)
            {
                // The new record is found by searching on the email alone, not by the customer id
                // just returned.
                CustomerOutputParameters[] users = AppProvider.APIGetUserInformation(email, null, null, null);
                // Several records with the same email also give null, even though registration
                // succeeded.
                if (users != null && users.Length == 1 && users[0] != null)
                {
                    return new UserInfo()
                    {
                        MasterCustomerId = users[0].MasterCustomerId,
                        SubCustomerId = users[0].SubCustomerId,
                        Email = email,
                        FirstName = users[0].FirstName,
                        LastName = users[0].LastName,
                        LabelName = users[0].LabelName,
                        Company = users[0].Company,
                        Title = users[0].Title
                    };
                }
            }
            else if (result != null && result.Status==false && !string.IsNullOrEmpty(result.ErrorMessage))
            {
                ErrorMessage = result.ErrorMessage;
            }
            return null;
        }

        /// <summary>
        /// Registers a customer and returns the provider's result directly, copying its
        /// ErrorMessage into the ref parameter on every path. prefix and sufix are optional and
        /// default to empty strings.
        /// </summary>
        public static MessageResult CreateNewUser(string email, string username, string password, string firstname, string middlename, string lastname, string gender, string position,
         string jobtitle, string addresstype, string country, string address_1, string address_2, string address_3, string address_4, string city, string state, string postal_code,
         string location, string phone_country, string phone_country_code, string phone_area_code, string phone_number, string mailinglabel
         , ref string ErrorMessage, string prefix = "", string sufix= "")
        {
            // This overload does not pass ReleatedMasterCustomerId or CompanyName, and
            // mailinglabel, position and jobtitle are not forwarded.
            MessageResult result = AppProvider.APIRegisterUser(email, username, password, prefix, sufix, firstname, middlename, lastname, gender, null,
             null, addresstype, country, address_1, address_2, address_3, address_4, city,
             state, postal_code, location, phone_country, phone_country_code, phone_area_code,
             phone_number);

            if (result != null && result.Status && result.mcid != null && result.mcid.Length > 0)
            {
                // On success the ErrorMessage can carry a marker. A value of "SSO" is passed on
                // unchanged, as is any other message.
                if (!string.IsNullOrEmpty(result.ErrorMessage) && result.ErrorMessage == "SSO")
                {
                    ErrorMessage = "SSO";
                }
                else
                {
                    ErrorMessage = result.ErrorMessage;
                }
                    return result;
            }
            else
            {
                ErrorMessage = result.ErrorMessage;
                return result;
            }
        }

        /// <summary>
        /// Saves an address and, on success, returns the customer reloaded through
        /// APIGetUserInfoById so the billing fields reflect the save. ErrorMessage is overwritten
        /// with the provider's message on every call, including success.
        /// </summary>
        public static UserInfo SaveAddress(string MasterCustomerId, int SubCustomerId, long AddressId, string country, string address_1, string address_2, string address_3, string address_4, string city, string state, string postal_code, ref string ErrorMessage)
        {
            MessageResult result = AppProvider.SaveAddress(MasterCustomerId, SubCustomerId, AddressId, country, address_1, address_2, address_3, address_4, city, state, postal_code);
            ErrorMessage = result.ErrorMessage;
            return result.Status ? APIGetUserInfoById(MasterCustomerId, SubCustomerId) : null;
        }

        /// <summary>
        /// reciprocicalOnly defaults to true in both the read and save members, so callers must
        /// pass false explicitly to work with all societies.
        /// </summary>
        public static AppProvider.Response GetSocieties(string MasterCustomerId, int SubCustomerId, bool reciprocicalOnly = true)
        {
            return AppProvider.GetSocieties(MasterCustomerId, SubCustomerId, reciprocicalOnly);
        }

        public static AppProvider.Response GetInterests(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetInterests(MasterCustomerId, SubCustomerId);
        }


        public static AppProvider.Response SaveSocieties(string MasterCustomerId, int SubCustomerId, string society, bool reciprocicalOnly = true)
        {
            return AppProvider.SaveSocieties(MasterCustomerId, SubCustomerId, society, reciprocicalOnly);
        }

        public static AppProvider.Response SaveInterests(string MasterCustomerId, int SubCustomerId, string interest)
        {
            return AppProvider.SaveInterests(MasterCustomerId, SubCustomerId, interest);
        }

        public static AppProvider.Response AddDemographicSubcode(string MasterCustomerId, int SubCustomerId, string DemographicCode, string DemographicSubcode)
        {
            return AppProvider.AddDemographicSubcode(MasterCustomerId, SubCustomerId, DemographicCode, DemographicSubcode);
        }

        public static AppProvider.Response DeleteDemographicSubcode(string MasterCustomerId, int SubCustomerId, string DemographicCode, string DemographicSubcode)
        {
            return AppProvider.DeleteDemographicSubcode(MasterCustomerId, SubCustomerId, DemographicCode, DemographicSubcode);
        }

        public static AppProvider.Response GetBallot(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetBallot(MasterCustomerId, SubCustomerId);
        }

        public static AppProvider.Response SaveBallot(string MasterCustomerId, int SubCustomerId, string ballot)
        {
            return AppProvider.SaveBallot(MasterCustomerId, SubCustomerId, ballot);
        }

        public static string GetProformaPrimaryMembership(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetProformaPrimaryMembership(MasterCustomerId, SubCustomerId);
        }

        /// <summary>
        /// The order number defaults to an empty string and is forwarded as is. The provider
        /// decides what an empty number selects.
        /// </summary>
        public static EntireOrderSummaryParameters APIGetOrderSummary(string OrderNumber="")
        {
            return AppProvider.APIGetOrderSummary(OrderNumber);
        }

        /// <summary>
        /// Appends a returnURL parameter to the configured login address. It uses "&amp;" when the
        /// address already has a query string and "?" when it does not, so a base ending in
        /// "/login" gets "?returnURL=" and one containing "?x=1" gets "&amp;returnURL=".
        /// </summary>
        public static string GetLoginURL(string returnURL)
        {
            string loginURL = VELNEVEXLoginURL;
            if (loginURL.Contains("?"))
            {
                loginURL = loginURL + "&returnURL=" + returnURL;
            }
            else
            {
                loginURL = loginURL + "?returnURL=" + returnURL;
            }
            return loginURL;
        }

        /// <summary>
        /// Two overloads: this one ties the customer's additional-information answers to a specific
        /// order line and product, and the one below ties them to the whole order.
        /// </summary>
        public static void UpdateOrderNoToAdditionlInfo(string MasterCompanyID, string subCustomerID, string orderNo, decimal orderlineNo, string ProductId)
        {
            AppProvider.APIUpdateCustomerSpecialNeedForOrder(MasterCompanyID, subCustomerID, orderNo, orderlineNo, ProductId);
        }

        public static void UpdateOrderNoToAdditionlInfo(string MasterCompanyID, string subCustomerID, string orderNo)
        {
            AppProvider.APIUpdateCustomerSpecialNeedForOrder(MasterCompanyID, subCustomerID, orderNo);
        }

        public static void RemoveAdditionlInfoForProductID(string MasterCompanyID, string productID)
        {
            AppProvider.APIRemoveAdditionInfoForProduct(MasterCompanyID, productID);
        }

        public static List<Data.DownloadDoc> Downloads(string MasterCustomerId, int SubCustomerID)
        {
            return AppProvider.Downloads(MasterCustomerId, SubCustomerID);
        }

        public static EVROLIN.Data.SubcriptionOrder GetSubcriptionOrderbyNumber(string OrderNumber, int OrderLineNumber)
        {
            return AppProvider.GetSubcriptionOrderbyNumber(OrderNumber, OrderLineNumber);
        }

        public static string PersonifyUserExistsByEmail(string email)
        {
            return AppProvider.PersonifyUserExistsByEmail(email);
        }

        public static MessageResult CreateSubscriber(string email, string firstname, string lastname,
       string prefix, string jobtitle, string jobfunction, string company, string RelatedMasterCustomerId
     , string phone_country, string phone_country_code, string phone_area_code, string phone_number)
        {
            return AppProvider.CreateSubscriber(email, firstname, lastname,
          prefix, jobtitle, jobfunction, company, RelatedMasterCustomerId, phone_country, phone_country_code, phone_area_code, phone_number);
        }


        public static string AddSubcription(EVROLIN.Data.SubcriptionOrder Order, string MasterCustomerId, int SubCustomerId, List<long> SubProductId)
        {
            return AppProvider.AddSubcription(Order, MasterCustomerId, SubCustomerId, SubProductId);
        }

        public static Data.DownloadFile Download(string MasterCustomerId, int SubCustomerID, string OrderNumber, int OrderLineNo, long FileId, string IP)
        {
            return AppProvider.Download(MasterCustomerId, SubCustomerID, OrderNumber, OrderLineNo, FileId, IP);
        }

        public static bool GetGDPR(string MasterCustomerId, int SubCustomerID)
        {
            return AppProvider.GetGDPR(MasterCustomerId, SubCustomerID);
        }

        public static bool SaveGDPR(string MasterCustomerId, int SubCustomerID)
        {
            return AppProvider.SaveGDPR(MasterCustomerId, SubCustomerID);
        }


        /// <summary>
        /// The order number and line number are optional. The final provider argument is always
        /// passed as null.
        /// </summary>
        public static long AddProductToWebCart( long ProductId, long parentProductId, string MasterCustomerId, string shipMasterId, string orderno=null, int orderlineno=0)
        {
            return AppProvider.AddToWebShoppingCart(ProductId, parentProductId, MasterCustomerId, shipMasterId, orderno, orderlineno, null);
        }

        public static List<OrderEntryParameters> GetShoppingCart(string MasterCustomerId, int SubCustomerId, string WorkflowId, string OrderNumber = null)
        {
            return AppProvider.GetShoppingCart(MasterCustomerId, SubCustomerId, WorkflowId, OrderNumber);
        }

        public static bool DeleteFromShoppingCart(string MasterCustomerId, int SubCustomerId, string OrderNumber = null, string WorkflowId = null)
        {
            return AppProvider.DeleteFromShoppingCart(MasterCustomerId, SubCustomerId, OrderNumber, WorkflowId);
        }

        /// <summary>
        /// This overload forwards an order line number of 0. The overload below forwards whatever
        /// line number the caller gives.
        /// </summary>
        public static bool AddToShoppingCart(List<EVROLIN.Data.OrderEntryParameters> items, string OrderNumber = null, string WorkflowId = null)
        {
            return AppProvider.AddToShoppingCart(items, OrderNumber, WorkflowId, 0);
        }

        public static bool AddToShoppingCart(List<EVROLIN.Data.OrderEntryParameters> items, string OrderNumber = null, string WorkflowId = null, int OrderLineNumber = 0)
        {
            return AppProvider.AddToShoppingCart(items, OrderNumber, WorkflowId, OrderLineNumber);
        }
        /// <summary>
        /// The card and billing details and the orders to pay are forwarded as given. The account
        /// confirmation is built by the provider.
        /// </summary>
        public static AccountConfirmationInfo PayBalanceDue(string MasterCustomerId, int SubCustomerId, string Address1, string City, string State, string PostalCode, string CountryCode, string orderstopay,
            decimal Amount, string Type, string Name, string Number, string Cvv2, int Month,
          int Year)
        {
            return AppProvider.PayBalanceDue(MasterCustomerId, SubCustomerId, Address1, City, State, PostalCode, CountryCode, orderstopay, Amount, Type, Name, Number, Cvv2, Month, Year);
        }

        /// <summary>
        /// These three SSO members are instance methods that forward to SSOProvider and return its
        /// boolean unchanged.
        /// </summary>
        public bool ChangePassword(string username, string currentpassword, string confirmpassword)
        {
            return SSOProvider.ChangePassword(username, currentpassword, confirmpassword);
        }

        public bool ChangeUserName(string email, string username)
        {
            return SSOProvider.ChangeUserName(email, username);
        }

        public bool CheckUserName(string username)
        {
            return SSOProvider.CheckUserName(username);
        }


        public static MessageResult SaveCustomerDemographics(App.BO.Customer customer)
        {
            return AppProvider.SaveCustomerDemographics(customer);
        }


        /// <summary>
        /// Converts the provider's state options into States objects, stamping each with the
        /// requested country code. It returns an empty list, not null, when the country has no
        /// states.
        /// </summary>
        public List<States> GetStates(string country)
        {
            List<States> list = new List<States>();
            List<SELECTOPTION> states = AppProvider.GetStates(country);
            if (states != null && states.Count > 0)
            {
                foreach (var s in states)
                {
                    list.Add(new States() { CountryCodeString = country, StateCode = s.VALUE, StateDescription = s.TEXT });
                }
            }
            return list;
        }


        /// <summary>
        /// Returned as object, but the runtime type is List&lt;SELECTOPTION&gt; built from the
        /// "CUS" subsystem's ADDRESS_TYPE codes, with each description as the text and each code as
        /// the value.
        /// </summary>
        public static object GetAddressTypes()
        {
            List<SELECTOPTION> types = new List<SELECTOPTION>();
            List<AppCodeParameters> codes = AppProvider.APIGetAppCodes("CUS", "ADDRESS_TYPE");
            foreach (var code in codes)
            {
                types.Add(new SELECTOPTION() { TEXT = code.Description, VALUE = code.Code });
            }
            return types;
        }


        public static object GetCommTypes()
        {
            List<SELECTOPTION> types = new List<SELECTOPTION>();
            List<AppCodeParameters> codes = AppProvider.APIGetAppCodes("CUS", "COMM_TYPE");
            foreach (var code in codes)
            {
                types.Add(new SELECTOPTION() { TEXT = code.Description, VALUE = code.Code });
            }
            return types;
        }


        /// <summary>
        /// The phone and email location lists both read the same "CUS" COMM_LOCATION codes, so they
        /// return the same options.
        /// </summary>
        public static object GetCommLocationsPhone()
        {
            List<SELECTOPTION> types = new List<SELECTOPTION>();
            List<AppCodeParameters> codes = AppProvider.APIGetAppCodes("CUS", "COMM_LOCATION");
            foreach (var code in codes)
            {
                types.Add(new SELECTOPTION() { TEXT = code.Description, VALUE = code.Code });
            }
            return types;
        }


        public static object GetCommLocationsEmail()
        {
            List<SELECTOPTION> types = new List<SELECTOPTION>();
            List<AppCodeParameters> codes = AppProvider.APIGetAppCodes("CUS", "COMM_LOCATION");
            foreach (var code in codes)
            {
                types.Add(new SELECTOPTION() { TEXT = code.Description, VALUE = code.Code });
            }
            return types;
        }


        /// <summary>
        /// Loads a customer by master id with sub-customer 0, works out member status and builds an
        /// App.BO.Customer. As a side effect it stores the member flag and display name in the HTTP
        /// session. It returns null when the customer is not found.
        /// </summary>
        public object GetCustomerInfo(string masterid)
        {
            App.BO.Customer customerinfo = null;
            CustomerOutputParameters customer = AppProvider.APIGetUserInfoById(masterid, 0);
            if (customer != null)
            {
                bool isMember = false;
                // A customer who is not a member in their own right still counts as one when the
                // record shows an employee relationship.
                isMember = AppProvider.CheckIfCustomerIsMember(masterid, 0);
                if (!isMember)
                    isMember = customer.IsEmployeeRelationExist;
                // The session stores the CustomerType enum as an int under "CustomerIsMember", so
                // readers must cast it back. This needs a current HTTP context with session state
                // enabled.
                HttpContext.Current.Session["CustomerIsMember"] = isMember ? (int)Enums.CustomerType.IsMember : (int)Enums.CustomerType.IsNonMember;
                HttpContext.Current.Session["CustomerName"] = customer.LabelName;
                Shopping.Data.AppProvider.GetCustomerAddresses(masterid, 0);
                AppProvider.GetCustomerCC(masterid, 0);
                // The birth date is formatted directly with ToShortDateString. The 1900 check used
                // in APIGetUserInfoById does not apply here.
                customerinfo = new App.BO.Customer()
                {
                    CurrencyCodeString = customer.CurrencyCode,
                    CustomerClassCodeString = customer.CustomerClassCode,
                    Email = customer.Email,
                    FirstName = customer.FirstName,
                    LastName = customer.LastName,
                    LabelName = customer.LabelName,
                    MasterCustomerId = masterid,
                    Phone = customer.PrimaryPhone,
                    SubCustomerId = customer.SubCustomerId,
                    IsMember = isMember,
                    DOB = customer.BirthDate.ToShortDateString(),
                    Gender = customer.Gender,
                    JobTitle = customer.Title,
                    MiddleName = customer.MiddleName,
                    Prefix = customer.Prefix,
                    Race = customer.Race,
                    Suffix = customer.Suffix,
                    PrimaryAddressId = customer.PrimaryAddressId
                };
            }
            return customerinfo;
        }


        /// <summary> AddAddress </summary>
        public static MessageResult AddAddress(long AddressId, string MasterCustomerId, int SubCustomerId, string firstname, string lastname, string addressType,
           string address_1, string address_2, string address_3, string address_4,
           string city, string state, string country, string postal_code, bool isShipping, bool isBilling
            , bool includeweb, string Companyname, bool Primary, string LabelName)
        {
            // One member serves both add and update; AddressId is passed first to the provider,
            // which uses it to tell the two apart.
            return AppProvider.AddUpdateAddress(AddressId, MasterCustomerId, SubCustomerId, firstname, lastname,
                addressType, address_1, address_2, address_3, address_4, city, state,
                country, postal_code, isShipping, isBilling, includeweb, Companyname, Primary, LabelName );
        }


        /// <summary> RemoveAddress </summary>
        public static MessageResult RemoveAddress(string MasterCustomerId, int SubCustomerId, long AddressId)
        {
            return AppProvider.RemoveAddress(AddressId, MasterCustomerId, SubCustomerId);
        }


        /// <summary> ChangeDefaultAddress </summary>
        public static bool ChangeDefaultAddress(string MasterCustomerId, int SubCustomerId, string CustomerAddressId, bool ShipToFlag)
        {
            return AppProvider.ChangeDefaultAddress(MasterCustomerId, SubCustomerId, CustomerAddressId, ShipToFlag);

        }

        /// <summary> AddEmergingContact </summary>
        public static bool AddEmergingContacts(long ecid, string MasterCustomerId, int SubCustomerId, string EmergencyContactName, string EmergencyContactRelationship, string PhoneTypeCodeString, string PhoneNumber, int Priority, string Comments)
        {
            return AppProvider.AddEmergingContact(ecid, MasterCustomerId, SubCustomerId, EmergencyContactName, EmergencyContactRelationship,
                PhoneTypeCodeString, PhoneNumber, Priority, Comments);
        }

        /// <summary> GetMyMemberships </summary>
        public static List<MembershipDetails> GetMyMemberships(string MasterCustomerId, int SubCustomerId)
        {
            return AppProvider.GetMyMembership(MasterCustomerId, SubCustomerId);
        }

        /// <summary> GetPurchaseHistory </summary>
        public static List<App.BO.OrderSummary> GetPurchaseHistory(string MasterCustomerId, int SubCustomerId)
        {
            // The provider takes no sub-customer id; its page arguments keep their defaults.
            return AppProvider.GetOrderHistroy(MasterCustomerId);
        }

        /// <summary> GetProductSybSystems </summary>
        public static Dictionary<string, string> GetProductSybSystems()
        {
            // The fixed subsystem codes and their labels used for filtering purchase history, with
            // "ALL" added first as a no-filter choice.
            Dictionary<string, string> syssystems = new Dictionary<string, string>();
            syssystems.Add("ALL", "All");

            syssystems.Add("ECD", "Digital Content");
            syssystems.Add("MISC", "Donation");
            syssystems.Add("MTG", "Meeting");
            syssystems.Add("MBR", "Membership");
            syssystems.Add("SUB", "Subscription");
            return syssystems;
        }

        /// <summary> GetOrderSummary </summary>
        public static App.BO.OrderSummary GetOrderSummary(string orderno, DateTime? orderdate, string MasterCustomerID)
        {
            return AppProvider.GetOrderSummary(orderno, orderdate, MasterCustomerID);
        }

        /// <summary> GetShoppingCartItems </summary>
        public static List<WebShoppingCartItem> GetWebShoppingCartItems(string MasterCustomerId, int SubCustomerId, string AnonymousUserID, string OrderNumber)
        {
            List<WebShoppingCartItem> cartitems = AppProvider.GetShoppingCartItems(MasterCustomerId, SubCustomerId, AnonymousUserID, null, null, null, null, OrderNumber);
            // Distinct keeps the first occurrence of each order number, so orders are tried in the
            // order their items first appear in the cart.
            List<string> ordernos = cartitems.Where(item => !string.IsNullOrEmpty(item.OrderNumber)).Select(item => item.OrderNumber).Distinct().ToList();
            foreach (string item in ordernos)
            {
                // An order that already has a "RENEW" cart item is not expanded, because its lines
                // are already represented in the cart.
                if (cartitems.Where(x => x.OrderNumber == item && x.WorkflowId=="RENEW").Count()<=0)
                {
                    List<WebShoppingCartItem> cartitems_2 = AppProvider.GetOrderDetailsAsWebCartItem(item);
                    if (cartitems_2 != null && cartitems_2.Count > 0)
                    {
                        foreach (WebShoppingCartItem c in cartitems)
                        {
                            cartitems_2.Add(c);
                        }
                        // The method returns as soon as one order expands. Any later order numbers
                        // are not expanded in the same call.
                        return cartitems_2;
                    }
                }
            }
            return cartitems;
        }

        /// <summary> GetShoppingCartItems </summary>
        public static List<WebShoppingCartItem> GetWebShoppingCartItemsForView(string MasterCustomerId, int SubCustomerId, string AnonymousUserID, string OrderNumber)
        {
            List<WebShoppingCartItem> cartitems = AppProvider.GetShoppingCartItems(MasterCustomerId, SubCustomerId, AnonymousUserID, null, null, null, null, OrderNumber);
            if (cartitems != null && cartitems.Count > 0)
            {
                // The loop runs backwards so RemoveAt does not shift items that are still to be
                // visited.
                for (int ctr = cartitems.Count - 1; ctr >= 0; ctr--)
                {
                    // A nonzero RelatedWebShoppingCartItemId marks a child. A child whose parent
                    // id matches no item in the list stays at the top level unchanged.
                    if (cartitems[ctr].RelatedWebShoppingCartItemId != 0)
                    {
                        for (int ctr2 = 0; ctr2 < cartitems.Count; ctr2++)
                        {
                            if (cartitems[ctr].RelatedWebShoppingCartItemId == cartitems[ctr2].WebShoppingCartItemId)
                            {
                                if (cartitems[ctr2].SubCartItems != null && cartitems[ctr2].SubCartItems.Count > 0)
                                {
                                }
                                else
                                {
                                    cartitems[ctr2].SubCartItems = new List<WebShoppingCartItem>();
                                }

                                // The child's badges are copied into new badge objects, so the
                                // nested copy does not share them with the original item.
                                List<App.BO.WebShoppingCartItemBadge> badges = null;
                                if (cartitems[ctr].ShoppingCartBadges != null && cartitems[ctr].ShoppingCartBadges.Count > 0)
                                {
                                    badges = new List<App.BO.WebShoppingCartItemBadge>();
                                    foreach (App.BO.WebShoppingCartItemBadge badge in cartitems[ctr].ShoppingCartBadges)
                                    {
                                        badges.Add(new App.BO.WebShoppingCartItemBadge()
                                        {
                                            BadgeType = badge.BadgeType,
                                            City = badge.City,
                                            CompanyName = badge.CompanyName,
                                            CountryCode = badge.CountryCode,
                                            FirstName = badge.FirstName,
                                            FullName = badge.FullName,
                                            JobTitle = badge.JobTitle,
                                            LastName = badge.LastName,
                                            NickName = badge.NickName,
                                            PostalCode = badge.PostalCode,
                                            RateCodeDescription = badge.RateCodeDescription,
                                            State = badge.State,
                                            WebShoppingCartItemBadgeId = badge.WebShoppingCartItemBadgeId,
                                            WebShoppingCartItemId = badge.WebShoppingCartItemId
                                        });
                                    }
                                }

                                // Amounts roll up into the parent: a parent of 100 with children
                                // of 20 and 30 shows 150, while each sub-item keeps its own
                                // amount.
                                cartitems[ctr2].Amount += cartitems[ctr].Amount;
                                cartitems[ctr2].SubCartItems.Add(new WebShoppingCartItem()
                                {
                                    AddedBy = cartitems[ctr].AddedBy,
                                    AddedOn = cartitems[ctr].AddedOn,
                                    AddToOrderFlag = cartitems[ctr].AddToOrderFlag,
                                    AlwaysRenewFlag = cartitems[ctr].AlwaysRenewFlag,
                                    Amount = cartitems[ctr].Amount,
                                    AnonymousUserId = cartitems[ctr].AnonymousUserId,
                                    CECredits = cartitems[ctr].CECredits,
                                    CECreditType = cartitems[ctr].CECreditType,
                                    ChangedBy = cartitems[ctr].ChangedBy,
                                    ChangedOn = cartitems[ctr].ChangedOn,
                                    ComponentProductId = cartitems[ctr].ComponentProductId,
                                    ConcurrencyId = cartitems[ctr].ConcurrencyId,
                                    CurrencyCode = cartitems[ctr].CurrencyCode,
                                    CurrencyLockCode = cartitems[ctr].CurrencyLockCode,
                                    DCDFileId = cartitems[ctr].DCDFileId,
                                    DCDFileName = cartitems[ctr].DCDFileName,
                                    DCDFileTitle = cartitems[ctr].DCDFileTitle,
                                    DeliveryMethodCode = cartitems[ctr].DeliveryMethodCode,
                                    DirectPriceUpdateFlag = cartitems[ctr].DirectPriceUpdateFlag,
                                    EndDate = cartitems[ctr].EndDate,
                                    FacilityMCID = cartitems[ctr].FacilityMCID,
                                    FacilitySCId = cartitems[ctr].FacilitySCId,
                                    FaciltiyName = cartitems[ctr].FaciltiyName,
                                    HasValidScheduledPriceFlag = cartitems[ctr].HasValidScheduledPriceFlag,
                                    InvCountAvailable = cartitems[ctr].InvCountAvailable,
                                    LabelName = cartitems[ctr].LabelName,
                                    ListPrice = cartitems[ctr].ListPrice,
                                    LongName = cartitems[ctr].LongName,
                                    MarketCode = cartitems[ctr].MarketCode,
                                    MasterCustomerId = cartitems[ctr].MasterCustomerId,
                                    MaxBadges = cartitems[ctr].MaxBadges,
                                    MaxTickets = cartitems[ctr].MaxTickets,
                                    MbrSubBenefitFlag = cartitems[ctr].MbrSubBenefitFlag,
                                    MeetingBadgeConfigId = cartitems[ctr].MeetingBadgeConfigId,
                                    MemberPrice = cartitems[ctr].MemberPrice,
                                    MembersOnlyFlag = cartitems[ctr].MembersOnlyFlag,
                                    MTGAvailableCount = cartitems[ctr].MTGAvailableCount,
                                    MTGWaitListAvailableCount = cartitems[ctr].MTGWaitListAvailableCount,
                                    OptedOutFlag = cartitems[ctr].OptedOutFlag,
                                    OrderLineNumber = cartitems[ctr].OrderLineNumber,
                                    OrderNumber = cartitems[ctr].OrderNumber,
                                    OrganizationId = cartitems[ctr].OrganizationId,
                                    OrganizationUnitId = cartitems[ctr].OrganizationUnitId,
                                    ParentProduct = cartitems[ctr].ParentProduct,
                                    PayFrequencyCode = cartitems[ctr].PayFrequencyCode,
                                    PreferredCurrency = cartitems[ctr].PreferredCurrency,
                                    PreferredCurrencySymbol = cartitems[ctr].PreferredCurrencySymbol,
                                    ProductCode = cartitems[ctr].ProductCode,
                                    ProductId = cartitems[ctr].ProductId,
                                    ProductTypeCode = cartitems[ctr].ProductTypeCode,
                                    ProductURL = cartitems[ctr].ProductURL,
                                    QualifiedRateStructures = cartitems[ctr].QualifiedRateStructures,
                                    Quantity = cartitems[ctr].Quantity,
                                    QuestionnaireWorkflowId = cartitems[ctr].QuestionnaireWorkflowId,
                                    RateCode = cartitems[ctr].RateCode,
                                    RateCodeDescr = cartitems[ctr].RateCodeDescr,
                                    RateStructure = cartitems[ctr].RateStructure,
                                    RateStructureDescr = cartitems[ctr].RateStructureDescr,
                                    RelatedWebShoppingCartItemId = cartitems[ctr].RelatedWebShoppingCartItemId,
                                    SegmentName = cartitems[ctr].SegmentName,
                                    SegmentQualifier1 = cartitems[ctr].SegmentQualifier1,
                                    SegmentQualifier2 = cartitems[ctr].SegmentQualifier2,
                                    SegmentRuleCode = cartitems[ctr].SegmentRuleCode,
                                    SessionRoom = cartitems[ctr].SessionRoom,
                                    ShipLabelName = cartitems[ctr].ShipLabelName,
                                    ShipMasterCustomerId = cartitems[ctr].ShipMasterCustomerId,
                                    ShippableFlag = cartitems[ctr].ShippableFlag,
                                    ShipSubCustomerId = cartitems[ctr].ShipSubCustomerId,
                                    ShoppingCartTag = cartitems[ctr].ShoppingCartTag,
                                    ShortName = cartitems[ctr].ShortName,
                                    StartDate = cartitems[ctr].StartDate,
                                    SubCustomerId = cartitems[ctr].SubCustomerId,
                                    Subsystem = cartitems[ctr].Subsystem,
                                    TotalOfYourPrice = cartitems[ctr].TotalOfYourPrice,
                                    UmbrellaOption1 = cartitems[ctr].UmbrellaOption1,
                                    UmbrellaOption2 = cartitems[ctr].UmbrellaOption2,
                                    UmbrellaOptionProductId = cartitems[ctr].UmbrellaOptionProductId,
                                    WebShoppingCartItemId = cartitems[ctr].WebShoppingCartItemId,
                                    WishListFlag = cartitems[ctr].WishListFlag,
                                    WorkflowId = cartitems[ctr].WorkflowId,
                                    WorkflowName = cartitems[ctr].WorkflowName,
                                    YourPrice = cartitems[ctr].YourPrice,
                                    Level1 = cartitems[ctr].Level1,
                                    Level2 = cartitems[ctr].Level2,
                                    IsInOrder = cartitems[ctr].IsInOrder,
                                    ShoppingCartBadges = badges
                                });
                                // The child is removed once its copy is nested. break then stops
                                // the search, because a child has only one parent.
                                cartitems.RemoveAt(ctr);
                                break;
                            }
                        }
                    }
                }
            }
            // The same order expansion as GetWebShoppingCartItems, now applied to the nested list,
            // so only top-level items and their order numbers are considered.
            List<string> ordernos = cartitems.Where(item => !string.IsNullOrEmpty(item.OrderNumber)).Select(item => item.OrderNumber).Distinct().ToList();
            foreach (string item in ordernos)
            {
                if (cartitems.Where(x => x.OrderNumber == item && x.WorkflowId=="RENEW").Count()<=0)
                {
                    List<WebShoppingCartItem> cartitems_2 = AppProvider.GetOrderDetailsAsWebCartItem(item);
                    if (cartitems_2 != null && cartitems_2.Count > 0)
                    {
                        foreach (WebShoppingCartItem c in cartitems)
                        {
                            cartitems_2.Add(c);
                        }
                        return cartitems_2;
                    }
                }
            }

            return cartitems;
        }

        /// <summary> Get Customer Addresses </summary>
        public static List<App.BO.Address> GetCustomerAddresses(string MasterCustomerId, int SubCustomerId)
        {
            // Returns only the AddressList of the provider's result. The result itself is
            // dereferenced without a null check.
            return Shopping.Data.AppProvider.GetCustomerAddresses(MasterCustomerId, SubCustomerId).AddressList;
        }

        public static Data.EntireOrderSummaryParameters CreateOrderFromShoppingCart (string masterCustomerID, int? subCustomerID, string anonymousUserID, string workflowName, string workflowID, string segmentQualifier1, string segmentQualifier2, bool PreviewMode, string shipPostalCode, string shipCountry)
        {
            return AppProvider.CreateOrderFromShoppingCart(masterCustomerID, subCustomerID, anonymousUserID, workflowName, workflowID, segmentQualifier1, segmentQualifier2, true, shipPostalCode, shipCountry);
        }


        /// <summary>
        /// Removes a cart item together with its direct children, found by
        /// RelatedWebShoppingCartItemId. It returns false when the id matches nothing in the cart.
        /// </summary>
        public static bool RemoveWebCartItems(string MasterCustomerId, int SubCustomerId, string AnonymousUserID, long WebShoppingCartItemId)
        {
            List<WebShoppingCartItem> cartitems = GetWebShoppingCartItems(MasterCustomerId, SubCustomerId, AnonymousUserID, null);
            List<WebShoppingCartItem> selecteditem = cartitems.Where(x => x.WebShoppingCartItemId==WebShoppingCartItemId || x.RelatedWebShoppingCartItemId==WebShoppingCartItemId).ToList();
            if (selecteditem != null && selecteditem.Count>0)
            {
                // The provider receives the ids as one comma-and-space list; items 5, 6 and 7
                // become "5, 6, 7".
                string Ids = string.Join(", ", selecteditem.Select(x => x.WebShoppingCartItemId));
                return AppProvider.RemoveWebCartItems(MasterCustomerId, SubCustomerId, Ids);
            }
            return false;
        }

        /// <summary>
        /// Removes every cart item of one subsystem. Removing "MBR" also removes items in the
        /// "JOURNAL" workflow.
        /// </summary>
        public static bool RemoveProductWebCartItems(string MasterCustomerId, int SubCustomerId, string AnonymousUserID, string subSystem)
        {
            List<WebShoppingCartItem> cartitems = GetWebShoppingCartItems(MasterCustomerId, SubCustomerId, AnonymousUserID, null);
            List<WebShoppingCartItem> selecteditem = cartitems.Where(x => (x.Subsystem == subSystem || (subSystem=="MBR" && x.WorkflowId=="JOURNAL"))).ToList();
            if (selecteditem != null && selecteditem.Count > 0)
            {
                string Ids = string.Join(", ", selecteditem.Select(x => x.WebShoppingCartItemId));
                // The provider's result for the removal is returned directly. The else branch
                // below covers the case where nothing matched.
                return AppProvider.RemoveProductWebCartItems(MasterCustomerId, SubCustomerId, Ids);
            }
            else
            {
                // With no matching items there is nothing to remove.
                return true;
            }
        }

        /// <summary>
        /// Clears the whole cart for the master id. The second argument is passed to the provider
        /// as false.
        /// </summary>
        public static void RemoveAllWebCartItems(string MasterCustomerId)
        {
            AppProvider.RemoveExistingShoppingCartItemsForCurrentUser(MasterCustomerId, false);
        }

        /// <summary>
        /// Applies quantity changes from the page to the matching cart items, calling the provider
        /// only for items whose quantity actually changed. It stops and returns false at the first
        /// failed update. Ids not found in the cart are skipped.
        /// </summary>
        public static bool UpdateCartItem(string MasterCustomerId, int SubCustomerId, string AnonymousUserID, List<OrderedItems> cartItems, string shipviacode)
        {
            List<WebShoppingCartItem> cartitems = GetWebShoppingCartItems(MasterCustomerId, SubCustomerId, AnonymousUserID, null);
            // The user list comes from the "users" session entry, so this needs a live session
            // with that entry set whenever an update happens.
            List<UserInfo> users = (List<UserInfo>)System.Web.HttpContext.Current.Session["users"];
            if (cartItems != null && cartItems.Count>0)
            {
                foreach (var item in cartItems)
                {
                    WebShoppingCartItem newitem = cartitems.Where(x => x.WebShoppingCartItemId == item.cartid).FirstOrDefault();
                    if (newitem != null)
                    {
                        // Unchanged quantities cost no provider call and do not clear the cached
                        // summary.
                        if (newitem.Quantity != item.qty)
                        {
                            bool success = AppProvider.UpdateShoppingCartItem(item.cartid, item.qty, shipviacode);
                            if (!success)
                            {
                                return false;
                            }
                            // After a successful change the first user's OrderSummary is cleared,
                            // so a page that reads it has to rebuild it with the new quantities.
                            users[0].OrderSummary = null;
                        }
                    }
                }
            }
                return true;
        }

        /// <summary>
        /// Instance wrapper that pays with card details already packed into CreditCardParameters,
        /// passing null as the provider's second argument, and reduces the result to its Status.
        /// </summary>
        public bool APIPayOrder(CreditCardParameters ccInfo)
        {
            MessageResult result = AppProvider.APIPayOrder(ccInfo, null);
            if (result.Status)
                return true;
            return false;
        }

        /// <summary>
        /// This parameterless overload returns the provider's CCType list directly. The overload
        /// that takes ErrorMessage maps receipt types into CCInfo instead.
        /// </summary>
        public static List<CCType> GetCCTypes()
        {
            return AppProvider.GetCCTypes();
        }

    }
}
