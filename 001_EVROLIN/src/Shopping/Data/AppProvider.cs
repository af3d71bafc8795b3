/*
 * Wraps the TIMSS SDK for a web shop. It reads lookup data such as application codes, countries,
 * states, address layouts and product prices. It also manages customers' addresses, cards and
 * demographics, keeps a web shopping cart, turns cart items into orders, takes card payment, and
 * serves order history and ECD file downloads. Each data call builds a TIMSS.Global collection
 * scoped by OrgId and OrgUnitId, adds filters, calls Fill and maps rows into the shop's own
 * objects. Lookup lists go in the ASP.NET application cache; per-user state goes in the session,
 * above all OrderMasters, which CreateOrderFromShoppingCart or APICreateOrder store,
 * APIApplyPromoCode edits, and APISaveOrderIfZeroDollar or APIPayOrder save. Methods that change
 * addresses or cards null the matching session entry so the next read reloads it, and
 * Connection_Start initializes the SDK with a config path and seat credentials built from
 * appSettings.
 */
#pragma warning disable CS8618
#pragma warning disable CS8629

using App.BO;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

using HttpContext = System.Web.HttpContext;
using WebRequest = System.Net.WebRequest;
using MessageResult = Shopping.Data.DataObjects.MessageResult;
using CustomerAddressStructure = Shopping.Data.DataObjects.CustomerAddressStructure;

namespace Shopping.Data
{
    /// <summary>
    /// Summary description for AppProvider
    /// </summary>
    public class AppProvider
    {
        /// <summary>
        /// The class has no instance fields. Instance methods such as AddItemToCart,
        /// GetOrderHistroy and DownLoadFile work only through the static fields, the application
        /// cache and the current session, so a throwaway instance, like the one APIPayOrder creates
        /// to empty the cart, behaves the same as a shared one.
        /// </summary>
        public AppProvider()
        {
        }
        /// <summary>
        /// Read once, when the type is first touched. Every GetCollection call in this class passes
        /// it, and GetActivePrimaryMembership also keeps only membership rows whose OrganizationId
        /// equals it. A missing appSettings key leaves it null and that null is passed on
        /// unchecked.
        /// </summary>
        private static string OrgId = ConfigurationManager.AppSettings["OrgId"];
        /// <summary>
        /// Same lifetime as OrgId. Besides scoping every collection, it is the org unit whose
        /// memberships GetActivePrimaryMembership keeps when pFilterForOrgUnit is false, and the
        /// org unit whose batch APIPayOrder sets and whose web ship-via settings ShipViaForWeb
        /// reads.
        /// </summary>
        private static string OrgUnitId = ConfigurationManager.AppSettings["OrgUnitId"];
        /// <summary>
        /// Fallback ErrorMessage for APISaveOrderIfZeroDollar and APIPayOrder when control reaches
        /// the end without a success or a specific failure, for example an order with a nonzero
        /// balance or a save that failed without validation issues.
        /// </summary>
        private static string GenericMessage = "We are not able to process your request. Please call Example Services at 555-0100.";

        /// <summary>
        /// Initializes the Personify SDK.
        /// </summary>
        /// <param name="PhysicalConfigPath">Physical path of Personify.Config file. </param>
        public static void Connection_Start(string PhysicalConfigPath)
        {
            // GetSeatInformation runs inside this call, so the appSettings values are read at the
            // moment of initialization and handed to the SDK together with the physical config
            // file path.
            TIMSS.PersonifyInitializer.Initialize(PhysicalConfigPath, GetSeatInformation());
        }

        /// <summary>
        /// Gets login credentials
        /// </summary>
        /// <returns>SeatInformationProvider object </returns>
        public static TIMSS.Client.Implementation.Security.Authentication.ISeatInformationProvider GetSeatInformation()
        {
            TIMSS.Security.Network.SeatInformation seatInfo = null;
            seatInfo = new TIMSS.Security.Network.SeatInformation();
            // Each seat property is copied straight from appSettings; a missing key yields null,
            // which is passed to the provider without a check.
            seatInfo.AssociationName = System.Configuration.ConfigurationManager.AppSettings["AssociationName"];
            seatInfo.EnvironmentName = System.Configuration.ConfigurationManager.AppSettings["EnvironmentName"];
            seatInfo.AppTypeName = System.Configuration.ConfigurationManager.AppSettings["AppTypeName"];
            seatInfo.VersionName = System.Configuration.ConfigurationManager.AppSettings["VersionName"];
            seatInfo.DatabaseName = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"];
            seatInfo.Login = System.Configuration.ConfigurationManager.AppSettings["Login"];
            // The password is not placed on the SeatInformation object; it travels separately into
            // the StaticSeatInformationProvider constructor next to the seat data.
            string strPassword = System.Configuration.ConfigurationManager.AppSettings["Password"];
            // Create new user login provider.
            Shopping.Data.DataObjects.StaticSeatInformationProvider staticSIP = new Shopping.Data.DataObjects.StaticSeatInformationProvider(seatInfo, strPassword);
            // Returned as the interface the initializer expects, so Connection_Start needs no
            // knowledge of the concrete provider type.
            return staticSIP;
        }

        #region Catalog Services

