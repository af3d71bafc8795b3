/*
 * Supplies the web layer with order pricing, meeting and session details, saved badges and lookup
 * lists, all read from TIMSS collections. SavePrice edits the first order held in session state
 * under "OrderMasters" and writes it back only when its read-back checks pass. The meeting readers
 * load a product, derive an availability status from capacity and waitlist counts, and pick list,
 * member and per-customer prices from active USD pricing on e-commerce rate codes. The lookup
 * readers build plain lists and store them in the ASP.NET application cache, so a later call with
 * the same key returns the stored list without reloading. Most readers return null when nothing is
 * found.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Collections.Generic;
using System.Web.UI;
using System.Diagnostics;
using System.Web.Caching;
using System.Security.Policy;

using TIMSS;
using TIMSS.Enumerations;
using App.BO;
using EVROLIN.Data;
using CachedApplicationData = TIMSS.API.CachedApplicationData;
using Shopping.Data;
using Shopping.Data.DataObjects;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CustomerInfo;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {

        /// <summary>
        /// Finds the detail line, on the first session order, whose product and ship-to customer
        /// match the arguments. It then applies either a bare price (when both rate arguments are
        /// empty and Price is not negative) or a rate structure, rate code and custom price.
        /// Success is judged by reading back ActualUnitPrice and the rate strings after each
        /// assignment, because setting a value does not by itself show that the line took it. On
        /// success the order collection is stored back in session. Only the first matching line is
        /// handled.
        /// </summary>
        public static MessageResult SavePrice(long ProductId, string MasterCustomerId, int SubCustomerId, string RateStructure, string RateCode, decimal Price)
        {
            try
            {
                IOrderMasters orders;
                IOrderMaster orderMaster;
                HttpContext context = HttpContext.Current;

                // A missing session entry, or one that is not an IOrderMasters, gives null here
                // and falls through to the generic (10001) failure at the end.
                orders = context.Session["OrderMasters"] as IOrderMasters;
                if (orders != null && orders.Count > 0)
                {
                    // Only the first order master in the collection is searched; any further
                    // orders are ignored.
                    orderMaster = orders[0];

                    if (orderMaster != null && orderMaster.Details != null && orderMaster.Details.Count > 0)
                    {
                        for (int i = 0; i < orderMaster.Details.Count; i++)
                        {
                            // All three must match. MasterCustomerId uses the string == operator,
                            // so the comparison is ordinal and case-sensitive.
                            if (orderMaster.Details[i].ProductId == ProductId && orderMaster.Details[i].ShipMasterCustomerId == MasterCustomerId && orderMaster.Details[i].ShipSubCustomerId == SubCustomerId)
                            {
                                // Price-only path, taken when no rate is requested. A negative
                                // Price skips it and continues into the rate path below with empty
                                // rate strings.
                                if (string.IsNullOrEmpty(RateCode) && string.IsNullOrEmpty(RateStructure) && Price >= 0)
                                {
                                    orderMaster.Details[i].BaseUnitPrice = Price;
                                    // Reads the price back to confirm the assignment: for example,
                                    // Price 150 succeeds only if the line then reports
                                    // ActualUnitPrice 150. Otherwise the (10003) failure is
                                    // returned, and the session copy is not reassigned.
                                    if (orderMaster.Details[i].ActualUnitPrice == Price)
                                    {
                                        context.Session["OrderMasters"] = orders;
                                        return new MessageResult() { Status = true };
                                    }

                                    return new MessageResult() { Status = false, ErrorMessage = "Price cannot be set (10003)" };
                                }
                                // The structure is reassigned only when it differs from the
                                // request, ignoring case. The new value comes from the list on the
                                // line's current RateStructure, looked up by the requested code.
                                if (string.Compare(orderMaster.Details[i].RateStructureString, RateStructure, true) != 0)
                                {
                                    orderMaster.Details[i].RateStructure = orderMaster.Details[i].RateStructure.List[RateStructure].ToCodeObject();
                                }

                                // The rate code is handled after the structure, so its lookup uses
                                // whatever RateCode list the line holds once the structure change
                                // has been applied.
                                if (string.Compare(orderMaster.Details[i].RateCodeString, RateCode, true) != 0)
                                {
                                    orderMaster.Details[i].RateCode = orderMaster.Details[i].RateCode.List[RateCode].ToCodeObject();
                                }

                                // A new structure or code can change the computed price, so the
                                // custom price is applied after both, and only if the actual price
                                // still differs from the request.
                                if (orderMaster.Details[i].ActualUnitPrice != Price)
                                {
                                    //Set Custom Price
                                    orderMaster.Details[i].BaseUnitPrice = Price;
                                }
                                // Second read-back: if the line still does not report the
                                // requested price, the custom price was not accepted and (10013)
                                // is returned before the rate strings are checked.
                                if (orderMaster.Details[i].ActualUnitPrice != Price)
                                {
                                    return new MessageResult() { Status = false, ErrorMessage = "Custom Price cannot be set (10013)" };
                                }

                                // Final check that both rate strings now equal the request,
                                // ignoring case. Only then is the collection written back to
                                // session; otherwise (10002) is returned.
                                if (string.Compare(orderMaster.Details[i].RateStructureString, RateStructure, true) == 0 && string.Compare(orderMaster.Details[i].RateCodeString, RateCode, true) == 0)
                                {
                                    context.Session["OrderMasters"] = orders;
                                    return new MessageResult() { Status = true };
                                }

                                return new MessageResult() { Status = false, ErrorMessage = "Rate cannot be set (10002)" };
                            }

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception, including a failed list lookup above, is logged at debug level
                // and its message returned as the error text rather than propagated.
                new LogWriter(LogWriter.Level.Debug, "SavePrice result:\n" + ex.Message);
                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            // Reached when there is no session order, the first order has no detail lines, or no
            // line matches the product and ship-to customer.
            return new MessageResult() { Status = false, ErrorMessage = "An error occured (10001)" };
        }

        /// <summary>
        /// Lists every active USD pricing row of the product's e-commerce rate codes as a
        /// PriceObject, one per rate code and pricing row. Rate structures named "list" in any
        /// letter case are skipped. Returns null when the product has no such rate codes, but an
        /// empty list when rate codes exist and none of their rows qualify.
        /// </summary>
        public static List<PriceObject> GetAllPrices(long ProductId)
        {
            string currencyCode = "USD";
            List<PriceObject> priceList = new List<PriceObject>();


            // Read-only collection narrowed by the two filters before Fill loads it; the product
            // id is passed to the filter as a string.
            IProductRateCodes rateCodes = (IProductRateCodes)(TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "ProductRateCodes"));

            rateCodes.Filter.Add("ProductId", ProductId.ToString());
            rateCodes.Filter.Add("EcommerceFlag", "Y");
            rateCodes.Fill();

            if (rateCodes != null && rateCodes.Count > 0)
            {
                for (int i = 0; i <= rateCodes.Count - 1; i++)
                {
                    for (int c = 0; c <= rateCodes[i].PricingList.Count - 1; c++)
                    {
                        if (rateCodes[i].PricingList[c].CurrencyCode.Code == currencyCode && rateCodes[i].PricingList[c].IsActive)
                        {
                            // The structure name is lowercased before comparing, so "LIST", "List"
                            // and "list" are all excluded from the result.
                            if (rateCodes[i].RateStructureString.ToLower() != "list")
                                priceList.Add(new PriceObject() { RateStructure = rateCodes[i].RateStructureString, RateCode = rateCodes[i].RateCodeString, Price = rateCodes[i].PricingList[c].Price });
                        }
                    }
                }
                return priceList;
            }
            return null;
        }


        #region "Meeting or Event Products Info"
        /// <summary>
        /// Builds meeting details for a product: descriptive fields, availability status, default
        /// list and member prices, and, when a customer id is given, that customer's price. The
        /// customer price comes from the first qualifying rate structure that yields one. Returns
        /// null when the product is not found or has no MeetingProduct. It also returns null, after
        /// logging, when any step throws.
        /// </summary>
        public static MeetingOutputParameters APIGetMeetingDetail(long ProductId, string MasterCustomerId, int SubcustomerId)
        {
            try
            {
                Cache cache = HttpRuntime.Cache;
                string baseCurrency = "USD";
                string listRateStructure = "";
                string memberRateStructure = "";

                IProducts products = (TIMSS.API.ProductInfo.IProducts)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products"));
                // The products collection used below is the one returned by GetWebProductInfo, and
                // only its first entry is read.
                products = HelperFunctions.GetWebProductInfo(ProductId);

                if (products != null && products.Count > 0 && products[0] != null && products[0].MeetingProduct != null)
                {
                    MeetingOutputParameters info = new MeetingOutputParameters();

                    info.ProductID = products[0].ProductId;
                    info.ProductCode = products[0].ProductCode;
                    info.ProductType = products[0].ProductTypeCodeString;
                    info.ParentProduct = products[0].ParentProduct;
                    info.ProductTypeCode = products[0].ProductTypeCodeString;
                    info.ProductClassCode = products[0].ProductClassCodeString;
                    info.ProductName = products[0].LongName;
                    info.MeetingBeginDate = products[0].MeetingStartDate;
                    info.MeetingEndDate = products[0].MeetingProduct.EndDate;
                    info.Location = products[0].MeetingProduct.FacilityLabelName;
                    info.AllowRegistratationFlag = products[0].MeetingProduct.AllowRegistrationOfOthersFlag;

                    // Open seats are Capacity − Registrations − WaitListRegistrations; open
                    // waitlist places are WaitListCapacity − WaitListRegistrations. Example:
                    // capacity 100, 95 registered, 3 waitlisted and a waitlist capacity of 10 give
                    // 2 seats, so the status is Available. With 98 registered, seats are −1 and
                    // waitlist places 7, so the status is Waitlist. With no seats and no waitlist
                    // places it is Full.
                    if (products[0].MeetingProduct.Capacity - products[0].MeetingProduct.Registrations - products[0].MeetingProduct.WaitListRegistrations + (products[0].MeetingProduct.WaitListCapacity - products[0].MeetingProduct.WaitListRegistrations) > 0 || (products[0].MeetingProduct.WaitListCapacity - products[0].MeetingProduct.WaitListRegistrations) > 0)
                    {
                        if (products[0].MeetingProduct.Capacity - products[0].MeetingProduct.Registrations - products[0].MeetingProduct.WaitListRegistrations > 0)
                        {
                            info.Status = "Available";
                        }
                        else
                        {
                            info.Status = "Waitlist";
                            info.AvailableForWaitlist = true;
                        }
                    }
                    else
                    {
                        info.Status = "Full";
                    }

                    info.MembersOnly = products[0].MembersOnlyFlag;
                    info.IsMasterProduct = products[0].MasterProductFlag;


                    // Web texts override the product's own names. A missing or empty short text
                    // falls back to ShortName, and a missing or empty long text to LongName.
                    if (products[0].WebControl != null && products[0].WebControl.WebShortText != null && !string.IsNullOrEmpty(products[0].WebControl.WebShortText.Text))
                    {
                        info.ShortDescription = products[0].WebControl.WebShortText.Text;
                    }
                    else
                    {
                        info.ShortDescription = products[0].ShortName;
                    }

                    if (products[0].WebControl != null && products[0].WebControl.WebLongText != null && !string.IsNullOrEmpty(products[0].WebControl.WebLongText.Text))
                    {
                        info.LongDescription = products[0].WebControl.WebLongText.Text;
                    }
                    else
                    {
                        info.LongDescription = products[0].LongName;
                    }

                    info.RegistrationOpenDate = products[0].MeetingProduct.StartDate;
                    info.RegistrationCloseDate = products[0].MeetingProduct.LastRegistrationDate;
                    info.AllowSessionConflictFlag = products[0].MeetingProduct.AllowSessionConflictFlag;

                    // Fills the two locals by reference with the list and member rate structure
                    // codes. They start empty, so if either is not filled, its price fields stay
                    // unset.
                    HelperFunctions.GetListAndMemberRateStructures(ref listRateStructure, ref memberRateStructure);
                    IProductRateCode rateCode = null;
                    IProductRateCodes rateCodes = (IProductRateCodes)(TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "ProductRateCodes"));
                    rateCodes.Filter.Add("ProductId", ProductId.ToString());
                    rateCodes.Filter.Add("EcommerceFlag", "Y");
                    rateCodes.Fill();

                    // Scans every active USD pricing row of the default-rate e-commerce rate
                    // codes. When several rows match the same structure, the last one scanned
                    // wins. The MaxBadges of the chosen list and member rate codes are kept for
                    // the customer price below.
                    int listMaxBadges = 0;
                    int memberMaxBadges = 0;
                    for (int r = 0; r <= rateCodes.Count - 1; r++)
                    {
                        for (int rc = 0; rc <= rateCodes[r].PricingList.Count - 1; rc++)
                        {
                            if (rateCodes[r].PricingList[rc].CurrencyCode.Code == baseCurrency && rateCodes[r].PricingList[rc].IsActive)
                            {
                                if (rateCodes[r].RateStructure.Code == listRateStructure && rateCodes[r].DefaultRateFlag)
                                {
                                    info.ListPrice = rateCodes[r].PricingList[rc].Price;
                                    info.ListRateStructure = rateCodes[r].RateStructureString;
                                    info.ListRateCode = rateCodes[r].RateCodeString;
                                    listMaxBadges = rateCodes[r].MaxBadges;
                                }
                                if (rateCodes[r].RateStructure.Code == memberRateStructure && rateCodes[r].DefaultRateFlag)
                                {
                                    info.MemberPrice = rateCodes[r].PricingList[rc].Price;
                                    info.MemberRateStructure = rateCodes[r].RateStructureString;
                                    info.MemberRateCode = rateCodes[r].RateCodeString;
                                    memberMaxBadges = rateCodes[r].MaxBadges;
                                }
                            }
                        }
                    }

                    // Walks the customer's qualified rate structures in the order HelperFunctions
                    // returns them and stops at the first that decides a price. The default list
                    // structure reuses the list values. The default member structure reuses the
                    // member values, but only when a default member price was found. Any other
                    // structure is looked up among the product's rate codes.
                    if (!string.IsNullOrEmpty(MasterCustomerId))
                    {
                        bool priceFound = false;
                        string[] rateStructuresArray = HelperFunctions.GetBestQualifiedRateStructureForLoginUserArray(MasterCustomerId, 0);
                        for (int c = 0; c <= rateStructuresArray.Length - 1; c++)
                        {
                            if (priceFound)
                            {
                                break;
                            }
                            else if (rateStructuresArray[c] == HelperFunctions.DefaultListRateStructure)
                            {
                                info.YourRateStructure = info.ListRateStructure;
                                info.YourRateCode = info.ListRateCode;
                                info.YourPrice = info.ListPrice;
                                priceFound = true;
                                info.YourPriceMaxBadges = listMaxBadges;
                                break;
                            }
                            else if (rateStructuresArray[c] == HelperFunctions.DefaultMemberRateStructure && info.MemberRateStructure != null)
                            {
                                info.YourRateStructure = info.MemberRateStructure;
                                info.YourRateCode = info.MemberRateCode;
                                info.YourPrice = info.MemberPrice;
                                priceFound = true;
                                info.YourPriceMaxBadges = memberMaxBadges;
                                break;
                            }
                            else
                            {
                                if (rateCodes == null)
                                {
                                    // this usually means that no calculated rates have been loaded yet, so lets load the rateCodes collection put with all the calculated components in it
                                    rateCodes = HelperFunctions.GetCalculatedComponentProductRateCodes(products[0].ProductId);
                                }
                                // Finds the rate code whose RateStructure equals this structure.
                                // When none exists, the loop moves on to the next qualified
                                // structure.
                                rateCode = (IProductRateCode)rateCodes.FindObject("RateStructure", rateStructuresArray[c]);  //if no price is found
                                if (rateCode != null)
                                {
                                    IProductPricingList priceList = null;
                                    priceList = rateCode.PricingList;

                                    foreach (IProductPricing price in priceList)
                                    {
                                        // The first active USD pricing row of that rate code sets
                                        // the customer's structure, code and price, and ends the
                                        // search.
                                        if (price.CurrencyCode.Code == "USD" && price.IsActive)
                                        {
                                            info.YourRateStructure = price.RateStructureString;
                                            info.YourRateCode = price.RateCodeString;
                                            info.YourPrice = price.Price;
                                            info.YourPriceMaxBadges = listMaxBadges;

                                            priceFound = true;
                                            break;
                                        }
                                    }

                                    // A matching rate code with no active USD price still ends the
                                    // search. The customer is shown that rate structure and code
                                    // with a price of 0, and YourPriceMaxBadges is left as it was.
                                    if (priceFound == false)
                                    {
                                        info.YourRateStructure = rateCode.RateStructureString;
                                        info.YourRateCode = rateCode.RateCodeString;
                                        info.YourPrice = (decimal)0;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The symbol is fixed text, while CurrencyCode comes from
                    // HelperFunctions.BaseCurrency; the price selection above matched the literal
                    // USD.
                    info.CurrencySymbol = "$";
                    info.CurrencyCode = HelperFunctions.BaseCurrency;

                    return info;
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIGetMeetingDetailInfoRequest result:\n" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Get Session Information for Meetings/Events
        /// </summary>
        /// <param name="ProductId"></param>
        /// <param name="ParentProduct"></param>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        /// <returns></returns>
        public static MeetingSessionOutputParameters APIGetMeetingSessionsInfo(long ProductId, string ParentProduct, string MasterCustomerId, int SubCustomerId)
        {
            // Each sub-product of ParentProduct becomes a session item when its web e-commerce
            // window covers the current time. Status, presenters, badge eligibility and prices are
            // derived per session in the same way as the meeting detail. Returns null when the
            // parent has no sub-products. There is no catch block, so exceptions reach the caller.
            string currencyCode = "USD";
            Cache cache = System.Web.HttpRuntime.Cache;
            string listRateStructure = "";
            string memberRateStructure = "";
            string cacheKey = "APIGetMeetingSessionsInfo - ProductId" + ProductId.ToString() + ParentProduct;

            // Sub-product ids arrive as strings and are later passed through Convert.ToInt32, so
            // each must be a number within int range or the call throws.
            string[] subProductIds = HelperFunctions.GetSelectRequest_GetSubProducts(ParentProduct);
            if (subProductIds == null || subProductIds.Length == 0)
            {
                return null;
            }

            IProductRateCode rateCode = null;
            MeetingSessionOutputParameters response = new MeetingSessionOutputParameters();

            // SessionCount counts all sub-products, including those later left out by the date
            // window, so it can be larger than Sessions.Count.
            if (subProductIds != null && subProductIds.Length != 0)
                response.SessionCount = subProductIds.Length;
            else response.SessionCount = 0;

            if (response.SessionCount > 0)
            {
                IProducts products = (TIMSS.API.ProductInfo.IProducts)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products"));

                List<MeetingSessionItemParameters> Sessions = new List<MeetingSessionItemParameters>();

                if (subProductIds != null && subProductIds.Length != 0)
                {
                    for (int c = 0; c <= subProductIds.Length - 1; c++)
                    {
                        products = HelperFunctions.GetWebProductInfo(Convert.ToInt32(subProductIds[c]));
                        // An EcommerceEndDate of DateTime.MinValue counts as no end date, and the
                        // begin date must be at or before now. Sub-products that fail the window,
                        // or that have no web control data, are left out.
                        if (products != null && products.Count > 0 && products[0].WebControl != null && (products[0].WebControl.EcommerceEndDate >= System.DateTime.Now || products[0].WebControl.EcommerceEndDate == System.DateTime.MinValue) && products[0].WebControl.EcommerceBeginDate <= System.DateTime.Now) 
                        {
                            MeetingSessionItemParameters item = new MeetingSessionItemParameters();

                            item.ProductId = products[0].ProductId;
                            item.ProductCode = products[0].ProductCode;
                            item.ProductType = products[0].ProductTypeCodeString;
                            item.SessionName = products[0].LongName;
                            item.SessionStartDateTime = products[0].MeetingProduct.StartDate;
                            item.SessionEndDateTime = products[0].MeetingProduct.EndDate;
                            item.MembersOnly = products[0].MembersOnlyFlag;
                            item.SessionTrack = products[0].MeetingProduct.SessionTrackCode.Code;
                            // This is a plain difference, so it goes negative when waitlist
                            // registrations exceed waitlist capacity.
                            item.WaitListRemaining = products[0].MeetingProduct.WaitListCapacity - products[0].MeetingProduct.WaitListRegistrations;

                            // Same availability rule as the meeting detail: Available while seats
                            // remain, Waitlist while only waitlist places remain, otherwise Full.
                            if (products[0].MeetingProduct.Capacity - products[0].MeetingProduct.Registrations - products[0].MeetingProduct.WaitListRegistrations + (products[0].MeetingProduct.WaitListCapacity - products[0].MeetingProduct.WaitListRegistrations) > 0 || (products[0].MeetingProduct.WaitListCapacity - products[0].MeetingProduct.WaitListRegistrations) > 0)
                            {
                                if (products[0].MeetingProduct.Capacity - products[0].MeetingProduct.Registrations - products[0].MeetingProduct.WaitListRegistrations > 0)
                                {
                                    item.Status="Available";
                                }
                                else
                                {
                                    item.Status = "Waitlist";
                                    item.AvailableForWaitList = true;
                                }
                            }
                            else
                            {
                                item.Status = "Full";
                            }

                            item.CurrencyCode = HelperFunctions.BaseCurrency;
                            item.CurrencySymbol = "$";

                            item.SessionLocation = products[0].MeetingProduct.FacilityLabelName;

                            StringBuilder presenters = new StringBuilder();

                            // Joins the names of related customers whose relation code is Speaker,
                            // in any case, separated by commas; two speakers A and B give "A, B".
                            // The presenter object only carries each name into the string.
                            if (products[0].RelatedCustomers != null && products[0].RelatedCustomers.Count > 0)
                            {
                                for (int i = 0; i <= products[0].RelatedCustomers.Count - 1; i++)
                                {
                                    if (products[0].RelatedCustomers[i].CusrelationCodeString.ToUpper() == "Speaker".ToUpper())
                                    {
                                        SessionPresenterListParameters presenter = null;
                                        presenter = new SessionPresenterListParameters();
                                        presenter.LabelName = products[0].RelatedCustomers[i].LabelName;
                                        presenter.SpeakerSession = products[0].LongName;
                                        presenter.ProductId = products[0].ProductId;
                                        presenters.Append(presenters.Length > 0 ? ", " : "").Append(presenter.LabelName);
                                    }
                                }
                            }
                            item.SessionPresenters = presenters.ToString();
                            item.RegistrationOpenDate = products[0].MeetingStartDate;
                            item.RegistrationCloseDate = products[0].MeetingProduct.LastRegistrationDate;
                            item.isBadgesEliglible = false;
                            // A session is badge-eligible when any of its rate codes has the code
                            // GUEST; the loop does not stop at the first hit.
                            for (int i = 0; i <= products[0].RateCodes.Count - 1; i++)
                            {
                                if (products[0].RateCodes[i].RateCode.Code == "GUEST")
                                    item.isBadgesEliglible = true;
                            }

                            // The list and member structure codes are fetched again, and rate
                            // codes reloaded, for every session, filtered by that session's own
                            // product id.
                            HelperFunctions.GetListAndMemberRateStructures(ref listRateStructure, ref memberRateStructure);
                            IProductRateCodes rateCodes = (IProductRateCodes)(TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "ProductRateCodes"));
                            
                            rateCodes.Filter.Add("ProductId", products[0].ProductId.ToString());
                            
                            rateCodes.Filter.Add("EcommerceFlag", "Y");
                            rateCodes.Fill();

                            int listMaxBadges = 0;
                            int memberMaxBadges = 0;
                            // Same default-rate scan as the meeting detail, but only prices and
                            // badge limits are kept, not the rate strings.
                            for (int r = 0; r <= rateCodes.Count - 1; r++)
                            {
                                for (int rc = 0; rc <= rateCodes[r].PricingList.Count - 1; rc++)
                                {
                                    
                                    if (rateCodes[r].PricingList[rc].CurrencyCode.Code == currencyCode && rateCodes[r].PricingList[rc].IsActive)
                                    {
                                        if (rateCodes[r].RateStructure.Code == listRateStructure && rateCodes[r].DefaultRateFlag)
                                        {
                                            item.ListPrice = rateCodes[r].PricingList[rc].Price;
                                            listMaxBadges = rateCodes[r].MaxBadges;
                                        }
                                        if (rateCodes[r].RateStructure.Code == memberRateStructure && rateCodes[r].DefaultRateFlag)
                                        {
                                            item.MemberPrice = rateCodes[r].PricingList[rc].Price;
                                            memberMaxBadges = rateCodes[r].MaxBadges;
                                        }
                                    }
                                }
                            }

                            // Follows the same ordered walk over the customer's structures as the
                            // meeting detail. Here the member branch does not require a member
                            // price to have been found, so it can copy MemberPrice even when no
                            // default member rate matched.
                            if (!string.IsNullOrEmpty(MasterCustomerId))
                            {
                                bool priceFound = false;
                                string[] rateStructuresArray = HelperFunctions.GetBestQualifiedRateStructureForLoginUserArray(MasterCustomerId, 0);
                                for (int i = 0; i <= rateStructuresArray.Length - 1; i++)
                                {
                                    if (priceFound)
                                    {
                                        break;
                                    }
                                    else if (rateStructuresArray[i] == HelperFunctions.DefaultListRateStructure)
                                    {
                                        item.YourPrice = item.ListPrice;
                                        priceFound = true;
                                        item.YourPriceMaxBadges = listMaxBadges;
                                        break;
                                    }
                                    else if (rateStructuresArray[i] == HelperFunctions.DefaultMemberRateStructure)
                                    {
                                        item.YourPrice = item.MemberPrice;
                                        priceFound = true;
                                        item.YourPriceMaxBadges = memberMaxBadges;
                                        break;
                                    }
                                    else
                                    {
                                        if (rateCodes == null)
                                        {
                                            // this usually means that no calculated rates have been loaded yet, so lets load the rateCodes collection put with all the calculated components in it
                                            rateCodes = HelperFunctions.GetCalculatedComponentProductRateCodes(products[0].ProductId);
                                        }
                                        rateCode = (IProductRateCode)rateCodes.FindObject("RateStructure", rateStructuresArray[i]);  //if no price is found
                                        if (rateCode != null)
                                        {
                                            IProductPricingList priceList = null;
                                            priceList = rateCode.PricingList;

                                            foreach (IProductPricing price in priceList)
                                            {
                                                if (price.CurrencyCode.Code == "USD" && price.IsActive)
                                                {
                                                    item.YourPrice = price.Price;
                                                    item.YourPriceMaxBadges = listMaxBadges;
                                                    priceFound = true;
                                                    break;
                                                }
                                            }
                                            
                                            // A matching rate code with no active USD price sets
                                            // the session price to 0 and ends the search.
                                            if (priceFound == false)
                                            {
                                                item.YourPrice = (decimal)0;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            Sessions.Add(item);
                        }
                    }
                }

                // Only sessions that passed the window check are in the list; it is empty when
                // every sub-product was left out.
                response.Sessions = Sessions;

                return response;
            }

            return null;
        }


        /// <summary>
        /// Gets the names list of the badges associated to a registration
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <param name="ProductId"></param>
        /// <returns></returns>
        public static List<SavedBadgeParameters> APIGetSavedMeetingBadges(string orderNumber, long ProductId)
        {
            // Loads the order lines for the order number and product, then flattens the badges on
            // qualifying lines into one list. A line qualifies when its ParentProduct equals its
            // ProductCode or its product type is BADGE; the test depends only on the line, so it
            // gives the same answer for each of its badges. Returns an empty list when lines exist
            // but none qualify. Returns null, after logging any exception, when no lines are found
            // or a step throws.
            try
            {
                IOrderDetails orderDetails = (IOrderDetails)(TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderDetails"));
                orderDetails.Filter.Add("OrderNumber", orderNumber);
                orderDetails.Filter.Add("ProductId", ProductId.ToString());
                orderDetails.Fill();
                if (orderDetails != null && orderDetails.Count > 0)
                {
                    List<SavedBadgeParameters> badgesList = new List<SavedBadgeParameters>();
                    foreach (IOrderDetail detail in orderDetails)
                    {
                        if (detail != null)
                        {
                            if (detail.Badges != null && detail.Badges.Count > 0)
                            {
                                foreach (IOrderDetailBadge savedbadge in detail.Badges)
                                {

                                    //and (or if)  this badge belongs to the requested meeting/event
                                    if (detail.ParentProduct == detail.ProductCode || detail.ProductTypeCodeString == "BADGE")
                                    {
                                        SavedBadgeParameters badge = new SavedBadgeParameters();

                                        badge.ProductId = detail.ProductId;
                                        // The customer id comes from the order line's ship-to
                                        // customer; the remaining fields are copied from the saved
                                        // badge record.
                                        badge.MasterCustomerId = detail.ShipMasterCustomerId;
                                        badge.BadgeTypeCode = savedbadge.BadgeTypeCodeString;
                                        badge.NickName = savedbadge.Nickname;
                                        badge.FullName = savedbadge.FullName;
                                        badge.FirstName = savedbadge.FirstName;
                                        badge.LastName = savedbadge.LastName;
                                        badge.Company = savedbadge.CompanyName;
                                        badge.City = savedbadge.City;
                                        badge.State = savedbadge.State;
                                        badge.CountryCode = savedbadge.CountryCodeString;
                                        badge.BadgeSequenceNumber = savedbadge.BadgeSeq;
                                        badge.OrderNumber = savedbadge.OrderNumber;
                                        badge.OrderLineNumber = savedbadge.OrderLineNumber;
                                        badge.PaidBadge = savedbadge.PaidFlag;

                                        badgesList.Add(badge);

                                    }
                                }
                            }
                        }
                    }

                    return badgesList;
                }


            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIGetSavedMeetingBadges result:\n" + ex.Message);
            }

            return null;
        }

        #endregion

        #region Common Data Structures

        /// <summary>
        /// Returns active countries sorted by description, excluding the [ALL] entry, each flagged
        /// with whether a zip code is required. The list is cached under "GetCountries" with no
        /// expiry set here, so later table changes show only after the entry leaves the cache.
        /// Unlike the other readers, exceptions are rethrown after a debug write.
        /// </summary>
        public static List<Country> GetCountries()
        {
            try
            {
                List<Country> list = new List<Country>();
                string key = "GetCountries";

                // The cached list is returned as the same instance, so a caller that changes it
                // changes what later callers receive.
                if (HttpContext.Current.Cache[key] != null) return (List<Country>)HttpContext.Current.Cache[key];

                IApplicationCountries collection = (TIMSS.API.ApplicationInfo.IApplicationCountries)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ApplicationInfo, "ApplicationCountries"));
                collection.Fill();
                collection.Sort("CountryDescription", ListSortDirection.Ascending);

                if (collection != null && collection.Count > 0 && collection[0] != null)
                {
                    // Get collection of countries that require zip code.
                    IApplicationCodes APCs = CachedApplicationData.ApplicationDataCache.ApplicationCodes("USR", "ZIPREQUIRED4CC");

                    foreach (IApplicationCountry country in collection)
                    {
                        // [ALL] is compared ignoring case; inactive countries are skipped.
                        if (string.Compare("[ALL]", country.CountryCode, true) != 0 && country.ActiveFlag)
                        {
                            bool zipRequired = false;

                            // The zip flag becomes true when an active, web-available code in the
                            // zip-required list equals the country code, ignoring case; every code
                            // is checked, without stopping at the first match.
                            if (APCs != null && APCs.Count > 0 && APCs[0] != null)
                            {
                                foreach (IApplicationCode c in APCs)
                                {
                                    if (c.ActiveFlag && c.AvailableToWebFlag && string.Compare(c.Code, country.CountryCode, true) == 0)
                                    {
                                        zipRequired = true;
                                    }
                                }
                            }

                            list.Add(new Country() { CountryCode = country.CountryCode, CountryDescription = country.CountryDescription, PhoneCountryCode = country.PhoneCountryCode, ZIPisRequired = zipRequired.ToString() });
                        }
                    }

                    // An empty list is cached and returned when every country is inactive or
                    // [ALL]. Null is returned, uncached, only when the collection itself is empty.
                    HttpContext.Current.Cache[key] = list;
                    return list;

                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("GetCountries:" + ex.Message);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Returns a country's states as text/value options sorted by description, cached per
        /// country under "GetStates" plus the country code. A country with no states returns null
        /// and is not cached, so each such call reloads the collection.
        /// </summary>
        public static List<SELECTOPTION> GetStates(string country)
        {
            List<SELECTOPTION> list = new List<SELECTOPTION>();
            string key = "GetStates" + country;

            if (HttpContext.Current.Cache[key] != null) return (List<SELECTOPTION>)HttpContext.Current.Cache[key];

            IApplicationStates collection = (TIMSS.API.ApplicationInfo.IApplicationStates)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ApplicationInfo, "ApplicationStates"));
            collection.Filter.Add("CountryCode", country);
            collection.Fill();
            collection.Sort("StateDescription", ListSortDirection.Ascending);

            if (collection != null && collection.Count > 0 && collection[0] != null)
            {
                foreach (IApplicationState state in collection)
                {
                    list.Add(new SELECTOPTION() { TEXT = state.StateDescription, VALUE = state.StateCode });
                }

                HttpContext.Current.Cache[key] = list;
                return list;
            }

            return null;
        }

        /// <summary>
        /// Returns address layout fields for a country, falling back to the [ALL] structures when
        /// the country has none of its own. Only fields with both ScreenFlag and ActiveFlag set are
        /// returned. The result is cached under the requested country's key even when the [ALL]
        /// fallback supplied it.
        /// </summary>
        public static List<CustomerAddressStructure> GetCustomerAddressStructures(string country)
        {

            List<CustomerAddressStructure> list = new List<CustomerAddressStructure>();
            string key = "CustomerAddressStructures" + country;

            if (HttpContext.Current.Cache[key] != null) return (List<CustomerAddressStructure>)HttpContext.Current.Cache[key];

            ICustomerAddressStructures CASList = CachedApplicationData.ApplicationDataCache.CustomerAddressStructures(country);
            // Empty branch: when the country has its own structures they are kept; only the else
            // branch switches to [ALL].
            if (CASList != null && CASList.Count > 0 && CASList[0] != null)
            {
            }
            else
            {
                CASList = CachedApplicationData.ApplicationDataCache.CustomerAddressStructures("[ALL]");
            }
            if (CASList != null && CASList.Count > 0 && CASList[0] != null)
            {
                foreach (ICustomerAddressStructure c in CASList)
                {
                    if (c.ScreenFlag && c.ActiveFlag)
                    {
                        list.Add(new CustomerAddressStructure()
                        {
                            FieldName = c.FieldName,
                            LabelFlag = c.LabelFlag,
                            LineNumber = c.LineNumber,
                            MaxLength = c.MaxLength,
                            RequiredFlag = c.RequiredFlag,
                            CountryCode = c.CountryCode,
                            Caption = c.Caption
                        });
                    }
                }
                // A cached list may be empty when every structure was off-screen or inactive; null
                // is returned, uncached, only when neither lookup found any structures.
                HttpContext.Current.Cache[key] = list;
                return list;
            }
            else
                return null;

        }

        /// <summary>
        /// Returns active, web-available codes of a subsystem and type as text/value options. The
        /// cache key joins both with " || ": for example, "USR" and "ZIPREQUIRED4CC" give "USR ||
        /// ZIPREQUIRED4CC". An empty code collection returns null and is not cached.
        /// </summary>
        public static List<SELECTOPTION> GetCodes(string subsystem, string type)
        {
            if (HttpContext.Current.Cache[subsystem + " || " + type] != null) return (List<SELECTOPTION>)HttpContext.Current.Cache[subsystem + " || " + type];

            List<SELECTOPTION> list = new List<SELECTOPTION>();

            IApplicationCodes collection = CachedApplicationData.ApplicationDataCache.ApplicationCodes(subsystem, type);

            if (collection != null && collection.Count > 0 && collection[0] != null)
            {
                // Sorts by DisplayOrder first, with Description breaking ties, before the filter
                // runs, so the options keep that order.
                ISortPropertyInfo[] propertySortInfoArray = new SortPropertyInfo[2] { new SortPropertyInfo() { PropertyName = "DisplayOrder" }, new SortPropertyInfo() { PropertyName = "Description" } };
                collection.Sort(propertySortInfoArray);

                foreach (IApplicationCode code in collection)
                {
                    if (code.ActiveFlag && code.AvailableToWebFlag)
                    {
                        list.Add(new SELECTOPTION() { TEXT = code.Description, VALUE = code.Code });
                    }
                }

                HttpContext.Current.Cache[subsystem + " || " + type] = list;
                return list;

            }

            return null;
        }

        #endregion




    }
}
