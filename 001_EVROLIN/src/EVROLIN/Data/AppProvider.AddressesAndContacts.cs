/*
 * Reads and changes one member's addresses, emergency contacts, committee positions and
 * communication records through the TIMSS business-object collections. Each method builds a
 * Customers or CustomerCommunications collection for OrgId and OrgUnitId, filters it by
 * MasterCustomerId and SubCustomerId (both passed as strings), calls Fill, and then works only on
 * the first row. The write methods change that row's child collections and call Save on the whole
 * collection. When Save reports validation issues, any issue whose key names the bill-to/ship-to
 * marking gets an override response and Save is tried again, while any other issue ends the call
 * as a failure. Address edits also clear the "CustomerAddresses" session entry, and every method
 * catches all exceptions and returns false, an error result or an empty object instead.
 */
using Shopping.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using TIMSS;
using TIMSS.API.Core.Validation;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using TIMSS.Enumerations;
using TIMSS.API.CommitteeInfo;
using System.Web.UI;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Customer address

        /// <summary>
        /// Appends one new address to the member and saves it. The result is true only when a Save
        /// succeeds. It is false when no member matches, when a validation issue cannot be
        /// overridden, or when anything throws. First and last name are overwritten only by
        /// non-empty values, so passing empty strings keeps the stored names.
        /// </summary>
        public static bool AddNewAddress(string MasterCustomerId, int SubCustomerId, string firstname, string lastname, string addressType, string address_1,
            string address_2, string city, string state, string country, string postal_code, bool isShipping = true)
        {   
            try
            {
                // Only customer[0] is used below, so if the filter returns several rows, the rest
                // are ignored.
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();

                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    if (!string.IsNullOrEmpty(firstname))
                        customer[0].FirstName = firstname;
                    if (!string.IsNullOrEmpty(lastname))
                        customer[0].LastName = lastname;

                    var cadr = customer[0].Addresses;
                    // The new detail row is only filled in below. Nothing else adds it to the
                    // member before Save is called.
                    var v = customer[0].CreateDefaultAddress();

                    // addressType must be a key of the address-type code list. The status is
                    // always set to the code keyed "GOOD", whatever the address held before.
                    v.AddressTypeCode = v.AddressTypeCode.List[addressType].ToCodeObject();
                    v.AddressStatusCode = v.AddressStatusCode.List["GOOD"].ToCodeObject();
                    v.LabelName = customer[0].LabelName;

                    // When the Addresses collection is empty at this point, the address is marked
                    // as both ship-to and bill-to. Otherwise only one flag is set, chosen by
                    // isShipping; for example, isShipping false sets BillToFlag alone and leaves
                    // ShipToFlag untouched.
                    if (customer[0].Addresses.Count == 0)
                    {
                        v.ShipToFlag = true; v.BillToFlag = true;
                    }
                    else
                    {
                        if (isShipping)
                            v.ShipToFlag = true;
                        else
                            v.BillToFlag = true;
                    }

                    // Address1, City, State and PostalCode are assigned as given, even when empty,
                    // while Address2 is set only for a non-empty value. The country must be a key
                    // of the country code list.
                    var a = v.Address;
                    a.Address1 = address_1;
                    if (!string.IsNullOrEmpty(address_2))
                        a.Address2 = address_2;
                    a.City = city;
                    a.State = state;
                    a.CountryCode = a.CountryCode.List[country].ToCodeObject();
                    a.PostalCode = postal_code;

                    // Validity is checked on the new detail row only. A valid row returns Save's
                    // result directly, without clearing or reloading the session address list.
                    if (v.IsValid())
                    {
                        return customer.Save();
                    }
                    else if (customer.ValidationIssues.Count > 0)
                    {
                        // For an invalid row, every issue on the collection is visited. An issue
                        // whose key contains MarkAddressAsBillToORShipToIssue gets the
                        // OverrideIssue response, so a later Save accepts it. Every other issue
                        // adds its message plus a newline. For example, one bill-to issue and one
                        // other issue give one override and a one-line message, so the call
                        // returns false.
                        string finalMsg = string.Empty;
                        for (int issueCount = 0; issueCount < customer.ValidationIssues.Count; issueCount++)
                        {
                            if (customer.ValidationIssues[issueCount].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                            {
                                IssueResponse response1 = new IssueResponse(StandardResponseEnum.OverrideIssue);
                                customer.ValidationIssues[issueCount].Responses.SelectedResponse = response1;
                            }
                            else
                            {
                                finalMsg = finalMsg + customer.ValidationIssues[issueCount].Message + Environment.NewLine;
                            }
                        }

                        // A non-empty message means at least one issue could not be overridden, so
                        // nothing is saved.
                        if (finalMsg.Length > 0)
                        {
                            return false;
                        }
                        else
                        {
                            // Only overridden issues are left, so Save is tried again. After that,
                            // the cached address list is cleared and
                            // Shopping.Data.AppProvider.GetCustomerAddresses is called for the
                            // same member, and the retry's result is returned whether it succeeded
                            // or not.
                            bool isSave = customer.Save();
                            System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                            Shopping.Data.AppProvider.GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                            return isSave;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
                // Any exception, whether from the fill, a code-list lookup or Save, is dropped and
                // reported as false.
                return false;
            }
            // Reached when no member matches, or when the row is invalid but the collection lists
            // no validation issues.
            return false;
        }

        /// <summary>
        /// Creates an address when AddressId is 0 or less; otherwise it edits the address whose
        /// CustomerAddressId equals AddressId, then saves. Unlike AddNewAddress, it returns a
        /// MessageResult carrying the validation messages or exception text. Apart from a member's
        /// first address, it copies both the ship-to and bill-to flags from the arguments. Empty
        /// optional fields are blanked rather than left unchanged.
        /// </summary>
        public static MessageResult AddUpdateAddress(long AddressId, string MasterCustomerId, int SubCustomerId, string firstname, string lastname, string addressType, string address_1,
            string address_2, string address_3, string address_4, string city, string state, string country, string postal_code,
            bool isShipping, bool isBilling, bool includeweb, string Companyname, bool Primary, string LabelName)
        {
            try
            {
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();

                // A positive AddressId must match one of the member's addresses. If none matches,
                // v stays null, the assignments below throw, and the catch returns the exception
                // message.
                ICustomerAddressDetail v = null;
                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    if (!string.IsNullOrEmpty(firstname))
                        customer[0].FirstName = firstname;
                    if (!string.IsNullOrEmpty(lastname))
                        customer[0].LastName = lastname;

                    var cadr = customer[0].Addresses;
                    if (cadr != null && cadr.Count > 0)
                    {
                        // One pass finds the target address and, when Primary is set, also gives
                        // the first detail of every existing address PrioritySeq 1. The chosen
                        // address is set to 0 further down, so it ends with 0 and every other
                        // address with 1. Only Details[0] of each address is read or changed.
                        for (int itt = 0; itt < cadr.Count; itt++)
                        {
                            if (cadr[itt].CustomerAddressId == AddressId)
                                v = cadr[itt].Details[0];

                            if (Primary) customer[0].Addresses[itt].Details[0].PrioritySeq = 1;
                        }
                    }
                    // For a non-positive AddressId, a new detail row replaces whatever the loop
                    // may have picked, so new addresses never overwrite an existing one.
                    if (AddressId <= 0)
                        v = customer[0].CreateDefaultAddress();

                    v.AddressTypeCode = v.AddressTypeCode.List[addressType].ToCodeObject();
                    v.AddressStatusCode = v.AddressStatusCode.List["GOOD"].ToCodeObject();
                    // An empty or null LabelName falls back to the member's own label name.
                    if (!string.IsNullOrEmpty(LabelName))
                    {
                        v.LabelName = LabelName;
                    }
                    else
                    {
                        v.LabelName = customer[0].LabelName;
                    }

                    // The empty-collection rule matches AddNewAddress. Otherwise both flags are
                    // copied as passed, so isShipping and isBilling both false clear both flags on
                    // the edited address.
                    if (customer[0].Addresses.Count == 0)
                    {
                        v.ShipToFlag = true; v.BillToFlag = true;
                    }
                    else
                    {
                        v.ShipToFlag = isShipping;
                        v.BillToFlag = isBilling;
                    }

                    // includeweb is stored on the detail row as WebMobileDirectory; it is not
                    // stored on the address.
                    v.WebMobileDirectory = includeweb;

                    var a = v.Address;
                    v.Address.IsAddressValidated = true;
                    v.Address.IsAddressValidationAutoRespond = true;
                    a.CountryCode = a.CountryCode.List[country].ToCodeObject();

                    // Each optional field turns null or empty into an empty string, so an edit
                    // with an empty value clears the stored field instead of keeping it. Address1
                    // alone is copied exactly as given.
                    v.CompanyName = !string.IsNullOrEmpty(Companyname) ? Companyname : string.Empty;
                    a.Address1 = address_1;
                    a.Address2 = !string.IsNullOrEmpty(address_2) ? address_2 : string.Empty;
                    a.Address3 = !string.IsNullOrEmpty(address_3) ? address_3 : string.Empty;
                    a.Address4 = !string.IsNullOrEmpty(address_4) ? address_4 : string.Empty;
                    a.City = !string.IsNullOrEmpty(city) ? city : string.Empty;
                    a.State = !string.IsNullOrEmpty(state) ? state : string.Empty;
                    a.PostalCode = !string.IsNullOrEmpty(postal_code) ? postal_code : string.Empty;

                    // Primary gives this address priority 0 after the loop gave every existing
                    // address 1. Without Primary, all existing priorities are left as they were.
                    if (Primary) v.PrioritySeq = 0;

                    // The session's cached address list is cleared before the save, so it is
                    // dropped even when the save fails.
                    System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                    // A successful first Save returns success at once, without reloading the
                    // address list.
                    if (customer.Save())
                        return new MessageResult { Status = true };
                    else if (customer.ValidationIssues.Count > 0)
                    {
                        // This uses the same override-and-retry rule as AddNewAddress. Here,
                        // though, the messages that cannot be overridden go back to the caller in
                        // ErrorMessage, one per line.
                        string finalMsg = string.Empty;
                        for (int issueCount = 0; issueCount < customer.ValidationIssues.Count; issueCount++)
                        {
                            if (customer.ValidationIssues[issueCount].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                            {
                                IssueResponse response1 = new IssueResponse(StandardResponseEnum.OverrideIssue);
                                customer.ValidationIssues[issueCount].Responses.SelectedResponse = response1;
                            }
                            else
                            {
                                finalMsg = finalMsg + customer.ValidationIssues[issueCount].Message + Environment.NewLine;
                            }
                        }

                        if (finalMsg.Length > 0)
                        {
                            return new MessageResult { Status=false, ErrorMessage = finalMsg };
                        }
                        else
                        {
                            // With only overridden issues left, the collection is saved again. The
                            // session list is then cleared and reloaded for this member, and the
                            // retry's outcome becomes Status.
                            bool isSave = customer.Save();
                            
                            System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                            Shopping.Data.AppProvider.GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                            return new MessageResult { Status = isSave };
                        }
                    }
                    // Reached when Save fails but the collection reports no validation issues, so
                    // no message is available.
                    return new MessageResult { Status = false};
                }
            }
            catch (Exception ex)
            {
                // The exception's message goes back to the caller as the error text.
                return new MessageResult { Status = false, ErrorMessage = ex.Message };
            }
            // Reached only when no member matches the ids, because every path inside the member
            // branch returns.
            return new MessageResult { Status = false };
        }

        /// <summary>
        /// Deletes the member's address with the given CustomerAddressId, then saves. A
        /// non-positive or unmatched id deletes nothing, but the collection is still saved, so the
        /// result then depends only on that save. Failures carry the fixed text "An error occured"
        /// unless validation messages are available.
        /// </summary>
        public static MessageResult RemoveAddress(long AddressId, string MasterCustomerId, int SubCustomerId)
        {
            try
            {
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();

                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    var cadr = customer[0].Addresses;
                    if (AddressId > 0)
                    {
                        if (cadr != null && cadr.Count > 0)
                        {
                            for (int itt = 0; itt < cadr.Count; itt++)
                            {
                                if (cadr[itt].CustomerAddressId == AddressId)
                                {
                                    // DeleteCustomerAddress takes the id plus the type code of the
                                    // address's first detail. The loop stops at the first match,
                                    // so at most one address is removed per call.
                                    var deleted = customer[0].DeleteCustomerAddress(AddressId, cadr[itt].Details[0].AddressTypeCodeString);
                                    break;
                                }
                            }
                        }
                    }
                    // The cached address list is dropped before saving, whatever the outcome.
                    System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                    // Success needs both a true Save and an empty issue list. A true Save that
                    // still left issues falls through to the override loop below.
                    if (customer.Save() && customer.ValidationIssues.Count == 0)
                    {
                        return new MessageResult { Status = true };
                    }
                    // Issues whose key names the bill-to/ship-to marking are overridden, and any
                    // other issue's message is returned as the error text, one line per issue.
                    if (customer.ValidationIssues.Count > 0)
                    {
                        string finalMsg = string.Empty;
                        for (int issueCount = 0; issueCount < customer.ValidationIssues.Count; issueCount++)
                        {
                            if (customer.ValidationIssues[issueCount].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                            {
                                IssueResponse response1 = new IssueResponse(StandardResponseEnum.OverrideIssue);
                                customer.ValidationIssues[issueCount].Responses.SelectedResponse = response1;
                            }
                            else
                            {
                                finalMsg = finalMsg + customer.ValidationIssues[issueCount].Message + Environment.NewLine;
                            }
                        }

                        if (finalMsg.Length > 0)
                        {
                            return new MessageResult { Status = false, ErrorMessage = finalMsg };
                        }
                        else
                        {
                            // With only overridden issues left, Save is tried again, and then the
                            // session address list is cleared and reloaded for this member.
                            bool isSave = customer.Save();
                            System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                            Shopping.Data.AppProvider.GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                            // A failed retry is not reported here and falls through to the generic
                            // error result.
                            if (isSave)
                            {
                                return new MessageResult { Status = true };
                            }
                        }
                    }
                }
                // Reached when no member matches, when Save fails without listing issues, or when
                // the retry after overrides fails.
                return new MessageResult { Status = false, ErrorMessage = "An error occured" };
            }
            catch (Exception ex)
            {
                // The exception is dropped, and the caller sees the same generic text as for other
                // failures.
                return new MessageResult { Status = false, ErrorMessage = "An error occured" };
            }
        }
        #endregion

        #region Emergency Contact
        /// <summary>
        /// When orderno is null or whitespace, returns the member's emergency contacts mapped to
        /// EmergencyContact objects in the collection's order. Exceptions are swallowed, so the
        /// caller gets an empty list, or the contacts added before the exception.
        /// </summary>
        public static List<EmergencyContact> GetEmergingContacts(string MasterCustomerId, int SubCustomerId, string orderno = null)
        {
            var searchlist = new List<EmergencyContact>();
            try
            {
                // Whitespace-only order numbers count as absent and take the member path.
                if (string.IsNullOrWhiteSpace(orderno))
                {
                    ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                    customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                    customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                    customer.Fill();

                    if (customer != null && customer.Count > 0 && customer[0] != null)
                    {
                        var emergencyContacts = customer[0].CommunicationEmergencyContacts;
                        if (emergencyContacts != null && emergencyContacts.Count > 0)
                        {
                            for (int itt = 0; itt < emergencyContacts.Count; itt++)
                            {
                                // Fields are copied one-to-one from each contact, and the phone
                                // type is returned as its code string instead of a code object.
                                searchlist.Add(new EmergencyContact
                                {
                                    EmergencyContactId = emergencyContacts[itt].CustomerCommunicationEmergencyContactId,
                                    ContactName = emergencyContacts[itt].EmergencyContactName,
                                    Relationship = emergencyContacts[itt].EmergencyContactRelationship,
                                    PhoneType = emergencyContacts[itt].PhoneTypeCodeString,
                                    PhoneNumber = emergencyContacts[itt].PhoneNumber,
                                    Priority = emergencyContacts[itt].Priority,
                                    Comments = emergencyContacts[itt].Comments
                                });
                            }
                        }
                    }
                }
                else
                {
                    IOrderMasters orders = (IOrderMasters)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfoNamespace, "OrderMasters");

                    if (!string.IsNullOrEmpty(orderno))
                    {
                        orders.Filter.Add("OrderNumber", orderno);
                        orders.Fill();
                    }
                    if (orders != null && orders.Count > 0)
                    {
                        TIMSS.API.User.OrderInfo.OrderMaster ord = (TIMSS.API.User.OrderInfo.OrderMaster)orders[0];
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return searchlist;
        }

        /// <summary>
        /// Adds a contact when ecid is 0 or less; otherwise it updates the contact whose id equals
        /// ecid, then saves the member. Returns Save's result, or false when a validation issue
        /// cannot be overridden, no member matches, or an exception occurs.
        /// </summary>
        public static bool AddEmergingContact(long ecid, string MasterCustomerId, int SubCustomerId, string EmergencyContactName,
            string EmergencyContactRelationship, string PhoneTypeCodeString, string PhoneNumber, int Priority, string Comments)
        {
            try
            {
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();

                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    ICustomerCommunicationEmergencyContact emergencyContact = null;
                    bool isSave = false;
                    // A positive ecid must match an existing contact. If none matches,
                    // emergencyContact stays null, the IsValid call below throws, and the catch
                    // returns false.
                    if (ecid > 0)
                    {
                        if (customer[0].CommunicationEmergencyContacts != null && customer[0].CommunicationEmergencyContacts.Count > 0)
                        {
                            for (int itt = 0; itt < customer[0].CommunicationEmergencyContacts.Count; itt++)
                            {
                                if (ecid == customer[0].CommunicationEmergencyContacts[itt].CustomerCommunicationEmergencyContactId)
                                {
                                    emergencyContact = customer[0].CommunicationEmergencyContacts[itt];
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // AddNew appends a blank contact to the member's collection. The
                        // assignments below fill it, and the member's Save writes it.
                        emergencyContact = customer[0].CommunicationEmergencyContacts.AddNew();
                    }
                    if (emergencyContact != null)
                    {
                        emergencyContact.EmergencyContactName = EmergencyContactName;
                        emergencyContact.EmergencyContactRelationship = EmergencyContactRelationship;
                        // PhoneTypeCodeString must be a key of the phone-type code list. Every
                        // other value is stored exactly as passed, including empty strings.
                        emergencyContact.PhoneTypeCode = emergencyContact.PhoneTypeCode.List[PhoneTypeCodeString].ToCodeObject();
                        emergencyContact.PhoneNumber = PhoneNumber;
                        emergencyContact.Priority = Priority;
                        emergencyContact.Comments = Comments;
                    }
                    // Validity is checked on the contact alone, not on the whole member. A valid
                    // contact returns what the save reports.
                    if (emergencyContact.IsValid())
                    {
                        isSave = customer.Save();
                        return isSave;
                    }
                    else if (!isSave)
                    {
                        // isSave is still false here, so every invalid contact takes this branch.
                        // The contact's own issues are scanned with the same bill-to/ship-to
                        // override key as the address methods, and any other issue message makes
                        // the call return false.
                        string finalMsg = string.Empty;
                        for (int issueCount = 0; issueCount < emergencyContact.ValidationIssues.Count; issueCount++)
                        {
                            if (emergencyContact.ValidationIssues[issueCount].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                            {
                                IssueResponse response1 = new IssueResponse(StandardResponseEnum.OverrideIssue);
                                emergencyContact.ValidationIssues[issueCount].Responses.SelectedResponse = response1;
                            }
                            else
                            {
                                finalMsg = finalMsg + emergencyContact.ValidationIssues[issueCount].Message + Environment.NewLine;
                            }
                        }

                        if (finalMsg.Length > 0)
                        {
                            return false;
                        }
                        else
                        {
                            // With only overridden issues left, the member is saved and that
                            // result is returned.
                            return customer.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed code lookup, is dropped and reported as false.
                return false;
            }
            // Reached when no member matches the ids.
            return false;
        }

        /// <summary>
        /// Removes the contact whose id equals ecid, if one exists, and saves the member. An
        /// unmatched or non-positive ecid removes nothing but still saves, so the result then
        /// depends only on that save. A first Save that succeeds returns true at once.
        /// </summary>
        public static bool RemoveEmergingContact(long ecid, string MasterCustomerId, int SubCustomerId)
        {
            try
            {
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();

                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    bool isSave = false;
                    if (ecid > 0)
                    {
                        if (customer[0].CommunicationEmergencyContacts != null && customer[0].CommunicationEmergencyContacts.Count > 0)
                        {
                            for (int itt = 0; itt < customer[0].CommunicationEmergencyContacts.Count; itt++)
                            {
                                if (ecid == customer[0].CommunicationEmergencyContacts[itt].CustomerCommunicationEmergencyContactId)
                                {
                                    // The loop breaks right after Remove, so the shifted indexes
                                    // are never read, and at most one contact goes per call.
                                    customer[0].CommunicationEmergencyContacts.Remove(customer[0].CommunicationEmergencyContacts[itt]);
                                    break;
                                }
                            }
                        }
                    }

                    // A failed save is retried after overriding issues whose key names the
                    // bill-to/ship-to marking. Any other issue message makes the call return false
                    // without retrying.
                    isSave = customer.Save();

                    if (!isSave)
                    {
                        string finalMsg = string.Empty;
                        for (int issueCount = 0; issueCount < customer.ValidationIssues.Count; issueCount++)
                        {
                            if (customer.ValidationIssues[issueCount].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                            {
                                IssueResponse response1 = new IssueResponse(StandardResponseEnum.OverrideIssue);
                                customer.ValidationIssues[issueCount].Responses.SelectedResponse = response1;
                            }
                            else
                            {
                                finalMsg = finalMsg + customer.ValidationIssues[issueCount].Message + Environment.NewLine;
                            }
                        }

                        if (finalMsg.Length > 0)
                        {
                            return false;
                        }
                        else
                        {
                            return customer.Save();
                        }
                    }
                    else
                        return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are dropped and reported as false.
                return false;
            }
            // Reached when no member matches the ids.
            return false;
        }
        /// <summary>
        /// Moves one contact up or down in priority, then saves the member. priority is compared
        /// with "up" ignoring case, and any other non-null value, including "down" or an empty
        /// string, moves it down. A null priority throws on ToLower and the catch returns false.
        /// </summary>
        public static bool ChangePriorityEmergencyContacts(string MasterCustomerId, int SubCustomerId, long ecid, string priority)
        {
            try
            {
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();

                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    bool isSave = false;
                    if (ecid > 0)
                    {
                        if (customer[0].CommunicationEmergencyContacts != null && customer[0].CommunicationEmergencyContacts.Count > 0)
                        {
                            for (int itt = 0; itt < customer[0].CommunicationEmergencyContacts.Count; itt++)
                            {
                                if (ecid == customer[0].CommunicationEmergencyContacts[itt].CustomerCommunicationEmergencyContactId)
                                {
                                    if (priority.ToLower() == "up")
                                        customer[0].CommunicationEmergencyContacts[itt].MovePriorityUp(-1);
                                    else
                                        customer[0].CommunicationEmergencyContacts[itt].MovePriorityDown(-1);

                                    break;
                                }
                            }
                        }
                    }

                    // The member is saved even when no contact matched ecid. Save's result is
                    // returned directly, with no validation override or retry.
                    isSave = customer.Save();
                    
                    return isSave;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        #endregion

        #region Account

        /// <summary>
        /// Sorts the member's committee memberships into past, current and future positions by
        /// their dates. Each membership costs one extra customer lookup, used to read the
        /// committee's label name. When the member has no memberships, or an exception occurs
        /// before the lists are assigned, the returned Committees keeps whatever its constructor
        /// set.
        /// </summary>
        public static Committees GetCusCommitteesInfo(string MasterCustomerId, int SubCustomerId)
        {
            Committees ComInfo =new Committees();
            try
            {
                ICustomers customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Fill();
                if (customer != null && customer.Count > 0 && customer[0] != null)
                {
                    List<CommitteePositions> currPlist = new List<CommitteePositions>();
                    ICommitteeMemberListViewList pstn = customer[0].CommitteeMembershipsCurrent;
                    ICommitteeMembers posn = customer[0].CommitteeMemberships;

                    if (posn != null && posn.Count > 0)
                    {
                        currPlist = new List<CommitteePositions>();
                        List<CommitteePositions> futurePlist =new List<CommitteePositions>();
                        List<CommitteePositions> PastPlist = new List<CommitteePositions>();
                        for (int itt1 = 0; itt1 < posn.Count; itt1++)
                        {
                            // The variable is reused to load the committee's own record (sub id 0),
                            // whose LabelName becomes the committee name.
                            customer = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "Customers");
                            // Each committee must exist as a customer whose MasterCustomerId is
                            // the membership's CommitteeMasterCustomer and whose sub id is 0,
                            // because its first row supplies the name below.
                            customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, posn[itt1].CommitteeMasterCustomer.ToString());
                            customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, "0");
                            customer.Fill();

                            // An end date more than 100 years before now counts as open-ended and
                            // is replaced by the fixed far-future date parsed here, so such
                            // memberships land in the current list rather than past. The new value
                            // is written onto the membership object itself.
                            if (posn[itt1].EndDate < DateTime.Now.AddYears(-100))
                                posn[itt1].EndDate = Convert.ToDateTime("01/01/2050");

                            // The order of the checks matters: a start after today makes a
                            // position future even if its end has passed. Otherwise an end before
                            // today makes it past, and everything else is current. Both checks
                            // compare against midnight today, so a start later today already
                            // counts as future, while an end at any time today stays current.
                            if (posn[itt1].BeginDate > DateTime.Today)
                            {
                                
                                futurePlist.Add(new CommitteePositions
                                {
                                    CommitteeName = customer[0].LabelName,
                                    Position = posn[itt1].PositionCode.ToString(),
                                    StartDate = posn[itt1].BeginDate,
                                    EndDate = posn[itt1].EndDate
                                });

                            }
                            else if(posn[itt1].EndDate < DateTime.Today)
                            {
                                PastPlist.Add(new CommitteePositions
                                {
                                    CommitteeName = customer[0].LabelName,
                                    Position = posn[itt1].PositionCode.ToString(),
                                    StartDate = posn[itt1].BeginDate,
                                    EndDate = posn[itt1].EndDate
                                });
                            }
                            else
                            {
                                currPlist.Add(new CommitteePositions
                                {
                                    CommitteeName = customer[0].LabelName,
                                    Position = posn[itt1].PositionCode.ToString(),
                                    StartDate = posn[itt1].BeginDate,
                                    EndDate = posn[itt1].EndDate
                                });
                            }


                            
                        }
                        // The three lists are assigned only after the loop finishes. An exception
                        // part-way through therefore leaves all three as the constructor set them,
                        // even though some positions were already sorted.
                        ComInfo.CurrentPositions = currPlist;
                        ComInfo.PastPositions = PastPlist;
                        ComInfo.FuturePositions = futurePlist;
                    }
                }
            }
            catch(Exception ex)
            {
                
            }
            
            return ComInfo;
        }

        /// <summary>
        /// Lists the member's communication records whose ActiveFlag is "Y", in the collection's
        /// order. It queries CustomerCommunications directly instead of going through a Customers
        /// row. Returns an empty list when nothing matches or the query throws; an exception during
        /// mapping returns the records added so far.
        /// </summary>
        public static List<ContactInfo> GetContacts(string MasterCustomerId, int SubCustomerId)
        {
            List<ContactInfo> search = new List<ContactInfo>();
            try
            {
                ICustomerCommunications customer = (ICustomerCommunications)Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfoNamespace, "CustomerCommunications");
                customer.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customer.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customer.Filter.Add("ActiveFlag", QueryOperatorEnum.Equal, "Y");
                customer.Fill();
                if (customer != null && customer.Count > 0)
                {
                    for (int itt = 0; itt < customer.Count; itt++)
                    {
                        // Each record becomes one ContactInfo, keeping the location and type as
                        // code strings and the phone parts as separate fields next to the combined
                        // contact text.
                        search.Add(new ContactInfo
                        {
                            Location = customer[itt].CommLocationCodeString,
                            Type = customer[itt].CommTypeCodeString,
                            Contact = customer[itt].SearchPhoneAddress,
                            IsPrimary = customer[itt].PrimaryFlag,
                            CountryCode = customer[itt].CountryCode,
                            PhoneAreaCode = customer[itt].PhoneAreaCode,
                            PhoneExtention = customer[itt].PhoneExtension,
                            PhoneNumber = customer[itt].PhoneNumber,
                            IsDoNotCall = customer[itt].DoNotCallFlag,
                            IsInWebDirectory = customer[itt].WebMobileDirectory
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
            return search;
        }
        #endregion
    }
}
