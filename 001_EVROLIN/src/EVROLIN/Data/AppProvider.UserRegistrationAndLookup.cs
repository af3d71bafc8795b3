/*
 * Registers customers, saves addresses, looks customers up by id or by search fields, mails an
 * order confirmation, builds a vCard and reads a customer's answers to an application question.
 * Each data method opens a fresh Customers or ApplicationQuestionAnswers collection for the shared
 * OrgId and OrgUnitId, adds filters or a new record, calls Fill or Save, and copies the outcome
 * into MessageResult, CustomerOutputParameters or SpecialNeedsParameters objects. Both search
 * methods build their criteria through AddFilters, which turns each value into a case- and
 * accent-insensitive LIKE clause, and both cap the rows they copy with the MAXSEARCH app setting.
 * Registration saves the customer first and then runs the SSOProvider calls, so an SSO failure is
 * reported alongside a saved record rather than undoing it. Most methods catch every exception,
 * write it through LogWriter at Debug level and return a failed result or null instead of
 * throwing.
 */
using App.BO;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using TIMSS.API.CustomerInfo;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Creates one individual customer and, when credentials are given, its web login, then
        /// aligns the login with SSO. Outcomes: Status true with mcid and scid once Save succeeds,
        /// with ErrorMessage "SSO" if any SSO step failed; Status false with the joined validation
        /// messages when Save reports issues; Status false with the exception text on any throw;
        /// Status false with GenericMessage when Save fails without issues.
        /// </summary>
        public static MessageResult APIRegisterUser(string email, string username, string password, string prefix, string sufix, string firstname, string middlename, string lastname, string gender, string year, string Company, string addresstype, string country, string address_1, string address_2, string address_3, string address_4, string city, string state, string postal_code, string location, string phone_country, string phone_country_code, string phone_area_code, string phone_number)
        {
            try
            {
                // A fresh, unfilled collection. AddNew makes the new record the only one, at index
                // 0, which is why every later line addresses newCustomerCollection[0].
                ICustomers newCustomerCollection = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                newCustomerCollection.AddNew();

                newCustomerCollection[0].FirstName = firstname;

                if (!string.IsNullOrEmpty(middlename))
                    newCustomerCollection[0].MiddleName = middlename;

                newCustomerCollection[0].LastName = lastname;

                newCustomerCollection[0].NamePrefixString = prefix;
                newCustomerCollection[0].NameSuffixString = sufix;

                // Code fields are set by looking a key up in the field's own List and converting
                // the entry with ToCodeObject. The same pattern sets status, gender, address type,
                // address status, country and communication codes.
                newCustomerCollection[0].CustomerClassCode = newCustomerCollection[0].CustomerClassCode.List["INDIV"].ToCodeObject();

                newCustomerCollection[0].CustomerStatusCode = newCustomerCollection[0].CustomerStatusCode.List["ACTIVE"].ToCodeObject();

                newCustomerCollection[0].RecordType = "I";

                if (!string.IsNullOrEmpty(gender))
                {


                    // The gender argument is used directly as the code-list key, so callers pass a
                    // code rather than a display label.
                    newCustomerCollection[0].GenderCode = newCustomerCollection[0].GenderCode.List[gender].ToCodeObject();
                }

                // The default address is a detail record carrying company, type, status and the
                // ship/bill flags. Its Address property holds the country and street lines filled
                // in next. The BillToFlag set here is what APIGetUserInfoById checks when it picks
                // a billing address.
                ICustomerAddressDetail address = newCustomerCollection[0].CreateDefaultAddress();
                address.CompanyName = Company;

                address.AddressTypeCode = address.AddressTypeCode.List[addresstype].ToCodeObject();
                address.AddressStatusCode = address.AddressStatusCode.List["GOOD"].ToCodeObject();
                address.ShipToFlag = true;
                address.BillToFlag = true;

                ICustomerAddress address1 = address.Address;

                address1.CountryCode = address1.CountryCode.List[country].ToCodeObject();
                address1.Address1 = address_1;

                if (!string.IsNullOrEmpty(address_2))
                    address1.Address2 = address_2;
                if (!string.IsNullOrEmpty(address_3))
                    address1.Address3 = address_3;
                if (!string.IsNullOrEmpty(address_4))
                    address1.Address4 = address_4;
                address1.City = city;
                if (!string.IsNullOrEmpty(state))
                    address1.State = state;
                address1.PostalCode = postal_code;

                //Email Communication

                ICustomerCommunication newEmail = newCustomerCollection[0].Communications.CreateNew();

                // The e-mail row is tied to the new customer's MasterCustomerId with sub id 0. It
                // carries the address in both the formatted and the search field and is always
                // filed under BUSINESS.
                newEmail.MasterCustomerId = newCustomerCollection[0].MasterCustomerId;
                newEmail.SubCustomerId = 0;

                newEmail.CommTypeCode = newEmail.CommTypeCode.List["EMAIL"].ToCodeObject();
                newEmail.CommLocationCode = newEmail.CommLocationCode.List["BUSINESS"].ToCodeObject();
                newEmail.PrimaryFlag = true;
                newEmail.ActiveFlag = true;
                newEmail.FormattedPhoneAddress = email;
                newEmail.SearchPhoneAddress = email;
                newEmail.PublishFlag = true;

                newCustomerCollection[0].Communications.Add(newEmail);

                // Created before the phone check but added to Communications only inside it, so
                // with an empty phone_number the customer is saved with the e-mail row alone.
                ICustomerCommunication newPhone = newCustomerCollection[0].Communications.CreateNew();

                if (!string.IsNullOrEmpty(phone_number))
                {
                    newPhone.CountryCode = phone_country;

                    newPhone.CommTypeCode = newPhone.CommTypeCode.List["PHONE"].ToCodeObject();
                    // Unlike the e-mail row, the phone's location comes from the caller's location
                    // key.
                    newPhone.CommLocationCode = newPhone.CommLocationCode.List[location].ToCodeObject();

                    newPhone.PrimaryFlag = true;
                    newPhone.ActiveFlag = true;

                    newPhone.PhoneNumber = phone_number;
                    newPhone.PhoneAreaCode = phone_area_code;
                    newPhone.PhoneCountryCode = phone_country_code;

                    newPhone.PublishFlag = true;
                    newPhone.MasterCustomerId = newCustomerCollection[0].MasterCustomerId;
                    newPhone.SubCustomerId = 0;
                    newCustomerCollection[0].Communications.Add(newPhone);

                }


                // Both username and password must be non-empty for the web login to be written.
                // With either one missing, the customer is still saved, just without a login.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    //** SSO Web user changes on the Customer.clas object ***
                    newCustomerCollection[0].WebUserID = username;
                    newCustomerCollection[0].WebPassword = password;
                    newCustomerCollection[0].SSOCustomerTokenNeeded = true;
                }

                if (newCustomerCollection.Save())
                {
                    // The SSO steps run only after a successful save. A failing step only clears
                    // ssocreated: the saved customer stays, and Status is still true.
                    bool ssocreated = true;
                    // When the username already exists in SSO, registration, identifier linking
                    // and the username update are all skipped, and only the password update below
                    // runs.
                    if (!SSOProvider.IsUsernameInSSO(username))
                    {
                        bool registered = SSOProvider.SSOCustomerRegister(username, password, email, firstname, lastname);
                        if (!registered)
                        {
                            ssocreated = false;
                        }
                        // Links the SSO account to the ids of the saved customer. It runs even
                        // when SSOCustomerRegister returned false, and so does the username update
                        // after it.
                        bool identifierSet = SSOProvider.TIMSSCustomerIdentifierSet(username, newCustomerCollection[0].MasterCustomerId, newCustomerCollection[0].SubCustomerId);
                        if (!identifierSet)
                            ssocreated = false;
                        bool usernameUpdated = SSOProvider.SSOCustomerUpdateUsername(email, username);
                        if (!usernameUpdated)
                            ssocreated = false;
                    }
                    // The password update runs only while no earlier step has failed. Example:
                    // Save succeeds, the username is new, registration succeeds but
                    // TIMSSCustomerIdentifierSet fails. ssocreated turns false,
                    // SSOCustomerUpdatePassword is skipped, and the caller gets Status true, the
                    // new ids and ErrorMessage "SSO".
                    if (ssocreated)
                    {
                        bool passwordUpdated = SSOProvider.SSOCustomerUpdatePassword(email, password);
                        if (!passwordUpdated)
                            ssocreated = false;
                    }
                    return new MessageResult()
                    {

                        Status = true,
                        mcid = newCustomerCollection[0].MasterCustomerId,
                        scid = newCustomerCollection[0].SubCustomerId,
                        ErrorMessage = !ssocreated ? "SSO" : null
                    };

                }
                // Reached only when Save returned false. Each issue message is followed by
                // Environment.NewLine, so two issues give "first" newline "second" newline; the
                // joined text is logged and returned as ErrorMessage.
                if (newCustomerCollection.ValidationIssues.Count > 0)
                {

                    string errors = string.Empty;

                    for (int i = 0; i <= newCustomerCollection.ValidationIssues.Count - 1; i++)
                    {

                        errors += newCustomerCollection.ValidationIssues[i].Message + Environment.NewLine;

                    }

                    new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + errors);


                    return new MessageResult()
                    {
                        Status = false,
                        ErrorMessage = errors
                    };
                }
            }
            catch (Exception ex)
            {

                // Any throw ends here, whether from a code-list lookup, Save or an SSO call. The
                // result has Status false and the bare exception message, and carries no ids even
                // if the record had already been saved.
                new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + ex.Message);

                return new MessageResult()
                {
                    Status = false,
                    ErrorMessage = ex.Message
                };
            }

            // Reached only when Save returned false and listed no validation issues.
            new LogWriter(LogWriter.Level.Debug, "APIRegisterUser End");

            return new MessageResult()
            {
                Status = false,
                ErrorMessage = GenericMessage
            };
        }

        /// <summary>
        /// Updates one address of an existing customer, or appends one when AddressId is 0 or
        /// negative, then saves the whole customer. Returns Status false without a message when no
        /// customer matches the ids, and Status false with the exception text when anything throws.
        /// </summary>
        public static MessageResult SaveAddress(string MasterCustomerId, int SubCustomerId, long AddressId, string country, string address_1, string address_2, string address_3, string address_4, string city, string state, string postal_code)
        {
            try
            {
                ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");

                // Ids are matched with the two-argument Filter.Add; the sub id is passed as its
                // decimal string.
                customers.Filter.Add("MasterCustomerId", MasterCustomerId);
                customers.Filter.Add("SubCustomerId", SubCustomerId.ToString());
                customers.Fill();

                if (customers != null && customers.Count > 0 && customers[0] != null)
                {
                    int searchindex = -1;
                    // Searches for the address by CustomerAddressId. With duplicate ids the last
                    // match wins; with no match, searchindex stays -1.
                    if (AddressId > 0)
                    {
                        if (customers[0].Addresses != null && customers[0].Addresses.Count > 0)
                        {
                            for (int i = 0; i < customers[0].Addresses.Count; i++)
                            {
                                if (customers[0].Addresses[i].CustomerAddressId == AddressId) searchindex = i;
                            }
                        }
                    }

                    else
                    {
                        // The new row is appended, so its index is Count - 1 right after AddNew.
                        customers[0].Addresses.AddNew();
                        searchindex = customers[0].Addresses.Count - 1;
                    }

                    // As AddUpdateAddress: sent as validated, blank fields written as empty strings.
                    var a = customers[0].Addresses[searchindex];
                    a.IsAddressValidated = true;
                    a.IsAddressValidationAutoRespond = true;
                    a.CountryCode = a.CountryCode.List[country].ToCodeObject();
                    // Address1 is written as given, while the other text fields below turn null
                    // into an empty string.
                    a.Address1 = address_1;
                    a.Address2 = address_2 ?? string.Empty;
                    a.Address3 = address_3 ?? string.Empty;
                    a.Address4 = address_4 ?? string.Empty;
                    a.City = city ?? string.Empty;
                    a.State = state ?? string.Empty;
                    a.PostalCode = postal_code ?? string.Empty;
                    // Drops the address list cached in the session under "CustomerAddresses"
                    // before saving, whatever the save's outcome. This needs an HTTP context: with
                    // none, HttpContext.Current is null and the line throws into the catch.
                    System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                    // Status mirrors the return value of Save; a failed save carries no
                    // ErrorMessage here.
                    return new MessageResult { Status = customers.Save() };
                }

                return new MessageResult { Status = false };
            }
            catch (Exception ex)
            {

                new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + ex.Message);

                return new MessageResult()
                {
                    Status = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Loads one customer by exact master and sub id and flattens it into a
        /// CustomerOutputParameters. Birth year, employer, affiliates, company and billing address
        /// are added from related records. Returns null when no customer matches or when anything
        /// throws.
        /// </summary>
        public static CustomerOutputParameters APIGetUserInfoById(string MasterCustomerId, int SubCustomerId)
        {
            try
            {
                ICustomers oCustomers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                oCustomers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equal, MasterCustomerId);
                oCustomers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equal, SubCustomerId.ToString());

                oCustomers.Fill();

                if (oCustomers != null && oCustomers.Count > 0 && oCustomers[0] != null)
                {
                    CustomerOutputParameters oContainer = new CustomerOutputParameters();
                    oContainer = new CustomerOutputParameters();
                    try
                    {
                        // Reading SSOWebUserID may throw. Any exception makes the primary e-mail
                        // address the user name instead.
                        oContainer.UserName = oCustomers[0].SSOWebUserID;
                    }
                    catch
                    {
                        oContainer.UserName = oCustomers[0].PrimaryEmailAddress;
                    }
                    oContainer.Email = oCustomers[0].PrimaryEmailAddress;
                    oContainer.PrimaryPhone = oCustomers[0].PrimaryPhone;
                    oContainer.MasterCustomerId = oCustomers[0].MasterCustomerId;
                    oContainer.SubCustomerId = oCustomers[0].SubCustomerId;
                    oContainer.CustomerClass = oCustomers[0].CustomerClassCodeString;
                    oContainer.FirstName = oCustomers[0].FirstName;
                    oContainer.LastName = oCustomers[0].LastName;
                    oContainer.LabelName = oCustomers[0].LabelName;
                    // Company starts from ParentCompany. The relationship and address passes below
                    // fill it only while it is still empty, so ParentCompany takes precedence.
                    oContainer.Company = Convert.ToString(oCustomers[0].ParentCompany);
                    oContainer.Title = oCustomers[0].PrimaryJobTitle;
                    oContainer.JobFunction = oCustomers[0].JobFunctionCodeString;
                    oContainer.RecordType = oCustomers[0].RecordType;

                    oContainer.MiddleName = oCustomers[0].MiddleName;

                    oContainer.BirthDate = oCustomers[0].BirthDate;
                    oContainer.Prefix = oCustomers[0].NamePrefix.Description;
                    oContainer.Suffix = oCustomers[0].NameSuffix.Description;
                    oContainer.Race = oCustomers[0].EthnicityCode.Description;
                    oContainer.Gender = oCustomers[0].GenderCode.Description;

                    // Birth year is read from the demographics with code BIRTHYEAR, and only the
                    // first entry's subcode is used.
                    var dems = GetDemographicsByDemographicCode(oCustomers[0].MasterCustomerId, oCustomers[0].SubCustomerId, "BIRTHYEAR");
                    if (dems != null && dems.Count > 0)
                    {
                        oContainer.BirthYear = dems[0].DemographicSubcodeString;
                    }

                    if (oCustomers[0].Relationships != null && oCustomers[0].Relationships.Count > 0)
                    {
                        for (int i = 0; i < oCustomers[0].Relationships.Count; i++)
                        {
                            // Every row with code Employer and type Employment whose related
                            // customer is loaded adds that customer's label name, joined with ";".
                            // Two such rows give "A;B".
                            if (oCustomers[0].Relationships[i] != null && string.Compare(oCustomers[0].Relationships[i].RelationshipCodeString, "Employer", true) == 0 && string.Compare(oCustomers[0].Relationships[i].RelationshipTypeString, "Employment", true) == 0 && oCustomers[0].Relationships[i].RelatedCustomer != null)
                            {
                                if (string.IsNullOrEmpty(oContainer.Affiliate))
                                {
                                    oContainer.Affiliate = oCustomers[0].Relationships[i].RelatedCustomer.LabelName;
                                }
                                else
                                {
                                    oContainer.Affiliate += ";" + oCustomers[0].Relationships[i].RelatedCustomer.LabelName;
                                }
                            }

                            // An Employee/Employment row sets Company and RelatedMasterCustomerId
                            // only when it is flagged as primary employer and is still current. An
                            // EndDate of DateTime.MinValue counts as open-ended; any other EndDate
                            // must lie after now. The first qualifying row wins, because Company
                            // is no longer empty afterwards.
                            if (oCustomers[0].Relationships[i] != null && string.Compare(oCustomers[0].Relationships[i].RelationshipCodeString, "Employee", true) == 0 && string.Compare(oCustomers[0].Relationships[i].RelationshipTypeString, "Employment", true) == 0)
                            {
                                if (oCustomers[0].Relationships[i].PrimaryEmployerFlag)
                                {
                                    if (oCustomers[0].Relationships[i].EndDate == DateTime.MinValue || oCustomers[0].Relationships[i].EndDate > System.DateTime.Now)
                                    {
                                        if (string.IsNullOrEmpty(oContainer.Company))
                                        {
                                            oContainer.Company = oCustomers[0].Relationships[i].RelatedName;
                                            oContainer.RelatedMasterCustomerId = oCustomers[0].Relationships[i].RelatedMasterCustomerId;
                                        }

                                    }
                                }

                            }
                        }
                    }
                    oContainer.PrimaryPhone = oCustomers[0].PrimaryPhone;

                    if (oCustomers[0].PrimaryAddress != null)
                        oContainer.PrimaryAddressId = oCustomers[0].PrimaryAddress.CustomerAddressId;

                    if (oCustomers[0].Addresses != null && oCustomers[0].Addresses.Count > 0)
                    {
                        for (int i = 0; i < oCustomers[0].Addresses.Count; i++)
                        {
                            // Every address whose first detail is bill-to overwrites the billing
                            // fields, so the last bill-to address in the list wins. Only this pass
                            // fills the formatted BillingAddress.
                            if (oCustomers[0].Addresses[i].Details != null && oCustomers[0].Addresses[i].Details[0] != null && oCustomers[0].Addresses[i].Details[0].BillToFlag)
                            {
                                oContainer.BillingAddress = oCustomers[0].Addresses[i].FormattedAddress;
                                oContainer.BillingAddress1 = oCustomers[0].Addresses[i].Address1;
                                oContainer.BillingAddress2 = oCustomers[0].Addresses[i].Address2;
                                oContainer.BillingCity = oCustomers[0].Addresses[i].City;
                                oContainer.BillingState = oCustomers[0].Addresses[i].State;
                                oContainer.BillingPostalcode = oCustomers[0].Addresses[i].PostalCode;
                                oContainer.BillingCountryCode = oCustomers[0].Addresses[i].CountryCodeString;
                            }
                        }
                        // With no bill-to address found, the address whose first detail has
                        // PrioritySeq 0 is used instead, again with the last match winning. This
                        // pass leaves the formatted BillingAddress unset.
                        if (string.IsNullOrEmpty(oContainer.BillingAddress1))
                        {
                            for (int i = 0; i < oCustomers[0].Addresses.Count; i++)
                            {
                                if (oCustomers[0].Addresses[i].Details != null && oCustomers[0].Addresses[i].Details[0] != null && oCustomers[0].Addresses[i].Details[0].PrioritySeq == 0)
                                {
                                    oContainer.BillingAddress1 = oCustomers[0].Addresses[i].Address1;
                                    oContainer.BillingAddress2 = oCustomers[0].Addresses[i].Address2;
                                    oContainer.BillingCity = oCustomers[0].Addresses[i].City;
                                    oContainer.BillingState = oCustomers[0].Addresses[i].State;
                                    oContainer.BillingPostalcode = oCustomers[0].Addresses[i].PostalCode;
                                    oContainer.BillingCountryCode = oCustomers[0].Addresses[i].CountryCodeString;
                                }
                            }
                        }

                        // Final fallback for Company: the company name on the detail with
                        // PrioritySeq 0.
                        if (string.IsNullOrEmpty(oContainer.Company))
                        {
                            for (int i = 0; i < oCustomers[0].Addresses.Count; i++)
                            {
                                if (oCustomers[0].Addresses[i].Details != null && oCustomers[0].Addresses[i].Details[0] != null && oCustomers[0].Addresses[i].Details[0].PrioritySeq == 0)
                                {
                                    oContainer.Company = oCustomers[0].Addresses[i].Details[0].CompanyName;
                                }
                            }
                        }
                    }


                    return oContainer;
                }
            }
            catch (Exception ex)
            {

                // Message, inner message and stack trace are logged as separate Debug entries; the
                // caller only sees null.
                new LogWriter(LogWriter.Level.Debug, "APIGetUserInfo result:\n" + ex.Message);

                if (ex.InnerException != null)
                {
                    new LogWriter(LogWriter.Level.Debug, "APIGetUserInfo result:\n" + ex.InnerException.Message);
                }

                if (ex.StackTrace != null)
                {
                    new LogWriter(LogWriter.Level.Debug, "APIGetUserInfo result:\n" + ex.StackTrace.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a raw SQL fragment matching field with LIKE under the Latin1_general_CI_AI
        /// collation, so case and accents are ignored. Value is wrapped in % on both sides unless
        /// it already ends with % and does not start with it: "abc" becomes "%abc%", "abc%" stays a
        /// prefix match, and "%abc" becomes "%%abc%". Single quotes are doubled so they stay inside
        /// the SQL string literal. field is inserted as written, and a null Value throws on
        /// StartsWith.
        /// </summary>
        private static void AddFilters(ICustomers oCustomers, string field, string Value)
        {
            bool startsWithWildcard = Value.StartsWith("%");
            bool endsWithWildcard = Value.EndsWith("%");
            if (startsWithWildcard || !endsWithWildcard)
            {
                Value = "%" + Value + "%";
            }

            oCustomers.Filter.Add(new TIMSS.API.Core.FilterItem(" (" + field + " like '" + Value.Replace("'", "''") + "' COLLATE Latin1_general_CI_AI) "));
        }
        /// <summary>
        /// Searches customers of any class by the given fields, all added to the same collection
        /// filter. Returns up to MAXSEARCH summaries in the order Fill produced them, or null when
        /// nothing matches or anything throws. Unlike APIGetUserInfo, it gives no sign that results
        /// were cut off.
        /// </summary>
        public static CustomerOutputParameters[] APIGetUserInformation(string Email, string FirstName, string LastName, string PrimaryPhone)
        {
            try
            {
                ICustomers oCustomers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");

                if (!string.IsNullOrEmpty(Email))
                {
                    AddFilters(oCustomers, "PRIMARY_EMAIL_ADDRESS", Email);
                }
                // With both names present, a single SEARCH_NAME filter on "last;first" is used,
                // which AddFilters turns into "%last;first%". The separate FIRST_NAME and
                // LAST_NAME filters apply only when one of the names is missing.
                if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
                {
                    AddFilters(oCustomers, "SEARCH_NAME", LastName + ";" + FirstName);
                }
                else
                {
                    if (!string.IsNullOrEmpty(FirstName))
                    {
                        AddFilters(oCustomers, "FIRST_NAME", FirstName);
                    }
                    if (!string.IsNullOrEmpty(LastName))
                    {
                        AddFilters(oCustomers, "LAST_NAME", LastName);
                    }
                }
                if (!string.IsNullOrEmpty(PrimaryPhone))
                {
                    AddFilters(oCustomers, "PRIMARY_PHONE", PrimaryPhone);
                }

                oCustomers.Fill();

                if (oCustomers != null && oCustomers.Count > 0 && oCustomers[0] != null)
                {
                    int resultnumber = 0;
                    // A missing, non-numeric or below-1 MAXSEARCH leaves TryParse at 0 or less, so
                    // the cap becomes 1. The cap then shrinks to the number found. Example:
                    // MAXSEARCH 25 with 40 matches returns the first 25; with 3 matches it returns
                    // 3.
                    Int32.TryParse(Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["MAXSEARCH"]), out resultnumber);
                    if (resultnumber < 1)
                        resultnumber = 1;



                    if (oCustomers.Count < resultnumber)
                        resultnumber = oCustomers.Count;
                    if (resultnumber > 0)
                    {

                        CustomerOutputParameters[] userinfo = new CustomerOutputParameters[resultnumber];

                        for (int i = 0; i < resultnumber; i++)
                        {
                            userinfo[i] = new CustomerOutputParameters();
                            userinfo[i].Email = oCustomers[i].PrimaryEmailAddress;
                            userinfo[i].PrimaryPhone = oCustomers[i].PrimaryPhone;
                            userinfo[i].MasterCustomerId = oCustomers[i].MasterCustomerId;
                            userinfo[i].SubCustomerId = oCustomers[i].SubCustomerId;
                            userinfo[i].FirstName = oCustomers[i].FirstName;
                            userinfo[i].LastName = oCustomers[i].LastName;
                            userinfo[i].LabelName = oCustomers[i].LabelName;
                            userinfo[i].Company = Convert.ToString(oCustomers[i].ParentCompany);
                            // When ParentCompany is empty, the company name on the primary address
                            // is used if that address exists.
                            if (string.IsNullOrEmpty(userinfo[i].Company) && oCustomers[i].PrimaryAddress != null)
                            {
                                userinfo[i].Company = oCustomers[i].PrimaryAddress.CompanyName;
                            }
                            userinfo[i].Title = oCustomers[i].PrimaryJobTitle;
                            // isActive compares the status code with ACTIVE, ignoring case.
                            userinfo[i].isActive = string.Compare(oCustomers[i].CustomerStatusCodeString, "ACTIVE", true) == 0;
                        }

                        return userinfo;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIGetUserInfo result:\n" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Runs the same search as APIGetUserInformation, restricted to customer classes INDIV and
        /// STAFF and filling more fields per summary. It always returns a result object. userinfos
        /// stays unset when nothing matches, and Message holds either the truncation notice or "An
        /// error occured. " plus the exception text.
        /// </summary>
        public static APIGetUserInfoResult APIGetUserInfo(string Email, string FirstName, string LastName, string PrimaryPhone)
        {
            APIGetUserInfoResult result = new APIGetUserInfoResult();
            try
            {
                ICustomers oCustomers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                // Raw filter fragment added before the search fields, so every query is limited to
                // these two classes.
                oCustomers.Filter.Add(new TIMSS.API.Core.FilterItem("CUSTOMER_CLASS_CODE IN ('INDIV', 'STAFF')"));

                if (!string.IsNullOrEmpty(Email))
                {
                    AddFilters(oCustomers, "PRIMARY_EMAIL_ADDRESS", Email);
                }
                if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
                {
                    AddFilters(oCustomers, "SEARCH_NAME", LastName + ";" + FirstName);
                }
                else
                {
                    if (!string.IsNullOrEmpty(FirstName))
                    {
                        AddFilters(oCustomers, "FIRST_NAME", FirstName);
                    }
                    if (!string.IsNullOrEmpty(LastName))
                    {
                        AddFilters(oCustomers, "LAST_NAME", LastName);
                    }
                }
                if (!string.IsNullOrEmpty(PrimaryPhone))
                {
                    AddFilters(oCustomers, "PRIMARY_PHONE", PrimaryPhone);
                }

                oCustomers.Fill();

                if (oCustomers != null && oCustomers.Count > 0 && oCustomers[0] != null)
                {
                    int resultnumber = 0;
                    Int32.TryParse(Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["MAXSEARCH"]), out resultnumber);
                    if (resultnumber < 1)
                        resultnumber = 1;



                    // A match count equal to the cap is not treated as truncation; only a higher
                    // count sets the notice, and then just the first N rows are copied. Example:
                    // MAXSEARCH 10 with 12 matches gives 10 entries and "More than 10 users
                    // found". Exactly 10 matches gives 10 entries and no message.
                    if (oCustomers.Count <= resultnumber)
                        resultnumber = oCustomers.Count;
                    else
                        result.Message = "More than " + resultnumber.ToString() + " users found";
                    if (resultnumber > 0)
                    {

                        CustomerOutputParameters[] userinfo = new CustomerOutputParameters[resultnumber];

                        for (int i = 0; i < resultnumber; i++)
                        {
                            userinfo[i] = new CustomerOutputParameters();
                            userinfo[i].Email = oCustomers[i].PrimaryEmailAddress;
                            // Without a primary e-mail address, the FormattedPhoneAddress of each
                            // primary EMAIL communication is appended in turn, with no separator
                            // between them.
                            if (string.IsNullOrEmpty(userinfo[i].Email))
                            {

                                if (oCustomers[i].Communications != null && oCustomers[i].Communications.Count > 0)
                                {
                                    for (int com = 0; com < oCustomers[i].Communications.Count; com++)
                                    {
                                        if (oCustomers[i].Communications[com] != null && string.Compare(oCustomers[i].Communications[com].CommTypeCodeString, "EMAIL", true) == 0 && oCustomers[i].Communications[com].PrimaryFlag)
                                        {
                                            userinfo[i].Email += oCustomers[i].Communications[com].FormattedPhoneAddress;
                                        }
                                    }
                                }
                            }
                            userinfo[i].PrimaryPhone = oCustomers[i].PrimaryPhone;
                            if (string.IsNullOrEmpty(userinfo[i].PrimaryPhone))
                            {

                                if (oCustomers[i].Communications != null && oCustomers[i].Communications.Count > 0)
                                {
                                    for (int com = 0; com < oCustomers[i].Communications.Count; com++)
                                    {
                                        if (oCustomers[i].Communications[com] != null && string.Compare(oCustomers[i].Communications[com].CommTypeCodeString, "PHONE", true) == 0 && oCustomers[i].Communications[com].PrimaryFlag)
                                        {
                                            userinfo[i].PrimaryPhone += oCustomers[i].Communications[com].FormattedPhoneAddress;
                                        }
                                    }
                                }
                            }
                            userinfo[i].MasterCustomerId = oCustomers[i].MasterCustomerId;
                            userinfo[i].SubCustomerId = oCustomers[i].SubCustomerId;
                            userinfo[i].FirstName = oCustomers[i].FirstName;
                            userinfo[i].LastName = oCustomers[i].LastName;
                            userinfo[i].LabelName = oCustomers[i].LabelName;
                            userinfo[i].Company = Convert.ToString(oCustomers[i].ParentCompany);
                            if (string.IsNullOrEmpty(userinfo[i].Company) && oCustomers[i].PrimaryAddress != null)
                            {
                                userinfo[i].Company = oCustomers[i].PrimaryAddress.CompanyName;
                            }
                            userinfo[i].Title = oCustomers[i].PrimaryJobTitle;
                            // CUSTOMERCLASS holds the class code's description, not the code
                            // itself.
                            userinfo[i].CUSTOMERCLASS = oCustomers[i].CustomerClassCode.Description;
                            userinfo[i].isActive = string.Compare(oCustomers[i].CustomerStatusCodeString, "ACTIVE", true) == 0;
                            userinfo[i].PrimaryPhone = oCustomers[i].PrimaryPhone;

                            if (oCustomers[i].Relationships != null && oCustomers[i].Relationships.Count > 0)
                            {
                                for (int e = 0; e < oCustomers[i].Relationships.Count; e++)
                                {
                                    // Affiliates here come from Employee rows whose reciprocal
                                    // code is Employer. This is a different test from
                                    // APIGetUserInfoById, which uses Employer rows of type
                                    // Employment. Names are joined with ";".
                                    if (oCustomers[i].Relationships[e] != null && string.Compare(oCustomers[i].Relationships[e].RelationshipCodeString, "Employee", true) == 0 && string.Compare(oCustomers[i].Relationships[e].ReciprocalCodeString, "Employer", true) == 0 && oCustomers[i].Relationships[e].RelatedCustomer != null)
                                    {
                                        if (string.IsNullOrEmpty(userinfo[i].Affiliate))
                                        {
                                            userinfo[i].Affiliate = oCustomers[i].Relationships[e].RelatedCustomer.LabelName;
                                        }
                                        else
                                        {
                                            userinfo[i].Affiliate += ";" + oCustomers[i].Relationships[e].RelatedCustomer.LabelName;
                                        }
                                    }
                                }
                            }

                            // The billing address comes from the bill-to customer's primary
                            // address, and only when its formatted text is non-empty.
                            if (oCustomers[i].BillToCustomer != null && oCustomers[i].BillToCustomer.PrimaryAddress != null && oCustomers[i].BillToCustomer.PrimaryAddress.Address != null && !string.IsNullOrEmpty(oCustomers[i].BillToCustomer.PrimaryAddress.Address.FormattedAddress))
                            {
                                if (string.IsNullOrEmpty(userinfo[i].BillingAddress))
                                {
                                    userinfo[i].BillingAddress = oCustomers[i].BillToCustomer.PrimaryAddress.Address.FormattedAddress;
                                }
                                else
                                {
                                    userinfo[i].BillingAddress += ";" + oCustomers[i].BillToCustomer.PrimaryAddress.Address.FormattedAddress;
                                }
                            }

                        }

                        // Assigned only after all capped rows are copied; an exception during
                        // copying leaves userinfos unset and sets Message instead.
                        result.userinfos = userinfo;
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIGetUserInfo result:\n" + ex.Message);
                result.Message = "An error occured. " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Mails the order's confirmation to the address with the site's mail settings
        /// (system.net/mailSettings/smtp: the sender, and the server or a pickup folder; a relative
        /// pickup folder is taken under the application's base folder and created when missing).
        /// </summary>
        public static MessageResult Send(string OrderNumber, string Email)
        {
            try
            {
                // Both values are required; without either, nothing is sent and the last line
                // returns the explanatory failure.
                if (!string.IsNullOrEmpty(OrderNumber) && !string.IsNullOrEmpty(Email))
                {
                    // The parameterless SmtpClient already takes its settings from this same
                    // configuration section. The section is read here only to handle the
                    // pickup-folder delivery method.
                    System.Net.Configuration.SmtpSection settings = (System.Net.Configuration.SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    using (System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient())
                    using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
                    {
                        // A malformed address makes To.Add throw a FormatException, which the
                        // catch returns as Status false with that message.
                        mail.To.Add(Email);
                        mail.Subject = "Order confirmation " + OrderNumber;
                        mail.Body = "Thank you for your registration. Your order number is " + OrderNumber + ".";
                        if (settings.DeliveryMethod == System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory)
                        {
                            smtp.DeliveryMethod = settings.DeliveryMethod;
                            // An absolute configured folder is used unchanged, because
                            // Path.Combine returns a rooted second argument as it is.
                            Directory.CreateDirectory(smtp.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.SpecifiedPickupDirectory.PickupDirectoryLocation));
                        }
                        smtp.Send(mail);
                    }
                    // Success means only that Send returned without throwing; with a pickup
                    // folder, that means the message file was written.
                    return new MessageResult() { Status = true };
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "Send result:\n" + ex.Message);
                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }
            return new MessageResult() { Status = false, ErrorMessage = "An order number and an e-mail address are needed." };
        }

        /// <summary>
        /// Builds vCard 3.0 text from the customer's first name, last name and title and returns
        /// its bytes. Each property goes on its own line in a fixed order, including VCardC fields
        /// never set here (nickname, phones, e-mails, URL, IM, addresses), which contribute
        /// whatever VCardC holds for them. There is no exception handling, so a null oCustomer
        /// throws to the caller.
        /// </summary>
        public static byte[] APIGetVCard(CustomerOutputParameters oCustomer)
        {
            VCardC vcard = new VCardC();
            vcard.last_name = oCustomer.LastName;
            vcard.first_name = oCustomer.FirstName;
            // The display name is "first last" with one space; FN below repeats it.
            vcard.display_name = vcard.first_name + " " + vcard.last_name;

            vcard.beginTag = "BEGIN:VCARD ";
            vcard.version = "VERSION:3.0 ";
            vcard.vclass = "CLASS:PUBLIC ";
            vcard.prodid = "PRODID:-//class_vcard from vcardmaker.example//NONSGML Version 1//EN ";
            // REV uses the server's local time, formatted by the current culture.
            vcard.revision_date = "REV:" + DateTime.Now.ToString() + " ";
            vcard.FN = "FN:" + vcard.display_name + "  ";
            // N lists family name, given name, additional name, prefix and suffix separated by
            // ";". The last three come from VCardC unchanged, giving "N:Last;First;;;" when they
            // are null or empty.
            vcard.N = "N:" + vcard.last_name + ";" + vcard.first_name + ";" + vcard.additional_name + ";" + vcard.name_prefix + ";" + vcard.name_suffix + " ";
            vcard.jobtitle = "TITLE:" + oCustomer.Title;
            vcard.role = "ROLE:role ";
            vcard.note = "NOTE:note ";
            vcard.tz = "TZ:-0500 ";
            vcard.endTag = "END:VCARD ";

            MemoryStream ms = new MemoryStream();
            // A StreamWriter on a stream encodes UTF-8 without a byte-order mark. AutoFlush pushes
            // each line into the MemoryStream as soon as it is written.
            StreamWriter outS = new StreamWriter(ms);
            outS.AutoFlush = true;


            outS.WriteLine(vcard.beginTag);
            outS.WriteLine(vcard.version);
            outS.WriteLine(vcard.vclass);
            outS.WriteLine(vcard.prodid);
            outS.WriteLine(vcard.revision_date);
            outS.WriteLine(vcard.FN);
            outS.WriteLine(vcard.N);
            outS.WriteLine(vcard.nickname);
            outS.WriteLine(vcard.jobtitle);
            outS.WriteLine(vcard.business_tel);
            outS.WriteLine(vcard.business2_tel);
            outS.WriteLine(vcard.businessfax_tel);
            outS.WriteLine(vcard.home_tel);
            outS.WriteLine(vcard.home2_tel);
            outS.WriteLine(vcard.homefax_tel);
            outS.WriteLine(vcard.other_tel);
            outS.WriteLine(vcard.otherfax_tel);
            outS.WriteLine(vcard.mobile_tel);
            outS.WriteLine(vcard.pager_tel);
            outS.WriteLine(vcard.email);
            outS.WriteLine(vcard.email2);
            outS.WriteLine(vcard.email3);
            outS.WriteLine(vcard.url);
            outS.WriteLine(vcard.IM);
            outS.WriteLine(vcard.home_address);
            outS.WriteLine(vcard.work_address);
            outS.WriteLine(vcard.other_address);
            outS.WriteLine(vcard.role);
            outS.WriteLine(vcard.note);
            outS.WriteLine(vcard.tz);
            outS.WriteLine(vcard.endTag);
            // Closing the writer also closes the MemoryStream, but ToArray still returns the
            // written bytes after close.
            outS.Close();
            return ms.ToArray();

        }

        /// <summary>
        /// Reads a customer's answers to one application question, optionally for one product. Each
        /// answer maps to a SpecialNeedsParameters: question code as need type, answer subcode as
        /// need code, answer text as comments. Returns null rather than an empty list, both when
        /// there are no answers and when anything throws.
        /// </summary>
        public static List<SpecialNeedsParameters> APIGetCustomerSpecialNeeds(string mcid, int? scid, string QuestionId, string ProductId = null)
        {
            try
            {
                TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswers = (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ApplicationInfo, "ApplicationQuestionAnswers");
                oAppQuestionAnswers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equal, mcid);
                // A null scid becomes an empty string here, since Nullable<int>.ToString returns
                // "" when it has no value.
                oAppQuestionAnswers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equal, scid.ToString());
                oAppQuestionAnswers.Filter.Add("ApplicationQuestionId", TIMSS.Enumerations.QueryOperatorEnum.Equal, QuestionId);
                // The product filter is added only for a non-blank ProductId; without it, answers
                // for every product are returned.
                if (!string.IsNullOrWhiteSpace(ProductId))
                    oAppQuestionAnswers.Filter.Add("ProductId", TIMSS.Enumerations.QueryOperatorEnum.Equal, ProductId);

                oAppQuestionAnswers.Fill();

                if (oAppQuestionAnswers != null && oAppQuestionAnswers.Count > 0)
                {

                    List<SpecialNeedsParameters> Result = new List<SpecialNeedsParameters>();
                    for (int i = 0; i <= oAppQuestionAnswers.Count - 1; i++)
                    {

                        Result.Add(new SpecialNeedsParameters()
                        {
                            MasterCustomerIdString = oAppQuestionAnswers[i].MasterCustomerId,
                            SubCustomerId = oAppQuestionAnswers[i].SubCustomerId,
                            NeedTypeCodeString = oAppQuestionAnswers[i].ApplicationQuestionCode,
                            NeedCodeString = oAppQuestionAnswers[i].AnswerSubcode,
                            Comments = oAppQuestionAnswers[i].AnswerText

                        });
                    }

                    return Result;
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIGetCustomerSpecialNeeds result:\n" + ex.Message);
            }
            return null;
        }
    }
}
