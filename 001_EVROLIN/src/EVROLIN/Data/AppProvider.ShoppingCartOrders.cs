/*
 * Turns a customer's stored web cart rows into a TIMSS order and keeps cart rows, order lines and
 * customer addresses in step, all through TIMSS collections. Each method follows the same pattern:
 * GetCollection, Filter.Add, Fill, change the rows, then Save. CreateOrderFromShoppingCart reopens
 * the order whose number a cart row carries, if there is one, and adds cart items in three passes:
 * membership parents, other parents, then children. It then validates, puts the order collection
 * in session under "OrderMasters" and returns a summary. The removal and update methods edit
 * WebShoppingCartItems rows, and RemoveWebCartItems also strips matching lines from existing
 * orders.
 */
using App.BO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using TIMSS.API.WebInfo;
using TIMSS.API.OrderInfo;
using System.Runtime.Caching;
using Task = System.Threading.Tasks.Task;
using System.Data.SqlClient;
using Address = App.BO.Address;
using TIMSS.API.Core.Validation;
using System.Web.UI;
using System.Web;
using System.Web.SessionState;
using System.Transactions;


namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Builds or extends an order from the customer's cart and returns per-line and total
        /// figures along with the validation issues that need a user response. An empty or missing
        /// cart throws, and a null return comes only when the order collection ends up with no
        /// rows.
        /// </summary>
        public static EntireOrderSummaryParameters CreateOrderFromShoppingCart(string masterCustomerID, int? subCustomerID
         , string anonymousUserID, string workflowName, string workflowID, string segmentQualifier1, string segmentQualifier2,
         Boolean PreviewMode, string shipPostalCode, string shipCountry)
        {
            IOrderMasters io = null; string existingOrderNumber = string.Empty; string marketCode = string.Empty;
            int subCustomerIdOrZero = 0;
            List<ValidationIssue> vi = new List<ValidationIssue>();
            HttpContext hc = HttpContext.Current;
            // A null subCustomerID compares as false here, so subCustomerIdOrZero stays 0.
            if (subCustomerID > 0)
            {
                subCustomerIdOrZero = (int)subCustomerID;
            }

            // Cart rows are fetched by the customer pair only; anonymousUserID is not passed on.
            var shoppingCarts = GetShoppingCartItems(masterCustomerID, subCustomerIdOrZero, null, null, null, null, null, "");


            if (!(shoppingCarts == null || shoppingCarts.Count == 0))
            {
                io = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");
                io.CreateOrderInPreviewMode = PreviewMode;
                // Takes the first non-empty order number among the cart rows, or null when none
                // has one, which decides whether an existing order is reopened.
                existingOrderNumber = shoppingCarts.Where(cartItem => cartItem.OrderNumber.Length > 0)
                    .Select(cartItem => cartItem.OrderNumber)

                    .FirstOrDefault();

                // The first non-empty market code, applied to the order later only when the
                // collection holds exactly one order master.
                marketCode = shoppingCarts.Where(cartItem => cartItem.MarketCode.Length > 0)
                    .Select(cartItem => cartItem.MarketCode)
                    .FirstOrDefault();
                // Defaults for the membership line's cycle date and original-order reference,
                // replaced only if an existing order holds a membership parent line.
                DateTime oldDate = DateTime.Now;
                string oldRef = null;
                int oldRefNo = 0;
                bool hasMemberProduct = false;
                if (!string.IsNullOrWhiteSpace(existingOrderNumber))
                {
                    io.Filter.Add("OrderNumber", existingOrderNumber);
                    io.Fill();
                    if (io != null && io.Count > 0)
                    {
                        if (io[0].Details != null && io[0].Details.Count > 0)
                        {
                            int indexOfMembershipLine = -1;
                            for (int i = 0; i < io[0].Details.Count; i++)
                            {

                                // A membership parent line is an MBR line whose product class is
                                // not SIAG and which is its own related line. Only the first such
                                // line is captured, and it is removed below so that the membership
                                // re-added from the cart takes its place.
                                if (io[0].Details[i].Subsystem == "MBR" && io[0].Details[i].Product.ProductClassCodeString != "SIAG" && io[0].Details[i].OrderLineNumber == io[0].Details[i].RelatedLineNumber)
                                {
                                    hasMemberProduct = true;
                                    oldDate = io[0].Details[i].CycleBeginDate;
                                    oldRef = io[0].Details[i].OriginalOrderNumber;
                                    oldRefNo = io[0].Details[i].OriginalOrderLineNumber;
                                    indexOfMembershipLine = i;
                                    break;
                                }
                            }
                            // Removal happens after the loop so the loop index is not disturbed.
                            if (indexOfMembershipLine >= 0)
                                io[0].Details.RemoveAt(indexOfMembershipLine);
                        }

                    }
                }

                // First handle MBR since they may add non-memberonlyflag products on which these products are dependent on
                var membershipParentItems = shoppingCarts.Where(cartItem => cartItem.Subsystem == "MBR" && cartItem.MembersOnlyFlag == false
                        && (cartItem.RelatedWebShoppingCartItemId == 0 || cartItem.RelatedWebShoppingCartItemId == cartItem.WebShoppingCartItemId));

                if (!(membershipParentItems == null || membershipParentItems.Count() == 0))
                {


                    AddProductsToOrder(io, membershipParentItems.ToList(), existingOrderNumber, masterCustomerID, subCustomerIdOrZero,
                        segmentQualifier1, segmentQualifier2, shipPostalCode, shipCountry);
                }

                // Parents are rows whose RelatedWebShoppingCartItemId is 0 or points at
                // themselves. For example, row 7 with related id 7 is a parent here, while row 8
                // with related id 7 is a child handled in the third pass. Members-only MBR rows
                // fall in this pass rather than the first.
                var otherParentItems = shoppingCarts.Where(cartItem => (cartItem.Subsystem != "MBR" || (cartItem.Subsystem == "MBR" && cartItem.MembersOnlyFlag == true))
                         && (cartItem.RelatedWebShoppingCartItemId == 0 || cartItem.RelatedWebShoppingCartItemId == cartItem.WebShoppingCartItemId));

                if (!(otherParentItems == null || otherParentItems.Count() == 0))
                {
                    AddProductsToOrder(io, otherParentItems.ToList(), existingOrderNumber, masterCustomerID, subCustomerIdOrZero,
                        segmentQualifier1, segmentQualifier2, shipPostalCode, shipCountry);
                }


                // Child rows go last so their parent lines are already on the order when they are
                // added.
                AddProductsToOrder(io, shoppingCarts.Where(cartItem => cartItem.RelatedWebShoppingCartItemId > 0 && cartItem.RelatedWebShoppingCartItemId != cartItem.WebShoppingCartItemId).ToList()
                    , existingOrderNumber, masterCustomerID, subCustomerIdOrZero, segmentQualifier1, segmentQualifier2
                    , shipPostalCode, shipCountry);

                if (!string.IsNullOrWhiteSpace(existingOrderNumber))
                {
                    // The captured cycle begin date and original order references are copied onto
                    // every detail line of the reopened order, not only membership lines.
                    if (hasMemberProduct)
                    {
                        for (int i = 0; i < io[0].Details.Count; i++)
                        {
                            io[0].Details[i].CycleBeginDate = oldDate;
                            io[0].Details[i].OriginalOrderNumber = oldRef;
                            io[0].Details[i].OriginalOrderLineNumber = oldRefNo;
                        }
                    }
                }
                TIMSS.API.User.OrderInfo.OrderMaster om = null;


                // The return value is not used. Convert.ToInt32 on a null int? yields 0.
                GetDemographicEC(masterCustomerID, Convert.ToInt32(subCustomerID), "MTG_EC", "NAME");
                om = (TIMSS.API.User.OrderInfo.OrderMaster)io[0];
                // Market code and DeferOrderCalculations=false are set only when a single order
                // master was produced.
                if (io.Count == 1)
                {
                    if (!string.IsNullOrEmpty(marketCode))
                    {
                        io[0].MarketCode = marketCode;
                    }

                    io[0].DeferOrderCalculations = false;
                }
            }
            else
                throw new Exception("could not find shopping cart item(s), hence cannot create order");


            // Issues are read only when Validate fails. InvalidCustomerAddressIssue is answered Ok
            // automatically; every other issue is copied into vi and its message appended to
            // strMsg.
            if (io.Validate() == false && io.ValidationIssues.Count > 0)
            {

                string strMsg = string.Empty;
                for (int i = 0; i <= io.ValidationIssues.Count - 1; i++)
                {
                    if (io.ValidationIssues[i].Key.Contains("InvalidCustomerAddressIssue"))
                    {

                        IssueResponse myIssueResponse = new IssueResponse(StandardResponseEnum.Ok);
                        io.ValidationIssues[i].Responses.SelectedResponse = myIssueResponse;

                    }
                    else
                    {
                        strMsg = strMsg + io.ValidationIssues[i].Message + Environment.NewLine;
                        List<ResponseOption> listRespOptions = new List<ResponseOption>();
                        for (int j = 0; j < io.ValidationIssues[i].Responses.Count; j++)
                        {

                            // The first response offered by TIMSS becomes the default, and the
                            // issue's SelectedResponse is set from that default.
                            listRespOptions.Add(new ResponseOption() { Text = io.ValidationIssues[i].Responses[j].Description, Value = io.ValidationIssues[i].Responses[j].Value, IsDefault = j == 0 });
                        }
                        vi.Add(new ValidationIssue()
                        {
                            Caption = io.ValidationIssues[i].Caption,
                            FriendlyMessage = io.ValidationIssues[i].FriendlyMessage,
                            Key = io.ValidationIssues[i].Key,
                            Message = io.ValidationIssues[i].Message,
                            Responded = io.ValidationIssues[i].Responded,
                            ResponseOptions = listRespOptions,
                            ResponseRequired = io.ValidationIssues[i].ResponseRequired,
                            Severity = Convert.ToInt32(io.ValidationIssues[i].Severity),
                            SeverityDescription = io.ValidationIssues[i].Severity.ToString(),
                            SelectedResponse = (listRespOptions != null && listRespOptions.Count > 0) ? listRespOptions.Where(x => x.IsDefault).FirstOrDefault<ResponseOption>().Value : string.Empty,
                            Name = io.ValidationIssues[i].Message,
                            Category = io.ValidationIssues[i].Key
                        });
                    }
                }
                if (strMsg.Length == 0)
                {
                    hc.Session["OrderMasters"] = io;
                }

            }
            // The collection is stored in session under "OrderMasters" whatever the validation
            // outcome.
            hc.Session["OrderMasters"] = io;
            if (io != null && io.Count > 0)
            {
                var orderMaster = io[0];
                var rtnOrdSumParams = new EntireOrderSummaryParameters();
                rtnOrdSumParams.BillMasterCustomerId = orderMaster.BillMasterCustomerId;
                rtnOrdSumParams.BillSubCustomerId = orderMaster.BillSubCustomerId;
                rtnOrdSumParams.OrderNumber = orderMaster.OrderNumber;
                rtnOrdSumParams.ValidationIssues = vi;
                rtnOrdSumParams.Details = new List<OrderDetailSummaryParameters>();
                string shipviacode = string.Empty;
                decimal depPmt = 0;
                decimal pmt = 0;
                int depositExists = 0;
                // Each order detail becomes one summary line. Payments are netted per line against
                // transactions that have a receipt number.
                if (orderMaster.Details.Count > 0)
                {
                    for (int i = 0; i < orderMaster.Details.Count; i++)
                    {
                        var oDetails = new OrderDetailSummaryParameters();
                        oDetails.EventDate = orderMaster.Details[i].ScheduleStartDate.ToShortDateString();
                        oDetails.ShipMasterCustomerId = orderMaster.Details[i].ShipMasterCustomerId;
                        oDetails.ShipSubCustomerId = orderMaster.Details[i].ShipSubCustomerId;
                        oDetails.MarketCode = orderMaster.Details[i].MarketCode;
                        oDetails.OrderLineNumber = orderMaster.Details[i].OrderLineNumber;
                        oDetails.ParentProduct = orderMaster.Details[i].ParentProduct;
                        oDetails.ProductCode = orderMaster.Details[i].ProductCode;
                        oDetails.ProductDescription = orderMaster.Details[i].Description;
                        oDetails.ProductId = orderMaster.Details[i].ProductId;
                        oDetails.ProductTypeCode = orderMaster.Details[i].ProductTypeCodeString;
                        oDetails.Quantity = orderMaster.Details[i].OrderQuantity;
                        oDetails.RateCode = orderMaster.Details[i].RateCodeString;
                        oDetails.RateStructure = orderMaster.Details[i].RateStructureString;
                        oDetails.OrderNumber = orderMaster.Details[i].OrderNumber;
                        oDetails.RelatedLineNumber = orderMaster.Details[i].RelatedLineNumber;
                        oDetails.Subsystem = orderMaster.Details[i].Subsystem;
                        // An MTG line with product type M sets depositExists.
                        if (orderMaster.Details[i].Subsystem == "MTG" && orderMaster.Details[i].ProductTypeCodeString == "M")
                            depositExists = 1;
                        // True when a cart row with the same ProductId exists and its OrderNumber
                        // is not null. With no matching row, FirstOrDefault gives null, so the
                        // result is false.
                        oDetails.IsInCart = shoppingCarts
                                                    .Where(cartItem => cartItem.ProductId == oDetails.ProductId).Select(cartItem => cartItem.OrderNumber).FirstOrDefault() != null;
                        if (orderMaster.Transactions != null && orderMaster.Transactions.Count > 0)
                        {
                            for (int j = 0; j < orderMaster.Transactions.Count; j++)
                            {
                                // pmt subtracts each receipted payment on this line. Payment
                                // amounts of -40 and -60 give pmt = 100.
                                if (orderMaster.Transactions[j].ReceiptNumber > 0 &&
                                    orderMaster.Transactions[j].OrderLineNumber == oDetails.OrderLineNumber)

                                {
                                    pmt -= orderMaster.Transactions[j].PaymentAmount;
                                }

                            }
                        }
                        // When the receipted total equals the line's BaseTotalAmount, the line
                        // shows a unit price of 0. Otherwise the base unit price is used. In the
                        // example, BaseTotalAmount 100 and pmt 100 give UnitPrice 0.
                        if (orderMaster.Details[i].BaseTotalAmount == pmt)
                            oDetails.UnitPrice = 0;
                        else
                            oDetails.UnitPrice = orderMaster.Details[i].BaseUnitPrice;
                        // The line's receipted amount is added to depPmt, and pmt is reset before
                        // the next line.
                        depPmt = depPmt + pmt;
                        pmt = 0;

                        // For a fully matched line the total is 0. Otherwise quantity 3 at 20
                        // gives 60.
                        oDetails.TotalLinePrice = (decimal)oDetails.Quantity * oDetails.UnitPrice;

                        // When several lines carry a ship-via code, the last non-empty one wins.
                        if (!string.IsNullOrWhiteSpace(orderMaster.Details[i].ShipViaCodeString))
                        {
                            shipviacode = orderMaster.Details[i].ShipViaCodeString;
                        }

                        rtnOrdSumParams.Details.Add(oDetails);
                    }
                }


                rtnOrdSumParams.TotalOrderAmount = orderMaster.TotalOrderAmount;
                // TotalAmountPaid is the sum of the per-line pmt values. With an order total of
                // 250 and depPmt 100, OrderBalance is 150.
                rtnOrdSumParams.TotalAmountPaid = depPmt;
                rtnOrdSumParams.OrderBalance = orderMaster.TotalOrderAmount - depPmt;
                rtnOrdSumParams.TotalProductAmount = orderMaster.TotalProductAmount;
                rtnOrdSumParams.TotalShippingAmount = orderMaster.TotalShippingAmount;
                rtnOrdSumParams.TotalTaxAmount = orderMaster.TotalTaxAmount;
                rtnOrdSumParams.TotalUnitPrice = orderMaster.TotalUnitPrice;

                // Counts cart rows, not order lines, so it can differ from Details.Count.
                rtnOrdSumParams.ItemsCount = shoppingCarts.Count;
                rtnOrdSumParams.ShipViaCode = shipviacode;
                return rtnOrdSumParams;
            }
            else return null;
        }




        /// <summary>
        /// Deletes the cart rows selected by WebShoppingCartItem through an In filter, and pulls
        /// any row tied to an order out of that order first. The filter uses only the item ids.
        /// Returns true only when rows were found and Save succeeds. Exceptions are written to the
        /// console and give false.
        /// </summary>
        public static bool RemoveWebCartItems(string MasterCustomerId, int SubCustomerId, string WebShoppingCartItem)
        {
            try
            {
                IWebShoppingCartItems WebcartItems = (IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
                WebcartItems.Filter.Add("WebShoppingCartItemId", TIMSS.Enumerations.QueryOperatorEnum.In, WebShoppingCartItem.ToString());
                WebcartItems.Fill();
                if (WebcartItems != null && WebcartItems.Count > 0)
                {
                    // Removes the head row until the collection is empty, so the changing index is
                    // never a problem. Each order-line removal saves on its own, before the cart
                    // Save, and its result is not checked.
                    while (WebcartItems.Count > 0)
                    {
                        string OrderNumber = WebcartItems[0].OrderNumber;
                        if (!string.IsNullOrWhiteSpace(OrderNumber))
                        {
                            bool result = RemoveItemFromExistingOrder(OrderNumber, WebcartItems[0].ProductId);
                        }
                        WebcartItems.Remove(WebcartItems[0]);
                    }



                    bool isSaveSuccessful = WebcartItems.Save();
                    if (isSaveSuccessful)
                        return true;
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }

            return false;
        }


        /// <summary>
        /// Same deletion as RemoveWebCartItems but leaves orders untouched. Any exception is
        /// swallowed and yields false.
        /// </summary>
        public static bool RemoveProductWebCartItems(string MasterCustomerId, int SubCustomerId, string WebShoppingCartItem)
        {
            try
            {
                IWebShoppingCartItems WebcartItems = (IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
                WebcartItems.Filter.Add("WebShoppingCartItemId", TIMSS.Enumerations.QueryOperatorEnum.In, WebShoppingCartItem.ToString());
                WebcartItems.Fill();
                if (WebcartItems != null && WebcartItems.Count > 0)
                {
                    while (WebcartItems.Count > 0)
                    {
                        WebcartItems.Remove(WebcartItems[0]);
                    }
                    bool isSaveSuccessful = WebcartItems.Save();
                    if (isSaveSuccessful)
                        return true;

                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Removes the first line of order orderno whose ProductId matches. If that leaves no
        /// lines, the whole order master is removed from the collection. Save runs only when
        /// IsValid held, and IsValid is checked before the empty master is removed. A missing
        /// order, a failed save or an exception returns false. If no line matches, the unchanged
        /// order is still validated and saved.
        /// </summary>
        public static bool RemoveItemFromExistingOrder(string orderno, long prodid)
        {
            try
            {
                IOrderMasters mio = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMasters");

                mio.Filter.Add("OrderNumber", orderno);
                mio.Fill();

                if (mio != null && mio.Count > 0)
                {

                    if (mio[0].Details != null && mio[0].Details.Count > 0)
                    {
                        for (int i = 0; i < mio[0].Details.Count; i++)
                        {
                            if (mio[0].Details[i].ProductId == prodid)
                            {
                                mio[0].Details.Remove(mio[0].Details[i]);
                                break;
                            }
                        }
                        bool bValidate = mio.IsValid();

                        bool result = false;
                        // When no detail lines remain, the order master itself is removed from the
                        // collection.
                        if (mio[0].Details.Count == 0)
                        {
                            mio.Remove(mio[0]);
                        }

                        if (bValidate)
                            result = mio.Save();

                        // A failed or skipped save returns false either way, whether or not issues
                        // were recorded.
                        if (!result && mio.ValidationIssues.Count > 0)
                        {
                            return false;
                        }

                        return result;

                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Empties every cart row of a customer, or of the anonymous session when isAnnonymousUser
        /// is set. In that case the session's ShoppingGUID replaces masterCustomerId and is matched
        /// on AnonymousUserId. A missing ShoppingGUID throws. Save runs even when nothing was
        /// filled, and exceptions are rethrown.
        /// </summary>
        public static App.BO.ShoppingCartOperationResult RemoveExistingShoppingCartItemsForCurrentUser(string masterCustomerId
            , bool isAnnonymousUser = false)
        {
            try
            {
                IWebShoppingCartItems WebcartItems = (IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
                if (isAnnonymousUser)
                {
                    masterCustomerId = (HttpContext.Current.Session["ShoppingGUID"]).ToString();
                    WebcartItems.Filter.Add("AnonymousUserId", masterCustomerId);
                }
                else
                    WebcartItems.Filter.Add("MasterCustomerId", masterCustomerId);
                WebcartItems.Fill();
                if (WebcartItems != null && WebcartItems.Count > 0)
                    WebcartItems.RemoveAll();
                bool isSaveSuccessful = WebcartItems.Save();

                return new ShoppingCartOperationResult(isSaveSuccessful, "", "");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// Sets quantity and delivery method on one cart row. A non-positive id, no matching row, a
        /// failed save or any exception returns false.
        /// </summary>
        public static bool UpdateShoppingCartItem(long webShoppingCartId, int qty, string shipviacode)
        {
            try
            {
                string webWorkflowId;
                string masterCustomerId;
                string annonymousUserId = string.Empty;

                if (webShoppingCartId > 0)
                {
                    IWebShoppingCartItems WebcartItems = (IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");

                    WebcartItems.Filter.Add("WebShoppingCartItemId", webShoppingCartId.ToString());
                    WebcartItems.Fill();

                    if (WebcartItems != null && WebcartItems.Count > 0)
                    {
                        // These values are read from the row before it is changed.
                        webWorkflowId = WebcartItems[0].WorkflowId;
                        masterCustomerId = WebcartItems[0].MasterCustomerId;
                        annonymousUserId = WebcartItems[0].AnonymousUserId;
                        WebcartItems[0].Quantity = qty;
                        WebcartItems[0].DeliveryMethodCode = shipviacode;
                        if (WebcartItems.Save())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Marks one of the customer's addresses as ship-to or bill-to, depending on isShipToFlag.
        /// An empty id, no customer or no matching address gives false. A non-numeric addressId
        /// makes Convert.ToInt64 throw, and nothing here catches it.
        /// </summary>
        public static bool ChangeDefaultAddress(string MasterCustomerId, int SubCustomerId, string addressId, bool isShipToFlag)
        {
            if (!string.IsNullOrWhiteSpace(addressId))
            {
                TIMSS.API.CustomerInfo.ICustomers customers = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");

                customers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, MasterCustomerId);
                customers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, SubCustomerId.ToString());

                customers.Fill();

                if (customers != null && customers.Count > 0 && customers[0] != null)
                {
                    TIMSS.API.CustomerInfo.ICustomerAddressDetails addresses = customers[0].AddressDetails;

                    for (int i = 0; i < addresses.Count; i++)
                    {
                        if (addresses[i].CustomerAddressId == Convert.ToInt64(addressId))
                        {
                            if (isShipToFlag)
                                addresses[i].ShipToFlag = true;
                            else
                                addresses[i].BillToFlag = true;
                            // The first Save raises any validation issues. The method relies on
                            // them being readable from ValidationIssues afterwards.
                            bool saveResult = customers.Save();
                            // MarkAddressAsBillToORShipToIssue is answered YesToAll. Any other
                            // issue makes the method return false without saving again.
                            if (customers.ValidationIssues.Count > 0)
                            {
                                string strMsg = string.Empty;
                                for (int j = 0; j < customers.ValidationIssues.Count; j++)
                                {
                                    if (customers.ValidationIssues[j].Key.Contains("MarkAddressAsBillToORShipToIssue"))
                                    {

                                        IssueResponse myIssueResponse = new IssueResponse(StandardResponseEnum.YesToAll);
                                        customers.ValidationIssues[j].Responses.SelectedResponse = myIssueResponse;

                                    }
                                    else
                                    {
                                        strMsg = strMsg + customers.ValidationIssues[j].Message + Environment.NewLine;
                                    }
                                }
                                if (strMsg.Length > 0)
                                {
                                    return false;
                                }
                                // A second Save submits the answered issue. The session address
                                // cache is then cleared and reloaded through
                                // Shopping.Data.AppProvider.GetCustomerAddresses, so later reads
                                // see the new flags.
                                saveResult = customers.Save();
                                System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                                Shopping.Data.AppProvider.GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                                return saveResult;
                            }
                            else
                            {
                                // With no issues, the first save result stands, and the cache is
                                // cleared and reloaded the same way.
                                System.Web.HttpContext.Current.Session["CustomerAddresses"] = null;
                                Shopping.Data.AppProvider.GetCustomerAddresses(MasterCustomerId, SubCustomerId);
                                return saveResult;
                            }
                        }

                    }
                }
            }
            // Reached for an empty addressId, an unknown customer or an address id not found among
            // the customer's addresses.
            return false;
        }
    }


}
