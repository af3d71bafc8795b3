/*
 * Runs SQL Server stored procedures for product listings, product detail, variants, wishlists,
 * favourites, recently viewed items and order quantities, and maps their result rows into App.BO
 * objects. Each database method builds a stored-procedure command on the SqlHelper's connection.
 * It then either opens that connection when it is not open or lets a SqlDataAdapter fill a
 * DataSet, and walks several result sets in their fixed order with NextResult. Several methods
 * read the ASP.NET session for the signed-in customer, the cart or the current order. GetItems
 * keeps its filter lists in the application-wide HttpRuntime cache. Every database method catches
 * its own exceptions, logs them and returns null, a partly filled list or -101 instead of
 * throwing.
 */
using App.BO;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using App.Common;
using System.Data;
using System.Configuration;
using System.Web;
using System.Linq;
using AppCodeParameters = EVROLIN.Data.AppCodeParameters;

namespace Shopping.Data
{
    /// <summary>
    /// Data-access class for the shopping pages. All methods on one instance share the SqlHelper
    /// created in the constructor and issue their commands on its objConnection. Each using block
    /// over that connection disposes the object it was handed when the block ends.
    /// </summary>
    public class clsProductsDAL
    {
        /// <summary>
        /// Shared helper that supplies objConnection and the SetParametersIn and SetParametersOut
        /// parameter builders used by every command in this class.
        /// </summary>
        SqlHelper objSQLHelper;
        /// <summary>
        /// Timestamp text written into error logs. It is set once in the constructor, so every log
        /// line that includes it shows when this instance was created, not when the failure
        /// happened.
        /// </summary>
        string USDate;

        public clsProductsDAL()
        {
            objSQLHelper = new SqlHelper();
            // DateTime.Now.ToString() formats with the current thread culture, so the logged date
            // format follows the server's culture settings.
            USDate = DateTime.Now.ToString();
        }

        #region -- Product Items --

