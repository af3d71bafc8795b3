/*
 * Wraps the TIMSS API with static helpers for the shopping site: product and sub-product lookups,
 * rate structure names, the customer's credit card of record, the current e-commerce batch,
 * application subcode descriptions and stored procedure parameters. Most lookups follow one
 * pattern: check HttpRuntime.Cache under a method-specific prefix plus the input, and on a miss
 * add filters to a TIMSS collection, Fill it and insert the result without expiration. Empty
 * results are not cached, so the next call queries again. Product lookups also write the chosen
 * product URL into Session["CurrentPUrl"] on both hits and misses, so they need a live HttpContext
 * with session state. Rate structure names come from two separate sources: flags on the
 * RateStructures collection, shared through the LIST_RATE_STRUCTURE and MEMBER_RATE_STRUCTURE
 * cache keys, and app settings read lazily into static fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Caching;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.ProductInfo;
using TIMSS.DataAccess;
using TIMSS.Enumerations;
using TIMSS.API.Core;
using TIMSS.SqlObjects;
using TIMSS.Interfaces;
using Shopping.Data.DataObjects;
using TIMSS.API.Base.OrderInfo;
using CreditCardParameters = EVROLIN.Data.CreditCardParameters;


namespace Shopping.Data
{       
    /// <summary>
    /// All members are static, so every field below is shared by every request in the application
    /// domain.
    /// </summary>
    public class HelperFunctions
    {
        /// <summary>
        /// Holds the list rate structure found through the DefaultStructureFlag of a rate structure
        /// record; an empty value makes DefaultListRateStructure run SetListAndMemberRateStructures
        /// again.
        /// </summary>
        internal static string _DefaultListRateStructure = string.Empty;
        /// <summary>
        /// Holds the rate structure found through MemberPriceFlag; like the list field, an empty
        /// value means it has not been resolved yet.
        /// </summary>
        internal static string _DefaultMemberRateStructure = string.Empty;
        /// <summary>
        /// Read once when the type is initialized; it and OrgUnitId are passed to every TIMSS
        /// collection request in this class.
        /// </summary>
        private static string OrgId = ConfigurationManager.AppSettings["OrgId"];
        private static string OrgUnitId = ConfigurationManager.AppSettings["OrgUnitId"];
        /// <summary>
        /// Backing field for BaseCurrency; null means not yet looked up.
        /// </summary>
        internal static string defaultCurrency;
        /// <summary>
        /// Backing field for Language, filled from the DefaultLanguage app setting on first read.
        /// </summary>
        internal static string language;
        /// <summary>
        /// Backing field for ListRateStructure, filled from the ListRateStructure app setting; this
        /// is separate from _DefaultListRateStructure, which comes from rate structure flags.
        /// </summary>
        internal static string listRateStructure;
        /// <summary>
        /// Backing field for MemberRateStructure, filled from the MemberRateStructure app setting.
        /// </summary>
        internal static string memberRateStructure;

        /// <summary>
        ///  Create Credit Card For the Customer
        /// </summary>
        /// <param name="master"></param>
        /// <param name="input"></param>        
        public static bool CreateCreditCardForCustomer(ref TIMSS.API.OrderInfo.IOrderMaster master, CreditCardParameters input)
        {

            // Only the first customer returned for the order's ship-to IDs is used.
            TIMSS.API.CustomerInfo.ICustomer customer;
            // An editable collection is requested here, unlike the read-only lookups below,
            // because the customer is saved later in this method.
            TIMSS.API.CustomerInfo.ICustomers customers = (TIMSS.API.CustomerInfo.ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
            customers.Fill(master.ShipMasterCustomerId, master.ShipSubCustomerId);

            if (customers != null && customers.Count > 0)
            {
                customer = customers[0];
                // A first card that already has a profile ID above zero is updated in place;
                // otherwise a new card of record is created from the input.
                if (customer.CreditCards != null && customer.CreditCards.Count > 0 && customer.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    customer.CreditCards[0].CCCountryCode = input.CountryCode;
                    customer.CreditCards[0].CCState = input.State;
                    customer.CreditCards[0].CCAddress1 = input.Address1;
                    customer.CreditCards[0].CCCity = input.City;
                    customer.CreditCards[0].CCPostalCode = input.PostalCode;
                    customer.CreditCards[0].CCName = input.Name;
                    customer.CreditCards[0].CCReferenceDecrypted = input.Number;
                    // Sets the expiration to the last day of the card's month. For Month 2: day 1
                    // of month 2, plus one month gives day 1 of month 3, minus one day gives the
                    // last day of February. A Month outside 1 to 12 makes the DateTime constructor
                    // throw.
                    customer.CreditCards[0].CCExpirationDate = new DateTime(input.Year, input.Month, 1).AddMonths(1).AddDays(-1);
                    customer.CreditCards[0].Cvv2Number = input.Cvv2;
                }
                else
                {
                    // Uses the same end-of-month expiration date as the update branch.
                    customer.CreateCreditCardOfRecord(input.Type, input.Number, new DateTime(input.Year, input.Month, 1).AddMonths(1).AddDays(-1), input.Name, input.Address1, input.City, input.State, input.PostalCode, input.CountryCode, new DateTime(), 0);
                }

                // Validation runs before saving so a customer with issues is never saved; the
                // issues are logged and the method returns false.
                customers.Validate();

                // When validation reports issues, their messages are joined with newlines and
                // written to the debug log, and the method returns false without saving.
                if (customers.ValidationIssues != null && customers.ValidationIssues.Count > 0)
                {
                    string sIssues = string.Empty;

                    for (int i = 0; i <= customers.ValidationIssues.Count - 1; i++)
                    {
                        sIssues = sIssues + customers.ValidationIssues[i].Message + Environment.NewLine;
                    }
                    // The LogWriter constructor writes the entry itself, and only when the
                    // debuglogenabled setting is "true"; the object is not used afterwards.
                    LogWriter log = new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + sIssues);
                    return false;
                }
                else
                {
                    customers.Save();
                }

                // After saving, the card must have a profile ID above zero before it is attached
                // to the order; if not, the method returns false even though the customer was
                // saved.
                if (customer.CreditCards != null && customer.CreditCards.Count > 0 && customer.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    // Only the first order detail gets the payment method and card data, so the
                    // master needs at least one detail.
                    TIMSS.API.OrderInfo.IOrderDetail detail = master.Details[0];
                    detail.AutoPayMethodCodeString = "CC";
                    // An existing CCInfo on the detail is left as it is, and the method still
                    // returns true.
                    if (detail.CCInfo == null)
                    {
                        // A new CCInfo child is added to the detail and filled from the customer's
                        // first card, including its profile ID, so the order points at the stored
                        // card.
                        TIMSS.API.OrderInfo.IOrderDetailCCInfo ccInfoNew = (TIMSS.API.OrderInfo.IOrderDetailCCInfo)detail.Children["CCInfo"].AddNew();
                        if (ccInfoNew != null)
                        {
                            ccInfoNew.ReceiptTypeCodeString = customer.CreditCards[0].ReceiptTypeCodeString;
                            ccInfoNew.CCReferenceDecrypted = customer.CreditCards[0].CCReferenceDecrypted;
                            ccInfoNew.CCExpirationDate = customer.CreditCards[0].CCExpirationDate;
                            ccInfoNew.Cvv2Number = customer.CreditCards[0].Cvv2Number;
                            ccInfoNew.CCName = customer.CreditCards[0].CCName;
                            ccInfoNew.CCAddress1 = customer.CreditCards[0].CCAddress1;
                            ccInfoNew.CCCity = customer.CreditCards[0].CCCity;
                            ccInfoNew.CCState = customer.CreditCards[0].CCState;
                            ccInfoNew.CCPostalCode = customer.CreditCards[0].CCPostalCode;
                            ccInfoNew.CCCountryCode = customer.CreditCards[0].CCCountryCode;
                            ccInfoNew.CustomerCreditCardProfileId = customer.CreditCards[0].CustomerCreditCardProfileId;
                        }
                    }
                    return true;
                }
            }
            // Reached when no customer matches the ship-to IDs, or when the card still has no
            // profile ID after saving.
            return false;
        }

        /// <summary>
        /// Returns the web-default rate codes for a product, cached per product ID. For PID 1234
        /// the key is "GetCalculatedComponentProductRateCodes1234", and every caller for that ID
        /// gets the same collection object.
        /// </summary>
        internal static IProductRateCodes GetCalculatedComponentProductRateCodes(long PID)
        {
            IProductRateCodes oCompProductRateCodes = null;

            // The read-only collection is created on every call, but on a cache hit it is replaced
            // by the cached one.
            oCompProductRateCodes = (IProductRateCodes)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "ProductRateCodes");

            Cache oCache = HttpRuntime.Cache;

            if (oCache["GetCalculatedComponentProductRateCodes" + PID.ToString()] != null)
            {

                oCompProductRateCodes = (IProductRateCodes)oCache["GetCalculatedComponentProductRateCodes" + PID.ToString()];
                return oCompProductRateCodes;
            }
            else
            {
                // Only rate codes whose DefaultRateWebFlag is "Y" are loaded.
                oCompProductRateCodes.Filter.Add("ProductId", PID.ToString());
                oCompProductRateCodes.Filter.Add("DefaultRateWebFlag", "Y");
                oCompProductRateCodes.Fill();

                oCache["GetCalculatedComponentProductRateCodes" + PID.ToString()] = oCompProductRateCodes;
                return oCompProductRateCodes;
            }

        }

        /// <summary>
        /// Resolves the list rate structure through SetListAndMemberRateStructures on first use; if
        /// that finds nothing, the lookup runs again on every read.
        /// </summary>
        public static string DefaultListRateStructure
        {
            get
            {
                if (String.IsNullOrEmpty(_DefaultListRateStructure))
                {
                    SetListAndMemberRateStructures();
                }
                return _DefaultListRateStructure;
            }
        }

        /// <summary>
        /// Same lazy resolution as DefaultListRateStructure, for the member-price structure.
        /// </summary>
        public static string DefaultMemberRateStructure
        {
            get
            {
                if (String.IsNullOrEmpty(_DefaultMemberRateStructure))
                {
                    SetListAndMemberRateStructures();
                }
                return _DefaultMemberRateStructure;
            }
        }

        /// <summary>
        /// Fills both static rate structure fields, first from the shared cache keys and, if either
        /// is still empty, by scanning every rate structure record.
        /// </summary>
        internal static void SetListAndMemberRateStructures()
        {
            const string STR_LIST_CACHE_KEY = "LIST_RATE_STRUCTURE";
            const string STR_MEMBER_CACHE_KEY = "MEMBER_RATE_STRUCTURE";
            IRateStructures structures = null;

            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            if (cache[STR_LIST_CACHE_KEY] != null)
            {
                _DefaultListRateStructure = (string)cache[STR_LIST_CACHE_KEY];
            }
            if (cache[STR_MEMBER_CACHE_KEY] != null)
            {
                _DefaultMemberRateStructure = (string)cache[STR_MEMBER_CACHE_KEY];
            }

            // If either value is missing, the full scan runs and overwrites both fields wherever a
            // flag is set.
            if (string.IsNullOrEmpty(_DefaultListRateStructure) || string.IsNullOrEmpty(_DefaultMemberRateStructure))
            {
                structures = (IRateStructures)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "RateStructures");
                structures.Fill();
                for (int i = 0; i <= structures.Count - 1; i++)
                {
                    // When several records carry the same flag, the last one in the collection
                    // wins; one record can set both the list and the member value.
                    if (structures[i].DefaultStructureFlag)
                    {
                        cache.Insert(STR_LIST_CACHE_KEY, structures[i].RateStructure);
                        _DefaultListRateStructure = structures[i].RateStructure;
                    }
                    if (structures[i].MemberPriceFlag)
                    {
                        cache.Insert(STR_MEMBER_CACHE_KEY, structures[i].RateStructure);
                        _DefaultMemberRateStructure = structures[i].RateStructure;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the customer's rate structures as strings, in the order the
        /// OrderDefaultStructure call returns them; the result is not cached.
        /// </summary>
        public static string[] GetBestQualifiedRateStructureForLoginUserArray(string MCID, int SCID)
        {
            OrderDefaultStructure orderDefaultStructure = null;
            ArrayList list = null;
            List<string> itemsList = new List<string>();

            orderDefaultStructure = new OrderDefaultStructure();
            // The customer's master and sub IDs are passed twice, in both argument pairs.
            list = orderDefaultStructure.GetRateStructuresForCustomer(OrgId, OrgUnitId, MCID, SCID, MCID, SCID);
            for (int i = 0; i <= list.Count - 1; i++)
            {
                itemsList.Add(list[i].ToString());
            }
            return itemsList.ToArray();
        }

        /// <summary>
        /// Returns the list and member structure names through the ref parameters, using the same
        /// cache keys as SetListAndMemberRateStructures but leaving the static fields untouched.
        /// </summary>
        internal static void GetListAndMemberRateStructures(ref string ListRateStructure, ref string MemberRateStructure)
        {
            const string STR_LIST_CACHE_KEY = "LIST_RATE_STRUCTURE";
            const string STR_MEMBER_CACHE_KEY = "MEMBER_RATE_STRUCTURE";
            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            // The cache is used only when both keys are present; if either is missing, both values
            // are reloaded from the records.
            if (cache[STR_LIST_CACHE_KEY] != null && cache[STR_MEMBER_CACHE_KEY] != null)
            {
                ListRateStructure = (string)cache[STR_LIST_CACHE_KEY];
                MemberRateStructure = (string)cache[STR_MEMBER_CACHE_KEY];
            }
            else
            {
                IRateStructures structures = (IRateStructures)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "RateStructures");
                structures.Fill();
                // If no record carries a flag, the ref parameters keep whatever values the caller
                // passed in.
                if (structures != null && structures.Count > 0)
                {
                    for (int i = 0; i <= structures.Count - 1; i++)
                    {
                        if (structures[i].DefaultStructureFlag)
                        {
                            ListRateStructure = structures[i].RateStructure;
                        }
                        if (structures[i].MemberPriceFlag)
                        {
                            MemberRateStructure = structures[i].RateStructure;
                        }
                    }
                    // Any non-null value is cached, including a value that came from the caller
                    // rather than from a record, and later calls of either method will read it.
                    if (ListRateStructure != null) { cache[STR_LIST_CACHE_KEY] = ListRateStructure; }
                    if (MemberRateStructure != null) { cache[STR_MEMBER_CACHE_KEY] = MemberRateStructure; }
                }

            }
        }

        /// <summary>
        ///  Get Product Information based on Product Id and Store in Cache.
        /// </summary>
        /// <param name="PID"></param>
        /// <returns></returns>
        internal static TIMSS.API.ProductInfo.IProduct GetProductInfo(long PID)
        {
            // Returns the first product with the given ID and records its URL in the session; the
            // whole filled collection is cached under "GetProductInfo" plus the ID.
            Cache oCache = HttpRuntime.Cache;
            IProducts oWebProducts = (IProducts)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products");
            if (oCache["GetProductInfo" + PID.ToString()] != null)
            {
                oWebProducts = (IProducts)oCache["GetProductInfo" + PID.ToString()];
                // Uses the web control's ProductUrl when it is non-empty, and otherwise the
                // product's own ProductUrl.
                String sProductUrl = !string.IsNullOrEmpty(oWebProducts[0].WebControl.ProductUrl) ? oWebProducts[0].WebControl.ProductUrl : oWebProducts[0].ProductUrl;
                HttpContext.Current.Session["CurrentPUrl"] = sProductUrl;
                return oWebProducts[0];
            }
            else
            {
                oWebProducts.Filter.Add("ProductId", PID.ToString());
                oWebProducts.Fill();

                // An ID with no product returns null and is not cached, so it is queried again on
                // the next call.
                if (oWebProducts != null && oWebProducts.Count > 0)
                {
                    String sProductUrl = !string.IsNullOrEmpty(oWebProducts[0].WebControl.ProductUrl) ? oWebProducts[0].WebControl.ProductUrl : oWebProducts[0].ProductUrl;
                    HttpContext.Current.Session["CurrentPUrl"] = sProductUrl;
                    oCache.Insert("GetProductInfo" + PID.ToString(), oWebProducts);
                    return oWebProducts[0];
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the IDs of a parent product's sub products as strings, ordered by START_DATE,
        /// leaving out any IDs listed in the ExcludedSessions app setting. The array is cached per
        /// parent product code.
        /// </summary>
        internal static String[] GetSelectRequest_GetSubProducts(string ParentProduct)
        {
            Cache oCache = HttpRuntime.Cache;
            string sSql;
            StringBuilder builder, cacheTagBuilder;
            SimpleRequest oRequest;
            IResultSet oResults;
            DataSet oDataSet;

            if (oCache["GetSelectRequest_GetSubProducts" + ParentProduct] != null)
            {
                return (String[])oCache["GetSelectRequest_GetSubProducts" + ParentProduct];
            }
            else
            {
                sSql = string.Empty;
                builder = new StringBuilder();
                cacheTagBuilder = new StringBuilder();

                // Single quotes in the code are doubled so it stays inside the SQL string literal;
                // a null code is formatted as an empty string. Rows whose parent_product equals
                // their own product_code are left out so the parent is not listed as its own
                // child.
                sSql = string.Format("select Product_id from tmar_web_product_vw " +
                                 "  where parent_product = '{0}' and parent_product <> product_code order by START_DATE ASC", ParentProduct != null ? ParentProduct.Replace("'", "''") : ParentProduct);
                oRequest = new SimpleRequest("PIDS", sSql, null);
                oResults = TIMSS.Global.App.GetData(oRequest);
                oDataSet = oResults.Unpack();
                // A query with no table or no rows returns null and is not cached.
                if (oDataSet.Tables.Count > 0)
                {
                    if (oDataSet.Tables[0].Rows.Count > 0)
                    {
                        // A missing or empty ExcludedSessions setting excludes no sub product.
                        string sessions = ConfigurationManager.AppSettings["ExcludedSessions"];
                        List<string> sessionsList = new List<string>();

                        if (sessions != null && sessions.Length > 0)
                        {
                            // Entries are compared as exact strings, so the setting must list IDs
                            // without spaces: "101, 102" yields " 102", which never matches.
                            sessionsList = sessions.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                        }

                        for (int i = 0; i <= oDataSet.Tables[0].Rows.Count - 1; i++)
                        {
                            // Each Product_id is read as a decimal and compared through its
                            // ToString form.
                            decimal val = oDataSet.Tables[0].Rows[i].Field<decimal>("Product_id");

                            if (sessionsList != null)
                            {
                                if (!sessionsList.Contains(val.ToString()))
                                {
                                    // Kept IDs are joined with commas and then split back. With
                                    // rows 101, 102 and 103 and ExcludedSessions "102", the
                                    // builder holds "101,103" and the result is ["101", "103"].
                                    if (builder.Length > 0)
                                    {
                                        builder.Append(",");
                                    }
                                    builder.Append(val);
                                }

                            }

                        }
                        // When every sub product is excluded the result is an empty array.
                        String[] allProds = builder.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        oCache.Insert("GetSelectRequest_GetSubProducts" + ParentProduct, allProds);
                        return allProds;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// True when GetWebProductInfo finds an active, currently available product with this ID;
        /// it also fills the cache and Session["CurrentPUrl"].
        /// </summary>
        public static bool isValidProduct(long ProductId)
        {
            IProducts prods = GetWebProductInfo(ProductId);

            if (prods != null)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the first matching product's LongName, or null when no active product is found
        /// or it has no long name.
        /// </summary>
        public static string isValidProduct_Info(long ProductId)
        {
            IProducts prods = GetWebProductInfo(ProductId);
            if (prods != null && prods[0].LongName != null)
            {
                return prods[0].LongName;
            }
            else
                return null;

        }

        /// <summary>
        /// Looks the product up by code; on success it stores the ID in Session["pid"] and returns
        /// it, and otherwise returns 0.
        /// </summary>
        public static long isValidProduct(string ProductCode)
        {
            IProducts prods = GetWebProductInfoByCode(ProductCode);

            if (prods != null)
            {
                HttpContext.Current.Session["pid"] = prods[0].ProductId;
                return prods[0].ProductId;
            }
            else
                return 0;
        }

        /// <summary>
        /// Returns active products with the given code whose AVAILABLE_DATE has passed and whose
        /// EXPIRATION_DATE is null or has not passed, cached under "oWebProductsByCode" plus the
        /// code.
        /// </summary>
        public static IProducts GetWebProductInfoByCode(string ProductCode)
        {
            IProducts oWebProducts;
            oWebProducts = (IProducts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products");
            Cache oCache = HttpRuntime.Cache;
            if (oCache["oWebProductsByCode" + ProductCode] != null)
            {
                oWebProducts = (IProducts)oCache["oWebProductsByCode" + ProductCode];
                String sProductUrl = !string.IsNullOrEmpty(oWebProducts[0].WebControl.ProductUrl) ? oWebProducts[0].WebControl.ProductUrl : oWebProducts[0].ProductUrl;
                HttpContext.Current.Session["CurrentPUrl"] = sProductUrl;
                return oWebProducts;
            }
            else
            {

                oWebProducts.Filter.Add("PRODUCT_CODE", QueryOperatorEnum.Equal, ProductCode);
                oWebProducts.Filter.Add("PRODUCT_STATUS_CODE", "A");
                // These raw filters are evaluated by the database at Fill time; a cached result is
                // not filtered again, so a product that expires later is still returned while its
                // cache entry remains.
                oWebProducts.Filter.Add(new FilterItem("(AVAILABLE_DATE <= getdate())"));
                oWebProducts.Filter.Add(new FilterItem("(EXPIRATION_DATE >= getdate() or EXPIRATION_DATE is null)"));
                oWebProducts.Fill();
                if (oWebProducts != null && oWebProducts.Count > 0 && oWebProducts[0] != null)
                {
                    String sProductUrl = !string.IsNullOrEmpty(oWebProducts[0].WebControl.ProductUrl) ? oWebProducts[0].WebControl.ProductUrl : oWebProducts[0].ProductUrl;
                    HttpContext.Current.Session["CurrentPUrl"] = sProductUrl;
                    oCache.Insert("oWebProductsByCode" + ProductCode, oWebProducts);
                    return oWebProducts;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Same lookup as GetWebProductInfoByCode but by ID, under the key "oWebProducts" plus the
        /// ID. This is a different key and filter set from GetProductInfo, so one product can be
        /// cached under both.
        /// </summary>
        public static IProducts GetWebProductInfo(long ProductId)
        {
            IProducts oWebProducts;
            oWebProducts = (IProducts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products");
            Cache oCache = HttpRuntime.Cache;
            if (oCache["oWebProducts" + ProductId.ToString()] != null)
            {
                oWebProducts = (IProducts)oCache["oWebProducts" + ProductId.ToString()];
                string sProductUrl = string.Empty;
                // A missing web control falls back to the product's own URL instead of being read.
                if (oWebProducts[0].WebControl != null && !string.IsNullOrEmpty(oWebProducts[0].WebControl.ProductUrl))
                {
                    sProductUrl = oWebProducts[0].WebControl.ProductUrl;
                }
                else
                {
                    sProductUrl = oWebProducts[0].ProductUrl;
                }
                HttpContext.Current.Session["CurrentPUrl"] = sProductUrl;
                return oWebProducts;
            }
            else
            {

                oWebProducts.Filter.Add("ProductId", QueryOperatorEnum.Equal, ProductId.ToString());
                oWebProducts.Filter.Add("PRODUCT_STATUS_CODE", "A");
                oWebProducts.Filter.Add(new FilterItem("(AVAILABLE_DATE <= getdate())"));
                oWebProducts.Filter.Add(new FilterItem("(EXPIRATION_DATE >= getdate() or EXPIRATION_DATE is null)"));
                oWebProducts.Fill();

                if (oWebProducts != null && oWebProducts.Count > 0 && oWebProducts[0] != null)
                {
                    string sProductUrl = string.Empty;
                    if (oWebProducts[0].WebControl != null && !string.IsNullOrEmpty(oWebProducts[0].WebControl.ProductUrl))
                    {
                        sProductUrl = oWebProducts[0].WebControl.ProductUrl;
                    }
                    else
                    {
                        sProductUrl = oWebProducts[0].ProductUrl;
                    }
                    HttpContext.Current.Session["CurrentPUrl"] = sProductUrl;
                    oCache.Insert("oWebProducts" + ProductId.ToString(), oWebProducts);
                    return oWebProducts;
                }
                else
                    return null;
            }
        }
        /// <summary>
        ///  Check Does OrderMasters Session is not expired
        /// </summary>        
        ///  Returns true if not expired
        internal static MessageResult DoesMasterOrderSessionExists()
        {

            // The collection created here is replaced by the session value on the next lines; "as"
            // gives null when the session holds nothing or an object of another type.
            TIMSS.API.OrderInfo.IOrderMasters masters = (TIMSS.API.OrderInfo.IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderMasters");
            HttpContext context = HttpContext.Current;
            masters = context.Session["OrderMasters"] as TIMSS.API.OrderInfo.IOrderMasters;

            // Status is true only when the session holds at least one order master.
            if (masters != null && masters.Count > 0)
            {
                return new MessageResult { Status = true };
            }
            else
                return new MessageResult { Status = false, ErrorMessage = "Session Expired" };
        }

        /// <summary>
        ///  Get the Currency Symbol from the given currency Code
        /// </summary>
        /// <param name="currencyCode"></param>
        /// <returns> Currency Symbol</returns>
        internal static string GetCurrencySymbol(string currencyCode)
        {
            // Falls back to the currency code itself when the currency is unknown or has no
            // symbol, so an unmatched code "XYZ" returns "XYZ".
            string currencySymbol = string.Empty;
            TIMSS.API.ApplicationInfo.IApplicationCurrency oAppCurrency = TIMSS.API.CachedApplicationData.ApplicationDataCache.Currency[currencyCode];
            if (oAppCurrency != null)
            {
                currencySymbol = oAppCurrency.CurrencySymbol;
            }
            if (string.IsNullOrEmpty(currencySymbol))
            {
                currencySymbol = currencyCode;
            }

            return currencySymbol;
        }

        /// <summary>
        /// Sets and returns the current e-commerce batch of the first application organization
        /// unit. It returns null when there are no units, leaving ErrorMessage unchanged, or when
        /// the batch has validation issues.
        /// </summary>
        internal static TIMSS.API.AccountingInfo.IARBatches GetECommerceBatch(ref string ErrorMessage)
        {
            IApplicationOrganizationUnits applicationOrganizationUnitsCol = null;
            TIMSS.API.AccountingInfo.IARBatches batch = null;
            bool hasIssuesOrErrors = false;
            StringBuilder issuesStringBuilder = new StringBuilder();
            applicationOrganizationUnitsCol = TIMSS.API.CachedApplicationData.ApplicationDataCache.ApplicationOrganizationUnits;
            if (applicationOrganizationUnitsCol.Count > 0)
            {
                batch = applicationOrganizationUnitsCol[0].SetCurrentECommerceBatch();
                if (batch.ValidationIssues.Count > 0)
                {
                    hasIssuesOrErrors = true;
                }
                else
                {
                    hasIssuesOrErrors = false;
                }
                if (hasIssuesOrErrors)
                {
                    for (int issueCount = 0; issueCount <= batch.ValidationIssues.Count - 1; issueCount++)
                    {
                        // Messages are separated with "<br/>", so ErrorMessage is meant to be
                        // shown as HTML.
                        issuesStringBuilder.Append(batch.ValidationIssues[issueCount].Message);
                        issuesStringBuilder.Append("<br/>");
                    }
                    ErrorMessage = issuesStringBuilder.ToString();
                }
            }
            else
            {
                batch = null;
            }
            if (hasIssuesOrErrors)
            {
                return null;
            }
            else
            {
                return batch;
            }
        }

        /// <summary>
        /// Returns the description of an active, web-available subcode matched on subsystem, type,
        /// code and subcode. The key concatenates all four inputs after the prefix; an unmatched
        /// set returns null and is not cached.
        /// </summary>
        internal static string GetDescrOfAppSubCodes(string Subsystem, string Type, string Code, string SubCode)
        {
            IApplicationSubcodes oAppSubCodes;

            System.Web.Caching.Cache oCache = HttpRuntime.Cache;

            oAppSubCodes = (IApplicationSubcodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ApplicationInfo, "ApplicationSubcodes");
            if (oCache["GetDescrOfAppSubCodes" + Subsystem + Type + Code + SubCode] != null)
            {
                return (String)oCache["GetDescrOfAppSubCodes" + Subsystem + Type + Code + SubCode];
            }
            else
            {
                oAppSubCodes.Filter.Add("SubSystem", QueryOperatorEnum.Equal, Subsystem);
                oAppSubCodes.Filter.Add("Type", QueryOperatorEnum.Equal, Type);
                oAppSubCodes.Filter.Add("NeedTypeCode", QueryOperatorEnum.Equal, Code);
                oAppSubCodes.Filter.Add("SubCode", QueryOperatorEnum.Equal, SubCode);
                oAppSubCodes.Filter.Add("AvailableToWebFlag", QueryOperatorEnum.Equal, "Y");
                oAppSubCodes.Filter.Add("ActiveFlag", QueryOperatorEnum.Equal, "Y");

                oAppSubCodes.Fill();

                if (oAppSubCodes != null && oAppSubCodes.Count > 0 && oAppSubCodes[0] != null)
                {
                    oCache["GetDescrOfAppSubCodes" + Subsystem + Type + Code + SubCode] = oAppSubCodes[0].Description;
                    return oAppSubCodes[0].Description;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Adds input parameter to the specified stored procedure request object if parameter value is not null or empty.  This is to avoid an
        /// issue with the TIMSS api logic that will convert a null value to an empty string.  Doing this avoids issues with datatype conversion of the empty string
        /// to a typed variable in the stored procedure call
        /// </summary>
        /// <param name="request"></param>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        public static void AddInputParamIfNotNull(IStoredProcedureRequest request, string paramName, string paramValue)
        {
            if (String.IsNullOrEmpty(paramValue))
            {
                return;
            }
            HelperFunctions.AddInputParam(request, paramName, paramValue);
        }


        /// <summary>
        /// The string, long and int overloads each add one input parameter in the order they are
        /// called; only the string overload has the IfNotNull variant above.
        /// </summary>
        public static void AddInputParam(IStoredProcedureRequest request, string paramName, string paramValue)
        {
           request.InvocationParameters.Add(new StoredProcedureParameterItem(paramName,
                paramValue, ParameterDirection.Input));
        }

        public static void AddInputParam(IStoredProcedureRequest request, string paramName, long paramValue)
        {
           request.InvocationParameters.Add(new StoredProcedureParameterItem(paramName,
                paramValue, ParameterDirection.Input));
        }

        public static void AddInputParam(IStoredProcedureRequest request, string paramName, int paramValue)
        {
            request.InvocationParameters.Add(new StoredProcedureParameterItem(paramName,
                paramValue, ParameterDirection.Input));
        }

        /// <summary>
        /// Uses the DefaultCurrency app setting, or the currency of the organization named by OrgId
        /// when the setting is missing or empty. A null result is looked up again on each read,
        /// while an empty string, which arises when the setting is empty and the organization is
        /// not found, is kept.
        /// </summary>
        internal static string BaseCurrency
        {
            get
            {
                if (defaultCurrency == null)
                {
                    defaultCurrency = ConfigurationManager.AppSettings["DefaultCurrency"];
                    if (string.IsNullOrEmpty(defaultCurrency))
                    {
                        //use the default organization's currency instead
                        IApplicationOrganization oAppOrg = TIMSS.API.CachedApplicationData.ApplicationDataCache.ApplicationOrganization[OrgId];
                        if (oAppOrg != null)
                        {
                            defaultCurrency = oAppOrg.CurrencyCodeString;
                        }
                    }
                }
                return defaultCurrency;
            }
        }




        /// <summary>
        /// Joins the list and member app-setting structures with a comma when both are set, for
        /// example "LIST,MEMBER". It returns only the member structure when the list one is empty,
        /// and otherwise the list structure, which may be null or empty.
        /// </summary>
        internal static string DefaultRateStructures
        {
            get
            {
                if (!string.IsNullOrEmpty(HelperFunctions.ListRateStructure) && !string.IsNullOrEmpty(HelperFunctions.MemberRateStructure))
                {
                    // Reading the listRateStructure field directly works because the
                    // ListRateStructure getter in the condition above has already filled it.
                    return HelperFunctions.listRateStructure + "," + HelperFunctions.MemberRateStructure;
                }
                else if(! String.IsNullOrEmpty(MemberRateStructure))
                {
                    return HelperFunctions.MemberRateStructure;
                }
                else return HelperFunctions.ListRateStructure;
            }
        }

        /// <summary>
        /// Read once from DefaultLanguage; a missing setting leaves the field null, so the setting
        /// is read again on every access.
        /// </summary>
        internal static string Language
        {
            get
            {

                if (language == null)
                {
                    language = ConfigurationManager.AppSettings["DefaultLanguage"];
                }
                return language;
            }

        }



        /// <summary>
        /// Unlike DefaultListRateStructure, this comes only from the ListRateStructure app setting.
        /// A missing setting is read again on every access, while an empty one is kept.
        /// </summary>
        internal static string ListRateStructure
        {
            get
            {
                if (listRateStructure == null)
                {
                    listRateStructure = ConfigurationManager.AppSettings["ListRateStructure"];
                }
                return listRateStructure;
            }
        }

        /// <summary>
        /// Comes only from the MemberRateStructure app setting, with the same null-versus-empty
        /// behavior as ListRateStructure.
        /// </summary>
        internal static string MemberRateStructure
        {
            get
            {
                if (memberRateStructure == null)
                {
                    memberRateStructure = ConfigurationManager.AppSettings["MemberRateStructure"];
                }
                return memberRateStructure;
            }
        }

    }
}
