/*
 * Static helpers for order checkout built on the TIMSS collection API: they store a customer's
 * credit card and attach it to an order line, read products, sub-products, rate codes, rate
 * structures and application subcodes, and fetch the current e-commerce batch. Most lookups follow
 * one pattern. They build a key from the method name and its arguments and return the entry from
 * HttpRuntime.Cache when it is present; otherwise they fill a filtered collection and insert the
 * result, so the entry is shared by every request and user. The organization and unit ids are read
 * from appSettings once, when the type initializes, and every collection call passes them. Rate
 * structures, currency and language are kept in static fields that are filled on first read and
 * then reused for the life of the process. DefaultListRateStructure and DefaultMemberRateStructure
 * fall back to SetListAndMemberRateStructures, which uses the same cache keys as
 * GetListAndMemberRateStructures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using Shopping.Data;
using Shopping.Data.DataObjects;
using TIMSS.API.AccountingInfo;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.Base.OrderInfo;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.DataAccess;
using TIMSS.Enumerations;
using TIMSS.Interfaces;
using TIMSS.SqlObjects;
using TIMSS.API.Core;
using TIMSS.API.CachedApplicationData;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.Caching;

namespace EVROLIN.Data
{
    public class HelperFunctions
    {
        /// <summary>
        /// Lazily filled values behind BaseCurrency, Language, ListRateStructure and
        /// MemberRateStructure. They are static, so one value serves every request for the life of
        /// the process, and null means the value has not been read yet.
        /// </summary>
        internal static string defaultCurrency = null;
        internal static string language = null;
        internal static string listRateStructure = null;
        internal static string memberRateStructure = null;
        /// <summary>
        /// Backing values for DefaultListRateStructure and DefaultMemberRateStructure. An empty
        /// string means the value is unresolved, and the next read then calls
        /// SetListAndMemberRateStructures.
        /// </summary>
        internal static string _DefaultListRateStructure = string.Empty;
        internal static string _DefaultMemberRateStructure = string.Empty;

        /// <summary>
        /// Read once when the type initializes; every collection call in this class passes these
        /// two ids.
        /// </summary>
        private static string OrgId = ConfigurationManager.AppSettings["OrgId"];
        private static string OrgUnitId = ConfigurationManager.AppSettings["OrgUnitId"];

        /// <summary>
        /// Stores the card on the first customer loaded for the order's ship-to customer and copies
        /// it onto the first order line. Returns true only when that customer ends up with a first
        /// card that has a positive profile id. It returns false when no customer is found, when
        /// validation blocks the save, or when the card still has no profile id.
        /// </summary>
        public static bool CreateCreditCardForCustomer(ref IOrderMaster master, CreditCardParameters input)
        {
            ICustomer customer;
            ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
            // Loads customers by the order's ship-to master and sub ids. Only index 0 is used, so
            // any further rows from the fill are ignored.
            customers.Fill(master.ShipMasterCustomerId, master.ShipSubCustomerId);

            if (customers != null && customers.Count > 0)
            {
                customer = customers[0];

                //Adding or updating the Credit Card to the Customer
                if (customer.CreditCards != null && customer.CreditCards.Count > 0 && customer.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    customer.CreditCards[0].CCCountryCode = input.CountryCode;
                    customer.CreditCards[0].CCState = input.State;
                    customer.CreditCards[0].CCAddress1 = input.Address1;
                    customer.CreditCards[0].CCCity = input.City;
                    customer.CreditCards[0].CCPostalCode = input.PostalCode;
                    customer.CreditCards[0].CCName = input.Name;
                    customer.CreditCards[0].CCReferenceDecrypted = input.Number;
                    // The expiration is the last day of the card month. For Month 2, the first of
                    // month 2 plus one month is the first of month 3, and minus one day gives the
                    // 28th or 29th. A Month outside 1 to 12 makes the DateTime constructor throw.
                    customer.CreditCards[0].CCExpirationDate = new DateTime(input.Year, input.Month, 1).AddMonths(1).AddDays(-1);
                    customer.CreditCards[0].Cvv2Number = input.Cvv2;
                }
                else
                {
                    // Taken when the customer has no cards or the first card has no positive
                    // profile id. The new card of record gets the same end-of-month expiration as
                    // the update path.
                    customer.CreateCreditCardOfRecord(input.Type, input.Number, new DateTime(input.Year, input.Month, 1).AddMonths(1).AddDays(-1), input.Name, input.Address1, input.City, input.State, input.PostalCode, input.CountryCode, new DateTime(0), 0);
                }

                // The customer is only saved when validation reports no issues. When there are
                // issues they are written to the debug log and the method returns false.
                customers.Validate();
                if (customers.ValidationIssues != null && customers.ValidationIssues.Count > 0)
                {
                    // The messages are joined one per line into a single debug log entry.
                    string result = string.Empty;

                    for (int i = 0; i <= customers.ValidationIssues.Count - 1; i++)
                    {
                        result += customers.ValidationIssues[i].Message + Environment.NewLine;
                    }

                    new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + result);
                    return false;
                }
                else
                {
                    customers.Save();
                }

                // and then update the contact CC with payment value
                if (customer.CreditCards != null && customer.CreditCards.Count > 0 && customer.CreditCards[0].CustomerCreditCardProfileId > 0)
                {
                    // Only the first order line receives the payment method and card; other lines
                    // are not changed.
                    IOrderDetail detail = master.Details[0];

                    //Set the Value OA_ORDER_DETAIL_PAYMENT.AUTO_PAY_METHOD_CODE_STRING = CC
                    detail.AutoPayMethodCodeString = "CC";

                    // An existing CCInfo child is kept as it is. In that case only
                    // AutoPayMethodCodeString changes, and the method still returns true.
                    if (detail.CCInfo == null)
                    {
                        // AddNew appends the child to the detail's CCInfo collection. Its fields
                        // are copied from the customer's first card, including the profile id that
                        // ties the order line to the stored card.
                        IOrderDetailCCInfo detailCC = (IOrderDetailCCInfo)detail.Children["CCInfo"].AddNew();

                        if (detailCC != null)
                        {
                            detailCC.ReceiptTypeCodeString = customer.CreditCards[0].ReceiptTypeCodeString;
                            detailCC.CCReferenceDecrypted = customer.CreditCards[0].CCReferenceDecrypted;
                            detailCC.CCExpirationDate = customer.CreditCards[0].CCExpirationDate;
                            detailCC.Cvv2Number = customer.CreditCards[0].Cvv2Number;
                            detailCC.CCName = customer.CreditCards[0].CCName;
                            detailCC.CCAddress1 = customer.CreditCards[0].CCAddress1;
                            detailCC.CCCity = customer.CreditCards[0].CCCity;
                            detailCC.CCState = customer.CreditCards[0].CCState;
                            detailCC.CCPostalCode = customer.CreditCards[0].CCPostalCode;
                            detailCC.CCCountryCode = customer.CreditCards[0].CCCountryCode;
                            detailCC.CustomerCreditCardProfileId = customer.CreditCards[0].CustomerCreditCardProfileId;
                        }
                    }

                    return true;
                }
            }
            // Reached when no customer was loaded, or when the saved customer still lacks a first
            // card with a positive profile id.
            return false;
        }

        /// <summary>
        /// Retrieve product rate codes for the specified PID.
        /// </summary>
        /// <param name="PID">The Personify ProductId</param>
        /// <returns>A collection of ProductRateCodes for the specified PID</returns>
        internal static IProductRateCodes GetCalculatedComponentProductRateCodes(long PID)
        {

            // The collection is created before the cache check. On a cache hit it is replaced by
            // the cached instance and goes unused.
            IProductRateCodes oProdRateCodes = null;
            oProdRateCodes = (IProductRateCodes)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId,
                NamespaceEnum.ProductInfo, "ProductRateCodes");

            //Check in cache 
            Cache webCache = System.Web.HttpRuntime.Cache;
            // There is one cache entry per product id; for example, PID 42 gives the key
            // GetCalculatedComponentProductRateCodes42. No expiration or dependency is passed, so
            // the entry stays until the cache evicts it.
            string Key = "GetCalculatedComponentProductRateCodes" + PID.ToString();
            if (webCache[Key] != null)
            {
                oProdRateCodes = (IProductRateCodes)webCache[Key];
                return oProdRateCodes; //non-calculated components don't have rate codes per se
            }
            else
            {
                // Only rate codes flagged DefaultRateWebFlag = Y for this product are loaded. The
                // result is cached even when it is empty, so later calls skip the fill.
                oProdRateCodes.Filter.Add("ProductId", PID.ToString());
                oProdRateCodes.Filter.Add("DefaultRateWebFlag", "Y");
                oProdRateCodes.Fill();
                webCache[Key] = oProdRateCodes;
                return oProdRateCodes; //non-calculated components don't have rate codes per se
            }
        }
        internal static string DefaultListRateStructure
        {
            get
            {
                // Empty, not null, is the unresolved marker here, so a structure that resolves to
                // nothing is looked up again on every read.
                if (string.IsNullOrEmpty(_DefaultListRateStructure))
                {
                    SetListAndMemberRateStructures();
                }
                return _DefaultListRateStructure;
            }
        }
        internal static string DefaultMemberRateStructure
        {
            get
            {
                if (string.IsNullOrEmpty(_DefaultMemberRateStructure))
                {
                    SetListAndMemberRateStructures();
                }
                return _DefaultMemberRateStructure;
            }
        }
        internal static void SetListAndMemberRateStructures()
        {
            // These are the same keys GetListAndMemberRateStructures uses, so whichever method
            // runs first fills the cache for the other.
            string ListCacheKey = "LIST_RATE_STRUCTURE"; // Local cache keys
            string MemberCacheKey = "MEMBER_RATE_STRUCTURE"; // Local cache keys
            IRateStructures oRateStructures = null; 

            //Check in cache 
            Cache webCache = System.Web.HttpRuntime.Cache;
            // Each key is read on its own, so one value can come from the cache while the other
            // still needs the fill below.
            if (webCache[ListCacheKey] != null)
            {
                _DefaultListRateStructure = (string)webCache[ListCacheKey];
            }
            if (webCache[MemberCacheKey] != null)
            {
                _DefaultMemberRateStructure = (string)webCache[MemberCacheKey];
            }

            // The fill runs when either value is still empty, and it overwrites both fields with
            // whatever rows are flagged.
            if (string.IsNullOrEmpty(_DefaultListRateStructure) || string.IsNullOrEmpty(_DefaultMemberRateStructure))
            {
                oRateStructures = (IRateStructures)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "RateStructures");
                oRateStructures.Fill();

                // Rows are scanned in fill order, and a later flagged row overwrites an earlier
                // one. So the last row with DefaultStructureFlag sets the list value and the last
                // row with MemberPriceFlag sets the member value; one row can set both.
                for (int i = 0; i <= oRateStructures.Count - 1; i++)
                {
                    if (oRateStructures[i].DefaultStructureFlag)
                    {
                        webCache.Insert(ListCacheKey, oRateStructures[i].RateStructure);// Insert in cache  
                        _DefaultListRateStructure = oRateStructures[i].RateStructure;
                    }
                    if (oRateStructures[i].MemberPriceFlag)
                    {
                        webCache.Insert(MemberCacheKey, oRateStructures[i].RateStructure);// Insert in cache    
                        _DefaultMemberRateStructure = oRateStructures[i].RateStructure;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rate structures the order-default logic finds for the customer, as strings
        /// in the order they were returned. The same master and sub ids are passed for both
        /// customer pairs.
        /// </summary>
        internal static string[] GetBestQualifiedRateStructureForLoginUserArray(string MCID, int SCID)
        {
            OrderDefaultStructure oRateStructureLogic = null;
            ArrayList al = null;
            List<string> rSArray = new List<string>();

            // Default the rate structure
            oRateStructureLogic = new OrderDefaultStructure();
            al = oRateStructureLogic.GetRateStructuresForCustomer(OrgId, OrgUnitId, MCID, SCID, MCID, SCID);
            for (int i = 0; i <= al.Count - 1; i++)
                rSArray.Add(al[i].ToString());

            return rSArray.ToArray();
        }

        /// <summary>
        /// Writes the list and member rate structures into the caller's variables. It reads them
        /// from the cache only when both keys are present, and otherwise from a fresh fill.
        /// </summary>
        internal static void GetListAndMemberRateStructures(ref string ListRateStructure, ref string MemberRateStructure)
        {
            string ListCacheKey = "LIST_RATE_STRUCTURE"; // Local cache keys
            String MemberCacheKey = "MEMBER_RATE_STRUCTURE"; // Local cache keys


            Cache webCache = System.Web.HttpRuntime.Cache;
            if (webCache[ListCacheKey] != null && webCache[MemberCacheKey] != null)
            {
                ListRateStructure = (string)webCache[ListCacheKey];
                MemberRateStructure = (string)webCache[MemberCacheKey];

            }
            else
            {
                IRateStructures rateStructures = (IRateStructures)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "RateStructures");
                rateStructures.Fill();



                // When no row carries a flag, the ref argument keeps the value the caller passed
                // in. That value is then cached if it is not null.
                if (rateStructures != null && rateStructures.Count > 0)
                {
                    for (int i = 0; i <= rateStructures.Count - 1; i++)
                    {
                        if (rateStructures[i].DefaultStructureFlag) { ListRateStructure = rateStructures[i].RateStructure; }
                        if (rateStructures[i].MemberPriceFlag) { MemberRateStructure = rateStructures[i].RateStructure; }

                    }

                    // A null value is not cached: the cache indexer takes no null.
                    if (ListRateStructure != null) { webCache[ListCacheKey] = ListRateStructure; }
                    if (MemberRateStructure != null) { webCache[MemberCacheKey] = MemberRateStructure; }


                }

            }


        }

        /// <summary>
        /// Returns the Products collection for one id, from the cache or from a fresh fill. An
        /// empty fill returns null and is not cached, so a missing product is queried again on each
        /// call.
        /// </summary>
        internal static IProducts GetProductInfo(int PID)
        {
            //Check in cache 
            Cache webCache = System.Web.HttpRuntime.Cache;
            IProducts oProduct = (IProducts)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId,
                NamespaceEnum.ProductInfo, "Products");
            if (webCache["GetProductInfo" + PID.ToString()] != null)
            {
                oProduct = (IProducts)webCache["GetProductInfo" + PID.ToString()];
                return oProduct;
            }
            else
            {
                oProduct.Filter.Add("ProductId", PID.ToString());
                oProduct.Fill();
                if (oProduct != null && oProduct.Count > 0)
                {
                    webCache.Insert("GetProductInfo" + PID.ToString(), oProduct);// Insert in cache  
                    return oProduct;
                }
                else
                {
                    return null;
                }
            }
        }



        /// <summary>
        /// Gets an array of sub products for a parent product in a multiproduct component.
        /// </summary>
        /// <param name="ParentProduct"></param>
        /// <returns></returns>
        internal static string[] GetSelectRequest_GetSubProducts(string ParentProduct)
        {
            // Results are cached per parent product code, as an array of id strings.
            Cache webCache = System.Web.HttpRuntime.Cache;
            if (webCache["GetSelectRequest_GetSubProducts" + ParentProduct] != null)
            {
                return (string[])webCache["GetSelectRequest_GetSubProducts" + ParentProduct];
            }
            else
            {
                string subProductsQuery = string.Empty;
                StringBuilder oSBPid = new StringBuilder();
                StringBuilder oSbEx = new StringBuilder();

                // Selects the parent's sub-products that are active, already available and not
                // expired, leaving out the row whose product code equals the parent, and orders
                // them by START_DATE. Single quotes in ParentProduct are doubled before the value
                // goes into the literal, and a null parent becomes an empty string.
                subProductsQuery = string.Format("select p.Product_id from product p left join mtg_product m on m.Product_id = p.Product_id where parent_product = '{0}' and parent_product <> product_code and PRODUCT_STATUS_CODE = 'A' and (AVAILABLE_DATE <= getdate()) and (EXPIRATION_DATE >= getdate() or EXPIRATION_DATE is null) order by START_DATE ASC", (ParentProduct ?? string.Empty).Replace("'", "''"));

                SimpleRequest oSimpleRequestPIDS = new SimpleRequest("PIDS", subProductsQuery, null);
                IResultSet oQueryResultSet1 = TIMSS.Global.App.GetData(oSimpleRequestPIDS);

                // Convert to .NET dataset and load in grid
                DataSet dsSubProducts = oQueryResultSet1.Unpack();
                if (dsSubProducts.Tables.Count > 0)
                {
                    if (dsSubProducts.Tables[0].Rows.Count > 0)
                    {
                        // The ids are joined with commas and then split back into strings. For
                        // example, rows 101 and 205 become "101,205" and then the array "101",
                        // "205".
                        for (int iRow = 0; iRow <= dsSubProducts.Tables[0].Rows.Count - 1; iRow++)
                        {
                            if (iRow > 0) { oSBPid.Append(","); }
                            oSBPid.Append(dsSubProducts.Tables[0].Rows[iRow].Field<decimal>("Product_id"));
                        }
                        string[] subProductIds = oSBPid.ToString().Split(",".ToCharArray());
                        // Only non-empty results are cached. When the query returns no table or no
                        // rows, the method returns null and queries again on the next call.
                        webCache.Insert("GetSelectRequest_GetSubProducts" + ParentProduct, subProductIds);
                        return subProductIds;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// True only when GetWebProductInfo finds the product, which also requires a meeting
        /// product whose registration is still open.
        /// </summary>
        public static bool isValidProduct(long ProductId)
        {
            IProducts oWebProducts = GetWebProductInfo(ProductId);
            if (oWebProducts != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieve the WebProducts Information 
        /// </summary>
        /// <param name="ProductId"></param>
        /// <returns>A WebProducts object containing the web product properties, null if not found</returns>
        public static IProducts GetWebProductInfo(long ProductId)
        {
            //Check in cache 
            Cache webCache = System.Web.HttpRuntime.Cache;
            if (webCache["oWebProducts" + ProductId.ToString()] != null)
            {
                return (IProducts)webCache["oWebProducts" + ProductId.ToString()];
            }
            else
            {
                var oWebProducts = getProductAPI(ProductId);
                // The product is cached and returned only when its first row has a MeetingProduct
                // and the LastRegistrationDate is either unset (DateTime.MinValue) or, plus one
                // day, not yet past. With a date at midnight, the product stays valid until
                // midnight of the next day. A product without a MeetingProduct always gives null.
                if (oWebProducts != null && oWebProducts.Count > 0 && oWebProducts[0] != null
                    && oWebProducts[0].MeetingProduct != null
                    && (oWebProducts[0].MeetingProduct.LastRegistrationDate.AddDays(1) >= DateTime.Now || oWebProducts[0].MeetingProduct.LastRegistrationDate == DateTime.MinValue)  ) //Cache it 
                {
                    webCache.Insert("oWebProducts" + ProductId.ToString(), oWebProducts);// Insert in cache  
                    return oWebProducts;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Fills an updatable Products collection for one id, limited to status A. Raw SQL filter
        /// items, compared against the database's getdate(), keep only rows whose available date
        /// has passed and whose expiration date has not. Nothing is cached here; GetWebProductInfo
        /// does the caching.
        /// </summary>
        public static IProducts getProductAPI(long ProductId)
        {
            IProducts oWebProducts = (IProducts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products");
            oWebProducts.Filter.Add("ProductId", QueryOperatorEnum.EqualTo, ProductId.ToString());
            oWebProducts.Filter.Add("PRODUCT_STATUS_CODE", "A"); //A - Active
            //avail date
            oWebProducts.Filter.Add(new FilterItem("(AVAILABLE_DATE <= getdate())"));
            //exp date
            oWebProducts.Filter.Add(new FilterItem("(EXPIRATION_DATE >= getdate() or EXPIRATION_DATE is null)"));
            oWebProducts.Fill();
            return oWebProducts;
        }

        /// <summary>
        /// Gets whether the session has an OrderMaster within that has not been posted.
        /// This is used to cross-communicate information back into the checkout process.
        /// </summary>        
        internal static MessageResult DoesMasterOrderSessionExists()
        {
            // The new collection is replaced at once by the session entry, and "as" turns anything
            // that is not an IOrderMasters into null.
            IOrderMasters oFormOrder = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderMasters");
            HttpContext webHandle = System.Web.HttpContext.Current;
            oFormOrder = webHandle.Session["OrderMasters"] as IOrderMasters;
            if (oFormOrder != null)
            {
                // A missing session entry and an empty collection both report Session Expired.
                if (oFormOrder.Count > 0)
                {
                    return new MessageResult { Status= true } ;
                }
            }
            return new MessageResult { Status = false, ErrorMessage = "Session Expired" };
        }

        internal static string GetCurrencySymbol(string currencyCode)
        {
            string CurrencySymbol = string.Empty;
            IApplicationCurrency objCurrency = ApplicationDataCache.get_Currency(currencyCode);
            if (objCurrency != null)
            {
                CurrencySymbol = objCurrency.CurrencySymbol;
            }

            // Falls back to the code itself when the currency is unknown or has no symbol, so such
            // a code is returned unchanged.
            return string.IsNullOrEmpty(CurrencySymbol) ? currencyCode : CurrencySymbol;
        }

        internal static IARBatches GetECommerceBatch(ref string ErrorMessage)
        {
            // Only the first organization unit returned for the configured ids is used.
            IApplicationOrganizationUnits oOUs = ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);

            IARBatches batches = null;
            bool Stop = false;
            StringBuilder sbErrorList = new StringBuilder();

            if (oOUs.Count > 0)
            {
                // Any validation issues reported for the batch make the method return null, with
                // their messages joined by <br/> into ErrorMessage.
                batches = oOUs[0].SetCurrentECommerceBatch();

                Stop = batches.ValidationIssues.Count > 0;

                if (Stop)
                {
                    for (int i = 0; i <= batches.ValidationIssues.Count - 1; i++)
                    {
                        sbErrorList.Append(batches.ValidationIssues[i].Message);
                        sbErrorList.Append("<br/>");
                    }

                    ErrorMessage = sbErrorList.ToString();
                }
            }
            else
            {
                // With no organization unit, the result is null and ErrorMessage keeps the value
                // the caller passed in.
                batches = null;
            }

            if (Stop)
            {
                return null;
            }
            else
            {
                return batches;
            }
        }

        internal static string GetDescrOfAppSubCodes(string Subsystem, string Type, string Code, string SubCode)
        {
            //Check in cache 
            Cache webCache = System.Web.HttpRuntime.Cache;

            IApplicationSubcodes oAppSubCodes = (IApplicationSubcodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ApplicationInfo, "ApplicationSubcodes");
            // The key is the method name followed by the four arguments, joined with no separator.
            if (webCache["GetDescrOfAppSubCodes" + Subsystem + Type + Code + SubCode] != null)
            {
                return (string)webCache["GetDescrOfAppSubCodes" + Subsystem + Type + Code + SubCode];
            }
            else
            {
                // Code is matched against NeedTypeCode, and only subcodes marked both available to
                // web and active can match.
                oAppSubCodes.Filter.Add("SubSystem", QueryOperatorEnum.EqualTo, Subsystem);
                oAppSubCodes.Filter.Add("Type", QueryOperatorEnum.EqualTo, Type);
                oAppSubCodes.Filter.Add("NeedTypeCode", QueryOperatorEnum.EqualTo, Code);
                oAppSubCodes.Filter.Add("SubCode", QueryOperatorEnum.EqualTo, SubCode);
                oAppSubCodes.Filter.Add("AvailableToWebFlag", QueryOperatorEnum.EqualTo, "Y");
                oAppSubCodes.Filter.Add("ActiveFlag", QueryOperatorEnum.EqualTo, "Y");
                oAppSubCodes.Fill();
                if (oAppSubCodes != null && oAppSubCodes.Count > 0 && oAppSubCodes[0] != null)
                {
                    // Only the first match's description is cached and returned. No match returns
                    // null, which is not cached.
                    webCache["GetDescrOfAppSubCodes" + Subsystem + Type + Code + SubCode] = oAppSubCodes[0].Description;
                    return oAppSubCodes[0].Description;
                }
                else
                {
                    return null;
                }
            }
        }
        public static void AddInputParamIfNotNull(IStoredProcedureRequest request, string paramName, string paramValue)
        {
            // Null and empty values are both skipped, so no parameter entry is added for them.
            if (string.IsNullOrEmpty(paramValue)) { }
            else
                AddInputParam(request, paramName, paramValue);
        }
        /// <summary>
        /// Each overload adds one input parameter; the overloads differ only in the value type
        /// passed to StoredProcedureParameterItem.
        /// </summary>
        public static void AddInputParam(IStoredProcedureRequest request, string paramName, string paramValue)
        {
            request.InvocationParameters.Add(new StoredProcedureParameterItem(paramName, paramValue, System.Data.ParameterDirection.Input));
        }
        public static void AddInputParam(IStoredProcedureRequest request, string paramName, long paramValue)
        {
            request.InvocationParameters.Add(new StoredProcedureParameterItem(paramName, paramValue, System.Data.ParameterDirection.Input));
        }
        public static void AddInputParam(IStoredProcedureRequest request, string paramName, int paramValue)
        {
            request.InvocationParameters.Add(new StoredProcedureParameterItem(paramName, paramValue, System.Data.ParameterDirection.Input));
        }

        internal static string BaseCurrency
        {
            get
            {
                // Resolved once: the DefaultCurrency appSetting first, otherwise the
                // organization's currency code. If the setting is an empty string and no
                // organization is found, the empty string is kept and never read again. If the
                // setting is missing, the field stays null and the lookup repeats on the next
                // read.
                if (defaultCurrency == null)
                {
                    defaultCurrency = ConfigurationManager.AppSettings["DefaultCurrency"];

                    if (String.IsNullOrEmpty(defaultCurrency))
                    {
                        var appOrg = ApplicationDataCache.get_ApplicationOrganization(OrgId);
                        if (appOrg != null)
                            defaultCurrency = appOrg.CurrencyCodeString;
                    }
                }

                return defaultCurrency;
            }
        }

        internal static string DefaultRateStructures
        {
            get
            {
                // Combines the configured structures. With both set it returns list,member; for
                // example, LIST and MEMBER give "LIST,MEMBER". With only the member value set it
                // returns that value; otherwise it returns the list value, which may be null or
                // empty.
                if (!String.IsNullOrEmpty(ListRateStructure) && !String.IsNullOrEmpty(MemberRateStructure))
                {
                    return listRateStructure + "," + MemberRateStructure;
                }
                else if (!String.IsNullOrEmpty(MemberRateStructure))
                {
                    return MemberRateStructure;
                }
                else
                    return ListRateStructure;
            }
        }
        internal static string Language
        {
            get
            {
                // A missing DefaultLanguage setting leaves the field null, so the setting is read
                // again on every call.
                if (language == null)
                {
                    language = ConfigurationManager.AppSettings["DefaultLanguage"];
                }
                return language;
            }
        }

        internal static string ListRateStructure
        {
            get
            {
                // As with Language, a missing setting keeps the field null and is re-read on each
                // access; an empty setting is kept.
                if (listRateStructure == null)
                {
                    listRateStructure = ConfigurationManager.AppSettings["ListRateStructure"];
                }
                return listRateStructure;
            }
        }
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