        /// <summary>
        /// Cached version of IApplicationCodes
        /// </summary>
        /// <param name="Subsystem"></param>
        /// <param name="Type"></param>
        /// <returns>List<AppCodeParameters></returns>
        public static List<EVROLIN.Data.AppCodeParameters> APIGetAppCodes(string Subsystem, string Type)
        {
            // The application-wide cache is shared by every user and request, unlike the session
            // entries used for addresses, cards and orders further down.
            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            // The key joins both arguments, so ("ORD", "SHIP_VIA") gives "ShopApplicationCode -
            // ORD || SHIP_VIA"; APIPayOrder and GetOrderSummary ask for exactly that pair when
            // they describe the ship-via of an order.
            string key = "ShopApplicationCode - " + Subsystem + " || " + Type;
            // The collection is obtained before the cache check, so it is built on every call,
            // although it is filtered and filled only on a cache miss.
            TIMSS.API.ApplicationInfo.IApplicationCodes appCodes = (TIMSS.API.ApplicationInfo.IApplicationCodes)TIMSS.Global.GetCollection(
                                                                            OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationCodes");
            // A hit hands back the cached list instance itself, so all callers share one object
            // and any change a caller makes to it is seen by later callers.
            if (cache[key] != null)
            {
                List<EVROLIN.Data.AppCodeParameters> oList = new List<EVROLIN.Data.AppCodeParameters>();
                oList = ((List<EVROLIN.Data.AppCodeParameters>)cache[key]);
                return oList;
            }
            else
            {
                // Four equality filters keep only codes of this subsystem and type that are both
                // active and available to the web; the two flags are compared against the text
                // "Y".
                appCodes.Filter.Add("SubSystem", TIMSS.Enumerations.QueryOperatorEnum.Equals, Subsystem);
                appCodes.Filter.Add("Type", TIMSS.Enumerations.QueryOperatorEnum.Equals, Type);
                appCodes.Filter.Add("AvailableToWebFlag", TIMSS.Enumerations.QueryOperatorEnum.Equals, "Y");
                appCodes.Filter.Add("ActiveFlag", TIMSS.Enumerations.QueryOperatorEnum.Equals, "Y");
                appCodes.Fill();

                // When nothing matches, null is returned and nothing is cached, so every later
                // call for the same pair queries the SDK again.
                if (appCodes != null && appCodes.Count > 0 && appCodes[0] != null)
                {
                    List<EVROLIN.Data.AppCodeParameters> oList = new List<EVROLIN.Data.AppCodeParameters>();
                    if (appCodes != null && appCodes.Count > 0)
                    {
                        // Each row becomes an AppCodeParameters carrying subsystem, code,
                        // description and type; other columns of the application code are dropped.
                        foreach (TIMSS.API.ApplicationInfo.IApplicationCode o in appCodes)
                        {
                            EVROLIN.Data.AppCodeParameters objCodeParameters = new EVROLIN.Data.AppCodeParameters();
                            objCodeParameters.Subsystem = o.SubsystemString;
                            objCodeParameters.Code = o.Code;
                            objCodeParameters.Description = o.Description;
                            objCodeParameters.Type = o.Type;
                            oList.Add(objCodeParameters);
                        }
                    }
                    // Inserted with no dependency and no expiration, so the list stays until the
                    // cache evicts it, and code changes made after that point are not picked up
                    // until then.
                    cache.Insert(key, oList, null);

                    return oList;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Cached version of IApplicationSubcodes.
        /// </summary>
        /// <param name="Subsystem"></param>
        /// <param name="Type"></param>
        /// <param name="Code"></param>
        /// <returns>List<AppSubCodeParameters></returns>
        public static List<EVROLIN.Data.AppSubCodeParameters> APIGetAppSubCodes(string Subsystem, string Type, string Code)
        {
            // Created up front; it is filled only on a cache miss and replaced by the cached list
            // on a hit.
            List<EVROLIN.Data.AppSubCodeParameters> oList = new List<EVROLIN.Data.AppSubCodeParameters>();
            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            // The key adds Code to the pair, e.g. ("ORD", "X", "Y") gives "ApplicationSubCode -
            // ORD || X || Y"; its prefix differs from APIGetAppCodes' prefix, so the two caches
            // never share a key.
            string key = "ApplicationSubCode - " + Subsystem + " || " + Type + " || " + Code;
            TIMSS.API.ApplicationInfo.IApplicationSubcodes appSubCodes = (TIMSS.API.ApplicationInfo.IApplicationSubcodes)TIMSS.Global.GetCollection(
                                                                            OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationSubcodes");
            if (cache[key] != null)
            {
                oList = ((List<EVROLIN.Data.AppSubCodeParameters>)cache[key]);
                return oList;
            }
            else
            {
                // Same active and web-available filters as APIGetAppCodes, narrowed further to
                // subcodes of the given parent Code.
                appSubCodes.Filter.Add("SubSystem", TIMSS.Enumerations.QueryOperatorEnum.Equals, Subsystem);
                appSubCodes.Filter.Add("Type", TIMSS.Enumerations.QueryOperatorEnum.Equals, Type);
                appSubCodes.Filter.Add("Code", TIMSS.Enumerations.QueryOperatorEnum.Equals, Code);
                appSubCodes.Filter.Add("AvailableToWebFlag", TIMSS.Enumerations.QueryOperatorEnum.Equals, "Y");
                appSubCodes.Filter.Add("ActiveFlag", TIMSS.Enumerations.QueryOperatorEnum.Equals, "Y");
                appSubCodes.Fill();

                // No matching subcode returns null without caching, so an empty result is queried
                // again on each call.
                if (appSubCodes != null && appSubCodes.Count > 0 && appSubCodes[0] != null)
                {
                    foreach (TIMSS.API.ApplicationInfo.IApplicationSubcode o in appSubCodes)
                    {
                        EVROLIN.Data.AppSubCodeParameters objCodeParameters = new EVROLIN.Data.AppSubCodeParameters();
                        objCodeParameters.Subsystem = o.Subsystem;
                        objCodeParameters.SubCode = o.Subcode;
                        objCodeParameters.Description = o.Description;
                        objCodeParameters.Type = o.Type;
                        objCodeParameters.Code = o.Code;
                        // Option3 is carried over in addition to the fields APIGetAppCodes keeps
                        // for parent codes.
                        objCodeParameters.Option3 = o.Option3;
                        oList.Add(objCodeParameters);
                    }
                    // Same cache entry lifetime as APIGetAppCodes: no expiration and no
                    // dependency.
                    cache.Insert(key, oList, null);
                    return oList;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Get countries
        /// </summary>
        /// <returns>List<Country> </returns>
        public static List<Country> GetCountries()
        {
            List<Country> objCountryList = new List<Country>();
            // A single fixed key, so every user shares one country list.
            string key = "GetCountries";
            // HttpContext.Current.Cache is the same application cache as HttpRuntime.Cache, but
            // reaching it this way needs a current request.
            if (System.Web.HttpContext.Current.Cache[key] != null)
                return (List<Country>)System.Web.HttpContext.Current.Cache[key];
            else
            {
                TIMSS.API.ApplicationInfo.IApplicationCountries c = (TIMSS.API.ApplicationInfo.IApplicationCountries)TIMSS.Global.GetCollection(
                                                OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationCountries");
                // Filled with no filters, then sorted by description so callers get the countries
                // in alphabetical order of their names.
                c.Fill();
                c.Sort("CountryDescription", ListSortDirection.Ascending);

                // An empty country table returns null and is not cached.
                if (c != null && c.Count > 0 && c[0] != null)
                {
                    // retrieve cached user data
                    TIMSS.API.ApplicationInfo.IApplicationCodes userCachedData =
                        (TIMSS.API.ApplicationInfo.IApplicationCodes)TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationCodes("USR", "ZIPREQUIRED4CC");

                    // Before this loop, the USR/ZIPREQUIRED4CC application codes are read from the
                    // SDK's own cached data; a country whose code appears there as an active,
                    // web-available code is flagged as needing a postal code.
                    foreach (TIMSS.API.ApplicationInfo.IApplicationCountry country in c)
                    {
                        // The "[ALL]" pseudo-entry, compared ignoring case, and inactive countries
                        // are left out of the list.
                        if (string.Compare("[ALL]", country.CountryCode, true) != 0 && country.ActiveFlag)
                        {
                            bool zip = false;
                            if (userCachedData != null && userCachedData.Count > 0 && userCachedData[0] != null)
                            {
                                foreach (TIMSS.API.ApplicationInfo.IApplicationCode codes in userCachedData)
                                {
                                    // Codes are compared with the country code ignoring case. The
                                    // loop keeps running after a match, which does not change the
                                    // outcome because zip is only ever set to true.
                                    if (codes.ActiveFlag && codes.AvailableToWebFlag && string.Compare(codes.Code, country.CountryCode, true) == 0)
                                    {
                                        zip = true;
                                    }
                                }
                            }
                            // ZIPisRequired is a string, so the flag is stored as "True" or
                            // "False" from bool.ToString().
                            objCountryList.Add(new Country()
                            {
                                CountryCode = country.CountryCode,
                                CountryDescription = country.CountryDescription,
                                PhoneCountryCode = country.PhoneCountryCode,
                                ZIPisRequired = zip.ToString()
                            });
                        }
                    }
                    // Assigning through the indexer stores the entry with no expiration, the same
                    // lifetime as the Insert calls above.
                    System.Web.HttpContext.Current.Cache[key] = objCountryList;
                    return objCountryList;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Returns one country's states as TEXT/VALUE options sorted by description, cached per
        /// country under "GetStates" plus the code, e.g. "GetStatesUS"; a country with no states
        /// returns null and is not cached.
        /// </summary>
        public static List<Shopping.Data.DataObjects.SELECTOPTION> GetStates(string country)
        {
            List<Shopping.Data.DataObjects.SELECTOPTION> states = new List<Shopping.Data.DataObjects.SELECTOPTION>();
            string key = "GetStates" + country;
            if (System.Web.HttpContext.Current.Cache[key] != null)
                return (List<Shopping.Data.DataObjects.SELECTOPTION>)System.Web.HttpContext.Current.Cache[key];
            else
            {
                TIMSS.API.ApplicationInfo.IApplicationStates ss = (TIMSS.API.ApplicationInfo.IApplicationStates)TIMSS.Global.GetCollection(
                                                 OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationStates");
                // The country code is the only filter, added with the two-argument Filter.Add;
                // unlike the code lookups above, no active or web flag narrows the states.
                ss.Filter.Add("CountryCode", country);
                ss.Fill();
                ss.Sort("StateDescription", ListSortDirection.Ascending);

                if (ss != null && ss.Count > 0 && ss[0] != null)
                {
                    foreach (TIMSS.API.ApplicationInfo.IApplicationState state in ss)
                    {
                        // The option text is the state's description and its value the state code.
                        states.Add(new Shopping.Data.DataObjects.SELECTOPTION() { TEXT = state.StateDescription, VALUE = state.StateCode });

                    }
                    System.Web.HttpContext.Current.Cache[key] = states;
                    return states;
                }
                else
                    return null;
            }
        }



        /// <summary>
        /// API method to create new Credit Card and associate it with Customer.
        /// </summary>
        /// <param name="MasterCustomerID">Personify Master Customer ID</param>
        /// <param name="SubCustomerID">Personify SubCustomer ID</param>
        /// <param name="input"></param>
        /// <returns>bool</returns>
        public static bool CreateCreditCardForCustomer(string MasterCustomerID, int SubCustomerID, EVROLIN.Data.CreditCardParameters input)
        {
            TIMSS.API.CustomerInfo.ICustomer c;

            // Fill is given the two ids directly, where other methods in this class build filters
            // on MasterCustomerId and SubCustomerId.
            TIMSS.API.CustomerInfo.ICustomers cs = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
            cs.Fill(MasterCustomerID, SubCustomerID);
            // A customer that does not load falls through to the final return false.
            if (cs != null && cs.Count > 0)
            {
                //Get the active customer
                c = cs[0];
                //Add Credit Card.
                if (c.CreditCards != null && c.CreditCards.Count > 0 && c.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    // When the first card has a profile id above zero it is treated as the card of
                    // record and overwritten field by field; other stored cards are left
                    // untouched, so at most one card is managed here.
                    c.CreditCards[0].CCCountryCode = input.CountryCode;
                    c.CreditCards[0].CCState = input.State;
                    c.CreditCards[0].CCAddress1 = input.Address1;
                    c.CreditCards[0].CCCity = input.City;
                    c.CreditCards[0].CCPostalCode = input.PostalCode;
                    c.CreditCards[0].CCName = input.Name;
                    c.CreditCards[0].CCReferenceDecrypted = input.Number;
                    // The expiration is the last day of the given month: the first of the month
                    // plus one month minus one day. Month 2 in a non-leap year gives the 28th,
                    // month 12 gives the 31st. A month outside 1 to 12 makes the DateTime
                    // constructor throw ArgumentOutOfRangeException, which is not caught here.
                    c.CreditCards[0].CCExpirationDate = new DateTime(input.Year, input.Month, 1).AddMonths(1).AddDays(-1);
                    c.CreditCards[0].Cvv2Number = input.Cvv2;
                }
                else
                {
                    // With no card of record yet, one is created through the SDK from the card
                    // fields; the CVV is not passed on this path, and the last two arguments are a
                    // default DateTime and 0.
                    c.CreateCreditCardOfRecord
                  (
                        input.Type,
                        input.Number,
                        new DateTime(input.Year, input.Month, 1).AddMonths(1).AddDays(-1),
                        input.Name,
                        input.Address1,
                        input.City,
                        input.State,
                        input.PostalCode,
                        input.CountryCode,
                        new DateTime(),
                        0
                    );
                }
                // Validation covers the whole customers collection, so issues from any changed
                // field block the save, not only card issues.
                cs.Validate();
                // Any issue stops the save: the messages are joined one per line, logged at Debug
                // level, and the method then reaches return false.
                if (cs.ValidationIssues != null && cs.ValidationIssues.Count > 0)
                {
                    string strValidation = string.Empty;
                    for (int i = 0; i <= cs.ValidationIssues.Count - 1; i++)
                    {
                        strValidation = strValidation + cs.ValidationIssues[i].Message + Environment.NewLine;
                    }
                    new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + strValidation);
                }
                else
                {
                    // Returns true once Save has been called on the collection.
                    cs.Save();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Method to change Default AD to MailTo or ShipTo
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <param name="addressId"></param>
        /// <param name="isShipToFlag"></param>
        /// <returns></returns>
        /// </summary>
        public static bool ChangeDefaultAddress(string MasterCustomerId, int SubCustomerId, string addressId, bool isShipToFlag)
        {
            // A blank addressId skips all work and returns false. A non-numeric one makes
            // Convert.ToInt64 throw FormatException at the first comparison, which is not caught
            // here.
            if (!string.IsNullOrWhiteSpace(addressId))
            {
                TIMSS.API.CustomerInfo.ICustomers cs = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                // The customer is found by filters on both ids; the sub customer id is compared as
                // text.
                cs.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
                cs.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId.ToString());
                cs.Fill();
                if (cs != null && cs.Count > 0 && cs[0] != null)
                {
                    // The match is made on the customer's AddressDetails, whose CustomerAddressId
                    // is compared with addressId converted to a long.
                    TIMSS.API.CustomerInfo.ICustomerAddressDetails addresses = cs[0].AddressDetails;
                    for (int i = 0; i < addresses.Count; i++)
                    {
                        if (addresses[i].CustomerAddressId == Convert.ToInt64(addressId))
                        {
                            // Only the requested flag is set to true on the matching detail; the
                            // other flag and the other addresses are not changed by this code.
                            if (isShipToFlag)
                                addresses[i].ShipToFlag = true;
                            else
                                addresses[i].BillToFlag = true;
                            // First save of the address details. The issues it raises are read
                            // from the parent customers collection in the next check.
                            bool retVal = addresses.Save();
                            if (cs.ValidationIssues.Count > 0)
                            {
                                string strValidation = string.Empty;
                                for (int j = 0; j < cs.ValidationIssues.Count; j++)
                                {
                                    // The bill-to/ship-to issue is answered with the OK response
                                    // so a second save can go through; any other issue message
                                    // makes the method return false without a second save.
                                    if (cs.ValidationIssues[j].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                                    {
                                        TIMSS.API.Core.Validation.IssueResponse issueResponse = new TIMSS.API.Core.Validation.IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.OKDotDot);
                                        cs.ValidationIssues[j].Responses.SelectedResponse = issueResponse;
                                    }
                                    else
                                    {
                                        strValidation = strValidation + cs.ValidationIssues[j].Message + Environment.NewLine;
                                    }
                                }
                                if (strValidation.Length > 0)
                                {
                                    return false;
                                }
                                else
                                {
                                    // Second save after the issue is answered; its result is what
                                    // the caller gets.
                                    retVal = addresses.Save();
                                    // Clearing the session entry first makes GetCustomerAddresses
                                    // query again and store the updated flags for later pages.
                                    HttpContext.Current.Session["CustomerAddresses"] = null;
                                    GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                                    return retVal;
                                }
                            }
                            else
                            {
                                // A first save without issues gets the same session refresh as the
                                // retry path.
                                HttpContext.Current.Session["CustomerAddresses"] = null;
                                GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                                return retVal;
                            }
                        }
                    }
                }
            }
            // Reached when addressId is blank, the customer does not load, or no address detail
            // carries that id.
            return false;
        }

        /// <summary>
        /// Method to add a new address
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <param name="firstname"></param>
        /// <param name="lastname"></param>
        /// <param name="email"></param>
        /// <param name="phone_number"></param>
        /// <param name="address_1"></param>
        /// <param name="address_2"></param>
        /// <param name="city"></param>
        /// <param name="state"></param>
        /// <param name="country"></param>
        /// <param name="postal_code"></param>
        /// <returns></returns>
        public static bool AddNewAddress(string MasterCustomerId, int SubCustomerId, string firstname,
           string lastname, string email, string phone_number, string address_1,
           string address_2, string city, string state, string country, string postal_code, bool isShipping = true
           )
        {
            // Any exception thrown inside, from lookups, code lists or saves, is swallowed and
            // reported as false.
            try
            {
                TIMSS.API.CustomerInfo.ICustomers customers = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                customers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
                customers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId.ToString());
                customers.Fill();

                if (customers != null && customers.Count > 0 && customers[0] != null)
                {
                    //user can update name from this screen
                    if (!string.IsNullOrEmpty(firstname)) customers[0].FirstName = firstname;
                    // Blank first or last names keep the stored values; only non-empty ones
                    // overwrite.
                    if (!string.IsNullOrEmpty(lastname)) customers[0].LastName = lastname;

                    TIMSS.API.CustomerInfo.ICustomerAddresses addresses = customers[0].Addresses;

                    // The new address detail is created from the loaded customer and is persisted
                    // by customers.Save further down.
                    TIMSS.API.CustomerInfo.ICustomerAddressDetail ad = customers[0].CreateDefaultAddress();

                    // Type HOME and status GOOD come from the code lists. GOOD matters because
                    // GetCustomerAddresses reads only addresses with that status.
                    ad.AddressTypeCode = ad.AddressTypeCode.List["HOME"].ToCodeObject();
                    ad.AddressStatusCode = ad.AddressStatusCode.List["GOOD"].ToCodeObject();
                    ad.LabelName = customers[0].LabelName;

                    // If the customer's Addresses collection is empty at this point, the new
                    // address gets both flags; otherwise isShipping picks exactly one.
                    if (((TIMSS.API.Core.IBusinessObjectCollection)customers[0].Addresses).Count == 0)
                    {
                        ad.ShipToFlag = true;
                        ad.BillToFlag = true;
                    }
                    else if (isShipping)
                    {   // if its a ship address, then only Ship flag is on
                        ad.ShipToFlag = true;
                    }
                    else
                    {
                        ad.BillToFlag = true;
                    }


                    // Street, city, state and postal code are set on the address behind the
                    // detail; Address2 is written only when a value is given.
                    TIMSS.API.CustomerInfo.ICustomerAddress thisAddress = ad.Address;
                    thisAddress.Address1 = address_1;
                    if (!string.IsNullOrEmpty(address_2)) thisAddress.Address2 = address_2;
                    thisAddress.City = city;
                    thisAddress.State = state;
                    // The country is resolved through the code list by key, so it has to be a code
                    // that list holds.
                    thisAddress.CountryCode = thisAddress.CountryCode.List[country].ToCodeObject();
                    thisAddress.PostalCode = postal_code;

                    // Only the new detail is checked. When it passes, the session addresses are
                    // cleared and the save result is returned without reloading them.
                    if (ad.IsValid())
                    {
                        HttpContext.Current.Session["CustomerAddresses"] = null;
                        return customers.Save();
                    }
                    else
                    {
                        // A failed detail check with no issues on the collection falls through to
                        // return false.
                        if (customers.ValidationIssues.Count > 0)
                        {
                            string strValidation = string.Empty;
                            for (int i = 0; i < customers.ValidationIssues.Count; i++)
                            {
                                // Same issue handling as ChangeDefaultAddress: the bill-to/ship-to
                                // issue gets the OK response and any other issue returns false.
                                if (customers.ValidationIssues[i].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                                {
                                    TIMSS.API.Core.Validation.IssueResponse issueResponse = new TIMSS.API.Core.Validation.IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.OKDotDot);
                                    customers.ValidationIssues[i].Responses.SelectedResponse = issueResponse;
                                }
                                else
                                {
                                    strValidation = strValidation + customers.ValidationIssues[i].Message + Environment.NewLine;
                                }
                            }
                            if (strValidation.Length > 0)
                            {
                                return false;
                            }
                            else
                            {
                                // Saved after answering the issue; on this path the session
                                // addresses are also rebuilt through GetCustomerAddresses.
                                bool retVal = customers.Save();
                                HttpContext.Current.Session["CustomerAddresses"] = null;
                                GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                                return retVal;
                            }
                        }
                    }
                }
                // Reached when the customer does not load or validation fails without issues on
                // the collection.
                return false;
            }
            catch (Exception) { return false; }
        }


        /// <summary>
        /// Follows the same steps as AddNewAddress, except that the check before saving is Validate
        /// on the whole customers collection instead of IsValid on the new detail.
        /// </summary>
        public static bool SaveContactInfo(string MasterCustomerId, int SubCustomerId, string firstname,
          string lastname, string email, string phone_number, string address_1,
          string address_2, string city, string state, string country, string postal_code, bool isShipping = true
           )
        {
            // Any exception is swallowed and reported as false.
            try
            {
                TIMSS.API.CustomerInfo.ICustomers customers = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                customers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
                customers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId.ToString());
                customers.Fill();

                if (customers != null && customers.Count > 0 && customers[0] != null)
                {
                    //user can update name from this screen
                    if (!string.IsNullOrEmpty(firstname)) customers[0].FirstName = firstname;
                    if (!string.IsNullOrEmpty(lastname)) customers[0].LastName = lastname;

                    TIMSS.API.CustomerInfo.ICustomerAddresses addresses = customers[0].Addresses;

                    TIMSS.API.CustomerInfo.ICustomerAddressDetail ad = customers[0].CreateDefaultAddress();

                    ad.AddressTypeCode = ad.AddressTypeCode.List["HOME"].ToCodeObject();
                    ad.AddressStatusCode = ad.AddressStatusCode.List["GOOD"].ToCodeObject();
                    ad.LabelName = customers[0].LabelName;

                    // Both flags when the Addresses collection is empty, otherwise one chosen by
                    // isShipping.
                    if (((TIMSS.API.Core.IBusinessObjectCollection)customers[0].Addresses).Count == 0)
                    {
                        ad.ShipToFlag = true;
                        ad.BillToFlag = true;
                    }
                    else if (isShipping)
                    {   // if its a ship address, then only Ship flag is on
                        ad.ShipToFlag = true;
                    }
                    else
                    {
                        ad.BillToFlag = true;
                    }

                    TIMSS.API.CustomerInfo.ICustomerAddress thisAddress = ad.Address;
                    thisAddress.Address1 = address_1;
                    if (!string.IsNullOrEmpty(address_2)) thisAddress.Address2 = address_2;
                    thisAddress.City = city;
                    thisAddress.State = state;
                    // The country must be a key of the country code list.
                    thisAddress.CountryCode = thisAddress.CountryCode.List[country].ToCodeObject();
                    thisAddress.PostalCode = postal_code;

                    // Collection-wide validation covers the name changes as well as the new
                    // address before anything is saved.
                    if (customers.Validate())
                    {
                        HttpContext.Current.Session["CustomerAddresses"] = null;
                        return customers.Save();
                    }
                    else
                    {
                        if (customers.ValidationIssues.Count > 0)
                        {
                            string strValidation = string.Empty;
                            for (int i = 0; i < customers.ValidationIssues.Count; i++)
                            {
                                // The bill-to/ship-to issue is accepted with OK; any other issue
                                // returns false without saving.
                                if (customers.ValidationIssues[i].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                                {
                                    TIMSS.API.Core.Validation.IssueResponse issueResponse = new TIMSS.API.Core.Validation.IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.OKDotDot);
                                    customers.ValidationIssues[i].Responses.SelectedResponse = issueResponse;
                                }
                                else
                                {
                                    strValidation = strValidation + customers.ValidationIssues[i].Message + Environment.NewLine;
                                }
                            }
                            if (strValidation.Length > 0)
                            {
                                return false;
                            }
                            else
                            {
                                // Saved after answering the issue, and the session address cache
                                // is rebuilt for the next read.
                                bool retVal = customers.Save();
                                HttpContext.Current.Session["CustomerAddresses"] = null;
                                GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                                return retVal;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Get the address structure for a country.
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        public static List<CustomerAddressStructure> GetCustomerAddressStructures(string country)
        {
            List<CustomerAddressStructure> lstCustomerAddressStructure = new List<CustomerAddressStructure>();
            // Cached per country under "CustomerAddressStructures" plus the code; a fallback
            // layout found below is stored under the requested country's key, not under "[ALL]".
            string key = "CustomerAddressStructures" + country;
            if (System.Web.HttpContext.Current.Cache[key] != null)
                return (List<CustomerAddressStructure>)System.Web.HttpContext.Current.Cache[key];
            else
            {
                // Read from the SDK's cached application data instead of a freshly filled
                // collection.
                TIMSS.API.CustomerInfo.ICustomerAddressStructures customerAddressStructures = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_CustomerAddressStructures(country);
                if (customerAddressStructures == null || customerAddressStructures.Count <= 0 || customerAddressStructures[0] == null)
                {
                    // No layout for the country, so the generic "[ALL]" layout is used instead.
                    customerAddressStructures = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_CustomerAddressStructures("[ALL]");
                }
                if (customerAddressStructures != null && customerAddressStructures.Count > 0 && customerAddressStructures[0] != null)
                {
                    foreach (TIMSS.API.CustomerInfo.ICustomerAddressStructure customerAddressStructure in customerAddressStructures)
                    {
                        // Only fields that are both active and shown on screen are returned.
                        if (customerAddressStructure.ScreenFlag && customerAddressStructure.ActiveFlag)
                        {
                            lstCustomerAddressStructure.Add(new CustomerAddressStructure()
                            {
                                FieldName = customerAddressStructure.FieldName,
                                LabelFlag = customerAddressStructure.LabelFlag,
                                LineNumber = customerAddressStructure.LineNumber,
                                MaxLength = customerAddressStructure.MaxLength,
                                RequiredFlag = customerAddressStructure.RequiredFlag,
                                CountryCode = customerAddressStructure.CountryCode
                                ,
                                Caption = customerAddressStructure.Caption
                            });
                        }
                       
                    }
                    // An empty list, where rows exist but none are shown on screen, is cached;
                    // having no rows at all returns null without caching.
                    System.Web.HttpContext.Current.Cache[key] = lstCustomerAddressStructure;
                    return lstCustomerAddressStructure;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Get Customer information
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <returns>CustomerOutputParameters</returns>
        public static CustomerOutputParameters APIGetUserInfoById(string MasterCustomerId, int SubCustomerId)
        {
            // Any exception is logged at Debug level and the method returns null, the same value
            // an unknown customer produces.
            try
            {
                TIMSS.API.CustomerInfo.ICustomers objICustomers = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                objICustomers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
                objICustomers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId.ToString());
                objICustomers.Fill();

                if (objICustomers != null && objICustomers.Count > 0 && objICustomers[0] != null)
                {
                    CustomerOutputParameters objUserSummaryInfo = new CustomerOutputParameters();
                    // IsEmployeeRelationExist is set when any active relationship has description
                    // "Employment", code "Employee" and reciprocal "Employer"; the loop keeps
                    // going after a match, which does not change the result.
                    if (objICustomers[0].Relationships.Count > 0)
                    {
                        // The condition !(i > Count - 1) is the same bound as i < Count.
                        for (int i = 0; !(i > objICustomers[0].Relationships.Count - 1); i++)
                        {
                            if (objICustomers[0].Relationships[i].RelationshipTypeDescription == "Employment" && objICustomers[0].Relationships[i].RelationshipCodeString == "Employee" && objICustomers[0].Relationships[i].ReciprocalCodeString == "Employer" && objICustomers[0].Relationships[i].ActiveFlag)
                            {
                                objUserSummaryInfo.IsEmployeeRelationExist = true;
                            }
                        }
                    }
                    objUserSummaryInfo.Email = objICustomers[0].PrimaryEmailAddress;
                    objUserSummaryInfo.PrimaryPhone = objICustomers[0].PrimaryPhone;
                    objUserSummaryInfo.MasterCustomerId = objICustomers[0].MasterCustomerId;
                    objUserSummaryInfo.SubCustomerId = objICustomers[0].SubCustomerId;
                    objUserSummaryInfo.FirstName = objICustomers[0].FirstName;
                    objUserSummaryInfo.LastName = objICustomers[0].LastName;
                    objUserSummaryInfo.LabelName = objICustomers[0].LabelName;
                    objUserSummaryInfo.Title = objICustomers[0].PrimaryJobTitle;
                    objUserSummaryInfo.CurrencyCode = objICustomers[0].CurrencyCodeString;
                    objUserSummaryInfo.CustomerClassCode = objICustomers[0].CustomerClassCodeString;
                    objUserSummaryInfo.Prefix = objICustomers[0].NamePrefixString;
                    objUserSummaryInfo.Suffix = objICustomers[0].NameSuffixString;
                    objUserSummaryInfo.MiddleName = objICustomers[0].MiddleName;
                    objUserSummaryInfo.BirthDate = objICustomers[0].BirthDate;
                    // Race is the description of the ethnicity code looked up by its code string
                    // in the code list.
                    objUserSummaryInfo.Race = objICustomers[0].EthnicityCode.List[objICustomers[0].EthnicityCodeString].Description;
                    objUserSummaryInfo.Gender = objICustomers[0].GenderCodeString;
                    // PrimaryAddressId stays at its default when the customer has no primary
                    // address.
                    if (objICustomers[0].PrimaryAddress != null)
                        objUserSummaryInfo.PrimaryAddressId = objICustomers[0].PrimaryAddress.CustomerAddressId;
                    return objUserSummaryInfo;
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIGetUserInfo result:\n" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Check if an user is member
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <returns>bool </returns>
        public static bool CheckIfCustomerIsMember(string MasterCustomerId, int SubCustomerId)
        {
            // Passing false to GetActivePrimaryMembership limits the check to memberships of the
            // configured OrgUnitId.
            try
            {
                TIMSS.API.OrderInfo.IOrderMembershipInfoViewList iOrderMembershipInfoViewList = null;

                iOrderMembershipInfoViewList = GetActivePrimaryMembership(false, MasterCustomerId, SubCustomerId);

                // Any qualifying primary membership counts, whether individual or corporate.
                if (iOrderMembershipInfoViewList.Count > 0)
                    return true;
            }
            catch (Exception)
            {
                throw;
            }
            return false;
        }

        /// <summary>
        /// Loads membership order rows shipped to MasterCustomerId, newest order date first;
        /// GetActivePrimaryMembership then filters these rows further.
        /// </summary>
        public static TIMSS.API.OrderInfo.IOrderMembershipInfoViewList GetOrderMembershipInfoViewListWithFilter(string MasterCustomerId, int SubCustomerId, bool pIgnoreContext = false)
        {
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList iOrderMembershipInfoViewList = null;

            if (iOrderMembershipInfoViewList == null)
            {
                iOrderMembershipInfoViewList = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection
                                        (OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");

                //Take the reference of IOrderMembershipInfoViewList
                TIMSS.API.OrderInfo.IOrderMembershipInfoViewList _OrderMembershipInfos = iOrderMembershipInfoViewList;
                TIMSS.API.Core.IFilter orderMembershipInfoFilterList = default(TIMSS.API.Core.IFilter);
                orderMembershipInfoFilterList = _OrderMembershipInfos.Filter;
                // The filter is built as text on column names, with the id passed through
                // QuoteString before it is joined in.
                orderMembershipInfoFilterList.Add(new TIMSS.API.Core.FilterItem(String.Concat("ship_master_customer_id=", TIMSS.Common.Functions.QuoteString(MasterCustomerId))));
                // The ship sub customer id in the filter is the fixed value 0.
                orderMembershipInfoFilterList.Add(new TIMSS.API.Core.FilterItem(String.Concat("ship_sub_customer_id=", "0")));
                // Newest orders come first in the filled list.
                _OrderMembershipInfos.SortProperties.Add("OrderDate", TIMSS.Enumerations.SortDirection.Descending);
                // pIgnoreContext is forwarded to Fill; GetActivePrimaryMembership passes its own
                // pFilterForOrgUnit here.
                _OrderMembershipInfos.Fill(pIgnoreContext);

            }
            return iOrderMembershipInfoViewList;
        }
        /// <summary>
        /// Picks the customer's current primary memberships from
        /// GetOrderMembershipInfoViewListWithFilter, splits them into individual and corporate
        /// ones, and returns the individual ones when there are any, otherwise the corporate ones.
        /// </summary>
        public static TIMSS.API.OrderInfo.IOrderMembershipInfoViewList GetActivePrimaryMembership(bool pFilterForOrgUnit, string MasterCustomerId, int SubCustomerId)
        {
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList iOrderMembershipInfoViewList = null;
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList individualMemberships = null;
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList corporateMemberships = null;
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList All = null;

            // The two collections are only containers for the rows kept below.
            individualMemberships = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection
                                    (OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");

            corporateMemberships = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection
                                    (OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");

            All = GetOrderMembershipInfoViewListWithFilter(MasterCustomerId, SubCustomerId, pFilterForOrgUnit);

            foreach (TIMSS.API.OrderInfo.IOrderMembershipInfoView row in All)
            {
                // A row counts when its line status is "A", its fulfill status contains any of the
                // letters A, X, T or G, its grace date is on or after the server's current date,
                // it is the primary association and primary level, and it belongs to OrgId.
                // IndexOfAny tests single characters, so "XA" passes as well as "A".
                if (
                    row.LineStatusCode == "A" &&
                    row.FulfillStatusCode.IndexOfAny(new char[] { 'A', 'X', 'T', 'G' }) != -1 &&
                    row.GraceDate >= TIMSS.Global.App.ServerDateTime.Date &&
                    row.PrimaryAssociationFlag &&
                    row.PrimaryLevelFlag &&
                        row.OrganizationId == OrgId
                    )
                {

                    //When not filtering for the org unit, only memberships of the current org unit are taken.
                    if (!pFilterForOrgUnit)
                    {
                        if (row.OrganizationUnitId == OrgUnitId)
                        {
                            // An empty CorporateMasterCustomerID marks an individual membership;
                            // any value makes it corporate.
                            if (row.CorporateMasterCustomerID.Length == 0)
                                individualMemberships.Add(row);
                            else
                                corporateMemberships.Add(row);
                        }
                    }
                    else
                    {
                        // When pFilterForOrgUnit is true, rows from every org unit are split the
                        // same way.
                        if (row.CorporateMasterCustomerID.Length == 0)
                            individualMemberships.Add(row);
                        else
                            corporateMemberships.Add(row);
                    }
                }
            }

            //Return value as Individual Membership Over Corporate membership

            if (individualMemberships != null && individualMemberships.Count > 0)
                iOrderMembershipInfoViewList = individualMemberships;
            else
                iOrderMembershipInfoViewList = corporateMemberships;

            // With rows present, three sorts run in turn: cycle end date descending, order number
            // descending, then order line number ascending.
            if (iOrderMembershipInfoViewList != null && iOrderMembershipInfoViewList.Count > 0)
            {
                iOrderMembershipInfoViewList.Sort("CycleEndDate", ListSortDirection.Descending);
                iOrderMembershipInfoViewList.Sort("OrderNumber", ListSortDirection.Descending);
                iOrderMembershipInfoViewList.Sort("OrderLineNumber", ListSortDirection.Ascending);
            }
            // When nothing qualifies, the empty corporate collection is returned rather than null.
            return iOrderMembershipInfoViewList;
        }

        /// <summary>
        /// API Method to retrieve customer addresses.
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <returns>Addresses object</returns>
        public static Addresses GetCustomerAddresses(string MasterCustomerId, int SubCustomerId)
        {
            // If the customer has no GOOD addresses, this fresh Addresses object is returned with
            // its lists unset.
            Addresses addresses = new Addresses();
            List<Address> lstAddresses;
            TIMSS.API.CustomerInfo.ICustomerAddresses objAddresses;
            try
            {
                lstAddresses = null;
                //instead calling same api multiple times for each checkout is used.
                if (HttpContext.Current.Session["CustomerAddresses"] == null)
                {
                    // Session["CustomerAddresses"] caches the result per user; the
                    // address-changing methods set it to null so this branch runs again.
                    objAddresses = (TIMSS.API.CustomerInfo.ICustomerAddresses)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerAddresses");
                    objAddresses.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
                    objAddresses.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId.ToString());
                    // Only addresses with status GOOD are read, the status AddNewAddress gives new
                    // ones.
                    objAddresses.Filter.Add("AddressStatusCode", TIMSS.Enumerations.QueryOperatorEnum.Equals, "GOOD");
                    objAddresses.Fill();
                    if (objAddresses != null && objAddresses.Count > 0)
                    {
                        lstAddresses = new List<Address>();
                        for (int i = 0; i < objAddresses.Count; i++)
                        {
                            // Only the first detail of each address supplies the label, flags and
                            // contact fields; an address whose Details is null is skipped.
                            if (objAddresses[i].Details != null && objAddresses[i].Details[0] != null)
                            {
                                // The owner fields come from the MasterCustomerId argument with
                                // owner sub customer "0", not from the row.
                                lstAddresses.Add(new Address()
                                {
                                    Address1 = objAddresses[i].Address1,
                                    Address2 = objAddresses[i].Address2,
                                    Address3 = objAddresses[i].Address3,
                                    Address4 = objAddresses[i].Address4,
                                    AddressLabel = objAddresses[i].Details[0].AddressLabel,
                                    AddressStatusCode = objAddresses[i].AddressStatusCodeString,
                                    AddressTypeCodeString = objAddresses[i].Details[0].AddressTypeCodeString,
                                    AttentionLine = objAddresses[i].Details[0].AttentionLine,
                                    BillToFlag = objAddresses[i].Details[0].BillToFlag,
                                    City = objAddresses[i].City,
                                    CompanyName = objAddresses[i].Details[0].CompanyName,
                                    ConfidentialFlag = objAddresses[i].Details[0].ConfidentialFlag,
                                    CountryCode = objAddresses[i].CountryCodeString,
                                    County = objAddresses[i].County,
                                    CustomerAddressId = objAddresses[i].CustomerAddressId,
                                    DirectoryFlag = objAddresses[i].Details[0].DirectoryFlag,
                                    FormattedAddress = objAddresses[i].FormattedAddress,
                                    FormattedDetail = objAddresses[i].Details[0].FormattedDetail,
                                    JobTitle = objAddresses[i].Details[0].JobTitle,
                                    LabelName = objAddresses[i].Details[0].LabelName,
                                    MailStop = objAddresses[i].Details[0].MailStop,
                                    MasterCustomerId = MasterCustomerId,
                                    OwnerMasterCustomer = MasterCustomerId,
                                    OwnerSubCustomer = "0",
                                    PersonalLine = objAddresses[i].Details[0].PersonalLine,
                                    PostalCode = objAddresses[i].PostalCode,
                                    PrioritySeq = objAddresses[i].Details[0].PrioritySeq,
                                    RecurFlag = objAddresses[i].Details[0].RecurFlag,
                                    SeasonalEndDate = objAddresses[i].Details[0].SeasonalEndDate,
                                    SeasonalStartDate = objAddresses[i].Details[0].SeasonalStartDate,
                                    ShipToFlag = objAddresses[i].Details[0].ShipToFlag,
                                    State = objAddresses[i].State,
                                    SubCustomerId = objAddresses[i].SubCustomerId,
                                    WebMobileDirectory = objAddresses[i].Details[0].WebMobileDirectory
                                });
                            }
                        }
                        // AddressList keeps the order of the query.
                        addresses.AddressList = lstAddresses;
                        // OrderByDescending on a bool puts true first, so bill-to addresses lead
                        // the billing list and ship-to ones lead the shipping list. LINQ ordering
                        // is stable, so ties keep their query order.
                        addresses.BillingAddresses = lstAddresses.OrderByDescending(x => x.BillToFlag).ToList();
                        addresses.ShippingAddresses = lstAddresses.OrderByDescending(x => x.ShipToFlag).ToList();
                        // Stored only when rows were found, so an empty result is queried again on
                        // the next call.
                        HttpContext.Current.Session["CustomerAddresses"] = addresses;
                    }
                }
                else
                {
                    // Returns the session object itself, shared with later callers in the same
                    // session.
                    addresses = (Addresses)HttpContext.Current.Session["CustomerAddresses"];
                }
            }
            catch (Exception)
            {
                throw;
            }
            return addresses;
        }

        /// <summary>
        /// API method to create new Credit Card and associate it with Customer.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>bool</returns>
        public static bool SaveCreditCardForCustomer(CreditCardInput input)
        {
            TIMSS.API.CustomerInfo.ICustomer c;

            TIMSS.API.CustomerInfo.ICustomers cs = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
            // SubCustomerId is converted with Convert.ToInt32 before the customer is filled by
            // both ids.
            cs.Fill(input.MasterCustomerId, Convert.ToInt32(input.SubCustomerId));
            if (cs != null && cs.Count > 0)
            {
                //Get the active customer
                c = cs[0];
                //Add Credit Card.
                if (c.CreditCards != null && c.CreditCards.Count > 0 && c.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    // Same update-or-create rule as CreateCreditCardForCustomer: a first card with
                    // a profile id is overwritten, otherwise a card of record is created.
                    c.CreditCards[0].CCCountryCode = input.BillingAddressCountryCode;
                    c.CreditCards[0].CCState = input.BillingAddressState;
                    c.CreditCards[0].CCAddress1 = input.BillingAddressStreet;
                    c.CreditCards[0].CCCity = input.BillingAddressCity;
                    c.CreditCards[0].CCPostalCode = input.BillingAddressPostalCode;
                    c.CreditCards[0].CCName = input.NameOnCard;
                    c.CreditCards[0].CCReferenceDecrypted = input.CreditCardNumber;
                    // The year and month are cast to int and the expiration is the last day of
                    // that month; month 4 gives the 30th.
                    c.CreditCards[0].CCExpirationDate = new DateTime((int)input.ExpirationYear, (int)input.ExpirationMonth, 1).AddMonths(1).AddDays(-1);
                    c.CreditCards[0].Cvv2Number = input.Cvv2;
                }
                else
                {
                    // The creation path passes no CVV.
                    c.CreateCreditCardOfRecord
                  (
                        input.ReceiptType,
                        input.CreditCardNumber,
                        new DateTime((int)input.ExpirationYear, (int)input.ExpirationMonth, 1).AddMonths(1).AddDays(-1),
                        input.NameOnCard,
                        input.BillingAddressStreet,
                        input.BillingAddressCity,
                        input.BillingAddressState,
                        input.BillingAddressPostalCode,
                        input.BillingAddressCountryCode,
                        new DateTime(),
                        0
                    );
                }
                cs.Validate();
                // Validation issues are logged and stop the method with false before any save.
                if (cs.ValidationIssues != null && cs.ValidationIssues.Count > 0)
                {
                    string strValidation = string.Empty;
                    for (int i = 0; i <= cs.ValidationIssues.Count - 1; i++)
                    {
                        strValidation = strValidation + cs.ValidationIssues[i].Message + Environment.NewLine;
                    }
                    new LogWriter(LogWriter.Level.Debug, "Save CC result:\n" + strValidation);
                    return false;
                }
                else
                {
                    // After saving, the session card list is cleared so GetCustomerCC reloads it;
                    // APIPayOrder finds saved cards in that session list.
                    cs.Save();
                    HttpContext.Current.Session["CustomerCreditCards"] = null;
                }
                // Success is judged by the first card having a profile id after the save.
                if (c.CreditCards != null && c.CreditCards.Count > 0 && c.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Loads the customer's stored cards into Session["CustomerCreditCards"] as
        /// CreditCardDetails unless the session already holds a list. Nothing is returned, so
        /// callers read the session, as APIPayOrder does when matching a saved card.
        /// </summary>
        public static void GetCustomerCC(string masterid, int subcustomerid)
        {
            List<CreditCardDetails> ClstCreditCard = new List<CreditCardDetails>();
            try
            {
                if (HttpContext.Current.Session["CustomerCreditCards"] == null)
                {
                    TIMSS.API.CustomerInfo.ICustomer objICustomers;
                    TIMSS.API.CustomerInfo.ICustomers objCList = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");

                    objCList.Fill(masterid, subcustomerid);
                    if (objCList != null && objCList.Count > 0)
                    {
                        objICustomers = objCList[0];
                        // Cards are read only when the first card has a profile id above zero;
                        // otherwise an empty list is stored.
                        if (objICustomers.CreditCards != null && objICustomers.CreditCards.Count > 0 && objICustomers.CreditCards[0].CustomerCreditCardProfileId > 0)
                        {
                            for (int i = 0; i < objICustomers.CreditCards.Count; i++)
                            {
                                ClstCreditCard.Add(new CreditCardDetails()
                                {
                                    EntityGUID = objICustomers.CreditCards[i].Guid
                                    ,
                                   MasterCustomerId = objICustomers.CreditCards[i].MasterCustomerId,
                                   SubCustomerId = objICustomers.CreditCards[i].SubCustomerId,
                                   OrganizationId = objICustomers.CreditCards[i].OrganizationId,
                                   OrganizationUnitId = objICustomers.CreditCards[i].OrganizationUnitId,
                                   AddedBy = objICustomers.CreditCards[i].AddedBy,
                                   ChangedBy = objICustomers.CreditCards[i].ChangedBy,
                                   CreditCardType = objICustomers.CreditCards[i].CreditCardType,
                                   PartialCardNumber =objICustomers.CreditCards[i].PartialCCAccountNumber,
                                   NameOnCard = objICustomers.CreditCards[i].CCName,
                                   ExpirationDate = objICustomers.CreditCards[i].CCExpirationDate,
                                   ReceiptTypeCodeString = objICustomers.CreditCards[i].ReceiptTypeCodeString,
                                    CCProfileId = objICustomers.CreditCards[i].CustomerCreditCardProfileId
                                });

                            }
                        }
                    }
                    // An empty list is stored too, so the query does not repeat until
                    // SaveCreditCardForCustomer clears the entry.
                    HttpContext.Current.Session["CustomerCreditCards"] = ClstCreditCard;
                }
                else
                {
                    ClstCreditCard = (List<CreditCardDetails>)HttpContext.Current.Session["CustomerCreditCards"];
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Update User Information
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        public static bool SaveCustomerDemographics(Customer customer)
        {
            TIMSS.API.CustomerInfo.ICustomers objCList = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
            // Filters use the two-argument Filter.Add; the sub customer id is compared as text.
            objCList.Filter.Add("MasterCustomerId", customer.MasterCustomerId);
            objCList.Filter.Add("SubCustomerId", customer.SubCustomerId.ToString());

            objCList.Fill();
            if (objCList != null && objCList.Count > 0)
            {
                TIMSS.API.CustomerInfo.ICustomer objICustomers = objCList[0];
                // FirstName is always overwritten, even with an empty value; the other fields
                // change only when non-empty.
                objICustomers.FirstName = customer.FirstName;
                if (customer.MiddleName.Length > 0)
                    objICustomers.MiddleName = customer.MiddleName;
                if (customer.LastName.Length > 0)
                    objICustomers.LastName = customer.LastName;
                if (customer.Prefix.Length > 0)
                    objICustomers.NamePrefix = objICustomers.NamePrefix.List[customer.Prefix].ToCodeObject();
                if (customer.Suffix.Length > 0)
                    objICustomers.NameSuffix = objICustomers.NameSuffix.List[customer.Suffix].ToCodeObject();
                // A DOB of 10 or more characters is read by position as MM/DD/YYYY: characters 0–1
                // are the month, 3–4 the day and 6–9 the year. Other content at those positions
                // makes Convert.ToInt32 or the DateTime constructor throw, which is not caught
                // here.
                if (customer.DOB.Length >= 10)
                {
                    DateTime birthDate = new DateTime(Convert.ToInt32(customer.DOB.Substring(6, 4)), Convert.ToInt32(customer.DOB.Substring(0, 2)), Convert.ToInt32(customer.DOB.Substring(3, 2)));
                    objICustomers.BirthDate = birthDate;
                }
                if (customer.Race.Length > 0)
                    objICustomers.EthnicityCode = objICustomers.EthnicityCode.List[customer.Race].ToCodeObject();
                if (customer.Gender.Length > 0)
                    objICustomers.GenderCode = objICustomers.GenderCode.List[customer.Gender].ToCodeObject();
                if (customer.JobTitle.Length > 0)
                    objICustomers.PrimaryJobTitle = customer.JobTitle;
                // validity ends up true on every path that does not return true, so the issue
                // logging below runs after a failed check and after a failed save alike.
                bool validity = false;
                if (objICustomers.IsValid())
                {
                    bool retVal = objCList.Save();
                    if (retVal)
                        return true;
                    validity = true;
                }
                else
                    validity = true;
                if (validity)
                {
                    string strValidation = string.Empty;
                    for (int i = 0; i < objCList.ValidationIssues.Count; i++)
                    {
                        // FriendlyMessage is logged here, where most other methods log the Message
                        // text.
                        strValidation = strValidation + objCList.ValidationIssues[i].FriendlyMessage + "\n";
                    }
                    new LogWriter(LogWriter.Level.Debug, "APIApplyPromoCode result:\n" + strValidation);
                }
            }
            return false;
        }

        #region Shopping Cart and Order Service

        /// <summary>
        /// Save product to web shopping cart.
        /// </summary>
        /// <param name="ProductId"></param>
        /// <param name="MasterCustomerId"></param>
        /// <param name="qty"></param>
        /// <param name="shipviacode"></param>
        /// <param name="currencycode"></param>
        /// <returns> OperationResult.</returns>
        public ShoppingCartOperationResult AddItemToCart(long ProductId, long parentProductId,
                                string MasterCustomerId, string shipMasterId, string orderno = null, string workflowId = null,
                                int qty = 1, string shipviacode = "", string currencycode = "USD")
        {
            // Get product details.
            Shopping.Data.DataObjects.ProductParameters oProduct = APIGetProductDetail(ProductId, MasterCustomerId, 0);

            /// Select Shopping Cart.
            TIMSS.API.WebInfo.IWebShoppingCartItems shoppingCart = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
            /// Set data.
            TIMSS.API.WebInfo.IWebShoppingCartItem shoppingCartItem = shoppingCart.AddNew();
            /// Save to a customer's local cart
            if (!string.IsNullOrWhiteSpace(MasterCustomerId))
            {
                // A logged-in item is stored under the master customer with sub customer 0 as both
                // buyer and ship-to, with an empty anonymous id.
                shoppingCartItem.MasterCustomerId = MasterCustomerId;
                shoppingCartItem.ShipMasterCustomerId = MasterCustomerId;
                shoppingCartItem.ShipSubCustomerId = 0;
                shoppingCartItem.SubCustomerId = 0;
                shoppingCartItem.AnonymousUserId = "";
            }
            else
            {
                // Anonymous visitors get a GUID kept in Session["AnonymousUserId"], created on the
                // first add and reused afterwards, so all their items share one id;
                // RemoveExistingShoppingCartItemsForCurrentUser reads it back.
                string anonymousUserId = string.Empty;
                if (HttpContext.Current.Session["AnonymousUserId"] == null)
                {
                    anonymousUserId = System.Guid.NewGuid().ToString();
                    HttpContext.Current.Session["AnonymousUserId"] = anonymousUserId;
                }
                else
                {
                    anonymousUserId = HttpContext.Current.Session["AnonymousUserId"].ToString();
                }
                shoppingCartItem.AnonymousUserId = anonymousUserId;
            }

            // An order number ties the item to an existing order; AddProductsToOrder later adds
            // such items as sub products of that order's line.
            if (!string.IsNullOrWhiteSpace(orderno))
            {
                shoppingCartItem.OrderNumber = orderno;
            }
            // Without an explicit workflow id, one GUID per session, kept in
            // Session["ShoppingGUID"], groups the items.
            if (!string.IsNullOrWhiteSpace(workflowId))
            {
                shoppingCartItem.WorkflowId = workflowId;
            }
            else
            {
                if (HttpContext.Current.Session["ShoppingGUID"] == null)
                {
                    shoppingCartItem.WorkflowId = System.Guid.NewGuid().ToString();
                    HttpContext.Current.Session["ShoppingGUID"] = shoppingCartItem.WorkflowId;
                }
                else
                {
                    shoppingCartItem.WorkflowId = HttpContext.Current.Session["ShoppingGUID"].ToString();
                }
            }
            //check if customer is a member.
            bool isMember = HttpContext.Current.Session["CustomerIsMember"] != null ? Convert.ToInt32(HttpContext.Current.Session["CustomerIsMember"]) == (int)Enums.CustomerType.IsMember ? true : false : false;

            // Member status comes from Session["CustomerIsMember"] compared with
            // Enums.CustomerType.IsMember; a missing entry means not a member. If
            // APIGetProductDetail returned null, reading ProductID throws here and the exception
            // goes to the caller.
            try
            {
                shoppingCartItem.ProductId = oProduct.ProductID;
            }
            catch (Exception)
            {
                throw;
            }
            // Price, rate structure and rate code are the customer-specific values;
            // APIGetProductDetail sets these only when a master customer id is given, so anonymous
            // items keep the object's defaults.
            shoppingCartItem.Amount = oProduct.YourPrice;
            shoppingCartItem.PreferredCurrency = currencycode;
            shoppingCartItem.DeliveryMethodCode = shipviacode;
            shoppingCartItem.Subsystem = oProduct.SubSystem;
            shoppingCartItem.Quantity = qty;
            shoppingCartItem.AddToOrderFlag = true;
            shoppingCartItem.AlwaysRenewFlag = oProduct.IsRenewable;
            // MbrSubBenefitFlag mirrors the session member flag.
            shoppingCartItem.MbrSubBenefitFlag = isMember ? true : false;
            shoppingCartItem.RateStructure = oProduct.YourRateStructure;
            shoppingCartItem.RateCode = oProduct.YourRateCode;

            //Save to database
            try
            {
                // A true Save returns the new cart item id and its delivery code; a false Save
                // becomes an exception.
                bool retVal = shoppingCart.Save();
                if (retVal)
                {
                    bool status = true;
                    long id = shoppingCartItem.WebShoppingCartItemId;
                    return new ShoppingCartOperationResult(status, id.ToString(), shoppingCartItem.DeliveryMethodCode);
                }
                else
                {
                    throw new Exception("Error occured while adding item to cart.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes each listed cart item, each in its own collection and save; a null or empty list
        /// does nothing and still reports success.
        /// </summary>
        public ShoppingCartOperationResult RemoveShoppingCartItems(List<long> webShoppingCartIds = null)
        {
            try
            {
                string workflowId = string.Empty;
                if (webShoppingCartIds != null && webShoppingCartIds.Count > 0)
                {
                    foreach (long id in webShoppingCartIds)
                    {
                        TIMSS.API.WebInfo.IWebShoppingCartItems shoppingCart = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
                        // Each id is filtered and filled separately, so n ids cost n queries and n
                        // saves.
                        shoppingCart.Filter.Add("WebShoppingCartItemId", id.ToString());
                        shoppingCart.Fill();
                        if (shoppingCart != null && shoppingCart.Count > 0)
                        {
                            workflowId = shoppingCart[0].WorkflowId;
                            // Removing the loaded row and saving deletes it.
                            shoppingCart.Remove(shoppingCart[0]);
                            shoppingCart.Save();
                        }

                        TIMSS.API.WebInfo.IWebShoppingCartItems oldShoppingCartItems = GetShoppingCartItems("", 0, workflowId, workflowId, workflowId, workflowId, workflowId);
                    }
                }
                // Success is reported even when an id was not found.
                return new ShoppingCartOperationResult(true, "", "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Changes quantity and delivery code of one cart item, then reloads the owner's cart.
        /// </summary>
        public ShoppingCartOperationResult UpdateShoppingCartItem(long webShoppingCartId, int qty, string shipviacode)
        {
            try
            {
                string workflowId = string.Empty;
                string masterCustomerId = string.Empty;
                string anonymousUserId = string.Empty;
                if (webShoppingCartId > 0)
                {
                    TIMSS.API.WebInfo.IWebShoppingCartItems shoppingCart = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
                    shoppingCart.Filter.Add("WebShoppingCartItemId", webShoppingCartId.ToString());
                    shoppingCart.Fill();
                    if (shoppingCart != null && shoppingCart.Count > 0)
                    {
                        // Workflow, customer and anonymous ids are kept to reload the owner's cart
                        // after the save.
                        workflowId = shoppingCart[0].WorkflowId;
                        masterCustomerId = shoppingCart[0].MasterCustomerId;
                        anonymousUserId = shoppingCart[0].AnonymousUserId;
                        shoppingCart[0].Quantity = qty;
                        shoppingCart[0].DeliveryMethodCode = shipviacode;
                        bool isSuccess = shoppingCart.Save();
                        if (isSuccess)
                        {
                            // The reload uses the item's master customer with sub customer 0, or
                            // its anonymous id when the master id is blank, as
                            // GetShoppingCartItems decides.
                            TIMSS.API.WebInfo.IWebShoppingCartItems oldShoppingCartItems = GetShoppingCartItems(masterCustomerId, 0, anonymousUserId, workflowId, workflowId, workflowId, workflowId);
                            if (oldShoppingCartItems != null && oldShoppingCartItems.Count > 0)
                            {
                                bool status = true;
                                long itemId = shoppingCart[0].WebShoppingCartItemId;
                                // Only when the reload finds items does the result carry the item
                                // id and delivery code.
                                return new ShoppingCartOperationResult(status, itemId.ToString(), shoppingCart[0].DeliveryMethodCode);
                            }
                        }
                    }
                }
                // Every other case, including id 0, a missing item or a failed save, reports
                // success with empty strings.
                return new ShoppingCartOperationResult(true, "", "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Empties a whole cart, a logged-in customer's by MasterCustomerId or the anonymous
        /// visitor's by the session GUID; APIPayOrder calls it after a saved payment.
        /// </summary>
        public ShoppingCartOperationResult RemoveExistingShoppingCartItemsForCurrentUser(string masterCustomerId, bool isAnnonymousUser = false)
        {
            try
            {
                TIMSS.API.WebInfo.IWebShoppingCartItems webShoppingCart = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");

                if (isAnnonymousUser)
                {
                    // For anonymous users the passed id is replaced by Session["AnonymousUserId"];
                    // a missing entry makes ToString throw NullReferenceException.
                    masterCustomerId = HttpContext.Current.Session["AnonymousUserId"].ToString();
                    webShoppingCart.Filter.Add("AnonymousUserId", masterCustomerId);
                }
                else
                    webShoppingCart.Filter.Add("MasterCustomerId", masterCustomerId);

                webShoppingCart.Fill();
                // RemoveAll drops every loaded row, and Save runs even when none were loaded.
                if (webShoppingCart != null && webShoppingCart.Count > 0)
                    webShoppingCart.RemoveAll();
                bool retVal = webShoppingCart.Save();
                // The result status is Save's return value.
                return new ShoppingCartOperationResult(retVal, "", "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region Order Service

        /// <summary>
        /// API  to apply promocode to an order.
        /// </summary>
        /// <param name="PromoCode"></param>
        /// <returns></returns>
        public static TaxAndShippingResult APIApplyPromoCode(string PromoCode)
        {
            TIMSS.API.OrderInfo.IOrderMasters IOrderCol;
            TIMSS.API.OrderInfo.IOrderMaster oMaster;
            TaxAndShippingResult taxResult = new TaxAndShippingResult();
            try
            {
                HttpContext current = HttpContext.Current;
                // Works on the order stored in Session["OrderMasters"] by
                // CreateOrderFromShoppingCart or APICreateOrder; with no order there the method
                // returns null.
                IOrderCol = current.Session["OrderMasters"] as TIMSS.API.OrderInfo.IOrderMasters;
                if (IOrderCol != null && IOrderCol.Count > 0)
                {
                    oMaster = IOrderCol[0];
                    // The code is tried first as a market code; if the master keeps it, compared
                    // ignoring case, it is copied to every detail line.
                    oMaster.MarketCode = PromoCode;
                    if (oMaster != null && oMaster.Details != null && oMaster.Details.Count > 0 && string.Compare(oMaster.MarketCode, PromoCode, true) == 0)
                    {
                        for (int i = 0; i < oMaster.Details.Count; i++)
                        {
                            oMaster.Details[i].MarketCode = PromoCode;
                        }
                        current = HttpContext.Current;
                        // The same collection is written back to the session.
                        current.Session["OrderMasters"] = IOrderCol;
                    }
                    else
                    {
                        // Otherwise the code is tried as a coupon code and, if kept, copied to
                        // every line.
                        oMaster.CouponCode = PromoCode;
                        if (oMaster != null && oMaster.Details != null && oMaster.Details.Count > 0 && string.Compare(oMaster.CouponCode, PromoCode, true) == 0)
                        {
                            for (int i = 0; i < oMaster.Details.Count; i++)
                            {
                                oMaster.Details[i].CouponCode = PromoCode;
                            }
                            current = HttpContext.Current;
                            current.Session["OrderMasters"] = IOrderCol;
                        }
                    }
                    // Shipping, tax and per-line discounts are read from the session order after
                    // the code change.
                    taxResult.TotalShipping = IOrderCol[0].TotalShippingAmount;
                    taxResult.TotalTax = IOrderCol[0].TotalTaxAmount;
                    taxResult.Coupons = new List<CouponDetails>();
                    for (int i = 0; i < IOrderCol[0].Details.Count; i++)
                    {
                        TIMSS.API.OrderInfo.IOrderDetail detail = IOrderCol[0].Details[i];
                        // Each non-null line becomes a CouponDetails entry, including lines
                        // without a discount.
                        if (detail != null)
                        {
                            taxResult.Coupons.Add(new CouponDetails()
                            {
                                Amount = detail.ActualUnitDiscount,
                                Code = detail.CouponCode,
                                Description = detail.Description
                            });
                        }
                    }
                    return taxResult;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turn into null, the same value as a missing order.
                new LogWriter(LogWriter.Level.Debug, "APIApplyPromoCode result:\n" + ex.Message);
                return null;
            }
            return null;
        }

        /// <summary>
        /// API method to save order if 0.
        /// </summary>
        /// <returns>MessageResult</returns>
        public static MessageResult APISaveOrderIfZeroDollar()
        {
            // This fresh collection is replaced by the session order on the next lines; a missing
            // session order makes the as-cast yield null.
            TIMSS.API.OrderInfo.IOrderMasters IOrderCol = (TIMSS.API.OrderInfo.IOrderMasters)
                                                           TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
            try
            {
                HttpContext current = HttpContext.Current;
                IOrderCol = current.Session["OrderMasters"] as TIMSS.API.OrderInfo.IOrderMasters;
                if (IOrderCol != null && IOrderCol.Count > 0)
                {
                    // Only an order whose balance is exactly zero is saved; any other balance
                    // falls through to GenericMessage.
                    if (IOrderCol[0].OrderBalance == 0)
                    {
                        if (IOrderCol[0].Details.Count > 0)
                        {
                            for (int i = 0; i < IOrderCol[0].Details.Count; i++)
                            {
                                // Each line's status column is set to "A" directly on its source
                                // row before saving.
                                IOrderCol[0].Details[i].SourceRow["LINE_STATUS_CODE"] = "A";
                            }
                        }
                        // A successful save writes the collection back to the session.
                        if (IOrderCol.Save())
                        {
                            current = HttpContext.Current;
                            current.Session["OrderMasters"] = IOrderCol;
                            return new MessageResult { Status = true };
                        }
                        else
                        {
                            // A failed save with issues returns their messages; a failed save
                            // without issues gets GenericMessage.
                            if (IOrderCol.ValidationIssues.Count > 0)
                            {
                                string strValidation = string.Empty;
                                for (int i = 0; i <= IOrderCol.ValidationIssues.Count - 1; i++)
                                {
                                    strValidation = strValidation + IOrderCol.ValidationIssues[i].Message + Environment.NewLine;
                                }
                                new LogWriter(LogWriter.Level.Debug, "APISaveOrderIfZeroDollar result:\n" + strValidation);
                                return new MessageResult { Status = false, ErrorMessage = strValidation };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APISaveOrderIfZeroDollar result:\n" + ex.Message);
                // Exceptions become a failed result carrying the exception message.
                return new MessageResult { Status = false, ErrorMessage = ex.Message };
            }
            return new MessageResult { Status = false, ErrorMessage = GenericMessage };
        }
        /// <summary>
        /// API Method to Create Order using OrderEntry business Object.
        /// </summary>
        /// <param name="OrderParams"></param>
        /// <param name="MasterCustomerID"></param>
        /// <param name="SubCustomerID"></param>
        /// <param name="OrderMethodCode"></param>
        /// <returns>TaxAndShippingResult</returns>
        public static TaxAndShippingResult APICreateOrder(List<Shopping.Data.DataObjects.OrderEntryParameters> OrderParams, string MasterCustomerID, int SubCustomerID, string OrderMethodCode = "WEB")
        {
            TIMSS.API.OrderInfo.IOrderMaster oMaster;
            try
            {
                //here we are using straight statements.
                if (OrderParams != null && OrderParams.Count > 0)
                {
                    oMaster = null;
                    HttpContext current = HttpContext.Current;
                    // Any previous order in the session is dropped before building the new one, so
                    // a failure leaves no order there.
                    current.Session["OrderMasters"] = null;
                    TIMSS.API.OrderInfo.IOrderMasters obj = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection
                                                                            (OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                    if (OrderParams != null && OrderParams.Count > 0)
                    {
                        // One new order master for the customer; the order method code defaults to
                        // "WEB".
                        oMaster = obj.CreateNewOrder(MasterCustomerID, SubCustomerID);
                        oMaster.OrderMethodCodeString = OrderMethodCode;
                    }

                    for (int i = 0; i < OrderParams.Count; i++)
                    {
                        // Null entries in OrderParams are skipped.
                        if (OrderParams[i] != null)
                        {
                            // Each entry becomes a detail line shipped to that entry's own
                            // customer ids; SubCustomerId is converted with Convert.ToInt32.
                            TIMSS.API.OrderInfo.IOrderDetail IODetailItem = oMaster.Details.AddNew();

                            IODetailItem.ShipMasterCustomerId = OrderParams[i].MasterCustomerId;
                            IODetailItem.ShipSubCustomerId = Convert.ToInt32(OrderParams[i].SubCustomerId);
                            IODetailItem.ProductId = OrderParams[i].ProductId;

                            if (oMaster.Details.Count > 0)
                            {
                                if (OrderParams[i].AdditionalLines != null && OrderParams[i].AdditionalLines.Count > 0)
                                {
                                    // Only the first AdditionalLines entry supplies the rate
                                    // structure and code.
                                    if (OrderParams[i].AdditionalLines[0].RateStructure != null)
                                        IODetailItem.RateStructure = IODetailItem.RateStructure.List[OrderParams[i].AdditionalLines[0].RateStructure].ToCodeObject();
                                    // The rate code is applied only if the line's code list
                                    // contains it; an unknown code leaves the line's default.
                                    if ((IODetailItem.RateCode.List.Where(o => o.Code == OrderParams[i].AdditionalLines[0].RateCode)).FirstOrDefault() != null)
                                    {
                                        IODetailItem.RateCode = IODetailItem.RateCode.List[OrderParams[i].AdditionalLines[0].RateCode].ToCodeObject();
                                    }
                                }

                                if (OrderParams[i].SubProducts != null && OrderParams[i].SubProducts.Count > 0)
                                {
                                    List<Shopping.Data.DataObjects.SubProductOrderEntryParameters> objSubOrderEntry = new List<Shopping.Data.DataObjects.SubProductOrderEntryParameters>();
                                    if (OrderParams[i].SubProducts != null)
                                    {
                                        foreach (Shopping.Data.DataObjects.SubProductOrderEntryParameters subProduct in OrderParams[i].SubProducts)
                                        {
                                            // Each sub product is attached under the line just
                                            // added, by that line's OrderLineNumber.
                                            oMaster.AddSubProduct(subProduct.ProductId, IODetailItem.OrderLineNumber);
                                            if (subProduct.AdditionalLines != null && subProduct.AdditionalLines.Count > 0)
                                            {
                                                // GetMostRecentItemIndex addresses the line
                                                // AddSubProduct just created, which receives the sub
                                                // product's rate structure and code; that rate code
                                                // is looked up without the presence check the parent
                                                // line gets.
                                                if (subProduct.AdditionalLines[0].RateStructure != null)
                                                    oMaster.Details[oMaster.Details.GetMostRecentItemIndex].RateStructure = oMaster.Details[oMaster.Details.GetMostRecentItemIndex].RateStructure.List[subProduct.AdditionalLines[0].RateStructure].ToCodeObject();
                                                oMaster.Details[oMaster.Details.GetMostRecentItemIndex].RateCode = oMaster.Details[oMaster.Details.GetMostRecentItemIndex].RateCode.List[subProduct.AdditionalLines[0].RateCode].ToCodeObject();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //here we are checking for valid order lines.
                    if (!obj.Validate() && obj.ValidationIssues.Count > 0)
                    {
                        // Validation failed with issues: address issues are answered by using the
                        // bill-to address as ship-to, and every other message is collected.
                        string strValidation = string.Empty;
                        for (int i = 0; i <= obj.ValidationIssues.Count - 1; i++)
                        {
                            if (obj.ValidationIssues[i].Key.Contains("InvalidCustomerAddressIssue"))
                            {
                                //Set the mailto address as shipto if no shipping address is present.
                                TIMSS.API.Core.Validation.IssueResponse issueResponse = new TIMSS.API.Core.Validation.IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.UseBillToForShipToDotDot);
                                obj.ValidationIssues[i].Responses.SelectedResponse = issueResponse;
                            }
                            else
                            {
                                strValidation = strValidation + obj.ValidationIssues[i].Message + Environment.NewLine;
                            }
                        }
                        // Any other issue logs the collected messages and returns null.
                        if (strValidation.Length > 0)
                        {
                            new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + strValidation);
                            return null;
                        }

                        // With only address issues, the answered order is stored in the session,
                        // but null is still returned, so callers get no totals.
                        current = HttpContext.Current;
                        current.Session["OrderMasters"] = obj;
                        return null;
                    }
                    else
                    {
                        // Clean validation stores the order and returns its shipping and tax
                        // totals.
                        current = HttpContext.Current;
                        current.Session["OrderMasters"] = obj;
                        TaxAndShippingResult taxResult = new TaxAndShippingResult();
                        taxResult.TotalShipping = obj[0].TotalShippingAmount;
                        taxResult.TotalTax = obj[0].TotalTaxAmount;
                        return taxResult;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and return null.
                new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + ex.Message);
                return null;
            }
            // Reached when OrderParams is null or empty.
            new LogWriter(LogWriter.Level.Debug, "APICreateOrder End");
            return null;
        }

        /// <summary>
        /// Helper method for reusability.
        /// </summary>
        /// <param name="masterCustomerID"></param>
        /// <param name="subCustomerIdLocal"></param>
        /// <param name="anonymousUserID"></param>
        /// <param name="workflowName"></param>
        /// <param name="workflowID"></param>
        /// <param name="segmentQualifier1"></param>
        /// <param name="segmentQualifier2"></param>
        /// <returns>IWebShoppingCartItems</returns>
        public static TIMSS.API.WebInfo.IWebShoppingCartItems GetShoppingCartItems(string masterCustomerID, int? subCustomerIdLocal, string anonymousUserID,
                            string workflowName, string workflowID, string segmentQualifier1, string segmentQualifier2)
        {
            ///Set Collection
            TIMSS.API.WebInfo.IWebShoppingCartItems shoppingCartItems = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
            ///Add Filter
            if (!string.IsNullOrWhiteSpace(masterCustomerID))
            {
                // A master customer id takes precedence: items are filtered by it and by
                // subCustomerIdLocal as text; a null sub id gives an empty string.
                shoppingCartItems.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, masterCustomerID);
                shoppingCartItems.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, subCustomerIdLocal.ToString());
            }
            else if (!string.IsNullOrWhiteSpace(anonymousUserID))
            {
                // Otherwise the anonymous id filters the items; with both blank no filter is added
                // before Fill.
                shoppingCartItems.Filter.Add("AnonymousUserId", TIMSS.Enumerations.QueryOperatorEnum.Equals, anonymousUserID);
            }
            ///Fill Collection
            shoppingCartItems.Fill();
            ///Return Collection
            return shoppingCartItems;
        }

        /// <summary>
        /// Get the web cart items with their product details.
        /// </summary>
        /// <param name="masterCustomerID"></param>
        /// <param name="subCustomerIdLocal"></param>
        /// <param name="anonymousUserID"></param>
        /// <returns></returns>
        public static List<Cart> GetWebCartItems(string masterCustomerID, int? subCustomerIdLocal = 0, string anonymousUserID = null)
        {
            List<Cart> cart = new List<Cart>();
            // The cart rows come from EVROLIN.Data.AppProvider, a different class of the same
            // name, with null as the fourth argument.
            var data = EVROLIN.Data.AppProvider.GetWebShoppingCartItems(masterCustomerID, subCustomerIdLocal, anonymousUserID, null);
            if (data != null && data.Count > 0)
            {
                for (int i = 0; i < data.Count; i++)
                {
                    // Each row's product is looked up locally by id; when that returns a product
                    // whose ProductId is 0, its fields are filled from the cart row instead.
                    Product oProduct = new clsProductsDAL().GetProducts(data[i].ProductId);
                    if (oProduct.ProductId == 0)
                    {
                        oProduct.ProductId = data[i].ProductId;
                        oProduct.AvailableQty = data[i].InvCountAvailable;
                        // ListPrice and MemberPrice are converted to float with Convert.ToSingle.
                        oProduct.Price = Convert.ToSingle(data[i].ListPrice);
                        oProduct.ProductCode = data[i].ProductCode;
                        oProduct.ProductName = data[i].ShortName;
                        oProduct.SubSystem = data[i].Subsystem;
                        oProduct.StockAvailable = data[i].MTGAvailableCount;
                        oProduct.ProductURL = data[i].ProductURL;
                        oProduct.MemberPrice = Convert.ToSingle(data[i].MemberPrice);
                    }
                    cart.Add(new Cart()
                    {
                        WebCartItemId = data[i].WebShoppingCartItemId,
                        Quantity = data[i].Quantity,
                        product = oProduct
                    });
                }
            }
            // The list is also kept in Session["AddToCartProducts"], which APIPayOrder clears
            // after payment; an empty cart stores an empty list.
            HttpContext.Current.Session["AddToCartProducts"] = cart;
            return cart;
        }

        /// <summary>
        /// Add shopping cart items to the order.
        /// </summary>
        /// <param name="masters"></param>
        /// <param name="products"></param>
        /// <param name="orderNumber"></param>
        /// <param name="masterCustomerID"></param>
        /// <param name="subMasterCustomerId"></param>
        /// <param name="segmentQualifier1"></param>
        /// <param name="segmentQualifier2"></param>
        /// <param name="shipPostalCode"></param>
        /// <param name="shipCountry"></param>
        public static void AddProductsToOrder(TIMSS.API.OrderInfo.IOrderMasters masters, List<TIMSS.API.WebInfo.IWebShoppingCartItem> products, string orderNumber, string masterCustomerID,
                            int subMasterCustomerId, string segmentQualifier1, string segmentQualifier2, string shipPostalCode, string shipCountry)
        {
            TIMSS.API.OrderInfo.IOrderMaster master = null;
            TIMSS.API.OrderInfo.IOrderDetail orderDetail = null;
            // A null or empty product list does nothing.
            if (products != null && products.Count > 0)
            {
                foreach (TIMSS.API.WebInfo.IWebShoppingCartItem item in products)
                {
                    // The master is created or loaded only while masters is empty; once it holds a
                    // master, every later item reuses masters[0].
                    if (masters == null || masters.Count == 0)
                    {
                        // No order number: a new "WEB" order master is started.
                        if (string.IsNullOrEmpty(orderNumber))
                        {
                            // create an order master
                            master = masters.AddNew();
                            master.OrderMethodCodeString = "WEB";

                            // In preview mode, with both a ship country and a postal code, the
                            // master is given that shipping location.
                            if (masters.CreateOrderInPreviewMode && !string.IsNullOrEmpty(shipCountry) && !string.IsNullOrEmpty(shipPostalCode))
                            {
                                master.SetShoppingCartShippingLocation(shipPostalCode, shipCountry);
                            }
                            //if session, then ship customer id is unknown
                            if (!string.IsNullOrWhiteSpace(masterCustomerID))
                            {
                                int aSubCustomerId;

                                // When segmentQualifier1 is set and segmentQualifier2 parses as an
                                // int, they become the ship-to master and sub customer; otherwise
                                // the cart item's own customer ids are used.
                                if (!string.IsNullOrEmpty(segmentQualifier1) && !string.IsNullOrEmpty(segmentQualifier2) && Int32.TryParse(segmentQualifier2, out aSubCustomerId))
                                {
                                    // consider that we have a good identified mto, if present
                                    master.ShipMasterCustomerId = segmentQualifier1;
                                    master.ShipSubCustomerId = aSubCustomerId;
                                }
                                else
                                {
                                    // consider that we have a good mto based on login, if present
                                    master.ShipMasterCustomerId = item.MasterCustomerId;
                                    master.ShipSubCustomerId = item.SubCustomerId;
                                }
                                // IsValid runs validation so the master's ValidationIssues reflect
                                // the chosen ship-to before the next check.
                                masters.IsValid();
                                // if mto changed invalid, then always go with login, if no login. only then use identified MTO
                                if (master.ValidationIssues.Count > 0 && (master.ShipMasterCustomerId != item.MasterCustomerId || master.ShipSubCustomerId != item.SubCustomerId))
                                {
                                    // With issues and a ship-to that differs from the item's
                                    // customer, the ship-to reverts to the item's customer.
                                    master.ShipMasterCustomerId = item.MasterCustomerId;
                                    master.ShipSubCustomerId = item.SubCustomerId;
                                }
                                // if order is for unknown user, then consider the identified customer as the bill mto
                                if (!string.IsNullOrEmpty(segmentQualifier1) && !string.IsNullOrEmpty(segmentQualifier2) && Int32.TryParse(segmentQualifier2, out aSubCustomerId))
                                {
                                    // The same qualifier pair, when valid, also becomes the
                                    // bill-to customer.
                                    master.BillMasterCustomerId = segmentQualifier1;
                                    master.BillSubCustomerId = aSubCustomerId;
                                }
                            }

                            // The item's preferred currency, upper-cased, replaces the master's
                            // only if it differs and the currency code list contains it; "usd" is
                            // compared as "USD".
                            if (!string.IsNullOrEmpty(item.PreferredCurrency) && master.CurrencyCodeString != item.PreferredCurrency.ToUpper() && master.CurrencyCode.List.Contains(item.PreferredCurrency.ToUpper()))
                            {
                                master.CurrencyCodeString = item.PreferredCurrency.ToUpper();
                            }
                        }
                        else
                        {
                            //find the order
                            masters.Fill(orderNumber);
                            // if something found, only one row should be there
                            if (masters.Count == 1)
                            {
                                // An existing order is used only when the order number loads
                                // exactly one master; otherwise master stays null and the
                                // exception below is thrown.
                                master = masters[0];
                            }

                        }

                        if (master == null)
                        {
                            throw new Exception("could not create new order master");
                        }

                        // Order calculations are deferred while lines are added;
                        // CreateOrderFromShoppingCart switches them back on after both passes.
                        master.DeferOrderCalculations = true;
                    }
                    else
                    {
                        // we know for a session cart, there will be only one master present
                        master = masters[0];
                    }

                    // keep the count of detail item already added
                    int oldNumberOfDetailItems = master.Details.Count;
                    // The line count before the add locates the new line afterwards. An item bound
                    // to a line of an existing order becomes its sub product, an item related to
                    // another cart item becomes a sub product of the line carrying that item's id,
                    // and anything else is added as a product.
                    if (!string.IsNullOrEmpty(orderNumber) && item.OrderLineNumber > 0)
                    {
                        master.AddSubProduct(item.ProductId, item.OrderLineNumber);
                    }
                    else if (item.RelatedWebShoppingCartItemId > 0 && !(item.RelatedWebShoppingCartItemId == item.WebShoppingCartItemId))
                    {
                        // The parent is found by WebShoppingCartItemId, which is set on each added
                        // line further down; that is why CreateOrderFromShoppingCart adds parent
                        // items in an earlier pass. A parent that is not found means the item is
                        // not added.
                        var parentOrderDetail = master.Details.Cast<TIMSS.API.OrderInfo.IOrderDetail>().Where(dtl => dtl.WebShoppingCartItemId == item.RelatedWebShoppingCartItemId).FirstOrDefault();
                        if (parentOrderDetail != null)
                        {
                            master.AddSubProduct(item.ProductId, parentOrderDetail.OrderLineNumber);
                        }
                    }
                    else
                    {
                        master.AddProduct(item.ProductId);
                    }
                    // Issues of lines the SDK marks dirty are copied onto the master as web
                    // warnings before those lines are removed, so the messages outlive the lines.
                    if (master.IsDirtyLineExists)
                    {
                        transferValidationIssuesFromDeletingLinesToMaster(master);
                        master.RemoveDirtyOrderLines();
                    }

                    // if the new line have been added successfully, there should be a new entry in the line
                    if (master.Details.Count > oldNumberOfDetailItems)
                    {
                        // The line added for this item sits at the old count, e.g. a master with 3
                        // lines gets the new one at index 3.
                        orderDetail = master.Details[oldNumberOfDetailItems];
                        // add shopping cart item related properties here
                        if (orderDetail.IsLineValid)
                        {
                            // Only valid lines get cart-item settings. A ship-to on the cart item
                            // that differs from the line's replaces it.
                            if (!string.IsNullOrEmpty(item.ShipMasterCustomerId) && (item.ShipMasterCustomerId != orderDetail.ShipMasterCustomerId || item.ShipSubCustomerId != orderDetail.ShipSubCustomerId))
                            {
                                // this is now specific to sessions
                                orderDetail.ShipMasterCustomerId = item.ShipMasterCustomerId;
                                orderDetail.ShipSubCustomerId = item.ShipSubCustomerId;

                                if (!string.IsNullOrEmpty(item.PreferredCurrency) && master.CurrencyCodeString != item.PreferredCurrency.ToUpper() && master.CurrencyCode.List.Contains(item.PreferredCurrency.ToUpper()))
                                {
                                    master.CurrencyCodeString = item.PreferredCurrency.ToUpper();
                                }
                            }
                            // Quantity is copied when positive and different.
                            if (item.Quantity > 0 && item.Quantity != orderDetail.OrderQuantity)
                            {
                                orderDetail.OrderQuantity = item.Quantity;
                            }
                            // will be empty for sessions
                            if (!string.IsNullOrEmpty(item.RateStructure) && string.IsNullOrEmpty(orderDetail.RateStructureString))
                            {
                                // The rate structure is copied only when the line has none yet.
                                orderDetail.RateStructureString = item.RateStructure;
                            }
                            if (!string.IsNullOrEmpty(item.RateCode) && orderDetail.RateCodeString != item.RateCode && orderDetail.RateCode.List.Contains(item.RateCode))
                            {
                                // The rate code is copied when it differs and the line's code list
                                // contains it.
                                orderDetail.RateCodeString = item.RateCode;
                            }
                            if (item.Amount > 0)
                            {
                                // A positive cart amount becomes the displayed unit price.
                                orderDetail.DisplayUnitPrice = item.Amount;
                            }
                            orderDetail.RenewToCCFlag = item.AlwaysRenewFlag;

                            // Storing the cart item id on the line lets related child items find
                            // this parent in the second pass.
                            orderDetail.WebShoppingCartItemId = item.WebShoppingCartItemId;

                            // add DCD files if the product subsystem is ECD
                            addDCDFiles(orderDetail);

                            // add web ship via code in case of INV, because it was not saved in shopping cart by product code (it was product code + web flag).
                            if (string.Equals(orderDetail.Subsystem, "INV", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                // For INV lines the ship-via comes from the rate code's default
                                // when one is set, otherwise from the org unit's web domestic or
                                // foreign ship-via; it is applied only if the ORD/SHIP_VIA
                                // application code exists and is available to the web.
                                string shipViaCode = IsShipViaCodeDefinedAtProductRate(orderDetail) ? orderDetail.RateCodeItem.DefaultShipViaCodeString : ShipViaForWeb(orderDetail);
                                if (!string.IsNullOrWhiteSpace(shipViaCode))
                                {
                                    var appCode = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationCode("ORD", "SHIP_VIA", shipViaCode);
                                    if (appCode != null && appCode.AvailableToWebFlag)
                                    {
                                        orderDetail.ShipViaCodeString = shipViaCode;
                                    }
                                    else
                                    {
                                        // dont set it
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create an order from the shopping cart items.
        /// </summary>
        /// <param name="masterCustomerID"></param>
        /// <param name="subCustomerID"></param>
        /// <param name="anonymousUserID"></param>
        /// <param name="workflowName"></param>
        /// <param name="workflowID"></param>
        /// <param name="segmentQualifier1"></param>
        /// <param name="segmentQualifier2"></param>
        /// <param name="PreviewMode"></param>
        /// <param name="shipPostalCode"></param>
        /// <param name="shipCountry"></param>
        /// <returns></returns>
        public static TaxAndShippingResult CreateOrderFromShoppingCart(string masterCustomerID, int? subCustomerID, string anonymousUserID, string workflowName, string workflowID,
                                string segmentQualifier1, string segmentQualifier2, bool PreviewMode, string shipPostalCode, string shipCountry)
        {
            TaxAndShippingResult taxAndShippingResult = new TaxAndShippingResult();
            TIMSS.API.OrderInfo.IOrderMasters masters = null;
            string orderNumber = string.Empty;
            string marketCode = string.Empty;
            int subCustomerId = 0;

            // retrieve shopping cart items
            if (subCustomerID > 0) subCustomerId = Convert.ToInt32(subCustomerID);

            // A null or non-positive subCustomerID becomes 0. Cart items are loaded by master
            // customer, or by anonymous id when the master id is blank; an empty cart throws
            // below.
            TIMSS.API.WebInfo.IWebShoppingCartItems shoppingCartItems = GetShoppingCartItems(masterCustomerID, subCustomerId, anonymousUserID, workflowName, workflowID, segmentQualifier1, segmentQualifier2);
            if (shoppingCartItems != null && shoppingCartItems.Count > 0)
            {
                // create an empty order masters collection object
                masters = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                // Preview mode is read by AddProductsToOrder when deciding whether to set a
                // shipping location.
                masters.CreateOrderInPreviewMode = PreviewMode;

                // retrieve order number if associted with cart items. all cart items are for the same order hence we can safely get the first available order number.
                orderNumber = shoppingCartItems.Cast<TIMSS.API.WebInfo.IWebShoppingCartItem>().Where(cartItem => cartItem.OrderNumber.Length > 0).Select(cartItem => cartItem.OrderNumber).FirstOrDefault();
                // The first non-empty order number and market code among the items apply to the
                // whole order.
                marketCode = shoppingCartItems.Cast<TIMSS.API.WebInfo.IWebShoppingCartItem>().Where(cartItem => cartItem.MarketCode.Length > 0).Select(cartItem => cartItem.MarketCode).FirstOrDefault();

                // First pass: items not related to another item, or related to themselves,
                // excluding MBR items unless they are members-only. These become top-level lines
                // and carry their cart item id.
                AddProductsToOrder(masters, shoppingCartItems.Cast<TIMSS.API.WebInfo.IWebShoppingCartItem>().Where(cartItem => (cartItem.Subsystem != "MBR" || (cartItem.Subsystem == "MBR" && cartItem.MembersOnlyFlag)) && (cartItem.RelatedWebShoppingCartItemId == 0 || cartItem.RelatedWebShoppingCartItemId == cartItem.WebShoppingCartItemId)).ToList(), orderNumber, masterCustomerID,
                    subCustomerId, segmentQualifier1, segmentQualifier2, shipPostalCode, shipCountry);

                // Second pass: items pointing at another cart item, added as sub products under
                // the parent line found by that id.
                AddProductsToOrder(masters, shoppingCartItems.Cast<TIMSS.API.WebInfo.IWebShoppingCartItem>().Where(cartItem => cartItem.RelatedWebShoppingCartItemId > 0 && cartItem.RelatedWebShoppingCartItemId != cartItem.WebShoppingCartItemId).ToList(), orderNumber, masterCustomerID,
                    subCustomerId, segmentQualifier1, segmentQualifier2, shipPostalCode, shipCountry);

                // With exactly one master, the market code is applied and deferred calculations
                // are switched off so totals are computed.
                if (masters.Count == 1)
                {
                    if (!string.IsNullOrEmpty(marketCode))
                    {
                        masters[0].MarketCode = marketCode;
                    }
                    masters[0].DeferOrderCalculations = false;
                }
            }
            else
            {
                // no items in cart.
                throw new Exception("could not find shopping cart item(s), hence cannot create order");
            }
            // validate
            bool commit = masters.Validate();

            List<ValidationIssue> lstValidationIssue = new List<ValidationIssue>();
            // On failed validation, address issues are answered with bill-to as ship-to; every
            // other issue is logged and turned into a ValidationIssue with its response options
            // for the caller.
            if (!commit && masters.ValidationIssues.Count > 0)
            {
                string strValidation = string.Empty;
                for (int i = 0; i <= masters.ValidationIssues.Count - 1; i++)
                {
                    if (masters.ValidationIssues[i].Key.Contains("InvalidCustomerAddressIssue"))
                    {
                        //Set the mailto address as shipto if no shipping address is present.
                        TIMSS.API.Core.Validation.IssueResponse issueResponse = new TIMSS.API.Core.Validation.IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.UseBillToForShipToDotDot);
                        masters.ValidationIssues[i].Responses.SelectedResponse = issueResponse;
                    }
                    else
                    {
                        strValidation = strValidation + masters.ValidationIssues[i].Message + Environment.NewLine;
                        List<ResponseOption> lstResponseOptions = new List<ResponseOption>();
                        for (int j = 0; j < masters.ValidationIssues[i].Responses.Count; j++)
                        {
                            // An option is the default when its standard response value, as text,
                            // equals its Value; SelectedResponse is the Value of the first default
                            // option, or null.
                            lstResponseOptions.Add(new ResponseOption
                            {
                                Text = masters.ValidationIssues[i].Responses[j].Description,
                                Value = masters.ValidationIssues[i].Responses[j].Value,
                                IsDefault = masters.ValidationIssues[i].Responses[j].StandardResponseValue.ToString() == masters.ValidationIssues[i].Responses[j].Value ? true : false
                            });
                        }
                        lstValidationIssue.Add(new ValidationIssue()
                        {
                            Caption = masters.ValidationIssues[i].Caption,
                            FriendlyMessage = masters.ValidationIssues[i].FriendlyMessage,
                            Key = masters.ValidationIssues[i].Key,
                            Message = masters.ValidationIssues[i].Message,
                            Responded = masters.ValidationIssues[i].Responded,
                            ResponseOptions = lstResponseOptions,
                            ResponseRequired = masters.ValidationIssues[i].ResponseRequired,
                            Severity = Convert.ToInt32(masters.ValidationIssues[i].Severity),
                            SeverityDescription = masters.ValidationIssues[i].Severity.ToString(),
                            SelectedResponse = lstResponseOptions.Where(x => x.IsDefault == true).FirstOrDefault()?.Value,
                            Name = masters.ValidationIssues[i].Message,
                            Category = masters.ValidationIssues[i].Key
                        });
                    }
                }
                if (strValidation.Length > 0)
                {
                    // With other issues, the order is not stored in the session and the issues are
                    // returned with the totals.
                    new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + strValidation);
                    taxAndShippingResult.ValidationIssues = lstValidationIssue;
                }
                else
                {
                    // Only address issues: the answered order is stored for payment.
                    HttpContext current = HttpContext.Current;
                    current.Session["OrderMasters"] = masters;
                }
            }
            else
            {
                HttpContext current = HttpContext.Current;
                current.Session["OrderMasters"] = masters;
            }
            // Totals and coupons are read from the first master whether or not validation passed.
            taxAndShippingResult.TotalShipping = masters[0].TotalShippingAmount;
            taxAndShippingResult.TotalTax = masters[0].TotalTaxAmount;
            taxAndShippingResult.Coupons = new List<CouponDetails>();
            for (int i = 0; i < masters[0].Details.Count; i++)
            {
                // Only lines with a Coupon object add an entry.
                TIMSS.API.OrderInfo.IOrderCoupon c = masters[0].Details[i].Coupon;
                if (c != null)
                {
                    taxAndShippingResult.Coupons.Add(new CouponDetails()
                    {
                        Amount = (decimal)c.CouponAmount,
                        Code = c.CouponCode,
                        Description = c.Description
                    });
                }
            }
            return taxAndShippingResult;
        }


        /// <summary>
        /// API method to pay order.
        /// </summary>
        /// <param name="oCardParams"></param>
        /// <returns>MessageResult. Status property is true if the order and its payment are saved, otherwise status is false with error message.</returns>
        public static MessageResult APIPayOrder(EVROLIN.Data.CreditCardParameters oCardParams)
        {
            TIMSS.API.OrderInfo.IOrderMaster oMaster;

            try
            {
                HttpContext current = HttpContext.Current;
                // The order comes from the session; without one the method fails before any
                // receipt is created.
                var IOrderCol = current.Session["OrderMasters"] as TIMSS.API.OrderInfo.IOrderMasters;
                if (IOrderCol != null && IOrderCol.Count > 0)
                {
                    oMaster = IOrderCol[0];
                }
                else
                    return new MessageResult { Status = false, ErrorMessage = "Error, order does not exist" };

                bool authorized = true;
                // The amount due now for web bill-to is captured before any change and later
                // becomes the receipt's ActualAmount for a new card.
                decimal netWebBillToOrderAmount = oMaster.TotalWebBillMeNowOrderAmount;

                // lets set the current batch
                TIMSS.API.ApplicationInfo.IApplicationOrganizationUnits IAppOrgUnits = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);
                // The org unit's current e-commerce batch is set from the SDK's cached data before
                // the receipt is created.
                if (IAppOrgUnits.Count > 0)
                {
                    var batch = IAppOrgUnits[0].SetCurrentECommerceBatch();
                }
                // we will create a new receipt
                TIMSS.API.AccountingInfo.IARReceipts IARReceipts = (TIMSS.API.AccountingInfo.IARReceipts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.AccountingInfo, "ARReceipts");
                // One receipt is created for the unsaved order, for the card type and the
                // bill-me-now amount; IARReceipts[0] is that receipt in the fresh collection.
                IARReceipts.CreateReceiptForUnsavedOrder(IOrderCol, oCardParams.Type, oMaster.TotalWebBillMeNowOrderAmount);
                TIMSS.API.AccountingInfo.IARReceipt iReceipt = IARReceipts[0];

                // remove any transaction part of the bill me line
                foreach (TIMSS.API.OrderInfo.IOrderDetail orderLine in oMaster.Details)
                {
                    // For bill-me lines, the receipt transaction with the same order and line
                    // number is removed, at most one per line; break also keeps the index loop
                    // from running past the removal.
                    if (orderLine.IsBillMe)
                    {
                        for (int i = 0; i <= iReceipt.Transactions.Count - 1; i++)
                        {
                            if (iReceipt.Transactions[i].OrderNumber == orderLine.OrderNumber &&
                                iReceipt.Transactions[i].OrderLineNumber == orderLine.OrderLineNumber)
                            {
                                iReceipt.Transactions.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                //Update Payment Credit card in AR collecton
                if (oCardParams != null && oCardParams.IsCardSelected)
                {
                    // A saved card is chosen by comparing the last four characters of each stored
                    // PartialCardNumber with Number, so Number must hold those last four digits to
                    // match; a list missing from the session skips this block silently.
                    if (oCardParams.UseSavedCC)
                    {
                        if (HttpContext.Current.Session["CustomerCreditCards"] != null)
                        {
                            var selectecCCs = (List<App.BO.CreditCardDetails>)HttpContext.Current.Session["CustomerCreditCards"];
                            // A PartialCardNumber shorter than four characters makes Substring
                            // throw, which the outer catch turns into a failed result.
                            var SelectedCreditCard = selectecCCs.Where(x => x.PartialCardNumber.Substring(x.PartialCardNumber.Length - 4) == oCardParams.Number).ToList().FirstOrDefault();
                            if (SelectedCreditCard == null)
                                return new MessageResult { Status = false, ErrorMessage = "Error, saved card does not exist" };
                            // The receipt takes the stored card's profile id, and
                            // RetrieveCreditCardOfRecord loads that card onto it.
                            iReceipt.CustomerCreditCardProfileId = SelectedCreditCard.CCProfileId;
                            string result = iReceipt.RetrieveCreditCardOfRecord();
                        }
                    }
                    else
                    {
                        // New card: bill-to and customer ids come from the order's bill-to, the
                        // amount from the captured bill-me-now total, and the card fields from the
                        // parameters; the CVV is set only when given.
                        iReceipt.BillMasterCustomerId = IOrderCol[0].BillMasterCustomerId;
                        iReceipt.BillSubCustomerId = IOrderCol[0].BillSubCustomerId;

                        iReceipt.MasterCustomerId = IOrderCol[0].BillMasterCustomerId;
                        iReceipt.SubCustomerId = IOrderCol[0].BillSubCustomerId;
                        iReceipt.ActualAmount = netWebBillToOrderAmount;
                        iReceipt.ReceiptTypeCode = iReceipt.ReceiptTypeCode.List[oCardParams.Type].ToCodeObject();
                        iReceipt.CCName = oCardParams.Name;
                        if (oCardParams.Cvv2.Length > 0)
                        {
                            iReceipt.Cvv2Number = oCardParams.Cvv2;
                        }
                        // The expiration here is the first day of the month, while the card-saving
                        // methods store the last day.
                        iReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                        iReceipt.CCReferenceDecrypted = oCardParams.Number;
                        iReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                        iReceipt.CCAddress1 = oCardParams.Address1;
                        iReceipt.CCCity = oCardParams.City;
                        iReceipt.CCState = oCardParams.State;
                        iReceipt.CCPostalCode = oCardParams.PostalCode;
                        iReceipt.CCCountryCode = oCardParams.CountryCode;
                    }

                }
                else
                {
                    // Without a selected card the method returns this failure and nothing is
                    // saved.
                    return new MessageResult { Status = false, ErrorMessage = "Check(IsEcheck) and Card(IsCardSelected) parameter's value are not provided." };
                }

                if (oCardParams.IsCardSelected)
                {
                    // With appSetting CreditCardAuthorization set to OFF in any case, the receipt
                    // is marked status "A" without contacting the card service.
                    if (ConfigurationManager.AppSettings["CreditCardAuthorization"] != null && ConfigurationManager.AppSettings["CreditCardAuthorization"].ToUpper() == "OFF")
                    {
                        iReceipt.ReceiptStatusCode = iReceipt.ReceiptStatusCode.List["A"].ToCodeObject();
                    }
                    else if (IOrderCol.IsValid())
                    {
                        // this will authorize the card if not already authorized and perform an acpay auth service call.
                        authorized = iReceipt.AuthorizeCreditCard();
                        // Authorization happens only when the order is valid; an invalid order
                        // skips it and goes on to Save, whose issues are reported below.
                        if (!authorized)
                        {
                            return new MessageResult { Status = false, ErrorMessage = "Card does not authorize." };
                        }
                    }
                }
                //Commit Save when Card Authorized Successfully
                if (IOrderCol.Save())
                {
                    // The order is saved first, then the receipt; the session order is updated
                    // with the saved state.
                    current = HttpContext.Current;
                    current.Session["OrderMasters"] = IOrderCol;

                    OrderSummary orderSummary = null;
                    List<CouponDetails> lstCouponDet = new List<CouponDetails>();
                    foreach (TIMSS.API.AccountingInfo.IARTransaction transaction in iReceipt.Transactions)
                    {
                        if (transaction.Children != null && transaction.Children["OrderLineInfo"] != null)
                        {
                            // Each transaction's OrderLineInfo child is marked not filled before
                            // the receipt save.
                            transaction.Children["OrderLineInfo"].IsFilled = false;
                        }
                    }
                    if (IARReceipts.Save())
                    {
                        var _lstProduct = new List<CartProduct>();
                        TIMSS.API.OrderInfo.IOrderDetails _oDetails = oMaster.Details;

                        //Download ECD
                        TIMSS.API.OrderInfo.IOrderDetailECDInfoList oECDInfoList = GetECDFileLinks(oMaster.OrderNumber);
                        // One CartProduct per order line, built the same way as in
                        // GetOrderSummary.
                        for (int j = 0; j < _oDetails.Count; j++)
                        {
                            long? fileid = 0;
                            string filename = string.Empty;
                            long? numberOfDownloadsPurchased = 0;
                            long? downloadsCount = 0;
                            DateTime? validToDate = null;

                            // For ECD lines the file info comes from the ECD entry with the same
                            // line number; if several match, the last wins.
                            if (_oDetails[j].Subsystem == "ECD")
                            {
                                if (oECDInfoList != null && oECDInfoList.Count > 0)
                                {
                                    for (int x = 0; x < oECDInfoList.Count; x++)
                                    {
                                        if (oECDInfoList[x].OrderLineNumber == _oDetails[j].OrderLineNumber)
                                        {
                                            fileid = oECDInfoList[x].FileId;
                                            filename = oECDInfoList[x].FileName;
                                            numberOfDownloadsPurchased = oECDInfoList[x].NumberOfDownloadsPurchased;
                                            downloadsCount = oECDInfoList[x].DownloadCount;
                                            validToDate = oECDInfoList[x].DownloadUntilDate;
                                        }
                                    }
                                }
                            }

                            //Components
                            var lstComponent = new List<ProductComponent>();
                            // Components are other lines whose RelatedLineNumber points at this
                            // line and is not their own number.
                            for (int i = 0; i < oMaster.Details.Count; i++)
                            {
                                if (oMaster.Details[i].RelatedLineNumber != oMaster.Details[i].OrderLineNumber && oMaster.Details[i].RelatedLineNumber == _oDetails[j].OrderLineNumber)
                                {
                                    lstComponent.Add(new ProductComponent()
                                    {
                                        Description = oMaster.Details[i].Description,
                                        ProductID = oMaster.Details[i].ProductId
                                    });
                                }
                            }
                            //CouponDetails
                            if (!string.IsNullOrWhiteSpace(_oDetails[j].CouponCode))
                            {
                                // Coupon entries come from lines with a coupon code.
                                lstCouponDet.Add(new CouponDetails()
                                {
                                    Code = _oDetails[j].Coupon.CouponCode,
                                    Description = _oDetails[j].Coupon.Description,
                                    Amount = (decimal)_oDetails[j].Coupon.CouponAmount
                                });
                            }
                            //Product Image
                            string strImageURL = string.Empty;
                            // ECDDownloadsRemaining is purchased minus used, so 5 and 2 give 3,
                            // and null if either is null; non-ECD lines report 0 for both and so 0
                            // remaining.
                            _lstProduct.Add(new CartProduct
                            {
                                AllowHotelReservation = _oDetails[j].IsHotelReservationFlag,
                                BeginDate = _oDetails[j].CycleBeginDate,
                                DeliveryMethodCode = _oDetails[j].ShipViaCodeString,
                                Description = _oDetails[j].Description,
                                EndDate = _oDetails[j].CycleEndDate,
                                FacilityAddress = _oDetails[j].FacilityAddressInfo != null ? _oDetails[j].FacilityAddressInfo.Address1 : "",
                                MeetingLocation = _oDetails[j].MeetingFacilityLocation,
                                PackageUnitPrice = _oDetails[j].UnitAmount,
                                ProductID = _oDetails[j].ProductId,
                                Quantity = Convert.ToInt16(_oDetails[j].OrderQuantity),
                                RateCodeDescription = _oDetails[j].RateCodeString,
                                RelatedLineNumber = (short?)_oDetails[j].RelatedLineNumber,
                                ShipViaCode = _oDetails[j].ShipViaCodeString,
                                ShipViaDescription = _oDetails[j].ShipViaCode.Description,
                                Status = _oDetails[j].LineStatusCodeString,
                                Subsystem = _oDetails[j].Subsystem,
                                TotalAmount = _oDetails[j].ActualTotalAmount,
                                MemberPrice = _oDetails[j].UnitAmount,
                                UnitPrice = _oDetails[j].UnitAmount,
                                Components = lstComponent,
                                ProductImage = strImageURL,
                                ECDFileId = fileid,
                                ECDFileName = filename,
                                ECDDownloadsAllowed = numberOfDownloadsPurchased,
                                ECDDownloadsCount = downloadsCount,
                                ECDDownloadsRemaining = (numberOfDownloadsPurchased == null || downloadsCount == null) ? (long?)null : ((numberOfDownloadsPurchased - downloadsCount)),
                                ECDDownloadUntilDate = validToDate
                            }
                            );
                        }

                        string billAddress = string.Empty;
                        // The bill address is the first bill-to detail's label, or empty.
                        if (oMaster.BillAddressInfo != null && oMaster.BillAddressInfo.Details != null && oMaster.BillAddressInfo.Details.Count > 0)
                        {
                            billAddress = oMaster.BillAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                        }
                        string shipvia = string.Empty;
                        // The ship-via description is that of the first line's code in
                        // ORD/SHIP_VIA, or the first code's description when none matches.
                        var lstShipViaCodes = APIGetAppCodes("ORD", "SHIP_VIA");
                        if (lstShipViaCodes != null && lstShipViaCodes.Count > 0)
                        {
                            var o = lstShipViaCodes.Where(x => x.Code == oMaster.Details[0].ShipViaCodeString).FirstOrDefault();
                            if (o != null)
                                shipvia = o.Description;
                            else
                                shipvia = lstShipViaCodes[0].Description;
                        }

                        //Generate Order Info.
                        orderSummary = new OrderSummary
                        {
                            BalanceAmount = oMaster.OrderBalance,
                            BillAddress = billAddress,
                            CurrencyCode = oMaster.CurrencyCodeString,
                            MemberSavingsAmount = oMaster.TotalDiscountAmount,
                            NumberOfItems = Convert.ToInt16(oMaster.Details.Count),
                            OrderNumber = oMaster.OrderNumber,
                            OrderDate = oMaster.OrderDate,
                            PartialCrediCardNumber = IARReceipts[0].PartialCCAccountNumber,
                            ReceiptAmount = IARReceipts[0].BaseDeferredAmount,
                            ReceiptCurrency = IARReceipts[0].CurrencyCode,
                            ReceiptDate = IARReceipts[0].ReceiptDate,
                            ReceiptType = IARReceipts[0].ReceiptTypeCodeString,
                            ShipAddress = oMaster.ShipAddressDetailInfo.AddressLabelWithoutAddressTypeCode,
                            ShippingAmount = oMaster.TotalShippingAmount,
                            ShipViaCode = shipvia,
                            TaxAmount = oMaster.TotalTaxAmount,
                            TotalAmount = oMaster.TotalOrderAmount,
                            Products = _lstProduct,
                            Coupons = lstCouponDet,
                            OrderTrackNo = ""

                        };
                        // The summary goes into Session["OrderProducts"], and OnLastStep,
                        // AddToCartProducts and CustomItems are cleared.
                        HttpContext.Current.Session["OrderProducts"] = orderSummary;
                        HttpContext.Current.Session["OnLastStep"] = null;
                        HttpContext.Current.Session["OrderProducts"] = orderSummary;
                        HttpContext.Current.Session["AddToCartProducts"] = null;
                        HttpContext.Current.Session["CustomItems"] = null;

                        // removing shopping cart data
                        var result = new AppProvider().RemoveExistingShoppingCartItemsForCurrentUser(oMaster.BillMasterCustomerId, false);
                        // Before success is returned, the cart of the order's bill-to master
                        // customer is emptied as a logged-in cart.
                        return new MessageResult { Status = true };
                    }
                    else
                    {
                        // A failed receipt save returns the receipt's issue messages; the order
                        // save above has already taken place.
                        if (IARReceipts.ValidationIssues.Count > 0)
                        {
                            string strValidation = string.Empty;
                            for (int i = 0; i <= IARReceipts.ValidationIssues.Count - 1; i++)
                            {
                                strValidation = strValidation + IARReceipts.ValidationIssues[i].Message + Environment.NewLine;
                            }
                            new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + strValidation);
                            return new MessageResult { Status = false, ErrorMessage = strValidation };
                        }
                    }
                }
                else
                {
                    // A failed order save returns its issue messages; no receipt is saved.
                    if (IOrderCol.ValidationIssues.Count > 0)
                    {
                        string strValidation = string.Empty;
                        for (int i = 0; i <= IOrderCol.ValidationIssues.Count - 1; i++)
                        {
                            strValidation = strValidation + IOrderCol.ValidationIssues[i].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + strValidation);
                        return new MessageResult { Status = false, ErrorMessage = strValidation };
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + ex.Message);
                // Exceptions become a failed result with the exception message.
                return new MessageResult { Status = false, ErrorMessage = ex.Message };
            }
            // Reached when a save failed without validation issues.
            new LogWriter(LogWriter.Level.Debug, "APIPayOrder End");
            return new MessageResult { Status = false, ErrorMessage = GenericMessage };
        }

        /// <summary>
        /// Retrieves whether the product rate defines a default ship via code.
        /// </summary>
        /// <param name="oDetail"></param>
        /// <returns></returns>
        private static bool IsShipViaCodeDefinedAtProductRate(TIMSS.API.OrderInfo.IOrderDetail oDetail)
        {
            // True only when the line has a rate code item whose default ship-via code is not
            // blank.
            return (oDetail.RateCodeItem != null && !string.IsNullOrWhiteSpace(oDetail.RateCodeItem.DefaultShipViaCodeString));
        }
        private static void addDCDFiles(TIMSS.API.OrderInfo.IOrderDetail detail)
        {
            // Runs only for ECD lines whose product has DCD files and whose line has no DCD info
            // yet, so a line already carrying files is not given them twice.
            if (detail.Subsystem == "ECD"
                && detail.Product != null
                && detail.Product.DCDFiles.Count > 0
                && detail.DCDInfoList.Count == 0)
            {
                // All of the product's file ids are collected and added in one call.
                long[] fileIds = new long[detail.Product.DCDFiles.Count];

                for (int i = 0; i < detail.Product.DCDFiles.Count; i++)
                {
                    fileIds[i] = detail.Product.DCDFiles[i].FileId;
                }
                detail.AddDCDFiles(fileIds);
            }
        }
        private static void transferValidationIssuesFromDeletingLinesToMaster(TIMSS.API.OrderInfo.IOrderMaster master)
        {
            // Each issue of each dirty line is re-asserted on the master as a generic web warning,
            // keyed by the product id when above 0, otherwise by the line's Guid.
            foreach (TIMSS.API.OrderInfo.IOrderDetail detail in master.Details)
            {
                if (detail.IsLineDirty)
                {
                    foreach (TIMSS.API.Core.Validation.IIssue issue in detail.ValidationIssuesForMe)
                    {
                        string orderInfoId = string.Empty;

                        if (detail.ProductId > 0)
                        {
                            orderInfoId = detail.ProductId.ToString();
                        }
                        else
                        {
                            orderInfoId = detail.Guid;
                        }

                        TIMSS.API.Base.OrderInfo.GenericWarningForWeb.Assert(true, master, orderInfoId,
                             issue.Message, string.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Return the web Ship via for the Order line.
        /// If the country the order is shipped to is found in the Organizational Unit's
        /// Domestic Ship Country group, then the web domestic Ship Via is used,
        /// otherwise the Foreign Ship Via is used.
        /// </summary>
        /// <returns></returns>
        private static string ShipViaForWeb(TIMSS.API.OrderInfo.IOrderDetail oDetail)
        {
            string retVal = string.Empty;
            var o = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);
            // With no org unit row or no ship address, the result is empty.
            if (o.Count > 0 && oDetail.ShipAddress != null)
            {
                var c = o[0].OrderDomesticShipCountries.Cast<TIMSS.API.OrderInfo.IOrderDomesticShipCountry>().Where(obj => obj.CountryCode == oDetail.ShipAddress.CountryCodeString).FirstOrDefault();
                // Domestic ship-via when the ship country is in the org unit's domestic list,
                // foreign otherwise.
                retVal = c != null ? o[0].WebDomesticShipViaString : o[0].WebForeignShipViaString;
            }
            return retVal;
        }
        #endregion

        #endregion

        #region Order History Service
        /// <summary>
        /// Method to get all the Orders for the Customer.
        /// </summary>
        /// <param name="MasterCustomerID"></param>
        /// <param name="pageno"></param>
        /// <param name="pagelength"></param>
        /// <returns></returns>
        public List<OrderSummary> GetOrderHistroy(string MasterCustomerID, int pageno = 0, int pagelength = 2)
        {
            List<OrderSummary> lstOrderSummary = new List<OrderSummary>();
            try
            {
                // The page window starts at pageno × pagelength; pageno 1 with pagelength 2 starts
                // at index 2.
                int startIndex = pageno * pagelength;
                //if Not Searching and Session not initialized
                if (HttpContext.Current.Session["OrderHistory"] == null)
                {
                    TIMSS.API.OrderInfo.IOrderMasters Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                    // A blank MasterCustomerID skips Fill, so no orders are listed.
                    if (!string.IsNullOrEmpty(MasterCustomerID))
                    {
                        Orders.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                        Orders.Filter.Add("BillSubCustomerId", "0");
                        Orders.Fill();
                    }
                    if (Orders != null && Orders.Count > 0)
                    {
                        // Every bill-to order becomes a light summary with only number and date;
                        // Products stays null until a page showing it loads the details.
                        for (int i = 0; i < Orders.Count; i++)
                        {
                            lstOrderSummary.Add(new OrderSummary
                            {
                                OrderDate = Orders[i].OrderDate,
                                OrderNumber = Orders[i].OrderNumber,
                                Products = null,
                                Coupons = null
                            }
                            );
                        }
                    }
                }
                else
                {
                    // Later calls reuse the session list, which the product search may have
                    // replaced with its results.
                    lstOrderSummary = HttpContext.Current.Session["OrderHistory"] as List<OrderSummary>;
                }
                //check if next page actually exist if not resize the page length from user.
                if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                {
                    // The page is shortened at the end of the list: with 3 orders, start 2 and
                    // length 2, 3 < 4 so the length becomes 1. A start past the end makes the
                    // length negative and the loop does nothing.
                    pagelength = ((lstOrderSummary.Count >= (startIndex + pagelength)) ? pagelength : lstOrderSummary.Count - startIndex);
                    // Session["FileDownloaded"] is set by DownLoadFile. While it is true, every
                    // order on this page is reloaded so download counts are current; the session
                    // flag is reset, but the local copy keeps the whole page reloading.
                    bool isDownloaded = HttpContext.Current.Session["FileDownloaded"] != null ? Convert.ToBoolean(HttpContext.Current.Session["FileDownloaded"]) : false;
                    for (int i = startIndex; i < (startIndex + pagelength); i++)
                    {
                        if ((lstOrderSummary[i].Products == null) || isDownloaded)
                        {
                            // Details are loaded only for summaries still without products, one
                            // GetOrderSummary call per order.
                            lstOrderSummary[i] = (GetOrderSummary(lstOrderSummary[i].OrderNumber, lstOrderSummary[i].OrderDate, MasterCustomerID));
                            HttpContext.Current.Session["FileDownloaded"] = false;
                        }
                    }
                }
                // The list, with loaded pages filled in, goes back to the session for the next
                // page.
                HttpContext.Current.Session["OrderHistory"] = lstOrderSummary;
                return lstOrderSummary;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Return Orders according to the searchWord and searchType
        /// </summary>
        /// <param name="searchWord"></param>
        /// <param name="searchType"></param>
        /// <param name="MasterCustomerID"></param>
        /// <returns></returns>
        public List<OrderSummary> GetSearchedOrderHistroy(string searchWord, string searchType, string MasterCustomerID, int pageno = 0, int pagelength = 2)
        {
            string searchorder = "";
            string searchproduct = "";
            List<OrderSummary> lstOrderSummary = new List<OrderSummary>();
            List<OrderSummary> lstOrderResearch = new List<OrderSummary>();
            TIMSS.API.OrderInfo.IOrderMasters Orders = null;
            try
            {
                // Order-number search: matches are exact, taken from a fresh query when the
                // session has no list or from the session list otherwise; this branch leaves the
                // session unchanged.
                if ((searchType == "OrderNo") && (searchWord != ""))
                {
                    searchorder = searchWord;

                    int startIndex = pageno * pagelength;
                    //if Not Searching and Session not initialized
                    if (HttpContext.Current.Session["OrderHistory"] == null)
                    {
                        Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                        if (!string.IsNullOrEmpty(MasterCustomerID))
                        {
                            Orders.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                            Orders.Filter.Add("BillSubCustomerId", "0");
                            Orders.Fill();
                        }
                        if (Orders != null && Orders.Count > 0)
                        {
                            for (int i = 0; i < Orders.Count; i++)
                            {
                                if (Orders[i].OrderNumber == searchorder)
                                lstOrderSummary.Add(new OrderSummary
                                {
                                    OrderDate = Orders[i].OrderDate,
                                    OrderNumber = Orders[i].OrderNumber,
                                    Products = null,
                                    Coupons = null
                                }
                                );
                            }
                        }
                    }
                    else
                    {
                        lstOrderSummary = HttpContext.Current.Session["OrderHistory"] as List<OrderSummary>;
                        if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                        {
                            foreach (OrderSummary item in lstOrderSummary)
                            {
                                // Session matches are copied as new light summaries, so their
                                // details are loaded again.
                                if (item.OrderNumber == searchorder)
                                {
                                    lstOrderResearch.Add(new OrderSummary
                                    {
                                        OrderDate = item.OrderDate,
                                        OrderNumber = item.OrderNumber,
                                        Products = null,
                                        Coupons = null
                                    });
                                }
                            }
                        }
                        lstOrderSummary = lstOrderResearch;
                    }
                    //check if next page actually exist if not resize the page length from user.
                    if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                    {
                        // Same end-of-list shortening as GetOrderHistroy.
                        pagelength = ((lstOrderSummary.Count >= (startIndex + pagelength)) ? pagelength : lstOrderSummary.Count - startIndex);
                        for (int i = startIndex; i < (startIndex + pagelength); i++)
                        {
                            if (lstOrderSummary[i].Products == null)
                                lstOrderSummary[i] = (GetOrderSummary(lstOrderSummary[i].OrderNumber, lstOrderSummary[i].OrderDate, MasterCustomerID));
                        }
                    }
                }
                else if ((searchType == "ProductDesc") && (searchWord != ""))
                {
                    // Product search: the session list is reused when the term equals the last
                    // product search term.
                    searchproduct = searchWord;
                    int startIndex = pageno * pagelength;
                    string lastsearchproduct = "";
                    if (HttpContext.Current.Session["SearchProductDesc"] != null)
                        lastsearchproduct = HttpContext.Current.Session["SearchProductDesc"].ToString();
                    if (HttpContext.Current.Session["OrderHistory"] != null)
                        lstOrderResearch = HttpContext.Current.Session["OrderHistory"] as List<OrderSummary>;
                    // After a product search the session list holds the filtered results, so the
                    // same term is served from it without a query.
                    if ((lastsearchproduct == searchproduct) && (lstOrderResearch != null))
                    {
                        lstOrderSummary = lstOrderResearch;
                    }
                    else
                    {
                        Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                        if (!string.IsNullOrEmpty(MasterCustomerID))
                        {
                            Orders.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                            Orders.Filter.Add("BillSubCustomerId", "0");
                            Orders.Fill();
                        }
                        if (Orders != null && Orders.Count > 0)
                        {
                            for (int i = 0; i < Orders.Count; i++)
                            {
                                bool addOrder = false;
                                TIMSS.API.OrderInfo.IOrderDetails orderDetails = Orders[i].Details;
                                // An order matches when any line description contains the term;
                                // Contains is case-sensitive.
                                for (int j = 0; j < orderDetails.Count; j++)
                                {
                                    if (orderDetails[j].Description.Contains(searchproduct))
                                    {
                                        addOrder = true;
                                    }
                                }
                                if (addOrder)
                                {
                                    lstOrderSummary.Add(new OrderSummary
                                    {
                                        OrderDate = Orders[i].OrderDate,
                                        OrderNumber = Orders[i].OrderNumber,
                                        Products = null,
                                        Coupons = null
                                    }
                                   );
                                }
                            }
                        }
                    }
                    //check if next page actually exist if not resize the page length from user.
                    if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                    {
                        pagelength = ((lstOrderSummary.Count >= (startIndex + pagelength)) ? pagelength : lstOrderSummary.Count - startIndex);
                        for (int i = startIndex; i < (startIndex + pagelength); i++)
                        {
                            if (lstOrderSummary[i].Products == null)
                            {
                                // For each page entry without products, the loaded summary keeps
                                // only products whose description contains the term, and replaces
                                // the entry only if at least one remains.
                                OrderSummary newOS = GetOrderSummary(lstOrderSummary[i].OrderNumber, lstOrderSummary[i].OrderDate, MasterCustomerID);
                                List<CartProduct> lstCP = new List<CartProduct>();
                                foreach (CartProduct cp in newOS.Products)
                                {
                                    if (cp.Description.Contains(searchproduct))
                                    {
                                        lstCP.Add(cp);
                                    }
                                }
                                newOS.Products = lstCP;
                                if (newOS.Products.Count > 0)
                                {
                                    lstOrderSummary[i] = newOS;
                                }
                            }
                        }
                        // The term and the filtered list are saved, so Session["OrderHistory"] now
                        // holds search results that GetOrderHistroy and the other searches read.
                        HttpContext.Current.Session["SearchProductDesc"] = searchproduct;
                        HttpContext.Current.Session["OrderHistory"] = lstOrderSummary; // replace the searched order list by lstOrderHistory
                    }
                }
                else
                {
                    //Normal index page to init LOrder
                    int startIndex = pageno * pagelength;
                    // Any other type or an empty term resets the session and lists all orders,
                    // loading the requested page.
                    HttpContext.Current.Session["OrderHistory"] = null;
                    Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                    if (!string.IsNullOrEmpty(MasterCustomerID))
                    {
                        Orders.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                        Orders.Filter.Add("BillSubCustomerId", "0");
                        Orders.Fill();
                    }
                    if (Orders != null && Orders.Count > 0)
                    {
                        for (int i = 0; i < Orders.Count; i++)
                        {
                            lstOrderSummary.Add(new OrderSummary
                            {
                                OrderDate = Orders[i].OrderDate,
                                OrderNumber = Orders[i].OrderNumber,
                                Products = null,
                                Coupons = null
                            }
                            );
                        }
                    }
                    //check if next page actually exist if not resize the page length from user.
                    if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                    {
                        pagelength = ((lstOrderSummary.Count >= (startIndex + pagelength)) ? pagelength : lstOrderSummary.Count - startIndex);
                        //take only the pagelength orders
                        for (int i = startIndex; i < (startIndex + pagelength); i++)
                        {
                            if (lstOrderSummary[i].Products == null)
                                lstOrderSummary[i] = (GetOrderSummary(lstOrderSummary[i].OrderNumber, lstOrderSummary[i].OrderDate, MasterCustomerID));
                        }
                    }
                    HttpContext.Current.Session["OrderHistory"] = lstOrderSummary;
                }
                return lstOrderSummary;
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// Return Orders between startDate and endDate
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="MasterCustomerID"></param>
        /// <returns></returns>
        public List<OrderSummary> GetSearchedOrderHistroyByDates(string startDate, string endDate, string MasterCustomerID, int pageno = 0, int pagelength = 2)
        {
            List<OrderSummary> lstOrderSummary = new List<OrderSummary>();
            List<OrderSummary> lstOrderResearch = new List<OrderSummary>();
            TIMSS.API.OrderInfo.IOrderMasters Orders = null;
            try
            {
                // Both dates are split on '/' as M/D/Y: part 0 is the month, 1 the day, 2 the
                // year; a malformed date throws and is rethrown.
                string[] stDate = startDate.Split('/');
                DateTime dtStDate = new DateTime(int.Parse(stDate[2]), int.Parse(stDate[0]), int.Parse(stDate[1]));
                string[] endDt = endDate.Split('/');
                DateTime dtEndDate = new DateTime(int.Parse(endDt[2]), int.Parse(endDt[0]), int.Parse(endDt[1]));

                int startIndex = pageno * pagelength;
                //if Not Searching and Session not initialized
                if (HttpContext.Current.Session["OrderHistory"] == null)
                {
                    Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                    if (!string.IsNullOrEmpty(MasterCustomerID))
                    {
                        Orders.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                        Orders.Filter.Add("BillSubCustomerId", "0");
                        Orders.Fill();
                    }
                    if (Orders != null && Orders.Count > 0)
                    {
                        for (int i = 0; i < Orders.Count; i++)
                        {
                            // Both bounds are inclusive and compared against the full OrderDate
                            // value.
                            if ((Orders[i].OrderDate >= dtStDate) && (Orders[i].OrderDate <= dtEndDate))
                            lstOrderSummary.Add(new OrderSummary
                            {
                                OrderDate = Orders[i].OrderDate,
                                OrderNumber = Orders[i].OrderNumber,
                                Products = null,
                                Coupons = null
                            }
                            );
                        }
                    }
                }
                else
                {
                    lstOrderSummary = HttpContext.Current.Session["OrderHistory"] as List<OrderSummary>;
                    if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                    {
                        foreach (OrderSummary item in lstOrderSummary)
                        {
                            if ((item.OrderDate >= dtStDate) && (item.OrderDate <= dtEndDate))
                            {
                                // Session matches are copied as fresh light summaries; this method
                                // never writes the session.
                                lstOrderResearch.Add(new OrderSummary
                                {
                                    OrderDate = item.OrderDate,
                                    OrderNumber = item.OrderNumber,
                                    Products = null,
                                    Coupons = null
                                });
                            }
                        }
                    }
                    lstOrderSummary = lstOrderResearch;
                }
                //check if next page actually exist if not resize the page length from user.
                if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                {
                    // Same paging as the other history methods.
                    pagelength = ((lstOrderSummary.Count >= (startIndex + pagelength)) ? pagelength : lstOrderSummary.Count - startIndex);
                    for (int i = startIndex; i < (startIndex + pagelength); i++)
                    {
                        if (lstOrderSummary[i].Products == null)
                            lstOrderSummary[i] = (GetOrderSummary(lstOrderSummary[i].OrderNumber, lstOrderSummary[i].OrderDate, MasterCustomerID));
                    }
                }
                return lstOrderSummary;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Finds orders by exact order number, from a fresh query or the session list, and loads
        /// details for every match with no paging; any other search type returns an empty list.
        /// </summary>
        public List<OrderSummary> GetOrderReOrder(string searchWord, string searchType, string MasterCustomerID, int pageno = 0, int pagelength = 2)
        {
            string searchorder = "";
            List<OrderSummary> lstOrderSummary = new List<OrderSummary>();
            List<OrderSummary> lstOrderResearch = new List<OrderSummary>();
            TIMSS.API.OrderInfo.IOrderMasters Orders = null;
            try
            {
                if ((searchType == "OrderNo") && (searchWord != ""))
                {
                    searchorder = searchWord;
                    //if Not Searching and Session not initialized
                    if (HttpContext.Current.Session["OrderHistory"] == null)
                    {
                        Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                        if (!string.IsNullOrEmpty(MasterCustomerID))
                        {
                            Orders.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                            Orders.Filter.Add("BillSubCustomerId", "0");
                            Orders.Fill();
                        }
                        if (Orders != null && Orders.Count > 0)
                        {
                            for (int i = 0; i < Orders.Count; i++)
                            {
                                if (Orders[i].OrderNumber == searchorder)
                                lstOrderSummary.Add(new OrderSummary
                                {
                                    OrderDate = Orders[i].OrderDate,
                                    OrderNumber = Orders[i].OrderNumber,
                                    Products = null,
                                    Coupons = null
                                }
                                );
                            }
                        }
                    }
                    else
                    {
                        lstOrderSummary = HttpContext.Current.Session["OrderHistory"] as List<OrderSummary>;
                        if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                        {
                            foreach (OrderSummary item in lstOrderSummary)
                            {
                                if (item.OrderNumber == searchorder)
                                {
                                    lstOrderResearch.Add(new OrderSummary
                                    {
                                        OrderDate = item.OrderDate,
                                        OrderNumber = item.OrderNumber,
                                        Products = null,
                                        Coupons = null
                                    });
                                }
                            }
                        }
                        lstOrderSummary = lstOrderResearch;
                    }
                    if (lstOrderSummary != null && lstOrderSummary.Count > 0)
                    {
                        for (int i = 0; i < lstOrderSummary.Count; i++)
                        {
                            if (lstOrderSummary[i].Products == null)
                                lstOrderSummary[i] = (GetOrderSummary(lstOrderSummary[i].OrderNumber, lstOrderSummary[i].OrderDate, MasterCustomerID));
                        }
                    }
                }
                return lstOrderSummary;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Get the OrderSummary Object for the given Ordernumber.
        /// </summary>
        /// <param name="orderno"></param>
        /// <param name="orderdate"></param>
        /// <param name="MasterCustomerID"></param>
        /// <returns></returns>
        public OrderSummary GetOrderSummary(string orderno, DateTime? orderdate, string MasterCustomerID)
        {
            OrderSummary orderSummary;
            try
            {
                orderSummary = null;
                TIMSS.API.OrderInfo.IOrderMasters Orders = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                // A blank order number skips Fill, which leads to a null summary.
                if (!string.IsNullOrEmpty(orderno))
                {
                    Orders.Filter.Add("OrderNumber", orderno);
                    Orders.Fill();
                }

                if (Orders != null && Orders.Count > 0)
                {
                    TIMSS.API.OrderInfo.IOrderMaster oMaster = Orders[0];
                    TIMSS.API.OrderInfo.IOrderDetails _oDetails = oMaster.Details;
                    //Download ECD
                    TIMSS.API.OrderInfo.IOrderDetailECDInfoList oECDInfoList = GetECDFileLinks(oMaster.OrderNumber);
                    List<CouponDetails> lstCouponDet = new List<CouponDetails>();
                    var _lstProduct = new List<CartProduct>();

                    for (int j = 0; j < _oDetails.Count; j++)
                    {
                        long? fileid = 0;
                        string filename = string.Empty;
                        long? numberOfDownloadsPurchased = 0;
                        long? downloadsCount = 0;
                        DateTime? validToDate = null;

                        if (_oDetails[j].Subsystem == "ECD")
                        {
                            if (oECDInfoList != null && oECDInfoList.Count > 0)
                            {
                                // The ECD info is the first entry for this line's number.
                                var ecdList = oECDInfoList.Cast<TIMSS.API.OrderInfo.IOrderDetailECDInfo>().FirstOrDefault(x => x.OrderLineNumber == _oDetails[j].OrderLineNumber);
                                if (ecdList != null)
                                {
                                    {
                                        fileid = ecdList.FileId;
                                        filename = ecdList.FileName;
                                        downloadsCount = ecdList.DownloadCount;
                                        numberOfDownloadsPurchased = ecdList.NumberOfDownloadsPurchased;
                                        validToDate = ecdList.DownloadUntilDate;
                                    }
                                }
                            }
                        }

                        //Components
                        var lstComponent = new List<ProductComponent>();
                        for (int i = 0; i < oMaster.Details.Count; i++)
                        {
                            if (oMaster.Details[i].RelatedLineNumber != oMaster.Details[i].OrderLineNumber && oMaster.Details[i].RelatedLineNumber == _oDetails[j].OrderLineNumber)
                            {
                                lstComponent.Add(new ProductComponent()
                                {
                                    Description = oMaster.Details[i].Description,
                                    ProductID = oMaster.Details[i].ProductId
                                });
                            }
                        }
                        //CouponDetails
                        if (!string.IsNullOrWhiteSpace(_oDetails[j].CouponCode))
                        {
                            lstCouponDet.Add(new CouponDetails()
                            {
                                Code = _oDetails[j].Coupon.CouponCode,
                                Description = _oDetails[j].Coupon.Description,
                                Amount = (decimal)_oDetails[j].Coupon.CouponAmount
                            });
                        }
                        //Product Image
                        string strImageURL = string.Empty;
                        _lstProduct.Add(new CartProduct
                        {
                            AllowHotelReservation = _oDetails[j].IsHotelReservationFlag,
                            BeginDate = _oDetails[j].CycleBeginDate,
                            DeliveryMethodCode = _oDetails[j].ShipViaCodeString,
                            Description = _oDetails[j].Description,
                            EndDate = _oDetails[j].CycleEndDate,
                            FacilityAddress = _oDetails[j].FacilityAddressInfo != null ? _oDetails[j].FacilityAddressInfo.Address1 : "",
                            MeetingLocation = _oDetails[j].MeetingFacilityLocation,
                            PackageUnitPrice = _oDetails[j].UnitAmount,
                            ProductID = _oDetails[j].ProductId,
                            Quantity = Convert.ToInt16(_oDetails[j].OrderQuantity),
                            RateCodeDescription = _oDetails[j].RateCodeString,
                            RelatedLineNumber = (short?)_oDetails[j].RelatedLineNumber,
                            ShipViaCode = _oDetails[j].ShipViaCodeString,
                            ShipViaDescription = _oDetails[j].ShipViaCode.Description,
                            Status = _oDetails[j].LineStatusCodeString,
                            Subsystem = _oDetails[j].Subsystem,
                            TotalAmount = _oDetails[j].ActualTotalAmount,
                            MemberPrice = _oDetails[j].UnitAmount,
                            UnitPrice = _oDetails[j].UnitAmount,
                            Components = lstComponent,
                            ProductImage = strImageURL,
                            ECDFileId = fileid,
                            ECDFileName = filename,
                            ECDDownloadsAllowed = numberOfDownloadsPurchased,
                            ECDDownloadsCount = downloadsCount,
                            ECDDownloadsRemaining = (numberOfDownloadsPurchased == null || downloadsCount == null) ? (long?)null : ((numberOfDownloadsPurchased - downloadsCount)),
                            ECDDownloadUntilDate = validToDate
                        }
                        );
                    }

                    string billAddress = string.Empty;
                    if (oMaster.BillAddressInfo != null && oMaster.BillAddressInfo.Details != null && oMaster.BillAddressInfo.Details.Count > 0)
                    {
                        billAddress = oMaster.BillAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                    }
                    string shipvia = string.Empty;
                    var lstShipViaCodes = APIGetAppCodes("ORD", "SHIP_VIA");
                    if (lstShipViaCodes != null && lstShipViaCodes.Count > 0)
                    {
                        var o = lstShipViaCodes.Where(x => x.Code == oMaster.Details[0].ShipViaCodeString).FirstOrDefault();
                        if (o != null)
                            shipvia = o.Description;
                        else
                            shipvia = lstShipViaCodes[0].Description;
                    }

                    //ReceiptType
                    TIMSS.API.AccountingInfo.IARReceipt receipt = null;
                    // The receipt shown is the one on the last transaction that has receipt info.
                    for (int i = 0; i < oMaster.Transactions.Count; i++)
                    {
                        if (oMaster.Transactions[i].ReceiptInfo != null)
                        {
                            receipt = oMaster.Transactions[i].ReceiptInfo;
                        }
                    }

                    // The receipt fields are null when no transaction has a receipt; the card
                    // number shown is the receipt's CCReference.
                    orderSummary = new OrderSummary
                    {
                        BalanceAmount = oMaster.OrderBalance,
                        BillAddress = billAddress,
                        CurrencyCode = oMaster.CurrencyCodeString,
                        MemberSavingsAmount = oMaster.TotalDiscountAmount,
                        NumberOfItems = Convert.ToInt16(oMaster.Details.Count),
                        OrderNumber = oMaster.OrderNumber,
                        OrderDate = oMaster.OrderDate,
                        PartialCrediCardNumber = receipt != null ? receipt.CCReference : null,
                        ReceiptAmount = receipt != null ? receipt.ActualAmount : (decimal?)null,
                        ReceiptCurrency = receipt != null ? receipt.CurrencyCode : null,
                        ReceiptDate = receipt != null ? receipt.ReceiptDate : (DateTime?)null,
                        ReceiptType = receipt != null ? receipt.ReceiptTypeCodeString : null,
                        ShipAddress = oMaster.ShipAddressDetailInfo.AddressLabelWithoutAddressTypeCode,
                        ShippingAmount = oMaster.TotalShippingAmount,
                        ShipViaCode = shipvia,
                        TaxAmount = oMaster.TotalTaxAmount,
                        TotalAmount = oMaster.TotalOrderAmount,
                        Products = _lstProduct,
                        Coupons = lstCouponDet,
                        OrderTrackNo = ""
                    };
                }
                // Session["OrderProducts"] is overwritten on every call, with null when nothing
                // was found.
                HttpContext.Current.Session["OrderProducts"] = orderSummary;
                return orderSummary;
            }
            catch (Exception ex)
            {
                // The log message starts with line-feed and carriage-return characters around
                // "Date :"; the exception is then rethrown to the caller.
                AppLog.Write(Convert.ToChar(10) + Convert.ToChar(13).ToString() + "Date :" + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString()
                    + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                throw;
            }
        }

        #endregion

        #region Download ECD

        /// <summary>
        /// API Method to retrieve ECD File information available for the Order
        /// </summary>
        /// <param name="orderno"></param>
        /// <returns></returns>
        public static TIMSS.API.OrderInfo.IOrderDetailECDInfoList GetECDFileLinks(string orderno)
        {
            try
            {
                // Read-only collection of ECD download info for one order; APIPayOrder and
                // GetOrderSummary match its entries to lines by OrderLineNumber.
                TIMSS.API.OrderInfo.IOrderDetailECDInfoList _IOECDInfoList = (TIMSS.API.OrderInfo.IOrderDetailECDInfoList)TIMSS.Global.GetCollectionReadOnly
                                        (OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetailECDInfoList");
                _IOECDInfoList.Filter.Add("OrderNumber", orderno.ToString());
                _IOECDInfoList.Fill();
                return _IOECDInfoList;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// To get the users list history of ecd file purchased
        /// </summary>
        public static List<ECDFileInfo> GetOrderedECDFileLinks(string masterid)
        {
            try
            {
                TIMSS.API.OrderInfo.IOrderDetailECDInfoList _IOECDInfoList = (TIMSS.API.OrderInfo.IOrderDetailECDInfoList)TIMSS.Global.GetCollectionReadOnly
                                        (OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetailECDInfoList");
                // All ECD entries billed to the customer, across orders.
                _IOECDInfoList.Filter.Add("BillMasterCustomerId", masterid.ToString());
                _IOECDInfoList.Fill();

                List<ECDFileInfo> ecdDetail = new List<ECDFileInfo>();
                if (_IOECDInfoList != null && _IOECDInfoList.Count > 0)
                {
                    for (int i = 0; i < _IOECDInfoList.Count; i++)
                    {
                        // Only the first DCD file detail of each entry is used; DownloadsRemaining
                        // is allowed minus used, so 5 and 2 give 3.
                        ecdDetail.Add(new ECDFileInfo
                        {
                            DocumentTitle = _IOECDInfoList[i].DCDFileDetails[0].DocumentTitle,
                            DownloadsAllowed = _IOECDInfoList[i].DCDFileDetails[0].DownloadsAllowed,
                            DownloadsCount = _IOECDInfoList[i].DownloadCount,
                            DownloadsRemaining = _IOECDInfoList[i].DCDFileDetails[0].DownloadsAllowed - _IOECDInfoList[i].DownloadCount,
                            DownloadUntilDate = _IOECDInfoList[i].DownloadUntilDate,
                            FileId = _IOECDInfoList[i].DCDFileDetails[0].FileId,
                            FileName = _IOECDInfoList[i].DCDFileDetails[0].FileName,
                            FileStatus = _IOECDInfoList[i].StatusString,
                            LimitedDownloadsFlag = _IOECDInfoList[i].DCDFileDetails[0].LimitedDownloadsFlag,
                            NumberOfDownloadsPurchased = _IOECDInfoList[i].NumberOfDownloadsPurchased,
                            OrderDate = _IOECDInfoList[i].OrderDetail.OrderDate,
                            OrderLineNumber = _IOECDInfoList[i].OrderDetail.OrderLineNumber,
                            OrderNumber = _IOECDInfoList[i].OrderDetail.OrderNumber,
                            OrderValidFrom = _IOECDInfoList[i].DCDFileDetails[0].ValidFrom,
                            OrderValidTo = _IOECDInfoList[i].DCDFileDetails[0].ValidTo,
                            ProductId = _IOECDInfoList[i].DCDFileDetails[0].ProductId,
                            ProductImage = ""
                        });
                    }
                }
                return ecdDetail;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get File
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="productId"></param>
        /// <param name="fileid"></param>
        /// <param name="ordernumber"></param>
        /// <param name="orderlinenumber"></param>
        /// <returns></returns>
        public byte[] DownLoadFile(string fileName, string productId, string fileid, string ordernumber, string orderlinenumber)
        {
            try
            {
                // productId becomes the additional path part of the download URL, and the stream
                // is disposed once read.
                using (Stream stream = DownloadFileStream("DCDFiles", fileName, productId))
                {
                    // The whole file is read into memory before the count is updated, so a failed
                    // read is not counted.
                    byte[] file = ReadFully(stream);
                    // fileid and orderlinenumber arrive as text and are converted; a non-numeric
                    // value throws and the method returns null.
                    UpdateDownloadsCount(Convert.ToInt64(fileid), ordernumber, Convert.ToDecimal(orderlinenumber), 1);
                    // FileDownloaded makes the next GetOrderHistroy reload its page so the new
                    // count shows.
                    HttpContext.Current.Session["FileDownloaded"] = true;
                    return file;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at Debug level and null is returned.
                new LogWriter(LogWriter.Level.Debug, "Download ECD File: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get File stream from SVC.
        /// </summary>
        /// <param name="downloadResourceType"></param>
        /// <param name="fileName"></param>
        /// <param name="additionalPathExtension"></param>
        /// <returns></returns>
        public Stream DownloadFileStream(string downloadResourceType, string fileName, string additionalPathExtension)
        {
            // The base URI comes from appSetting svcUri_Base; a trailing slash is trimmed.
            string svcBaseUri = ConfigurationManager.AppSettings["svcUri_Base"];
            // Each value is escaped with EscapeDataString and wrapped in single quotes; type
            // DCDFiles and file a b.pdf give downloadResourceType='DCDFiles'&fileName='a%20b.pdf'.
            string Uri = string.Format("{0}/FileDownload?downloadResourceType='{1}'&fileName='{2}'&additionalPathExtension='{3}'"
                            , svcBaseUri.TrimEnd('/'), System.Uri.EscapeDataString(downloadResourceType), System.Uri.EscapeDataString(fileName), System.Uri.EscapeDataString(additionalPathExtension));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Uri);
            string UserName = ConfigurationManager.AppSettings["UserName_Base"];
            string Password = ConfigurationManager.AppSettings["Password_Base"];
            // Credentials come from appSettings UserName_Base and Password_Base.
            request.Credentials = new NetworkCredential(UserName, Password);
            request.Method = "GET";
            // The timeout is 1200000 ms, which is 20 minutes.
            request.Timeout = 1200000;
            try
            {
                var oResponse = (HttpWebResponse)request.GetResponse();
                // The response stream is returned open; the caller must dispose it, as
                // DownLoadFile does with using.
                return oResponse.GetResponseStream();
            }
            catch (WebException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies a stream of unknown length into a byte array through a 16 KB buffer.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Read returns 0 only at the end of the stream, so the loop stops there; short
                // reads are written at their actual length.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Adds a download to the ECD entries of one order line, recomputes their status, then
        /// saves the order.
        /// </summary>
        public void UpdateDownloadsCount(long fileid, string ordernumber, decimal orderlinenumber, int downloadsCountDelta)
        {
            try
            {
                TIMSS.API.OrderInfo.IOrderMasters IOrderCol;
                TIMSS.API.OrderInfo.IOrderMaster oMaster = null;

                IOrderCol = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                // Filled by order number; if nothing loads, oMaster stays null and the Details
                // access throws, which is logged and rethrown.
                IOrderCol.Fill(ordernumber);
                if (IOrderCol != null && IOrderCol.Count > 0)
                {
                    oMaster = IOrderCol[0];
                }

                if (oMaster.Details != null)
                {
                    for (int i = 0; i < oMaster.Details.Count; i++)
                    {
                        // The line is matched by both order number and line number.
                        if (oMaster.Details[i].OrderNumber == ordernumber && oMaster.Details[i].OrderLineNumber == orderlinenumber)
                        {
                            TIMSS.API.OrderInfo.IOrderDetailECDInfoList dList = oMaster.Details[i].DCDInfoList;
                            if (dList != null && dList.Count > 0)
                            {
                                for (int j = 0; j < dList.Count; j++)
                                {
                                    // Every entry on that line with the file id is counted.
                                    if (dList[j].FileId == fileid)
                                    {
                                        oMaster.Details[i].DCDInfoList[j].DownloadCount += (1);
                                        oMaster.Details[i].DCDInfoList[j].StatusDate = System.DateTime.Now;
                                        // The status becomes NOT_AVAILABLE when downloads are
                                        // limited, a purchase count is set and the new count
                                        // reaches it; 3 purchased with the count going from 2 to 3
                                        // gives NOT_AVAILABLE. A purchase count of 0 never limits.
                                        bool isNotAvailable = oMaster.Details[i].DCDInfoList[j].DCDFileDetails[0].LimitedDownloadsFlag && oMaster.Details[i].DCDInfoList[j].NumberOfDownloadsPurchased != 0 && oMaster.Details[i].DCDInfoList[j].DownloadCount >= oMaster.Details[i].DCDInfoList[j].NumberOfDownloadsPurchased;
                                        oMaster.Details[i].DCDInfoList[j].StatusString = isNotAvailable ? "NOT_AVAILABLE" : "AVAILABLE";
                                    }
                                }
                            }
                            else
                            {
                                // A matched line with no ECD entries throws, which the catch logs
                                // and rethrows.
                                string message = string.Format("FileNotFoundErrorMsg {0}", fileid);
                                throw new Exception(message);
                            }
                        }
                    }
                }
                // The order is saved even when no line matched.
                IOrderCol.Save();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + Convert.ToChar(13).ToString() + "Date :" + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString()
                    + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                throw ex;
            }
        }
        #endregion

        #region Product Detail Service

        /// <summary>
        /// Get all prices from productratecodes.
        /// </summary>
        /// <param name="ProductId"></param>
        /// <returns>List<PriceObject></returns>
        public static List<Shopping.Data.DataObjects.PriceObject> GetAllPrices(long ProductId)
        {
            // Only USD prices are returned.
            string currencyCode = "USD";
            List<Shopping.Data.DataObjects.PriceObject> priceObjectList = new List<Shopping.Data.DataObjects.PriceObject>();
            // Read-only rate codes of the product flagged for e-commerce; they are not cached,
            // unlike APIGetProductRateCodes.
            TIMSS.API.ProductInfo.IProductRateCodes iProductRateCodes = (TIMSS.API.ProductInfo.IProductRateCodes)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ProductInfo, "ProductRateCodes");

            iProductRateCodes.Filter.Add("ProductId", ProductId.ToString());
            iProductRateCodes.Filter.Add("EcommerceFlag", "Y");

            iProductRateCodes.Fill();
            if (iProductRateCodes != null && iProductRateCodes.Count > 0)
            {
                // One PriceObject per active USD pricing row, so a rate code with several such
                // rows appears several times.
                for (int i = 0; !(i > iProductRateCodes.Count - 1); i++)
                {
                    for (int j = 0; !(j > iProductRateCodes[i].PricingList.Count - 1); j++)
                    {
                        if (iProductRateCodes[i].PricingList[j].CurrencyCode.Code == currencyCode && iProductRateCodes[i].PricingList[j].IsActive)
                        {
                            priceObjectList.Add
                            (new Shopping.Data.DataObjects.PriceObject()
                            {
                                RateStructure = iProductRateCodes[i].RateStructureString,
                                RateCode = iProductRateCodes[i].RateCodeString,
                                Price = iProductRateCodes[i].PricingList[j].Price
                            });
                        }
                    }
                }
                // No rate codes returns null; rate codes without active USD prices give an empty
                // list.
                return priceObjectList;
            }
            else
                return null;
        }
        
        /// <summary>
        /// Cached version of IProductRateCodes
        /// </summary>
        /// <param name="ProductId"></param>
        /// <returns>IProductRateCodes</returns>
        public static TIMSS.API.ProductInfo.IProductRateCodes APIGetProductRateCodes(long ProductId)
        {
            try
            {
                System.Web.Caching.Cache cache = HttpRuntime.Cache;
                // The key is the prefix plus the id; product 42 gives "ProductRateCodes -
                // ProductId42".
                string key = "ProductRateCodes - ProductId" + ProductId.ToString();
                if (cache[key] != null)
                {
                    return (TIMSS.API.ProductInfo.IProductRateCodes)cache[key];
                }
                else
                {
                    TIMSS.API.ProductInfo.IProductRateCodes iProductRateCodes = (TIMSS.API.ProductInfo.IProductRateCodes)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ProductInfo, "ProductRateCodes");
                    iProductRateCodes.Filter.Add("ProductId", ProductId.ToString());
                    iProductRateCodes.Filter.Add("EcommerceFlag", "Y");

                    iProductRateCodes.Fill();

                    // The filled collection is cached with no expiration, even when empty, and
                    // every caller gets the same instance.
                    cache.Insert(key, iProductRateCodes);

                    return iProductRateCodes;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Product detail info method.
        /// </summary>
        /// <param name="ProductId"></param>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <returns>ProductParameters.</returns>
        public static Shopping.Data.DataObjects.ProductParameters APIGetProductDetail(long ProductId,
                                                string MasterCustomerId,
                                                int SubCustomerId)
        {
            try
            {
                // This collection is replaced by the helper's result a few lines down.
                TIMSS.API.ProductInfo.IProducts products = (TIMSS.API.ProductInfo.IProducts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ProductInfo, "Products");
                string currencyCode = "USD";
                string listRateStructure = "";
                string memberRateStructure = "";

                // Product rows come from HelperFunctions.GetWebProductInfo; no product returns
                // null.
                products = HelperFunctions.GetWebProductInfo(ProductId);
                if (products != null && products.Count > 0 && products[0] != null)
                {
                    Shopping.Data.DataObjects.ProductParameters objProductParams = new Shopping.Data.DataObjects.ProductParameters();
                    // Level1 is empty for products without a membership product.
                    objProductParams.Level1 = products[0].MembershipProduct != null ? products[0].MembershipProduct.Level1 : "";
                    objProductParams.ProductID = products[0].ProductId;
                    objProductParams.ProductCode = products[0].ProductCode;
                    objProductParams.ParentProduct = products[0].ParentProduct;
                    objProductParams.ProductTypeCode = products[0].ProductTypeCodeString;
                    objProductParams.ProductName = products[0].LongName;
                    objProductParams.ProductClass = products[0].ProductClassCodeString;
                    objProductParams.MembersOnly = products[0].MembersOnlyFlag;
                    objProductParams.IsMasterProduct = products[0].MasterProductFlag;
                    objProductParams.ShortDescription = string.Empty;

                    // Short and long descriptions prefer the web control texts and fall back to
                    // ShortName when blank or whitespace.
                    if (products[0].WebControl != null && products[0].WebControl.WebShortText != null && !string.IsNullOrEmpty(products[0].WebControl.WebShortText.Text))
                    {
                        objProductParams.ShortDescription = products[0].WebControl.WebShortText.Text;
                    }

                    if (string.IsNullOrEmpty(objProductParams.ShortDescription.Trim()))
                    {
                        objProductParams.ShortDescription = products[0].ShortName;
                    }

                    objProductParams.LongDescription = string.Empty;

                    if (products[0].WebControl != null && products[0].WebControl.WebLongText != null && !string.IsNullOrEmpty(products[0].WebControl.WebLongText.Text))
                    {
                        objProductParams.LongDescription = products[0].WebControl.WebLongText.Text;
                    }

                    if (string.IsNullOrEmpty(objProductParams.LongDescription.Trim()))
                    {
                        objProductParams.LongDescription = products[0].ShortName;
                    }
                    objProductParams.SubSystem = products[0].SubsystemString;
                    objProductParams.IsRenewable = products[0].RenewableFlag;

                    //Get List And Member RateStructure
                    HelperFunctions.GetListAndMemberRateStructures(ref listRateStructure, ref memberRateStructure);

                    // The list and member rate structure codes come from the helper; this loop
                    // takes, from the cached rate codes, the active USD price of the default rate
                    // in each structure, a later match overwriting an earlier one.
                    TIMSS.API.ProductInfo.IProductRateCodes iProductRateCodes = APIGetProductRateCodes(ProductId);
                    for (int i = 0; i <= iProductRateCodes.Count - 1; i++)
                    {
                        for (int j = 0; j <= iProductRateCodes[i].PricingList.Count - 1; j++)
                        {
                            if (iProductRateCodes[i].PricingList[j].CurrencyCode.Code == currencyCode && iProductRateCodes[i].PricingList[j].IsActive)
                            {
                                if (iProductRateCodes[i].RateStructure.Code == listRateStructure && iProductRateCodes[i].DefaultRateFlag)
                                {
                                    objProductParams.ListPrice = iProductRateCodes[i].PricingList[j].Price;
                                    objProductParams.ListRateStructure = iProductRateCodes[i].RateStructureString;
                                    objProductParams.ListRateCode = iProductRateCodes[i].RateCodeString;
                                }
                                if (iProductRateCodes[i].RateStructure.Code == memberRateStructure && iProductRateCodes[i].DefaultRateFlag)
                                {
                                    objProductParams.MemberPrice = iProductRateCodes[i].PricingList[j].Price;
                                    objProductParams.MemberRateStructure = iProductRateCodes[i].RateStructureString;
                                    objProductParams.MemberRateCode = iProductRateCodes[i].RateCodeString;
                                }
                            }
                        }
                    }
                    // For a known customer, the customer's qualified rate structures are walked in
                    // order to choose the customer's rate structure, rate code and price;
                    // anonymous callers get none of these.
                    if (!string.IsNullOrEmpty(MasterCustomerId))
                    {
                        bool isRCFound = false;
                        string[] bestQualifiedRateStructureArray = HelperFunctions.GetBestQualifiedRateStructureForLoginUserArray(MasterCustomerId, SubCustomerId);
                        for (int k = 0; k <= bestQualifiedRateStructureArray.Length - 1; k++)
                        {
                            // isRCFound is checked at the top because the break inside the pricing
                            // loop only leaves that inner loop.
                            if (isRCFound)
                            {
                                break;
                            }
                            // Reaching the default list or member structure copies that
                            // structure's values found above and stops.
                            if (bestQualifiedRateStructureArray[k] == HelperFunctions.DefaultListRateStructure)
                            {
                                objProductParams.YourRateStructure = objProductParams.ListRateStructure;
                                objProductParams.YourRateCode = objProductParams.ListRateCode;
                                objProductParams.YourPrice = objProductParams.ListPrice;
                                isRCFound = true;
                                break;
                            }
                            else if (bestQualifiedRateStructureArray[k] == HelperFunctions.DefaultMemberRateStructure)
                            {
                                objProductParams.YourRateStructure = objProductParams.MemberRateStructure;
                                objProductParams.YourRateCode = objProductParams.MemberRateCode;
                                objProductParams.YourPrice = objProductParams.MemberPrice;
                                isRCFound = true;
                                break;
                            }

                            if (iProductRateCodes == null)
                            {
                                iProductRateCodes = HelperFunctions.GetCalculatedComponentProductRateCodes(products[0].ProductId);
                            }

                            // Otherwise that structure's rate code is looked up. One with an
                            // active USD price supplies the values, one without gives its own
                            // structure and code with price 0 and stops, and a structure with no
                            // rate code moves on to the next.
                            TIMSS.API.ProductInfo.IProductRateCode oCompProdRateCode = (TIMSS.API.ProductInfo.IProductRateCode)iProductRateCodes.FindObject("RateStructure", bestQualifiedRateStructureArray[k]);
                            if (oCompProdRateCode != null)
                            {
                                TIMSS.API.ProductInfo.IProductPricingList pricingList = null;
                                pricingList = oCompProdRateCode.PricingList;
                                foreach (TIMSS.API.ProductInfo.IProductPricing pricing in pricingList)
                                {
                                    if (pricing.CurrencyCode.Code == "USD" && pricing.IsActive)
                                    {
                                        objProductParams.YourRateStructure = pricing.RateStructureString;
                                        objProductParams.YourRateCode = pricing.RateCodeString;
                                        objProductParams.YourPrice = pricing.Price;
                                        isRCFound = true;
                                        break;
                                    }
                                }
                                if (!isRCFound)
                                {
                                    objProductParams.YourRateStructure = oCompProdRateCode.RateStructureString;
                                    objProductParams.YourRateCode = oCompProdRateCode.RateCodeString;
                                    objProductParams.YourPrice = 0;
                                    break;
                                }
                            }
                        }
                    }
                    return objProductParams;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and lead to null.
                new LogWriter(LogWriter.Level.Debug, "APIProductDetailInfo result:\n" + ex.Message);
            }
            return null;
        }

        #endregion
    }
}
