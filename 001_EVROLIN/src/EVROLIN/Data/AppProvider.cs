/*
 * Wraps TIMSS API collections for a web storefront: it keeps the customer's web shopping cart,
 * pays open order lines with a credit card receipt, saves profile demographics, finds active
 * primary memberships, and caches stored credit cards in the session. Most methods follow one
 * pattern. They get a collection from TIMSS.Global.GetCollection with OrgId and OrgUnitId, add
 * filters, Fill it, change rows, then Save. Validation issues are turned into a MessageResult,
 * Response or AccountConfirmationInfo. AddToWebShoppingCart, SaveCustomerDemographics and
 * GetCustomerCC read or write the ASP.NET session, so they need HttpContext.Current with a
 * session. CheckIfCustomerIsMember calls GetActivePrimaryMembership, which in turn reads its rows
 * through GetOrderMembershipInfoViewListWithFilter.
 */
using App.BO;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Web;
using TIMSS.API.Core.Validation;
using TIMSS.Enumerations;


 namespace EVROLIN.Data {
     public partial class AppProvider {

        #region "Cart"

        /// <summary>
        /// Returns the WebShoppingCartItemId of the cart row for a meeting product. It reuses the
        /// customer's existing non-INV row for the same product, or creates a new row priced from
        /// APIGetMeetingDetail. It returns 0 when the collection save fails.
        /// </summary>
        public static long AddToWebShoppingCart(long ProductId, long parentProductId, string MasterCustomerId, string shipMasterId, string orderno = null, int olineno = 0, List<OrderEntryParametersForBadges> badges = null)
        {
            // The meeting detail is fetched before the cart lookup and supplies price, rate code
            // and rate structure, but only a newly created row takes those values; a reused row
            // keeps its stored price and rates.
            var meetingAPIdata = APIGetMeetingDetail(ProductId, shipMasterId, 0);
            TIMSS.API.WebInfo.IWebShoppingCartItems coll = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.WebInfo, "WebShoppingCartItems");
            // The filter loads every cart row of this master customer at sub customer 0, across
            // all workflows and order numbers, so the product match below can hit a row from an
            // earlier session.
            coll.Filter.Add("MasterCustomerId", MasterCustomerId);
            coll.Filter.Add("SubCustomerId", "0");
            coll.Fill();
            bool found = false;
            TIMSS.API.WebInfo.IWebShoppingCartItem cp = null;
            if (coll != null && coll.Count > 0)
            {
                // The first matching row wins; rows in the INV subsystem are passed over, so an
                // inventory line carrying the same product id is not taken as the meeting
                // registration.
                for (int i = 0; i < coll.Count; i++)
                {
                    if (coll[i].ProductId == ProductId && coll[i].Subsystem != "INV")
                    {
                        cp = coll[i];
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                cp = coll.AddNew();
                cp.MasterCustomerId = MasterCustomerId;
                cp.SubCustomerId = 0;
                cp.ShipMasterCustomerId = shipMasterId;
                cp.ShipSubCustomerId = 0;

                // The first new item of a session creates a GUID and stores it under ShoppingGUID;
                // later items read it back, so every item added in one session shares WorkflowId,
                // WorkflowName and both segment qualifiers.
                if (System.Web.HttpContext.Current.Session["ShoppingGUID"] == null)
                {
                    cp.WorkflowId = Guid.NewGuid().ToString();
                    cp.WorkflowName = cp.WorkflowId;
                    cp.SegmentQualifier1 = cp.WorkflowId;
                    cp.SegmentQualifier2 = cp.WorkflowId;
                    System.Web.HttpContext.Current.Session["ShoppingGUID"] = cp.WorkflowId;
                }
                else
                {
                    cp.WorkflowId = System.Web.HttpContext.Current.Session["ShoppingGUID"].ToString();
                    cp.WorkflowName = cp.WorkflowId;
                    cp.SegmentQualifier1 = cp.WorkflowId;
                    cp.SegmentQualifier2 = cp.WorkflowId;
                }
                cp.Amount = meetingAPIdata.YourPrice;
                // Any exception raised while setting ProductId is discarded here, and the
                // remaining fields are still filled in.
                try
                {
                    cp.ProductId = ProductId;
                }
                catch (Exception)
                {
                }
                cp.Subsystem = "MTG";
                cp.Quantity = 1;
                cp.RelatedWebShoppingCartItemId = parentProductId;
                cp.UmbrellaOptionProductId = 0;
                cp.DCDFileId = 0;
                cp.RateCode = meetingAPIdata.YourRateCode;
                cp.RateStructure = meetingAPIdata.YourRateStructure;
                cp.AddToOrderFlag = true;
                cp.HasValidScheduledPriceFlag = false;
                cp.OptedOutFlag = false;
                cp.WishListFlag = false;
                cp.ShippableFlag = true;
                cp.MbrSubBenefitFlag = true;
            }

            if (cp != null)
            {
                // An order link is written only when orderno is non-blank, so a call without one
                // leaves a reused row's existing OrderNumber and OrderLineNumber as they were.
                if (!String.IsNullOrWhiteSpace(orderno))
                {
                    cp.OrderNumber = orderno;
                    cp.OrderLineNumber = olineno;
                }

                // Existing badges are cleared on every call, so the badge set is replaced, not
                // merged; when badges is null or empty the row ends up with no badges at all.
                if (cp.ShoppingCartBadges != null && cp.ShoppingCartBadges.Count > 0)
                {
                    cp.ShoppingCartBadges.RemoveAll();
                }
                if (badges != null && badges.Count > 0)
                {
                    // The counter advances only for badges of this row's product. For example,
                    // with badges for products 5, 7, 5 and a row for product 5, the first gets
                    // SELF, the second is skipped, and the third gets GUEST.
                    int counter = 0;
                    foreach(var badge in badges)
                    {
                        if (cp.ProductId == badge.ProductId)
                        {
                            var newbadge = cp.ShoppingCartBadges.AddNew();
                            newbadge.WebShoppingCartItemId = cp.WebShoppingCartItemId;
                            newbadge.NickName = badge.NickName;
                            newbadge.FirstName = badge.FirstName;
                            newbadge.LastName = badge.LastName;
                            newbadge.FullName = badge.FullName;
                            newbadge.CompanyName = badge.Company;
                            newbadge.City = badge.City;
                            newbadge.State = badge.State;

                            newbadge.BadgeTypeCodeString = counter == 0 ? "SELF" : "GUEST";
                            counter++;
                        }
                    }
                }
                // Save runs on the whole collection, so any other pending change in it is written
                // together with this row; the item id is read only after a successful save.
                var result = coll.Save();   
                if (result)
                    return cp.WebShoppingCartItemId;
            }

            return 0;
        }

        /// <summary>
        /// Deletes every cart row of the customer whose ProductId matches, narrowed to one order
        /// when orderno is given. On success it reports Status true; otherwise it reports the
        /// concatenated FriendlyMessage texts, or a bare false when no issue was raised.
        /// </summary>
        public static MessageResult RemoveWebShoppingCartItemByOrderNo(long ProductId, string MasterCustomerId, string shipMasterId, string orderno = null, int orderLineNo = 1)
        {

            TIMSS.API.WebInfo.IWebShoppingCartItems coll = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.WebInfo, "WebShoppingCartItems");
            coll.Filter.Add("MasterCustomerId", MasterCustomerId);
            coll.Filter.Add("SubCustomerId", "0");
            if (!string.IsNullOrEmpty(orderno))
            {
                coll.Filter.Add("OrderNumber", orderno);
            }
            coll.Fill();
            // The i-- after Remove is needed because removal shifts later rows down one place.
            // With rows A and B both matching, removing A at index 0 moves B to 0, and the
            // decrement makes the loop look at index 0 again rather than skip B.
            for (int i = 0; i < coll.Count; i++)
            {
                if (coll[i].ProductId == ProductId)
                {
                    coll.Remove(coll[i]);
                    i--;
                }
            }

            // Save runs even when no row matched, and its result alone chooses the outcome.
            bool result = coll.Save();
            if (result == true)
            {
                return new MessageResult()
                {
                    Status = true
                };
            }
            else if (coll.ValidationIssues.Count > 0)
            {

                // Friendly messages are joined with no separator between them.
                string Errmsg = string.Empty;
                for (var i = 0; i < coll.ValidationIssues.Count; i++)
                {
                    Errmsg += coll.ValidationIssues[i].FriendlyMessage;
                }

                return new MessageResult()
                {
                    Status = false,
                    ErrorMessage = Errmsg
                };
            }
            return new MessageResult()
            {
                Status = false
            };
        }

        /// <summary>
        /// Builds and fills the cart collection for one customer. WorkflowId null or empty adds no
        /// workflow filter. The literal string "NULL" selects rows whose WorkflowId is empty. Any
        /// other value must match exactly. OrderNumber filters only when non-empty. Both public
        /// readers and DeleteFromShoppingCart rely on these rules.
        /// </summary>
        private static TIMSS.API.WebInfo.IWebShoppingCartItems GetShoppingCartAPI
            (string MasterCustomerId, int SubCustomerId, string WorkflowId, string OrderNumber)
        {
            TIMSS.API.WebInfo.IWebShoppingCartItems coll = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.WebInfo, "WebShoppingCartItems");
            coll.Filter.Add("MasterCustomerId", MasterCustomerId);
            coll.Filter.Add("SubCustomerId", SubCustomerId.ToString());
            if (!string.IsNullOrEmpty(WorkflowId))
            {
                if (WorkflowId == "NULL")
                    coll.Filter.Add("WorkflowId", QueryOperatorEnum.IsEmpty, null);
                else
                    coll.Filter.Add("WorkflowId", WorkflowId);
            }
            if (!string.IsNullOrEmpty(OrderNumber))
            {
                coll.Filter.Add("OrderNumber", OrderNumber);
            }
            coll.Fill();
            return coll;
        }

        /// <summary>
        /// Maps each matching cart row to an OrderEntryParameters carrying product, rate code, rate
        /// structure, price, short name and subsystem. Customer ids are not copied. When no row
        /// matches it returns null, not an empty list, so callers must check for null.
        /// </summary>
        public static List<OrderEntryParameters> GetShoppingCart(string MasterCustomerId, int SubCustomerId, string WorkflowId, string OrderNumber = null)
        {
            TIMSS.API.WebInfo.IWebShoppingCartItems coll = GetShoppingCartAPI(MasterCustomerId, SubCustomerId, WorkflowId, OrderNumber);
            if (coll != null && coll.Count > 0)
            {
                List<OrderEntryParameters> op = new List<OrderEntryParameters>();
                foreach (TIMSS.API.WebInfo.IWebShoppingCartItem item in coll)
                {
                    op.Add(
                        new OrderEntryParameters()
                        {
                            ProductId = item.ProductId,
                            RateCode = item.RateCode,
                            RateStructure = item.RateStructure,
                            Price = item.Amount,
                            Description = item.ShortName,
                            Subsystem = item.Subsystem
                        });
                }

                return op;
            }
            return null;
        }

        /// <summary>
        /// Removes every row selected by the GetShoppingCartAPI filters; note that OrderNumber
        /// comes before WorkflowId here, the reverse of GetShoppingCartAPI. With both left null,
        /// all cart rows of the customer and sub customer are removed. It returns true when nothing
        /// matched and false only when the save fails.
        /// </summary>
        public static bool DeleteFromShoppingCart
            (string MasterCustomerId, int SubCustomerId, string OrderNumber = null, string WorkflowId = null)
        {
            TIMSS.API.WebInfo.IWebShoppingCartItems coll = GetShoppingCartAPI(MasterCustomerId, SubCustomerId, WorkflowId, OrderNumber);
            if (coll != null && coll.Count > 0)
            {
                coll.RemoveAll();
                if (!coll.Save())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one new cart row per item to a fresh, unfilled collection, so it never merges with
        /// or updates rows already in the cart; a product already present gets a second row.
        /// OrderNumber, OrderLineNumber and WorkflowId apply alike to every item in the list. A
        /// null or empty list returns true without saving.
        /// </summary>
        public static bool AddToShoppingCart(List<OrderEntryParameters> items, string OrderNumber = null, string WorkflowId = null, int OrderLineNumber = 0)
        {
            if (items != null && items.Count > 0)
            {
                TIMSS.API.WebInfo.IWebShoppingCartItems coll = (TIMSS.API.WebInfo.IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.WebInfo, "WebShoppingCartItems");
                foreach (var p in items)
                {
                    TIMSS.API.WebInfo.IWebShoppingCartItem cp = coll.AddNew();
                    cp.MasterCustomerId = p.MasterCustomerId;
                    cp.SubCustomerId = p.SubCustomerId;
                    cp.ProductId = p.ProductId;
                    // An empty rate structure or rate code is not assigned, leaving the new row's
                    // default value in place.
                    if (!string.IsNullOrEmpty(p.RateStructure))
                    {
                        cp.RateStructure = p.RateStructure;
                    }
                    if (!string.IsNullOrEmpty(p.RateCode))
                    {
                        cp.RateCode = p.RateCode;
                    }
                    cp.Amount = p.Price;
                    if (!string.IsNullOrEmpty(OrderNumber))
                    {
                        cp.OrderNumber = OrderNumber;
                    }
                    // Zero or a negative value means no line number is set; a positive value is
                    // given to every item, so items of one call share the same order line number.
                    if (OrderLineNumber > 0)
                    {
                        cp.OrderLineNumber = OrderLineNumber;
                    }
                    if (!string.IsNullOrEmpty(WorkflowId))
                    {
                        cp.WorkflowId = WorkflowId;
                    }
                    // Subsystem comes from a separate product lookup for each item; when the
                    // lookup returns nothing, Subsystem stays unset on that row.
                    var product = HelperFunctions.getProductAPI(p.ProductId);
                    if (product != null && product.Count > 0 && product[0] != null)
                    {
                        cp.Subsystem = product[0].SubsystemString;
                    }
                }

                if (!coll.Save())
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Creates and saves an AR receipt that pays the listed order lines by credit card, and
        /// returns either a receipt summary or an AccountConfirmationInfo whose Message explains
        /// the failure. Card authorization runs before the save, so a declined card never reaches
        /// the database.
        /// </summary>
        public static AccountConfirmationInfo PayBalanceDue(string MasterCustomerId, int SubCustomerId,
            string Address1, string City, string State, string PostalCode, string CountryCode,
            string orderstopay, decimal Amount, string Type, string Name, string Number, string Cvv2, int Month, int Year)
        {
            if (!string.IsNullOrEmpty(orderstopay))
            {
                Tuple<string, int>[] orderlines = null;
                // orderstopay holds "order-line" pairs separated by "|". For example, "A1-1|A2-3"
                // becomes ("A1", 1) and ("A2", 3). An entry without exactly one "-" is skipped,
                // and a line number that does not parse becomes 0.
                string[] tmp = orderstopay.Split('|');

                if(tmp != null && tmp.Count() > 0)
                {
                   int cnt = 0;
                   orderlines = new Tuple<string, int>[tmp.Count()];
                   foreach(var x in tmp)
                   {
                        string[] pair = x.Split('-');
                        if (pair != null && pair.Length == 2)
                        {
                            var order = pair[0];
                            int orderline = 0;
                            int.TryParse(pair[1], out orderline);
                            orderlines[cnt] = new Tuple<string, int>(order, orderline);
                            cnt++;
                        }
                    }
                }

                // The call stops before building any receipt when no financial batch exists for
                // this organization unit.
                if(!TIMSS.Global.FinancialBatches.Exists(OrgId, OrgUnitId))
                {
                    return new AccountConfirmationInfo()
                    {
                        Message = "Cannot open eCommerce batch"
                    };
                }

                // The current eCommerce batch is set on the first organization unit record
                // returned; when the cache returns none, no batch is selected here.
                var AppOrgUnit = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);
                if (AppOrgUnit.Count > 0)
                {
                    AppOrgUnit[0].SetCurrentECommerceBatch();
                }
                
                TIMSS.API.AccountingInfo.IARReceipts coll = (TIMSS.API.AccountingInfo.IARReceipts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.AccountingInfo, "ARReceipts");
                // A receipt is built only when a card holder name is given; an empty Name falls
                // through to the generic "An Error Occured" result.
                if (!string.IsNullOrEmpty(Name))
                {
                    coll.AddNew();
                    var cp = coll[0];

                    cp.BillMasterCustomerId = MasterCustomerId;
                    cp.BillSubCustomerId = SubCustomerId;
                    cp.MasterCustomerId = MasterCustomerId;
                    cp.SubCustomerId = SubCustomerId;
                    // Type and the later status "A" are looked up by key in the code lists of the
                    // receipt fields.
                    cp.ReceiptTypeCode = cp.ReceiptTypeCode.List[Type].ToCodeObject();
                    cp.CCReferenceDecrypted = Number;
                    cp.CCAddress1 = Address1;
                    cp.CCCity = City;
                    cp.CCState = State;
                    cp.CCPostalCode = PostalCode;
                    cp.CCCountryCode = CountryCode;

                    // Expiration is stored as the first day of the given month; a Month outside 1
                    // to 12 or an invalid Year makes the DateTime constructor throw, and this
                    // method does not catch that.
                    cp.CCExpirationDate = new DateTime(Year, Month, 1);
                    if (!string.IsNullOrEmpty(Cvv2))
                        cp.Cvv2Number = Cvv2;
                    cp.CCName = Name;

                    // Order lines are attached first, then ActualAmount is set and ApplyCash is
                    // called with the same Amount.
                    cp.AddOrderLineToPayWithReceipt(orderlines);
                    cp.ActualAmount = Amount;
                    cp.ApplyCash(Amount);

                    bool bPassed = true;

                    // When the CreditCardAuthorization app setting equals OFF in any letter case,
                    // authorization is skipped and status "A" is set directly. When the setting is
                    // missing or holds any other value, AuthorizeCreditCard runs and a refusal
                    // returns before saving.
                    if (System.Configuration.ConfigurationManager.AppSettings["CreditCardAuthorization"] != null &&
                        System.Configuration.ConfigurationManager.AppSettings["CreditCardAuthorization"].ToUpper() == "OFF")
                    {
                        cp.ReceiptStatusCode = cp.ReceiptStatusCode.List["A"].ToCodeObject();
                    }
                    else
                    {
                         bPassed = cp.AuthorizeCreditCard();
                        if(!bPassed)
                        {
                            return new AccountConfirmationInfo()
                            {
                                Message = "Card does not authorize."
                            };
                        }
                    }

                    // A failed save or any validation issue is reported: with the issues' messages,
                    // or the generic error when a failed save raised none.
                    var bSaved = coll.Save();

                    if (!bSaved || coll.ValidationIssues.Count > 0)
                    {
                        var ValidationIssues = coll.ValidationIssues;
                        string emsg = ValidationIssues.Count > 0 ? "" : "An Error Occured";
                        foreach (IIssue x in ValidationIssues){
                            emsg += x.Message + "; ";
                        }
                        
                        return new AccountConfirmationInfo()
                        {
                            Message = emsg
                        };
                    }

                    // Confirmation lines are read from ReceiptOrderlineInfo after the save, with
                    // amounts formatted as currency in the current culture.
                    List<AccountConfirmationLine> lines = new List<AccountConfirmationLine>();

                    if (cp.ReceiptOrderlineInfo != null && cp.ReceiptOrderlineInfo.Count > 0)
                    {
                        foreach(TIMSS.API.AccountingInfo.IAROrderlineSummaryView rol in cp.ReceiptOrderlineInfo)
                        {
                            lines.Add(new AccountConfirmationLine()
                            {
                                OrderNumber = rol.OrderNumber,
                                OrderLineNumber = rol.OrderLineNumber.ToString(),
                                ShortName = rol.ShortName,
                                ActualAmount = rol.ActualAmount.ToString("C")
                            });
                        }
                    }
                    
                    // The summary echoes the requested Amount, not a value read back from the
                    // saved receipt.
                    return new AccountConfirmationInfo()
                    {
                        ReceiptNumber = cp.ReceiptNumber.ToString(),
                        Lines = lines,
                        Amount = Amount.ToString("C"),
                        ReceiptType = cp.ReceiptTypeDescription,
                        PartialCCAccountNumber = cp.PartialCCAccountNumber
                    };
                }   
            }
            else
            {
                return new AccountConfirmationInfo()
                {
                    Message = "Nothing to pay"
                };
            }

            return new AccountConfirmationInfo()
            {
                Message = "An Error Occured"
            };

        }

        #region Profile

        /// <summary>
        /// Saves the customer demographics.
        /// </summary>
        public static MessageResult SaveCustomerDemographics(Customer customer)
        {
            // Loads the single customer row, copies names, job function, job title and four code
            // values, then saves. Birth year is written through AddUpdateDemographicSubcode as its
            // own saved record, before the customer save and regardless of how that save ends.
            try
            {
                var customerColl = TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers") as TIMSS.API.CustomerInfo.ICustomers;
                customerColl.Filter.Add("MasterCustomerId", customer.MasterCustomerId);
                customerColl.Filter.Add("SubCustomerId", customer.SubCustomerId.ToString());
                customerColl.Fill();

                if (customerColl != null && customerColl.Count > 0)
                {
                    var customerObj = customerColl[0];
                    customerObj.FirstName = customer.FirstName;
                    // Blank middle or last names are stored as empty strings; the first name is
                    // copied exactly as given.
                    customerObj.MiddleName = string.IsNullOrWhiteSpace(customer.MiddleName) ? string.Empty : customer.MiddleName;
                    customerObj.LastName = string.IsNullOrWhiteSpace(customer.LastName) ? string.Empty : customer.LastName;

                    customerObj.JobFunctionCodeString = customer.JobFunction;
                    customerObj.PrimaryJobTitle = customer.JobTitle;

                    var rsp = AddUpdateDemographicSubcode(customer.MasterCustomerId, customer.SubCustomerId, "BIRTHYEAR", customer.BirthYear, true);

                    // A blank prefix, suffix, race or gender clears that code with ResetCodeValue;
                    // a non-blank value must be a key in the field's code list.
                    if (!string.IsNullOrWhiteSpace(customer.Prefix)) customerObj.NamePrefix = customerObj.NamePrefix.List[customer.Prefix].ToCodeObject(); else customerObj.NamePrefix.ResetCodeValue();
                    if (!string.IsNullOrWhiteSpace(customer.Suffix)) customerObj.NameSuffix = customerObj.NameSuffix.List[customer.Suffix].ToCodeObject(); else customerObj.NameSuffix.ResetCodeValue();
                    if (!string.IsNullOrWhiteSpace(customer.Race)) customerObj.EthnicityCode = customerObj.EthnicityCode.List[customer.Race].ToCodeObject(); else customerObj.EthnicityCode.ResetCodeValue();
                    if (!string.IsNullOrWhiteSpace(customer.Gender)) customerObj.GenderCode = customerObj.GenderCode.List[customer.Gender].ToCodeObject(); else customerObj.GenderCode.ResetCodeValue();

                    // Save is attempted only when the customer is valid; an invalid customer or a
                    // failed save falls through to the issue handling below.
                    bool valid = customerObj.IsValid();
                    if (valid)
                    {
                        bool rslt = customerColl.Save();
                        if (rslt) return new MessageResult() { Status = true };
                    }

                    if (customerColl.ValidationIssues.Count > 0)
                    {
                        var errmsg = string.Empty;
                        for (var i = 0; i < customerColl.ValidationIssues.Count; i++)
                        {
                            // The issue whose key contains UpdateJobTitleOnAddressesIssue is
                            // answered No instead of being reported, so on its own it does not
                            // block the save.
                            if (customerColl.ValidationIssues[i].Key.Contains("UpdateJobTitleOnAddressesIssue"))
                            {
                                var r1 = new IssueResponse(StandardResponseEnum.No);
                                customerColl.ValidationIssues[i].Responses.SelectedResponse = r1;
                            }
                            else{
                                errmsg += customerColl.ValidationIssues[i].Message + Environment.NewLine;
                            }
                        }

                        // Any other issue fails the save, reported with its text.
                        if (errmsg.Length > 0)
                        {
                            // Any issue other than the job title one fails the call.
                            return new MessageResult()
                            {
                                Status = false,
                                ErrorMessage = errmsg
                            };
                        }

                        // After the job title issue is answered, the save is tried a second time
                        // and its result is returned; the session's cached CustomerAddresses entry
                        // is dropped either way.
                        bool rslt2 = customerColl.Save();
                        HttpContext.Current.Session["CustomerAddresses"] = null;
                        return new MessageResult() { Status = rslt2 };
                    }
                }

                // This result is also reached when the customer was invalid or the save failed
                // without any validation issue, so "Customer not found" is returned in those cases
                // too.
                return new MessageResult() { Status = false, ErrorMessage = "Customer not found" };
            }
            catch (Exception ex)
            {
                // Any exception, including one from a code list lookup, is turned into a failed
                // result carrying its message.
                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Adds the update demographic subcode.
        /// </summary>
        /// <param name="MasterCustomerId">The master customer identifier.</param>
        /// <param name="SubCustomerId">The sub customer identifier.</param>
        /// <param name="DemographicCode">The demographic code.</param>
        /// <param name="DemographicSubcode">The demographic subcode.</param>
        /// <param name="isDemographicUnique">Whether the customer holds only one subcode for this demographic code.</param>
        public static Response AddUpdateDemographicSubcode(string MasterCustomerId, int SubCustomerId, string DemographicCode, string DemographicSubcode, bool isDemographicUnique = false)
        {
            // When isDemographicUnique is true, the filter uses only the demographic code and the
            // first row found gets the new subcode. For example, a BIRTHYEAR row holding 1980
            // becomes 1985. Otherwise the subcode is part of the filter, and a new row is added
            // when no row matches exactly. Exceptions are logged through LogWriter and returned as
            // a failed Response.
            try
            {
                var coll = (TIMSS.API.CustomerInfo.ICustomerDemographics)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics");
                coll.Filter.Add("MasterCustomerId", MasterCustomerId);
                coll.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                coll.Filter.Add("DemographicCode", DemographicCode);
                if (!isDemographicUnique) coll.Filter.Add("DemographicSubcode", DemographicSubcode);
                coll.Fill();

                bool isUpdated = false;
                TIMSS.API.CustomerInfo.ICustomerDemographic update = null;

                if (coll != null && coll.Count > 0)
                {
                    if (isDemographicUnique)
                    {
                        update = coll[0];
                        isUpdated = true;
                    }
                    else
                    {
                        // Every row is scanned, so when several rows match, the last one is the
                        // one updated.
                        for (var i = 0; i < coll.Count; i++)
                        {
                            var cd = coll[i];
                            if (cd.DemographicSubcodeString == DemographicSubcode)
                            {
                                isUpdated = true;
                                update = coll[i];
                            }
                        }
                    }
                }

                if (isUpdated)
                {
                  update.DemographicSubcode = update.DemographicSubcode.List[DemographicSubcode].ToCodeObject();
                }
                else
                {
                    // No existing row qualified, so a new demographic row is added; both the code
                    // and the subcode must be keys in their code lists.
                    update = coll.AddNew();
                    update.MasterCustomerId = MasterCustomerId;
                    update.SubCustomerId = SubCustomerId;
                    update.DemographicCode = update.DemographicCode.List[DemographicCode].ToCodeObject();
                    update.DemographicSubcode = update.DemographicSubcode.List[DemographicSubcode].ToCodeObject();
                }

                if (coll.Save())
                {
                    return new Response()
                    {
                        Success = true
                    };
                }
                else if (coll.ValidationIssues != null && coll.ValidationIssues.Count > 0)
                {
                    var err = "";
                    foreach (IIssue x in coll.ValidationIssues)
                    {
                        err += x.Message + ";";
                    }

                    return new Response()
                    {
                        Success = false,
                        ErrorMessage = err
                    };
                }
            }
            catch (Exception ex)
            {
                var lw = new LogWriter(ex);
                return new Response()
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }

            // Null is returned when the save fails without raising any validation issue, so
            // callers must handle a null Response as well as Success false.
            return null;
           
        }

        /// <summary>
        /// Returns true when GetActivePrimaryMembership, called with pFilterForOrgUnit false, finds
        /// at least one row, so membership counts only in this organization and organization unit;
        /// exceptions reach the caller.
        /// </summary>
        public static bool CheckIfCustomerIsMember(string MasterCustomerId, int SubCustomerId)
        {
            try
            {
                TIMSS.API.OrderInfo.IOrderMembershipInfoViewList MembershipsOrderView = null;

                MembershipsOrderView = GetActivePrimaryMembership(false, MasterCustomerId, SubCustomerId);
                if (MembershipsOrderView.Count > 0)
                    return true;
            }
            catch (Exception)
            {
                throw;
            }

            return false;
        }

        /// <summary>
        /// Gets a list of OM rows
        /// </summary>
        /// <returns>ordermembership collection</returns>
        public static TIMSS.API.OrderInfo.IOrderMembershipInfoViewList GetOrderMembershipInfoViewListWithFilter(
            string MasterCustomerId, int SubCustomerId, bool pIgnoreContext = false)
        {
            // Reads the membership order view for orders shipped to this master customer at sub
            // customer 0, sorted by OrderDate, with pIgnoreContext passed on to Fill.
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList coll = null;
            if (coll == null)
            {
                coll = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");
                TIMSS.API.OrderInfo.IOrderMembershipInfoViewList memview = coll;
                TIMSS.API.Core.IFilter Filter = memview.Filter;
                // The raw filter expression embeds the id through QuoteString, so the id is quoted
                // inside the filter text.
                Filter.Add(new TIMSS.API.Core.FilterItem("ship_master_customer_id=" + TIMSS.Common.Functions.QuoteString(MasterCustomerId)));
                Filter.Add(new TIMSS.API.Core.FilterItem("ship_sub_customer_id=0"));
                memview.SortProperties.Add("OrderDate");
                memview.Fill(pIgnoreContext);
            }
            return coll;
        }

        /// <summary>
        /// Keeps membership rows with line status A, a fulfill status containing A, X, T or G, a
        /// grace date on or after the server's current date, both primary flags set, and this
        /// OrgId. Individual memberships are returned in preference to corporate ones, sorted so
        /// that the latest cycle end date comes first. When nothing qualifies it returns the
        /// corporate collection, which may be empty.
        /// </summary>
        public static TIMSS.API.OrderInfo.IOrderMembershipInfoViewList GetActivePrimaryMembership(bool pFilterForOrgUnit, string MasterCustomerId, int SubCustomerId)
        {
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList coll = null;
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList activePrimaryMemberships = null;
            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList corporateActivePrimaryMemberships = null;

            activePrimaryMemberships = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");
            corporateActivePrimaryMemberships = (TIMSS.API.OrderInfo.IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");

            TIMSS.API.OrderInfo.IOrderMembershipInfoViewList membership = GetOrderMembershipInfoViewListWithFilter(MasterCustomerId, SubCustomerId, pFilterForOrgUnit);
            foreach (TIMSS.API.OrderInfo.IOrderMembershipInfoView row in membership)
            {
                // IndexOfAny tests each character, so a multi-character fulfill status qualifies
                // if any of its letters is A, X, T or G. A grace date that fell yesterday excludes
                // the row.
                if ((row.LineStatusCode == "A" &&
                     (row.FulfillStatusCode.IndexOfAny(new[] { 'A', 'X', 'T', 'G' }) != -1) &&
                     (row.GraceDate >= TIMSS.Global.App.ServerDateTime.Date) &&
                     row.PrimaryAssociationFlag &&
                     row.PrimaryLevelFlag) && row.OrganizationId == OrgId)
                {
                    // When pFilterForOrgUnit is false, the row must also belong to this OrgUnitId;
                    // when it is true, rows from any organization unit of the organization are
                    // accepted. The same flag is passed down as the view's pIgnoreContext.
                    if (!pFilterForOrgUnit)
                    {
                        if (row.OrganizationUnitId == OrgUnitId)
                        {
                            // An empty CorporateMasterCustomerID marks an individual membership;
                            // any other value sends the row to the corporate list.
                            if (row.CorporateMasterCustomerID.Length == 0)
                            {
                                activePrimaryMemberships.Add(row);
                            }
                            else
                            {
                                corporateActivePrimaryMemberships.Add(row);
                            }
                        }
                    }
                    else
                    {
                        if (row.CorporateMasterCustomerID.Length == 0)
                        {
                            activePrimaryMemberships.Add(row);
                        }
                        else
                        {
                            corporateActivePrimaryMemberships.Add(row);
                        }
                    }
                }
            }

            // Corporate memberships are used only when no individual membership qualified.
            if (activePrimaryMemberships != null && activePrimaryMemberships.Count > 0)
            {
                coll = activePrimaryMemberships;
            }
            else
            {
                coll = corporateActivePrimaryMemberships;
            }

            if (coll != null && coll.Count > 0)
            {
                // The three sorts run in sequence, so the last key ends up dominant: the row
                // with the latest cycle end date comes first.
                coll.Sort("OrderLineNumber", System.ComponentModel.ListSortDirection.Ascending);
                coll.Sort("OrderNumber", System.ComponentModel.ListSortDirection.Descending);
                coll.Sort("CycleEndDate", System.ComponentModel.ListSortDirection.Descending);
            }

            return coll;
        }

        #endregion


        /// <summary>
        /// Builds a list of the customer's stored credit cards and caches it in the session under
        /// CustomerCreditCards. Once that entry exists, later calls read it back without checking
        /// masterid, so the cache is per session, not per customer. An empty list is cached too, so
        /// a customer without cards is not queried again in that session.
        /// </summary>
        public static void GetCustomerCC(string masterid, int subcustomerid)
        {
            List<CreditCardDetails> ccc = new List<CreditCardDetails>();
            try
            {
                if (HttpContext.Current.Session["CustomerCreditCards"] == null)
                {
                    TIMSS.API.CustomerInfo.ICustomers coll = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
                    // The customer is filled directly by master and sub customer id, with no
                    // filter objects.
                    coll.Fill(masterid, subcustomerid);

                    if (coll != null && coll.Count > 0)
                    {
                        var cp = coll[0];
                        if (cp.CreditCards != null && cp.CreditCards.Count > 0)
                        {
                            // Cards are collected only when the first card has a positive profile
                            // id; in that case every card in the list is copied, whatever its own
                            // profile id.
                            if (cp.CreditCards[0].CustomerCreditCardProfileId > 0)
                            {
                                for (var i = 0; i < cp.CreditCards.Count; i++)
                                {
                                    ccc.Add(new CreditCardDetails()
                                    {
                                        EntityGUID = cp.CreditCards[i].Guid,
                                        MasterCustomerId = cp.CreditCards[i].MasterCustomerId,
                                        SubCustomerId = cp.CreditCards[i].SubCustomerId,
                                        OrganizationId = cp.CreditCards[i].OrganizationId,
                                        OrganizationUnitId = cp.CreditCards[i].OrganizationUnitId,
                                        AddedBy = cp.CreditCards[i].AddedBy,
                                        ChangedBy = cp.CreditCards[i].ChangedBy,
                                        CreditCardType = cp.CreditCards[i].CreditCardType,
                                        PartialCardNumber = cp.CreditCards[i].PartialCCAccountNumber,
                                        NameOnCard = cp.CreditCards[i].CCName,
                                        ExpirationDate = cp.CreditCards[i].CCExpirationDate,
                                        ReceiptTypeCodeString = cp.CreditCards[i].ReceiptTypeCodeString,
                                        CCProfileId = cp.CreditCards[i].CustomerCreditCardProfileId
                                    });
                                }
                            }
                        }
                    }
                    HttpContext.Current.Session["CustomerCreditCards"] = ccc;
                }
                else
                {
                    ccc = (List<CreditCardDetails>)HttpContext.Current.Session["CustomerCreditCards"];
                }
            }
            catch (Exception)
            {               
                throw;
            }
        }

    }

}
