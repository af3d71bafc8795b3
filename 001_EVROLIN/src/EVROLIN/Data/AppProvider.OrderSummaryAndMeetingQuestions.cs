/*
 * Bridges the web layer to order records and application codes held in TIMSS collections, and
 * returns flat parameter objects, MessageResult outcomes or DataTables. APIGetOrderSummary reads
 * the order master from the session entry "OrderMasters", or loads it by number when no records
 * are there, and then writes it back to that entry. APIApplyPurchaseOrder sets the purchase order
 * number on that same session collection and validates it, but does not save it.
 * APIUpdateRenewalOrder and APIRemoveOrderDetailLine load the order again by number, change its
 * detail lines and save it themselves. The code lookups check HttpRuntime.Cache under keys built
 * from subsystem, type and code, and GetMinSession, APIGetAppCodes and APIGetAppSubCodes store
 * what they load there; the meeting question, option and registration lookups send SQL text
 * through TIMSS.Global.App.GetData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Dynamic;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.ComponentModel;
using TIMSS.Interfaces;
using System.Configuration;
using TIMSS.DataAccess;
using TIMSS.API.OrderInfo;
using TIMSS.API.ApplicationInfo;
using TIMSS.Enumerations;
using System.Data.SqlClient;
using EVROLIN.Logic;
using Shopping.Data;
using Shopping.Data.DataObjects;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Order APIs
        /// <summary>
        /// Summarizes only the first order master in the collection. A session collection that
        /// already holds records is used as it is, even when OrderNumber names a different order.
        /// The collection is filled by number only when it has no records and a number was given.
        /// The method returns null when there is still no record, and also after any exception, so
        /// a caller cannot tell a missing order from a failure.
        /// </summary>
        public static EntireOrderSummaryParameters APIGetOrderSummary(string OrderNumber="")
        {
            try
            {
                IOrderMasters ioRecords = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMOrder, "OrderMasters");
                HttpContext context = HttpContext.Current;
                // A collection stored in the session replaces the fresh one from GetCollection, so
                // repeated calls during one session reuse the order that was loaded first.
                IOrderMasters sessionRecords = context.Session["OrderMasters"] as IOrderMasters;
                if (sessionRecords != null)
                {
                    ioRecords = sessionRecords;
                }

                // The empty branch means a collection with records goes straight to summarizing,
                // and only an empty collection is filtered and filled here.
                if (ioRecords != null && ioRecords.Count > 0)
                {
                }
                else
                {
                    if (!string.IsNullOrEmpty(OrderNumber))
                    {
                        ioRecords.Filter.Add("OrderNumber", OrderNumber);
                        ioRecords.Fill();
                    }
                    
                }



                if (ioRecords != null && ioRecords.Count > 0)
                {
                    // Storing the collection back in the session is what lets
                    // APIApplyPurchaseOrder and later summary calls find this order without
                    // loading it again.
                    HttpContext.Current.Session["OrderMasters"] = ioRecords;
                    EntireOrderSummaryParameters eos = new EntireOrderSummaryParameters();

                    eos.OrderNumber = ioRecords[0].OrderNumber;
                    eos.BillMasterCustomerId = ioRecords[0].BillMasterCustomerId;
                    eos.BillSubCustomerId = ioRecords[0].BillSubCustomerId;
                    eos.ShipMasterCustomerId = ioRecords[0].ShipMasterCustomerId;
                    eos.ShipSubCustomerId = ioRecords[0].ShipSubCustomerId;
                    eos.MarketCode = ioRecords[0].MarketCode;
                    eos.TotalOrderAmount = ioRecords[0].TotalOrderAmount;
                    // The amount due is the order's OrderBalance, copied as it is.
                    eos.TotalAmountDue = ioRecords[0].OrderBalance;

                    eos.TotalAmountPaid = ioRecords[0].TotalOrderPaidInclDeferred;
                    // The setting has to be exactly the string "true", because == on strings is
                    // ordinal. In that mode the amount paid is total minus balance, so a total of
                    // 250 with a balance of 100 gives 150. This replaces the figure that includes
                    // deferred amounts.
                    if (ConfigurationManager.AppSettings["POSmode"] == "true")
                    {
                        eos.TotalAmountPaid = ioRecords[0].TotalOrderAmount - ioRecords[0].OrderBalance;
                    }
                    eos.RateStructure = ioRecords[0].RateStructureString;


                    decimal DeferredAmount;
                    DeferredAmount = 0;
                    List<OrderDetailSummaryParameters> lstoParam = new List<OrderDetailSummaryParameters>();
                    // Details is assigned only when the order has at least one line; with no lines
                    // it keeps whatever the constructor gave it, while DeferredAmount is still set
                    // to 0 below.
                    if (ioRecords[0].Details.Count > 0)
                    {
                        foreach (IOrderDetail od in ioRecords[0].Details)
                        {

                            // Lines whose status code is H or C, compared without regard to case,
                            // are skipped entirely. They get no summary entry and no badges, and
                            // their deferred amount is not added to the total.
                            if (string.Compare(od.LineStatusCodeString, "H", true) != 0 && string.Compare(od.LineStatusCodeString, "C", true) != 0)
                            {
                                OrderDetailSummaryParameters osumparam = new OrderDetailSummaryParameters();
                                osumparam.OrderLineNumber = od.OrderLineNumber;
                                osumparam.RelatedLineNumber = od.RelatedLineNumber;
                                osumparam.ShipMasterCustomerId = od.ShipMasterCustomerId;
                                osumparam.ShipSubCustomerId = od.ShipSubCustomerId;
                                osumparam.ProductId = od.ProductId;
                                osumparam.ProductCode = od.ProductCode;
                                // ProductClass is filled only when the product is loaded and has a
                                // class code; otherwise the property keeps its default.
                                if (od.Product!=null && !string.IsNullOrEmpty(od.Product.ProductClassCodeString))
                                {
                                    osumparam.ProductClass = od.Product.ProductClassCodeString;
                                }
                                osumparam.CycleBeginDate = od.CycleBeginDate;
                                osumparam.CycleEndDate = od.CycleEndDate;
                                osumparam.ParentProduct = od.ParentProduct;
                                osumparam.Quantity = od.OrderQuantity;
                                osumparam.ProductDescription = od.ProductDescription;
                                // Only MTG lines that have a loaded meeting product get an
                                // EventDate. The format gives month and day without leading zeros,
                                // and "/" becomes the current culture's date separator.
                                if (string.Compare(od.Subsystem, "MTG", true) == 0 && od.Product != null && od.Product.MeetingProduct!=null)
                                {
                                    osumparam.EventDate = od.Product.MeetingProduct.StartDate.ToString("M/d/yyyy");
                                }
                                osumparam.Subsystem = od.Subsystem;
                                osumparam.ProductTypeCode = od.ProductTypeCode.ToString();
                                osumparam.UnitPrice = od.BaseExtendedAmount;
                              
                                osumparam.MarketCode = od.MarketCode;
                                osumparam.PayFrequency = od.PayFrequencyCodeString;
                                osumparam.RateCode = od.RateCodeString;
                                osumparam.RateStructure = od.RateStructureString;
                                // Running total of deferred amounts over the kept lines only. For
                                // example, kept lines of 10 and 15 plus a cancelled line of 5 give
                                // 25.
                                DeferredAmount += od.DeferredAmount;



                                // Get Badges
                                List<OrderEntryParametersForBadges> lstoBadges = new List<OrderEntryParametersForBadges>();
                                // Each badge also records the line's ProductId. When a line has no
                                // badges, osumparam.Badges is never assigned rather than set to an
                                // empty list.
                                if (od.Badges != null && od.Badges.Count > 0)
                                {
                                    foreach (IOrderDetailBadge odb in od.Badges)
                                    {
                                        OrderEntryParametersForBadges oBadge = new OrderEntryParametersForBadges();


                                        oBadge.ProductId = od.ProductId;
                                        oBadge.NickName = odb.Nickname;
                                        oBadge.FirstName = odb.FirstName;
                                        oBadge.LastName = odb.LastName;
                                        oBadge.FullName = odb.FullName;
                                        oBadge.Company = odb.CompanyName;
                                        oBadge.City = odb.City;
                                        oBadge.State = odb.State;

                                        oBadge.BadgeTypeCode = odb.BadgeTypeCodeString;

                                        lstoBadges.Add(oBadge);
                                    }
                                    osumparam.Badges = lstoBadges;
                                }



                                // Level1 is set only for lines whose product carries membership
                                // data.
                                if (od.Product!=null && od.Product.MembershipProduct!=null)
                                {
                                    osumparam.Level1 = od.Product.MembershipProduct.Level1;
                                }


                                lstoParam.Add(osumparam);







                            }

                        }



                        eos.Details = lstoParam;
                    }



                    eos.DeferredAmount = DeferredAmount;
                    return eos;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, at Debug level, and control then falls
                // through to the final return null.
                LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIGetOrderSummary result:\n" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Reconciles one order's lines with the requested parameters for a single page. A line
        /// that matches a parameter by product and ship customer is updated, and a parameter with
        /// no match gets a new line plus any of its sub-products the order lacks. Lines inside the
        /// page's area that no parameter names are then removed, INV lines are always removed, and
        /// the order is validated and saved. Failures return Status false: with joined messages
        /// after validation or save, and with no message after an exception.
        /// </summary>
        public static MessageResult APIUpdateRenewalOrder(string orderNumber, List<OrderEntryParameters> oParams, string page)
        {
            MessageResult mr;
            try
            {
                bool bLineFound = false;
                IOrderMasters iomasters = (IOrderMasters)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMOrder, "OrderMasters");
                iomasters.Filter.Add("OrderNumber", orderNumber);
                iomasters.Fill();

                // With an empty list this phase is skipped, but the removal phase below still
                // runs, so every line inside the page's area is removed.
                if (!string.IsNullOrEmpty(orderNumber) && oParams != null && oParams.Count > 0)
                {
                    foreach (OrderEntryParameters oParam in oParams)
                    {
                        // The flag is reset for each parameter, because each one decides
                        // separately whether to update an existing line or insert a new one.
                        bLineFound = false;

                        #region Update existing Line
                        if (iomasters != null && iomasters.Count > 0 && iomasters[0].Details != null && iomasters[0].Details.Count > 0)
                        {
                            foreach (IOrderDetail od in iomasters[0].Details)
                            {
                                // A line matches only when product, ship master customer and ship
                                // sub customer all agree. Only the first matching line is updated,
                                // because of the break below.
                                if (oParam.ProductId == od.ProductId && oParam.MasterCustomerId == od.ShipMasterCustomerId && oParam.SubCustomerId == od.ShipSubCustomerId)
                                {
                                    bLineFound = true;

                                    // The rate structure is replaced only when its text differs
                                    // without regard to case. The requested string is looked up in
                                    // the line's code list and turned into a code object. Rate
                                    // code follows the same rule.
                                    if (string.Compare(od.RateStructureString, oParam.RateStructure, true) != 0)
                                    {
                                        od.RateStructure = (od.RateStructure.List[oParam.RateStructure]).ToCodeObject();
                                    }

                                    if (string.Compare(od.RateCodeString, oParam.RateCode, true) != 0)
                                    {
                                        od.RateCode = (od.RateCode.List[oParam.RateCode]).ToCodeObject();
                                    }

                                    // A requested price is applied only to MISC lines whose
                                    // product allows direct price updates; otherwise the line
                                    // keeps its own price.
                                    if (od.Subsystem == "MISC")
                                    {
                                        if (od.Product != null && od.Product.DirectPriceUpdateFlag)
                                        {
                                            od.BaseUnitPrice = oParam.Price;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        #endregion

                        #region Insert new Line
                        if (!bLineFound)
                        {

                            DateTime currentBeginDate = DateTime.Now;
                            string originalOrderNumber = null;
                            int originalOrderLineNumber = 0;
                            // On the Memberships page, the new line inherits values from the first
                            // MBR line whose product class is not SIAG and whose line number
                            // equals its related line number. It takes that line's cycle begin
                            // date and its original order number and line number.
                            if (page == "Memberships")
                            {
                                foreach (IOrderDetail existingDetail in iomasters[0].Details)
                                {
                                    if (existingDetail.Subsystem == "MBR" && existingDetail.Product.ProductClassCodeString != "SIAG" && existingDetail.OrderLineNumber == existingDetail.RelatedLineNumber)
                                    {
                                        currentBeginDate = existingDetail.CycleBeginDate;
                                        originalOrderNumber = existingDetail.OriginalOrderNumber;
                                        originalOrderLineNumber = existingDetail.OriginalOrderLineNumber;
                                        break;
                                    }
                                }
                            }
                            // AddNew appends the line to the order's details, so the removal loop
                            // below sees it and keeps it because its product is requested.
                            IOrderDetail od = iomasters[0].Details.AddNew();
                            // ProductId is assigned a second time if the first assignment throws.
                            // An exception from the second attempt reaches the outer catch and
                            // ends in Status false.
                            try
                            {
                                od.ProductId = oParam.ProductId;
                            }
                            catch(Exception)
                            {
                                od.ProductId = oParam.ProductId;
                            }

                            od.RateStructure = (od.RateStructure.List[oParam.RateStructure]).ToCodeObject();
                            od.RateCode = (od.RateCode.List[oParam.RateCode]).ToCodeObject();

                            // The original order fields are read-only on a detail line, so each
                            // one has its read-only flag cleared just before it is assigned. All
                            // three values are copied only when an original order number was
                            // found.
                            if (page == "Memberships")
                            {
                                if (!string.IsNullOrEmpty(originalOrderNumber))
                                {
                                    od.CycleBeginDate = currentBeginDate;
                                    od.set_ReadOnly("OriginalOrderNumber", false);
                                    od.OriginalOrderNumber = originalOrderNumber;
                                    od.set_ReadOnly("OriginalOrderLineNumber", false);
                                    od.OriginalOrderLineNumber = originalOrderLineNumber;
                                }
                            }

                            if (od.Subsystem == "MISC")
                            {
                                if (od.Product != null && od.Product.DirectPriceUpdateFlag)
                                    od.BaseUnitPrice = oParam.Price;
                            }
                        }
                        #endregion

                        // Each selected sub-product the order lacks is added under its product's line.
                        if (oParam.SubProducts != null)
                            foreach (SubProductOrderEntryParameters subProduct in oParam.SubProducts)
                                if (!iomasters[0].Details.Cast<IOrderDetail>().Any(d => d.ProductId == subProduct.ProductId))
                                    iomasters[0].AddSubProduct(subProduct.ProductId, iomasters[0].Details.Cast<IOrderDetail>().First(d => d.ProductId == oParam.ProductId).OrderLineNumber);
                    }
                }

                // The removal pass runs only when the loaded order has detail lines; otherwise the
                // order goes straight to validation.
                if (iomasters != null && iomasters.Count > 0 && iomasters[0].Details != null && iomasters[0].Details.Count > 0)
                {
                    List<decimal> lstJournals = new List<decimal>();
                    List<decimal> lstgroup = new List<decimal>();
                    // Journal and group product id lists are loaded once, before the loop. They
                    // define which lines belong to the Journals and Groups pages.
                    lstJournals = GetAllJournals();
                    lstgroup = GetAllGroups();

                    #region Remove Unwanted lines

                    // The loop walks backwards so that removing index i never shifts a line it has
                    // not visited yet. With three lines, removing index 2 leaves indexes 0 and 1
                    // unchanged.
                    for (int i = iomasters[0].Details.Count - 1; i >= 0; i--)
                    {
                        // bFound means "keep this line". Each page keeps every line outside its
                        // own area. A line inside the page's area is kept only when a requested
                        // parameter has the same ProductId or selects it as a sub-product. Any line
                        // left with bFound false is removed.
                        bool bFound = false;
                        // The areas are: Donations owns MISC lines, Groups owns product ids from
                        // GetAllGroups, Memberships owns MBR lines, and Journals owns ids from
                        // GetAllJournals. For any other page value this chain keeps nothing, so a
                        // line survives only if a parameter names it.
                        if (page == "Donations")
                        {
                            if (iomasters[0].Details[i].Subsystem != "MISC")
                            {
                                bFound = true;
                            }
                        }
                        else if (page == "Groups" && !(lstgroup.Contains((decimal)iomasters[0].Details[i].ProductId)))
                        {
                            bFound = true;
                        }
                        else if (page == "Memberships")
                        {
                            if (iomasters[0].Details[i].Subsystem != "MBR")
                            {
                                bFound = true;
                            }
                        }
                        else if (page == "Journals" && !(lstJournals.Contains((decimal)iomasters[0].Details[i].ProductId)))
                        {

                            bFound = true;
                        }


                        // INV lines are removed on every page, before the parameter check and even
                        // when a parameter names them. The continue stops the code below from
                        // indexing a line that is gone.
                        if (iomasters[0].Details[i].Subsystem == "INV")
                        {
                            iomasters[0].Details.Remove(iomasters[0].Details[i]);
                            continue;
                        }


                        if (!bFound)
                        {
                            foreach (OrderEntryParameters oParam in oParams)
                            {
                                if (oParam.ProductId == iomasters[0].Details[i].ProductId || (oParam.SubProducts != null && oParam.SubProducts.Exists(s => s.ProductId == iomasters[0].Details[i].ProductId)))
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                        }

                        if (!bFound)
                        {
                            iomasters[0].Details.Remove(iomasters[0].Details[i]);
                        }
                    }

                    #endregion
                }

                // Save

                bool bResult = iomasters.Validate();

                // A false Validate with no issues is not treated as a failure and falls through to
                // Save. When there are issues, each message is followed by a newline, logged, and
                // returned as the error text.
                if (!bResult && iomasters.ValidationIssues.Count > 0)
                {
                    string sMessage = string.Empty;
                    for (int x = 0; x <= iomasters.ValidationIssues.Count - 1; x++)
                    {
                        sMessage += iomasters.ValidationIssues[x].Message + Environment.NewLine;
                    }

                    LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIUpdateOrder1 result:\n" + sMessage);
                    mr = new MessageResult() { Status = false, ErrorMessage = sMessage };
                }
                else
                {
                    bResult = iomasters.Save();
                    // A failed Save reports failure, with the validation messages it has.
                    if (!bResult)
                    {
                        string sMessage = string.Empty;
                        for (int x = 0; x <= iomasters.ValidationIssues.Count - 1; x++)
                        {
                            sMessage += iomasters.ValidationIssues[x].Message + Environment.NewLine;
                        }

                        LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIUpdateOrder2 result:\n" + sMessage);
                        mr = new MessageResult() { Status = false, ErrorMessage = sMessage };
                    }
                    else
                    {
                        mr = new MessageResult() { Status = true };

                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception the result carries Status false and no ErrorMessage; the
                // message goes only to the Debug log.
                LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIUpdateOrder result:\n" + ex.Message);
                mr = new MessageResult() { Status = false };

               
            }
            return mr;
        }

        /// <summary>
        /// Loads the order by number, removes every detail line whose product id matches, and saves
        /// the order. It has no catch, so exceptions from loading, removing or saving reach the
        /// caller. A failed save returns the joined validation messages.
        /// </summary>
        public static MessageResult APIRemoveOrderDetailLine(string OrderNo, string ProductID)
        {
            IOrderMasters iomasters = (IOrderMasters)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMOrder, "OrderMasters");
            iomasters.Filter.Add("OrderNumber", OrderNo);
            iomasters.Fill();

            // The lines are copied to a list first, so removing from Details does not change the
            // sequence being enumerated. Every matching line is removed, not just the first.
            foreach (IOrderDetail od in iomasters[0].Details.Cast<IOrderDetail>().ToList())
            {
                // The product id is compared as text with ordinal equality, so "0100" does not
                // match product 100.
                if (od.ProductId.ToString() == ProductID)
                {
                    iomasters[0].Details.Remove(od);
                }
            }

            bool bResult = iomasters.Save();
            // A failed save reports failure, with the validation messages it has.
            if (!bResult)
            {
                string sMessage = string.Empty;
                for (int x = 0; x <= iomasters.ValidationIssues.Count - 1; x++)
                {
                    sMessage += iomasters.ValidationIssues[x].Message + Environment.NewLine;
                }
                LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIRemoveOrderLine result:\n" + sMessage);
                return new MessageResult() { Status = false, ErrorMessage = sMessage };
            }
            else
            {
                return new MessageResult() { Status = true };
            }
        }
        /// <summary>
        /// Works only on the order that the session holds under "OrderMasters". It sets the
        /// purchase order number there, validates the collection and writes it back to the session,
        /// without saving it. The outcome is Status true when valid, the joined issue messages when
        /// invalid, or the exception message after an error.
        /// </summary>
        public static MessageResult APIApplyPurchaseOrder(string PurchaseOrder)
        {
            try
            {
                IOrderMasters ioRecords;
                HttpContext context = HttpContext.Current;
                ioRecords = context.Session["OrderMasters"] as IOrderMasters;
                IOrderMaster orderMaster;
                // A missing session entry and an empty collection both return the same "order does
                // not exist" error.
                if (ioRecords != null && ioRecords.Count > 0)
                {
                    orderMaster = ioRecords[0];
                }
                else
                {
                    return new MessageResult() { Status = false, ErrorMessage = "Error, order does not exist" };
                }

                orderMaster.PONumber = PurchaseOrder;
                if (ioRecords.Validate())
                {
                    HttpContext context1 = HttpContext.Current;
                    // The same collection instance goes back into the session, so the purchase
                    // order number stays on it for later calls in this session.
                    context1.Session["OrderMasters"] = ioRecords;
                    return new MessageResult() { Status = true };
                }
                else
                {
                    if (ioRecords.ValidationIssues.Count > 0)
                    {
                        string sMessage = string.Empty;
                        for (int x = 0; x <= ioRecords.ValidationIssues.Count - 1; x++)
                        {
                            sMessage += ioRecords.ValidationIssues[x].Message + Environment.NewLine;
                        }
                        LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIApplyPurchaseOrder result:\n" + sMessage);
                        return new MessageResult() { Status = false, ErrorMessage = sMessage };
                    }

                }
            }
            catch (Exception ex)
            {
                LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIApplyPurchaseOrder result:\n" + ex.Message);
                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            // Reached only when Validate returns false and there are no issues; the caller then
            // gets GenericMessage.
            LogWriter lw1 = new LogWriter(LogWriter.Level.Debug, "APIApplyPurchaseOrder End");
            return new MessageResult() { Status = false, ErrorMessage = GenericMessage };





        }
        #endregion

        #region Product APIs
        /// <summary>
        /// The cache key is built from "ORD", "DISCLAIMER" and the product id. A cached string is
        /// returned when present. Otherwise the method looks for an active ORD code of type
        /// DISCLAIMER whose Code is the product id, and returns its UserInstruction, or an empty
        /// string when there is none.
        /// </summary>
        public static string GetMeetingDisclaimer(long ProductId)
        {
            Cache appCache = HttpRuntime.Cache;
            string sCacheKey = "ApplicationCode - ORD || DISCLAIMER " + ProductId.ToString();

            IApplicationCodes iapplicationcodes = (IApplicationCodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMApplication, "ApplicationCodes");

            if (appCache[sCacheKey] != null)
            {
                return (string)appCache[sCacheKey];
            }
            else
            {
                iapplicationcodes.Filter.Add("SubSystem", QueryOperatorEnum.Equals, "ORD");
                iapplicationcodes.Filter.Add("Type", QueryOperatorEnum.Equals, "DISCLAIMER");
                iapplicationcodes.Filter.Add("Code", QueryOperatorEnum.Equals, ProductId.ToString());
                iapplicationcodes.Filter.Add("ActiveFlag", QueryOperatorEnum.Equals, "Y");
                iapplicationcodes.Fill();

                if (iapplicationcodes != null && iapplicationcodes.Count > 0 && iapplicationcodes[0] != null)
                {
                    if (!string.IsNullOrEmpty(iapplicationcodes[0].UserInstruction))
                    {
                        return iapplicationcodes[0].UserInstruction;
                    }
                }
                return "";
            }

        }

        /// <summary>
        /// Reads the minimum from Option1 of the active ORD code of type MINSESSIONS whose Code is
        /// the product id. TryParse turns unparseable text into 0, so "3" caches 3 and "abc" caches
        /// 0. A missing code or empty Option1 returns 0 without caching, so the query runs again on
        /// the next call.
        /// </summary>
        public static int GetMinSession(long ProductId)
        {
            Cache appCache = HttpRuntime.Cache;
            string sCacheKey = "ApplicationCode - ORD || MINSESSIONS " + ProductId.ToString();

            IApplicationCodes iapplicationcodes = (IApplicationCodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMApplication, "ApplicationCodes");

            if (appCache[sCacheKey] != null)
            {
                // The unboxing cast works because the only value stored under this key, at the
                // Insert below, is an int.
                return (int)appCache[sCacheKey];
            }
            else
            {
                iapplicationcodes.Filter.Add("SubSystem", QueryOperatorEnum.Equals, "ORD");
                iapplicationcodes.Filter.Add("Type", QueryOperatorEnum.Equals, "MINSESSIONS");
                iapplicationcodes.Filter.Add("Code", QueryOperatorEnum.Equals, ProductId.ToString());
                iapplicationcodes.Filter.Add("ActiveFlag", QueryOperatorEnum.Equals, "Y");
                iapplicationcodes.Fill();

                if (iapplicationcodes != null && iapplicationcodes.Count > 0 && iapplicationcodes[0] != null)
                {
                    if (!string.IsNullOrEmpty(iapplicationcodes[0].Option1))
                    {
                        int iMinSession = 0;
                        int.TryParse(iapplicationcodes[0].Option1, out iMinSession);
                        // Cache.Insert with only a key and value sets no expiry, so the entry
                        // stays until the cache evicts it or the application restarts.
                        appCache.Insert(sCacheKey, iMinSession);
                        return iMinSession;
                    }
                   
                }
                return 0;

                
            }
        }

        /// <summary>
        /// Returns the web-available, active codes for one subsystem and type, sorted by
        /// description. The list is cached under a key made from both values. Callers share the
        /// same cached instance, so they must not modify it. When no codes match, the method
        /// returns null and caches nothing, so every call queries again.
        /// </summary>
        public static List<AppCodeParameters> APIGetAppCodes(string Subsystem, string Type)
        {

            #region Cache
            Cache appCache = HttpRuntime.Cache;
            string sCacheKey = "ApplicationCode - " + Subsystem + " || " + Type;
            #endregion
            IApplicationCodes iapplicationcodes = (IApplicationCodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMApplication, "ApplicationCodes");

            if (appCache[sCacheKey] != null)
            {
                return (List<AppCodeParameters>)appCache[sCacheKey];
            }
            else
            {
                iapplicationcodes.Filter.Add("SubSystem", QueryOperatorEnum.Equals, Subsystem);
                iapplicationcodes.Filter.Add("Type", QueryOperatorEnum.Equals, Type);
                iapplicationcodes.Filter.Add("AvailableToWebFlag", QueryOperatorEnum.Equals, "Y");
                iapplicationcodes.Filter.Add("ActiveFlag", QueryOperatorEnum.Equals, "Y");
                iapplicationcodes.Fill();

                if (iapplicationcodes != null && iapplicationcodes.Count > 0 && iapplicationcodes[0] != null)
                {
                    // Sorting before the copy is what gives the returned list, and every cached
                    // reuse of it, its description order.
                    iapplicationcodes.Sort("Description");
                    List<AppCodeParameters> lstoParam = new List<AppCodeParameters>();
                    if (iapplicationcodes != null && iapplicationcodes.Count > 0)
                    {
                        foreach (IApplicationCode od in iapplicationcodes)
                        {
                            AppCodeParameters osumparam = new AppCodeParameters();
                            osumparam.Subsystem = od.SubsystemString;
                            osumparam.Code = od.Code;
                            osumparam.Description = od.Description;
                            osumparam.Type = od.Type;
                            osumparam.Option3 = od.Option3;
                            osumparam.Option5 = od.Option5;
                            osumparam.HelpText = od.HelpText;
                            osumparam.DisplayOrder = od.DisplayOrder;
                            lstoParam.Add(osumparam);

                        }
                    }
                    appCache.Insert(sCacheKey, lstoParam);
                    return lstoParam;
                }
                else
                    return null;
            }

        }
        /// <summary>
        /// Cached per Subsystem, Type and Code, under a key apart from the shop layer's list of the
        /// same codes.
        /// </summary>
        public static List<AppSubCodeParameters> APIGetAppSubCodes(string Subsystem, string Type, string Code)
        {
            #region Cache
            Cache appCache = HttpRuntime.Cache;
            // The key includes Code as well, so each code's subcodes are cached separately, for
            // example "PortalApplicationSubCode - ORD || T || X".
            string sCacheKey = "PortalApplicationSubCode - " + Subsystem + " || " + Type + " || " + Code;

            IApplicationSubcodes iappsubcodes = (IApplicationSubcodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMApplication, "ApplicationSubcodes");
            #endregion

            if (appCache[sCacheKey] != null)
            {
                return (List<AppSubCodeParameters>)appCache[sCacheKey];
            }
            else
            {
                iappsubcodes.Filter.Add("SubSystem", QueryOperatorEnum.Equals, Subsystem);
                iappsubcodes.Filter.Add("Type", QueryOperatorEnum.Equals, Type);
                iappsubcodes.Filter.Add("Code", QueryOperatorEnum.Equals, Code);
                iappsubcodes.Filter.Add("AvailableToWebFlag", QueryOperatorEnum.Equals, "Y");
                iappsubcodes.Filter.Add("ActiveFlag", QueryOperatorEnum.Equals, "Y");
                iappsubcodes.Fill();
                // The sort is ascending by Description and happens before the copy, so the cached
                // list keeps that order. A fill with no rows returns null and caches nothing.
                iappsubcodes.Sort("Description", ListSortDirection.Ascending);

                if (iappsubcodes != null && iappsubcodes.Count > 0 && iappsubcodes[0] != null)
                {
                    List<AppSubCodeParameters> lstoParam = new List<AppSubCodeParameters>();


                    foreach (IApplicationSubcode od in iappsubcodes)
                    {
                        AppSubCodeParameters osumparam = new AppSubCodeParameters();
                        osumparam.Subsystem = od.Subsystem;
                        osumparam.SubCode = od.Subcode;
                        osumparam.Description = od.Description;
                        osumparam.Type = od.Type;
                        osumparam.Code = od.Code;
                        osumparam.Option1 = od.Option1;
                        osumparam.Option2 = od.Option2;
                        osumparam.Option3 = od.Option3;
                        lstoParam.Add(osumparam);

                    }
                    appCache.Insert(sCacheKey, lstoParam);
                    return lstoParam;
                }
                else
                    return null;
            }
        }
        public static DataTable GetMeetingAddtionalInformations_New(string ProductId)
        {
            try
            {
                //Application Question
                IApplicationQuestions iqns = (IApplicationQuestions)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMApplication, "ApplicationQuestions");
                iqns.Fill();
                for (int x = 0; x < iqns.Count; x++)
                {
                    bool contains = iqns[x].QuestionProduct.Contains(ProductId);
                }
                //ApplicationQuestionAnswer
                IApplicationQuestionAnswers aqns = (IApplicationQuestionAnswers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OMApplication, "ApplicationQuestionAnswers");
                aqns.Filter.Add("ProductId", QueryOperatorEnum.Equals, ProductId);
                aqns.Fill();

            }
            catch (Exception)
            {
                throw;
            }

            return null;

        }
        /// <summary>
        /// Returns every column of the active product question rows for one product, as the first
        /// table of the result. It returns null when no rows come back. There is no catch, so query
        /// errors reach the caller.
        /// </summary>
        public static DataTable GetMeetingAddtionalInformations(string ProductId)
        {
            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
            DataSet ds;
            IResultSet ioResults;
            SimpleRequest ioRequest; try
            {
                sbQuery.AppendLine("SELECT * ");
                sbQuery.AppendLine("FROM [dbo].[APP_PRODUCT_QUESTION] ");
                // Quotes are doubled inside the literal, and only the product's own questions match.
                sbQuery.AppendLine("WHERE [PRODUCT_ID] = '" + (ProductId ?? string.Empty).Replace("'", "''") + "' ");
                sbQuery.AppendLine("AND ACTIVE_FLAG='Y' ");
                ioRequest = new SimpleRequest(nameof(DataRequestType.MasterRecordFilter), sbQuery.ToString()); ;
                ioResults = TIMSS.Global.App.GetData(ioRequest);
                ds = ioResults.Unpack();

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                ioResults = null;
                ds = null;
                ioRequest = null;
            }
            return null;
        }
        /// <summary>
        /// Returns the active, web-available APP_SUBCODE rows whose subsystem matches and whose
        /// CODE equals the answer validation code. Quotes in both values are doubled inside their
        /// literals, and a null value becomes an empty string. With no rows the result is null.
        /// </summary>
        public static DataTable GetMeetingAddtionalInfo_Options(string subsystem, string answervalidationcode)
        {
            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder();
            DataSet ds;
            IResultSet ioResults;
            SimpleRequest ioRequest; try
            {
                sbQuery.AppendLine("SELECT * ");
                sbQuery.AppendLine("FROM [dbo].[APP_SUBCODE] ");
                sbQuery.AppendLine("WHERE SUBSYSTEM='" + (subsystem ?? string.Empty).Replace("'", "''") + "' AND [CODE]='" + (answervalidationcode ?? string.Empty).Replace("'", "''") + "' ");
                sbQuery.AppendLine("AND ACTIVE_FLAG='Y' AND AVAILABLE_TO_WEB_FLAG='Y' ");
                ioRequest = new SimpleRequest(nameof(DataRequestType.MasterRecordFilter), sbQuery.ToString()); ;
                ioResults = TIMSS.Global.App.GetData(ioRequest);
                ds = ioResults.Unpack();

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                ioResults = null;
                ds = null;
                ioRequest = null;
            }
            return null;
        }

        #endregion

        #region Exception
        /// <summary>
        /// Returns the order number of the caller's latest registration line for a product. A line
        /// counts when its status is A, W or P and its ship customer ids match. Rows are sorted by
        /// order number descending and the top one is taken. When nothing matches, or any error is
        /// logged, the result is null.
        /// </summary>
        public static string APIIsUserAlreadyRegisteredForMeeting(long ProductID, string MasterCustomerID, int SubCustomerID)
        {

            try
            {
                string sSQL = string.Empty;
                // The product id and sub customer id are numbers and are formatted straight into
                // the SQL. Only the master customer id is text, so only it has quotes doubled; for
                // example AB'C becomes 'AB''C'.
                sSQL = string.Format("select top (1) product_id, order_no, order_line_no,currency_code,actual_total_amount,rate_code,rate_structure from order_detail where line_status_code in ('A','W', 'P') " +
                 " and product_id = {0} and ship_master_customer_id ='{1}' and ship_sub_customer_id = {2} order by order_no desc", ProductID, (MasterCustomerID ?? string.Empty).Replace("'", "''"), SubCustomerID);

                SimpleRequest ioRequest = new SimpleRequest(nameof(DataRequestType.AlreadyRegistered), sSQL, null);
                IResultSet ioResults = TIMSS.Global.App.GetData(ioRequest);
                var ds = ioResults.Unpack();
                if (ds.Tables.Count > 0 && ds.Tables[0] != null && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0] != null)
                {
                    // The column is looked up by name without regard to case, so "Order_No" finds
                    // order_no. Field<string> requires that column to hold text.
                    return ds.Tables[0].Rows[0].Field<string>("Order_No");
                }
            }
            catch (Exception ex)
            {
                LogWriter lw = new LogWriter(LogWriter.Level.Debug, "APIIsUserAlreadyRegisteredForMeeting result:\n" + ex.Message);
            }
            return null;
        }
        #endregion




    }
}
