/*
 * Builds select-option lists, company lookups, phone-structure rules, meeting listings,
 * membership, group and subscription lines, and education records. Each method filters a
 * collection from the application API and maps its rows into the provider's own data objects. The
 * code-list and phone-structure methods share the per-request HTTP cache under string keys, and
 * GetListing keeps its result in the runtime cache, so a list once built is served unchanged until
 * its entry is removed or evicted. Most lookups return null when the source has no rows and a list
 * otherwise. SaveCustomerEducations writes one education record and, after a successful save,
 * calls GetCustomerEducations so the caller gets the refreshed list with its lookup data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Caching;
using Shopping.Data;
using Shopping.Data.DataObjects;
using TIMSS;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.Core;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.API.User.CustomerInfo;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Returns the active, web-available subcodes for one subsystem/type/code triple as
        /// text/value options, cached under the three parts joined by " || "; for example ("CUS",
        /// "A", "B") uses the key "CUS || A || B". When the source has no subcodes the method
        /// returns null and caches nothing, so the next call asks again; when subcodes exist but
        /// none pass the flags, an empty list is cached and returned from then on.
        /// </summary>
        public static List<SELECTOPTION> GetSubCodes(string subsystem, string type, string code)
        {
            if (HttpContext.Current.Cache[subsystem + " || " + type + " || " + code] == null)
            {
                List<SELECTOPTION> result = new();
                IApplicationSubcodes subcodes = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationSubCodes(subsystem, type, code);
                if (subcodes != null && subcodes.Count > 0 && subcodes[0] != null)
                {
                    // The collection is sorted by DisplayOrder and then by Description before
                    // filtering, so the options keep that order and subcodes with equal
                    // DisplayOrder are ordered by description.
                    SortPropertyInfo sortDisplayOrder = new() { PropertyName = "DisplayOrder", SortDirection = TIMSS.Enumerations.SortDirection.Ascending };
                    SortPropertyInfo sortDescription = new() { PropertyName = "Description", SortDirection = TIMSS.Enumerations.SortDirection.Ascending };
                    ((IBusinessObjectCollection)subcodes).Sort(new SortPropertyInfo[] { sortDisplayOrder, sortDescription });
                    foreach (IApplicationSubcode subcode in subcodes)
                    {
                        if (subcode.ActiveFlag && subcode.AvailableToWebFlag)
                        {
                            result.Add(new()
                            {
                                TEXT = subcode.Description,
                                VALUE = subcode.Subcode
                            });
                        }
                    }
                    // The list is stored only after the loop completes, so a partly built list
                    // never reaches the cache.
                    HttpContext.Current.Cache[subsystem + " || " + type + " || " + code] = result;
                    return result;
                }
                return null;
            }
            else
            {
                return (List<SELECTOPTION>)HttpContext.Current.Cache[subsystem + " || " + type + " || " + code];
            }
        }

        /// <summary>
        /// Keeps only communication location codes whose Option5 text contains "PHONE"; the match
        /// is case-sensitive, and a null or empty Option5 excludes the code. Caching follows
        /// GetSubCodes: null without caching when the source is empty, otherwise a cached list that
        /// may be empty.
        /// </summary>
        public static List<SELECTOPTION> GetPhoneCodes()
        {
            string getPhoneCodes = "GetPhoneCodes";
            if (HttpContext.Current.Cache[getPhoneCodes] == null)
            {
                List<SELECTOPTION> result = new();
                IApplicationCodes codes = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationCodes("CUS", "COMM_LOCATION");
                if (codes != null && codes.Count > 0 && codes[0] != null)
                {
                    foreach (IApplicationCode code in codes)
                    {
                        if (code.ActiveFlag && code.AvailableToWebFlag && !string.IsNullOrEmpty(code.Option5) && code.Option5.Contains("PHONE"))
                        {
                            result.Add(new SELECTOPTION { TEXT = code.Description, VALUE = code.Code });
                        }
                    }
                    HttpContext.Current.Cache[getPhoneCodes] = result;
                    return result;
                }
                return null;
            }
            else
            {
                return (List<SELECTOPTION>)HttpContext.Current.Cache[getPhoneCodes];
            }
        }

        /// <summary>
        /// Same pattern as GetPhoneCodes but with no Option5 test: every active, web-available code
        /// of the list becomes an option.
        /// </summary>
        public static List<SELECTOPTION> GetShippingEligibleCountryCodes()
        {
            // This key differs from the phone code key, so the two lists are cached separately.
            string getShippingCountryCodes = "GetShippingCountryCodes";
            if (HttpContext.Current.Cache[getShippingCountryCodes] == null)
            {
                List<SELECTOPTION> result = new();
                IApplicationCodes codes = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationCodes("CUS", "SHIPPINGCOUNTRY");
                if (codes != null && codes.Count > 0 && codes[0] != null)
                {
                    foreach (IApplicationCode code in codes)
                    {
                        if (code.ActiveFlag && code.AvailableToWebFlag)
                        {
                            result.Add(new SELECTOPTION { TEXT = code.Description, VALUE = code.Code });
                        }
                    }
                    HttpContext.Current.Cache[getShippingCountryCodes] = result;
                    return result;
                }
                return null;
            }
            else
            {
                return (List<SELECTOPTION>)HttpContext.Current.Cache[getShippingCountryCodes];
            }
        }

        /// <summary>
        /// Searches company records with status ACTIVE whose label name contains the given text and
        /// returns them as Company items, or null when nothing matches.
        /// </summary>
        public static List<Company> GetCompany(string text)
        {
            try
            {
                List<Company> list = new(); //return list of companies 
                TIMSS.API.CustomerInfo.ICustomers customers = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers");
                customers.Filter.Add("RecordType", "C"); // C for 'Company', P for 'Person', CP for 'Company/Person'
                customers.Filter.Add("CustomerStatusCode", "ACTIVE");
                // Contains makes this a substring search, so "ab" matches any label name with "ab"
                // anywhere in it.
                customers.Filter.Add("labelname", TIMSS.Enumerations.QueryOperatorEnum.Contains, text);
                customers.Fill();
                // Id is a running position in the result starting at 0, not a customer key; the
                // company itself is identified by companyMasterCustomerID.
                int i = 0;
                if (customers != null && customers.Count > 0)
                {
                    foreach (TIMSS.API.CustomerInfo.ICustomer part in customers)
                    {
                        list.Add(
                        new Company
                        {
                            Id = i++,
                            companyMasterCustomerID = part.MasterCustomerId,
                            CompanyName = part.LabelName
                        });
                    }
                    return list;
                }
            }
            catch (Exception ex)
            {
                // A failure is written to debug output and passed on to the caller, so it is not
                // taken for no match.
                Debug.WriteLine("GetCompany:" + ex.Message);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Returns the available phone field rules (field name, minimum and maximum length) for a
        /// country, falling back to the rules registered under "[ALL]" when the country has none.
        /// </summary>
        public static List<CustomerPhoneStructure> GetCustomerPhoneStructures(string country)
        {
            List<CustomerPhoneStructure> result = new();
            // The key carries the country, so each country gets its own entry. When the fallback
            // is used, the "[ALL]" rules are stored under the requesting country's key, e.g.
            // "CustomerPhoneStructuresXX", and later calls for that country skip both lookups.
            string customerPhoneStructures = "CustomerPhoneStructures" + country;
            if (HttpContext.Current.Cache[customerPhoneStructures] == null)
            {
                ICustomerPhoneStructures phonestructures = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_PhoneStructures(country);
                // The empty branch means a country with usable rules keeps them; only the else
                // path replaces them with the "[ALL]" set.
                if (phonestructures != null && phonestructures.Count > 0 && phonestructures[0] != null)
                {
                }
                else
                {
                    phonestructures = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_PhoneStructures("[ALL]");
                }

                if (phonestructures != null && phonestructures.Count > 0 && phonestructures[0] != null)
                {
                    foreach (ICustomerPhoneStructure code in phonestructures)
                    {
                        if (code.AvailableFlag)
                        {
                            result.Add(new CustomerPhoneStructure() { FieldName = code.FieldName, MinLength = code.MinLength, MaxLength = code.MaxLength });
                        }
                    }
                    HttpContext.Current.Cache[customerPhoneStructures] = result;
                    return result;
                }
                // Reached only when neither the country nor "[ALL]" has rules; nothing is cached,
                // so the next call repeats both lookups.
                return null;
            }
            else
            {
                return (List<CustomerPhoneStructure>)HttpContext.Current.Cache[customerPhoneStructures];
            }
        }

        /// <summary>
        /// Lists the meeting master products currently open for web registration, with speaker and
        /// child care details, caching the list in the runtime cache under "GetListing". Any
        /// exception is logged at debug level and turns into a null result.
        /// </summary>
        public static List<ProductListingInfo> GetListing()
        {
            try
            {
                // The collection is created before the cache check, so a cache hit still makes
                // this call but never fills the collection.
                TIMSS.API.ProductInfo.IProducts products = (TIMSS.API.ProductInfo.IProducts)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.ProductInfo, "Products");

                // HttpRuntime.Cache does not need a current request, unlike the
                // HttpContext.Current.Cache used by the code-list methods.
                Cache cache = HttpRuntime.Cache;
                string cacheName = "GetListing";

                if (cache[cacheName] != null)
                {
                    List<ProductListingInfo> cacheproductListingInfo = new();
                    cacheproductListingInfo = (List<ProductListingInfo>)cache[cacheName];

                    // Only a non-empty cached list is served; anything else falls through to a
                    // fresh query.
                    if (cacheproductListingInfo != null && cacheproductListingInfo.Count > 0)
                    {
                        return cacheproductListingInfo;
                    }
                }

                // These filters run in the query: subsystem "MTG", master products with status
                // code "A", an availability window that includes today, and products that are
                // their own parent. The raw SQL fragments are passed through as written.
                products.Filter.Add("Subsystem", "MTG");
                products.Filter.Add("MasterProductFlag", "Y");
                products.Filter.Add("PRODUCT_STATUS_CODE", "A");
                products.Filter.Add(new FilterItem("(AVAILABLE_DATE <= getdate())"));
                products.Filter.Add(new FilterItem("(EXPIRATION_DATE >= getdate() or EXPIRATION_DATE is null)"));
                products.Filter.Add(new FilterItem("(PARENT_PRODUCT = PRODUCT_CODE)"));
                products.Fill();
                if (products != null && products.Count > 0)
                {
                    List<ProductListingInfo> productListingInfo = new();
                    foreach (IProduct part in products)
                    {
                        // Further tests run per product in memory. The meeting must start or end
                        // after now, registration must still be open, and web e-commerce must be
                        // on, with a begin date already passed and an end date not yet passed.
                        // DateTime.MinValue marks an unset last registration or e-commerce end
                        // date and counts as no limit. AddDays(1) keeps registration open one day
                        // past the stored date, so a last registration date at midnight keeps the
                        // meeting listed until midnight of the next day.
                        if (part != null && part.MeetingProduct != null && (part.MeetingProduct.StartDate > DateTime.Now || part.MeetingProduct.EndDate > DateTime.Now)
                            && (part.MeetingProduct.LastRegistrationDate.AddDays(1) >= DateTime.Now || part.MeetingProduct.LastRegistrationDate == DateTime.MinValue)
                            && part.WebControl != null
                            && part.WebControl.EcommerceFlag
                            && part.WebControl.EcommerceBeginDate <= DateTime.Now
                            && (part.WebControl.EcommerceEndDate >= DateTime.Now || part.WebControl.EcommerceEndDate == DateTime.MinValue))
                        {
                            ProductListingInfo aProductListingInfo = new()
                            {
                                Description = part.ShortName,
                                ProductId = part.ProductId,
                                ProductCode = part.ProductCode,
                                ProductClassCode = part.ProductClassCodeString,
                                MeetingStartDate = part.MeetingProduct.StartDate,
                                MeetingEndDate = part.MeetingProduct.EndDate,
                                Location = part.MeetingProduct.Location
                            };

                            if (part.RelatedCustomers != null && part.RelatedCustomers.Count > 0)
                            {
                                for (int i = 0; i < part.RelatedCustomers.Count; i++)
                                {
                                    // ToUpper makes the relation match case-insensitive. When
                                    // several related customers are speakers, the loop keeps
                                    // overwriting, so the last one in the collection is shown.
                                    if (part.RelatedCustomers[i].CusrelationCodeString.ToUpper() == "SPEAKER")
                                    {
                                        aProductListingInfo.Speaker = part.RelatedCustomers[i].LabelName;
                                    }
                                }
                            }

                            // One child care query runs per listed product; any returned row marks
                            // child care as available.
                            DataTable childcare = GetChildCareInfo(part.ProductCode);

                            if (childcare != null && childcare.Rows.Count > 0)
                            {
                                aProductListingInfo.IsChildCareAvailable = true;
                            }

                            productListingInfo.Add(aProductListingInfo);
                        }
                    }


                    if (productListingInfo != null && productListingInfo.Count > 0)
                    {
                        // Insert without expiration or dependencies keeps the list until it is
                        // removed or evicted, so newly opened or closed meetings show up only
                        // after that.
                        cache.Insert(cacheName, productListingInfo);
                        return productListingInfo;
                    }
                    // When every product fails the in-memory tests, the entry is cleared and the
                    // method falls through to return null.
                    cache.Remove(cacheName); //remove cache if no result found.
                }
            }
            catch (Exception ex)
            {
                LogWriter logWriter = new(LogWriter.Level.Debug, "GetListing result:\n" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the membership lines shipped to the customer that pass the status and grace-date
        /// filter, optionally only primary-level ones. Each line is enriched with rate and product
        /// details from its order line and with product levels, and the lines are ordered by latest
        /// cycle end first. Returns null when the filter matches nothing.
        /// </summary>
        public static List<OrderDetailInfo> GetActiveMemberships(string MasterCustomerId, int SubCustomerId, bool PrimaryOnly)
        {
            List<OrderDetailInfo> memberships = new();
            IOrderMembershipInfoViewList membershipInfoViewList = (IOrderMembershipInfoViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");
            StringBuilder sb = new();
            membershipInfoViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            membershipInfoViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            if (PrimaryOnly)
            {
                membershipInfoViewList.Filter.Add("PrimaryLevelFlag", "Y");
            }
            // The two OR branches differ only in FULFILL_STATUS_CODE. A line qualifies when that
            // code is 'A' or 'G', its grace date is today or later, and its line status is 'A'.
            sb.Append("  (((FULFILL_STATUS_CODE = 'A')  AND (GRACE_DATE >= GETDATE()) AND (LINE_STATUS_CODE = 'A') ) ");
            sb.Append("\tOR ");
            sb.Append(" ((FULFILL_STATUS_CODE = 'G')   AND (GRACE_DATE >= GETDATE()) AND (LINE_STATUS_CODE = 'A'))) ");
            membershipInfoViewList.Filter.Add(new FilterItem(sb.ToString()));
            membershipInfoViewList.Fill();
            string pLevel1 = string.Empty;
            string pLevel2 = string.Empty;
            bool pLevel3;
            if (membershipInfoViewList != null && membershipInfoViewList.Count > 0)
            {
                foreach (IOrderMembershipInfoView part in membershipInfoViewList)
                {
                    // These defaults are used when the order line cannot be loaded; a found order
                    // line replaces both with its own rate structure and rate code.
                    string rateStructure = "MEMBER";
                    string rateCode = "1YEAR";
                    // One order detail query runs per membership row, and only the first returned
                    // detail supplies rate and product type values.
                    IOrderDetails orderDetails = GetOrderDetails(part.OrderNumber, part.OrderLineNumber);
                    if (orderDetails != null && orderDetails.Count > 0 && orderDetails[0] != null)
                    {
                        rateStructure = orderDetails[0].RateStructureString;
                        rateCode = orderDetails[0].RateCodeString;
                    }
                    // Overwrites pLevel1 and pLevel2 for each row; the third out value is not
                    // carried into the result.
                    GetLevelsOfProduct(part.ProductId, out pLevel1, out pLevel2, out pLevel3);
                    memberships.Add(
                        new OrderDetailInfo
                        {
                            OrderNumber = part.OrderNumber,
                            OrderLineNumber = part.OrderLineNumber,
                            ProductId = part.ProductId,
                            Description = part.Membership,
                            CycleBeginDate = part.CycleBeginDate,
                            CycleEndDate = part.CycleEndDate,
                            ProductCode = part.ProductCode,
                            ParentProductCode = part.ParentProduct,
                            RateStructure = rateStructure,
                            RateCode = rateCode,
                            ProductTypeCodeString = orderDetails.Count > 0 ? orderDetails[0].ProductTypeCodeString : null,
                            ProductType = orderDetails.Count > 0 ? orderDetails[0].ProductTypeCode.ToString() : null,
                            Subsystem = orderDetails.Count > 0 ? orderDetails[0].Subsystem : null,
                            pLevel1 = pLevel1,
                            pLevel2 = pLevel2
                        }
                    );
                }
                // Sorting by CycleEndDate descending puts the longest-running membership first, so
                // a line ending next year comes ahead of one ending this year.
                if (memberships != null && memberships.Count > 0)
                    memberships = memberships.OrderByDescending(x => x.CycleEndDate).ToList();
                return memberships;
            }
            return null;
        }

        /// <summary>
        /// Returns the customer's order lines with line status 'A' whose cycle covers today and
        /// whose product is one of the group products from GetAllGroups. Returns null when nothing
        /// matches.
        /// </summary>
        public static List<OrderDetailInfo> GetActiveGroups(string MasterCustomerId, int SubCustomerId)
        {
            List<OrderDetailInfo> groups = new();
            IOrderDetails orderDetails = (IOrderDetails)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetails");
            StringBuilder sb = new();
            orderDetails.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            orderDetails.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            orderDetails.Filter.Add("LineStatusCode", "A");

            sb.Append("CYCLE_BEGIN_DATE <= GETDATE() and CYCLE_END_DATE>=GETDATE()  ");
            List<decimal> allGroups = GetAllGroups();
            // When GetAllGroups returns null or an empty list, the PRODUCT_ID clause is left out
            // and the date and status filters alone decide. With groups 101 and 205 the clause
            // reads "PRODUCT_ID in ( 101,205 )".
            if (allGroups != null && allGroups.Count > 0)
            {
                sb.Append(" and  PRODUCT_ID in ( " + string.Join(",", allGroups) + " )  ");
            }
            orderDetails.Filter.Add(new FilterItem(sb.ToString()));
            orderDetails.Fill();
            if (orderDetails != null && orderDetails.Count > 0)
            {                
                foreach (IOrderDetail part in orderDetails)
                {
                    groups.Add(new OrderDetailInfo()
                    {
                        OrderNumber = part.OrderNumber,
                        OrderLineNumber = part.OrderLineNumber,
                        ProductCode = part.ProductCode,
                        ParentProductCode = part.ParentProduct,
                        ProductId = part.ProductId,
                        Description = part.Description,
                        CycleBeginDate = part.CycleBeginDate,
                        CycleEndDate = part.CycleEndDate
                    }
                    );
                }
                return groups;
            }
            return null;
        }

        /// <summary>
        /// Returns the customer's subscriptions that are still running and not opted out, ordered
        /// by description. Returns null when the customer has no subscription rows, but an empty
        /// list when rows exist and none pass the in-memory test.
        /// </summary>
        public static List<OrderDetailInfo> GetActivSubscription(string MasterCustomerId, int SubCustomerId)
        {
            List<OrderDetailInfo> subscriptions = new();
            ICustomerSubscriptionInfoViewList subscriptionInfoViewList = (ICustomerSubscriptionInfoViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerSubscriptionInfoViewList");
            StringBuilder sb = new();
            subscriptionInfoViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            subscriptionInfoViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            subscriptionInfoViewList.Fill();
            subscriptionInfoViewList.Sort("CycleEndDate", System.ComponentModel.ListSortDirection.Descending);
            if (subscriptionInfoViewList != null && subscriptionInfoViewList.Count > 0)
            {
                foreach (ICustomerSubscriptionInfoView part in subscriptionInfoViewList)
                {
                    // An opt-out date of DateTime.MinValue means no opt-out, and a future opt-out
                    // date still counts as subscribed. The cycle must end after today, so a
                    // subscription ending today is dropped.
                    if ((part.OptedOutDate == DateTime.MinValue || part.OptedOutDate > DateTime.Today) && (part.CycleEndDate > DateTime.Today))
                        subscriptions.Add(
                            new OrderDetailInfo
                            {
                                OrderNumber = part.OrderNumber,
                                OrderLineNumber = part.OrderLineNumber,
                                ProductId = part.ProductId,
                                Description = part.ShortName,
                                CycleBeginDate = part.CycleBeginDate,
                                CycleEndDate = part.CycleEndDate,
                                optDate = part.OptedOutDate

                            }
                        );
                }
                // OrderBy is stable, so subscriptions with the same description keep the cycle-end
                // descending order from the earlier Sort.
                return subscriptions.OrderBy(o => o.Description).ToList();
            }
            return null;
        }

        /// <summary>
        /// Reports whether the customer has at least one membership line passing the same status
        /// and grace-date filter as GetActiveMemberships, without the primary-level restriction.
        /// The collection is read-only and its rows are only counted.
        /// </summary>
        public static bool HasMembeship(string MasterCustomerId, int SubCustomerId)
        {
            IOrderMembershipInfoViewList membershipInfoViewList = (IOrderMembershipInfoViewList)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderMembershipInfoViewList");
            StringBuilder sb = new();
            membershipInfoViewList.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            membershipInfoViewList.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());
            sb.Append("  (((FULFILL_STATUS_CODE = 'A')  AND (GRACE_DATE >= GETDATE()) AND (LINE_STATUS_CODE = 'A') ) ");
            sb.Append(" OR ");
            sb.Append(" ((FULFILL_STATUS_CODE = 'G')   AND (GRACE_DATE >= GETDATE()) AND (LINE_STATUS_CODE = 'A'))) ");
            membershipInfoViewList.Filter.Add(new FilterItem(sb.ToString()));
            membershipInfoViewList.Fill();
            if (membershipInfoViewList != null && membershipInfoViewList.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the customer's education records, replaces degree and program type codes with
        /// their descriptions, and formats the dates. Returns them in a Response, with the degree,
        /// type and institution lists in StaticData. Any exception is logged and returned as
        /// Success = false with the exception message.
        /// </summary>
        public static Response GetCustomerEducations(string MasterCustomerId, int SubCustomerId)
        {
            try
            {
                // UNKNOWN is removed from the degree options sent to the caller, which is why
                // records still holding UNKNOWN get their own label below.
                var progDegrees = APIGetAppCodes("CUS", "PROG_DEGREE").Where(x => x.Code != "UNKNOWN").ToList();
                var progTypes = APIGetAppCodes("CUS", "PROG_TYPE");
                List<object> result = new();
                CustomerEducationList education = (CustomerEducationList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerEducationList");
                education.Filter.Add("MasterCustomerId", MasterCustomerId);
                education.Filter.Add("SubCustomerId", SubCustomerId.ToString());
                education.Fill();
                education.Sort("END_DATE", System.ComponentModel.ListSortDirection.Descending);
                if (education != null && education.Count > 0 && education[0] != null)
                {
                    foreach (CustomerEducation obj in education)
                    {
                        var progDegree = obj.ProgDegreeCodeString;
                        // Code matching ignores case, so a stored "ba" matches an option coded
                        // "BA" and shows that option's description. When no description is found
                        // the raw code is shown, except UNKNOWN, which becomes "Unknown".
                        var progDegreeObj = progDegrees.Where(x => string.Compare(x.Code, obj.ProgDegreeCodeString, true) == 0);
                        if (progDegreeObj != null && progDegreeObj.Count() > 0)
                        {
                            progDegree = progDegreeObj.First().Description;
                        }
                        else if (progDegree == "UNKNOWN")
                        {
                            progDegree = "Unknown";
                        }

                        var progType = obj.ProgTypeCodeString;
                        var progTypeObj = progTypes.Where(x => string.Compare(x.Code, obj.ProgTypeCodeString, true) == 0);
                        if (progTypeObj != null && progTypeObj.Count() > 0)
                        {
                            progType = progTypeObj.First().Description;
                        }

                        // Dates equal to DateTime.MinValue become empty strings; others use
                        // MM/dd/yyyy, so day 5 of month 3 is written as 03/05 followed by the
                        // four-digit year.
                        result.Add(new
                        {
                            obj.CustomerEducationId,
                            obj.ProgDegreeCodeString,
                            ProgDegreeDescription = progDegree,
                            obj.ProgTypeCodeString,
                            ProgTypeDescription = progType,
                            obj.Institution,
                            obj.InstitutionName,
                            BeginDate = obj.BeginDate == DateTime.MinValue ? "" : obj.BeginDate.ToString("MM/dd/yyyy"),
                            EndDate = obj.EndDate == DateTime.MinValue ? "" : obj.EndDate.ToString("MM/dd/yyyy"),
                            obj.Comments
                        });
                    }
                }
                return new Response
                {
                    Success = true,
                    Data = result,
                    StaticData = new
                    {
                        progDegrees,
                        progTypes,
                        Institutions = GetInstitutions()
                    }
                };
            }
            catch (Exception ex)
            {
                new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Updates the education record with the given id for the customer, or adds a new one when
        /// no record matches, then saves. On success it returns the fresh result of
        /// GetCustomerEducations; on failure with validation issues it returns them joined into one
        /// message. Any exception is logged and returned as Success = false.
        /// </summary>
        public static Response SaveCustomerEducations(string MasterCustomerId, int SubCustomerId, long CustomerEducationId, string ProgDegreeCode, string ProgTypeCode, string Institution, string InstitutionName
            , DateTime BeginDate, DateTime EndDate)
        {
            try
            {
                CustomerEducationList education = (CustomerEducationList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerEducationList");
                education.Filter.Add("MasterCustomerId", MasterCustomerId);
                education.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                education.Filter.Add("CustomerEducationId", CustomerEducationId.ToString());
                education.Fill();
                CustomerEducation obj;
                // An id that matches no record, such as one for an entry not yet saved, leads to
                // AddNew, and the customer keys are set on the new record so it belongs to this
                // customer.
                if (education != null && education.Count > 0 && education[0] != null)
                {
                    obj = (CustomerEducation)education[0];
                }
                else
                {
                    obj = (CustomerEducation)education.AddNew();
                    obj.MasterCustomerId = MasterCustomerId;
                    obj.SubCustomerId = SubCustomerId;
                }
                // Each code string is used as a key into the property's own code list, and the
                // entry found is turned into the code object that is stored.
                obj.ProgDegreeCode = obj.ProgDegreeCode.List[ProgDegreeCode].ToCodeObject();
                obj.ProgTypeCode = obj.ProgTypeCode.List[ProgTypeCode].ToCodeObject();
                obj.Institution = Institution;
                obj.InstitutionName = InstitutionName;
                obj.BeginDate = BeginDate;
                obj.EndDate = EndDate;
                // Comments are not among the values set here, so an existing record keeps its
                // stored comments.
                if (education.Save())
                {
                    return GetCustomerEducations(MasterCustomerId, SubCustomerId);
                }
                else
                {
                    if (education.ValidationIssues != null && education.ValidationIssues.Count > 0)
                    {
                        string validationMsg = "";
                        foreach (var item in education.ValidationIssues)
                        {
                            // Messages are concatenated with a semicolon after each, so issues "A"
                            // and "B" give "A;B;".
                            validationMsg += item.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = validationMsg };
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }
            // Reached when Save fails without any validation issues; the caller then gets null
            // rather than a Response.
            return null;
        }
    }
}
