/*
 * Wraps calls on AppProvider for the web tier: lookup codes, shopping-cart changes, order
 * creation, payment, countries and states, customer addresses, saved cards and demographics.
 * Lookup methods fetch app codes by a subsystem and type pair and reshape them into dictionaries,
 * AppCode lists or SELECTOPTION lists for drop-downs. Connection_Start passes the physical config
 * path straight to AppProvider.Connection_Start. Cart and order methods mostly forward their
 * arguments and return the provider result unchanged. The address-form builder combines per-field
 * rules from AppProvider with country and state option lists, so one object can drive a form for
 * the chosen country.
 */
using App.BO;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System;
using System.Collections.Generic;
using CreditCardParameters = EVROLIN.Data.CreditCardParameters;

namespace App.BAL
{
    /// <summary>
    /// Business layer class
    /// </summary>
    public class BusinessLayer
    {
        /// <summary>
        /// Start the process when application start
        /// </summary>
        public static void Connection_Start(string physicalConfigPath)
        {
            Shopping.Data.AppProvider.Connection_Start(physicalConfigPath);
        }

        public object GetCreditCardTypes()
        {
            // Returns the raw app-code result for subsystem FAR and type RECEIPT_TYPE, typed as
            // object and not reshaped, unlike the ship-via list below.
            return AppProvider.APIGetAppCodes("FAR", "RECEIPT_TYPE");
        }

        public List<AppCode> GetShipViaCodes()
        {
            // A null result from the provider yields an empty list rather than null, so callers
            // can bind the result without a null check.
            List<AppCode> TempCodes = new List<AppCode>();

            var codes = AppProvider.APIGetAppCodes("ORD", "SHIP_VIA");
            if (codes != null)
            {
                foreach (var item in codes)
                {
                    // Only Code and Description are copied into new AppCode objects.
                    TempCodes.Add(new AppCode { Code = item.Code, Description = item.Description });
                }

            }

            return TempCodes;
        }


        #region Customer Profile

        public static Dictionary<string, string> GetNamePrefixs()
        {
            var lst = new Dictionary<string, string>();
            var codes = AppProvider.APIGetAppCodes("CUS", "NAME_PREFIX");
            // Unlike GetShipViaCodes, there is no null check here: a null code list makes foreach
            // throw, and a repeated Code makes Dictionary.Add throw ArgumentException. The same
            // holds for the ethnicity, gender, suffix and address-type lookups below.
            foreach (var item in codes)
            {
                // Keys are the codes and values their descriptions, so a form posts the code and
                // shows the description.
                lst.Add(item.Code, item.Description);
            }

            return lst;
        }

        public static Dictionary<string, string> GetEthnicities()
        {
            var lst = new Dictionary<string, string>();
            var codes = AppProvider.APIGetAppCodes("CUS", "ETHNICITY");
            foreach (var item in codes)
            {
                lst.Add(item.Code, item.Description);
            }

            return lst;
        }

        public static Dictionary<string, string> GetGenders()
        {
            var lst = new Dictionary<string, string>();
            var codes = AppProvider.APIGetAppCodes("CUS", "GENDER");
            foreach (var item in codes)
            {
                lst.Add(item.Code, item.Description);
            }

            return lst;
        }

        public static Dictionary<string, string> GetNameSuffixs()
        {
            var lst = new Dictionary<string, string>();
            var codes = AppProvider.APIGetAppCodes("CUS", "NAME_SUFFIX");
            foreach (var item in codes)
            {
                lst.Add(item.Code, item.Description);
            }
            return lst;
        }

        public static object GetAddressTypes()
        {
            var lst = new List<SELECTOPTION>();
            var codes = AppProvider.APIGetAppCodes("CUS", "ADDRESS_TYPE");
            foreach (var item in codes)
            {
                // Description becomes the visible TEXT and Code the submitted VALUE; SELECTED is
                // not set, so no address type is preselected.
                lst.Add(new SELECTOPTION { TEXT = item.Description, VALUE = item.Code });
            }
            return lst;
        }
        #endregion

        #region Shopping Cart

        public ShoppingCartOperationResult AddItemToCart(long ProductId,
            long parentProductId,
            string MasterCustomerId,
            string shipMasterId,
            string orderno = null,
            string workflowId = null,
            int qty = 1,
            string shipviacode = "",
            string currencycode = "USD")
        {
            // A new AppProvider is created for each call. With the defaults, the item is added
            // with quantity 1, an empty ship-via code and currency USD.
            return new AppProvider().AddItemToCart(ProductId, parentProductId, MasterCustomerId, shipMasterId, orderno, workflowId, qty, shipviacode, currencycode);
        }

        public ShoppingCartOperationResult UpdateCartItem(long cartId, string shipviacode, int qty = 1)
        {
            // The provider takes quantity before the ship-via code, so the two arguments swap
            // places here.
            return new AppProvider().UpdateShoppingCartItem(cartId, qty, shipviacode);
        }

