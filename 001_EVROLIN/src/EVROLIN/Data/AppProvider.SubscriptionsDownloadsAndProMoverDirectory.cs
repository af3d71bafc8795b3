/*
 * Static data-access helpers on the shared AppProvider class cover several areas: linking a
 * customer to a membership order line and its subscription choices, listing and serving purchased
 * download files, reading and recording a GDPR consent opt-in, turning cart rows and order lines
 * into App.BO cart items, looking up product details through a ten-minute cache, and querying a
 * member directory view. Downloads and Download both call IsProductFileAvailable, so a file is
 * listed and served under the same rules, and Download alone raises the download count. Collection
 * lookups use the class's OrgId and OrgUnitId. Raw SQL text is built by concatenation, and string
 * inputs pass through EscapeSqlLiteral. Errors come back as values rather than exceptions: a
 * semicolon-joined message string from AddSubcription, and null from the product and directory
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using TIMSS.API.Core;
using TIMSS.API.OrderInfo;
using TIMSS.API.CustomerInfo;
using TIMSS.API.ProductInfo;
using System.Data.SqlClient;
using TIMSS.DataAccess;
using TIMSS.Interfaces;
using TIMSS.SqlObjects;
using TIMSS.API.WebInfo;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Loads one active order line, makes sure the customer is linked to it as an associate,
        /// and then brings the line's subscriptions into line with SubProductIds before saving. It
        /// returns null on success, a message string when the insert fails or validation fails, and
        /// "Order not found (3)" otherwise.
        /// </summary>
        public static string AddSubcription(SubcriptionOrder Order, string MasterCustomerId, int SubCustomerId, List<long> SubProductIds)
        {
            IOrderDetails orders = TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetails") as IOrderDetails;
            // Only lines with status "A" are looked at, so a line with any other status is
            // reported as not found.
            orders.Filter.Add("LineStatusCode", "A");
            orders.Filter.Add("OrderNumber", Order.OrderNumber);
            orders.Filter.Add("OrderLineNumber", Order.OrderLineNumber.ToString());
            orders.Fill();

            // The line must match exactly once. If the filter matches no line or more than one
            // line, the method falls to the "Order not found (3)" branch.
            if (orders != null && orders.Count == 1 && orders[0] != null)
            {
                bool foundorderlevelmember = false;
                if (orders[0].MembershipAssociates != null)
                {
                    foreach (IOrderMembershipAssociate member in orders[0].MembershipAssociates)
                    {
                        // The customer must match on both the master id and the sub id. The same
                        // master id with a different sub id counts as a different associate.
                        if (member.MasterCustomerId == MasterCustomerId && member.SubCustomerId == SubCustomerId)
                        {
                            foundorderlevelmember = true;
                            break;
                        }
                    }
                }

                if (!foundorderlevelmember)
                {
                    // The associate row is written with raw SQL as its own request, before
                    // orders.Save runs. The row is therefore sent whether or not the later save
                    // passes validation.
                    StringBuilder sqltext = new StringBuilder();
                    try
                    {
                        sqltext.AppendLine("insert into ORDER_MBR_ASSOCIATE");
                        sqltext.AppendLine("(ORDER_NO, ORDER_LINE_NO, MASTER_CUSTOMER_ID, SUB_CUSTOMER_ID, ADDOPER, CONCURRENCY_ID, ASSOCIATE_STATUS_DATE, ASSOCIATE_CLASS_CODE, ASSOCIATE_STATUS_CODE)");
                        // Of the caller's values, only MasterCustomerId is escaped. The order
                        // number comes from the loaded record, and SubCustomerId is an int. The
                        // format string writes today's date with a fixed 00:00:00 time. ADDOPER,
                        // class and status are written as ADMIN, EMPLOYEE and ACTIVE.
                        sqltext.AppendLine("VALUES('" + orders[0].OrderNumber + "', " + orders[0].OrderLineNumber.ToString() + ", '" + EscapeSqlLiteral(MasterCustomerId) + "', " + SubCustomerId.ToString() + ", 'ADMIN', 0, '" + DateTime.Now.ToString("yyyy-MM-ddT00:00:00") + "', 'EMPLOYEE', 'ACTIVE')");

                        TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("insertintoORDER_MBR_ASSOCIATE", sqltext.ToString());
                        TIMSS.Global.App.GetData(request);
                    }
                    catch (Exception ex)
                    {
                        // The error string has the exception message and, if there is one, the
                        // inner message, each followed by ";" (for example "outer;inner;").
                        // Returning here leaves the subscriptions untouched.
                        string Error = ex.Message + ";";
                        if (ex.InnerException != null)
                        {
                            Error += ex.InnerException.Message + ";";
                        }
                        return Error;
                    }
                }

                // Existing subscriptions of this customer are set to follow the requested list.
                // Example: existing 10 and 20 with a requested list of 20 and 30 opts 10 out,
                // keeps 20 opted in, and leaves 30 to be added by the next loop.
                if (orders[0].MembershipSubscriptions != null)
                {
                    foreach (IOrderMembershipSubscription item in orders[0].MembershipSubscriptions)
                    {
                        if (item.MasterCustomerId == MasterCustomerId && item.SubCustomerId == SubCustomerId)
                        {
                            if (SubProductIds.IndexOf(item.SubProductId) != -1)
                            {
                                item.OptedOut = false;
                            }
                            else
                            {
                                item.OptedOut = true;
                                // The opt-out date is the date part of local time. Opting back in
                                // clears only the flag and leaves any earlier OptedOutDate in
                                // place.
                                item.OptedOutDate = DateTime.Now.Date;
                            }
                        }
                    }
                }

                // Each requested id that has no subscription row for this customer gets a new row.
                // The result is that the saved line holds every requested id.
                foreach (long sId in SubProductIds)
                {
                    bool subfound = false;
                    if (orders[0].MembershipSubscriptions != null)
                    {
                        foreach (IOrderMembershipSubscription item in orders[0].MembershipSubscriptions)
                        {
                            if (item.MasterCustomerId == MasterCustomerId && item.SubCustomerId == SubCustomerId && sId == item.SubProductId)
                            {
                                subfound = true;
                                break;
                            }
                        }
                    }

                    if (!subfound)
                    {
                        IOrderMembershipSubscription item = orders[0].MembershipSubscriptions.AddNew();
                        item.MasterCustomerId = MasterCustomerId;
                        item.SubCustomerId = SubCustomerId;
                        item.SubProductId = sId;
                        item.OrderQuantity = 1;
                        // New rows take quantity 1, the MEMBER rate structure and the GOOD rate
                        // code, looked up by key in the code lists of the new item.
                        item.SubRateStructure = item.SubRateStructure.List["MEMBER"].ToCodeObject();
                        item.SubRateCode = item.SubRateCode.List["GOOD"].ToCodeObject();
                    }
                }

                // A single Save writes both the opt-out changes and the new rows. Failure is read
                // from ValidationIssues afterwards, not from an exception.
                orders.Save();
                if (orders.ValidationIssues.Count > 0)
                {
                    string Error = "";
                    for (int i = 0; i < orders.ValidationIssues.Count; i++)
                    {
                        // Every validation message is added in order, each followed by ";".
                        Error += Convert.ToString(orders.ValidationIssues[i].Message) + ";";
                    }
                    return Error;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "Order not found (3)";
            }
        }

        /// <summary>
        /// Finds the caller's active ECD order lines and returns one DownloadDoc for each attached
        /// file that IsProductFileAvailable allows. The result is an empty list, not null, when
        /// nothing qualifies.
        /// </summary>
        public static List<DownloadDoc> Downloads(string MasterCustomerId, int SubcustomerId)
        {
            List<DownloadDoc> downloadDocs = new List<DownloadDoc>();
            List<IOrderDetail> myOrders = new List<IOrderDetail>(); 

            // The customer qualifies as either the ship-to or the bill-to party. Each side
            // compares both its master id and its sub id. Because the join is an inner join, the
            // subsystem and status conditions in ON act as filters.
            string SQL = "select od.order_no, od.order_line_no from order_master om join order_detail od on om.ORDER_NO = od.ORDER_NO and od.Subsystem = 'ECD' and od.LINE_STATUS_CODE = 'A' "
                + "where ((om.Ship_Master_Customer_Id = '" + EscapeSqlLiteral(MasterCustomerId) + "') and(om.Ship_Sub_Customer_Id = " + SubcustomerId.ToString() + ")) "
                + "or((om.Bill_Master_Customer_Id = '" + EscapeSqlLiteral(MasterCustomerId) + "') and(om.Bill_Sub_Customer_Id = " + SubcustomerId.ToString() + "))";

            SimpleRequest Request = new SimpleRequest("dupList", SQL);
            IResultSet Response = TIMSS.Global.App.GetData(Request);
            var ResponseDataSet = Response.Unpack();
            // If the query returns no table or no rows, myOrders stays empty and the method
            // returns an empty list.
            if (ResponseDataSet != null && ResponseDataSet.Tables != null && ResponseDataSet.Tables.Count > 0 && ResponseDataSet.Tables[0] != null && ResponseDataSet.Tables[0].Rows != null && ResponseDataSet.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow Dr in ResponseDataSet.Tables[0].Rows)
                {
                    // Each matched row is reloaded as a full order-line object, with a fresh
                    // collection and one query per row. This gives access to Product and
                    // DCDInfoList.
                    IOrderDetails FilterOrders = TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetails") as IOrderDetails;
                    FilterOrders.Filter.Add("OrderNumber", Convert.ToString(Dr["order_no"]));
                    FilterOrders.Filter.Add("OrderLineNumber", Convert.ToString(Dr["order_line_no"]));
                    FilterOrders.Fill();

                    if (FilterOrders != null && FilterOrders.Count > 0 && FilterOrders[0] != null)
                    {
                        myOrders.Add(FilterOrders[0]);
                    }
                }
            }


            if (myOrders != null && myOrders.Count > 0)
            {
                foreach (var order in myOrders)
                {
                    // A single order line can carry several download files, and each file is
                    // checked on its own.
                    foreach (IOrderDetailECDInfo oDCDInfo in order.DCDInfoList)
                    {
                        bool StatusAvailable = IsProductFileAvailable(MasterCustomerId, SubcustomerId, oDCDInfo);

                        // Files that fail the availability check are left out of the list
                        // entirely. They are not listed as unavailable.
                        if (StatusAvailable)
                        {
                            DownloadDoc oDownload = new DownloadDoc();
                            oDownload.Product = order.Product.ShortName;
                            // Only the first file detail of each ECD record is read.
                            // IsProductFileAvailable has already indexed element 0 of the same
                            // list.
                            oDownload.Document = oDCDInfo.DCDFileDetails[0].DocumentTitle;
                            if (oDCDInfo.DCDFileDetails[0].LimitedDownloadsFlag && !StatusAvailable)
                            {
                                oDownload.Available = oDCDInfo.Status.List["NOT_AVAILABLE"].Description;
                                if (oDCDInfo.DownloadCount > oDCDInfo.NumberOfDownloadsPurchased)
                                {
                                    oDownload.DownloadAvailable = 0;
                                }
                                else
                                {
                                    oDownload.DownloadAvailable = oDCDInfo.NumberOfDownloadsPurchased - oDCDInfo.DownloadCount;
                                }
                            }
                            else
                            {
                                oDownload.Available = oDCDInfo.Status.List["AVAILABLE"].Description;
                                // With a purchased count, the remaining downloads are the
                                // purchased count minus the downloaded count. For example, 5
                                // purchased and 2 downloaded gives 3. When the purchased count is
                                // zero, DownloadAvailable is not assigned.
                                if (oDCDInfo.NumberOfDownloadsPurchased != 0)
                                {
                                    oDownload.DownloadAvailable = oDCDInfo.NumberOfDownloadsPurchased - oDCDInfo.DownloadCount;
                                }
                            }
                            oDownload.Downloaded = oDCDInfo.DownloadCount;
                            // DateTime.MinValue stands for no end date, so Expire is set only for
                            // a real date. It is formatted as MM/dd/yyyy.
                            if (oDCDInfo.DownloadUntilDate != DateTime.MinValue)
                            {
                                oDownload.Expire = oDCDInfo.DownloadUntilDate.ToString("MM/dd/yyyy");
                            }
                            oDownload.OrderNo = oDCDInfo.OrderNumber;
                            oDownload.OrderLineNo = oDCDInfo.OrderLineNumber.ToString();
                            oDownload.ProductId = order.ProductId;
                            oDownload.FileId = oDCDInfo.FileId;
                            oDownload.FileName = oDCDInfo.DCDFileDetails[0].FileName;
                            // Because of the enclosing check, this is true for every DownloadDoc
                            // that gets built.
                            oDownload.isCanDownload = StatusAvailable;

                            downloadDocs.Add(oDownload);
                        }
                    }
                }
            }

            return downloadDocs;
        }

        /// <summary>
        /// Starts from true, and three separate checks can each turn it false: the download cap,
        /// the time window, and whether the caller is a party to the order. Because every check
        /// only clears the flag, their order does not change the result.
        /// </summary>
        private static bool IsProductFileAvailable(string MasterCustomerId, int SubcustomerId, IOrderDetailECDInfo oDCDInfo)
        {
            bool StatusAvailable = true;

            // The purchased-count cap here applies only when LimitedDownloadsFlag is set and a
            // count was purchased; zero purchased means no cap. Example: 3 purchased and 3
            // downloaded makes the file unavailable.
            if (oDCDInfo.DCDFileDetails[0].LimitedDownloadsFlag && oDCDInfo.NumberOfDownloadsPurchased != 0 && oDCDInfo.DownloadCount >= oDCDInfo.NumberOfDownloadsPurchased)
            {
                StatusAvailable = false;
            }

            // A positive AllowedTimeToDownload measures the window from the order date. Units are
            // DAY, MONTH or YEAR, matched regardless of case, and any other unit counts as days.
            // Example: 2 with MONTH makes a file ordered on the 10th expire on the 10th two months
            // later.
            if (oDCDInfo.DCDFileDetails[0].AllowedTimeToDownload > 0)
            {
                DateTime Expiredate = DateTime.MinValue;
                DateTime Startdate = oDCDInfo.OrderDetail.OrderDate;
                if (oDCDInfo.DCDFileDetails[0].TimeToDownloadUnitCodeString.ToUpper() == "DAY")
                {
                    Expiredate = Startdate.AddDays(oDCDInfo.DCDFileDetails[0].AllowedTimeToDownload);
                }
                else if (oDCDInfo.DCDFileDetails[0].TimeToDownloadUnitCodeString.ToUpper() == "MONTH")
                {
                    Expiredate = Startdate.AddMonths(oDCDInfo.DCDFileDetails[0].AllowedTimeToDownload);
                }
                else if (oDCDInfo.DCDFileDetails[0].TimeToDownloadUnitCodeString.ToUpper() == "YEAR")
                {
                    Expiredate = Startdate.AddYears(oDCDInfo.DCDFileDetails[0].AllowedTimeToDownload);
                }
                else
                {
                    Expiredate = Startdate.AddDays(oDCDInfo.DCDFileDetails[0].AllowedTimeToDownload);
                }

                // The window is compared with the current local time, so the file is unavailable
                // from the moment that time passes Expiredate.
                if (Expiredate != DateTime.MinValue && Expiredate < DateTime.Now)
                {
                    StatusAvailable = false;
                }
            }
            else
            {
                // With no time allowance, the file detail's fixed range applies instead. The
                // current time must be at or after ValidFrom and at or before ValidTo, and a
                // ValidTo of MinValue means the range has no end.
                if (!(oDCDInfo.DCDFileDetails[0].ValidFrom <= DateTime.Now && (oDCDInfo.DCDFileDetails[0].ValidTo == DateTime.MinValue || oDCDInfo.DCDFileDetails[0].ValidTo >= DateTime.Now)))
                {
                    StatusAvailable = false;
                }
            }

            // The caller must be the bill-to or the ship-to customer of the order. Master ids are
            // compared without regard to case, and sub ids exactly.
            if (!(oDCDInfo.OrderDetail.OrderMaster.BillMasterCustomerId.ToUpper() == MasterCustomerId.ToUpper() && oDCDInfo.OrderDetail.OrderMaster.BillSubCustomerId == SubcustomerId) &&
                !(oDCDInfo.OrderDetail.OrderMaster.ShipMasterCustomerId.ToUpper() == MasterCustomerId.ToUpper() && oDCDInfo.OrderDetail.OrderMaster.ShipSubCustomerId == SubcustomerId))
            {
                StatusAvailable = false;
            }
            return StatusAvailable;
        }

        /// <summary>
        /// Serves one file to the caller and records that it was downloaded. It returns null when
        /// the record or its file detail is missing, when the availability check fails, or when no
        /// bytes come back.
        /// </summary>
        public static DownloadFile Download(string MasterCustomerId, int SubCustomerId, string OrderNumber, int OrderLine, long FileId, string IP)
        {
            IOrderDetailECDInfoList oColl = TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetailECDInfoList") as IOrderDetailECDInfoList;
            // Filters by order, line and file, so the collection holds just that file's record.
            oColl.Fill(OrderNumber, OrderLine, FileId);

            if (oColl != null && oColl.Count > 0 && oColl[0] != null && oColl[0].DCDFileDetails != null && oColl[0].DCDFileDetails.Count > 0 && oColl[0].DCDFileDetails[0] != null)
            {
                // Availability is checked again here, using the same rules as the list built by
                // Downloads.
                if (IsProductFileAvailable(MasterCustomerId, SubCustomerId, oColl[0]))
                {
                    // The file is fetched by its file name together with the product id as text.
                    byte[] fileArray = TIMSS.ThirdPartyInterfaces.FileOperation.DownLoadFile(TIMSS.Server.BusinessMessages.FileUploadDownload.UploadResourceType.ECatalogDCD, oColl[0].DCDFileDetails[0].FileName, oColl[0].DCDFileDetails[0].ProductId.ToString());

                    if (fileArray != null && fileArray.Length > 0)
                    {
                        // The count rises only after non-empty bytes have been received, so a
                        // failed fetch does not use up a download. The status date is the server's
                        // date, without the time.
                        oColl[0].DownloadCount = oColl[0].DownloadCount + 1;
                        oColl[0].StatusDate = TIMSS.Global.ServerDateTime.Date;
                        // Once the count reaches the number purchased of a limited file the
                        // status becomes NOT_AVAILABLE; zero purchased means no cap.
                        if (oColl[0].DCDFileDetails[0].LimitedDownloadsFlag && oColl[0].NumberOfDownloadsPurchased != 0 && oColl[0].DownloadCount >= oColl[0].NumberOfDownloadsPurchased)
                        {
                            // Once this download reaches the purchased count of a limited file,
                            // the record is marked NOT_AVAILABLE. From then on,
                            // IsProductFileAvailable also refuses the file through its cap check.
                            oColl[0].Status = oColl[0].Status.List["NOT_AVAILABLE"].ToCodeObject();
                        }
                        // The save happens before the bytes are returned. If Save throws, the
                        // exception propagates and no file is returned.
                        oColl.Save();

                        return new DownloadFile {filebytes = fileArray, Document = oColl[0].DCDFileDetails[0].FileName };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the customer has an INTEREST_AREA opt-in named GDPR_CONSENT and
        /// the first matching row has OptedInFlag set. Any further matching rows are not looked at.
        /// </summary>
        public static bool GetGDPR(string MasterCustomerId, int SubCustomerId)
        {
            ICustomerOptIns options = TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerOptIns") as ICustomerOptIns;
            options.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, MasterCustomerId);
            options.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, SubCustomerId.ToString());
            options.Filter.Add("OptionTypeCode", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, "INTEREST_AREA");
            options.Filter.Add("OptionShortName", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, "GDPR_CONSENT");
            options.Fill();
            if (options != null && options.Count > 0 && options[0] != null && options[0].OptedInFlag)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Runs the consent stored procedure with GDPR_CONSENT fixed to "Y". True requires a
        /// successful call that also returns at least one row in its first table.
        /// </summary>
        public static bool SaveGDPR(string MasterCustomerId, int SubCustomerID)
        {
            var request = new StoredProcedureRequest("se_post_gdpr_consent_sp");
            request.InvocationParameters.Add(new StoredProcedureParameterItem("MASTER_CUSTOMER_ID", MasterCustomerId, System.Data.ParameterDirection.Input));
            request.InvocationParameters.Add(new StoredProcedureParameterItem("SUB_CUSTOMER_ID", SubCustomerID, System.Data.ParameterDirection.Input));
            request.InvocationParameters.Add(new StoredProcedureParameterItem("GDPR_CONSENT", "Y", System.Data.ParameterDirection.Input));

            var Response = TIMSS.Global.App.Execute(request);
            if (Response.Success && Response.DataSet != null && Response.DataSet.Tables != null && Response.DataSet.Tables.Count > 0 && Response.DataSet.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
                return false;
        }

		/// <summary>
		/// The master customer id takes precedence over the anonymous id, and the anonymous id is
		/// used only when no master id is given. An order number, if one is given, is added on top
		/// of either filter. With none of the three, Fill runs with no filter added.
		/// </summary>
		public static IWebShoppingCartItems GetWebShoppingCartItems(string masterCustomerID, int? subCustomerIdLocal, string anonymousUserID, string OrderNumber = null)
        {
            IWebShoppingCartItems webShoppingCartItems = (IWebShoppingCartItems)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "WebShoppingCartItems");
            if (!string.IsNullOrWhiteSpace(masterCustomerID))
            {
               webShoppingCartItems.Filter.Add(nameof(IWebShoppingCartItem.MasterCustomerId), TIMSS.Enumerations.QueryOperatorEnum.EqualTo, masterCustomerID);
                // The sub id is sent as text. A null subCustomerIdLocal becomes the empty string
                // through Nullable ToString.
                webShoppingCartItems.Filter.Add(nameof(IWebShoppingCartItem.SubCustomerId), TIMSS.Enumerations.QueryOperatorEnum.EqualTo, subCustomerIdLocal.ToString());
            }
            else if (!string.IsNullOrWhiteSpace(anonymousUserID))
            {
                webShoppingCartItems.Filter.Add(nameof(IWebShoppingCartItem.AnonymousUserId), TIMSS.Enumerations.QueryOperatorEnum.EqualTo, anonymousUserID);
            }
            
            if(!string.IsNullOrWhiteSpace(OrderNumber))
            {
                webShoppingCartItems.Filter.Add(nameof(IWebShoppingCartItem.OrderNumber), TIMSS.Enumerations.QueryOperatorEnum.EqualTo, OrderNumber);
            }
          
            webShoppingCartItems.Fill();

            return webShoppingCartItems;
        }

        /// <summary>
        /// The rows of GetWebShoppingCartItems as App.BO cart items with their badges. As in the
        /// shop's GetShoppingCartItems, the workflow and segment arguments filter nothing.
        /// </summary>
        public static List<App.BO.WebShoppingCartItem> GetShoppingCartItems(string masterCustomerID, int? subCustomerIdLocal, string anonymousUserID,
                            string workflowName, string workflowID, string segmentQualifier1, string segmentQualifier2, string OrderNumber)
        {
            List<App.BO.WebShoppingCartItem> cartItems = new List<App.BO.WebShoppingCartItem>();
            // Calls GetWebShoppingCartItems with the same customer, anonymous and order arguments,
            // and copies each row into a new object.
            foreach (IWebShoppingCartItem item in GetWebShoppingCartItems(masterCustomerID, subCustomerIdLocal, anonymousUserID, OrderNumber))
            {
                List<App.BO.WebShoppingCartItemBadge> badges = new List<App.BO.WebShoppingCartItemBadge>();
                // The badges of each cart row are copied field by field into their own list, which
                // is then attached to the mapped item.
                for (int n = 0; n < item.ShoppingCartBadges.Count; n++)
                {
                    badges.Add(new App.BO.WebShoppingCartItemBadge()
                    {
                        WebShoppingCartItemId = item.ShoppingCartBadges[n].WebShoppingCartItemId,
                        BadgeType = item.ShoppingCartBadges[n].BadgeTypeCodeString,
                        NickName = item.ShoppingCartBadges[n].NickName,
                        FirstName = item.ShoppingCartBadges[n].FirstName,
                        LastName = item.ShoppingCartBadges[n].LastName,
                        FullName = item.ShoppingCartBadges[n].FullName,
                        CompanyName = item.ShoppingCartBadges[n].CompanyName,
                        City = item.ShoppingCartBadges[n].City,
                        State = item.ShoppingCartBadges[n].State
                    });
                }
                // ProductCode, ShortName, OrderLineNumber and IsInOrder are left unset here.
                // GetOrderDetailsAsWebCartItem fills those fields for order lines instead.
                cartItems.Add(new App.BO.WebShoppingCartItem()
                {
                    WebShoppingCartItemId = item.WebShoppingCartItemId,
                    RelatedWebShoppingCartItemId = item.RelatedWebShoppingCartItemId,
                    MasterCustomerId = item.MasterCustomerId,
                    SubCustomerId = item.SubCustomerId,
                    ShipMasterCustomerId = item.ShipMasterCustomerId,
                    ShipSubCustomerId = item.ShipSubCustomerId,
                    OrderNumber = item.OrderNumber,
                    WorkflowId = item.WorkflowId,
                    ProductId = item.ProductId,
                    ParentProduct = item.ParentProduct,
                    Subsystem = item.Subsystem,
                    Quantity = item.Quantity,
                    Amount = item.Amount,
                    RateStructure = item.RateStructure,
                    RateCode = item.RateCode,
                    MarketCode = item.MarketCode,
                    DeliveryMethodCode = item.DeliveryMethodCode,
                    PreferredCurrency = item.PreferredCurrency,
                    AlwaysRenewFlag = item.AlwaysRenewFlag,
                    MembersOnlyFlag = item.MembersOnlyFlag,
                    ShippableFlag = item.ShippableFlag,
                    ShoppingCartBadges = badges
                });
            }
            return cartItems;
        }

        /// <summary>
        /// The lines of an order as cart items marked IsInOrder, leaving out lines whose status
        /// code is "C". They carry no cart item id.
        /// </summary>
        public static List<App.BO.WebShoppingCartItem> GetOrderDetailsAsWebCartItem(string OrderNumber)
        {
            // The collection is read-only and comes from the OrderEntry namespace, unlike the
            // OrderInfo collections used elsewhere here.
            IOrderDetails oOrderDetails = (IOrderDetails)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderEntry, "OrderDetails");
            oOrderDetails.Filter.Add("OrderNumber", OrderNumber);
            oOrderDetails.Filter.Add("LineStatusCode", TIMSS.Enumerations.QueryOperatorEnum.NotEqualTo, "C");
            oOrderDetails.Fill();
            List<App.BO.WebShoppingCartItem> cartItems = new List<App.BO.WebShoppingCartItem>();
            foreach (IOrderDetail detail in oOrderDetails)
            {
                // Amount holds the unit amount rather than a line total, and ShortName holds the
                // line's Description.
                cartItems.Add(new App.BO.WebShoppingCartItem()
                {
                    OrderNumber = detail.OrderNumber,
                    OrderLineNumber = detail.OrderLineNumber,
                    ProductId = detail.ProductId,
                    ProductCode = detail.ProductCode,
                    ParentProduct = detail.ParentProduct,
                    ShortName = detail.Description,
                    Subsystem = detail.Subsystem,
                    Quantity = detail.OrderQuantity,
                    Amount = detail.UnitAmount,
                    RateStructure = detail.RateStructureString,
                    RateCode = detail.RateCodeString,
                    ShipMasterCustomerId = detail.ShipMasterCustomerId,
                    ShipSubCustomerId = detail.ShipSubCustomerId,
                    IsInOrder = true
                });
            }
            return cartItems;
        }

        /// <summary>
        /// Returns the active product with this id, first from the process-wide HttpRuntime cache
        /// under the key "oWebProduct" plus the id, and otherwise from a query. The cached IProduct
        /// object is returned to every caller until it expires. Any exception, and any product not
        /// found, gives null.
        /// </summary>
        public static IProduct APIGetProductAdditionalDetail(long ProductId)
        {
            try
            {
                IProducts oWebProductProducts = TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ProductInfo, "Products") as IProducts;
                Cache AppCache = System.Web.HttpRuntime.Cache;
                // The collection is created before this check even when the cached object is
                // returned.
                if (AppCache["oWebProduct" + ProductId.ToString()] != null)
                {
                    return (IProduct)AppCache["oWebProduct" + ProductId.ToString()];
                }

                oWebProductProducts.Filter.Add("ProductId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, ProductId.ToString());
                oWebProductProducts.Filter.Add("PRODUCT_STATUS_CODE", "A");
                // These raw filter items use the database's getdate(), so availability and expiry
                // are judged by the database server's clock. A null EXPIRATION_DATE counts as
                // never expiring.
                oWebProductProducts.Filter.Add(new FilterItem("(AVAILABLE_DATE <= getdate())"));
                oWebProductProducts.Filter.Add(new FilterItem("(EXPIRATION_DATE >= getdate() or EXPIRATION_DATE is null)"));
                oWebProductProducts.Fill();

                if (oWebProductProducts != null && oWebProductProducts.Count > 0 && oWebProductProducts[0] != null)
                {
                    // The absolute expiry is ten minutes after insertion, with no sliding. An
                    // entry stored at 9:00 drops out after 9:10 however often it is read. A null
                    // result is never cached, so a missing product is queried on every call.
                    AppCache.Insert("oWebProduct" + ProductId.ToString(), oWebProductProducts[0], null, DateTime.Now.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration);
                    return oWebProductProducts[0];
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Fills the out values from the product returned by APIGetProductAdditionalDetail. Level1
        /// and Level2 become "" and AllowBillMeFlag becomes false when the product or the part they
        /// come from is null.
        /// </summary>
        public static void GetLevelsOfProduct(long ProductId, out string Level1, out string Level2, out bool AllowBillMeFlag)
        {
            IProduct oWebProduct = AppProvider.APIGetProductAdditionalDetail(ProductId);

            Level1 = oWebProduct != null && oWebProduct.MembershipProduct != null ? oWebProduct.MembershipProduct.Level1 : "";
            Level2 = oWebProduct != null && oWebProduct.MembershipProduct != null ? oWebProduct.MembershipProduct.Level2 : "";

            if (oWebProduct != null && oWebProduct.WebControl != null)
            {
                AllowBillMeFlag = oWebProduct.WebControl.AllowBillMeFlag;
            }
            else
            {
                AllowBillMeFlag = false;
            }

        }





        /// <summary>
        /// Returns the distinct parent companies of the directory view, ordered by name, or null if
        /// the query throws.
        /// </summary>
        public static List<DataRow> GetProMoverParentCompanies()
        {
            List<DataRow> parentCompanies;
            try
            {
                StringBuilder sqltext = new StringBuilder();
                {
                    // When ParentMCID is null or empty, ParentName is returned in its place. For
                    // example, a row with an empty id and the name "X" yields ParentMCID "X".
                    sqltext.AppendLine("SELECT DISTINCT ISNULL(NULLIF(ParentMCID, ''),ParentName ) as  ParentMCID , ParentName  ");
                    sqltext.AppendLine("FROM VW_ATA_User_Directory_PROMOVER_Sub ");
                    sqltext.AppendLine("ORDER BY ParentName");

                    TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sqltext.ToString());

                    var allParentCompanies = TIMSS.Global.App.GetData(request);
                    // If the result has no table, Tables[0] throws and the catch returns null. An
                    // empty table gives an empty list, so callers must tell null (failure) apart
                    // from an empty list.
                    parentCompanies = allParentCompanies.Unpack().Tables[0].AsEnumerable().ToList();


                }
            }
            catch (Exception e)
            {
                parentCompanies = null;
            }

            return parentCompanies;
        }

        /// <summary>
        /// Returns the state codes and descriptions for COUNTRY_CODE USA, ordered by description,
        /// or null on any exception.
        /// </summary>
        public static List<DataRow> GetProMoverCompanyStates()
        {
            List<DataRow> states;
            try
            {
                StringBuilder sqltext = new StringBuilder();
                {
                    sqltext.AppendLine("SELECT  STATE_CODE , STATE_DESCR ");
                    sqltext.AppendLine("FROM APP_STATE ");
                    sqltext.AppendLine("where COUNTRY_CODE = 'USA' ");
                    sqltext.AppendLine("ORDER BY STATE_DESCR ");


                    TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sqltext.ToString());

                    var allStates = TIMSS.Global.App.GetData(request);
                    states = allStates.Unpack().Tables[0].AsEnumerable().ToList();


                }
            }
            catch (Exception e)
            {
                states = null;
            }

            return states;
        }

        /// <summary>
        /// Returns every row of the directory view, with no filter and no ORDER BY, or null on any
        /// exception.
        /// </summary>
        public static List<DataRow> GetAllProMoverMembers()
        {
            List<DataRow> members;
            try
            {
                StringBuilder sqltext = new StringBuilder();
                {
                    sqltext.AppendLine("SELECT * ");
                    sqltext.AppendLine("FROM");
                    sqltext.AppendLine("VW_ATA_User_Directory_PROMOVER_Sub MOV ");




                    TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sqltext.ToString());

                    var allMembers = TIMSS.Global.App.GetData(request);
                    members = allMembers.Unpack().Tables[0].AsEnumerable().ToList();


                }
            }
            catch (Exception e)
            {
                members = null;
            }

            return members;
        }

        /// <summary>
        /// Optional filters are combined with AND, and a null or empty argument adds no condition.
        /// The result is null on any exception.
        /// </summary>
        public static List<DataRow> SearchProMoverMembers(string keywords, string parentCompany , string state , string ZipCode)
        {
            List<DataRow> members;
            try
            {
                StringBuilder sqltext = new StringBuilder();
                {
                    sqltext.AppendLine("SELECT * ");
                    sqltext.AppendLine("FROM");
                    sqltext.AppendLine("VW_ATA_User_Directory_PROMOVER_Sub MOV ");
                    // "1=1" lets every optional condition start with AND, whichever of them are
                    // present.
                    sqltext.AppendLine("where 1=1");
                    if (keywords != null && keywords.Trim().Length > 0)
                    {
                        // Contains match on AgentName. Whitespace-only keywords are skipped, but
                        // other keywords are used untrimmed, so " smith" keeps its leading space.
                        // Escaping only doubles quotes, so % and _ in the input still act as LIKE
                        // wildcards.
                        sqltext.AppendLine(" AND( MOV.AgentName like '%" + EscapeSqlLiteral(keywords) + "%' ) ");
                    }

                    if (!string.IsNullOrEmpty(parentCompany))
                    {
                        // The value "Independ" switches the match to ParentName 'Independent'. Any
                        // other value must equal ParentMCID exactly.
                        if(parentCompany == "Independ")
                        {
                            sqltext.AppendLine(" and MOV.ParentName = 'Independent' ");             
                        }
                        else
                        {
                            sqltext.AppendLine(" and MOV.ParentMCID = '" + EscapeSqlLiteral(parentCompany) + "' ");
                        }
                    }
                    if (!string.IsNullOrEmpty(state))
                    {
                        // State is an exact match on the view's State column.
                        sqltext.AppendLine(" and MOV.State = '" + EscapeSqlLiteral(state) + "' ");
                    }
                    if (!string.IsNullOrEmpty(ZipCode))
                    {
                        // Postal code is a contains match. For example, "021" matches every postal
                        // code with 021 anywhere in it.
                        sqltext.AppendLine(" and MOV.POSTAL_CODE like '%" + EscapeSqlLiteral(ZipCode) + "%' ");
                    }

                    



                    TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sqltext.ToString());

                    var allMembers = TIMSS.Global.App.GetData(request);
                    members = allMembers.Unpack().Tables[0].AsEnumerable().ToList();


                }
            }
            catch (Exception e)
            {
                members = null;
            }

            return members;

        }

        /// <summary>
        /// Returns the rows whose AgentName starts with the given text, or every row when letter is
        /// null or whitespace. The result is null on any exception.
        /// </summary>
        public static List<DataRow> SearchProMoverMembersByLetter(string letter)
        {
            List<DataRow> members;
            try
            {
                StringBuilder sqltext = new StringBuilder();
                {
                    sqltext.AppendLine("SELECT * ");
                    sqltext.AppendLine("FROM");
                    sqltext.AppendLine("VW_ATA_User_Directory_PROMOVER_Sub MOV ");
                    sqltext.AppendLine("where 1=1");
                    if (letter != null && letter.Trim().Length > 0)
                    {
                        // Prefix match: "B" becomes LIKE 'B%'. Longer text also works as a prefix
                        // and is used untrimmed.
                        sqltext.AppendLine(" AND( MOV.AgentName like '" + EscapeSqlLiteral(letter) + "%' ) ");
                    }

                    TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sqltext.ToString());

                    var allMembers = TIMSS.Global.App.GetData(request);
                    members = allMembers.Unpack().Tables[0].AsEnumerable().ToList();


                }
            }
            catch (Exception e)
            {
                members = null;
            }

            return members;

        }

        /// <summary>
        /// Returns at most one row for the agent id: the view row plus social columns, an image and
        /// a comment text. The result is null on any exception.
        /// </summary>
        public static List<DataRow> GetProMoverMemberDetails(string ID)
        {
            List<DataRow> members;
            try
            {
                StringBuilder sqltext = new StringBuilder();
                {

                    // TOP 1 without ORDER BY keeps a single row even when a join matches several
                    // rows. In that case, which joined row is kept is not specified.
                    sqltext.AppendLine(" SELECT top 1 MOV.* ");
                    sqltext.AppendLine(" ,APA.FACEBOOK ");
                    sqltext.AppendLine(" ,APA.TWITTER ");
                    sqltext.AppendLine(" ,APA.LINKEDIN ");
                    sqltext.AppendLine(" ,ML.BITMAP_IMAGE ");
                    // COMMENTS uses the biography text when there is one and falls back to the
                    // view's Long_Name.
                    sqltext.AppendLine(" , ISNULL(CB.BIOGRAPHY_TEXT, MOV.Long_Name) as COMMENTS ");
                    sqltext.AppendLine(" FROM VW_ATA_User_Directory_PROMOVER_Sub MOV ");
                    // The LEFT OUTER joins keep the member row even when the address, list or
                    // biography tables have no match. In that case the joined columns are null.
                    sqltext.AppendLine(" LEFT OUTER JOIN dbo.[View_ATA_PKG_ADDR_PFE V2] AS APA ON  Mov.AgentMCID = APA.MASTER_CUSTOMER_ID  ");
                    sqltext.AppendLine(" LEFT OUTER JOIN View_ATA_MBR_LIST ML on mov.AgentMCID = ml.SHIP_MASTER_CUSTOMER_ID  ");
                    sqltext.AppendLine(" LEFT OUTER JOIN dbo.CUS_BIOGRAPHY CB ON mov.AgentMCID = CB.MASTER_CUSTOMER_ID ");
                    sqltext.AppendLine("  WHERE 1 = 1 ");
                    sqltext.AppendLine(" AND (MOV.AgentMCID = '" + EscapeSqlLiteral(ID) + "')");


                    TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sqltext.ToString());

                    var allMembers = TIMSS.Global.App.GetData(request);
                    members = allMembers.Unpack().Tables[0].AsEnumerable().ToList();


                }
            }
            catch (Exception e)
            {
                members = null;
            }

            return members;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. Null is returned as null, and string concatenation then writes
        /// it as empty text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
