/*
 * Reads and writes a customer's education records, chapter memberships and employer relationships.
 * It uses TIMSS collections, which are filtered, filled and then saved, and raw SQL requests that
 * build pick lists. The save and delete methods end by calling the matching read method, so a
 * successful change hands back the refreshed list. A failed save returns the collection's
 * validation messages, each followed by a semicolon. Chapter reads and writes share the
 * CHAPTER/MEMBER/CHAPTER relationship codes and employer ones share EMPLOYMENT/EMPLOYEE/EMPLOYER,
 * so a saved record matches the next read. Every method that returns a Response catches
 * exceptions, logs them through LogWriter and returns their message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using Shopping.Data;
using Shopping.Data.DataObjects;
using TIMSS;
using Enumerations = TIMSS.Enumerations;
using TIMSS.API.Core;
using TIMSS.API.User.CustomerInfo;
using TIMSS.DataAccess;
using TIMSS.API.CustomerInfo;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Public Methods
        //The DataServices consume the data layer methods
        #region Student Chapter Membership
        public static Response DeleteCustomerEducations(string MasterCustomerId, Int32 SubCustomerId,Int64 CustomerEducationId)
        {
            // Removes one education record, found by customer ids and education id, and on success
            // returns GetCustomerEducations' refreshed result. If nothing matches, or the save
            // fails with no validation issues, control falls through to a failed Response that has
            // no message.
            try
            {
                // Filter values are strings, so the numeric ids are converted before they are
                // added; all three filters must match for a row to load.
                CustomerEducationList nodes = (CustomerEducationList)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "CustomerEducationList");
                nodes.Filter.Add("MasterCustomerId", MasterCustomerId);
                nodes.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                nodes.Filter.Add("CustomerEducationId", CustomerEducationId.ToString());
                nodes.Fill();
                if (nodes != null && nodes.Count > 0)
                {
                    if (nodes[0] != null)
                    {
                        // Only the first loaded row is removed, and Save then persists that
                        // removal to the database.
                        nodes.RemoveAt(0);
                        if (nodes.Save())
                        {
                            return GetCustomerEducations(MasterCustomerId, SubCustomerId);
                        }
                        else
                        {
                            // Messages are joined with a trailing semicolon each, so issues "A"
                            // and "B" give "A;B;".
                            if (nodes.ValidationIssues != null && nodes.ValidationIssues.Count > 0)
                            {
                                string errors = "";
                                foreach (TIMSS.API.Core.Validation.IIssue issue in nodes.ValidationIssues)
                                {
                                    errors += issue.Message + ";";
                                }
                                return new Response { Success = false, ErrorMessage = errors };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and its message goes back to the caller instead of
                // being rethrown.
                LogWriter log = new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }

            return new Response { Success = false };
        }
        public static List<object> GetInstitutions()
        {
            // Builds the institution pick list from the education master records view, sorted by
            // label name. It returns null, not an empty list, when the view has no rows.
            StringBuilder query = new StringBuilder();
            try
            {
                query.AppendLine("SELECT [MASTER_CUSTOMER_ID], [SUB_CUSTOMER_ID], [LABEL_NAME]");
                query.AppendLine("FROM [dbo].[USR_VELNEVEX_EDUCATION_MASTER_RECORDS_VW]");
                query.AppendLine("ORDER BY [LABEL_NAME]");

                // The request is named MasterRecordFilter and has no parameters; Unpack yields the
                // tables checked below.
                SimpleRequest req = new SimpleRequest("MasterRecordFilter", query.ToString(), null);
                var result = Global.App.GetData(req);
                var s = result.Unpack();
                if (s != null && s.Tables.Count > 0 && s.Tables[0].Rows.Count > 0)
                {
                    List<object> master = new List<object>();

                    // Double quotes in a label become single quotes, so a label Say "Hi" is
                    // returned as Say 'Hi'. The ids are returned as strings.
                    foreach (DataRow r in s.Tables[0].Rows) master.Add(new { LabelName = r["LABEL_NAME"].ToString().Replace("\"", "'"), MasterCustomerId = r["MASTER_CUSTOMER_ID"].ToString(), SubCustomerId = r["SUB_CUSTOMER_ID"].ToString() });
                    return master;
                }
            }
            finally
            {

            }
            return null;
        }
        //Returns the current chapter of the student
        public static ICustomerRelationships GetCustomerCurrentChapter(string MasterCustomerId, int SubCustomerId, int CustomerEmployerId = 0)
        {
            // There is no date condition here, so memberships that have ended are loaded as well.
            // GetStudentChapterMemberships separates current ones from past ones. When nothing
            // matches, this returns null rather than an empty collection.
            ICustomerRelationships nodes = (ICustomerRelationships)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "CustomerRelationships");
            if (nodes != null)
            {
                nodes.Filter.Add("MasterCustomerId", MasterCustomerId);
                nodes.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                nodes.Filter.Add("RelationshipType", "CHAPTER");
                nodes.Filter.Add("RelationshipCode", "MEMBER");
                nodes.Filter.Add("ReciprocalCode", "CHAPTER");
                nodes.Fill();
                if (nodes.Count > 0)
                    return nodes;
            }
            return null;
        }
        #endregion
        #region  Employer
        public static CustomerRelationships GetCustomerCurrentEmployer2(string MasterCustomerId, int SubCustomerId, int CustomerEmployerId = 0)
        {
            // Uses the same filter shape as the chapter query, plus a raw SQL item that keeps
            // open-ended rows and rows ending after the server time minus one day. Run at noon on
            // the 10th, the cutoff is noon on the 9th: an end date of the 9th at midnight is
            // dropped, and the 10th at midnight is kept.
            CustomerRelationships nodes = (CustomerRelationships)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "CustomerRelationships");
            if (nodes != null)
            {
                nodes.Filter.Add("MasterCustomerId", MasterCustomerId);
                nodes.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                nodes.Filter.Add("RelationshipType", "EMPLOYMENT");
                nodes.Filter.Add("RelationshipCode", "EMPLOYEE");
                nodes.Filter.Add("ReciprocalCode", "EMPLOYER");
                nodes.Filter.Add(new FilterItem(" (END_DATE is null or END_DATE > getdate()-1)"));
                nodes.Fill();
                if (nodes.Count > 0)
                    return nodes;
            }
            return null;
        }
        public static CustomerRelationships GetCustomerCurrentEmployer(string MasterCustomerId, int SubCustomerId, int CustomerEmployerId = 0)
        {
            return null;
        }
        public static Response GetStudentChapterMemberships(string MasterCustomerId, Int32 SubCustomerId)
        {
            // Returns the current chapters, or else the single most recently ended chapter, with
            // the chapter list from GetChapters in StaticData.
            try
            {
                List<Chapter> lChapters = new List<Chapter>();
                List<Chapter> lFallbackChapter = new List<Chapter>();

                // A null result from the query leaves lChapters empty, which leads to the fallback
                // branch and an empty Data list.
                ICustomerRelationships nodes = GetCustomerCurrentChapter(MasterCustomerId, SubCustomerId);
                if (nodes != null && nodes.Count > 0 && nodes[0] != null)
                {
                    //Get student Chapter
                    foreach (ICustomerRelationship relationship in nodes)
                    {
                        Chapter chapter = new Chapter();
                        chapter.CustomerRelationshipId = relationship.CustomerRelationshipId.ToString();
                        chapter.RelatedMasterCustomerId = relationship.RelatedMasterCustomerId.ToString();
                        chapter.RelatedName = relationship.RelatedName.ToString();
                        // An unset date (DateTime.MinValue) becomes the literal "1/1/1900". The
                        // filters below test for this marker by string before they try to parse
                        // any date.
                        chapter.BeginDate = (relationship.BeginDate != DateTime.MinValue ? relationship.BeginDate.ToShortDateString() : "1/1/1900");
                        chapter.EndDate = (relationship.EndDate != DateTime.MinValue ? relationship.EndDate.ToShortDateString() : "1/1/1900");
                        lChapters.Add(chapter);
                    }
                }

                // Chapters whose end date is after today count as current, and so do chapters with
                // no end date, which were mapped to 1/1/1900 above.
                Int32 n =  lChapters.Where(x => x.EndDate == "1/1/1900" || Convert.ToDateTime(x.EndDate) > DateTime.Today).Count();
                // For example, on 6/15 with chapters ending 6/1 and "1/1/1900", n is 1 and only
                // the open-ended chapter is kept.
                if (n>0) lChapters =   lChapters.Where(x => x.EndDate == "1/1/1900" || Convert.ToDateTime(x.EndDate) > DateTime.Today).ToList();
                else
                { 
                // With no current chapter, this sorts by end date, so Last() takes the chapter
                // that ended most recently. With an empty list Last() throws, and the catch
                // leaves lFallbackChapter empty.
                try { lFallbackChapter.Add(lChapters.OrderBy(x => Convert.ToDateTime(x.EndDate)).Last()); }
                catch (Exception ex) { Debug.WriteLine("GetStudentChapterMemberships:" + ex.Message); }
                }

                // n decides which list becomes Data: the filtered current chapters, or the
                // fallback list of at most one chapter.
                return new Response { Success = true, Data = (n > 0 ? lChapters : lFallbackChapter), StaticData = new { Chapters = GetChapters() } };
            }
            catch (Exception ex)
            {
                LogWriter log = new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }
        }
        private static List<object> PopulateEmploymentMasterRecords() //Retrieve Employment data
        {
            // Builds the employer pick list: distinct customers that hold the EMPLOYER
            // relationship code on their own side of CUS_RELATIONSHIP, sorted by label name.
            List<object> master = new List<object>();
            StringBuilder query = new StringBuilder();
            try
            {
                query.AppendLine(" SELECT DISTINCT CUSTOMER.MASTER_CUSTOMER_ID, CUSTOMER.SUB_CUSTOMER_ID, CUSTOMER.LABEL_NAME");
                query.AppendLine(" FROM CUSTOMER INNER JOIN CUS_RELATIONSHIP ON CUS_RELATIONSHIP.MASTER_CUSTOMER_ID = CUSTOMER.MASTER_CUSTOMER_ID AND CUS_RELATIONSHIP.SUB_CUSTOMER_ID = CUSTOMER.SUB_CUSTOMER_ID");
                query.AppendLine(" WHERE CUS_RELATIONSHIP.RELATIONSHIP_CODE = 'EMPLOYER'");
                query.AppendLine(" ORDER BY [LABEL_NAME]");

                SimpleRequest req = new SimpleRequest("MasterRecordFilter", query.ToString(), null);
                var result = Global.App.GetData(req);
                var s = result.Unpack();

                //Get the Employers	
                if (s != null && s.Tables.Count > 0 && s.Tables[0].Rows.Count > 0)
                {
                    // Rows take the same anonymous shape as GetInstitutions, with double quotes in
                    // labels replaced by single quotes.
                    foreach (DataRow r in s.Tables[0].Rows) master.Add(new { LabelName = r["LABEL_NAME"].ToString().Replace("\"", "'"), MasterCustomerId = r["MASTER_CUSTOMER_ID"].ToString(), SubCustomerId = r["SUB_CUSTOMER_ID"].ToString() });
                    return master;
                }
            }
            finally
            {
                // The finally block clears the builder both on return and on exception; the method
                // returns null when there are no rows.
                query.Clear();
            }

            return null;
        }      
        public static List<object> GetEmploymentTypes()
        {
            // Loads the active relationship codes of type Employment with code Employer, sorted by
            // description. The result is an empty list, not null, when none exist.
            TIMSS.API.CustomerInfo.ICustomerRelationshipCodes employements = (TIMSS.API.CustomerInfo.ICustomerRelationshipCodes)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "CustomerRelationshipCodes");
            employements.Filter.Add("RelationshipType", "Employment");
            employements.Filter.Add("RelationshipCode", "Employer");
            employements.Filter.Add("Active_Flag", "Y");
            employements.Fill();
            employements.Sort("RelationshipCodeDescription", ListSortDirection.Ascending);

            List<object> employmentTypes = new List<object>();
            // Each code becomes an EmploymentCode/Type pair, taken from the code and its
            // description.
            foreach (TIMSS.API.CustomerInfo.ICustomerRelationshipCode n in employements) employmentTypes.Add(new { EmploymentCode = n.RelationshipCode, Type = n.RelationshipCodeDescription });
            return employmentTypes;
        }
        public static string GetDescription(List<AppSubCodeParameters> list, string subcode)
        {
            // Returns the description of the first entry whose SubCode matches ignoring case, so
            // "eng" matches "ENG". It returns null for a null or empty list, or when nothing
            // matches.
            if (list != null && list.Count > 0)
            {
                foreach (AppSubCodeParameters a in list)
                {
                    if (String.Compare(a.SubCode, subcode, true) == 0) return a.Description;
                }
            }

            return null;
        }
        public static Response GetEmployer(string MasterCustomerId, Int32 SubCustomerId)
        {
            // Returns the customer's current employer relationships, with the lookup lists an
            // employer form needs in StaticData.
            try
            {
                //Get Focus Codes
                List<AppSubCodeParameters> oAppDepartment = APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "DEPARTMENT");
                List<AppSubCodeParameters> oAppIndustry = APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "INDUSTRYCL");

                List<AppCodeParameters> oAppJobFunction = APIGetAppCodes("CUS", "JOB_FUNCTION");
                List<AppCodeParameters> oAppEmployerClass = APIGetAppCodes("CUS", "USR_EMPLOYER_CLASS");


                //Get Employer Info
                List<object> EmployerInfo = new List<object>();
                // The query keeps end dates later than now minus one day; the check below narrows
                // this to now or later.
                CustomerRelationships nodes = GetCustomerCurrentEmployer2(MasterCustomerId, SubCustomerId);
                if (nodes != null && nodes.Count > 0 && nodes[0] != null)
                {
                    foreach (TIMSS.API.Core.IBusinessObject node in nodes)
                    {
                        TIMSS.API.Base.CustomerInfo.CustomerRelationship relationship = (TIMSS.API.Base.CustomerInfo.CustomerRelationship)node;
                        // An end date of today at midnight passes the SQL filter but fails this
                        // check once the day has begun, so it is left out.
                        if ((relationship.EndDate == DateTime.MinValue) || (relationship.EndDate != DateTime.MinValue &&  relationship.EndDate >= DateTime.Now))
                         EmployerInfo.Add(new
                        {
                            CustomerRelationshipId = relationship.CustomerRelationshipId,
                            RelatedMasterCustomerId = relationship.RelatedMasterCustomerId,
                            RelatedName = relationship.RelatedName,
                            BeginDate = (relationship.BeginDate != DateTime.MinValue ? relationship.BeginDate.ToString("MM/dd/yyyy") : ""),
                            EndDate = (relationship.EndDate != DateTime.MinValue ? relationship.EndDate.ToString("MM/dd/yyyy") : ""),
                            PrimaryEmployerFlag = relationship.PrimaryEmployerFlag,
                            FullTimeFlag = relationship.FullTimeFlag
                        });
                    }
                }
                // Employers may be null when no employer records exist. EmploymentType carries the
                // DEPARTMENT subcodes, and Industry carries the INDUSTRYCL subcodes reshaped into
                // a parent/child option list.
                return new Response { Success = true, Data = EmployerInfo, StaticData = new { Employers = PopulateEmploymentMasterRecords(), EmploymentType = oAppDepartment, Industry = FormatINDUSTRYCL(oAppIndustry), JobFunction = oAppJobFunction, EmployerClass = oAppEmployerClass } };
            }
            catch (Exception ex)
            {
                LogWriter log = new LogWriter(ex);
                return new Response
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };

            }
        }
        private static List<SELECTOPTION> FormatINDUSTRYCL(List<AppSubCodeParameters> oAppCodes)
        {
            // Option1 names a subcode's parent. An empty Option1 gives a disabled entry, an
            // Option1 equal to its own SubCode marks a selectable parent, and any other value
            // marks a child. A null list throws here, and GetEmployer's catch turns that into a
            // failed Response.
            List<SELECTOPTION> oSelectOptions = new List<SELECTOPTION>();
            ArrayList childCodes = new ArrayList();
            if (oAppCodes.Count > 0)
            {
                // Children are collected first, so the loop below can place each one directly
                // after the entry it names.
                foreach (AppSubCodeParameters acp in oAppCodes)
                    if (!string.IsNullOrEmpty(acp.Option1) && acp.Option1 != acp.SubCode) childCodes.Add(acp);

                foreach (AppSubCodeParameters acp in oAppCodes)
                {
                    // For A (Option1 A), B (Option1 A) and C (no Option1), the output is A, "--
                    // B", then C disabled.
                    if (string.IsNullOrEmpty(acp.Option1)) oSelectOptions.Add(new SELECTOPTION { VALUE = acp.SubCode, TEXT = acp.Description, PROPERTY = "disabled" }); //No Parent
                    else if (acp.Option1.Equals(acp.SubCode)) oSelectOptions.Add(new SELECTOPTION { VALUE = acp.SubCode, TEXT = acp.Description }); //Parent
                    // This runs for every entry, so a child is listed under any entry whose
                    // SubCode equals its Option1. A child whose Option1 names no entry is never
                    // listed.
                    foreach (AppSubCodeParameters ca in childCodes)
                        if (ca.Option1.Equals(acp.SubCode)) oSelectOptions.Add(new SELECTOPTION { VALUE = ca.SubCode, TEXT = "-- " + ca.Description }); //Child
                }
            }

            return oSelectOptions;
        }
        public static Response SaveStudentChapterMemberships(string MasterCustomerId, Int32 SubCustomerId, Int64 CustomerRelationshipId, string RelatedMasterCustomerId, DateTime BeginDate, DateTime EndDate)
        {
            try
            {
                // Loads the relationship by its id. When none matches, the else branch adds a new
                // row to the same collection, so Save inserts it.
                ICustomerRelationships nodes = (ICustomerRelationships)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "CustomerRelationships");
                nodes.Filter.Add("MasterCustomerId", MasterCustomerId);
                nodes.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                nodes.Filter.Add("CustomerRelationshipId", CustomerRelationshipId.ToString());
                nodes.Fill();

                ICustomerRelationship node;
                if (nodes != null && nodes.Count > 0 && nodes[0] != null) node = nodes[0];
                else
                {
                    node = nodes.AddNew();
                    node.MasterCustomerId = MasterCustomerId;
                    node.SubCustomerId = SubCustomerId;
                }
                // Writes the same CHAPTER/MEMBER/CHAPTER codes that GetCustomerCurrentChapter
                // filters on, so the saved row appears in the next read.
                node.RelationshipType = node.RelationshipType.List["CHAPTER"].ToCodeObject();
                node.RelationshipCode = node.RelationshipCode.List["MEMBER"].ToCodeObject();
                node.ReciprocalCode = node.ReciprocalCode.List["CHAPTER"].ToCodeObject();
                node.RelatedMasterCustomerId = RelatedMasterCustomerId;
                // The related id is set both through the property and directly in the
                // RELATED_MASTER_CUSTOMER_ID column of the source row.
                node.SourceRow["RELATED_MASTER_CUSTOMER_ID"] = RelatedMasterCustomerId;
                // Dates are stored as given, with no handling of DateTime.MinValue, unlike
                // SaveEmployer.
                node.BeginDate = BeginDate;
                node.EndDate = EndDate;
                if (nodes.Save())
                {
                    // A successful save returns the refreshed membership list. A failed save with
                    // no validation issues falls through to return null.
                    return GetStudentChapterMemberships(MasterCustomerId, SubCustomerId);
                }
                else
                {
                    if (nodes.ValidationIssues != null && nodes.ValidationIssues.Count > 0)
                    {
                        string errors = "";
                        foreach (TIMSS.API.Core.Validation.IIssue issue in nodes.ValidationIssues)
                        {
                            errors += issue.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = errors };
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter log = new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }

            return null;
        }
        public static Response SaveEmployer(string MasterCustomerId, Int32 SubCustomerId, Int64 CustomerRelationshipId, string RelatedMasterCustomerId, string RelatedName, DateTime BeginDate, DateTime EndDate, string EmployerClassification, string Department, string IndustryType, string TypeOfWork, Boolean PrimaryEmployerFlag)
        {
            try
            {

                // Loads the Customer, not a relationship collection, so the job function and the
                // relationships are saved together by one Save call.
                ICustomers nodes = (ICustomers)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "Customers");
                nodes.Filter.Add("MasterCustomerId", MasterCustomerId);
                nodes.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                nodes.Fill();
                TIMSS.API.User.CustomerInfo.CustomerRelationship node = null;
                if (nodes != null && nodes.Count > 0 && nodes[0] != null && nodes[0].Relationships != null)
                {
                    if (nodes[0].Relationships.Count > 0)
                    {
                        // The loop does not break, so if two relationships share the id, the last
                        // one wins. It searches every relationship type the customer has.
                        for (int i = 0; i < nodes[0].Relationships.Count; i++)
                        {
                            if (nodes[0].Relationships[i].CustomerRelationshipId == CustomerRelationshipId)
                                node = (TIMSS.API.User.CustomerInfo.CustomerRelationship)nodes[0].Relationships[i];
                        }
                    }

                    if (node == null)
                    {
                        // When no id matches, for example id 0, a new relationship is added to the
                        // customer's Relationships, stamped with the customer's ids.
                        node = (TIMSS.API.User.CustomerInfo.CustomerRelationship)nodes[0].Relationships.AddNew();
                        node.MasterCustomerId = MasterCustomerId;
                        node.SubCustomerId = SubCustomerId;
                    }

                    node.RelationshipType = node.RelationshipType.List["EMPLOYMENT"].ToCodeObject();
                    node.RelationshipCode = node.RelationshipCode.List["EMPLOYEE"].ToCodeObject();
                    node.ReciprocalCode = node.ReciprocalCode.List["EMPLOYER"].ToCodeObject();
                    
                    // A related id links the relationship to an existing customer. Otherwise both
                    // related id columns are nulled and only the typed employer name is stored.
                    if (!String.IsNullOrEmpty(RelatedMasterCustomerId))
                    {
                        node.RelatedMasterCustomerId = RelatedMasterCustomerId;
                    }
                    else
                    {
                        node.SourceRow["RELATED_MASTER_CUSTOMER_ID"] = DBNull.Value;
                        node.SourceRow["RELATED_SUB_CUSTOMER_ID"] = DBNull.Value;
                        node.RelatedName = RelatedName;
                    }

                    // A missing begin date defaults to the current time minus one day. A missing
                    // end date is stored as DBNull, which both employer date filters treat as
                    // current.
                    if (BeginDate != DateTime.MinValue)
                        node.BeginDate = BeginDate;
                    else
                        node.SourceRow["BEGIN_DATE"] = DateTime.Now.AddDays(-1);
                    if (EndDate != DateTime.MinValue)
                        node.EndDate = EndDate;
                    else
                        node.SourceRow["END_DATE"] = DBNull.Value;

                    if (PrimaryEmployerFlag == true)
                    {
                        // Clears the flag on every relationship the customer has, of any type,
                        // before this node's flag is set below, so at most the saved node stays
                        // primary among those loaded.
                        foreach (TIMSS.API.User.CustomerInfo.CustomerRelationship item in nodes[0].Relationships)
                        {
                            item.PrimaryEmployerFlag = false;
                        }
                    }


                    node.PrimaryEmployerFlag = PrimaryEmployerFlag;

                    // The type of work is the customer's job function; the department and the
                    // industry are the customer's DEPARTMENT and INDUSTRYCL demographics, one each.
                    if (!String.IsNullOrEmpty(TypeOfWork))
                        nodes[0].JobFunctionCodeString = TypeOfWork;
                    // DEPARTMENT is written first, and INDUSTRYCL only when no department was
                    // given or the department update succeeded. A failure returns before
                    // nodes.Save, so the relationship and job function changes are not saved.
                    Response demographic = null;
                    if (!String.IsNullOrEmpty(Department))
                        demographic = AddUpdateDemographicSubcode(MasterCustomerId, SubCustomerId, "DEPARTMENT", Department, true);
                    if (!String.IsNullOrEmpty(IndustryType) && (demographic == null || demographic.Success))
                        demographic = AddUpdateDemographicSubcode(MasterCustomerId, SubCustomerId, "INDUSTRYCL", IndustryType, true);
                    if (demographic != null && !demographic.Success)
                        return demographic;

                    if (nodes.Save())
                    {
                        return GetEmployer(MasterCustomerId, SubCustomerId);
                    }

                    else
                    {
                        // After a failed save, every issue whose key contains
                        // PrimaryEmployerAlreadyExistsIssue gets its first offered response
                        // selected, and the save is tried once more.
                        if (nodes.ValidationIssues != null && nodes.ValidationIssues.Count > 0)
                        {
                            for (int i = 0; i <= nodes.ValidationIssues.Count - 1; i++)
                            {
                                if (nodes.ValidationIssues[i].Key.Contains("PrimaryEmployerAlreadyExistsIssue"))
                                {
                                    nodes.ValidationIssues[i].Responses.SelectedResponse = nodes.ValidationIssues[i].Responses[0];
                                }
                            }

                            if (nodes.Save())
                            {
                                return GetEmployer(MasterCustomerId, SubCustomerId);
                            }

                        }
                    }

                        // Reached when the retry also fails. If the first save failed with no
                        // issues, or the customer was not found, the method returns null instead.
                        if (nodes.ValidationIssues != null && nodes.ValidationIssues.Count > 0)
                        {
                            string errors = "";
                            foreach (TIMSS.API.Core.Validation.IIssue issue in nodes.ValidationIssues)
                            {
                                errors += issue.Message + ";";
                            }
                            return new Response { Success = false, ErrorMessage = errors };
                        }
                    
                }
            }
            catch (Exception ex)
            {
                LogWriter log = new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }

            return null;
        }
        #endregion

        #endregion

        #region DataServices
        public static Response DeleteRelationship(string MasterCustomerId, Int32 SubCustomerId, Int64 CustomerRelationshipId)
        {
            try
            {
                // Deletes a relationship by id with no type filter, so it removes employer rows as
                // well as chapter rows. On success it always returns GetStudentChapterMemberships'
                // result.
                ICustomerRelationships nodes = (ICustomerRelationships)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.UserCustomerInfo, "CustomerRelationships");
                nodes.Filter.Add("MasterCustomerId", MasterCustomerId);
                nodes.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                nodes.Filter.Add("CustomerRelationshipId", CustomerRelationshipId.ToString());
                nodes.Fill();
                if (nodes != null && nodes.Count > 0)
                {
                    if (nodes[0] != null)
                    {
                        // Only the first loaded row is removed, as in DeleteCustomerEducations,
                        // and Save persists the removal.
                        nodes.RemoveAt(0);
                        if (nodes.Save())
                        {
                            return GetStudentChapterMemberships(MasterCustomerId, SubCustomerId);
                        }
                        else
                        {
                            if (nodes.ValidationIssues != null && nodes.ValidationIssues.Count > 0)
                            {
                                // Validation messages are joined with a trailing semicolon each,
                                // the same format the other save paths use.
                                string errors = "";
                                foreach (TIMSS.API.Core.Validation.IIssue issue in nodes.ValidationIssues)
                                {
                                    errors += issue.Message + ";";
                                }
                                return new Response { Success = false, ErrorMessage = errors };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter log = new LogWriter(ex);
                return new Response { Success = false, ErrorMessage = ex.Message };
            }

            // Reached when no relationship matched or the save failed without issues, which yields
            // a failed Response with no message.
            return new Response { Success = false };
        }

        #endregion
    }
}