        /// <summary>
        /// Remove Web cart items
        /// </summary>
        /// <param name="webShoppingCartIds"></param>
        /// <param name="IsRemoveAll"></param>
        public ShoppingCartOperationResult RemoveWebCartItems(List<long> webShoppingCartIds, string MasterCustomerID = "", bool IsRemoveAll = false, bool IsAnnonymousUser = false)
        {
            // A null or empty id list switches to removing the customer's existing cart items,
            // chosen by MasterCustomerID and IsAnnonymousUser; otherwise only the listed cart ids
            // are removed. Example: an empty list takes the first branch, a list holding 42 takes
            // the second.
            if (webShoppingCartIds == null || webShoppingCartIds.Count == 0)
                return new AppProvider().RemoveExistingShoppingCartItemsForCurrentUser(MasterCustomerID, IsAnnonymousUser);

            else
                return new AppProvider().RemoveShoppingCartItems(webShoppingCartIds);
        }

        public TaxAndShippingResult CreateOrderFromShoppingCart(string masterCustomerID,
            int? subCustomerID,
            string anonymousUserID,
            string workflowName,
            string workflowID,
            string segmentQualifier1,
            string segmentQualifier2,
            bool PreviewMode,
            string shipPostalCode,
            string shipCountry)
        {
            return AppProvider.CreateOrderFromShoppingCart(masterCustomerID,
                           subCustomerID,
                           anonymousUserID,
                           workflowName,
                           workflowID,
                           segmentQualifier1,
                           segmentQualifier2,
                           true,
                           shipPostalCode,
                           shipCountry);
        }
        #endregion

        #region Payment

        public bool APIPayOrder(PaymentInput ccInfo)
        {
            // Maps the payment input onto the card parameter object. IsCardSelected is set to
            // true, and UseCreditCardOnFile must hold a value, because reading .Value on a null
            // nullable throws InvalidOperationException.
            var ccParams = new CreditCardParameters
            {
                Cvv2 = ccInfo.Cvv2,
                Name = ccInfo.NameOnCard,
                Number = ccInfo.CreditCardNumber,
                Month = (int)ccInfo.ExpirationMonth,
                Year = (int)ccInfo.ExpirationYear,
                Type = ccInfo.ReceiptType,
                State = ccInfo.BillingAddressState,
                PostalCode = ccInfo.BillingAddressPostalCode,
                CountryCode = ccInfo.BillingAddressCountryCode,
                City = ccInfo.BillingAddressCity,
                Address1 = ccInfo.BillingAddressStreet,
                IsCardSelected = true,
                UseSavedCC = ccInfo.UseCreditCardOnFile.Value
            };
            var res = AppProvider.APIPayOrder(ccParams);
            // Only Status equal to true gives true; any other status gives false, and the rest of
            // the provider result is dropped.
            if (res.Status == true)
                return true;
            else
                return false;
        }

        #endregion

        #region Address & Country
        public List<Country> GetCountries()
        {
            return AppProvider.GetCountries();
        }

        public List<States> GetStates(string country)
        {
            List<States> TempStates = new List<States>();
            var states = AppProvider.GetStates(country);

            // Null or empty state lists give an empty list, not null. Each option's VALUE becomes
            // StateCode and its TEXT StateDescription, tagged with the requested country; for
            // example VALUE "CA" and TEXT "California" for country "US" become one States with
            // those three fields.
            if (states != null && states.Count > 0)
            {
                foreach (var item in states)
                {
                    TempStates.Add(new States { CountryCodeString = country, StateCode = item.VALUE, StateDescription = item.TEXT });
                }
            }

            return TempStates;
        }

        public object CreateCustomerAddress(AddressInput a)
        {
            // Four empty strings fill the provider parameters between the sub-customer id and
            // Address1. SubCustomerId and ShipToFlag go through Convert, which maps null to 0 and
            // false.
            var addressSaveResult = AppProvider.AddNewAddress(a.MasterCustomerId,
                Convert.ToInt32(a.SubCustomerId),
                "",
                "",
                "",
                "",
                a.Address1,
                a.Address2,
                a.City,
                a.State,
                a.CountryCode,
                a.PostalCode,
                Convert.ToBoolean(a.ShipToFlag));

            return addressSaveResult;
        }

        public bool ChangeDefaultAddress(Address a)
        {
            // The address id is passed on as a string, and the same Convert rules apply to the
            // sub-customer id and ShipToFlag.
            return AppProvider.ChangeDefaultAddress(a.MasterCustomerId, Convert.ToInt32(a.SubCustomerId), a.CustomerAddressId.ToString(), Convert.ToBoolean(a.ShipToFlag));
        }
        #endregion

        public bool SaveCreditCardForCustomer(CreditCardInput input)
        {
            // The save result is returned unchanged. The follow-up card fetch runs only on
            // success, uses sub-customer id 0, and its return value is not used.
            var ret = AppProvider.SaveCreditCardForCustomer(input);
            if (ret)
            {
                // if successfully saved, update the cc
                AppProvider.GetCustomerCC(input.MasterCustomerId, 0);
            }
            return ret;
        }

        public static bool SaveCustomerDemographics(Customer customer)
        {
            return AppProvider.SaveCustomerDemographics(customer);
        }

