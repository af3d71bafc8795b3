/*
 * Serves a storefront's member data: it lists products with their prices, runs pricing stored
 * procedures through the application's query executor, reads and writes customer demographic
 * records, and tests whether a customer's billing or shipping country is flagged for outreach.
 * Each demographic write follows one cycle: open a CustomerDemographics collection, filter it by
 * master id, sub id and demographic code, Fill it, change it in memory, then Save. On a successful
 * Save the method rebuilds an option list, so the caller gets the refreshed state rather than a
 * bare flag. Three demographic codes are handled by name: SOCIETYMBR for societies, SCC for
 * interests and BALLOT for ballot choice. Option lists pair the subcodes configured through
 * APIGetAppSubCodes with the customer's own records, marking matches "checked".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using TIMSS;
using TIMSS.API.CustomerInfo;
using TIMSS.API.WebInfo;
using Shopping.Data;
using Shopping.Data.DataObjects;
using TIMSS.SqlObjects;
using TIMSS.Enumerations;
using System.Data.SqlClient;
using TIMSS.API.Core.Validation;
using System.Linq;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Builds one ProductListingInfo for each product that GetAvailableProducts returns for
        /// this customer and membership id. Each entry carries the price list from GetAllPrices, so
        /// a view of N products makes N price lookups. Every entry is marked Enabled. The result is
        /// a Response whose Data is the List&lt;ProductListingInfo&gt;.
        /// </summary>
        public static Response GetProductsWithPrice(string MasterCustomerId, Int32 SubCustomerId, long CurrentMembershipID)
        {
            List<ProductListingInfo> oProductListingInfo = new List<ProductListingInfo>();
            // The customer collection fetched here is the one passed to the product lookup on the
            // next line.
            ICustomers customer = GetCustomer(MasterCustomerId, SubCustomerId);
            ITmarWebProductViewList oWebProducts = GetAvailableProducts(customer, CurrentMembershipID);

            bool hasChapterMembership = HasChapterMembershipRelationship(customer);
            bool isAcademicMembership = IsAcademicMembershipExists(customer);
            bool isCurrentStudent = IsCurrentStudent(customer);

            // ProductId and ShortName are copied from the same view row whose id drives the price
            // lookup, so each price list stays paired with its own product.
            for (int iWebProductIndex = 0; iWebProductIndex < oWebProducts.Count; iWebProductIndex++)
            {
                List<PriceObject> oListPriceObject = GetAllPrices(oWebProducts[iWebProductIndex].ProductId);
                oProductListingInfo.Add(new ProductListingInfo
                {
                    ProductId = oWebProducts[iWebProductIndex].ProductId,
                    ShortName = oWebProducts[iWebProductIndex].ShortName,
                    Enabled = true,
                    priceList = oListPriceObject
                });
            }
            // An empty product view leaves the list empty and takes the failure branch. Callers
            // must therefore check Success before reading Data.
            if (oProductListingInfo != null && oProductListingInfo.Count > 0)
            {
                return new Response { Success = true, Data = oProductListingInfo };
            }
            else
                return new Response { Success = false, ErrorMessage = "No qualifying products" };
        }

        /// <summary>
        /// Fetches one product's details and price for a customer by product id, through
        /// USP_VELNEVEX_WEB_GET_MBR_PRODUCT_DETAILS_WITH_ID. The return value is whatever DataSet
        /// GetExecuteStoredProcedure hands back, which is null when the query fails.
        /// </summary>
        public static DataSet GetProductWithPrice(long ProductID, string RateStructure, DateTime PriceDate, string MasterCustomerID, Int32 SubCustomerID, string OriginalOrderNumber)
        {
            IStoredProcedureRequest oStoredProcedureRequest;
            oStoredProcedureRequest = new StoredProcedureRequest("USP_VELNEVEX_WEB_GET_MBR_PRODUCT_DETAILS_WITH_ID");
            // The parameter names added here have to match the names the procedure declares,
            // because each value is bound by name.
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_ProductID", ProductID, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_RateStructure", RateStructure, ParameterDirection.Input));
            // PriceDate is sent under the name @P_CycleBeginDate.
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_CycleBeginDate", PriceDate, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_MasterCustomerID", MasterCustomerID, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_SubCustomerID", SubCustomerID, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_OriginalOrderNo", OriginalOrderNumber, ParameterDirection.Input));
            return GetExecuteStoredProcedure(oStoredProcedureRequest);
        }

        /// <summary>
        /// Works like GetProductWithPrice but looks products up by class code, and the procedure is
        /// chosen from subsystem. The test is an exact, case-sensitive equality: "MBR" runs the MBR
        /// details procedure, while "mbr", any other value or null runs
        /// USP_VELNEVEX_WEB_GET_SUB_PRODUCT_DETAILS.
        /// </summary>
        public static DataSet GetProductWithPrice2(string ProductClassCode, string RateStructure, DateTime PriceDate, string MasterCustomerID, Int32 SubCustomerID, string OriginalOrderNumber, string subsystem, int NumberOfUnits = 0)
        {
            IStoredProcedureRequest oStoredProcedureRequest;
            if (subsystem == "MBR")
            {
                oStoredProcedureRequest = new StoredProcedureRequest("USP_VELNEVEX_WEB_GET_MBR_PRODUCT_DETAILS");
            }
            else
            {
                oStoredProcedureRequest = new StoredProcedureRequest("USP_VELNEVEX_WEB_GET_SUB_PRODUCT_DETAILS");
            }
            // Both procedures receive the same six parameters, so the parameter list is built once
            // after the choice.
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_ProductClassCode", ProductClassCode, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_CycleBeginDate", PriceDate, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_MasterCustomerID", MasterCustomerID, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_SubCustomerID", SubCustomerID, ParameterDirection.Input));
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_OriginalOrderNo", OriginalOrderNumber, ParameterDirection.Input));
            // NumberOfUnits is always sent, and its value is 0 when the caller leaves it out.
            oStoredProcedureRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_NumberOfUnits", NumberOfUnits, ParameterDirection.Input));
            return GetExecuteStoredProcedure(oStoredProcedureRequest);
        }


        /// <summary>
        /// Every procedure in this file runs through this method. It wraps the request in a
        /// QueryRequest, executes it with Global.App.Execute, and returns the DataSet only when the
        /// result reports Success.
        /// </summary>
        public static DataSet GetExecuteStoredProcedure(IStoredProcedureRequest DirectoryStoredProcedureRequest)
        {
            IQueryRequest query = new QueryRequest(DirectoryStoredProcedureRequest, null);
            IQueryResult queryResult = Global.App.Execute(query);
            // A failed query comes back as null rather than as an exception. Any caller that reads
            // Tables has to test for null first.
            return queryResult.Success ? queryResult.DataSet : null;
        }

        /// <summary>
        /// This function retrieves the Customer Demographics Record for specific Demographic Code
        /// </summary>
        public static List<ICustomerDemographic> GetDemographicsByDemographicCode(ICustomers oCustomers, string demographicCode)
        {
            // Only the first customer in the collection is examined. A null collection, an empty
            // collection or a customer with no demographics all give an empty list, never null.
            List<ICustomerDemographic> demogl = new List<ICustomerDemographic>();
            if (oCustomers == null || oCustomers.Count <= 0 || oCustomers[0].Demographics.Count <= 0) return demogl;
            // The code test uses ==, so it is case-sensitive, unlike the case-insensitive subcode
            // comparisons used elsewhere in this file.
            demogl.AddRange(oCustomers[0].Demographics.Cast<ICustomerDemographic>().Where(cusDemo => cusDemo.DemographicCode.Code == demographicCode));
            return demogl;
        }
        /// <summary>
        /// This function retrieves the Customer Demographics Record for specific Demographic Code
        /// </summary>
        public static List<ICustomerDemographic> GetDemographicsByDemographicCode(string MasterCustomerID, Int32 SubCustomerID, string demographicCode)
        {
            // In this overload the filtering happens in the query through three EqualTo filters,
            // so Fill loads only the matching rows. SubCustomerID is converted to text for its
            // filter.
            ICustomerDemographics oCustomerDemographics = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics") as ICustomerDemographics;
            oCustomerDemographics.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, MasterCustomerID);
            oCustomerDemographics.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, SubCustomerID.ToString());
            oCustomerDemographics.Filter.Add("DemographicCode", TIMSS.Enumerations.QueryOperatorEnum.EqualTo, demographicCode);
            oCustomerDemographics.Fill();

            // The result is always a list, empty when nothing matched, so callers can loop over it
            // without a null check.
            List<ICustomerDemographic> demogl = new List<ICustomerDemographic>();
            if (oCustomerDemographics == null || oCustomerDemographics.Count <= 0) return demogl;

            demogl.AddRange(oCustomerDemographics.Cast<ICustomerDemographic>());
            return demogl;
        }

        /// <summary>
        /// This function retrieves the Customer Demographics Record for specific Social Membership
        /// </summary>
        public static Response GetSocieties(string MasterCustomerId, Int32 SubCustomerId, bool reciprocicalOnly = true)
        {
            // Builds checkbox options from the SOCIETYMBR subcodes configured under
            // CUS/DEMOGRAPHIC, and marks as "checked" every option whose subcode the customer
            // holds. Each call makes two lookups: the configured subcodes and the customer's
            // records.
            List<SELECTOPTION> selectOptions = new List<SELECTOPTION>();
            List<AppSubCodeParameters> subcodes = APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "SOCIETYMBR");
            List<ICustomerDemographic> demogs = GetDemographicsByDemographicCode(MasterCustomerId, SubCustomerId, "SOCIETYMBR");
            if (subcodes != null && subcodes.Count > 0)
            {

                foreach (AppSubCodeParameters scode in subcodes)
                {
                    // With reciprocicalOnly true, only subcodes whose Option1 equals RECIPROCAL,
                    // ignoring case, are offered; with false, all of them are. Example: AGU has
                    // Option1 RECIPROCAL and GSA has a blank Option1. True gives [AGU]; false
                    // gives [AGU, GSA].
                    if (!reciprocicalOnly || string.Compare(scode.Option1, "RECIPROCAL", true) == 0)
                    {
                        string selected = "";
                        if (demogs != null && demogs.Count > 0)
                        {
                            foreach (ICustomerDemographic demog in demogs)
                            {
                                // The subcode match ignores case, so a stored "gsa" checks the GSA
                                // option. The loop keeps running after a hit, but later hits only
                                // set the same value again.
                                if (string.Compare(demog.DemographicSubcodeString, scode.SubCode, true) == 0)
                                {
                                    selected = "checked";
                                }
                            }
                        }
                        // PROPERTY is "*" for reciprocal subcodes and empty for the rest, so
                        // callers that pass false can still tell them apart. In the example above,
                        // AGU gets "*" and GSA gets "".
                        selectOptions.Add(new SELECTOPTION
                        {
                            VALUE = scode.SubCode,
                            TEXT = scode.Description,
                            SELECTED = selected,
                            PROPERTY = string.Compare(scode.Option1, "RECIPROCAL", true) == 0 ? "*" : ""
                        });
                    }
                }
            }
            // Success is true even when no subcodes are configured; in that case Data is an empty
            // list.
            return new Response { Success = true, Data = selectOptions };
        }
        /// <summary>
        /// This function retrieves the Customer Demographics Record for specific Interest
        /// </summary>
        public static Response GetInterests(string MasterCustomerId, Int32 SubCustomerId)
        {
            // Same pattern as GetSocieties, under the code "SCC" that SaveInterests and
            // AddDemographicSubcode write and check.
            List<SELECTOPTION> selectOptions = new List<SELECTOPTION>();
            // Unlike societies, interests have no Option1 filter and no PROPERTY marker, so every
            // configured SCC subcode is offered.
            List<AppSubCodeParameters> subcodes = APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "SCC");
            List<ICustomerDemographic> demogs = GetDemographicsByDemographicCode(MasterCustomerId, SubCustomerId, "SCC");
            if (subcodes != null && subcodes.Count > 0)
            {
                foreach (AppSubCodeParameters scode in subcodes)
                {
                    string selected = "";
                    if (demogs != null && demogs.Count > 0)
                    {
                        foreach (ICustomerDemographic demog in demogs)
                        {
                            if (string.Compare(demog.DemographicSubcodeString, scode.SubCode, true) == 0)
                            {
                                selected = "checked";
                            }
                        }
                    }
                    selectOptions.Add(new SELECTOPTION
                    {
                        VALUE = scode.SubCode,
                        TEXT = scode.Description,
                        SELECTED = selected
                    });
                }
            }
            return new Response { Success = true, Data = selectOptions };
        }

        /// <summary>
        /// This function retrieves the Customer Demographics Record for specific Ballot
        /// </summary>
        public static Response GetBallot(string MasterCustomerId, Int32 SubCustomerId)
        {
            // Builds the BALLOT options the same way as the other lists, but it first makes sure
            // the customer has a ballot record.
            List<SELECTOPTION> selectOptions = new List<SELECTOPTION>();
            List<AppSubCodeParameters> subcodes = APIGetAppSubCodes("CUS", "DEMOGRAPHIC", "BALLOT");
            List<ICustomerDemographic> demogs = GetDemographicsByDemographicCode(MasterCustomerId, SubCustomerId, "BALLOT");
            // When the customer has no BALLOT record, one is created with subcode ELECTRONIC
            // before the options are built, so reading the ballot can write to the database.
            // SaveBallot calls GetBallot when its save succeeds. That inner call finds the new
            // record, skips this branch, and its Response is thrown away here.
            if (demogs == null || demogs.Count <= 0)
            {
                //Save default Ballot version "Electronic"
                SaveBallot(MasterCustomerId, SubCustomerId, "ELECTRONIC");
                // The records are read again so the new record shows as checked. If the save
                // failed, the list stays empty and no option is checked.
                demogs = GetDemographicsByDemographicCode(MasterCustomerId, SubCustomerId, "BALLOT");
            }
            if (subcodes != null && subcodes.Count > 0)
            {
                foreach (AppSubCodeParameters scode in subcodes)
                {
                    string selected = "";
                    if (demogs != null && demogs.Count > 0)
                    {
                        foreach (ICustomerDemographic demog in demogs)
                        {
                            if (string.Compare(demog.DemographicSubcodeString, scode.SubCode, true) == 0)
                            {
                                selected = "checked";
                            }
                        }
                    }
                    selectOptions.Add(new SELECTOPTION
                    {
                        VALUE = scode.SubCode,
                        TEXT = scode.Description,
                        SELECTED = selected
                    });
                }
            }
            return new Response { Success = true, Data = selectOptions };
        }

        /// <summary>
        /// Save Society Selections
        /// Society Selections should be passed as pipe (|) seperated through function param
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        public static Response SaveSocieties(string MasterCustomerId, Int32 SubCustomerId, string society, bool reciprocicalOnly = true)
        {
            // Makes the customer's SOCIETYMBR records match the pipe-separated selection. Records
            // not in the selection are removed, selected subcodes not yet held are added, and a
            // single Save stores both changes. Example: the customer holds AGU and GSA, and
            // society is "GSA|XYZ". AGU is removed, GSA is kept and XYZ is added.
            try
            {
                string[] values = null;
                // A null or empty society leaves values null. The loop below then removes every
                // existing SOCIETYMBR record, so an empty selection clears all society
                // memberships.
                if (!string.IsNullOrEmpty(society))
                {
                    values = society.Split('|');
                }
                ICustomerDemographics oCustomerDemographics = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics") as ICustomerDemographics;
                oCustomerDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerDemographics.Filter.Add("DemographicCode", "SOCIETYMBR");
                oCustomerDemographics.Fill();

                //if society demographic record exists already, then delete prior data
                if (oCustomerDemographics != null && oCustomerDemographics.Count > 0)
                {
                    //Remove demographic records which are not selected by customer
                    for (Int32 iCount = oCustomerDemographics.Count - 1; iCount >= 0; iCount--)
                    {
                        // The loop walks from the end so that RemoveAt does not shift records it
                        // has not yet visited. This keep test uses the array's Contains, which is
                        // case-sensitive, while the add test below ignores case.
                        if (values != null && values.Count() > 0 && values.Contains(oCustomerDemographics[iCount].DemographicSubcodeString))
                        {
                            continue;
                        }
                        oCustomerDemographics.RemoveAt(iCount);
                    }
                }

                //Add New selections if any
                if (values != null && values.Count() > 0)
                {
                    foreach (string demogval in values)
                    {
                        bool exist = false;
                        // This scan runs over the collection after removals, so only the records
                        // that were kept count as already held.
                        foreach (ICustomerDemographic demog in oCustomerDemographics)
                        {
                            if (string.Compare(demog.DemographicSubcodeString, demogval, true) == 0)
                            {
                                exist = true;
                            }
                        }
                        if (!exist)
                        {
                            // A new record takes the customer ids from the call, and both its code
                            // and subcode are looked up from the code lists.
                            ICustomerDemographic customerDemographic = oCustomerDemographics.AddNew() as ICustomerDemographic;
                            customerDemographic.MasterCustomerId = MasterCustomerId;
                            customerDemographic.SubCustomerId = SubCustomerId;
                            customerDemographic.DemographicCode = customerDemographic.DemographicCode.List["SOCIETYMBR"].ToCodeObject();
                            // The subcode is found by the raw selected value. Any exception this
                            // lookup raises is caught below and returned as a failed Response.
                            customerDemographic.DemographicSubcode = customerDemographic.DemographicSubcode.List[demogval].ToCodeObject();
                        }
                    }
                }
                // On success the method returns GetSocieties with the same reciprocal filter, so
                // the caller gets the refreshed option list.
                if (oCustomerDemographics.Save())
                {
                    return GetSocieties(MasterCustomerId, SubCustomerId, reciprocicalOnly);
                }
                else
                {
                    // Validation messages are joined, each followed by ";". For example, issues
                    // "A" and "B" give "A;B;". When Save fails and reports no validation issues,
                    // control reaches the null return at the end.
                    if (oCustomerDemographics.ValidationIssues != null && oCustomerDemographics.ValidationIssues.Count > 0)
                    {
                        string errorMssg = "";
                        foreach (IIssue oIssue in oCustomerDemographics.ValidationIssues)
                        {
                            errorMssg = errorMssg + oIssue.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = errorMssg };
                    }
                }
            }
            catch (Exception exp)
            {
                // The exception is handed to LogWriter, and its message is returned as
                // ErrorMessage.
                new LogWriter(exp);
                return new Response { Success = false, ErrorMessage = exp.Message };
            }
            return null;
        }
        /// <summary>
        /// Save Interest Selections - Professional Interests and Science Related Interests
        /// Interest Selections should be passed as pipe (|) seperated through function param
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        public static Response SaveInterests(string MasterCustomerId, Int32 SubCustomerId, string interests)
        {
            // Uses the same remove, add and save cycle as SaveSocieties, under the SCC code.
            // Example: the customer holds X and interests is "X|Y". X is kept, Y is added, and the
            // refreshed interest list is returned.
            try
            {
                string[] values = null;
                // A null or empty interests string removes every SCC record held by the customer.
                if (!string.IsNullOrEmpty(interests))
                {
                    values = interests.Split('|');
                }
                ICustomerDemographics oCustomerDemographics = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics") as ICustomerDemographics;
                oCustomerDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerDemographics.Filter.Add("DemographicCode", "SCC");
                oCustomerDemographics.Fill();

                //if interest demographic record exists already, then delete prior data
                if (oCustomerDemographics != null && oCustomerDemographics.Count > 0)
                {
                    //Remove demographic records which are not selected by customer
                    for (Int32 iCount = oCustomerDemographics.Count - 1; iCount >= 0; iCount--)
                    {
                        // The backward walk keeps removals from skipping records. The keep test
                        // here is case-sensitive.
                        if (values != null && values.Count() > 0 && values.Contains(oCustomerDemographics[iCount].DemographicSubcodeString))
                        {
                            continue;
                        }
                        oCustomerDemographics.RemoveAt(iCount);
                    }
                }

                //Add New selections if any
                if (values != null && values.Count() > 0)
                {
                    foreach (string demogval in values)
                    {
                        bool exist = false;
                        // Only the records that survived removal are checked, and this match
                        // ignores case.
                        foreach (ICustomerDemographic demog in oCustomerDemographics)
                        {
                            if (string.Compare(demog.DemographicSubcodeString, demogval, true) == 0)
                            {
                                exist = true;
                            }
                        }
                        if (!exist)
                        {
                            ICustomerDemographic customerDemographic = oCustomerDemographics.AddNew() as ICustomerDemographic;
                            customerDemographic.MasterCustomerId = MasterCustomerId;
                            customerDemographic.SubCustomerId = SubCustomerId;
                            customerDemographic.DemographicCode = customerDemographic.DemographicCode.List["SCC"].ToCodeObject();
                            customerDemographic.DemographicSubcode = customerDemographic.DemographicSubcode.List[demogval].ToCodeObject();
                        }
                    }
                }
                // A successful Save returns the rebuilt GetInterests list. A failed Save returns
                // the joined validation messages, or null when the save reports no issues.
                if (oCustomerDemographics.Save())
                {
                    return GetInterests(MasterCustomerId, SubCustomerId);
                }
                else
                {
                    if (oCustomerDemographics.ValidationIssues != null && oCustomerDemographics.ValidationIssues.Count > 0)
                    {
                        string errorMssg = "";
                        foreach (IIssue oIssue in oCustomerDemographics.ValidationIssues)
                        {
                            errorMssg = errorMssg + oIssue.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = errorMssg };
                    }
                }
            }
            catch (Exception exp)
            {
                new LogWriter(exp);
                return new Response { Success = false, ErrorMessage = exp.Message };
            }
            return null;
        }
        /// <summary>
        /// Add Single Demographic Code-Subcode to Customer
        /// This function would be raised on selection of Social Memberships like AGU, GSA 
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        public static Response AddDemographicSubcode(string MasterCustomerId, Int32 SubCustomerId, string DemographicCode, string DemographicSubcode)
        {
            // Because the filter includes the subcode, Fill loads only records that already hold
            // this exact code and subcode pair. A non-empty result means there is nothing to add.
            try
            {
                ICustomerDemographics oCustomerDemographics = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics") as ICustomerDemographics;
                oCustomerDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerDemographics.Filter.Add("DemographicCode", DemographicCode);
                oCustomerDemographics.Filter.Add("DemographicSubcode", DemographicSubcode);
                oCustomerDemographics.Fill();

                if (oCustomerDemographics != null && oCustomerDemographics.Count > 0)
                {
                    // When the pair is already held, SCC and SOCIETYMBR return their current list
                    // at once, without saving. Any other code falls through to Save with an
                    // unchanged collection.
                    if (string.Compare(DemographicCode, "SCC", true) == 0)
                    {
                        return GetInterests(MasterCustomerId, SubCustomerId);
                    }
                    if (string.Compare(DemographicCode, "SOCIETYMBR", true) == 0)
                    {
                        return GetSocieties(MasterCustomerId, SubCustomerId, false);
                    }
                }
                else //if demographic record does not exist, add it
                {
                    // Only this branch changes the collection. It creates one record, looking up
                    // the code and subcode from the raw strings the caller passed.
                    ICustomerDemographic customerDemographic = oCustomerDemographics.AddNew() as ICustomerDemographic;
                    customerDemographic.MasterCustomerId = MasterCustomerId;
                    customerDemographic.SubCustomerId = SubCustomerId;
                    customerDemographic.DemographicCode = customerDemographic.DemographicCode.List[DemographicCode].ToCodeObject();
                    customerDemographic.DemographicSubcode = customerDemographic.DemographicSubcode.List[DemographicSubcode].ToCodeObject();
                }
                // After a successful Save, only SCC and SOCIETYMBR produce a Response, and any
                // other code returns null. The code tests ignore case. SOCIETYMBR lists use
                // reciprocicalOnly false, so the caller sees every society, not just the
                // reciprocal ones.
                if (oCustomerDemographics.Save())
                {
                    if (string.Compare(DemographicCode, "SCC", true) == 0)
                    {
                        return GetInterests(MasterCustomerId, SubCustomerId);
                    }
                    if (string.Compare(DemographicCode, "SOCIETYMBR", true) == 0)
                    {
                        return GetSocieties(MasterCustomerId, SubCustomerId, false);
                    }
                }
                else
                {
                    // The failure handling is the same as in the save methods: messages joined
                    // with ";" for validation issues, and null otherwise.
                    if (oCustomerDemographics.ValidationIssues != null && oCustomerDemographics.ValidationIssues.Count > 0)
                    {
                        string errorMssg = "";
                        foreach (IIssue oIssue in oCustomerDemographics.ValidationIssues)
                        {
                            errorMssg = errorMssg + oIssue.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = errorMssg };
                    }
                }
            }
            catch (Exception exp)
            {
                new LogWriter(exp);
                return new Response { Success = false, ErrorMessage = exp.Message };
            }
            return null;
        }

        /// <summary>
        /// Delete Single Demographic Code-Subcode to Customer
        /// This function would be raised on selection of Social Memberships like AGU, GSA 
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        public static Response DeleteDemographicSubcode(string MasterCustomerId, Int32 SubCustomerId, string DemographicCode, string DemographicSubcode)
        {
            // Fill loads only records with this code and subcode. Save runs even when nothing
            // matched, and then the refreshed list is still returned for SCC and SOCIETYMBR.
            try
            {
                ICustomerDemographics oCustomerDemographics = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics") as ICustomerDemographics;
                oCustomerDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerDemographics.Filter.Add("DemographicCode", DemographicCode);
                oCustomerDemographics.Filter.Add("DemographicSubcode", DemographicSubcode);
                oCustomerDemographics.Fill();

                if (oCustomerDemographics != null && oCustomerDemographics.Count > 0)
                {
                    // Only the record at index 0 is removed. If more than one record holds the
                    // same pair, each call deletes just one of them.
                    oCustomerDemographics.RemoveAt(0);
                }
                if (oCustomerDemographics.Save())
                {
                    // Responses follow the same rules as in AddDemographicSubcode: refreshed lists
                    // for SCC and SOCIETYMBR, null for other codes after a successful Save.
                    if (string.Compare(DemographicCode, "SCC", true) == 0)
                    {
                        return GetInterests(MasterCustomerId, SubCustomerId);
                    }
                    if (string.Compare(DemographicCode, "SOCIETYMBR", true) == 0)
                    {
                        return GetSocieties(MasterCustomerId, SubCustomerId, false);
                    }
                }
                else
                {
                    if (oCustomerDemographics.ValidationIssues != null && oCustomerDemographics.ValidationIssues.Count > 0)
                    {
                        string errorMssg = "";
                        foreach (IIssue oIssue in oCustomerDemographics.ValidationIssues)
                        {
                            errorMssg = errorMssg + oIssue.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = errorMssg };
                    }
                }
            }
            catch (Exception exp)
            {
                new LogWriter(exp);
                return new Response { Success = false, ErrorMessage = exp.Message };
            }
            return null;
        }

        /// <summary>
        /// Save Ballot 
        /// </summary>
        /// <param name="MasterCustomerId"></param>
        /// <param name="SubCustomerId"></param>
        public static Response SaveBallot(string MasterCustomerId, Int32 SubCustomerId, string ballot)
        {
            // Stores a single ballot choice. The first BALLOT record found is updated in place, or
            // a new one is created when none exists; any further BALLOT records are left
            // untouched.
            try
            {
                ICustomerDemographics oCustomerDemographics = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerDemographics") as ICustomerDemographics;
                oCustomerDemographics.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerDemographics.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerDemographics.Filter.Add("DemographicCode", "BALLOT");
                oCustomerDemographics.Fill();

                ICustomerDemographic _customerDemographic;
                // The null test on the first element guards the indexer. An empty result or a null
                // first element both lead to creating a new record.
                if (oCustomerDemographics != null && oCustomerDemographics.Count > 0 && oCustomerDemographics[0] != null)
                {
                    _customerDemographic = oCustomerDemographics[0];
                }
                else //if ballot demographic record does not exist, create  
                {
                    // The customer ids are set only on a new record, because a fetched record
                    // already carries them.
                    _customerDemographic = oCustomerDemographics.AddNew() as ICustomerDemographic;
                    _customerDemographic.MasterCustomerId = MasterCustomerId;
                    _customerDemographic.SubCustomerId = SubCustomerId;
                }
                // Code and subcode are set on both paths. On the update path this replaces the
                // stored choice; for example, ELECTRONIC becomes whatever ballot names.
                _customerDemographic.DemographicCode = _customerDemographic.DemographicCode.List["BALLOT"].ToCodeObject();
                _customerDemographic.DemographicSubcode = _customerDemographic.DemographicSubcode.List[ballot].ToCodeObject();

                if (oCustomerDemographics.Save())
                {
                    // GetBallot now finds a record, so it does not call back into this method.
                    return GetBallot(MasterCustomerId, SubCustomerId);
                }
                else
                {
                    if (oCustomerDemographics.ValidationIssues != null && oCustomerDemographics.ValidationIssues.Count > 0)
                    {
                        string errorMssg = "";
                        foreach (IIssue oIssue in oCustomerDemographics.ValidationIssues)
                        {
                            errorMssg = errorMssg + oIssue.Message + ";";
                        }
                        return new Response { Success = false, ErrorMessage = errorMssg };
                    }
                }
            }
            catch (Exception exp)
            {
                new LogWriter(exp);
                return new Response { Success = false, ErrorMessage = exp.Message };
            }
            return null;
        }


        /// <summary>
        /// Makes two passes over the first customer. The first finds the CustomerAddressId of the
        /// first address detail with BillToFlag set; the second returns the CountryCodeString of
        /// the address with that id. With no customer or no matching address, the result is
        /// string.Empty.
        /// </summary>
        public static string GetBillingCountryCode(ICustomers oCustomers)
        {
            // The id starts at 0 and stays 0 when no detail is flagged bill-to. The second loop
            // then matches only an address whose id is 0.
            long customerAddressId = 0;
            string countryCode = string.Empty;
            if (oCustomers != null && oCustomers.Count > 0)
            {
                if (oCustomers[0].AddressDetails != null && oCustomers[0].AddressDetails.Count > 0)
                {
                    foreach (ICustomerAddressDetail oCustomerAddressDetails in oCustomers[0].AddressDetails)
                    {
                        if (oCustomerAddressDetails.BillToFlag)
                        {
                            customerAddressId = oCustomerAddressDetails.CustomerAddressId;
                            break;
                        }
                    }
                }
                // The address list is searched even when no bill-to detail was found, and the
                // search stops at the first id match.
                if (oCustomers[0].Addresses != null && oCustomers[0].Addresses.Count > 0)
                {
                    foreach (ICustomerAddress oCustomerAddress in oCustomers[0].Addresses)
                    {
                        if (oCustomerAddress.CustomerAddressId == customerAddressId)
                        {
                            countryCode = oCustomerAddress.CountryCodeString;
                            break;
                        }
                    }
                }

            }
            return countryCode;
        }


        public static TIMSS.API.ApplicationInfo.IApplicationCountries GetOutreachCountries()
        {
            // Loads the active application countries flagged for outreach. Each call runs the
            // query again, because nothing here caches the result.
            TIMSS.API.ApplicationInfo.IApplicationCountries applicationCountries = Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.GeneralSystemInfo, "ApplicationCountries") as TIMSS.API.ApplicationInfo.IApplicationCountries;
            // The filter is a raw SQL fragment, so the column names and the 'Y' values must match
            // the table exactly.
            applicationCountries.Filter.Add(new TIMSS.API.Core.FilterItem(" (USR_IS_OUTREACH = 'Y') AND (ACTIVE_FLAG = 'Y') "));
            applicationCountries.Fill();
            return applicationCountries;
        }

        public static bool ShippingAddressIsOutreach(ICustomers oCustomers)
        {
            // Returns true when the shipping country code equals, case-sensitively, the code of
            // any outreach country; otherwise false, including when the outreach list is empty.
            var countryCode = GetShippingCountryCode(oCustomers);
            var outreachCountries = GetOutreachCountries();
            return outreachCountries.Cast<TIMSS.API.ApplicationInfo.IApplicationCountry>().Any(outreachCountry => outreachCountry.CountryCode == countryCode);
        }

        public static bool BillingAddressIsOutreach(ICustomers oCustomers)
        {
            // This is the billing counterpart, with the country taken from GetBillingCountryCode.
            // Example: a billing address in country X gives true only if X is among the active
            // outreach countries.
            var countryCode = GetBillingCountryCode(oCustomers);
            var outreachCountries = GetOutreachCountries();
            return outreachCountries.Cast<TIMSS.API.ApplicationInfo.IApplicationCountry>().Any(outreachCountry => outreachCountry.CountryCode == countryCode);
        }
    }
}
