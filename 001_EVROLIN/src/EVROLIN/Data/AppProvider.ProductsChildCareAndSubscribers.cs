/*
 * Reads and writes membership, order, child care, demographic and customer records through the
 * TIMSS API, and passes every collection the shared OrgId and OrgUnitId. Most lookups follow one
 * pattern: get a collection, add filters, call Fill, then read the first row or return null.
 * GetAvailableProducts collects reciprocal society sub codes, the customer's society memberships
 * and the billing country. It turns them into a raw LEVEL2 SQL condition, which it hands to
 * GetMBRProduct with level1 INDIVIDUAL. QualifyingRateStucture depends on
 * GetQualifiedRateStructure, and GetAllJournals and GetAllGroups depend on ExecuteQuery. The email
 * lookup at the end matches the email communication records that CreateSubscriber writes.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using TIMSS.API.Core;
using TIMSS.API.CustomerInfo;
using TIMSS.API.MembershipInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.WebInfo;
using TIMSS.API.Core.Validation;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System.Data.SqlClient;


namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Returns MBR-subsystem products for one level1 value, sorted by SPECIAL_FEATURE_SORT.
        /// level2 is not a value but a raw SQL condition, such as the one GetAvailableProducts
        /// builds. It returns null only when the collection cannot be created; a fill with no rows
        /// still returns the empty list.
        /// </summary>
        public static ITmarWebProductViewList GetMBRProduct(string level1, string level2)
        {
            ITmarWebProductViewList prodlst = null;
            prodlst = (ITmarWebProductViewList)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "TmarWebProductViewList"));
            if (prodlst != null)
            {
                prodlst.EnableIncrementalDataLoad = false;
                prodlst.Filter.Add("SubSystem", TIMSS.Enumerations.QueryOperatorEnum.Equals, "MBR");
                prodlst.Filter.Add("Level1", TIMSS.Enumerations.QueryOperatorEnum.Equals, level1);
                // The added parentheses keep the caller's OR alternatives together as one
                // condition. For example, "LEVEL2 IN ('REG',...) OR (LEVEL2 LIKE 'S%')" becomes
                // "(LEVEL2 IN ('REG',...) OR (LEVEL2 LIKE 'S%'))".
                prodlst.Filter.Add(new FilterItem("(" + level2 + ")"));
                prodlst.Fill();

                prodlst.Sort(
                    new string[] {
          "SPECIAL_FEATURE_SORT"
        });

                return prodlst;
            }
            else
                return null;
        }
        /// <summary>
        /// Looks up a single product by id with no subsystem filter. It returns the list only when
        /// it holds a non-null first item. A missing product and a collection that could not be
        /// created both give null.
        /// </summary>
        public static ITmarWebProductViewList GetMBRProduct(long ProductId)
        {
            
            string CacheKey = "GetMBRProduct" + ProductId.ToString();
     
            ITmarWebProductViewList prodlst = null;
            
            prodlst = (ITmarWebProductViewList)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.WebInfo, "TmarWebProductViewList"));
            if (prodlst != null)
            {
                prodlst.EnableIncrementalDataLoad = false;
                prodlst.Filter.Add("ProductId", ProductId.ToString());
                
                prodlst.Fill();
                if ((prodlst != null) && (prodlst.Count > 0 && prodlst[0] != null))
                {
                    return prodlst;
                }
        
            }
            return null;
        }
        

        /// <summary>
        /// Delegates to GetDemographicsByDemographicCode with the demographic code SOCIETYMBR;
        /// GetAvailableProducts loops over the result.
        /// </summary>
        public static List<ICustomerDemographic> GetSocietyMemberships(ICustomers oCustomers)
        {
            return GetDemographicsByDemographicCode(oCustomers, "SOCIETYMBR");
        }
        /// <summary>
        /// Builds the LEVEL2 condition for individual membership products that this customer may
        /// buy. A fixed list of codes is extended by the customer's society memberships, billing
        /// country and outreach address. A student clause is then chosen based on
        /// CurrentMembershipID.
        /// </summary>
        private static TIMSS.API.WebInfo.ITmarWebProductViewList GetAvailableProducts(TIMSS.API.CustomerInfo.ICustomers oCustomers, long CurrentMembershipID)
        {
            List<string> qualSubCodesSocietyrec = new List<string>();
            

            // Sub codes whose Option1 equals RECIPROCAL (ignoring case) are collected. A society
            // membership whose sub code appears in this list adds REC for customers billed outside
            // USA.
            List<AppSubCodeParameters> societySubCodes = APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "SOCIETYMBR");
            if (societySubCodes != null && societySubCodes.Count > 0)
            {
                foreach (AppSubCodeParameters item in societySubCodes)
                {
                    if (string.Compare(item.Option1, "RECIPROCAL", true) == 0)
                    {
                        qualSubCodesSocietyrec.Add(item.SubCode);
                    }
                }
            }
            List<TIMSS.API.CustomerInfo.ICustomerDemographic> SocietyMemberships = GetSocietyMemberships(oCustomers);
            
             string strBillCountry = GetBillingCountryCode(oCustomers);


            // The IN list is deliberately left open so later steps can append more quoted codes;
            // the last append closes it.
            string strLev2 = "LEVEL2 IN ('REG','PG1','ASC','DIS','GIF','HON','IPS','PG2','PG3','PG4','PG5','REE','RET'";

            // Codes are appended once per membership with no de-duplication. Two reciprocal
            // memberships give ",'REC','REC'", which still works inside IN.
            foreach (TIMSS.API.CustomerInfo.ICustomerDemographic d in SocietyMemberships)
            {
                if (d.DemographicSubcodeString == "AWM")
                {
                    strLev2 += ",'REA'";
                }

                // CAM and REC are only offered when the billing country code is something other
                // than USA.
                if (strBillCountry != "USA")
                {
                    if (d.DemographicSubcodeString == "CAIMS/SCMA")
                    {
                        strLev2 += ",'CAM'";
                    }
                }
                
                if (strBillCountry != "USA")
                {
                    if (qualSubCodesSocietyrec.Contains(d.DemographicSubcodeString))
                    {
                        strLev2 += ",'REC'";
                    }
                }
                // This check does not depend on d, so OUT is appended once per membership. A
                // customer with no society memberships never gets OUT, even with an outreach
                // billing address.
                if (BillingAddressIsOutreach(oCustomers))
                {
                    strLev2 += ",'OUT'";
                }

            }
            #region student prod_level2
            // With no current membership (id zero or negative), the student codes SG1, STU and SU1
            // join the IN list. Otherwise the IN list is closed, and two OR groups match any
            // LEVEL2 that contains STUD or starts with S. That gives "LEVEL2 IN ('REG',...,'RET')
            // OR (LEVEL2 LIKE '%STUD%' ) OR (LEVEL2 LIKE 'S%')".
            if (CurrentMembershipID <= 0)
            {
                strLev2 += ",'SG1','STU','SU1' ";
            }
            else
            {
                strLev2 += ") OR (LEVEL2 LIKE '%STUD%' ";
                strLev2 += ") OR (LEVEL2 LIKE 'S%'";
            }
            #endregion
            // Closes whichever parenthesis is still open: the IN list in the first branch, or the
            // last LIKE group in the second.
            strLev2 += ")";

            return GetMBRProduct("INDIVIDUAL", strLev2);
        }
        /// <summary>
        /// Runs the product rate structure procedure and collects the first table's Rate_Structure
        /// column as strings. It returns null, not an empty list, when the call fails or returns no
        /// rows, so callers must check for both null and empty.
        /// </summary>
        public static ArrayList GetQualifiedRateStructure(long ProductId)
        {
            ArrayList rateStructures = null;
            TIMSS.SqlObjects.IStoredProcedureRequest proc = new TIMSS.SqlObjects.StoredProcedureRequest("USP_VELNEVEX_WEB_GET_PRODUCT_RATE_STRUCTURES");

            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("@PRODUCT_ID", ProductId));
            TIMSS.SqlObjects.IQueryRequest req = new TIMSS.SqlObjects.QueryRequest(proc);

            TIMSS.SqlObjects.IQueryResult res = TIMSS.Global.App.Execute(req);
            DataSet ds = null;

            if (res.Success)
            {
                ds = res.DataSet;

                if (ds.Tables[0].Rows.Count > 0)
                {
                    rateStructures = new ArrayList();
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        rateStructures.Add(row["Rate_Structure"].ToString());
                    }
                }

            }

            return rateStructures;
        }
        /// <summary>
        /// Reduces the product's rate structures to a single label. MEMBER is returned if any entry
        /// is exactly "MEMBER" (a case-sensitive string match through ArrayList.Contains). LIST is
        /// returned when there are entries but none is MEMBER. An empty string is returned for
        /// product id 0 or when there are no entries. For example, ["LIST","MEMBER"] gives MEMBER
        /// and ["EARLY"] gives LIST.
        /// </summary>
        private static string QualifyingRateStucture(long ProductId)
        {
            string returnval = string.Empty;

            if (ProductId == 0)
            {
                return returnval;
            }

            ArrayList orderRatesCodes = GetQualifiedRateStructure(ProductId);

            if (orderRatesCodes != null && orderRatesCodes.Count > 0)
            {
                returnval = orderRatesCodes.Contains("MEMBER") ? "MEMBER" : "LIST";
            }

            orderRatesCodes = null;
            return returnval;
        }
        /// <summary>
        /// Returns the order number of a current primary membership shipped to this customer. A raw
        /// clause requires MBR subsystem, fulfill status A, line status P, primary_level1_flag Y,
        /// and a cycle end date that is either null or not yet past by the database clock. When
        /// several rows match, the first row in fill order wins; with none, the result is null.
        /// </summary>
        public static string GetProformaPrimaryMembership(string MasterCustomerId, int SubCustomerId)
        {
            IMembershipInfoViewList primListOrders = (IMembershipInfoViewList)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.MembershipInfo, "MembershipInfoViewList"));
            
            primListOrders.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            primListOrders.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());

            string filter = " subsystem = 'MBR' AND FULFILL_STATUS_CODE = 'A' AND LINE_STATUS_CODE = 'P' AND (CYCLE_END_DATE is null or CYCLE_END_DATE >= getdate()) and  primary_level1_flag = 'Y' ";
            IFilterItem iF = new FilterItem(filter);
            primListOrders.Filter.Add(iF);

            
            primListOrders.Fill();
            if ((primListOrders != null) && (primListOrders.Count > 0 && primListOrders[0] != null))
            {
                return primListOrders[0].OrderNumber;
            }
            else
                return null;
        }
        /// <summary>
        /// Uses the same pattern as the primary membership lookup, but accepts any order line with
        /// line status P in any subsystem and returns the first one's order number.
        /// </summary>
        public static string GetAddonOrder(string MasterCustomerId, int SubCustomerId)
        {
            IOrderDetails orderDetails = (IOrderDetails)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetails"));
            orderDetails.Filter.Add("ShipMasterCustomerId", MasterCustomerId);
            orderDetails.Filter.Add("ShipSubCustomerId", SubCustomerId.ToString());

            string filter = " LINE_STATUS_CODE = 'P' ";

            IFilterItem iF = new FilterItem(filter);
            orderDetails.Filter.Add(iF);


            orderDetails.Fill();
            if ((orderDetails != null) && (orderDetails.Count > 0 && orderDetails[0] != null))
            {
                return orderDetails[0].OrderNumber;
            }
            else
                return null;
        }
        /// <summary>
        /// Sends the SQL text unchanged through a SimpleRequest named PIDS and unpacks the result
        /// set into a DataSet. No parameters are bound, so the text runs exactly as written.
        /// </summary>
        public static DataSet ExecuteQuery(string strSQL)
        {
            DataSet ds = null;
            TIMSS.DataAccess.SimpleRequest commRequest = new TIMSS.DataAccess.SimpleRequest("PIDS", strSQL);

            TIMSS.Interfaces.IResultSet result = null;
            result = TIMSS.Global.App.GetData(commRequest);

            ds = result.Unpack();

            return ds;
        }
        /// <summary>
        /// Collects every PRODUCT_ID from the web subscriptions view. It returns an empty list,
        /// never null, when there are no rows. Field&lt;decimal&gt; requires the column to come
        /// back as decimal, and a DBNull value in a row would throw.
        /// </summary>
        public static List<decimal> GetAllJournals()
        {
            List<decimal> journalids = new List<decimal>();

            DataSet ds = AppProvider.ExecuteQuery("select PRODUCT_ID from USR_VELNEVEX_WEB_SUBSCRIPTIONS_VW");

            if (ds != null &&
                ds.Tables != null &&
                ds.Tables.Count > 0 &&
                ds.Tables[0] != null
                && ds.Tables[0].Rows != null
                && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    journalids.Add(dr.Field<decimal>("PRODUCT_ID"));
                }
            }

            return journalids;
        }
        /// <summary>
        /// Works like GetAllJournals, but reads the membership product view and keeps only products
        /// whose SHORT_NAME contains SIAG.
        /// </summary>
        public static List<decimal> GetAllGroups()
        {
            List<decimal> Groupids = new List<decimal>();

            DataSet ds = AppProvider.ExecuteQuery("select PRODUCT_ID from USR_VELNEVEX_WEB_MBR_PRODUCT_VW where SHORT_NAME like '%SIAG%'");

            if (ds != null &&
                ds.Tables != null &&
                ds.Tables.Count > 0 &&
                ds.Tables[0] != null
                && ds.Tables[0].Rows != null
                && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Groupids.Add(dr.Field<decimal>("PRODUCT_ID"));
                }
            }

            return Groupids;
        }
        /// <summary>
        /// Returns the first table of the child care procedure for a meeting product code, but only
        /// when the call succeeds and that table has rows. Otherwise it returns null, so a failed
        /// call and an empty result look the same.
        /// </summary>
        public static DataTable GetChildCareInfo(string meetingCode)
        {
            TIMSS.SqlObjects.IStoredProcedureRequest proc = new TIMSS.SqlObjects.StoredProcedureRequest("usr_VELNEVEX_GetChildCareInfo_sp");
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("MEETING_PRODUCT_CODE", meetingCode, ParameterDirection.Input));
            TIMSS.SqlObjects.IQueryResult res = TIMSS.Global.App.Execute(proc);
            if (res.Success == true && res.DataSet != null && res.DataSet.Tables != null && res.DataSet.Tables.Count > 0 && res.DataSet.Tables[0].Rows.Count > 0)
            {
                return res.DataSet.Tables[0];
            }
            return null;
        }
        /// <summary>
        /// Reads the most recent child care application for one meeting and customer; TOP 1 with
        /// ORDER BY APPLICATION_ID DESC selects the highest application id.
        /// </summary>
        public static DataTable GetChildCareInfoForUser(string meetingCode, string MasterCustomerId)
        {
            StringBuilder sbQueryString = new StringBuilder();
            TIMSS.DataAccess.SimpleRequest commRequest = null;
            TIMSS.Interfaces.IResultSet result = null;
            DataSet ds = null;
            try
            {
                sbQueryString.AppendLine("SELECT top 1 NUMBER_OF_CHILDREN,ESTIMATED_COST,DESCRIPTION,AFFILIATION,CAREER_STATUS ");
                sbQueryString.AppendLine("FROM [dbo].[" + "USR_VELNEVEX_MTG_CHILDCAREAPPLICATION" + "] ");
                // Both values are embedded as SQL literals. A null becomes an empty string, and
                // each single quote is doubled, so a name such as O'Hara is sent as O''Hara inside
                // the quotes.
                sbQueryString.AppendLine("WHERE [MEETING_PRODUCT_CODE]='" + (meetingCode ?? string.Empty).Replace("'", "''") + "' AND MASTER_CUSTOMER_ID='" + (MasterCustomerId ?? string.Empty).Replace("'", "''") + "' order by APPLICATION_ID desc");

                commRequest = new TIMSS.DataAccess.SimpleRequest("MasterRecordFilter", sbQueryString.ToString());
                result = TIMSS.Global.App.GetData(commRequest);
                ds = result.Unpack();
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                result = null;
                ds = null;
                commRequest = null;
            }
            return null;
        }
        /// <summary>
        /// Saves an application through a stored procedure. SubCustomerId is always sent as "0",
        /// and the customer's own MasterCustomerId is also sent as AddOper. The child count and
        /// cost are converted to strings before they are sent.
        /// </summary>
        public static bool AddChildCareInfo(ChildCareData data)
        {
            TIMSS.SqlObjects.IStoredProcedureRequest proc = new TIMSS.SqlObjects.StoredProcedureRequest("USR_VELNEVEX_AddChildCareApplication_sp");
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("MasterCustomerId", data.MasterCustomerId, ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("SubCustomerId", "0", ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("MeetingProductCode", data.ProductCode, ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("Affiliation", data.Employer, ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("CareerStatus", data.Career, ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("NumberOfChildren", data.NoOfChildren.ToString(), ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("EstimatedCost", data.Cost.ToString(), ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("Description", data.Needs, ParameterDirection.Input));
            proc.InvocationParameters.Add(new TIMSS.SqlObjects.StoredProcedureParameterItem("AddOper", data.MasterCustomerId, ParameterDirection.Input));
            TIMSS.SqlObjects.IQueryResult res = TIMSS.Global.App.Execute(proc);
            // Returns true only when the procedure returns a first table with at least one row. A
            // successful call that returns no rows gives false.
            if (res.Success == true && res.DataSet != null && res.DataSet.Tables != null && res.DataSet.Tables.Count > 0 && res.DataSet.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        #region CharterMember Fee Read and responses Details
        /// <summary>
        /// Returns the Comments of the first demographic that matches the customer, code and
        /// subcode, with defaults MTG_EC and NAME. Exceptions are written to debug output and give
        /// null, the same result as no match.
        /// </summary>
        public static string GetDemographicEC(string MasterCustomerId, int SubCustomerId, string DemographicCode = "MTG_EC", string DemographicSubcode = "NAME")
        {

            try
            {

                ICustomerDemographics oCDemographics = (ICustomerDemographics)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerDemographics"));
                oCDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCDemographics.Filter.Add("DemographicCode", DemographicCode);
                oCDemographics.Filter.Add("DemographicSubcode", DemographicSubcode);
                oCDemographics.Fill();
                if ((oCDemographics != null) && (oCDemographics.Count > 0))
                {
                    return oCDemographics[0].Comments;
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("GetDemographicEC:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Updates the comment if a matching record exists, or inserts a new one. The four keys are
        /// the same as in GetDemographicEC, so text saved here is what that method reads back. The
        /// whole collection is then saved with a single Save call.
        /// </summary>
        public static Response SaveDemographicEC(string MasterCustomerId, int SubCustomerId, string DemographicCode = "MTG_EC", string DemographicSubcode = "NAME", string DemographicText = "")
        {

            try
            {
                
                ICustomerDemographics oCDemographics = (ICustomerDemographics)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerDemographics"));
                oCDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCDemographics.Filter.Add("DemographicCode", DemographicCode);
                oCDemographics.Filter.Add("DemographicSubcode", DemographicSubcode);

                oCDemographics.Fill();
                

                bool recordFound = false;
                ICustomerDemographic customerDemographic = null;
                if ((oCDemographics != null) && (oCDemographics.Count > 0))
                {
                    customerDemographic = oCDemographics[0];
                    recordFound = true;
                }


                if (recordFound)
                {
                    customerDemographic.Comments = DemographicText;
                }
                else
                {
                    customerDemographic = oCDemographics.AddNew();
                    customerDemographic.MasterCustomerId = MasterCustomerId;
                    customerDemographic.SubCustomerId = SubCustomerId;
                    // Code properties take code objects, so the string parameters are resolved
                    // through each property's own code list before they are assigned.
                    customerDemographic.DemographicCode = customerDemographic.DemographicCode.List[DemographicCode].ToCodeObject();
                    customerDemographic.DemographicSubcode = customerDemographic.DemographicSubcode.List[DemographicSubcode].ToCodeObject();
                    customerDemographic.Comments = DemographicText;

                }


                if (oCDemographics.Save())
                {
                    return new Response() { Success = true };
                }
                else
                {
                    // Validation messages are joined with ";" after each one, so issues A and B
                    // give "A;B;". If Save fails with no validation issues, control reaches the
                    // final return null.
                    if (oCDemographics.ValidationIssues != null && oCDemographics.ValidationIssues.Count > 0)
                    {
                        string strErrorMessage = "";
                        foreach (IIssue issue in oCDemographics.ValidationIssues)
                        {
                            strErrorMessage += issue.Message + ";";
                        }
                        return new Response() { Success = false, ErrorMessage = strErrorMessage };
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and its message is returned with Success set to false.
                new LogWriter(ex);
                return new Response() { Success = false, ErrorMessage = ex.Message };
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Builds a summary only when exactly one MBR order line matches the order number and line
        /// number. Zero matches or several matches both return null. LabelName comes from the
        /// ship-to customer's last-first name.
        /// </summary>
        public static SubcriptionOrder GetSubcriptionOrderbyNumber(string OrderNumber, int OrderLineNumber)
        {
            IOrderDetails orderDetails = (IOrderDetails)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderInfo, "OrderDetails"));
            orderDetails.Filter.Add("OrderNumber", OrderNumber);
            orderDetails.Filter.Add("OrderLineNumber", OrderLineNumber.ToString());
            orderDetails.Filter.Add("Subsystem", "MBR");

            orderDetails.Fill();
            if ((orderDetails != null) && (orderDetails.Count == 1 && orderDetails[0] != null))
            {
                return new SubcriptionOrder()
                {
                    OrderNumber = orderDetails[0].OrderNumber,
                    OrderLineNumber = orderDetails[0].OrderLineNumber,
                    ProductName = orderDetails[0].ProductDescription,
                    LabelName = orderDetails[0].ShipCustomerLastFirstName,
                    ShipMasterCustomerId = orderDetails[0].ShipMasterCustomerId
                };
            }
            else
                return null;
        }
        /// <summary>
        /// Builds one new individual, active customer with a default address, a business email, an
        /// optional home phone and an employment relationship. Everything is saved with a single
        /// Save on the collection. On success it returns the saved master and sub customer ids.
        /// </summary>
        public static MessageResult CreateSubscriber(string email, string firstname, string lastname, string prefix, string jobtitle, string jobfunction, string company,string RelatedMasterCustomerId,
            string phone_country, string phone_country_code, string phone_area_code, string phone_number)
        {
            try
            {
                ICustomers Customers = (ICustomers)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "Customers"));
                // The collection is never filled, so the customer added here is at index 0, and
                // every later step refers to it as Customers[0].
                Customers.AddNew();

                Customers[0].CustomerClassCode = Customers[0].CustomerClassCode.List["INDIV"].ToCodeObject();
                Customers[0].CustomerStatusCode = Customers[0].CustomerStatusCode.List["ACTIVE"].ToCodeObject();
                Customers[0].FirstName = firstname;
                Customers[0].LastName = lastname;
                if (!string.IsNullOrEmpty(prefix))
                {
                    Customers[0].NamePrefixString = prefix;
                }
                if (!string.IsNullOrEmpty(jobtitle))
                {
                    Customers[0].PrimaryJobTitle = jobtitle;
                }
                Customers[0].RecordType = "I";
                if (!string.IsNullOrEmpty(jobfunction))
                {
                    Customers[0].JobFunctionCodeString = jobfunction;
                }

                ICustomerAddressDetail address = Customers[0].CreateDefaultAddress();
                address.CompanyName = company;
                // The default address always gets address type BLANK and status GOOD; only the
                // company name comes from the caller.
                address.AddressTypeCode = address.AddressTypeCode.List["BLANK"].ToCodeObject();
                address.AddressStatusCode = address.AddressStatusCode.List["GOOD"].ToCodeObject();

                // The email is stored in both FormattedPhoneAddress and SearchPhoneAddress and
                // marked primary and active. The customer status is ACTIVE, so this record meets
                // every condition of the first pass in PersonifyUserExistsByEmail.
                ICustomerCommunication email_address = Customers[0].Communications.CreateNew();
                email_address.MasterCustomerId = Customers[0].MasterCustomerId;
                email_address.SubCustomerId = 0;
                email_address.CommTypeCode = email_address.CommTypeCode.List["EMAIL"].ToCodeObject();
                email_address.CommLocationCode = email_address.CommLocationCode.List["BUSINESS"].ToCodeObject();
                email_address.PrimaryFlag = true;
                email_address.ActiveFlag = true;
                email_address.FormattedPhoneAddress = email;
                email_address.SearchPhoneAddress = email;
                email_address.PublishFlag = true;
                Customers[0].Communications.Add(email_address);

                // The phone is attached only when phone_number is non-empty. The country, country
                // code and area code are copied exactly as passed, with no checking.
                ICustomerCommunication phone = Customers[0].Communications.CreateNew();
                if (!string.IsNullOrEmpty(phone_number))
                {
                    phone.CountryCode = phone_country;
                    phone.CommTypeCode = phone.CommTypeCode.List["PHONE"].ToCodeObject();
                    phone.CommLocationCode = phone.CommLocationCode.List["HOME"].ToCodeObject(); 
                    phone.PrimaryFlag = true;
                    phone.ActiveFlag = true;
                    phone.PhoneNumber= phone_number;
                    phone.PhoneAreaCode = phone_area_code;
                    phone.PhoneCountryCode = phone_country_code;
                    phone.PublishFlag = true;
                    phone.MasterCustomerId = Customers[0].MasterCustomerId;
                    phone.SubCustomerId = 0;
                    Customers[0].Communications.Add(phone);
                }
                // The employment relationship is always added with codes EMPLOYEE and EMPLOYER,
                // today's date and the primary employer flag. The related customer id is set only
                // when one is supplied.
                ICustomerRelationship relationship = Customers[0].Relationships.AddNew();
                relationship.RelationshipType = relationship.RelationshipType.List["EMPLOYMENT"].ToCodeObject();
                relationship.RelationshipCode = relationship.RelationshipCode.List["EMPLOYEE"].ToCodeObject();
                relationship.ReciprocalCode = relationship.ReciprocalCode.List["EMPLOYER"].ToCodeObject();
                if (!string.IsNullOrEmpty(RelatedMasterCustomerId))
                {
                    relationship.RelatedMasterCustomerId = RelatedMasterCustomerId;
                }
                relationship.BeginDate = System.DateTime.Now.Date;
                relationship.PrimaryEmployerFlag = true;
                if (Customers.Save())
                {
                    return new MessageResult() { Status = true, mcid = Customers[0].MasterCustomerId, scid = Customers[0].SubCustomerId };
                }
                else
                {
                    // Validation messages are joined with a newline after each one and logged at
                    // Debug level before being returned.
                    if (Customers.ValidationIssues.Count > 0)
                    {
                        string strError = string.Empty;
                        for (int i = 0; i <= Customers.ValidationIssues.Count - 1; i++)
                        {
                            strError = strError + Customers.ValidationIssues[i].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + strError);
                        return new MessageResult() { Status = false, ErrorMessage = strError};
                    }
                }
            }
            catch (Exception exp)
            {
                new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + exp.Message);
                return new MessageResult() { Status = false, ErrorMessage = exp.Message };
            }
            // Reached only when Save returns false with no validation issues; the caller then
            // receives GenericMessage.
            new LogWriter(LogWriter.Level.Debug, "APIRegisterUser End");
            return new MessageResult() { Status = false, ErrorMessage = GenericMessage };
        }
        
        /// <summary>
        /// Resolves an email to a single master customer id. The first pass counts only primary
        /// email records whose customer status is ACTIVE (ignoring case). The second pass runs only
        /// when the first finds nothing, and drops the primary requirement. Either pass returns
        /// null as soon as two different master ids qualify. For example, if A is primary and B is
        /// not, the result is A; if A and B are both primary, the result is null.
        /// </summary>
        public static string PersonifyUserExistsByEmail(string email)
        {
            ICustomerCommunications eMailComm = (ICustomerCommunications)(TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.CustomerInfo, "CustomerCommunications"));


            // The trim and all three filters apply only to a non-empty email.
            if (!string.IsNullOrEmpty(email))
            {
                email = email.Trim();
                eMailComm.Filter.Add("COMM_TYPE_CODE",
              TIMSS.Enumerations.QueryOperatorEnum.Is, "EMAIL");

                eMailComm.Filter.Add("FORMATTED_PHONE_ADDRESS",
                    TIMSS.Enumerations.QueryOperatorEnum.Equals, email);

                eMailComm.Filter.Add("ACTIVE_FLAG",
                      TIMSS.Enumerations.QueryOperatorEnum.Is, "Y");
            }

            eMailComm.Fill();

            if ((eMailComm != null) && (eMailComm.Count > 0))
            {
                string commonMasterId = null;
                for (int i = 0; i < eMailComm.Count; i++)
                {

                    if (eMailComm[i] != null && eMailComm[i].PrimaryFlag
                        && eMailComm[i].CustomerInfo != null &&
                        string.Compare(eMailComm[i].CustomerInfo.CustomerStatusCodeString, "ACTIVE", true) == 0
                        )
                    {

                        if (string.IsNullOrEmpty(commonMasterId))
                        {
                            commonMasterId = eMailComm[i].MasterCustomerId;
                        }
                        else
                        {
                            // Several records for the same master id are allowed (compared
                            // ignoring case); only a different id ends the search with null.
                            if (string.Compare(eMailComm[i].MasterCustomerId, commonMasterId, true) != 0)
                            {
                                return null; //this means that there are multiple mastertids with this email
                            }
                        }

                    }
                }


                // The second pass runs only when no primary active record was found.
                if (string.IsNullOrEmpty(commonMasterId))
                {
                    for (int i = 0; i < eMailComm.Count; i++)
                    {

                        if (eMailComm[i] != null  && eMailComm[i].CustomerInfo != null &&
                            string.Compare(eMailComm[i].CustomerInfo.CustomerStatusCodeString, "ACTIVE", true) == 0
                            )
                        {

                            if (string.IsNullOrEmpty(commonMasterId))
                            {
                                commonMasterId = eMailComm[i].MasterCustomerId;
                            }
                            else
                            {
                                if (string.Compare(eMailComm[i].MasterCustomerId, commonMasterId, true) != 0)
                                {
                                    return null; //this means that there are multiple mastertids with this email
                                }
                            }

                        }
                    }
                }
                // Null here means neither pass found a communication with an active customer.
                return commonMasterId;
            }

            return null;
        }
    }
}