        public static List<Address> GetCustomerAddresses(string masterCustomerId, int subCustomerId)
        {
            // A null provider result gives null, not an empty list, unlike GetStates and
            // GetShipViaCodes.
            var res = AppProvider.GetCustomerAddresses(masterCustomerId, subCustomerId);
            if (res != null)
                return res.AddressList;
            else
                return null;
        }

        public static object GetCustomerAddressStructures(string country)
        {
            AddressStructure info = new AddressStructure();
            var res = AppProvider.GetCustomerAddressStructures(country);
            // Null or empty field rules give null rather than an empty structure, so callers must
            // test for null before binding a form to the result.
            if (res != null && res.Count > 0)
            {
                for (int i = 0; i < res.Count; i++)
                {
                    // Each field row is matched by FieldName ignoring case, so "city" and "CITY"
                    // fill the same slots. A FieldName that matches none leaves info unchanged,
                    // and a repeated FieldName overwrites earlier values. Required fields are
                    // marked with the string "required" and others with an empty string, ready to
                    // drop into markup.
                    if (string.Compare(res[i].FieldName, "ADDRESS_1", true) == 0)
                    {
                        info.ADDRESS1CAPTION = res[i].Caption;
                        info.ADDRESS1MAXLENGTH = res[i].MaxLength; info.ADDRESS1REQUIRED = (res[i].RequiredFlag ? "required" : "");
                    }
                    if (string.Compare(res[i].FieldName, "ADDRESS_2", true) == 0)
                    {
                        info.ADDRESS2CAPTION = res[i].Caption;
                        info.ADDRESS2MAXLENGTH = res[i].MaxLength; info.ADDRESS2REQUIRED = (res[i].RequiredFlag ? "required" : "");
                    }
                    if (string.Compare(res[i].FieldName, "ADDRESS_3", true) == 0)
                    {
                        info.ADDRESS3CAPTION = res[i].Caption;
                        info.ADDRESS3MAXLENGTH = res[i].MaxLength; info.ADDRESS3REQUIRED = (res[i].RequiredFlag ? "required" : "");
                    }
                    if (string.Compare(res[i].FieldName, "ADDRESS_4", true) == 0)
                    {
                        info.ADDRESS4CAPTION = res[i].Caption;
                        info.ADDRESS4MAXLENGTH = res[i].MaxLength; info.ADDRESS4REQUIRED = (res[i].RequiredFlag ? "required" : "");
                    }
                    if (string.Compare(res[i].FieldName, "CITY", true) == 0)
                    {
                        info.CITYCAPTION = res[i].Caption;
                        info.CITYMAXLENGTH = res[i].MaxLength; info.CITYREQUIRED = (res[i].RequiredFlag ? "required" : "");
                    }
                    if (string.Compare(res[i].FieldName, "POSTAL_CODE", true) == 0)
                    {
                        info.POSTALCODECAPTION = res[i].Caption;
                        info.POSTALCODEMAXLENGTH = res[i].MaxLength; info.POSTALCODEREQUIRED = (res[i].RequiredFlag ? "required" : "");
                    }
                    if (string.Compare(res[i].FieldName, "COUNTRY_CODE", true) == 0)
                    {
                        // The country caption is fixed text instead of the row's Caption, and no
                        // max length is set. Options come from BuildCountries with the requested
                        // country marked as selected.
                        info.COUNTRYCAPTION = "Country";
                        info.COUNTRYREQUIRED = (res[i].RequiredFlag ? "required" : "");
                        info.COUNTRYOPTIONS = BusinessLayer.BuildCountries(country);
                    }
                    if (string.Compare(res[i].FieldName, "STATE", true) == 0)
                    {
                        info.STATECAPTION = res[i].Caption;
                        info.STATEMAXLENGTH = res[i].MaxLength; info.STATEREQUIRED = (res[i].RequiredFlag ? "required" : "");
                        // State options are the provider's list for the country as it stands, with
                        // no entry marked selected.
                        info.STATEOPTIONS = BusinessLayer.BuildStates(country);
                    }
                }
                return info;
            }
            else
                return null;
        }

        /// <summary>
        /// Builds country options through a new BusinessLayer's GetCountries. The entry whose code
        /// matches the requested country, ignoring case, gets SELECTED "selected"; for example "us"
        /// marks the entry with code "US". An empty or null country list gives null.
        /// </summary>
        private static List<SELECTOPTION> BuildCountries(string country)
        {
            List<SELECTOPTION> countryOptions = new List<SELECTOPTION>();
            var CountryList = new BusinessLayer().GetCountries();
            if (CountryList != null && CountryList.Count > 0)
            {
                for (int i = 0; i < CountryList.Count; i++)
                {
                    countryOptions.Add(new SELECTOPTION { TEXT = CountryList[i].CountryDescription, VALUE = CountryList[i].CountryCode, SELECTED = (string.Compare(CountryList[i].CountryCode, country, true) == 0 ? "selected" : "") });
                }
                return countryOptions;
            }
            else
                return null;
        }

        private static List<SELECTOPTION> BuildStates(string country)
        {
            // Returns AppProvider's list as it is; GetStates above reshapes the same data into
            // States objects.
            return AppProvider.GetStates(country);
        }

    }
}
