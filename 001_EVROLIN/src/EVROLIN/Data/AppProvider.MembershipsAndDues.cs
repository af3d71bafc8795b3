/*
 * Reads customers' orders, balances, memberships, meetings and directory data, and maps the rows
 * into the app's own types such as OrderSummary, Due, MyMeetingDetails and OrderDetailInfo.
 * Collection methods get a view list for the provider's OrgId and OrgUnitId, add filters, call
 * Fill, and then trim or reshape the rows in memory. The raw SQL methods build a query string,
 * send it as a SimpleRequest named MasterRecordFilter, and read the first table of the unpacked
 * DataSet. Three balance methods share one rule that drops large membership balances. On failure,
 * some methods rethrow and others return null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using App.BO;

using System.Data.SqlClient;

using System.Text;
using TIMSS.API.CustomerInfo;


using TIMSS.API.OrderInfo;
using TIMSS.API.Core;
using TIMSS.Enumerations;
namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Finds the customer's orders that match a keyword and optional filters, then returns the
        /// matching OrderSummary objects taken from GetOrderHistroy for the same customer, not
        /// built from the detail rows. An order number found by the search but missing from that
        /// history list is dropped.
        /// </summary>
        public static List<OrderSummary> SearchedOrders(string MasterCustomerID, string keyword, string ShowFor, string ProdType, int DateRange, bool isOnlywithBalance)
        {
            try
            {
                // Filter.Add(name, value) uses the API's property names, while a FilterItem
                // carries a raw SQL fragment that names database columns such as ORDER_NO and
                // SHORT_NAME.
                var oOrderDetails = (IOrderDetailInfoViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.OrderInfo, "OrderDetailInfoViewList");
                long val;
                // When parsing fails, val stays 0, so a text keyword such as "abc" never takes the
                // order-number branch.
                bool isValid = long.TryParse(keyword, out val);
                // The keyword counts as an order number only if it is numeric, positive and at
                // least 10 characters long. For example, "1234567890" searches by ORDER_NO alone
                // and skips every other filter, while "123" parses to 123 but is too short, so it
                // is treated as a name search.
                if (val > 0 && keyword.Length >= 10)
                {
                    oOrderDetails.Filter.Add(new TIMSS.API.Core.FilterItem(" (ORDER_NO = '" + keyword + "')"));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(keyword))
                    {
                        // Single quotes are doubled so that they stay literal inside the SQL
                        // string. Percent and underscore in the keyword still act as LIKE
                        // wildcards.
                        oOrderDetails.Filter.Add(new TIMSS.API.Core.FilterItem("(SHORT_NAME LIKE '%" + keyword.Replace("'", "''") + "%') "));
                    }
                    if (!string.IsNullOrWhiteSpace(MasterCustomerID))
                    {
                        // "PAID" matches the bill-to customer and "RECEIVED" matches the ship-to
                        // customer. Any other value, including null, matches either side through
                        // the OR fragment.
                        if (ShowFor == "PAID")
                            oOrderDetails.Filter.Add("BillMasterCustomerId", MasterCustomerID);
                        else if (ShowFor == "RECEIVED")
                            oOrderDetails.Filter.Add("ShipMasterCustomerId", MasterCustomerID);
                        else
                            oOrderDetails.Filter.Add(new TIMSS.API.Core.FilterItem(" (BILL_MASTER_CUSTOMER_ID = '" + MasterCustomerID.Replace("'", "''") + "') OR (SHIP_MASTER_CUSTOMER_ID = '" + MasterCustomerID.Replace("'", "''") + "') "));
                    }
                    // A blank ProdType or the value "ALL" means no subsystem filter is added.
                    if (!string.IsNullOrWhiteSpace(ProdType) && ProdType != "ALL")
                    {
                        oOrderDetails.Filter.Add("Subsystem", ProdType);
                    }
                    if (DateRange > 0)
                    {
                        // The cutoff uses the database server's clock, time of day included. For
                        // example, DateRange 30 keeps orders dated on or after exactly 30 days
                        // before the query runs. A value of zero or less adds no date limit.
                        oOrderDetails.Filter.Add(new TIMSS.API.Core.FilterItem(" (ORDER_DATE >= DATEADD(day,-" + DateRange.ToString() + ", GETDATE())) "));
                    }
                }

                oOrderDetails.Fill();
                // The history list supplies the OrderSummary objects and their BalanceAmount. The
                // detail rows only decide which order numbers are kept and in what order.
                var oOrders = GetOrderHistroy(MasterCustomerID, 0, 2);
                var orders = new List<OrderSummary>();
                if (oOrderDetails != null && oOrderDetails.Count > 0)
                {
                    for (int i = 0; i < oOrderDetails.Count; i++)
                    {
                        // The detail view can return several rows with the same order number. This
                        // check adds each order once, at the position of its first row.
                        if (!orders.Exists(x => x.OrderNumber == oOrderDetails[i].OrderNumber))
                        {
                            OrderSummary order = oOrders.Where(o => o.OrderNumber == oOrderDetails[i].OrderNumber).FirstOrDefault();
                            if (order != null)
                            {
                                // Only a balance of exactly zero is skipped. Negative or positive
                                // balances are still returned when isOnlywithBalance is true.
                                if (isOnlywithBalance && order.BalanceAmount == 0) continue;
                                orders.Add(order);
                            }
                        }
                    }
                }
                return orders;
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace. Callers see any failure from the
                // API here, as in the membership checks.
                throw;
            }
        }
        /// <summary>
        /// Returns true when the active-membership view has at least one row for the master
        /// customer ID. Any failure from the data request is rethrown to the caller.
        /// </summary>
        public static bool IsCurrentMembershipExists(string MasterCustomerId, int SubCustomerId)
        {
            StringBuilder sbQuery = new StringBuilder();
            try
            {
                sbQuery.AppendLine("SELECT Top 1 *");
                sbQuery.AppendLine("FROM [dbo].[USR_SIAM_WEB_USERS_WITH_ACTIVE_SIAM_MEMBERSHIP_VW]");
                // A null ID becomes an empty literal so that Replace does not throw. Doubling
                // quotes keeps the value inside the SQL string.
                sbQuery.AppendLine("WHERE MasterCustomerID='" + (MasterCustomerId ?? "").Replace("'", "''") + "'");
                TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sbQuery.ToString(), null);
                var values = TIMSS.Global.App.GetData(request);
                DataSet dsVals = values.Unpack();

                // Each level is checked before the row count is read, so a missing DataSet or
                // table yields false instead of an exception.
                if (dsVals != null && dsVals.Tables != null && dsVals.Tables.Count > 0 && dsVals.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return false;
        }
        /// <summary>
        /// Works like IsCurrentMembershipExists but queries the future-membership view. It returns
        /// true on the first row found and rethrows any failure.
        /// </summary>
        public static bool IsFutureMembershipExists(string MasterCustomerId, int SubCustomerId)
        {
            StringBuilder sbQuery = new StringBuilder();
            try
            {
                sbQuery.AppendLine("SELECT Top 1 *");
                sbQuery.AppendLine("FROM [dbo].[USR_SIAM_WEB_USERS_WITH_FUTURE_SIAM_MEMBERSHIP_VW]");
                sbQuery.AppendLine("WHERE MasterCustomerID='" + (MasterCustomerId ?? "").Replace("'", "''") + "'");
                TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sbQuery.ToString(), null);
                var values = TIMSS.Global.App.GetData(request);
                DataSet dsVals = values.Unpack();

                if (dsVals != null && dsVals.Tables != null && dsVals.Tables.Count > 0 && dsVals.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return false;
        }
        /// <summary>
        /// Returns true when the ship-to customer has any order line with status 'P' left after the
        /// large-membership exclusion below.
        /// </summary>
        public static bool IsOutstandingBalanceExists(string MasterCustomerId, int SubCustomerId)
        {
            IOrderBalanceViewList oOrderBalances = (IOrderBalanceViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.OrderInfo, "OrderBalanceViewList");
            oOrderBalances.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            oOrderBalances.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            oOrderBalances.Filter.Add(new TIMSS.API.Core.FilterItem("LINE_STATUS_CODE in ('P')"));
            oOrderBalances.Fill();
            if (oOrderBalances != null && oOrderBalances.Count > 0)
            {
                // The loop runs backwards so that RemoveAt does not shift the rows still to be
                // checked.
                for (int i = oOrderBalances.Count - 1; i >= 0; i--)
                {
                    // A row is dropped only when its subsystem is "MBR" (compared without regard
                    // to case), its parent product is exactly "ATA" (case-sensitive), and its
                    // balance is strictly above 10000. For example, a 12000 balance is dropped but
                    // a balance of exactly 10000 is kept. GetDues repeats this same test.
                    if (string.Compare(oOrderBalances[i].Subsystem, "MBR", true) == 0 &&
                        oOrderBalances[i].ParentProduct == "ATA" && oOrderBalances[i].ActualBalanceAmount > 10000m)
                    {
                        oOrderBalances.RemoveAt(i);
                    }
                }
            }
            if (oOrderBalances != null && oOrderBalances.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the filled balance collection for one order line of the ship-to customer,
        /// limited to line status 'P' and with the large-membership rows removed. The result can be
        /// empty but is not replaced by null.
        /// </summary>
        public static IOrderBalanceViewList GetDues(string MasterCustomerId, int SubCustomerId, string OrderNumber, string OrderLineNumber)
        {
            IOrderBalanceViewList oOrderBalances = (IOrderBalanceViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.OrderInfo, "OrderBalanceViewList");
            oOrderBalances.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            oOrderBalances.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            oOrderBalances.Filter.Add("OrderNumber", OrderNumber);
            oOrderBalances.Filter.Add("OrderLineNumber", OrderLineNumber);
            string filterString = " LINE_STATUS_CODE = 'P' ";
            oOrderBalances.Filter.Add(new FilterItem(filterString));
            oOrderBalances.Fill();
            if (oOrderBalances != null && oOrderBalances.Count > 0)
            {
                // Removes rows in reverse for the same reason as in IsOutstandingBalanceExists, so
                // the caller receives the trimmed collection itself.
                for (int i = oOrderBalances.Count - 1; i >= 0; i--)
                {
                    if (string.Compare(oOrderBalances[i].Subsystem, "MBR", true) == 0 &&
                        oOrderBalances[i].ParentProduct == "ATA" && oOrderBalances[i].ActualBalanceAmount > 10000m)
                    {
                        oOrderBalances.RemoveAt(i);
                    }
                }
            }
            return oOrderBalances;
        }
        /// <summary>
        /// Unlike the overload above, this version selects rows by a positive balance instead of by
        /// line status, sorts them, and copies them into Due objects. It returns null when the
        /// query finds no rows, but an empty list when every row found is excluded.
        /// </summary>
        public static List<Due> GetDues(string MasterCustomerId, int SubCustomerId)
        {
            IOrderBalanceViewList oOrderBalances = (IOrderBalanceViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.OrderInfo, "OrderBalanceViewList");
            oOrderBalances.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            oOrderBalances.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            string filterString = " ACTUAL_BALANCE_AMOUNT > 0 ";
            oOrderBalances.Filter.Add(new FilterItem(filterString));
            oOrderBalances.Fill();

            TIMSS.SortPropertyInfo sortOrderNo = new TIMSS.SortPropertyInfo()
            {
                PropertyName = "OrderNumber",
                SortDirection = SortDirection.Ascending,
            };
            TIMSS.SortPropertyInfo sortOrderLineNo = new TIMSS.SortPropertyInfo()
            {
                PropertyName = "OrderLineNumber",
                SortDirection = SortDirection.Ascending,
            };

            oOrderBalances.Sort(new TIMSS.SortPropertyInfo[] { sortOrderNo, sortOrderLineNo });
            if (oOrderBalances != null && oOrderBalances.Count > 0)
            {
                List<Due> dues = new List<Due>();
                for (int i = 0; i < oOrderBalances.Count; i++)
                {
                    // This is the same large-membership exclusion used by the other balance
                    // methods. Here the row is skipped with continue instead of being removed from
                    // the collection.
                    if (string.Compare(oOrderBalances[i].Subsystem, "MBR", true) == 0 &&
                        oOrderBalances[i].ParentProduct == "ATA" && oOrderBalances[i].ActualBalanceAmount > 10000m)
                    {
                        continue;
                    }
                    else
                    {
                        dues.Add(new Due()
                        {
                            OrderNumber = oOrderBalances[i].OrderNumber,
                            OrderDate = oOrderBalances[i].OrderDate,
                            OrderLineNumber = oOrderBalances[i].OrderLineNumber,
                            OrderQuantity = oOrderBalances[i].OrderQuantity,
                            ProductId = oOrderBalances[i].ProductId,
                            ProductCode = oOrderBalances[i].ProductCode,
                            Description = oOrderBalances[i].Description,
                            CurrencyCodeString = string.IsNullOrEmpty(oOrderBalances[i].CurrencyCodeString) ? "USD" : oOrderBalances[i].CurrencyCodeString,
                            Amount = oOrderBalances[i].ActualBalanceAmount,
                            InvoiceDate = oOrderBalances[i].InvoiceDate,
                            InvoiceNumber = oOrderBalances[i].InvoiceNumber,
                            InvoicePostedFlag = oOrderBalances[i].InvoicePostedFlag,
                            DueDate = oOrderBalances[i].DueDate,
                        });
                    }
                }

                return dues;
            }

            return null;
        }
        /// <summary>
        /// Returns the ship-to customer's meetings that have not yet ended. It returns an empty
        /// list when there are none and null when any exception occurs, so callers must tell these
        /// two cases apart.
        /// </summary>
        public static List<MyMeetingDetails> GetCustomerMeetingInfo(string MasterCustomerId, int SubCustomerId)
        {
            List<MyMeetingDetails> items = new List<MyMeetingDetails>();
            try
            {
                ICustomerMeetingInfoViewList _customerMeetingInfoViewList = (ICustomerMeetingInfoViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerMeetingInfoViewList");
                _customerMeetingInfoViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
                _customerMeetingInfoViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
                _customerMeetingInfoViewList.Fill();
                if (_customerMeetingInfoViewList != null && _customerMeetingInfoViewList.Count > 0)
                {
                    for (int i = 0; i < _customerMeetingInfoViewList.Count; i++)
                    {
                        // The comparison uses local time including the time of day. A meeting
                        // whose EndDate is earlier today is already excluded.
                        if (_customerMeetingInfoViewList[i].EndDate > DateTime.Now)
                        {
                            items.Add(new MyMeetingDetails()
                            {
                                EndDate = _customerMeetingInfoViewList[i].EndDate,
                                FacilityCity = _customerMeetingInfoViewList[i].FacilityCity,
                                FacilityState = _customerMeetingInfoViewList[i].FacilityState,
                                Location = _customerMeetingInfoViewList[i].Location,
                                OrderNumber = _customerMeetingInfoViewList[i].OrderNumber,
                                OrderLineNumber = _customerMeetingInfoViewList[i].OrderLineNumber,
                                ProductId = _customerMeetingInfoViewList[i].ProductId,
                                ProductUrl = _customerMeetingInfoViewList[i].ProductUrl,
                                StartDate = _customerMeetingInfoViewList[i].StartDate,
                                ShipMasterCustomerId = _customerMeetingInfoViewList[i].ShipMasterCustomerId,
                                ShipSubCustomerId = _customerMeetingInfoViewList[i].ShipSubCustomerId,
                                ShortName = _customerMeetingInfoViewList[i].ShortName
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            return items;
        }
        /// <summary>
        /// Copies each row of the web membership renewal view for the ship-to customer into an
        /// OrderDetailInfo. It returns an empty list when there are no rows and null on any
        /// exception.
        /// </summary>
        public static List<OrderDetailInfo> GetCustomerMembershipRenewalInfo(string MasterCustomerId, int SubCustomerId)
        {
            List<OrderDetailInfo> items = new List<OrderDetailInfo>();
            try
            {
                TIMSS.API.Generated.WebInfo.WebMembershipRenewalOrderViewList _webMembershipOrderViewList = (TIMSS.API.Generated.WebInfo.WebMembershipRenewalOrderViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.WebInfo, "WebMembershipRenewalOrderViewList");
                _webMembershipOrderViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
                _webMembershipOrderViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
                _webMembershipOrderViewList.Fill();
                if (_webMembershipOrderViewList != null && _webMembershipOrderViewList.Count > 0)
                {
                    for (int i = 0; i < _webMembershipOrderViewList.Count; i++)
                    {
                        items.Add(new OrderDetailInfo()
                        {
                            OrderNumber = _webMembershipOrderViewList[i].OrderNumber,
                            OrderLineNumber = 1M,
                            ProductId = _webMembershipOrderViewList[i].ProductId,
                            Description = _webMembershipOrderViewList[i].ShortName,
                            CycleBeginDate = _webMembershipOrderViewList[i].CycleBeginDate,
                            CycleEndDate = _webMembershipOrderViewList[i].CycleEndDate,
                            RateCode = _webMembershipOrderViewList[i].RateCodeString,
                            RateStructure = _webMembershipOrderViewList[i].RateStructureString,
                            ProductCode = _webMembershipOrderViewList[i].ProductCode,
                            ParentProductCode = _webMembershipOrderViewList[i].ParentProduct
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            return items;
        }
        public static List<OrderDetailInfo> GetCustomerMembershipInfos(string MasterCustomerId, int SubCustomerId, bool PrimaryOnly)
        {
            return null;
        }
        /// <summary>
        /// Returns the ship-to customer's memberships whose cycle starts at or after the server's
        /// current time, optionally limited to primary-level rows. The result is sorted by
        /// CycleEndDate, latest first. It returns null when the query finds nothing, instead of an
        /// empty list.
        /// </summary>
        public static List<OrderDetailInfo> GetFutureMemberships(string MasterCustomerId, int SubCustomerId, bool PrimaryOnly)
        {
            List<OrderDetailInfo> items = new List<OrderDetailInfo>();
            IOrderMembershipInfoViewList _membershipOrderViewList = (IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");

            StringBuilder sbLineStatus = new StringBuilder();

            _membershipOrderViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            _membershipOrderViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            if (PrimaryOnly)
            {
                _membershipOrderViewList.Filter.Add("PrimaryLevelFlag", "Y");
            }
            // The OR group over fulfill statuses 'A', 'G' and 'T' is wrapped in its own
            // parentheses, so the AND with the date test applies to all three statuses.
            sbLineStatus.Append("(  ((FULFILL_STATUS_CODE = 'A')  OR (FULFILL_STATUS_CODE = 'G') OR (FULFILL_STATUS_CODE = 'T')) ");
            sbLineStatus.Append("\tAND ");
            sbLineStatus.Append("(CYCLE_BEGIN_DATE >= GETDATE()) )");
            _membershipOrderViewList.Filter.Add(new FilterItem(sbLineStatus.ToString()));
            _membershipOrderViewList.Fill();
            if (_membershipOrderViewList != null && _membershipOrderViewList.Count > 0)
            {
                foreach (IOrderMembershipInfoView item in _membershipOrderViewList)
                {
                    {
                        // These defaults are used only when GetOrderDetails finds no detail row.
                        // If a row is found, its rate values are copied even when they are empty.
                        string rateStructure = "MEMBER";
                        string rateCode = "1YEAR";
                        // Each membership row triggers its own GetOrderDetails call, one lookup
                        // per order line.
                        IOrderDetails itemInfo = GetOrderDetails(item.OrderNumber, item.OrderLineNumber);
                        if (itemInfo != null && itemInfo.Count > 0 && itemInfo[0] != null)
                        {
                            rateStructure = itemInfo[0].RateStructureString;
                            rateCode = itemInfo[0].RateCodeString;
                        }

                        items.Add(new OrderDetailInfo()
                        {
                            OrderNumber = item.OrderNumber,
                            OrderLineNumber = item.OrderLineNumber,
                            ProductCode = item.ProductCode,
                            ParentProductCode = item.ParentProduct,
                            ProductId = item.ProductId,
                            Description = item.Membership,
                            CycleBeginDate = item.CycleBeginDate,
                            CycleEndDate = item.CycleEndDate,
                            RateStructure = rateStructure,
                            RateCode = rateCode
                        });
                    }
                }

                if (items != null && items.Count > 0)
                    items = items.OrderByDescending(x => x.CycleEndDate).ToList();
                return items;
            }
            return null;
        }
        /// <summary>
        /// Returns memberships with fulfill status 'A', 'E', 'G' or 'T' whose cycle ended before
        /// today, sorted by CycleEndDate with the latest first. It returns null when the query
        /// finds nothing, and an empty list when rows exist but none have ended.
        /// </summary>
        public static List<OrderDetailInfo> GetPastMemberships(string MasterCustomerId, int SubCustomerId, bool PrimaryOnly)
        {
            List<OrderDetailInfo> items = new List<OrderDetailInfo>();
            IOrderMembershipInfoViewList _membershipOrderViewList = (IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(EVROLIN.Data.AppProvider.OrgId, EVROLIN.Data.AppProvider.OrgUnitId, NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");

            StringBuilder sbLineStatus = new StringBuilder();

            _membershipOrderViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            _membershipOrderViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            if (PrimaryOnly)
            {
                _membershipOrderViewList.Filter.Add("PrimaryLevelFlag", "Y");
            }
            // Unlike GetFutureMemberships, this filter has no date condition. The past-cycle test
            // is applied in memory further down.
            sbLineStatus.Append("(  ((FULFILL_STATUS_CODE = 'A') OR (FULFILL_STATUS_CODE = 'E')  OR (FULFILL_STATUS_CODE = 'G') OR (FULFILL_STATUS_CODE = 'T')) )");
            _membershipOrderViewList.Filter.Add(new FilterItem(sbLineStatus.ToString()));
            _membershipOrderViewList.Fill();
            if (_membershipOrderViewList != null && _membershipOrderViewList.Count > 0)
            {
                foreach (IOrderMembershipInfoView item in _membershipOrderViewList)
                {
                    string rateStructure = "MEMBER";
                    string rateCode = "1YEAR";
                    IOrderDetails itemInfo = GetOrderDetails(item.OrderNumber, item.OrderLineNumber);
                    if (itemInfo != null && itemInfo.Count > 0 && itemInfo[0] != null)
                    {
                        rateStructure = itemInfo[0].RateStructureString;
                        rateCode = itemInfo[0].RateCodeString;
                    }

                    // DateTime.Today is local midnight, so a cycle ending today is not yet counted
                    // as past. For example, an end date of yesterday is included.
                    if (item.CycleEndDate < DateTime.Today)
                        items.Add(new OrderDetailInfo()
                        {
                            OrderNumber = item.OrderNumber,
                            OrderLineNumber = item.OrderLineNumber,
                            ProductCode = item.ProductCode,
                            ParentProductCode = item.ParentProduct,
                            ProductId = item.ProductId,
                            Description = item.Membership,
                            CycleBeginDate = item.CycleBeginDate,
                            CycleEndDate = item.CycleEndDate,
                            RateStructure = rateStructure,
                            RateCode = rateCode
                        });
                }

                if (items != null && items.Count > 0)
                    items = items.OrderByDescending(x => x.CycleEndDate).ToList();
                return items;
            }
            return null;
        }
        /// <summary>
        /// Lists the distinct demographic codes and descriptions that have at least one active
        /// subcode and an OPTION_1 of 'DIR', sorted by description. Any failure, including a result
        /// with no table, is caught and turns into a null return.
        /// </summary>
        public static List<System.Data.DataRow> GetBusinessFocusCats()
        {
            List<System.Data.DataRow> items = new List<System.Data.DataRow>();

            StringBuilder sbQ = new StringBuilder();

            sbQ.AppendLine("SELECT DISTINCT dbo.APP_CODE.CODE, dbo.APP_CODE.DESCR AS BUSINESS_FOCUS_CATEGORY");
            sbQ.AppendLine("FROM dbo.CUS_DEMOGRAPHIC");
            // The inner joins keep only codes that are actually used in customer demographic
            // records and that have a matching subcode row.
            sbQ.AppendLine("INNER JOIN dbo.APP_CODE ON dbo.CUS_DEMOGRAPHIC.DEMOGRAPHIC_CODE = dbo.APP_CODE.CODE and dbo.APP_CODE.TYPE = 'DEMOGRAPHIC' and dbo.APP_CODE.OPTION_1 = 'DIR' ");
            sbQ.AppendLine("INNER JOIN dbo.APP_SUBCODE ON dbo.CUS_DEMOGRAPHIC.DEMOGRAPHIC_CODE = dbo.APP_SUBCODE.CODE AND dbo.CUS_DEMOGRAPHIC.DEMOGRAPHIC_SUBCODE = dbo.APP_SUBCODE.SUBCODE");
            sbQ.AppendLine(" WHERE dbo.APP_SUBCODE.ACTIVE_FLAG = 'y'");
            sbQ.AppendLine("AND dbo.APP_CODE.TYPE = 'DEMOGRAPHIC'");
            sbQ.AppendLine("ORDER BY dbo.APP_CODE.DESCR");

            try
            {
                TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sbQ.ToString(), null);
                var values = TIMSS.Global.App.GetData(request);
                DataSet dsVals = values.Unpack();
                // Reading Tables[0] throws when the DataSet has no tables. The catch below then
                // returns null instead of an empty list.
                items = dsVals.Tables[0].AsEnumerable().ToList();
            }
            catch (Exception ex) { items = null; }
            return items;
        }
        /// <summary>
        /// Lists the distinct active subcodes used in customer demographic records for one category
        /// code, sorted by description. It returns null on any failure, as GetBusinessFocusCats
        /// does.
        /// </summary>
        public static List<System.Data.DataRow> GetBusinessFocusSubCats(string code)
        {
            List<System.Data.DataRow> items = new List<System.Data.DataRow>();
            StringBuilder sbQ = new StringBuilder();

            sbQ.AppendLine("SELECT         DISTINCT dbo.APP_SUBCODE.SUBCODE, dbo.APP_SUBCODE.DESCR AS BUSINESS_FOCUS_SUBCATEGORY ");
            sbQ.AppendLine("FROM            dbo.CUS_DEMOGRAPHIC INNER JOIN ");
            sbQ.AppendLine("dbo.APP_CODE ON dbo.CUS_DEMOGRAPHIC.DEMOGRAPHIC_CODE = dbo.APP_CODE.CODE and dbo.APP_CODE.TYPE = 'DEMOGRAPHIC' and dbo.APP_CODE.OPTION_1 = 'DIR' ");
            sbQ.AppendLine("INNER JOIN dbo.APP_SUBCODE ON dbo.CUS_DEMOGRAPHIC.DEMOGRAPHIC_CODE = dbo.APP_SUBCODE.CODE AND ");
            sbQ.AppendLine("dbo.CUS_DEMOGRAPHIC.DEMOGRAPHIC_SUBCODE = dbo.APP_SUBCODE.SUBCODE ");
            sbQ.AppendLine(" WHERE dbo.APP_SUBCODE.ACTIVE_FLAG = 'y' ");
            sbQ.AppendLine("AND dbo.APP_CODE.TYPE = 'DEMOGRAPHIC' ");
            // A null code becomes an empty literal so that Replace does not throw. Doubling quotes
            // keeps the value inside the SQL string.
            sbQ.AppendLine("AND dbo.APP_CODE.CODE ='" + (code ?? "").Replace("'", "''") + "' ");
            sbQ.AppendLine("ORDER BY dbo.APP_SUBCODE.DESCR");

            try
            {
                TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sbQ.ToString(), null);
                var values = TIMSS.Global.App.GetData(request);
                DataSet dsVals = values.Unpack();
                items = dsVals.Tables[0].AsEnumerable().ToList();
            }
            catch (Exception ex) { items = null; }
            return items;
        }
        /// <summary>
        /// Lists distinct members from the member list view, with their label name, phone,
        /// toll-free number and web address, sorted by label name. Rows are limited by the product,
        /// status, level and cycle-date conditions below. It returns null on any failure.
        /// </summary>
        public static List<System.Data.DataRow> GetAllMembers()
        {
            List<System.Data.DataRow> items = new List<System.Data.DataRow>();

            StringBuilder sbQ = new StringBuilder();
            // DISTINCT collapses the repeated rows that the joins can produce when a member
            // matches several rows in the other views.
            sbQ.AppendLine("SELECT DISTINCT TOP ( 100 ) PERCENT");
            sbQ.AppendLine("ML.SHIP_MASTER_CUSTOMER_ID AS CUSTOMER");
            sbQ.AppendLine(", ML.LABEL_NAME AS Company_Label_Name");
            sbQ.AppendLine(", APA.PHONE AS CompanyPhone");
            sbQ.AppendLine(", APA.PHONE800 AS Toll_Free");
            sbQ.AppendLine(", APA.WEB AS CompanyWeb");
            sbQ.AppendLine("FROM");
            sbQ.AppendLine("dbo.View_ATA_MBR_PC_V2");
            // The RIGHT OUTER JOIN keeps every member-list row whether or not the first view has a
            // match. That view adds no selected columns.
            sbQ.AppendLine("RIGHT OUTER JOIN dbo.View_ATA_MBR_LIST ML");
            sbQ.AppendLine("ON dbo.View_ATA_MBR_PC_V2.RELATED_MASTER_CUSTOMER_ID = ML.SHIP_MASTER_CUSTOMER_ID");
            // The address is matched on both the address ID and the customer ID. Members without
            // an address row are still listed, with null phone and web values.
            sbQ.AppendLine("LEFT OUTER JOIN dbo.[View_ATA_PKG_ADDR_PFE V2] APA");
            sbQ.AppendLine("ON ML.SHIP_ADDRESS_ID = APA.CUS_ADDRESS_ID");
            sbQ.AppendLine("AND ML.SHIP_MASTER_CUSTOMER_ID = APA.MASTER_CUSTOMER_ID");
            sbQ.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus ABF2");
            sbQ.AppendLine("ON ML.SHIP_MASTER_CUSTOMER_ID = ABF2.MASTER_CUSTOMER_ID");
            sbQ.AppendLine("WHERE");
            sbQ.AppendLine("(ML.PARENT_PRODUCT = 'ATA')");
            // Because this test is in WHERE, a member is kept if it has a 'SUPPLIERTYPE' focus row
            // or no focus row at all. A member whose only focus rows have other codes is dropped
            // entirely.
            sbQ.AppendLine("AND (ABF2.DEMOGRAPHIC_CODE = 'SUPPLIERTYPE' OR ABF2.DEMOGRAPHIC_CODE IS NULL)");
            // Lines or orders with status 'C' are excluded, as are 'MSU' at LEVEL3. Only 'AL' at
            // LEVEL2 is kept.
            sbQ.AppendLine("AND (ML.LINE_STATUS_CODE <> 'C')");
            sbQ.AppendLine("AND (ML.ORDER_STATUS_CODE <> 'C')");
            sbQ.AppendLine("AND (ML.LEVEL3 <> 'MSU')");
            sbQ.AppendLine("AND (ML.LEVEL2 = 'AL')");
            // AppendLine ends each fragment with a newline, so these "--" lines comment out only
            // themselves. Building them with Append instead would turn the rest of the query into
            // a comment.
            sbQ.AppendLine("--AND (ML.CYCLE_BEGIN_DATE >= CONVERT(DATETIME, '2015-01-01 00:00:00', 102)) ");
            sbQ.AppendLine("--AND(ML.CYCLE_END_DATE <= CONVERT(DATETIME, '2015-12-31 00:00:00', 102)) ");
            // The cycle limits come from a database function called with the arguments 1 and 2.
            // The end date must equal its result exactly, while the begin date may be the same or
            // later.
            sbQ.AppendLine("AND (ML.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1))");
            sbQ.AppendLine("AND (ML.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2))   ");
            sbQ.AppendLine("ORDER BY ML.LABEL_NAME");

            try
            {
                TIMSS.DataAccess.SimpleRequest request = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sbQ.ToString(), null);
                var values = TIMSS.Global.App.GetData(request);
                DataSet dsVals = values.Unpack();
                items = dsVals.Tables[0].AsEnumerable().ToList();
            }
            catch (Exception ex) { items = null; }
            return items;
        }
    }
}