        /// <summary>
        /// Returns the filter lists (formats, categories, topics) together with the caller's
        /// session info. The three lists come from sp_GetItems only when the cache has no
        /// "FilterItems" entry; later calls from any request reuse the cached lists. If anything
        /// throws, the error is logged and the method returns null.
        /// </summary>
        public Items GetItems()
        {
            // Match for the current format row. FirstOrDefault reassigns it on every row, so a row
            // without a match gets null rather than the previous row's match. When the app-code
            // list is null, it stays null and the raw descriptions are used.
            AppCodeParameters paramList = null;
            try
            {
                // Code/description pairs for product classes, read through AppProvider; they are
                // consulted below to relabel format rows while the lists are being built.
                List<AppCodeParameters> parameters = AppProvider.APIGetAppCodes("INV", "PRODUCT_CLASS");
                Items listitems = new Items();

                // Application-wide cache shared by all users. For that reason the cached Items
                // object must not carry one caller's session data, which is why the return path
                // builds a copy.
                System.Web.Caching.Cache Cache = HttpRuntime.Cache;
                string CacheKey = "FilterItems";
                // Cache hit: the stored lists are reused as they are, including the UniqueId
                // values generated when they were built, so those ids stay the same across
                // requests until the entry leaves the cache.
                if (Cache[CacheKey] != null)
                {
                    listitems = (Items)Cache[CacheKey];
                }
                else
                {
                    List<App.BO.Format> formats = new List<App.BO.Format>();
                    List<App.BO.Category> categories = new List<App.BO.Category>();
                    List<App.BO.Topic> topics = new List<App.BO.Topic>();

                    // The SubsystemKeys app setting is passed unchanged as @subsystems. It is read
                    // only on a cache miss, so a changed setting shows up only after the cached
                    // entry is gone.
                    string SubsystemKeys = ConfigurationManager.AppSettings["SubsystemKeys"];

                    // Leaving this block disposes the connection object it was given, after all
                    // three result sets have been read.
                    using (objSQLHelper.objConnection)
                    {
                        // sp_GetItems must return three result sets in this order: formats (ID,
                        // Description), categories (ID, Name), topics (ID, Description, code). The
                        // two NextResult calls below rely on that order; a reordered procedure
                        // would map rows into the wrong lists or fail on missing columns.
                        SqlCommand objCmd = new SqlCommand("sp_GetItems", objSQLHelper.objConnection);

                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@subsystems", SubsystemKeys, SqlDbType.NVarChar));
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // The state check avoids calling Open on an already open connection, which
                        // SqlConnection rejects with InvalidOperationException.
                        if (objSQLHelper.objConnection.State != ConnectionState.Open)
                        {
                            objSQLHelper.objConnection.Open();
                        }
                        SqlDataReader dr = objCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            // Treats the row's Description as a code and compares it without
                            // regard to case. For example, a row with Description "print" and an
                            // app code whose Code is "PRINT" takes that app code's Description as
                            // its label. With no match, the raw column text is shown.
                            if (parameters != null)
                                paramList = parameters.Where(x => x.Code.ToUpper() == dr["Description"].ToString().ToUpper()).FirstOrDefault();
                            string formatdescription = paramList != null ? paramList.Description : dr["Description"].ToString();
                            // Each format gets a fresh Guid as UniqueId. FormatId is parsed from
                            // the ID column's text, so a NULL or non-numeric ID throws, nothing is
                            // cached, and the whole call returns null.
                            formats.Add(new App.BO.Format()
                            {
                                UniqueId = Guid.NewGuid().ToString(),
                                FormatId = int.Parse(dr["ID"].ToString()),
                                Description = formatdescription,
                            });
                        }
                        // Advances to the second result set, the categories. Dropping this call
                        // would make the next loop read further format rows with the category
                        // mapping.
                        dr.NextResult();
                        while (dr.Read())
                        {
                            categories.Add(new App.BO.Category()
                            {
                                UniqueId = Guid.NewGuid().ToString(),
                                CategoryId = int.Parse(dr["ID"].ToString()),
                                CategoryName = dr["Name"].ToString(),
                            });
                        }
                        // Third result set: topics, which also carry the code column copied into
                        // TopicCode.
                        dr.NextResult();
                        while (dr.Read())
                        {
                            topics.Add(new App.BO.Topic()
                            {
                                UniqueId = Guid.NewGuid().ToString(),
                                TopicID = int.Parse(dr["ID"].ToString()),
                                TopicDescription = dr["Description"].ToString(),
                                TopicCode = dr["code"].ToString(),
                            });
                        }
                    }
                    // Lists reach the cache only after all three sets were read without error. A
                    // failure earlier leaves the cache without the entry, so the next call queries
                    // the database again.
                    listitems.Categories = categories;
                    listitems.Formats = formats;
                    listitems.Topics = topics;
                    // Insert without expiration or dependency keeps the entry until ASP.NET evicts
                    // it or the application restarts. Database changes to formats, categories or
                    // topics are not seen before then. A second request that misses at the same
                    // time simply overwrites the entry with an equal one.
                    Cache.Insert(CacheKey, listitems);
                }
                // The session data of the current caller goes on a copy, never on the Items object
                // held in the cache.
                listitems = new Items() { Categories = listitems.Categories, Formats = listitems.Formats, Topics = listitems.Topics, SessionInfos = GetCustomerSessionInfo() };
                return listitems;
            }
            catch (Exception ex)
            {
                // The log text starts with a line feed and a carriage return (chars 10 and 13),
                // then the construction-time date. The exception itself is passed separately to
                // AppLog.Write.
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Returns a list describing the current caller from the ASP.NET session. Without a "token"
        /// entry, the list holds one SessionInfo whose fields are all empty strings. If reading the
        /// session throws, the error is logged and the list comes back empty.
        /// </summary>
        public List<App.BO.SessionInfo> GetCustomerSessionInfo()
        {
            List<App.BO.SessionInfo> sessioninfo = new List<App.BO.SessionInfo>();
            try
            {
                string customerId = string.Empty;
                string custName = string.Empty;
                string Token = string.Empty;
                string CustomerIsMember = string.Empty;

                // Presence of "token" is the sign-in test here. Once it is set, CustomerDetails
                // and CustomerName must be present too: if either is missing, the member access or
                // ToString throws, the catch logs it, and the Add below never runs, so the result
                // is an empty list.
                if (HttpContext.Current.Session["token"] != null)
                {
                    Customer customer = (Customer)HttpContext.Current.Session["CustomerDetails"];
                    customerId = customer.MasterCustomerId;
                    custName = HttpContext.Current.Session["CustomerName"].ToString();
                    Token = HttpContext.Current.Session["token"].ToString();
                    // IsMember takes the stored CustomerIsMember text, "2" when a signed-in
                    // session lacks that entry, or an empty string for callers without a token.
                    CustomerIsMember = HttpContext.Current.Session["CustomerIsMember"] != null ?
                                       Convert.ToString(HttpContext.Current.Session["CustomerIsMember"]) : "2";
                }
                sessioninfo.Add(new App.BO.SessionInfo()
                {
                    Token = Token,
                    CustomerId = customerId,
                    CustomerName = custName,
                    IsMember = CustomerIsMember
                });
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
            }
            return sessioninfo;
        }
        #endregion

        #region -- Product list --

        /// <summary>
        /// Runs sp_GetProducts with the search condition and the signed-in customer's id, and maps
        /// each row into a Product. On failure it logs the error and returns the rows mapped so far
        /// rather than null, so one bad row cuts the result short instead of emptying it.
        /// </summary>
        public List<App.BO.Product> GetProducts(string SearchCondition)
        {
            List<App.BO.Product> ProductsList = new List<App.BO.Product>();
            try
            {
                string customerId = string.Empty;
                // Sign-in is judged here by "CustomerName", not by "token" as in
                // GetCustomerSessionInfo. An anonymous caller sends an empty string as
                // @PCustomerID. If CustomerName is set but CustomerDetails is not, reading
                // MasterCustomerId throws and an empty list is returned.
                if (HttpContext.Current.Session["CustomerName"] != null)
                {
                    Customer customer = (Customer)HttpContext.Current.Session["CustomerDetails"];
                    customerId = customer.MasterCustomerId;
                }
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_GetProducts", objSQLHelper.objConnection);

                    // The search condition travels as an NVarChar parameter value, not as part of
                    // the command text.
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pSearchCondition", SearchCondition, SqlDbType.NVarChar));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@PCustomerID", customerId, SqlDbType.NVarChar));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }
                    SqlDataReader dr = objCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Per-row defaults: when a guarded column below holds DBNull, the value
                        // stays 0, false or an empty string. Otherwise the text is parsed, so
                        // non-numeric text in a guarded numeric column still throws.
                        float price = 0, memberPrice = 0, rating = 0; ;
                        bool IsCustombool = false;
                        int stockAvailable = 0, AvailableInQty = 0,discount = 0;
                        string formats = "", categories = "", topics = "", TopicCategoryIds = "", TopicCode = "", SubSystem="";
                        if (dr["Price"] != DBNull.Value)
                        {
                            price = Single.Parse(dr["Price"].ToString());
                        }
                        if (dr["MemberPrice"] != DBNull.Value)
                        {
                            memberPrice = Single.Parse(dr["MemberPrice"].ToString());
                        }
                        if (dr["StockAvailable"] != DBNull.Value)
                        {
                            stockAvailable = int.Parse(dr["StockAvailable"].ToString());
                        }
                        if (dr["AvailableInQty"] != DBNull.Value)
                        {
                            AvailableInQty = int.Parse(dr["AvailableInQty"].ToString());
                        }
                        if (dr["Rating"] != DBNull.Value)
                        {
                            rating = Single.Parse(dr["Rating"].ToString());
                        }
                        // Formats, Categories and Topics are kept as the procedure's strings
                        // without splitting; each Product carries them as single text values.
                        if (dr["Formats"] != DBNull.Value)
                        {
                            formats = dr["Formats"].ToString();
                        }
                        if (dr["Categories"] != DBNull.Value)
                        {
                            categories = dr["Categories"].ToString();
                        }
                        if (dr["Topics"] != DBNull.Value)
                        {
                            topics = dr["Topics"].ToString();
                        }
                        if (dr["TopicCategoryIds"] != DBNull.Value)
                        {
                            TopicCategoryIds = dr["TopicCategoryIds"].ToString();
                        }
                        if (dr["TopicCode"] != DBNull.Value)
                        {
                            TopicCode = dr["TopicCode"].ToString();
                        }
                        if (dr["SubSystem"] != DBNull.Value)
                        {
                            SubSystem = dr["SubSystem"].ToString();
                        }
                        if (dr["IsCustom"] != DBNull.Value)
                        {
                            // Convert.ToBoolean on a string accepts only "True" or "False" (any
                            // case, surrounding spaces ignored). IsCustom text of "1" therefore
                            // throws here, whereas GetProducts(long) maps "0" and "1" itself.
                            IsCustombool = Convert.ToBoolean(dr["IsCustom"].ToString());
                        }
                        if (dr["Discount"] != DBNull.Value)
                        {
                            // Discount is rounded with Math.Round's default round-half-to-even
                            // rule: 12.5 becomes 12, 13.5 becomes 14 and 12.6 becomes 13. The
                            // rounded double's text is then parsed as an int, so a value outside
                            // the Int32 range throws.
                            discount = int.Parse(Math.Round(Convert.ToDouble(dr["Discount"])).ToString());
                        }
                        // ProductImage joins the ImagePath setting and ThumbImage with a slash:
                        // "/images" and "a.jpg" give "/images/a.jpg". Columns not guarded above,
                        // such as Rating, ParentProductId or IsNew, are parsed from their text, so
                        // a NULL there gives an empty string that Parse rejects and ends the loop.
                        // PreorderAvailableDate is kept only if it lies after the current server
                        // time; a NULL or past date becomes null.
                        ProductsList.Add(new App.BO.Product()
                        {
                            ProductId = int.Parse(dr["ID"].ToString()),
                            ProductName = dr["Name"].ToString(),
                            Price = price,
                            MemberPrice = memberPrice,
                            CartDescription = dr["CartDesc"].ToString(),
                            ShortDescription = dr["ShortDesc"].ToString(),
                            LongDescription = dr["LongDesc"].ToString(),
                            StockAvailable = stockAvailable,
                            AvailableQty = AvailableInQty,
                            ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                            Rating = float.Parse(dr["Rating"].ToString()),
                            RatingCount = Convert.ToInt32(dr["RatingCount"].ToString()),
                            IsMemberOnly = bool.Parse(dr["IsMemberOnly"].ToString()),
                            TopicCategoryIds = TopicCategoryIds,
                            Formats = formats,
                            Categories = categories,
                            Topics = topics,
                            TopicCode = TopicCode,
                            IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString()),
                            IsUmbrellaProduct = bool.Parse(dr["IsUmbrellaProduct"].ToString()),
                            ParentProductId = int.Parse(dr["ParentProductId"].ToString()),
                            IsFeatureProduct = bool.Parse(dr["IsFeatureProduct"].ToString()),
                            MinListPrice = float.Parse(dr["MinListPrice"].ToString()),
                            MaxListPrice = float.Parse(dr["MaxListPrice"].ToString()),
                            MinMemberPrice = float.Parse(dr["MinMemberPrice"].ToString()),
                            MaxMemberPrice = float.Parse(dr["MaxMemberPrice"].ToString()),
                            SubSystem = SubSystem,
                            ProductCode = dr["ProductCode"].ToString(),
                            Format = dr["Format"].ToString(),
                            BackorderAvailable = bool.Parse(dr["BackorderAvailable"].ToString()),
                            Inventoried = Convert.ToBoolean(dr["IsInventoried"]),
                            Discontinued = bool.Parse(dr["Discontinued"].ToString()),
                            Discount = discount,
                            IsCustom = IsCustombool,
                            IsNew = bool.Parse(dr["IsNew"].ToString()),
                            IsForthcoming = bool.Parse(dr["IsForthcoming"].ToString()),
                            PreorderAvailable = bool.Parse(dr["PreorderAvailable"].ToString()),
                            PreorderAvailableDate = dr["PreorderAvailableDate"] == DBNull.Value ? null : Convert.ToDateTime(dr["PreorderAvailableDate"]) > DateTime.Now ? (DateTime?)Convert.ToDateTime(dr["PreorderAvailableDate"]) : null
                        });
                    }
                    // A result set with no rows returns an empty list, not null.
                    return ProductsList;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // Callers receive the rows mapped before the failure; only the log shows that the
                // list may be incomplete.
                return ProductsList;
            }
        }

        #endregion

        #region -- Product Detail --

        /// <summary>
        /// Loads one product with sp_GetProdcutsById. The first result set fills the Product and
        /// the second its Components. Stock is reported net of the quantity already in this
        /// session's cart. An id with no rows gives a default Product with an empty component list.
        /// If anything throws, the error is logged and the method returns null.
        /// </summary>
        public App.BO.Product GetProducts(long ProductId)
        {
            try
            {
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_GetProdcutsById", objSQLHelper.objConnection);

                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", ProductId.ToString(), SqlDbType.BigInt));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }
                    SqlDataReader dr = objCmd.ExecuteReader();

                    App.BO.Product products = new App.BO.Product();
                    Components components = new Components();
                    // Cart kept in the session under "AddToCartProducts". The as-cast yields null
                    // when the entry is absent or of another type, and then nothing is subtracted
                    // from stock.
                    List<Cart> cartList = HttpContext.Current.Session["AddToCartProducts"] as List<App.BO.Cart>;
                    // Each row overwrites the same Product object, so if the first result set has
                    // several rows, the last one wins.
                    while (dr.Read())
                    {
                        float price = 0, memberPrice = 0, rating = 0;
                        bool IsCustom = false;
                        int stockAvailable = 0;
                        int quantity = 0;
                        int AvailableInQty = 0,discount=0;
                        if (cartList != null)
                        {
                            // Takes the first cart line for this product id. A cart line whose
                            // product is null makes the lambda throw, and the method then returns
                            // null.
                            var cartItem = cartList.Where(x => x.product.ProductId == ProductId).FirstOrDefault();
                            if (cartItem != null)
                            {
                                quantity = cartItem.Quantity;
                            }
                        }
                        string[] productImgs = null;
                        if (dr["Price"] != DBNull.Value)
                        {
                            price = Single.Parse(dr["Price"].ToString());
                        }
                        if (dr["MemberPrice"] != DBNull.Value)
                        {
                            memberPrice = Single.Parse(dr["MemberPrice"].ToString());
                        }
                        if (dr["StockAvailable"] != DBNull.Value)
                        {
                            stockAvailable = int.Parse(dr["StockAvailable"].ToString());
                        }
                        if (dr["AvailableInQty"] != DBNull.Value)
                        {
                            AvailableInQty = int.Parse(dr["AvailableInQty"].ToString());
                        }
                        if (dr["Rating"] != DBNull.Value)
                        {
                            rating = Single.Parse(dr["Rating"].ToString());
                        }
                        if (dr["ProductImages"] != DBNull.Value)
                        {
                            // Commas at both ends are trimmed before splitting, so ",a.jpg,b.jpg,"
                            // gives two entries, each prefixed with the ImagePath setting and a
                            // slash. Commas inside the list still split: "a.jpg,,b.jpg" gives
                            // three entries, the middle one being the path and slash alone.
                            productImgs = dr["ProductImages"].ToString().Trim(',').Split(',');
                            for (int i = 0; i < productImgs.Length; i++)
                            {
                                productImgs[i] = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + productImgs[i];
                            }
                        }
                        if (dr["IsCustom"] != DBNull.Value)
                        {
                            // IsCustom accepts "0" and "1" as well as the strings Boolean.Parse
                            // takes, such as "True" or "false". Any other text throws, and the
                            // method returns null.
                            if (dr["IsCustom"].ToString() == "0")
                                IsCustom = false;
                            else if (dr["IsCustom"].ToString() == "1")
                                IsCustom = true;
                            else
                                IsCustom = Boolean.Parse(dr["IsCustom"].ToString());
                        }
                        if (dr["Discount"] != DBNull.Value)
                        {
                            discount = int.Parse(Math.Round(Convert.ToDouble(dr["Discount"])).ToString());
                        }
                        products.ProductId = int.Parse(dr["ID"].ToString());
                        products.ProductName = dr["Name"].ToString();
                        products.Price = price;
                        products.MemberPrice = memberPrice;
                        products.CartDescription = dr["CartDesc"].ToString();
                        products.ShortDescription = dr["ShortDesc"].ToString();
                        products.LongDescription = dr["LongDesc"].ToString();
                        // Net stock equals the column value minus this session's cart quantity:
                        // stock 10 with 3 in the cart shows 7. If the cart holds more than the
                        // stock, the result goes below zero.
                        products.StockAvailable = stockAvailable - quantity;
                        products.AvailableQty = AvailableInQty;
                        products.ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString();
                        // From here on, columns are parsed without DBNull guards. A NULL in any of
                        // them makes Parse throw on the empty string, and the whole call returns
                        // null.
                        products.Rating = float.Parse(dr["Rating"].ToString());
                        products.RatingCount = Convert.ToInt32(dr["RatingCount"].ToString());
                        products.IsMemberOnly = bool.Parse(dr["IsMemberOnly"].ToString());
                        products.ProductGalleryImgs = productImgs;
                        products.IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString());
                        products.IsUmbrellaProduct = bool.Parse(dr["IsUmbrellaProduct"].ToString());
                        products.ParentProductId = int.Parse(dr["ParentProductId"].ToString());
                        products.MinListPrice = float.Parse(dr["MinListPrice"].ToString());
                        products.MaxListPrice = float.Parse(dr["MaxListPrice"].ToString());
                        products.MinMemberPrice = float.Parse(dr["MinMemberPrice"].ToString());
                        products.MaxMemberPrice = float.Parse(dr["MaxMemberPrice"].ToString());
                        products.SubSystem = dr["SubSystem"].ToString();
                        products.ProductCode = dr["ProductCode"].ToString();
                        products.BackorderAvailable = bool.Parse(dr["BackorderAvailable"].ToString());
                        products.Discontinued = bool.Parse(dr["Discontinued"].ToString());
                        products.Option1 = dr["Option1"].ToString();
                        products.Option2 = dr["Option2"].ToString();
                        products.IsCustom = IsCustom;
                        products.Discount = discount;
                        products.Inventoried = Convert.ToBoolean(dr["IsInventoried"]);
                        products.Format = dr["Format"] != null ? dr["Format"].ToString() : "";
                        products.PreorderAvailable = bool.Parse(dr["PreorderAvailable"].ToString());
                        // The preorder date survives only if it lies after the current server
                        // time. A product dated yesterday therefore shows no preorder date even
                        // when PreorderAvailable is true.
                        products.PreorderAvailableDate = dr["PreorderAvailableDate"] == DBNull.Value ? null : Convert.ToDateTime(dr["PreorderAvailableDate"]) > DateTime.Now ? (DateTime?)Convert.ToDateTime(dr["PreorderAvailableDate"]) : null;
                    }
                    // Second result set: the product's components. The list is created before
                    // reading, so Component is non-null on every returned product even when that
                    // set is empty.
                    dr.NextResult();
                    products.Component = new List<Components>();
                    while (dr.Read())
                    {
                        bool isMainProduct = false;
                        // The flag becomes true only when the column's text is exactly "1".
                        if (dr["IsUmbrellaProduct"].ToString() == "1")
                            isMainProduct = true;
                        int componentstockAvailable = 0;
                        // Component stock defaults to 0 on NULL and, unlike the main product's
                        // stock, is not reduced by the cart quantity.
                        if (dr["StockAvailable"] != DBNull.Value)
                            componentstockAvailable = int.Parse(dr["StockAvailable"].ToString());
                        products.Component.Add(new Components()
                        {
                            ProductID = int.Parse(dr["ProductID"].ToString()),
                            ComponentID = int.Parse(dr["ComponentID"].ToString()),
                            ComponentName = dr["ComponentName"].ToString(),
                            BackorderAvailable = bool.Parse(dr["BackorderAvailable"].ToString()),
                            Discontinued = bool.Parse(dr["Discontinued"].ToString()),
                            IsUmbrellaProduct = isMainProduct,
                            StockAvailable = componentstockAvailable,
                            NoOfQtyInKit = dr["ComponentQty"] != DBNull.Value ? Convert.ToInt32(dr["ComponentQty"]) : 0,
                            AvailableInQuantitiesOf = dr["NumberInStock"] != DBNull.Value ? Convert.ToInt32(dr["NumberInStock"]) : 0,
                            IsMainProduct = Convert.ToBoolean(dr["IsMainProduct"]),
                            Inventoried = Convert.ToBoolean(dr["IsInventoried"])
                        }
                        );
                    }
                    return products;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }
        #endregion

        #region -- WishList --
        public int SaveWishList(long ProductId, string CustomerID, int OperationType)
        {
            try
            {
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_WishList_CRUD", objSQLHelper.objConnection);
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", ProductId.ToString(), SqlDbType.BigInt));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pCustomerID", CustomerID.ToString(), SqlDbType.NVarChar));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@poperation_type", OperationType.ToString(), SqlDbType.Int));
                    // After ExecuteNonQuery, this output parameter's value becomes the method's
                    // result.
                    objCmd.Parameters.Add(objSQLHelper.SetParametersOut("@opreturn_status", ProductId.ToString(), System.Data.SqlDbType.Int));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }

                    objCmd.ExecuteNonQuery();
                    // The status is converted through its text. A DBNull output gives an empty
                    // string, Convert.ToInt32 throws on it, and the catch returns -101.
                    return Convert.ToInt32(objCmd.Parameters["@opreturn_status"].Value.ToString());
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // -101 is the failure code for this class's int-returning methods;
                // RemoveFavouriteItem returns the same value.
                return -101;
            }
        }

        /// <summary>
        /// Reads a wishlist through sp_WishList_CRUD with operation 3 and product 0, and maps each
        /// row to a Product that carries list and member price ranges. An empty wishlist returns an
        /// empty list. If anything throws, the error is logged and the method returns null.
        /// </summary>
        public List<App.BO.Product> GetWishListItems(string CustomerID)
        {
            try
            {
                // The customer key sent to the procedure comes from the session. It is the
                // CustomerDetails master id when CustomerName is set, and "0" otherwise.
                string masterId = "0";
                if (HttpContext.Current.Session["CustomerName"] != null)
                {
                    Customer customer = (Customer)HttpContext.Current.Session["CustomerDetails"];
                    masterId = customer.MasterCustomerId;
                }
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_WishList_CRUD", objSQLHelper.objConnection);
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", "0", SqlDbType.BigInt));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pCustomerID", masterId, SqlDbType.NVarChar));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@poperation_type", "3", SqlDbType.Int));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersOut("@opreturn_status", "0", System.Data.SqlDbType.Int));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }
                    SqlDataReader dr = objCmd.ExecuteReader();

                    List<App.BO.Product> whistlist = new List<App.BO.Product>();
                    while (dr.Read())
                    {
                        // Unlike GetProducts, this method guards the four min/max price columns
                        // against DBNull and defaults them to 0.
                        float price = 0, memberPrice = 0, rating = 0, minListPrice = 0, maxListPrice = 0, minMemberPrice = 0, maxMemberPrice = 0;
                        int stockAvailable = 0;
                        int AvailableInQty = 0;
                        if (dr["Price"] != DBNull.Value)
                        {
                            price = Single.Parse(dr["Price"].ToString());
                        }
                        if (dr["MemberPrice"] != DBNull.Value)
                        {
                            memberPrice = Single.Parse(dr["MemberPrice"].ToString());
                        }
                        if (dr["MinListPrice"] != DBNull.Value)
                        {
                            minListPrice = Single.Parse(dr["MinListPrice"].ToString());
                        }
                        if (dr["MaxListPrice"] != DBNull.Value)
                        {
                            maxListPrice = Single.Parse(dr["MaxListPrice"].ToString());
                        }
                        if (dr["MinMemberPrice"] != DBNull.Value)
                        {
                            minMemberPrice = Single.Parse(dr["MinMemberPrice"].ToString());
                        }
                        if (dr["MaxMemberPrice"] != DBNull.Value)
                        {
                            maxMemberPrice = Single.Parse(dr["MaxMemberPrice"].ToString());
                        }
                        if (dr["StockAvailable"] != DBNull.Value)
                        {
                            stockAvailable = int.Parse(dr["StockAvailable"].ToString());
                        }
                        if (dr["AvailableInQty"] != DBNull.Value)
                        {
                            AvailableInQty = int.Parse(dr["AvailableInQty"].ToString());
                        }
                        if (dr["Rating"] != DBNull.Value)
                        {
                            rating = Single.Parse(dr["Rating"].ToString());
                        }
                        // Only a subset of Product fields is filled; the other properties keep
                        // their defaults. Rating, RatingCount and the boolean flags are parsed
                        // without DBNull guards, so a NULL there throws and the method returns
                        // null.
                        whistlist.Add(new App.BO.Product()
                        {
                            ProductId = int.Parse(dr["ID"].ToString()),
                            ProductName = dr["Name"].ToString(),
                            Price = price,
                            MemberPrice = memberPrice,
                            MinListPrice = minListPrice,
                            MaxListPrice = maxListPrice,
                            MinMemberPrice = minMemberPrice,
                            MaxMemberPrice = maxMemberPrice,
                            CartDescription = dr["CartDesc"].ToString(),
                            ShortDescription = dr["ShortDesc"].ToString(),
                            LongDescription = dr["LongDesc"].ToString(),
                            StockAvailable = stockAvailable,
                            AvailableQty = AvailableInQty,
                            ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                            Rating = float.Parse(dr["Rating"].ToString()),
                            RatingCount = Convert.ToInt32(dr["RatingCount"].ToString()),
                            IsMemberOnly = bool.Parse(dr["IsMemberOnly"].ToString()),
                            IsUmbrellaProduct = bool.Parse(dr["IsUmbrellaProduct"].ToString()),
                            IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString())
                        }
                        );
                    }

                    return whistlist;
                }

            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }
        #endregion

        #region -- Update Qty --

        /// <summary>
        /// Applies the order held in the session under "OrderProducts" by running sp_UpdateQuanties
        /// once per ordered product with its id, its quantity, the order reference and the customer
        /// id. Returns "Updated" after every call has run. If anything throws, the error is logged
        /// and the method returns null.
        /// </summary>
        public string UpdateQuanties(string StrOrderRef, string CustomerID)
        {
            try
            {
                // The as-cast gives null when the session holds no OrderSummary. Reading Products
                // then throws, and the method returns null before any database call.
                App.BO.OrderSummary objorder = HttpContext.Current.Session["OrderProducts"] as App.BO.OrderSummary;
                using (objSQLHelper.objConnection)
                {
                    string Val = string.Empty;
                    // An order with no products runs no command and still returns "Updated". If
                    // product k throws, the commands for the products before it have already
                    // executed, and this method does not reverse them.
                    for (int i = 0; i < objorder.Products.Count; i++)
                    {
                        SqlCommand objCmd = new SqlCommand("sp_UpdateQuanties", objSQLHelper.objConnection);
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@intProductId", objorder.Products[i].ProductID.ToString(), SqlDbType.BigInt));
                        // Each product's Quantity is passed in the parameter named
                        // @intStockAvailable, together with its ProductID.
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@intStockAvailable", objorder.Products[i].Quantity.ToString(), SqlDbType.BigInt));
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@nvarOrderReferenceNumber", StrOrderRef, SqlDbType.NVarChar));
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@nvarCustomerID", CustomerID, SqlDbType.NVarChar));
                        objCmd.CommandType = CommandType.StoredProcedure;
                        if (objSQLHelper.objConnection.State != ConnectionState.Open)
                        {
                            objSQLHelper.objConnection.Open();
                        }
                        // Each product gets a new command on the same connection, which stays open
                        // across iterations after the first Open.
                        Val = objCmd.ExecuteNonQuery().ToString();
                    }
                    return "Updated";

                }

            }
            catch (Exception ex)
            {
                // Unlike the other methods, this log call passes an empty message, without the
                // construction-time date.
                AppLog.Write("", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }
        #endregion

        #region -- Umbrella Products --
        /// <summary>
        /// Lists the sub-products of an umbrella product via sp_GetUmbrellProductsById, one
        /// UmbrellaSubProduct per row with gallery images. Returns an empty list when there are no
        /// rows. If anything throws, the error is logged and the method returns null.
        /// </summary>
        public List<App.BO.UmbrellaSubProduct> GetUmbrellProducts(long ProductId)
        {
            try
            {
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_GetUmbrellProductsById", objSQLHelper.objConnection);

                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", ProductId.ToString(), SqlDbType.BigInt));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }
                    SqlDataReader dr = objCmd.ExecuteReader();

                    List<App.BO.UmbrellaSubProduct> procuctList = new List<App.BO.UmbrellaSubProduct>();
                    while (dr.Read())
                    {
                        string[] productImgs = null;
                        float price = 0;
                        float memberPrice = 0;
                        float rating = 0;
                        int stockAvailable = 0, AvailableInQty = 0;
                        if (dr["Price"] != DBNull.Value)
                        {
                            price = Single.Parse(dr["Price"].ToString());
                        }
                        if (dr["MemberPrice"] != DBNull.Value)
                        {
                            memberPrice = Single.Parse(dr["MemberPrice"].ToString());
                        }
                        if (dr["StockAvailable"] != DBNull.Value)
                        {
                            stockAvailable = int.Parse(dr["StockAvailable"].ToString());
                        }
                        if (dr["AvailableInQty"] != DBNull.Value)
                        {
                            AvailableInQty = int.Parse(dr["AvailableInQty"].ToString());
                        }
                        if (dr["Rating"] != DBNull.Value)
                        {
                            rating = Single.Parse(dr["Rating"].ToString());
                        }
                        if (dr["ProductImages"] != DBNull.Value)
                        {
                            // The image list is split without trimming commas first. A leading or
                            // trailing comma therefore yields an entry that is just the ImagePath
                            // setting and a slash: ",a.jpg" gives two entries.
                            productImgs = dr["ProductImages"].ToString().Split(',');
                            for (int i = 0; i < productImgs.Length; i++)
                            {
                                productImgs[i] = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + productImgs[i];
                            }
                        }
                        // Rating and the flag columns are parsed without DBNull guards. A NULL
                        // there throws, and the call returns null.
                        procuctList.Add(new App.BO.UmbrellaSubProduct()
                        {
                            ProductId = int.Parse(dr["ID"].ToString()),
                            ProductName = dr["Name"].ToString(),
                            Price = price,
                            MemberPrice = memberPrice,
                            CartDescription = dr["CartDesc"].ToString(),
                            ShortDescription = dr["ShortDesc"].ToString(),
                            LongDescription = dr["LongDesc"].ToString(),
                            StockAvailable = stockAvailable,
                            AvailableQty = AvailableInQty,
                            ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                            Rating = float.Parse(dr["Rating"].ToString()),
                            IsMemberOnly = bool.Parse(dr["IsMemberOnly"].ToString()),
                            IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString()),
                            ProductGalleryImgs = productImgs
                        });
                    }

                    return procuctList;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Loads a product's variants with sp_GetSubProduectDetailsProdcutsById and packs three
        /// result sets, in this order, into one SubProductList: the variant rows, then the Option1
        /// choices, then the Option2 choices. If anything throws, the error is logged and the
        /// method returns null.
        /// </summary>
        public App.BO.SubProductList GetSubProductDetails(long ProductId)
        {
            try
            {
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_GetSubProduectDetailsProdcutsById", objSQLHelper.objConnection);
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", ProductId.ToString(), SqlDbType.BigInt));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }
                    SqlDataReader dr = objCmd.ExecuteReader();
                    List<App.BO.UmbrellaSubProduct> procuctList = new List<App.BO.UmbrellaSubProduct>();
                    List<SubProductOption1> subProduct01 = new List<SubProductOption1>();
                    List<SubProductOption2> subProduct02 = new List<SubProductOption2>();
                    SubProductList subProductList = new SubProductList();
                    while (dr.Read())
                    {
                        string[] productImgs = null;
                        float price = 0;
                        float memberPrice = 0;
                        float rating = 0;
                        int stockAvailable = 0, AvailableInQty = 0;
                        if (dr["Price"] != DBNull.Value)
                        {
                            price = Single.Parse(dr["Price"].ToString());
                        }
                        if (dr["MemberPrice"] != DBNull.Value)
                        {
                            memberPrice = Single.Parse(dr["MemberPrice"].ToString());
                        }
                        // Variant stock comes from the NumberInstock column rather than the
                        // StockAvailable column used by the other methods.
                        if (dr["NumberInstock"] != DBNull.Value)
                        {
                            stockAvailable = int.Parse(dr["NumberInstock"].ToString());
                        }
                        if (dr["AvailableInQty"] != DBNull.Value)
                        {
                            AvailableInQty = int.Parse(dr["AvailableInQty"].ToString());
                        }
                        if (dr["Rating"] != DBNull.Value)
                        {
                            rating = Single.Parse(dr["Rating"].ToString());
                        }
                        if (dr["ProductImages"] != DBNull.Value)
                        {
                            // The split works the same way as in GetUmbrellProducts, without
                            // trimming commas at the ends.
                            productImgs = dr["ProductImages"].ToString().Split(',');
                            for (int i = 0; i < productImgs.Length; i++)
                            {
                                productImgs[i] = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + productImgs[i];
                            }
                        }
                        // Column names differ from the product procedures: ProductId,
                        // ProductShortName, ShortDescription, LongDescription and MembersOnly.
                        // CartDescription is always set to an empty string. IsCustom and
                        // IsInventoried go through bool.Parse, so their text must be "True" or
                        // "False". A preorder date is kept only when it lies after the current
                        // time.
                        procuctList.Add(new App.BO.UmbrellaSubProduct()
                        {
                            ProductId = int.Parse(dr["ProductId"].ToString()),
                            ProductCode = dr["ProductCode"].ToString(),
                            ProductName = dr["ProductShortName"].ToString(),
                            Price = price,
                            MemberPrice = memberPrice,
                            CartDescription = "",
                            ShortDescription = dr["ShortDescription"].ToString(),
                            LongDescription = dr["LongDescription"].ToString(),
                            StockAvailable = stockAvailable,
                            AvailableQty = AvailableInQty,
                            ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                            Rating = float.Parse(dr["Rating"].ToString()),
                            RatingCount = Convert.ToInt32(dr["RatingCount"].ToString()),
                            IsMemberOnly = bool.Parse(dr["MembersOnly"].ToString()),
                            IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString()),
                            ProductGalleryImgs = productImgs,
                            Option1Subcode = dr["Option1Subcode"].ToString(),
                            Option2Subcode = dr["Option2Subcode"].ToString(),
                            IsCustom = bool.Parse(dr["IsCustom"].ToString()),
                            BackorderAvailable = bool.Parse(dr["BackorderAvailable"].ToString()),
                            Inventoried = bool.Parse(dr["IsInventoried"].ToString()),
                            PreorderAvailable = bool.Parse(dr["PreorderAvailable"].ToString()),
                            PreorderAvailableDate = dr["PreorderAvailableDate"] == DBNull.Value ? null : Convert.ToDateTime(dr["PreorderAvailableDate"]) > DateTime.Now ? (DateTime?)Convert.ToDateTime(dr["PreorderAvailableDate"]) : null
                        });
                    }
                    // Second result set: Option1 choices, each with a description plus a
                    // master-list code and master-list description.
                    dr.NextResult();
                    while (dr.Read())
                    {
                        subProduct01.Add(new SubProductOption1()
                        {
                            OptionDescription = dr["OptionDescription"].ToString(),
                            OptionMasterListCode = dr["OptionMasterListCode"].ToString(),
                            OptionMasterListDescription = dr["OptionMasterListDescription"].ToString()
                        });
                    }
                    // Third result set: Option2 choices, with the same columns as Option1 but
                    // stored in a separate type.
                    dr.NextResult();
                    while (dr.Read())
                    {
                        subProduct02.Add(new SubProductOption2()
                        {
                            OptionDescription = dr["OptionDescription"].ToString(),
                            OptionMasterListCode = dr["OptionMasterListCode"].ToString(),
                            OptionMasterListDescription = dr["OptionMasterListDescription"].ToString()
                        });
                    }
                    // All three lists are assigned even when empty, so a successful return never
                    // carries null lists.
                    subProductList.UmbrellaSubProducts = procuctList;
                    subProductList.SubProductOption01 = subProduct01;
                    subProductList.SubProductOption02 = subProduct02;
                    return subProductList;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        #endregion

        #region -- GetRelatedItems --

        /// <summary>
        /// Fetches products related to the given id from sp_GetRelatedProductsById through a
        /// SqlDataAdapter and maps only the first returned table. Each row is built as a
        /// LastViewedProduct and stored under its Product base type, so every element's runtime
        /// type is LastViewedProduct. If anything throws, the error is logged and the method
        /// returns null.
        /// </summary>
        public List<App.BO.Product> GetRelatedItems(int productid)
        {
            try
            {
                List<App.BO.Product> relatedProductsList = new List<App.BO.Product>();
                using (objSQLHelper.objConnection)
                {
                    using (DataSet myDataSet = new DataSet())
                    {
                        SqlCommand objCmd = new SqlCommand("sp_GetRelatedProductsById", objSQLHelper.objConnection);
                        // The int id is sent as NVarChar text.
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", productid.ToString(), SqlDbType.NVarChar));
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // SqlDataAdapter.Fill opens the connection itself when it is closed and
                        // closes it again afterwards, so no explicit Open is needed here.
                        SqlDataAdapter pAdapter = new SqlDataAdapter(objCmd);
                        pAdapter.Fill(myDataSet);
                        // A procedure that returns no result set leaves Tables empty, and the
                        // method then returns an empty list.
                        if (myDataSet.Tables.Count > 0)
                        {
                            foreach (DataRow dr in myDataSet.Tables[0].Rows)
                            {
                                // Booleans and ids go through Convert, so bit columns work whether
                                // they arrive as bool or as "True"/"False" text. Rating,
                                // RatingCount and the min/max prices still need non-NULL numeric
                                // text.
                                relatedProductsList.Add((App.BO.Product)new LastViewedProduct()
                                {

                                    ProductId = Convert.ToInt64(dr["ID"].ToString()),
                                    ProductName = dr["Name"].ToString(),
                                    Price = dr["Price"] != DBNull.Value ? float.Parse(dr["Price"].ToString()) : 0,
                                    MemberPrice = dr["MemberPrice"] != DBNull.Value ? float.Parse(dr["MemberPrice"].ToString()) : 0,
                                    CartDescription = dr["CartDesc"].ToString(),
                                    ShortDescription = dr["ShortDesc"].ToString(),
                                    LongDescription = dr["LongDesc"].ToString(),
                                    StockAvailable = dr["StockAvailable"] != DBNull.Value ? Convert.ToInt32(dr["StockAvailable"].ToString()) : 0,
                                    AvailableQty = dr["AvailableInQty"] != DBNull.Value ? Convert.ToInt32(dr["AvailableInQty"].ToString()) : 0,
                                    ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                                    Rating = float.Parse(dr["Rating"].ToString()),
                                    RatingCount = Convert.ToInt32(dr["RatingCount"].ToString()),
                                    IsMemberOnly = Convert.ToBoolean(dr["IsMemberOnly"]),
                                    IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString()),
                                    IsUmbrellaProduct = Convert.ToBoolean(dr["IsUmbrellaProduct"]),
                                    ParentProductId = Convert.ToInt64(dr["ParentProductId"]),
                                    IsFeatureProduct = Convert.ToBoolean(dr["IsFeatureProduct"]),
                                    MinListPrice = float.Parse(dr["MinListPrice"].ToString()),
                                    MaxListPrice = float.Parse(dr["MaxListPrice"].ToString()),
                                    MinMemberPrice = float.Parse(dr["MinMemberPrice"].ToString()),
                                    MaxMemberPrice = float.Parse(dr["MaxMemberPrice"].ToString()),
                                    SubSystem = dr["SubSystem"] != DBNull.Value ? dr["SubSystem"].ToString() : null,
                                    ProductCode = dr["ProductCode"].ToString(),
                                    Format = dr["Format"].ToString(),
                                    BackorderAvailable = Convert.ToBoolean(dr["BackorderAvailable"]),
                                    Discontinued = Convert.ToBoolean(dr["Discontinued"]),
                                    Inventoried = Convert.ToBoolean(dr["IsInventoried"]),
                                });
                            }
                        }
                    }
                    return relatedProductsList;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        #endregion

        #region -- Favourite Items --
        /// <summary>
        /// Maps the first table returned by sp_GetFavouriteItems for the given master id into
        /// FavouriteProduct entries. Beyond the usual product fields, each entry also carries the
        /// Quantity column and the OrderDate column as LastPurchasedDate. If anything throws, the
        /// error is logged and the method returns null.
        /// </summary>
        public List<App.BO.FavouriteProduct> GetFavouriteItems(string masterid)
        {
            try
            {
                List<App.BO.FavouriteProduct> favouriteProductsList = new List<App.BO.FavouriteProduct>();
                using (objSQLHelper.objConnection)
                {
                    using (DataSet myDataSet = new DataSet())
                    {
                        SqlCommand objCmd = new SqlCommand("sp_GetFavouriteItems", objSQLHelper.objConnection);
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@CustomerID", masterid, SqlDbType.NVarChar));
                        objCmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter pAdapter = new SqlDataAdapter(objCmd);
                        pAdapter.Fill(myDataSet);
                        if (myDataSet.Tables.Count > 0)
                        {
                            // OrderDate is converted through its string form with
                            // Convert.ToDateTime. A NULL date gives an empty string that throws,
                            // and the method returns null.
                            foreach (DataRow dr in myDataSet.Tables[0].Rows)
                            {
                                favouriteProductsList.Add(new App.BO.FavouriteProduct()
                                {
                                    ProductId = int.Parse(dr["ID"].ToString()),
                                    ProductName = dr["Name"].ToString(),
                                    Price = dr["Price"] != DBNull.Value ? float.Parse(dr["Price"].ToString()) : 0,
                                    MemberPrice = dr["MemberPrice"] != DBNull.Value ? float.Parse(dr["MemberPrice"].ToString()) : 0,
                                    CartDescription = dr["CartDesc"].ToString(),
                                    ShortDescription = dr["ShortDesc"].ToString(),
                                    LongDescription = dr["LongDesc"].ToString(),
                                    StockAvailable = dr["StockAvailable"] != DBNull.Value ? int.Parse(dr["StockAvailable"].ToString()) : 0,
                                    AvailableQty = dr["AvailableInQty"] != DBNull.Value ? int.Parse(dr["AvailableInQty"].ToString()) : 0,
                                    ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                                    Rating = float.Parse(dr["Rating"].ToString()),
                                    RatingCount = Convert.ToInt32(dr["RatingCount"].ToString()),
                                    IsMemberOnly = bool.Parse(dr["IsMemberOnly"].ToString()),
                                    IsInWishList = Convert.ToBoolean(dr["IsInWishlist"].ToString()),
                                    IsUmbrellaProduct = bool.Parse(dr["IsUmbrellaProduct"].ToString()),
                                    ParentProductId = int.Parse(dr["ParentProductId"].ToString()),
                                    IsFeatureProduct = bool.Parse(dr["IsFeatureProduct"].ToString()),
                                    MinListPrice = float.Parse(dr["MinListPrice"].ToString()),
                                    MaxListPrice = float.Parse(dr["MaxListPrice"].ToString()),
                                    MinMemberPrice = float.Parse(dr["MinMemberPrice"].ToString()),
                                    MaxMemberPrice = float.Parse(dr["MaxMemberPrice"].ToString()),
                                    SubSystem = dr["SubSystem"] != DBNull.Value ? dr["SubSystem"].ToString() : null,
                                    ProductCode = dr["ProductCode"].ToString(),
                                    Format = dr["Format"].ToString(),
                                    BackorderAvailable = bool.Parse(dr["BackorderAvailable"].ToString()),
                                    Discontinued = bool.Parse(dr["Discontinued"].ToString()),
                                    Quantity = int.Parse(dr["Quantity"].ToString()),
                                    LastPurchasedDate = Convert.ToDateTime(dr["OrderDate"].ToString()),
                                    Inventoried = Convert.ToBoolean(dr["IsInventoried"].ToString()),
                                });
                            }
                        }
                    }
                    return favouriteProductsList;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }
        #endregion

        #region -- Remove Favourite --
        /// <summary>
        /// Runs sp_DeleteFavouriteITem for the product and customer and returns ExecuteNonQuery's
        /// affected-row count, which is -1 when the procedure has SET NOCOUNT ON. A return of -101
        /// means an exception was caught and logged.
        /// </summary>
        public int RemoveFavouriteItem(string productid, string CustomerID)
        {
            try
            {
                using (SqlConnection connection = objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_DeleteFavouriteITem", objSQLHelper.objConnection);
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", productid, SqlDbType.BigInt));
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pCustomerID", CustomerID, SqlDbType.NVarChar));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }

                    return objCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return -101;
            }
        }
        #endregion

        #region -- Recently Viewed Items --
        /// <summary>
        /// Sends the customer and product ids to sp_RecentlyViewedItemsCRUD and maps the first
        /// returned table to LastViewedProduct entries with their LastViewDate. The wishlist flag
        /// does not come from the row; it is computed from the session customer's wishlist, loaded
        /// through GetWishListItems. If anything throws, the error is logged and the method returns
        /// null.
        /// </summary>
        public List<App.BO.LastViewedProduct> GetRecentlyViewedItems(string masterid, int productid)
        {
            try
            {
                List<App.BO.LastViewedProduct> recentlyViewedProductsList = new List<App.BO.LastViewedProduct>();
                using (objSQLHelper.objConnection)
                {
                    using (DataSet myDataSet = new DataSet())
                    {
                        SqlCommand objCmd = new SqlCommand("sp_RecentlyViewedItemsCRUD", objSQLHelper.objConnection);
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@CustomerID", masterid, SqlDbType.NVarChar));
                        objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@ProductID", productid.ToString(), SqlDbType.Int));
                        objCmd.CommandType = CommandType.StoredProcedure;
                        SqlDataAdapter pAdapter = new SqlDataAdapter(objCmd);
                        // Fill has already loaded every row into myDataSet before GetWishListItems
                        // runs its own command, so the rest of the method works from memory only.
                        pAdapter.Fill(myDataSet);
                        Customer customer = (Customer)HttpContext.Current.Session["CustomerDetails"];
                        List<App.BO.Product> whishlist = null;
                        bool IsInWishList = false;
                        // The lookup runs only when CustomerDetails is present. GetWishListItems
                        // returns null on failure, which leaves every row's flag false.
                        if (customer != null)
                        {
                            whishlist = GetWishListItems(customer.MasterCustomerId);
                        }
                        if (myDataSet.Tables.Count > 0)
                        {
                            foreach (DataRow dr in myDataSet.Tables[0].Rows)
                            {
                                if (whishlist != null)
                                {
                                    // The flag is recomputed per row whenever a wishlist was
                                    // loaded: a row with ID 42 is flagged when any wishlist
                                    // product has ProductId 42. Without a wishlist, the flag keeps
                                    // its initial false.
                                    IsInWishList = whishlist.Exists(x => x.ProductId == int.Parse(dr["ID"].ToString()));

                                }
                                recentlyViewedProductsList.Add(new App.BO.LastViewedProduct()
                                {
                                    ProductId = int.Parse(dr["ID"].ToString()),
                                    ProductName = dr["Name"].ToString(),
                                    Price = dr["Price"] != DBNull.Value ? float.Parse(dr["Price"].ToString()) : 0,
                                    MemberPrice = dr["MemberPrice"] != DBNull.Value ? float.Parse(dr["MemberPrice"].ToString()) : 0,
                                    CartDescription = dr["CartDesc"].ToString(),
                                    ShortDescription = dr["ShortDesc"].ToString(),
                                    LongDescription = dr["LongDesc"].ToString(),
                                    StockAvailable = dr["StockAvailable"] != DBNull.Value ? int.Parse(dr["StockAvailable"].ToString()) : 0,
                                    AvailableQty = dr["AvailableInQty"] != DBNull.Value ? int.Parse(dr["AvailableInQty"].ToString()) : 0,
                                    ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString(),
                                    Rating = float.Parse(dr["Rating"].ToString()),
                                    RatingCount = Convert.ToInt32(dr["RatingCount"].ToString()),
                                    IsMemberOnly = bool.Parse(dr["IsMemberOnly"].ToString()),
                                    IsUmbrellaProduct = bool.Parse(dr["IsUmbrellaProduct"].ToString()),
                                    IsInWishList = IsInWishList,
                                    ParentProductId = int.Parse(dr["ParentProductId"].ToString()),
                                    IsFeatureProduct = bool.Parse(dr["IsFeatureProduct"].ToString()),
                                    MinListPrice = float.Parse(dr["MinListPrice"].ToString()),
                                    MaxListPrice = float.Parse(dr["MaxListPrice"].ToString()),
                                    MinMemberPrice = float.Parse(dr["MinMemberPrice"].ToString()),
                                    MaxMemberPrice = float.Parse(dr["MaxMemberPrice"].ToString()),
                                    SubSystem = dr["SubSystem"] != DBNull.Value ? dr["SubSystem"].ToString() : null,
                                    ProductCode = dr["ProductCode"].ToString(),
                                    Format = dr["Format"].ToString(),
                                    BackorderAvailable = bool.Parse(dr["BackorderAvailable"].ToString()),
                                    Inventoried = Convert.ToBoolean(dr["IsInventoried"].ToString()),
                                    Discontinued = bool.Parse(dr["Discontinued"].ToString()),
                                    LastViewedDate = Convert.ToDateTime(dr["LastViewDate"].ToString()),
                                });
                            }
                        }
                    }
                    return recentlyViewedProductsList;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }
        #endregion

        #region -- Share --
        /// <summary>
        /// Builds a ShareProduct from sp_GetProdcutsById, taking only the id, name, descriptions
        /// and thumbnail from the first result set and removing markup from both descriptions. No
        /// rows give an empty ShareProduct. If anything throws, the error is logged and the method
        /// returns null.
        /// </summary>
        public App.BO.ShareProduct GetProductDetails(long ProductId)
        {
            try
            {
                using (objSQLHelper.objConnection)
                {
                    SqlCommand objCmd = new SqlCommand("sp_GetProdcutsById", objSQLHelper.objConnection);
                    objCmd.Parameters.Add(objSQLHelper.SetParametersIn("@pProductId", ProductId.ToString(), SqlDbType.BigInt));
                    objCmd.CommandType = CommandType.StoredProcedure;
                    if (objSQLHelper.objConnection.State != ConnectionState.Open)
                    {
                        objSQLHelper.objConnection.Open();
                    }
                    SqlDataReader dr = objCmd.ExecuteReader();

                    App.BO.ShareProduct products = new App.BO.ShareProduct();

                    // If several rows come back, the last row's values are kept.
                    while (dr.Read())
                    {
                        products.ProductId = int.Parse(dr["ID"].ToString());
                        products.ProductName = dr["Name"].ToString();
                        // The reader's indexer never returns null here, since DBNull.ToString()
                        // gives an empty string, so StripHtmlTags always receives a string.
                        products.ShortDescription = StripHtmlTags(dr["ShortDesc"].ToString());
                        products.LongDescription = StripHtmlTags(dr["LongDesc"].ToString());
                        products.ProductImage = ConfigurationManager.AppSettings["ImagePath"].ToString() + "/" + dr["ThumbImage"].ToString();
                    }
                    return products;
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }

        }
        #endregion        
        #region -- HTML Remove --  
        /// <summary>
        /// Removes tags and entities with one lazy regex: "&lt;p&gt;Tom &amp;amp; Jerry&lt;/p&gt;"
        /// becomes "Tom  Jerry", because entities are dropped, not decoded. A stray "&amp;" pairs
        /// with the next ";" on the same line, so "A &amp; B; C" becomes "A  C". Since "." does not
        /// match a newline, a tag split across lines stays. A null source throws
        /// ArgumentNullException.
        /// </summary>
        public string StripHtmlTags(string source)
        {
            return System.Text.RegularExpressions.Regex.Replace(source, "<.*?>|&.*?;", string.Empty);
        }
        #endregion
    }
}
