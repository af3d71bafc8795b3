/*
 * Reads and writes one member's contact records, communication preferences, active memberships and
 * orders through TIMSS collections fetched with the shared OrgId and OrgUnitId. Each method gets a
 * collection, adds filters, calls Fill, and then maps the rows to or from the application's own
 * objects. The save and remove paths check the record, save, and on failure answer any issue whose
 * key contains MarkAddressAsBillToORShipToIssue with YesAll and save again. Other issue messages
 * are joined into the error that is returned. Order data is shared through the HTTP session: the
 * history is kept under a key per customer, and the last order summary is kept under one fixed
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using App.BO;
using TIMSS.API.Core;
using TIMSS.API.Core.Validation;
using TIMSS.Enumerations;
using TIMSS.API.AccountingInfo;
using TIMSS.API.MembershipInfo;
using Shopping.Data.DataObjects;
namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Contact and Communication Preferences
        /// <summary>
        /// Saves the contact.
        /// </summary>
        /// <param name="contact">The contact.</param>
        public static MessageResult SaveContact(string MasterCustomerId, int SubCustomerId, ContactInfo contact)
        {
            List<ContactInfo> lstContacts = new List<ContactInfo>();
            try
            {
                // The collection is narrowed to this customer's active records of the incoming
                // contact type. The loop below then uses the location to pick the record to
                // update. Filter values are passed as strings, so SubCustomerId is converted.
                ICustomerCommunications comms = (ICustomerCommunications)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerCommunications");
                comms.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                comms.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                comms.Filter.Add("COMM_TYPE_CODE", QueryOperatorEnum.Equal, contact.Type.ToString());
                comms.Filter.Add("ActiveFlag", QueryOperatorEnum.Equal, "Y");
                // Fill runs the query. Until then the collection holds no rows, so every check
                // below depends on this call.
                comms.Fill();
                if (comms != null && comms.Count >= 0)
                {
                    ICustomerCommunication comm = null;
                    #region Existing Communication
                    // The loop does two things: it demotes primaries and it finds the target
                    // record. There is no break, so if several records match contact.Type and
                    // contact.Location exactly (a case-sensitive string compare), the last one is
                    // the one updated.
                    for (int i = 0; i < comms.Count; i++)
                    {
                        // Every active record of the requested type is demoted when the incoming
                        // phone or email is primary, so at most one primary phone and one primary
                        // email remain after the save below (callers read primaries of these two).
                        if (contact.Type.ToLower() == "phone" && contact.IsPrimary)//If phone is promary false current primary
                            comms[i].PrimaryFlag = false;
                        else if (contact.Type.ToLower() == "email" && contact.IsPrimary)//If email is primary false current primary
                        {
                            comms[i].PrimaryFlag = false;
                        }

                        if (comms[i].CommTypeCodeString == contact.Type && comms[i].CommLocationCodeString == contact.Location)
                        {
                            comm = comms[i];
                        }
                    }
                    // The demotions are saved before the new or changed record is touched. They
                    // are therefore written even if the second save below fails validation.
                    comms.Save();
                    #endregion

                    #region Add new Communication
                    bool isFirst = comms.Count == 0;
                    // When no record matches both type and location, a new one is added to the
                    // same collection so the later Save writes it. Only a new record gets the
                    // customer ids and the active flag; a matched record keeps its own.
                    if (comm == null)
                    {
                        comm = comms.AddNew();
                        comm.MasterCustomerId = MasterCustomerId;
                        comm.SubCustomerId = SubCustomerId;
                        comm.ActiveFlag = true;
                    }
                    // When the member has no active record of this type the new one is forced
                    // primary, so a first contact always becomes primary (counted before AddNew).
                    comm.PrimaryFlag = isFirst || contact.IsPrimary;
                    // Type and location are resolved through each field's own code list, keyed by
                    // the incoming string and turned into code objects. contact.Type and
                    // contact.Location must therefore be code values of those lists.
                    comm.CommTypeCode = comm.CommTypeCode.List[contact.Type].ToCodeObject();
                    comm.CommLocationCode = comm.CommLocationCode.List[contact.Location].ToCodeObject();
                    // The type is compared case-insensitively here but case-sensitively in the
                    // matching loop. A type of "PHONE" gets phone fields here even though the loop
                    // compared it as written.
                    if (contact.Type.ToLower() == "phone" || contact.Type.ToLower() == "fax")
                    {
                        comm.CountryCode = contact.CountryCode;
                        comm.PhoneNumber = contact.PhoneNumber;
                        // An area code that is null or empty is stored as an empty string rather
                        // than null. The extension below follows the same rule.
                        if (contact.PhoneAreaCode != null && contact.PhoneAreaCode.Length > 0)
                            comm.PhoneAreaCode = contact.PhoneAreaCode;
                        else
                            comm.PhoneAreaCode = "";
                        // The same incoming country code is written both to CountryCode and to
                        // PhoneCountryCode.
                        comm.PhoneCountryCode = contact.CountryCode;
                        if (contact.PhoneExtention != null && contact.PhoneExtention.Length > 0)
                            comm.PhoneExtension = contact.PhoneExtention;
                        else
                            comm.PhoneExtension = "";
                        comm.DoNotCallFlag = contact.IsDoNotCall;

                        comm.WebMobileDirectory = contact.IsInWebDirectory;
                        // The search value joins area code, number and extension with no
                        // separators. For example, "555", "1234567" and "89" give "555123456789".
                        // A null part adds nothing, because C# concatenation treats null as empty.
                        comm.SearchPhoneAddress = contact.PhoneAreaCode + contact.PhoneNumber + contact.PhoneExtention;
                    }
                    else if (contact.Type.ToLower() == "email")
                    {
                        // For email the address goes into the formatted and search fields, and
                        // PublishFlag is always set to true. A type that is not phone, fax or
                        // email gets only its type, location and primary flag.
                        comm.FormattedPhoneAddress = contact.Contact;
                        comm.SearchPhoneAddress = contact.Contact;
                        comm.PublishFlag = true;
                    }

                    bool saved = false;
                    // Save is tried only when the record passes validation. An invalid record goes
                    // straight to the issue handling below with saved still false.
                    if (comm.IsValid())
                    {
                        saved = comms.Save();
                    }
                    if (!saved)
                    {
                        String msg = string.Empty;

                        // Issues whose key contains the marker are answered YesAll, and every
                        // other issue adds its message to msg. For example, one marker issue alone
                        // leaves msg empty and leads to a second Save. A marker issue plus a
                        // required-field issue returns that field's message.
                        for (int i = 0; i < comms.ValidationIssues.Count; i++)
                        {

                            if (comms.ValidationIssues[i].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                            {
                                IssueResponse response = new IssueResponse(StandardResponseEnum.YesAll);
                                comms.ValidationIssues[i].Responses.SelectedResponse = response;
                            }
                            else
                            {
                                msg += comms.ValidationIssues[i].Message + System.Environment.NewLine;
                            }
                        }
                        if (msg.Length > 0)
                        {
                            return new MessageResult { Status = false, ErrorMessage = msg };
                        }
                        else
                        {
                            // The second save has the marker issues answered. Its result becomes
                            // the status, and no message is returned with it.
                            bool isSaved = comms.Save();
                            return new MessageResult { Status = isSaved };
                        }
                    }
                    else
                    {
                        return new MessageResult { Status = true };
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {

                // Any exception, from Fill, a code list lookup or Save, becomes status false
                // carrying the exception's message.
                return new MessageResult { Status = false, ErrorMessage = ex.Message };
            }
            // This is reached only when the guard after Fill does not hold, and it returns false
            // with no message.
            return new MessageResult { Status = false };
        }
        /// <summary>
        /// Removes the contact.
        /// </summary>
        /// <param name="contact">The contact.</param>
        public static MessageResult RemoveContact(string MasterCustomerId, int SubCustomerId, ContactInfo contact)
        {
            List<ContactInfo> lstContacts = new List<ContactInfo>();
            try
            {
                // Unlike SaveContact, the filter leaves out the type, so all of the customer's
                // active records are loaded. The first record whose type and location both match
                // is removed.
                ICustomerCommunications comms = (ICustomerCommunications)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerCommunications");
                comms.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                comms.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                comms.Filter.Add("ActiveFlag", QueryOperatorEnum.Equal, "Y");
                comms.Fill();

                // A customer with no active records falls through to the final return of status
                // false.
                if (comms != null && comms.Count > 0)
                {
                    ICustomerCommunication comm = null;

                    #region Existing Communication

                    for (int i = 0; i < comms.Count; i++)
                    {
                        if (comms[i].CommTypeCodeString == contact.Type && comms[i].CommLocationCodeString == contact.Location)
                        {
                            comm = comms[i];
                            break;
                        }
                    }
                    #endregion
                    if (comm != null)
                    {
                        // Remove takes the record out of the collection, and the Save below writes
                        // that removal. The removed record's IsValid decides whether that Save is
                        // tried.
                        comms.Remove(comm);

                        bool saved = false;
                        if (comm.IsValid())
                        {
                            saved = comms.Save();
                        }

                        if (!saved)
                        {
                            String msg = string.Empty;

                            for (int i = 0; i < comms.ValidationIssues.Count; i++)
                            {

                                // Marker issues are answered YesAll and other messages are
                                // collected, exactly as in SaveContact. A second Save is made only
                                // when nothing else was reported.
                                if (comms.ValidationIssues[i].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                                {
                                    IssueResponse response = new IssueResponse(StandardResponseEnum.YesAll);
                                    comms.ValidationIssues[i].Responses.SelectedResponse = response;
                                }
                                else
                                {
                                    msg += comms.ValidationIssues[i].Message + System.Environment.NewLine;
                                }
                            }
                            if (msg.Length > 0)
                            {
                                return new MessageResult { Status = false, ErrorMessage = msg };
                            }
                            else
                            {
                                bool isSaved = comms.Save();
                                return new MessageResult { Status = isSaved };
                            }
                        }

                        else
                        {
                            return new MessageResult { Status = true };
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // Exceptions become status false with the exception's message, as in SaveContact.
                return new MessageResult { Status = false, ErrorMessage = ex.Message };
            }

            // Status false with no message is also what a caller gets when no active record
            // matches the given type and location.
            return new MessageResult { Status = false };
        }
        /// <summary>
        /// Gets the com preferences.
        /// </summary>
        public static CommunicationPreferences GetCusCommunicationPreferences(string MasterCustomerId, int SubCustomerId)
        {
            // This stays null when no customer row is found, or when anything throws, because the
            // catch below swallows the exception. Callers must handle a null result.
            CommunicationPreferences commPrefs = null;
            try
            {
                // The customer is looked up by both ids, and only the first returned row is read.
                ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
                customers.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customers.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customers.Fill();
                if (customers != null && customers.Count > 0 && customers[0] != null)
                {
                    commPrefs = new CommunicationPreferences();
                    commPrefs.AllowEmailFlag = customers[0].AllowEmailFlag;
                    commPrefs.AllowFaxFlag = customers[0].AllowFaxFlag;
                    commPrefs.AllowInternalMailFlag = customers[0].AllowInternalMailFlag;
                    commPrefs.AllowPhoneFlag = customers[0].AllowPhoneFlag;

                    // Three flags have different names on the two sides: label sales maps to
                    // partner information, and the two directory flags map to the member and
                    // online directory flags. SaveCommPreferences writes back through the same
                    // pairs.
                    commPrefs.InformationFromPartners = customers[0].AllowLabelSalesFlag;
                    commPrefs.MemberDirectoryFlag = customers[0].IncludeInDirectoryFlag;
                    commPrefs.OnlineDirectoryFlag = customers[0].IncludeInWebMobileDirectoryFlag;

                    commPrefs.PreferredCommMethodCode = customers[0].PreferredCommMethodCode;

                    // Ballot choices come from the customer's BALLOT demographics. The subcodes
                    // ELECTRONIC and PAPER each set their own flag, so both can be true. Any other
                    // subcode is ignored, and flags with no row keep whatever the new object
                    // started with.
                    List<ICustomerDemographic> demographics = GetDemographicsByDemographicCode(customers[0].MasterCustomerId, customers[0].SubCustomerId, "BALLOT");
                    if (demographics != null && demographics.Count > 0)
                    {
                        for (int i = 0; i < demographics.Count; i++)
                        {
                            if (demographics[i].DemographicSubcodeString == "ELECTRONIC")
                                commPrefs.PreferredElectionMethodElectronics = true;
                            else if (demographics[i].DemographicSubcodeString == "PAPER")
                                commPrefs.PreferredElectionMethodPaper = true;
                        }
                    }

                }
            }
            catch (Exception)
            {
            }

            return commPrefs;
        }
        /// <summary>
        /// Saves the communication preferences.
        /// </summary>
        /// <param name="cp">The comm prefs.</param>
        public static bool SaveCommPreferences(string MasterCustomerId, int SubCustomerId, CommunicationPreferences cp)
        {
            try
            {

                ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
                customers.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equal, MasterCustomerId);
                customers.Filter.Add("SubCustomerId", QueryOperatorEnum.Equal, SubCustomerId.ToString());
                customers.Fill();
                if (customers != null && customers.Count > 0 && customers[0] != null)
                {
                    // The flags are copied back onto the first customer row, using the same
                    // pairing that GetCusCommunicationPreferences reads.
                    customers[0].AllowEmailFlag = cp.AllowEmailFlag;
                    customers[0].AllowFaxFlag = cp.AllowFaxFlag;
                    customers[0].AllowInternalMailFlag = cp.AllowInternalMailFlag;
                    customers[0].AllowPhoneFlag = cp.AllowPhoneFlag;

                    customers[0].AllowLabelSalesFlag = cp.InformationFromPartners;
                    customers[0].IncludeInDirectoryFlag = cp.MemberDirectoryFlag;
                    customers[0].IncludeInWebMobileDirectoryFlag = cp.OnlineDirectoryFlag;

                    // The preferred method is looked up in the customer's code list by the
                    // incoming code, and the code string of the resulting code object is stored.
                    customers[0].PreferredCommMethodCode = customers[0].PreferredCommMethodCodeList[cp.PreferredCommMethodCode].ToCodeObject().Code;


                    // Each ballot subcode is added or deleted on its own, depending on its flag.
                    // Both can exist at once. These calls are made before, and apart from,
                    // customers.Save below.
                    if (cp.PreferredElectionMethodElectronics)
                        AddUpdateDemographicSubcode(customers[0].MasterCustomerId, customers[0].SubCustomerId, "BALLOT", "ELECTRONIC", false);
                    else
                        DeleteDemographicSubcode(customers[0].MasterCustomerId, customers[0].SubCustomerId, "BALLOT", "ELECTRONIC");

                    if (cp.PreferredElectionMethodPaper)
                        AddUpdateDemographicSubcode(customers[0].MasterCustomerId, customers[0].SubCustomerId, "BALLOT", "PAPER", false);
                    else
                        DeleteDemographicSubcode(customers[0].MasterCustomerId, customers[0].SubCustomerId, "BALLOT", "PAPER");
                }
                // Save is called even when no customer row matched, and its result is returned.
                // Any exception is swallowed and the method gives false.
                if (customers.Save())
                {
                    return true;

                }

            }
            catch (Exception)
            {
            }

            return false;
        }


        #endregion



        #region Membership

        /// <summary>
        /// Gets my membership.
        /// </summary>
        public static List<MembershipDetails> GetMyMembership(string MasterCustomerId, int SubCustomerId)
        {
            // This method has no try/catch, so failures from the query reach the caller, unlike
            // the other methods here.
            IMembershipInfoViewList membershipInfoList = (IMembershipInfoViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.MembershipInfo, "MembershipInfoViewList");
            membershipInfoList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            membershipInfoList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            // A raw SQL fragment adds further conditions: subsystem MBR, fulfil and line status
            // codes 'A', a cycle end that is null or not before the database's current date, and
            // the primary level-one flag. It is combined with the ship-to customer filters.
            string sqlFilter = " subsystem = 'MBR' AND FULFILL_STATUS_CODE = 'A' AND LINE_STATUS_CODE = 'A' AND (CYCLE_END_DATE is null or CYCLE_END_DATE >= getdate()) and  primary_level1_flag = 'Y' ";
            membershipInfoList.Filter.Add(new FilterItem(sqlFilter));
            membershipInfoList.Fill();
            List<MembershipDetails> membershipType = new List<MembershipDetails>();
            // When nothing matches, an empty list is returned rather than null.
            if (membershipInfoList != null && membershipInfoList.Count > 0 && membershipInfoList[0] != null)
            {
                for (int i = 0; i < membershipInfoList.Count; i++)
                {
                    // One entry is made per row. The product type code stands as the member type,
                    // and the cycle dates give the start and end.
                    membershipType.Add(new MembershipDetails() { MemberType = membershipInfoList[i].ProductTypeCodeString, StartDate = membershipInfoList[i].CycleBeginDate, EndDate = membershipInfoList[i].CycleEndDate });
                }
            }
            return membershipType;
        }
        #endregion

        #region OrderHistory

        /// <summary>
        /// GetOrderHistroy
        /// </summary>
        public static List<OrderSummary> GetOrderHistroy(string MasterCustomerID, int pageno = 0, int pagelength = 2)
        {
            List<OrderSummary> orderSummary = new List<OrderSummary>();
            try
            {
                int currentIndex = pageno * pagelength;
                // The customer's full history is cached in the session under the customer's id on
                // the first call, and later calls for that customer return that cache whatever
                // page is passed.
                if (HttpContext.Current.Session["OrderHistory" + MasterCustomerID] == null)
                {
                    IOrderMasters order = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderMasters");
                    // With an empty customer id the collection is never filled. The result is an
                    // empty list, which is not cached.
                    if (!string.IsNullOrEmpty(MasterCustomerID))
                    {
                        // Single quotes are doubled before the id is spliced into the SQL text, so
                        // O'Neil becomes O''Neil inside the literal.
                        string safeCustomerId = MasterCustomerID.Replace("'", "''");
                        // An order is included when the customer is either its bill-to or its
                        // ship-to party.
                        order.Filter.Add(new FilterItem(" (BILL_MASTER_CUSTOMER_ID = '" + safeCustomerId + "') OR (SHIP_MASTER_CUSTOMER_ID = '" + safeCustomerId + "') "));
                        order.Fill();
                        // Sorting by order date descending before mapping makes the returned list
                        // newest first.
                        order.Sort("OrderDate", System.ComponentModel.ListSortDirection.Descending);
                    }
                    if (order != null && order.Count > 0)
                    {
                        for (int itemIndex = 0; itemIndex < order.Count; itemIndex++)
                        {

                            // Orders with an empty Batch are left out. Products and Coupons stay
                            // null in history entries; GetOrderSummary fills them for one order at
                            // a time.
                            if (!string.IsNullOrEmpty(order[itemIndex].Batch))
                                orderSummary.Add(new OrderSummary
                                {
                                    OrderDate = order[itemIndex].OrderDate,
                                    OrderNumber = order[itemIndex].OrderNumber,
                                    TotalAmount = order[itemIndex].TotalOrderAmount,
                                    BalanceAmount = order[itemIndex].OrderBalance,
                                    CurrencyCode = order[itemIndex].CurrencyCodeString,
                                    Products = null,
                                    Coupons = null
                                });
                        }
                    }
                }
                else
                {
                    // The cached list is read with an as-cast, so the object stored under this key
                    // must be a List<OrderSummary>.
                    orderSummary = HttpContext.Current.Session["OrderHistory" + MasterCustomerID] as List<OrderSummary>;
                }
                // A list that came back from the session is stored again; an empty result is not
                // cached, so the next call reads the orders again.
                HttpContext.Current.Session["OrderHistory" + MasterCustomerID] = orderSummary.Count > 0 ? orderSummary : null;

                return orderSummary;
            }
            catch (Exception ex)
            {
                // Exceptions go only to debug output, and null is returned. This lets a caller
                // tell a failure apart from an empty history.
                Debug.WriteLine("GetOrderHistroy:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// GetOrderSummary
        /// </summary>

        public static OrderSummary GetOrderSummary(string orderno, DateTime? orderdate, string MasterCustomerID)
        {
            try
            {
                OrderSummary order = null;
                IOrderMasters orders = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderMasters");
                // Both the order number and the customer id are needed. Otherwise nothing is
                // filled and null results. The customer clause means an order number belonging to
                // someone else also yields null.
                if (!string.IsNullOrEmpty(orderno) && !string.IsNullOrEmpty(MasterCustomerID))
                {
                    string customerId = MasterCustomerID.Replace("'", "''");
                    orders.Filter.Add("OrderNumber", orderno);
                    orders.Filter.Add(new FilterItem(" ((BILL_MASTER_CUSTOMER_ID = '" + customerId + "') OR (SHIP_MASTER_CUSTOMER_ID = '" + customerId + "')) "));
                    orders.Fill();
                }
                if (orders != null && orders.Count > 0)
                {
                    IOrderMaster oMaster = orders[0];
                    IOrderDetails orderitems = oMaster.Details;
                    // The ECD file links are fetched once per order, then matched to each line by
                    // order line number.
                    IOrderDetailECDInfoList orderEcds = GetECDFileLinks(oMaster.OrderNumber);
                    List<CouponDetails> couponlst = new List<CouponDetails>();
                    List<CartProduct> orderprods = new List<CartProduct>();
                    for (int itemIndex = 0; itemIndex < orderitems.Count; itemIndex++)
                    {
                        // Lines that are not ECD, or that have no matching link, keep file id 0,
                        // counts 0 and a null date. Their remaining downloads therefore come to 0.
                        long? orderecdfileId = 0;
                        string orderecfilename = string.Empty;
                        long? orderecddownloadcount = 0;
                        long? orderecdfiledownloadsAllowed = 0;
                        DateTime? orderecdfiledownloaduntildate = null;
                        if (orderitems[itemIndex].Subsystem == "ECD")
                        {
                            if (orderEcds != null && orderEcds.Count > 0)
                            {
                                // The first link with the same line number is used for this line.
                                IOrderDetailECDInfo ecd = orderEcds.Cast<IOrderDetailECDInfo>().FirstOrDefault(x => x.OrderLineNumber == orderitems[itemIndex].OrderLineNumber);
                                if (ecd != null)
                                {
                                    orderecdfileId = ecd.FileId;
                                    orderecfilename = ecd.FileName;
                                    orderecddownloadcount = ecd.DownloadCount;
                                    orderecdfiledownloadsAllowed = ecd.NumberOfDownloadsPurchased;
                                    orderecdfiledownloaduntildate = ecd.DownloadUntilDate;
                                }
                            }
                        }
                        List<ProductComponent> prodcomponent = new List<ProductComponent>();
                        for (int j = 0; j < oMaster.Details.Count; j++)
                        {
                            if (oMaster.Details[j].RelatedLineNumber != oMaster.Details[j].OrderLineNumber)
                            {
                                if (oMaster.Details[j].RelatedLineNumber == orderitems[itemIndex].OrderLineNumber)
                                {
                                    prodcomponent.Add(new ProductComponent
                                    {
                                        Description = oMaster.Details[j].Description,
                                        ProductID = oMaster.Details[j].ProductId
                                    });
                                }
                            }
                        }

                        // The check reads CouponCode on the line, while the values come from its
                        // Coupon object. Each line with a code adds its own entry, so a code used
                        // on two lines appears twice.
                        if (!string.IsNullOrWhiteSpace(orderitems[itemIndex].CouponCode))
                        {
                            couponlst.Add(new CouponDetails
                            {
                                Code = orderitems[itemIndex].Coupon.CouponCode,
                                Description = orderitems[itemIndex].Coupon.Description,
                                Amount = orderitems[itemIndex].Coupon.CouponAmount
                            });
                        }

                        var productImg = string.Empty;
                        var badgelst = new List<WebShoppingCartItemBadge>();

                        if (orderitems[itemIndex].Badges != null && orderitems[itemIndex].Badges.Count > 0)
                        {
                            for (int index = 0; index < orderitems[itemIndex].Badges.Count; index++)
                            {
                                // The badge id is taken from MeetingBadgeConfigMasterId, and the
                                // cart item id is taken from the badge's RelatedProductId.
                                badgelst.Add(new WebShoppingCartItemBadge
                                {
                                    BadgeType = orderitems[itemIndex].Badges[index].BadgeTypeCodeString,
                                    City = orderitems[itemIndex].Badges[index].City,
                                    CompanyName = orderitems[itemIndex].Badges[index].CompanyName,
                                    CountryCode = orderitems[itemIndex].Badges[index].CountryCodeString,
                                    FirstName = orderitems[itemIndex].Badges[index].FirstName,
                                    FullName = orderitems[itemIndex].Badges[index].FullName,
                                    JobTitle = orderitems[itemIndex].Badges[index].PrimaryJobTitle,
                                    LastName = orderitems[itemIndex].Badges[index].LastName,
                                    NickName = orderitems[itemIndex].Badges[index].Nickname,
                                    PostalCode = orderitems[itemIndex].Badges[index].PostalCode,
                                    RateCodeDescription = orderitems[itemIndex].Badges[index].RateCodeString,
                                    State = orderitems[itemIndex].Badges[index].State,
                                    WebShoppingCartItemBadgeId = orderitems[itemIndex].Badges[index].MeetingBadgeConfigMasterId,
                                    WebShoppingCartItemId = orderitems[itemIndex].Badges[index].RelatedProductId
                                });
                            }
                        }

                        // Quantity and RelatedLineNumber are cast to short. Package, member and
                        // unit price all take UnitAmount. Remaining downloads are purchased minus
                        // used, so 5 and 2 give 3; nullable arithmetic gives null if either value
                        // is null.
                        orderprods.Add(new CartProduct
                        {
                            AllowHotelReservation = orderitems[itemIndex].IsHotelReservationFlag,
                            BeginDate = orderitems[itemIndex].CycleBeginDate,
                            DeliveryMethodCode = orderitems[itemIndex].ShipViaCodeString,
                            Description = orderitems[itemIndex].Description,
                            EndDate = orderitems[itemIndex].CycleEndDate,
                            FacilityAddress = orderitems[itemIndex].FacilityAddressInfo != null ? orderitems[itemIndex].FacilityAddressInfo.Address1 : "",
                            MeetingLocation = orderitems[itemIndex].MeetingFacilityLocation,
                            PackageUnitPrice = orderitems[itemIndex].UnitAmount,
                            ProductID = orderitems[itemIndex].ProductId,
                            Quantity = (short)orderitems[itemIndex].OrderQuantity,
                            RateCodeDescription = orderitems[itemIndex].RateCodeString,
                            RelatedLineNumber = (short)orderitems[itemIndex].RelatedLineNumber,
                            ShipViaCode = orderitems[itemIndex].ShipViaCodeString,
                            ShipViaDescription = orderitems[itemIndex].ShipViaCode.Description,
                            Status = orderitems[itemIndex].LineStatusCodeString,
                            Subsystem = orderitems[itemIndex].Subsystem,
                            TotalAmount = orderitems[itemIndex].ActualTotalAmount,
                            MemberPrice = orderitems[itemIndex].UnitAmount,
                            UnitPrice = orderitems[itemIndex].UnitAmount,
                            Components = prodcomponent,
                            ProductImage = productImg,
                            ECDFileId = orderecdfileId,
                            ECDFileName = orderecfilename,
                            ECDDownloadsAllowed = orderecdfiledownloadsAllowed,
                            ECDDownloadsCount = orderecddownloadcount,
                            ECDDownloadsRemaining = orderecdfiledownloadsAllowed - orderecddownloadcount,
                            ECDDownloadUntilDate = orderecdfiledownloaduntildate,
                            Badges = badgelst
                        });
                    }
                    // The bill address is the label of the first detail of the bill address info,
                    // or empty when there is none.
                    string billaddr = string.Empty;
                    if (oMaster.BillAddressInfo != null)
                    {
                        if (oMaster.BillAddressInfo.Details != null && oMaster.BillAddressInfo.Details.Count > 0)
                            billaddr = oMaster.BillAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                    }
                    string shipaddr = string.Empty;
                    if (oMaster.ShipAddressInfo != null)
                    {
                        if (oMaster.ShipAddressInfo.Details != null && oMaster.ShipAddressInfo.Details.Count > 0)
                            shipaddr = oMaster.ShipAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                    }
                    string shipvia = string.Empty;
                    // Ship-via is the description of the ORD/SHIP_VIA app code that matches the
                    // first detail line's code. It falls back to the first code's description when
                    // nothing matches, and stays empty when the list is empty.
                    List<AppCodeParameters> appcodelst = APIGetAppCodes("ORD", "SHIP_VIA");
                    if (appcodelst != null && appcodelst.Count > 0)
                    {
                        AppCodeParameters appcode = appcodelst.Where(x => x.Code == oMaster.Details[0].ShipViaCodeString).FirstOrDefault();
                        if (appcode != null)
                            shipvia = appcode.Description;
                        else
                            shipvia = appcodelst[0].Description;
                    }
                    IARReceipt receipt = null;
                    // There is no break, so the last transaction carrying receipt info supplies
                    // the receipt.
                    for (int itemIndex = 0; itemIndex < oMaster.Transactions.Count; itemIndex++)
                    {
                        if (oMaster.Transactions[itemIndex].ReceiptInfo != null)
                        {
                            receipt = oMaster.Transactions[itemIndex].ReceiptInfo;
                        }
                    }
                    order = new OrderSummary();
                    // The balance is computed as total minus paid, so 100 and 60 give 40. The
                    // history list instead takes OrderBalance directly.
                    order.BalanceAmount = oMaster.TotalOrderAmount - oMaster.TotalOrderPaid;
                    order.BillAddress = billaddr;
                    order.CurrencyCode = oMaster.CurrencyCodeString;
                    order.MemberSavingsAmount = oMaster.TotalDiscountAmount;
                    order.NumberOfItems = (short)oMaster.Details.Count;
                    order.OrderNumber = oMaster.OrderNumber;
                    order.OrderDate = oMaster.OrderDate;
                    // The card shows the text after the last '*', so "****1234" gives "1234". With
                    // no '*', LastIndexOf returns -1 and the whole reference is kept.
                    order.PartialCrediCardNumber = (receipt != null && !string.IsNullOrWhiteSpace(receipt.CCReference)) ? receipt.CCReference.Substring(receipt.CCReference.LastIndexOf('*') + 1) : "";
                    order.ReceiptAmount = receipt != null ? receipt.ActualAmount : 0;
                    // Without a receipt the defaults are amount 0, currency "USD", the current
                    // time and an empty type.
                    order.ReceiptCurrency = receipt != null ? receipt.CurrencyCode : "USD";
                    order.ReceiptDate = receipt != null ? receipt.ReceiptDate : DateTime.Now;
                    order.ReceiptType = receipt != null ? receipt.ReceiptTypeCodeString : "";
                    // The shipping address comes from ShipAddressDetailInfo's label, or is empty
                    // when that is null.
                    order.ShipAddress = oMaster.ShipAddressDetailInfo != null ? oMaster.ShipAddressDetailInfo.AddressLabelWithoutAddressTypeCode : "";
                    order.ShippingAmount = oMaster.TotalShippingAmount;
                    order.ShipViaCode = shipvia;
                    order.TaxAmount = oMaster.TotalTaxAmount;
                    order.TotalAmount = oMaster.TotalOrderAmount;
                    order.Products = orderprods;
                    order.Coupons = couponlst;
                    order.OrderTrackNo = "";
                }
                // The result is stored under one fixed session key, even when it is null. It
                // overwrites any earlier summary, whatever the customer.
                HttpContext.Current.Session["OrderProducts"] = order;
                return order;

            }
            catch (Exception ex)
            {
                // Failures are only written to debug output, and null is returned.
                Debug.WriteLine("GetOrderSummary:" + ex.Message);
            }
            return null;
        }


        #endregion


    }
}
