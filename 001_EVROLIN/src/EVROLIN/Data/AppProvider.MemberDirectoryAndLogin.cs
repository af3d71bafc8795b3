/*
 * Reads member directory data and creates or looks up customer records for sign-in and
 * registration. The directory queries build SQL text over the member list view, left-joined to
 * address, alias, biography, booth, contact and focus views, under shared membership filters. Each
 * one sends its text through TIMSS.Global.App.GetData as a SimpleRequest and returns the first
 * result table as a list of DataRow, or null when anything throws. Login reduces an SSOProvider
 * result to a master and sub customer id pair, the same pair GetLabelName and IsCustomerActive
 * take for their collection lookups. APIRegisterUser fills a new customer record, saves it, and
 * reports the new ids or the save's validation messages. The methods keep no state of their own;
 * the collection lookups use the class's OrgId and OrgUnitId.
 */
using App.BO;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Text;
using TIMSS.API.CustomerInfo;
using TIMSS.DataAccess;
using TIMSS.Enumerations;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Returns the directory profile rows for one member id. ML drives the query and every
        /// other source is left-joined, so a member with no address, biography, alias, booth or
        /// contact rows still appears with those columns null; the ABF2 condition accepts a null
        /// code for the same reason. With no DISTINCT, several joined alias, focus or booth rows
        /// can repeat one member, so a caller may get more than one row for an id. The int id
        /// enters the SQL text as bare digits.
        /// </summary>
        public static List<DataRow> GetMember(int ID)
        {
            // Any exception in the try becomes a null return, so null signals failure while an
            // empty list signals no match; every query method below follows the same pattern.
            try
            {
                // Each FOR XML PATH('') subquery joins its rows into one string, and SUBSTRING
                // from position 2 drops the first character: booths 101 and 205 give ',101,205',
                // then '101,205', capped at 1000 characters. CompanyWeb becomes an HTML anchor
                // with target="_blank", because each doubled quote in the verbatim string yields
                // one quote mark. BusinessDescription falls back to ML.COMMENTS when no biography
                // text exists. Rows must begin on or after the value
                // dbo.usr_func_get_mbr_cycle_dates(1) returns and end exactly on the value for 2.
                string sqlQuery = @"
                        SELECT TOP ( 100 ) PERCENT
                        ML.SHIP_MASTER_CUSTOMER_ID AS CUSTOMER
                        ,SUBSTRING(( SELECT  ', ' + search_name
                           FROM    CUS_ALIAS CA
                           WHERE   CA.MASTER_CUSTOMER_ID = APA.MASTER_CUSTOMER_ID
                           FOR XML PATH(''), ELEMENTS), 2, 1000) AS CompanyName
                        ,ML.LABEL_NAME AS Company_Label_Name
                        ,APA.ADDRESS_1 AS CompanyAddress1
                        ,APA.ADDRESS_2 AS CompanyAddress2
                        ,ISNULL(APA.ADDRESS_1, '') + ' ' + ISNULL(APA.ADDRESS_2, '') AS FULL_ADDR
                        ,APA.CITY AS CompanyCity
                        ,APA.STATE AS CompanyState
                        ,APA.POSTAL_CODE AS CompanyZip
                        ,APA.COUNTRY_CODE AS CompanyCountry
                        ,APA.PHONE AS CompanyPhone
                        ,APA.PHONE800 AS Toll_Free
                        ,APA.FAX AS CompanyFax
                        ,APA.EMAIL AS CompanyEmail
                        ,CASE WHEN APA.WEB IS NOT NULL
                           THEN '<a href= http://' + APA.WEB + ' ' + 'target=""_blank"">' + APA.WEB + '</a>'
                           ELSE APA.WEB
                          END AS CompanyWeb
                        ,APA.FACEBOOK
                        ,APA.TWITTER
                        ,APA.LINKEDIN
                        ,dbo.View_ATA_MBR_PC_V2.LABEL_NAME AS PrimaryContact
                        ,dbo.View_ATA_MBR_PC_V2.PC_ADDR1 AS PC_CompanyAddress1
                        ,dbo.View_ATA_MBR_PC_V2.PC_ADDR2 AS PC_CompanyAddress2
                        ,dbo.View_ATA_MBR_PC_V2.PC_CITY
                        ,dbo.View_ATA_MBR_PC_V2.PC_STATE
                        ,dbo.View_ATA_MBR_PC_V2.PC_ZIP
                        ,dbo.View_ATA_MBR_PC_V2.PC_PHONE
                        ,ISNULL(dbo.CUS_BIOGRAPHY.BIOGRAPHY_TEXT, ML.COMMENTS) AS BusinessDescription
                        ,SUBSTRING(( SELECT  ',' + BOOTH_NO
                           FROM    dbo.View_ATA_NT_XBT_10MCE XBT
                           WHERE   XBT.SHIP_MASTER_CUSTOMER_ID = ML.SHIP_MASTER_CUSTOMER_ID
                           FOR XML PATH(''), ELEMENTS), 2, 1000) AS BOOTH
                        ,ML.LEVEL1 AS MemberType
                        ,ML.BITMAP_IMAGE
                        ,SUBSTRING(( SELECT  DISTINCT(', ' + BUSINESS_FOCUS_CATEGORY)
                           FROM    dbo.View_ATA_NT_ALBusinessFocus_New ABF
                           WHERE   ML.SHIP_MASTER_CUSTOMER_ID = ABF.MASTER_CUSTOMER_ID
                           FOR XML PATH(''), ELEMENTS), 2, 1000) AS BUSINESS_FOCUS_CATEGORY
                        ,SUBSTRING(( SELECT  DISTINCT(', ' + BUSINESS_FOCUS_SUBCATEGORY)
                           FROM    dbo.View_ATA_NT_ALBusinessFocus_New ABF
                           WHERE   ML.SHIP_MASTER_CUSTOMER_ID = ABF.MASTER_CUSTOMER_ID
                           FOR XML PATH(''), ELEMENTS), 2, 1000) AS BUSINESS_FOCUS_SUBCATEGORY
                        FROM
                          dbo.View_ATA_MBR_LIST AS ML 
                          LEFT OUTER JOIN dbo.CUS_BIOGRAPHY ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.CUS_BIOGRAPHY.MASTER_CUSTOMER_ID
                          LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus_New ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.View_ATA_NT_ALBusinessFocus_New.MASTER_CUSTOMER_ID 
                          LEFT OUTER JOIN dbo.CUS_ALIAS ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.CUS_ALIAS.MASTER_CUSTOMER_ID 
                          LEFT OUTER JOIN dbo.[View_ATA_PKG_ADDR_PFE V2] AS APA ON ML.SHIP_ADDRESS_ID = APA.CUS_ADDRESS_ID AND ML.SHIP_MASTER_CUSTOMER_ID = APA.MASTER_CUSTOMER_ID 
                          LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus AS ABF2 ON ML.SHIP_MASTER_CUSTOMER_ID = ABF2.MASTER_CUSTOMER_ID 
                          LEFT OUTER JOIN dbo.View_ATA_NT_XBT_10MCE AS XBT ON XBT.SHIP_MASTER_CUSTOMER_ID = ML.SHIP_MASTER_CUSTOMER_ID 
                          LEFT OUTER JOIN dbo.View_ATA_MBR_PC_V2 ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.View_ATA_MBR_PC_V2.RELATED_MASTER_CUSTOMER_ID
                        WHERE
                        (ML.PARENT_PRODUCT = 'ATA')
                        AND (ABF2.DEMOGRAPHIC_CODE = 'SUPPLIERTYPE' OR ABF2.DEMOGRAPHIC_CODE IS NULL)
                        AND (ML.LINE_STATUS_CODE <> 'C')
                        AND (ML.ORDER_STATUS_CODE <> 'C')
                        AND (ML.LEVEL3 <> 'MSU')
                        AND (ML.LEVEL2 = 'AL')
                        AND (ML.SHIP_MASTER_CUSTOMER_ID = " + ID +@")
                        AND (ML.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1))
                        AND (ML.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2))
                        --AND (ML.CYCLE_BEGIN_DATE >= CONVERT(DATETIME, '2015-01-01 00:00:00', 102)) 
                         --AND(ML.CYCLE_END_DATE = CONVERT(DATETIME, '2015-12-31 00:00:00', 102)) ";
                SimpleRequest request = new SimpleRequest("MasterRecordFilter", sqlQuery,null);
                // Only the first table of the unpacked result is used, and ToList copies its rows
                // into a list the caller can count and index.
                return TIMSS.Global.App.GetData(request).Unpack().Tables[0].AsEnumerable().ToList();
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Lists PARENT_PRODUCT for each membership line of a customer whose cycle end has not
        /// passed and whose line status is not 'C'. Single quotes in the id are doubled so the
        /// value stays inside its SQL literal, so O'X is sent as 'O''X'. A null id makes the ?.
        /// chain yield null, which concatenates as an empty string, so the query compares against
        /// '' instead of throwing.
        /// </summary>
        public static List<DataRow> GetParentProduct(string customerId)
        {
            try
            {
                string sqlQuery = @"
                        select PARENT_PRODUCT
                        from ORD_MEMBERSHIP_INFO_VW where SHIP_MASTER_CUSTOMER_ID ='"+ customerId?.Replace("'", "''") + @"'
                        and CYCLE_END_DATE >= GETDATE() and LINE_STATUS_CODE <> 'C'";
                SimpleRequest request = new SimpleRequest("MasterRecordFilter", sqlQuery, null);
                return TIMSS.Global.App.GetData(request).Unpack().Tables[0].AsEnumerable().ToList();
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Returns every column of the rows in VW_ATA_User_Mbr_IMS_Directory_Movers whose
        /// EmployeeMCID equals the id. An empty list means no row matched. Quote doubling and null
        /// handling work as in GetParentProduct.
        /// </summary>
        public static List<DataRow> IsUserMOVMember(string customerId)
        {
            try
            {
                string sqlQuery = @"select * from VW_ATA_User_Mbr_IMS_Directory_Movers where EmployeeMCID = '"+customerId?.Replace("'", "''")+@"' ";
                SimpleRequest request = new SimpleRequest("MasterRecordFilter", sqlQuery, null);
                return TIMSS.Global.App.GetData(request).Unpack().Tables[0].AsEnumerable().ToList();
            }
            catch (Exception)
            { return null; }
        }


        /// <summary>
        /// Runs a directory search under the same membership filters as GetMember, with a shorter
        /// select list, DISTINCT to collapse identical rows produced by the joins, and results
        /// sorted by label name. Each of the three criteria is optional: a null or whitespace-only
        /// value adds no condition, and all non-blank ones are combined with AND.
        /// </summary>
        public static List<DataRow> SearchMembers(string keywords, string businessFocus, string businessSubFocus)
        {
            // AppendLine ends every fragment with a newline, which stops the -- commented lines
            // from swallowing the conditions appended after them.
            StringBuilder sbSQLQuery = new StringBuilder();

            try
            {
                sbSQLQuery.AppendLine("SELECT DISTINCT TOP(100) PERCENT");
                sbSQLQuery.AppendLine("ML.SHIP_MASTER_CUSTOMER_ID AS CUSTOMER");
                sbSQLQuery.AppendLine(", ML.LABEL_NAME AS Company_Label_Name");
                sbSQLQuery.AppendLine(", APA.PHONE AS CompanyPhone");
                sbSQLQuery.AppendLine(", APA.PHONE800 AS Toll_Free");
                sbSQLQuery.AppendLine(", CASE WHEN APA.WEB IS NOT NULL");
                sbSQLQuery.AppendLine("THEN '<a href= http://' + APA.WEB + ' ' + 'target=_blank>' + APA.WEB + '</a>'");
                sbSQLQuery.AppendLine("ELSE APA.WEB END AS CompanyWeb");
                sbSQLQuery.AppendLine(", SUBSTRING((SELECT  DISTINCT(', ' + BUSINESS_FOCUS_CATEGORY)");
                sbSQLQuery.AppendLine("FROM    dbo.View_ATA_NT_ALBusinessFocus_New ABF");
                sbSQLQuery.AppendLine("WHERE   ML.SHIP_MASTER_CUSTOMER_ID = ABF.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("FOR XML PATH(''), ELEMENTS), 2, 1000) AS BUSINESS_FOCUS_CATEGORY");
                sbSQLQuery.AppendLine(", SUBSTRING((SELECT  DISTINCT(', ' + BUSINESS_FOCUS_SUBCATEGORY)");
                sbSQLQuery.AppendLine("FROM    dbo.View_ATA_NT_ALBusinessFocus_New ABF");
                sbSQLQuery.AppendLine("WHERE   ML.SHIP_MASTER_CUSTOMER_ID = ABF.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("FOR XML PATH(''), ELEMENTS), 2, 1000) AS BUSINESS_FOCUS_SUBCATEGORY");
                sbSQLQuery.AppendLine("FROM");
                sbSQLQuery.AppendLine("dbo.View_ATA_MBR_LIST AS ML");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus_New");
                sbSQLQuery.AppendLine("ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.View_ATA_NT_ALBusinessFocus_New.MASTER_CUSTOMER_ID"); 
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.CUS_ALIAS ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.CUS_ALIAS.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.[View_ATA_PKG_ADDR_PFE V2]");
                sbSQLQuery.AppendLine("AS APA");
                sbSQLQuery.AppendLine("ON ML.SHIP_ADDRESS_ID = APA.CUS_ADDRESS_ID AND ML.SHIP_MASTER_CUSTOMER_ID = APA.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus AS ABF2 ON ML.SHIP_MASTER_CUSTOMER_ID = ABF2.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_XBT_10MCE AS XBT ON XBT.SHIP_MASTER_CUSTOMER_ID = ML.SHIP_MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_MBR_PC_V2 ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.View_ATA_MBR_PC_V2.RELATED_MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("WHERE");
                sbSQLQuery.AppendLine("(ML.PARENT_PRODUCT = 'ATA')");
                sbSQLQuery.AppendLine("AND(ABF2.DEMOGRAPHIC_CODE = 'SUPPLIERTYPE' OR ABF2.DEMOGRAPHIC_CODE IS NULL)");
                sbSQLQuery.AppendLine("AND(ML.LINE_STATUS_CODE<> 'C')");
                sbSQLQuery.AppendLine("AND(ML.ORDER_STATUS_CODE<> 'C')");
                sbSQLQuery.AppendLine("AND(ML.LEVEL3<> 'MSU')");
                sbSQLQuery.AppendLine("AND(ML.LEVEL2 = 'AL')");
                sbSQLQuery.AppendLine("AND(ML.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1))");
                sbSQLQuery.AppendLine("AND(ML.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2))");
                sbSQLQuery.AppendLine("--AND(ML.CYCLE_BEGIN_DATE >=  DATEADD(yy, DATEDIFF(yy,0, getdate()), 0))");
                sbSQLQuery.AppendLine("--AND(ML.CYCLE_END_DATE = DATEADD(yy, DATEDIFF(yy, 0, getdate()) + 1, -1))");
                // Keywords match anywhere in ML.LABEL_NAME. Quotes are doubled, but % and _ keep
                // their LIKE meaning, so 'A_C' also matches 'ABC'. The untrimmed value goes into
                // the pattern, so surrounding spaces take part in the match.
                if(keywords != null && keywords.Trim().Length>0)
                {
                    sbSQLQuery.AppendLine(" AND( ML.LABEL_NAME like '%" + keywords.Replace("'", "''") + "%' )");
                }
                // The focus filters test the columns of the joined rows, not the comma-joined
                // select-list columns, because SQL Server does not let WHERE refer to select-list
                // aliases. A member passes if a joined row matches, and its output still lists all
                // its categories.
                if (businessFocus != null && businessFocus.Trim().Length > 0)
                {
                    sbSQLQuery.AppendLine(" AND ( BUSINESS_FOCUS_CATEGORY LIKE '%" + businessFocus.Replace("'", "''") + "%')");
                }
                if (businessSubFocus != null && businessSubFocus.Trim().Length > 0)
                {
                    sbSQLQuery.AppendLine(" AND ( BUSINESS_FOCUS_SUBCATEGORY LIKE '%" + businessSubFocus.Replace("'", "''") + "%')");
                }
                // ORDER BY is appended last so that it follows whichever optional conditions were
                // added.
                sbSQLQuery.AppendLine(" ORDER BY ML.LABEL_NAME");

                SimpleRequest request = new SimpleRequest("MasterRecordFilter", sbSQLQuery.ToString(),null);
                // As in GetMember, only the first result table is returned, and a failed query
                // yields null rather than an empty list.
                return TIMSS.Global.App.GetData(request).Unpack().Tables[0].AsEnumerable().ToList();
            }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// Runs the SearchMembers query without keyword or focus filters and instead keeps only
        /// label names that start with the given text. A null letter makes the Trim call throw, and
        /// the catch turns that into a null result.
        /// </summary>
        public static List<DataRow> SearchMembersByLetter(string letter)
        {
            StringBuilder sbSQLQuery = new StringBuilder();

            try
            {
                sbSQLQuery.AppendLine("SELECT DISTINCT TOP(100) PERCENT");
                sbSQLQuery.AppendLine("ML.SHIP_MASTER_CUSTOMER_ID AS CUSTOMER");
                sbSQLQuery.AppendLine(", ML.LABEL_NAME AS Company_Label_Name");
                sbSQLQuery.AppendLine(", APA.PHONE AS CompanyPhone");
                sbSQLQuery.AppendLine(", APA.PHONE800 AS Toll_Free");
                sbSQLQuery.AppendLine(", CASE WHEN APA.WEB IS NOT NULL");
                sbSQLQuery.AppendLine("THEN '<a href= http://' + APA.WEB + ' ' + 'target=_blank>' + APA.WEB + '</a>'");
                sbSQLQuery.AppendLine("ELSE APA.WEB END AS CompanyWeb");
                sbSQLQuery.AppendLine(", SUBSTRING((SELECT  DISTINCT(', ' + BUSINESS_FOCUS_CATEGORY)");
                sbSQLQuery.AppendLine("FROM    dbo.View_ATA_NT_ALBusinessFocus_New ABF");
                sbSQLQuery.AppendLine("WHERE   ML.SHIP_MASTER_CUSTOMER_ID = ABF.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("FOR XML PATH(''), ELEMENTS), 2, 1000) AS BUSINESS_FOCUS_CATEGORY");
                sbSQLQuery.AppendLine(", SUBSTRING((SELECT  DISTINCT(', ' + BUSINESS_FOCUS_SUBCATEGORY)");
                sbSQLQuery.AppendLine("FROM    dbo.View_ATA_NT_ALBusinessFocus_New ABF");
                sbSQLQuery.AppendLine("WHERE   ML.SHIP_MASTER_CUSTOMER_ID = ABF.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("FOR XML PATH(''), ELEMENTS), 2, 1000) AS BUSINESS_FOCUS_SUBCATEGORY");
                sbSQLQuery.AppendLine("FROM");
                sbSQLQuery.AppendLine("dbo.View_ATA_MBR_LIST AS ML");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus_New");
                sbSQLQuery.AppendLine("ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.View_ATA_NT_ALBusinessFocus_New.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.CUS_ALIAS ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.CUS_ALIAS.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.[View_ATA_PKG_ADDR_PFE V2]");
                sbSQLQuery.AppendLine("AS APA");
                sbSQLQuery.AppendLine("ON ML.SHIP_ADDRESS_ID = APA.CUS_ADDRESS_ID AND ML.SHIP_MASTER_CUSTOMER_ID = APA.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_ALBusinessFocus AS ABF2 ON ML.SHIP_MASTER_CUSTOMER_ID = ABF2.MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_NT_XBT_10MCE AS XBT ON XBT.SHIP_MASTER_CUSTOMER_ID = ML.SHIP_MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("LEFT OUTER JOIN dbo.View_ATA_MBR_PC_V2 ON ML.SHIP_MASTER_CUSTOMER_ID = dbo.View_ATA_MBR_PC_V2.RELATED_MASTER_CUSTOMER_ID");
                sbSQLQuery.AppendLine("WHERE");
                sbSQLQuery.AppendLine("(ML.PARENT_PRODUCT = 'ATA')");
                sbSQLQuery.AppendLine("AND(ABF2.DEMOGRAPHIC_CODE = 'SUPPLIERTYPE' OR ABF2.DEMOGRAPHIC_CODE IS NULL)");
                sbSQLQuery.AppendLine("AND(ML.LINE_STATUS_CODE<> 'C')");
                sbSQLQuery.AppendLine("AND(ML.ORDER_STATUS_CODE<> 'C')");
                sbSQLQuery.AppendLine("AND(ML.LEVEL3<> 'MSU')");
                sbSQLQuery.AppendLine("AND(ML.LEVEL2 = 'AL')");
                sbSQLQuery.AppendLine("AND(ML.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1))");
                sbSQLQuery.AppendLine("AND(ML.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2))");
                sbSQLQuery.AppendLine("--AND(ML.CYCLE_BEGIN_DATE >=  DATEADD(yy, DATEDIFF(yy,0, getdate()), 0))");
                sbSQLQuery.AppendLine("--AND(ML.CYCLE_END_DATE = DATEADD(yy, DATEDIFF(yy, 0, getdate()) + 1, -1))");
                
                // Only a non-blank value adds the prefix test, so empty or whitespace text returns
                // every qualifying member. The check trims the value but the pattern does not, so
                // ' B' looks for names that start with a space followed by B.
                if (letter.Trim().Length > 0)
                {
                    // 'B' becomes LIKE 'B'+'%', which SQL Server evaluates as 'B%', a prefix
                    // match. A longer value such as 'Be' narrows the match to that prefix.
                    sbSQLQuery.AppendLine("AND ( ML.LABEL_NAME like '" + letter.Replace("'", "''") + "'+'%' )");
                }
                sbSQLQuery.AppendLine(" ORDER BY ML.LABEL_NAME");
                SimpleRequest request = new SimpleRequest("MasterRecordFilter", sbSQLQuery.ToString(), null);
                return TIMSS.Global.App.GetData(request).Unpack().Tables[0].AsEnumerable().ToList();
            }
            catch (Exception)
            { return null; }
        }


        /// <summary>
        /// Authenticates through SSOProvider.Login and returns a new CustomerOutputParameters
        /// holding only the master and sub customer ids. It returns null when the SSO result is
        /// null or is not a CustomerOutputParameters.
        /// </summary>
        public static CustomerOutputParameters Login(string username, string password)
        {
            CustomerOutputParameters customer = null;
            // The ids are joined as 'master|sub' and split again below, so 'A100' and 0 give
            // 'A100|0', which splits into 'A100' and '0'.
            string customerId = SSOProvider.Login(username, password) is CustomerOutputParameters ssoCustomer ? ssoCustomer.MasterCustomerId + "|" + ssoCustomer.SubCustomerId : null;
            if (!string.IsNullOrEmpty(customerId))
            {
                string[] customerIdSplit = customerId.Split('|');
                // Exactly two parts are required, so a master id that itself contains '|' produces
                // three parts and the method returns null.
                if (customerIdSplit != null && customerIdSplit.Length == 2)
                {
                    customer = new CustomerOutputParameters();
                    customer.MasterCustomerId = customerIdSplit[0];
                    // Convert.ToInt32 parses the sub id back from its text form, so 0 round-trips
                    // to 0.
                    customer.SubCustomerId = Convert.ToInt32(customerIdSplit[1]);
                }
            }

            return customer;
        }

        /// <summary>
        /// Loads the customer collection filtered to one master and sub id pair and returns the
        /// first record's LabelName, or null when no record comes back. The sub id is passed to the
        /// filter as text.
        /// </summary>
        public static string GetLabelName(string MasterCustomerId, int SubCustomerId)
        {
            ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
            customers.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equals, MasterCustomerId);
            customers.Filter.Add("SubCustomerId", QueryOperatorEnum.Equals, SubCustomerId.ToString());
            customers.Fill();

            if (customers != null && customers.Count > 0 && customers[0] != null)
            {
                return customers[0].LabelName;
            }
            return null;
        }

        /// <summary>
        /// Looks up one customer the same way as GetLabelName and reports whether its status code
        /// text equals ACTIVE, ignoring case, so 'Active' also counts. CustomerType receives the
        /// record's RecordType only when a record is found. When none is found, the method returns
        /// false and leaves the caller's value unchanged.
        /// </summary>
        public static bool IsCustomerActive(string MasterCustomerId, int SubCustomerId, ref string CustomerType)
        {
            ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
            customers.Filter.Add("MasterCustomerId", QueryOperatorEnum.Equals, MasterCustomerId);
            customers.Filter.Add("SubCustomerId", QueryOperatorEnum.Equals, SubCustomerId.ToString());
            customers.Fill();

            if (customers != null && customers.Count > 0 && customers[0] != null)
            {
                CustomerType = customers[0].RecordType;
                return string.Compare(customers[0].CustomerStatusCodeString, "ACTIVE", true) == 0;
            }
            return false;
        }

        /// <summary>
        /// Creates and saves one new individual customer from form values and returns a
        /// MessageResult. On success, Status is true and the result carries the new master and sub
        /// ids; otherwise Status is false and the result carries an error message. Middle name,
        /// gender, position, job title, extra address lines, state, phone and web credentials are
        /// applied only when non-empty, while the other values, including company name, are
        /// assigned as given.
        /// </summary>
        public static MessageResult APIRegisterUser(string email, string username, string password,
            string prefix, string sufix, string firstname, string middlename, string lastname, string gender, string position,
            string jobtitle, string addresstype, string country, string address_1, string address_2,
            string address_3, string address_4, string city, string state, string postal_code, string location,
            string phone_country, string phone_country_code, string phone_area_code, string phone_number,
            string ReleatedMasterCustomerId, string CompanyName)
        {
            try
            {
                // customers[0] below is taken to be the record that AddNew has just created in
                // this fresh collection.
                ICustomers customers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
                customers.AddNew();

                customers[0].FirstName = firstname;

                if (!string.IsNullOrEmpty(middlename))
                    customers[0].MiddleName = middlename;

                customers[0].LastName = lastname;
                customers[0].NamePrefixString = prefix;
                customers[0].NameSuffixString = sufix;
                // Each code field is set by looking up a key in that field's own code list and
                // converting the entry with ToCodeObject. Gender, position, address type, country
                // and phone location come from the caller. Class INDIV, status ACTIVE, address
                // status GOOD, comm types EMAIL and PHONE, and email location WORK are fixed keys.
                if (!string.IsNullOrEmpty(gender))
                    customers[0].GenderCode = customers[0].GenderCode.List[gender].ToCodeObject();

                customers[0].CustomerClassCode = customers[0].CustomerClassCode.List["INDIV"].ToCodeObject();
                customers[0].CustomerStatusCode = customers[0].CustomerStatusCode.List["ACTIVE"].ToCodeObject();

                if (!string.IsNullOrEmpty(position))
                    customers[0].JobFunctionCode = customers[0].JobFunctionCode.List[position].ToCodeObject();

                if (!string.IsNullOrEmpty(jobtitle))
                    customers[0].PrimaryJobTitle = jobtitle;

                // RecordType is the value IsCustomerActive later hands back as CustomerType, so
                // new registrations report 'I'.
                customers[0].RecordType = "I";

                // The default address is marked as both ship-to and bill-to. Its label copies the
                // LabelName the customer holds once the name fields above have been set.
                ICustomerAddressDetail address = customers[0].CreateDefaultAddress();
                address.AddressTypeCode = address.AddressTypeCode.List[addresstype].ToCodeObject();
                address.AddressStatusCode = address.AddressStatusCode.List["GOOD"].ToCodeObject();
                address.LabelName = customers[0].LabelName;

                // A company master id is linked only when one is given, but CompanyName is
                // assigned every time, even when it is null or empty.
                if (!string.IsNullOrEmpty(ReleatedMasterCustomerId))
                {
                    address.CompanyMasterCustomer = ReleatedMasterCustomerId;
                }
                address.CompanyName = CompanyName;
                address.ShipToFlag = true;
                address.BillToFlag = true;

                ICustomerAddress add = address.Address;
                add.CountryCode = add.CountryCode.List[country].ToCodeObject();
                add.Address1 = address_1;

                if (!string.IsNullOrEmpty(address_2))
                    add.Address2 = address_2;

                if (!string.IsNullOrEmpty(address_3))
                    add.Address3 = address_3;

                if (!string.IsNullOrEmpty(address_4))
                    add.Address4 = address_4;

                add.City = city;

                if (!string.IsNullOrEmpty(state))
                    add.State = state;

                add.PostalCode = postal_code;

                // The email is stored as a primary, active, published WORK communication and
                // written to both FormattedPhoneAddress and SearchPhoneAddress. Its sub id is
                // fixed at 0 and its master id is copied from the new record.
                ICustomerCommunication communication = customers[0].Communications.CreateNew();
                communication.MasterCustomerId = customers[0].MasterCustomerId;
                communication.SubCustomerId = 0;
                communication.CommTypeCode = communication.CommTypeCode.List["EMAIL"].ToCodeObject();
                communication.CommLocationCode = communication.CommLocationCode.List["WORK"].ToCodeObject();
                communication.PrimaryFlag = true;
                communication.ActiveFlag = true;
                communication.FormattedPhoneAddress = email;
                communication.SearchPhoneAddress = email;
                communication.PublishFlag = true;
                customers[0].Communications.Add(communication);

                // The phone entry is created every time, but it is filled and added to
                // Communications only when phone_number is non-empty. Otherwise the other phone
                // arguments have no effect.
                ICustomerCommunication communicationphone = customers[0].Communications.CreateNew();
                if (!string.IsNullOrEmpty(phone_number))
                {
                    communicationphone.CountryCode = phone_country;
                    communicationphone.CommTypeCode = communicationphone.CommTypeCode.List["PHONE"].ToCodeObject();
                    communicationphone.CommLocationCode = communicationphone.CommLocationCode.List[location].ToCodeObject();
                    communicationphone.PrimaryFlag = true;
                    communicationphone.ActiveFlag = true;
                    communicationphone.PhoneNumber = phone_number;
                    communicationphone.PhoneAreaCode = phone_area_code;
                    communicationphone.PhoneCountryCode = phone_country_code;
                    communicationphone.PublishFlag = true;
                    communicationphone.MasterCustomerId = customers[0].MasterCustomerId;
                    communicationphone.SubCustomerId = 0;
                    customers[0].Communications.Add(communicationphone);
                }

                // Web credentials are set only when both username and password are non-empty;
                // passing just one leaves the record with neither.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    customers[0].WebUserID = username;
                    customers[0].WebPassword = password;
                }


                // The returned ids are read from the record only after Save has returned true.
                if (customers.Save() == true)
                {
                    return new MessageResult { Status = true, mcid = customers[0].MasterCustomerId, scid = customers[0].SubCustomerId };
                }
                else
                {
                    // Every validation issue becomes one line of the message. Keys containing
                    // DuplicateCustomerMatchesFoundIssue, and SSOValidationIssue keys whose
                    // message contains 'is associated', are reported as 'Duplicate Customer
                    // Found'. For example, one duplicate issue plus one issue with message M give
                    // 'Duplicate Customer Found' and M, each followed by Environment.NewLine.
                    if (customers.ValidationIssues.Count > 0)
                    {
                        string result = string.Empty;
                        for (int i = 0; i <= customers.ValidationIssues.Count - 1; i++)
                        {
                            if (customers.ValidationIssues[i].Key.Contains("DuplicateCustomerMatchesFoundIssue") ||
                                (customers.ValidationIssues[i].Key.Contains("SSOValidationIssue") && customers.ValidationIssues[i].Message.Contains("is associated")))
                            {
                                result = result + "Duplicate Customer Found" + Environment.NewLine;
                            }
                            else
                            {
                                result = result + customers.ValidationIssues[i].Message + Environment.NewLine;
                            }
                        }

                        // The combined message is passed to a new LogWriter at Debug level before
                        // it is returned.
                        new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + result);

                        return new MessageResult { Status = false, ErrorMessage = result };
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or saving the customer lands here, and only its
                // message becomes the ErrorMessage.
                new LogWriter(LogWriter.Level.Debug, "APIRegisterUser result:\n" + ex.Message);
                return new MessageResult { Status = false, ErrorMessage = ex.Message };
            }
            // Reached only when Save returns false with no validation issues, in which case the
            // result carries GenericMessage.
            new LogWriter(LogWriter.Level.Debug, "APIRegisterUser End");
            return new MessageResult { Status = false, ErrorMessage = GenericMessage };
        }

    }
}
