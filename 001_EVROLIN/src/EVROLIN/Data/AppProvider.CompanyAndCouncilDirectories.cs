/*
 * Builds SQL text for the member directory and the council directories, sends each query as a
 * "MasterRecordFilter" data request, and returns the rows of the first result table as a list.
 * Caller-supplied text passes through EscapeSqlLiteral before it is placed inside quoted SQL
 * literals. GetCouncilMember and GetCouncilMembers both take the query text from
 * GetBaseCouncilMembersQuery, wrap it as a derived table named t, and filter on the base query's
 * output column names. Every method that runs a request returns null if that request or its
 * unpacking throws, so callers must treat null as failure and an empty list as no matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TIMSS.DataAccess;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Custom

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal. For
        /// example, O'Neil becomes O''Neil, which SQL Server reads back as O'Neil. The method adds
        /// no surrounding quotes; every caller writes those itself.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            // Convert.ToString turns a null object into an empty string. A null parameter value
            // therefore produces an empty literal rather than an exception.
            return Convert.ToString(value)?.Replace("'", "''");
        }
        
        /// <summary>
        /// Returns one row per distinct combination of the selected customer, name, address and
        /// alias columns, sorted by company name. On any failure it returns null instead of a list.
        /// </summary>
        public static List<DataRow> GetAllBOC3Members()
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                sqltext.AppendLine("SELECT distinct BOC.SHIP_MASTER_CUSTOMER_ID, BOC.Label_name, CAD.COMPANY_NAME AS CNAME, CA.FORMATTED_ADDRESS , cls.SEARCH_NAME, CA.SFDC_FORMATTED_ADDRESS, CA.City, CA.State, CA.POSTAL_CODE   ");
                sqltext.AppendLine("FROM");
                sqltext.AppendLine("VIew_ATA_subscription_boc3 BOC ");
                // Only the address detail row with PRIORITY_SEQ 0 is joined, which limits each
                // customer to that one address link. A customer with no such row drops out of the
                // result because this is an inner join.
                sqltext.AppendLine(" inner join CUS_ADDRESS_DETAIL CAD ON BOC.SHIP_MASTER_CUSTOMER_ID = CAD.MASTER_CUSTOMER_ID and CAD.PRIORITY_SEQ =0 ");
                sqltext.AppendLine(" inner join CUS_ADDRESS CA on cad.CUS_ADDRESS_ID = ca.CUS_ADDRESS_ID ");
                // The alias join is an outer join, so customers without a matching alias row still
                // appear, with a null SEARCH_NAME.
                sqltext.AppendLine(" LEFT outer join CUS_ALIAS CLS on boc.SHIP_MASTER_CUSTOMER_ID = cls.MASTER_CUSTOMER_ID and cls.ALIAS_CODE = 'MC' ");
                sqltext.AppendLine("ORDER BY CNAME");


                // The request carries no parameter object (the third argument is null); the whole
                // query is plain text. Only Tables[0] of the unpacked result is read.
                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                // Any exception becomes a null return value, and the exception object is not used.
                return null;
            }
        }

        /// <summary>
        /// Lists distinct parent companies from the member directory view, sorted by parent name,
        /// for use as filter choices.
        /// </summary>
        public static List<DataRow> GetMOSParentCompanies()
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                // NULLIF turns an empty ParentMCID into NULL, and ISNULL then substitutes
                // ParentName. A row with ParentMCID '' and ParentName 'Independent' therefore
                // comes back with ParentMCID 'Independent'. A non-empty ID is returned unchanged.
                sqltext.AppendLine("SELECT DISTINCT ISNULL(NULLIF(ParentMCID, ''),ParentName ) as  ParentMCID , ParentName  ");
                sqltext.AppendLine("FROM VW_ATA_User_Mbr_Directory_MOV ");
                sqltext.AppendLine("ORDER BY ParentName");

                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns state codes and descriptions for country code 'USA', ordered by description. A
        /// caller can pass one of these codes to SearchMOSMembers.
        /// </summary>
        public static List<DataRow> GetMOSCompanyStates()
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                sqltext.AppendLine("SELECT  STATE_CODE , STATE_DESCR ");
                sqltext.AppendLine("FROM APP_STATE ");
                sqltext.AppendLine("where COUNTRY_CODE = 'USA' ");
                sqltext.AppendLine("ORDER BY STATE_DESCR ");

                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every column of every row in the member directory view, with no filter and no
        /// ORDER BY. The row order is therefore whatever the database produces.
        /// </summary>
        public static List<DataRow> GetAllMOSMembers()
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                sqltext.AppendLine("SELECT * ");
                sqltext.AppendLine("FROM");
                sqltext.AppendLine("VW_ATA_User_Mbr_Directory_MOV MOV ");

                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Each argument adds one optional AND condition. Null or blank arguments add nothing, so
        /// calling with all three empty returns the same rows as GetAllMOSMembers.
        /// </summary>
        public static List<DataRow> SearchMOSMembers(string keywords, string parentCompany, string state)
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                sqltext.AppendLine("SELECT * ");
                sqltext.AppendLine("FROM");
                sqltext.AppendLine("VW_ATA_User_Mbr_Directory_MOV MOV ");
                // The always-true 1=1 lets every optional condition below begin with AND,
                // whichever combination of them is present.
                sqltext.AppendLine("where 1=1");
                // The trimmed length only decides whether to filter. The untrimmed text goes into
                // the pattern, so " abc " searches for '% abc %' and the surrounding spaces must
                // match.
                if (keywords != null && keywords.Trim().Length > 0) 
                { sqltext.AppendLine(" AND( MOV.AgentName like '%" + EscapeSqlLiteral(keywords) + "%' ) "); }

                if (!string.IsNullOrEmpty(parentCompany))
                {
                        // The exact value "Independ" is not looked up as an ID. It is matched on
                        // the parent name 'Independent' instead, and any other non-empty value is
                        // compared against ParentMCID.
                        if (parentCompany == "Independ")
                        {
                            sqltext.AppendLine(" and MOV.ParentName = 'Independent' ");
                        }
                        else
                        {
                            sqltext.AppendLine(" and MOV.ParentMCID = '" + EscapeSqlLiteral(parentCompany) + "' ");
                        }
                }

                 // State is an exact match on MOV.State. No trimming or case handling happens in
                 // this code.
                 if (!string.IsNullOrEmpty(state))
                      sqltext.AppendLine(" and MOV.State = '" + EscapeSqlLiteral(state) + "' ");


                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Matches agents whose name starts with the given text. The pattern has no leading
        /// wildcard, so "B" becomes LIKE 'B%'. Text longer than one character works as a prefix
        /// too.
        /// </summary>
        public static List<DataRow> SearchMOSMembersByLetter(string letter)
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                sqltext.AppendLine("SELECT * ");
                sqltext.AppendLine("FROM");
                sqltext.AppendLine("VW_ATA_User_Mbr_Directory_MOV MOV ");
                sqltext.AppendLine("where 1=1");
                // A null or whitespace-only letter skips the filter, and the method then returns
                // the whole view, just like GetAllMOSMembers.
                if (letter != null && letter.Trim().Length > 0)
                { sqltext.AppendLine(" AND( MOV.AgentName like '" + EscapeSqlLiteral(letter) + "%' ) "); }
                        
                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns at most one row for the given agent ID, with social links, image and biography
        /// added. The result is still a list, and it is empty when the ID matches nothing.
        /// </summary>
        public static List<DataRow> GetMOSMemberDetails(string ID)
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();
                sqltext.AppendLine(" SELECT top 1 MOV.* ");
                sqltext.AppendLine(" ,APA.FACEBOOK ");
                sqltext.AppendLine(" ,APA.TWITTER ");
                sqltext.AppendLine(" ,APA.LINKEDIN ");
                sqltext.AppendLine(" ,ML.BITMAP_IMAGE ");
                // When the customer has no biography row, or its text is null, COMMENTS falls back
                // to the product description from the directory view.
                sqltext.AppendLine(" , ISNULL(CB.BIOGRAPHY_TEXT, MOV.Prd_Description) as COMMENTS ");
                sqltext.AppendLine(" FROM VW_ATA_User_Mbr_Directory_MOV MOV ");
                // All three extra sources are left outer joins, so the member row still comes back
                // when any of them is missing, with nulls in those columns.
                sqltext.AppendLine(" LEFT OUTER JOIN dbo.[View_ATA_PKG_ADDR_PFE V2] AS APA ON  Mov.AgentMCID = APA.MASTER_CUSTOMER_ID  ");
                sqltext.AppendLine(" LEFT OUTER JOIN View_ATA_MBR_LIST ML on mov.AgentMCID = ml.SHIP_MASTER_CUSTOMER_ID  ");
                sqltext.AppendLine(" LEFT OUTER JOIN dbo.CUS_BIOGRAPHY CB ON mov.AgentMCID = CB.MASTER_CUSTOMER_ID ");

                sqltext.AppendLine("  WHERE 1 = 1 ");
                // TOP 1 has no ORDER BY. If the joins produce several rows for one agent, any one
                // of them may be returned.
                sqltext.AppendLine(" AND (MOV.AgentMCID = '" + EscapeSqlLiteral(ID) + "')");

                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Lists the distinct LEVEL1 codes of valid products whose parent product is 'TMC', each
        /// paired with a display label.
        /// </summary>
        public static List<DataRow> GetCouncilLevels1()
        {
            try
            {
                StringBuilder sqltext = new StringBuilder();

                sqltext.AppendLine("SELECT DISTINCT dbo.MBR_PRODUCT.LEVEL1,");
                // The CASE maps known codes to labels, for example 'OO' to 'Owner Operator' and
                // 'SE' to 'Student'. Any code not listed is returned as its own label through the
                // ELSE branch. DISTINCT applies to the code and label pair together.
                sqltext.AppendLine("case when LEVEL1 = 'ASSOC' then 'Associate'");
                sqltext.AppendLine("when LEVEL1 = 'EDUC' then 'Educator'");
                sqltext.AppendLine("when LEVEL1 = 'Fleet' then 'Fleet'");
                sqltext.AppendLine("when LEVEL1 = 'OO' then 'Owner Operator'");
                sqltext.AppendLine("when LEVEL1 = 'Press' then 'Press'");
                sqltext.AppendLine("when LEVEL1 = 'SE' then 'Student'");
                sqltext.AppendLine("when LEVEL1 = 'SP' then 'Service Provider'");
                sqltext.AppendLine("when LEVEL1 = 'SSP' then 'Silver Spark Plug'");
                sqltext.AppendLine("when LEVEL1 = 'STA' then 'State Association'");
                sqltext.AppendLine("when LEVEL1 = 'Tech' then 'Technician' else LEVEL1 end AS LEVEL1_DESCR");
                sqltext.AppendLine("FROM            dbo.PRODUCT INNER JOIN dbo.MBR_PRODUCT ON dbo.PRODUCT.PRODUCT_ID = dbo.MBR_PRODUCT.PRODUCT_ID");
                // There is no ORDER BY, so the order of the levels is not fixed by this query.
                sqltext.AppendLine("WHERE(dbo.PRODUCT.PARENT_PRODUCT = 'TMC') AND(dbo.PRODUCT.VALID_FLAG = 'y')");


                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", sqltext.ToString(), null))
                    .Unpack();
                
                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Looks up one customer within the chosen council's current member set. The council query
        /// is built first, and the customer filter is then applied on the outer query.
        /// </summary>
        public static List<DataRow> GetCouncilMember(string councilName, string customerId)
        {
            var baseQuery = GetBaseCouncilMembersQuery(councilName);

            // The base query becomes derived table t, so customerID refers to the base query's
            // output alias, not to a view column. TOP 1 returns at most one row even when DISTINCT
            // rows differ in other columns.
            string query = $"SELECT TOP 1 * FROM ( {baseQuery} ) AS t WHERE customerID = '" + EscapeSqlLiteral(customerId) + "'";

            try
            {
                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", query, null))
                     .Unpack();

                return result.Tables[0].AsEnumerable().ToList();

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns raw SQL text and does not run it. "SMC", "SC" and "ITLC" each get their own
        /// query, and every other value, including null, falls through to the TMC query. Callers
        /// rely on the output aliases, such as CustomerId, FirstName, LastName, CompanyName, City,
        /// State and MembershipTypeLevel1/2, to filter and sort on the outer query.
        /// </summary>
        public static string GetBaseCouncilMembersQuery(string councilName)
        {
            if (councilName == "SMC")
            {
                // The date bounds keep orders whose cycle starts on or after the first day of the
                // current year and ends exactly on its last day. DATEDIFF(yy,0,getdate()) counts
                // whole years since day zero, and adding that back to 0 gives the first day of
                // this year. Adding one more year with a -1 day offset gives the day before next
                // year's first day.
                return @"SELECT DISTINCT TOP ( 100 ) PERCENT
                                dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID AS CustomerId ,
                                dbo.View_ATA_PKG_ORDER.FIRST_NAME as FirstName ,
                                dbo.View_ATA_PKG_ORDER.LAST_NAME as LastName ,
                                COALESCE(APA.COMPANY_NAME, '') AS CompanyName,
                                dbo.View_ATA_PKG_ORDER.PRIMARY_JOB_TITLE AS Title ,
                                APA.ADDRESS_1 as Address1 ,
                                APA.ADDRESS_2 as Address2 ,
                                APA.CITY ,
                                APA.STATE ,
                                APA.POSTAL_CODE AS ZIP ,
                                dbo.View_ATA_PKG_ORDER.LEVEL1 as MembershipTypeLevel1 ,
                                dbo.View_ATA_PKG_ORDER.LEVEL2 as MembershipTypeLevel2 ,
                                APA.PHONE as OfficePhone ,
                                APA.CELL as CellPhone ,
                                APA.EMAIL
                        FROM    dbo.[View_ATA_PKG_ADDR_PFE V2] APA
                                RIGHT OUTER JOIN dbo.View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS
                                RIGHT OUTER JOIN dbo.View_ATA_PKG_ORDER ON dbo.View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS.PARENT_PRODUCT = dbo.View_ATA_PKG_ORDER.PARENT_PRODUCT
                                                                           AND dbo.View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS.ORDER_NO = dbo.View_ATA_PKG_ORDER.ORDER_NO ON APA.CUS_ADDRESS_ID = dbo.View_ATA_PKG_ORDER.SHIP_ADDRESS_ID
                                                                                      AND APA.MASTER_CUSTOMER_ID = dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID
                        WHERE   ( dbo.View_ATA_PKG_ORDER.SUBSYSTEM = 'mbr' )
                                AND ( dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'a'
                                      OR dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'p'
                                    )
                                AND ( dbo.View_ATA_PKG_ORDER.PARENT_PRODUCT = 'SMC' )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1) )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= DATEADD(yy, DATEDIFF(yy,0,getdate()), 0) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE = DATEADD(yy, DATEDIFF(yy,0,getdate()) + 1, -1) )
                        ";
            }
            else if (councilName == "SC")
            {
                // Same shape as the SMC query, filtered to parent product 'SC'. It adds one more
                // condition, excluding line status code 'C', which the other three queries do not
                // have.
                return @"SELECT DISTINCT TOP ( 100 ) PERCENT
                                dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID AS CustomerId ,
                                dbo.View_ATA_PKG_ORDER.FIRST_NAME AS FirstName,
                                dbo.View_ATA_PKG_ORDER.LAST_NAME AS LastName,
                                COALESCE(APA.COMPANY_NAME, '') AS CompanyName,
                                dbo.View_ATA_PKG_ORDER.PRIMARY_JOB_TITLE AS Title ,
                                APA.ADDRESS_1 AS Address1 ,
                                APA.ADDRESS_2 AS Address2,
                                APA.CITY ,
                                APA.STATE ,
                                APA.POSTAL_CODE AS ZIP ,
                                dbo.View_ATA_PKG_ORDER.LEVEL1 AS MembershipTypeLevel1 ,
                                dbo.View_ATA_PKG_ORDER.LEVEL2 AS MembershipTypeLevel2 ,
                                APA.PHONE AS OfficePhone ,
                                APA.CELL AS CellPhone,
                                APA.EMAIL 
                        FROM    dbo.[View_ATA_PKG_ADDR_PFE V2] AS APA
                                RIGHT OUTER JOIN dbo.View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS
                                RIGHT OUTER JOIN dbo.View_ATA_PKG_ORDER ON dbo.View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS.PARENT_PRODUCT = dbo.View_ATA_PKG_ORDER.PARENT_PRODUCT
                                                                           AND dbo.View_ATA_NT_COUNCIL_SMC_INTEREST_GROUPS.ORDER_NO = dbo.View_ATA_PKG_ORDER.ORDER_NO ON APA.CUS_ADDRESS_ID = dbo.View_ATA_PKG_ORDER.SHIP_ADDRESS_ID
                                                                                      AND APA.MASTER_CUSTOMER_ID = dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID
                        WHERE   ( dbo.View_ATA_PKG_ORDER.SUBSYSTEM = 'mbr' )
                                AND ( dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'a'
                                      OR dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'p'
                                    )
                                AND ( dbo.View_ATA_PKG_ORDER.PARENT_PRODUCT = 'SC' )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1) )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= DATEADD(yy, DATEDIFF(yy,0,getdate()), 0) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE = DATEADD(yy, DATEDIFF(yy,0,getdate()) + 1, -1) )
                                AND ( dbo.View_ATA_PKG_ORDER.LINE_STATUS_CODE <> 'C' )";
            }
            else if (councilName == "ITLC")
            {
                // Unlike SMC and SC, this query does not join the interest-group view, accepts
                // only order status 'a', and takes CompanyName from the order view rather than
                // from the address view.
                return @"SELECT DISTINCT TOP ( 100 ) PERCENT
                                dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID AS CustomerId,
                                dbo.View_ATA_PKG_ORDER.FIRST_NAME AS FirstName,
                                dbo.View_ATA_PKG_ORDER.LAST_NAME AS LastName,
                                COALESCE(dbo.View_ATA_PKG_ORDER.COMPANY_NAME, '') AS CompanyName ,
                                dbo.View_ATA_PKG_ORDER.PRIMARY_JOB_TITLE AS Title ,
                                APA.ADDRESS_1 AS Address1,
                                APA.ADDRESS_2 AS Address2,
                                APA.CITY ,
                                APA.STATE ,
                                APA.POSTAL_CODE AS ZIP ,
                                APA.PHONE AS OfficePhone ,
                                APA.CELL AS CellPhone ,
                                APA.EMAIL ,
                                dbo.View_ATA_PKG_ORDER.LEVEL1 AS MembershipTypeLevel1 ,
                                dbo.View_ATA_PKG_ORDER.LEVEL2 AS MembershipTypeLevel2 
                        FROM    dbo.[View_ATA_PKG_ADDR_PFE V2] APA
                                RIGHT OUTER JOIN dbo.View_ATA_PKG_ORDER ON APA.CUS_ADDRESS_ID = dbo.View_ATA_PKG_ORDER.SHIP_ADDRESS_ID
                                                                           AND APA.MASTER_CUSTOMER_ID = dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID
                        WHERE   ( dbo.View_ATA_PKG_ORDER.SUBSYSTEM = 'mbr' )
                                AND ( dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'a' )
                                AND ( dbo.View_ATA_PKG_ORDER.PARENT_PRODUCT = 'ITLC' )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1) )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2)
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= DATEADD(yy, DATEDIFF(yy,0,getdate()), 0) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE = DATEADD(yy, DATEDIFF(yy,0,getdate()) + 1, -1)
                      )";
            }
            else // TMC - members
            return @"SELECT DISTINCT TOP ( 100 ) PERCENT
                                dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID as CustomerID ,
                                dbo.View_ATA_PKG_ORDER.FIRST_NAME as FirstName ,
                                dbo.View_ATA_PKG_ORDER.LAST_NAME as LastName ,
                                COALESCE(dbo.View_ATA_PKG_ORDER.COMPANY_NAME, '') AS CompanyName ,
                                dbo.View_ATA_PKG_ORDER.PRIMARY_JOB_TITLE AS Title ,
                                APA.ADDRESS_1 as Address1 ,
                                APA.ADDRESS_2 as Address2 ,
                                APA.CITY as City ,
                                APA.STATE as State ,
                                APA.POSTAL_CODE AS Zip ,
                                APA.PHONE AS OfficePhone ,
                                APA.CELL as CellPhone ,
                                APA.EMAIL AS Email,
                                dbo.View_ATA_PKG_ORDER.LEVEL1 as MembershipTypeLevel1 ,
                                dbo.View_ATA_PKG_ORDER.LEVEL2 as MembershipTypeLevel2
                        FROM    dbo.[View_ATA_PKG_ADDR_PFE V2] APA
                                RIGHT OUTER JOIN dbo.View_ATA_PKG_ORDER ON APA.CUS_ADDRESS_ID = dbo.View_ATA_PKG_ORDER.SHIP_ADDRESS_ID
                                                                           AND APA.MASTER_CUSTOMER_ID = dbo.View_ATA_PKG_ORDER.SHIP_MASTER_CUSTOMER_ID
                        WHERE   ( dbo.View_ATA_PKG_ORDER.SUBSYSTEM = 'mbr' )
                                AND ( dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'a'
                                      OR dbo.View_ATA_PKG_ORDER.ORDER_STATUS_CODE = 'p'
                                    )
                                AND ( dbo.View_ATA_PKG_ORDER.PARENT_PRODUCT = 'TMC' )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= dbo.usr_func_get_mbr_cycle_dates(1) )
                                --AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE    = dbo.usr_func_get_mbr_cycle_dates(2) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_BEGIN_DATE >= DATEADD(yy, DATEDIFF(yy,0,getdate()), 0) )
                                AND ( dbo.View_ATA_PKG_ORDER.CYCLE_END_DATE = DATEADD(yy, DATEDIFF(yy,0,getdate()) + 1, -1) )
                     ";
        }

        /// <summary>
        /// Runs the council base query with optional filters taken from the parameters dictionary,
        /// sorted by last name. A null dictionary, or one with no recognised keys, returns the
        /// whole council list.
        /// </summary>
        public static List<DataRow> GetCouncilMembers(string councilName, Dictionary<string, object> parameters)
        {
            var baseQuery = GetBaseCouncilMembersQuery(councilName);

            string filtering = "";
            
                // The filter string is built before the try block. Only keys listed in the switch
                // add a condition; any other key is silently ignored, and the key names match
                // case-sensitively.
                if (parameters != null)
                {
                    // Each recognised key adds one AND clause, and the clauses combine in the
                    // order the dictionary enumerates them. Order does not change the result
                    // because all clauses are ANDed.
                    foreach (var key in parameters.Keys)
                    {
                        switch (key)
                        {
                            case "FirstName":
                                // The wildcards are concatenated inside SQL, so the pattern is '%'
                                // + 'value' + '%'. For example, LastName "O'Neil" becomes LastName
                                // like '%' +'O''Neil'+ '%', a contains-match. A null value gives
                                // '%%', which matches every non-null name.
                                filtering += " and FirstName like '%' +'" + EscapeSqlLiteral(parameters["FirstName"]) + "' + '%' ";
                                break;
                            case "LastName":
                                filtering += " and LastName like '%' +'" + EscapeSqlLiteral(parameters["LastName"]) + "'+ '%' ";
                                break;
                            case "CompanyName":
                                filtering += " and CompanyName like '%' +'" + EscapeSqlLiteral(parameters["CompanyName"]) + "'+ '%' ";
                                break;
                            case "City":
                                filtering += " and City like '%' +'" + EscapeSqlLiteral(parameters["City"]) + "' + '%' ";
                                break;
                            case "State":
                                // State, Level1 and Level2 use exact equality, unlike the name and
                                // city filters, which use contains-matches.
                                filtering += " and State = '" + EscapeSqlLiteral(parameters["State"]) + "'";
                                break;
                            case "Level1":
                                filtering += " and MembershipTypeLevel1 = '" + EscapeSqlLiteral(parameters["Level1"]) + "'";
                                break;
                            case "Level2":
                                filtering += " and MembershipTypeLevel2 = '" + EscapeSqlLiteral(parameters["Level2"]) + "'";
                                break;
                            case "Letter":
                                // Letter is a prefix match on LastName. "M" becomes LastName like
                                // 'M'+'%', so it filters on the same column as the "LastName" key,
                                // which can also be present.
                                filtering += " and LastName like '" + EscapeSqlLiteral(parameters["Letter"]) + "'+'%' ";
                                break;
                            default: break;
                         }
                    }
                }

            try
            {
                // WHERE 1=1 lets the filter string, which always starts with " and", be appended
                // directly. Sorting happens on the outer query because none of the base queries
                // has an ORDER BY.
                string query = $"SELECT * FROM ( {baseQuery} ) AS t WHERE 1=1 {filtering} ORDER BY LastName";

                
                var result = TIMSS.Global.App.GetData(new SimpleRequest("MasterRecordFilter", query, null))
                    .Unpack();
                return result.Tables[0].AsEnumerable().ToList();
            }
            catch (Exception ex)
            {
                // Any failure while running or unpacking the request returns null. Errors raised
                // while building the filter string happen before the try block and are not caught
                // here.
                return null;
            }
        }

        #endregion
    }
}
