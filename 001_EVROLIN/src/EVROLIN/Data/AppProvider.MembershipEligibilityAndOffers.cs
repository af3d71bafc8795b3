/*
 * Supports membership purchase in a partial provider class backed by the TIMSS API, judging a
 * loaded customer's eligibility and building priced product lists. The eligibility helpers each
 * read the first customer in an ICustomers collection and answer one yes/no question: an active
 * chapter relationship, an academic institution membership, a current education record, or whether
 * a student level2 code is allowed given those flags. GetGroupProductsWithPrice sends each request
 * to a join, renew or add-on path; each path picks a unit count and start date, fetches a DataSet
 * of products and rates, and passes it to BuildProducts. BuildProducts drops rates that do not fit
 * the customer's ship-to country. All TIMSS collection lookups here take the class's OrgId and
 * OrgUnitId, and the file also holds smaller lookups for chapters, donations, product codes and
 * ending an employer relationship.
 */
using Shopping.Data;
using EVROLIN.Data.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.API.WebInfo;
using TIMSS.Enumerations;
using TIMSS.SqlObjects;
using Microsoft.CSharp.RuntimeBinder;
using System.Dynamic;
using TIMSS.API.Core.Validation;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Deactivate Employer
        /// <summary>
        /// Ends the employer relationship instead of removing the row: it finds the relationship by
        /// master ID, sub ID and relationship ID, sets its EndDate to now and saves it. On a
        /// successful save it returns the result of GetEmployer for the same customer.
        /// </summary>
        public static Response DeleteEmployer(string MasterCustomerId, int SubCustomerId, long CustomerRelationshipId)
        {
            try
            {
                // The three filters together should narrow the fill to a single relationship, and
                // only the first row is changed.
                ICustomerRelationships oCustomerRelationships = (ICustomerRelationships)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "CustomerRelationships");
                oCustomerRelationships.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerRelationships.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerRelationships.Filter.Add("CustomerRelationshipId", CustomerRelationshipId.ToString());
                oCustomerRelationships.Fill();
                if (oCustomerRelationships != null && oCustomerRelationships.Count > 0)
                {
                    if (oCustomerRelationships[0] != null)
                    {
                        oCustomerRelationships[0].EndDate = DateTime.Now;
                        // If the save fails with validation issues, their messages are joined,
                        // each followed by a semicolon, so two issues "A" and "B" give "A;B;".
                        if (oCustomerRelationships.Save())
                            return GetEmployer(MasterCustomerId, SubCustomerId);
                        else
                        {
                            if (oCustomerRelationships.ValidationIssues != null && oCustomerRelationships.ValidationIssues.Count > 0)
                            {
                                string errMsg = "";
                                foreach (IIssue issue in oCustomerRelationships.ValidationIssues)
                                {
                                    errMsg += issue.Message + ";";
                                }
                                Response response = new Response();
                                response.Success = false;
                                response.ErrorMessage = errMsg;
                                return response;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and its message goes back to the caller instead of being
                // rethrown.
                new LogWriter(ex);
                Response response = new Response();
                response.Success = false;
                response.ErrorMessage = ex.Message;
                return response;
            }
            // Reached when no relationship matched or the save failed without validation issues,
            // so the caller gets a failure with no message.
            return new Response { Success = false };
        }
        #endregion

        #region Get Chapters
        /// <summary>
        /// Lists active chapter organisations as label/value pairs, with the display name as label
        /// and the master customer ID as value, sorted by name. Returns null instead of an empty
        /// list when no chapter matches.
        /// </summary>
        public static List<object> GetChapters()
        {
            ICustomers oCustomers = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
            oCustomers.Filter.Add("CustomerClassCode", "CHAPTER");
            // Record type "T" is part of the filter, so customer records of other types in the
            // CHAPTER class are not listed.
            oCustomers.Filter.Add("RecordType", "T");
            oCustomers.Filter.Add("CustomerStatusCode", "ACTIVE");
            oCustomers.Fill();
            oCustomers.Sort("LastFirstName");
            if (oCustomers != null && oCustomers.Count > 0)
            {
                List<object> oChapters = new List<object>();
                foreach (ICustomer oCustomer in oCustomers)
                {
                    // Anonymous objects are used, so callers can only read the label and value
                    // fields through reflection or serialisation.
                    oChapters.Add(new
                    {
                        label = oCustomer.LastFirstName,
                        value = oCustomer.MasterCustomerId
                    });
                }
                return oChapters;
            }
            return null;
        }
        #endregion

        #region Get Customer
        /// <summary>
        /// Loads the customer by master and sub ID into a fresh collection. The collection comes
        /// back whether or not a record was found, so callers check Count before indexing.
        /// </summary>
        public static ICustomers GetCustomer(string MasterCustomerId, int SubCustomerId)
        {
            ICustomers customer = (ICustomers)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.CustomerInfo, "Customers");
            customer.Fill(MasterCustomerId, SubCustomerId);
            return customer;
        }
        #endregion

        #region Get Shipping Country Code
        /// <summary>
        /// Finds the country of the first customer's ship-to address in two steps: the first
        /// address detail with ShipToFlag set gives an address ID, and the first address with that
        /// ID gives the country code.
        /// </summary>
        public static string GetShippingCountryCode(ICustomers oCustomers)
        {
            // Stays 0 when no detail is flagged ship-to, so the second loop then matches only an
            // address whose ID is 0; otherwise the method returns an empty string.
            long customeraddressid = 0;
            string shippingCountryCode = string.Empty;

            if (oCustomers != null && oCustomers.Count > 0)
            {
                if (oCustomers[0].AddressDetails != null && oCustomers[0].AddressDetails.Count > 0)
                {
                    foreach (ICustomerAddressDetail addressdetail in oCustomers[0].AddressDetails)
                    {
                        if (addressdetail.ShipToFlag)
                        {
                            customeraddressid = addressdetail.CustomerAddressId;
                            break;
                        }
                    }
                }

                if (oCustomers[0].Addresses != null && oCustomers[0].Addresses.Count > 0)
                {
                    foreach (ICustomerAddress address in oCustomers[0].Addresses)
                    {
                        if (address.CustomerAddressId == customeraddressid)
                        {
                            shippingCountryCode = address.CountryCodeString;
                            break;
                        }
                    }
                }
            }

            return shippingCountryCode;
        }
        #endregion

        #region HasChapterMembershipRelationship
        /// <summary>
        /// True as soon as one relationship on the first customer is a chapter membership that is
        /// still open. All three codes are compared case-insensitively.
        /// </summary>
        public static bool HasChapterMembershipRelationship(ICustomers oCustomers)
        {
            if (oCustomers != null && oCustomers.Count > 0 && oCustomers[0] != null && oCustomers[0].Relationships != null && oCustomers[0].Relationships.Count > 0)
            {
                foreach (ICustomerRelationship customerRelationship in oCustomers[0].Relationships)
                {
                    if(
                        string.Compare(customerRelationship.ReciprocalCodeString, "Chapter", true) == 0 
                        && string.Compare(customerRelationship.RelationshipTypeString, "CHAPTER", true) == 0
                        && string.Compare(customerRelationship.RelationshipCodeString, "MEMBER", true) == 0
                        && (customerRelationship.EndDate > DateTime.Now || customerRelationship.EndDate == DateTime.MinValue)
                    )
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region IsAcademicMembershipExists
        /// <summary>
        /// Asks the database, one institution at a time, whether the customer's school has an
        /// academic membership. It stops at the first education entry whose institution returns at
        /// least one row. oCustomers must hold at least one customer, because element 0 is read
        /// with no check.
        /// </summary>
        public static bool IsAcademicMembershipExists(ICustomers oCustomers)
        {
            ICustomerEducationList oCustomerEducationList = oCustomers[0].EducationList;
            if (oCustomerEducationList != null && oCustomerEducationList.Count > 0)
            {
                for (int i = 0; i <= oCustomerEducationList.Count - 1; i++)
                {
                    // A new stored procedure request is built on each pass, so a customer with
                    // several education entries can cause several database calls before a match.
                    IStoredProcedureRequest sp = new StoredProcedureRequest("USR_VELNEVEX_ACADEMIC_MEMBERS_SP");
                    sp.InvocationParameters.Add(new StoredProcedureParameterItem("P_MasterRecCustID", oCustomerEducationList[i].Institution, ParameterDirection.Input));
                    IQueryResult oQueryResult = TIMSS.Global.App.Execute(sp);
                    // A failed call or an empty result counts as "not a member" for that
                    // institution, and the loop moves on to the next entry.
                    if (oQueryResult.Success && oQueryResult.DataSet != null && oQueryResult.DataSet.Tables != null && oQueryResult.DataSet.Tables.Count > 0 && oQueryResult.DataSet.Tables[0].Rows.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region IsCurrentStudent
        /// <summary>
        /// True when any education record has an EndDate of today or later. Unlike the chapter
        /// check, an unset EndDate (DateTime.MinValue) is in the past here, so an open-ended record
        /// does not make someone a current student.
        /// </summary>
        public static bool IsCurrentStudent(ICustomers oCustomers)
        {
            ICustomerEducationList oCustomerEducationList = oCustomers[0].EducationList;
            if(oCustomerEducationList != null && oCustomerEducationList.Count > 0)
            {
                foreach(ICustomerEducation customerEd in oCustomerEducationList)
                {
                    if(customerEd.EndDate >= DateTime.Now)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region IsStudentEligible
        /// <summary>
        /// Applies the student level2 rules to flags the caller has already computed with the
        /// checks above. level2 must be non-empty, because First() throws on an empty string.
        /// </summary>
        public static bool IsStudentEligible(bool blnChapter, bool blnAcademic, bool blnCurrentStudent, string level2)
        {
            // The check is case-sensitive, so a code starting with a lowercase "s" is treated as a
            // non-student level and allowed.
            if(level2.First() != 'S')
            {
                //not student level2 type
                return true;
            }

            // Every student level needs a current education record, checked before the
            // code-specific rules below.
            if(!blnCurrentStudent)
            {
                return false;
            }

            // Example: "SG3" for a current student with no chapter link but an academic
            // institution gives blnChapter || blnAcademic = true; the same case with "SU2" gives
            // false, since SU codes accept only a chapter link. An S code not listed here, such as
            // "SX1", is refused.
            switch (level2)
            {
                case "STU":
                    return true;
                case "SG1":
                case "SG2":
                case "SG3":
                case "SG4":
                case "SG5":
                case "SG6":

                    return (blnChapter || blnAcademic);
                case "SU1":
                case "SU2":
                case "SU3":
                    return blnChapter;
                default:
                    return false;
            }
        }
        #endregion

        #region GetNumberOfUnits
        /// <summary>
        /// Looks up how many units a rate code carries for a product under a given rate structure,
        /// using the first matching rate-code row. Returns 0 when that row is null.
        /// </summary>
        public static int GetNumberOfUnits(long productId, string rateStructure, string rateCode)
        {
            IProductRateCodes oProductRateCodes = (IProductRateCodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "ProductRateCodes");
            oProductRateCodes.Filter.Add("ProductId", productId.ToString());
            oProductRateCodes.Filter.Add("RateStructure", rateStructure);
            oProductRateCodes.Filter.Add("RateCode", rateCode);
            oProductRateCodes.Fill();
            if(oProductRateCodes != null && oProductRateCodes[0] != null)
            {
                return oProductRateCodes[0].NumberOfUnits;
            }
            return 0;
        }
        #endregion

        #region IsOutreachMembership
        /// <summary>
        /// A product counts as outreach when its membership level2 is exactly "OUT"
        /// (case-sensitive). A product with no membership record, or none at all, is not outreach.
        /// </summary>
        public static bool isOutreachMembership(long ProductId)
        {
            IProducts oProducts = (IProducts)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products");
            oProducts.Filter.Add("ProductId", ProductId.ToString());
            oProducts.Fill();
            if(oProducts != null && oProducts.Count > 0 && oProducts[0] != null && oProducts[0].MembershipProduct != null && oProducts[0].MembershipProduct.Level2 == "OUT")
            {
                return true;
            }
            return false;
        }
        #endregion

        #region QualifyingRateStructure
        /// <summary>
        /// Picks the rate structure used for pricing: "MEMBER" when the product's qualified
        /// structures include MEMBER and it is not an outreach membership, otherwise "LIST".
        /// Product ID 0, or an empty or null list of structures, gives an empty string.
        /// </summary>
        public static string QualifyingRateStructure(long ProductId)
        {
            string qualifyingRateStructure = string.Empty;
            if (ProductId == 0) return qualifyingRateStructure;

            ArrayList rateStructures = GetQualifiedRateStructure(ProductId);

            if(rateStructures != null && rateStructures.Count > 0)
            {
                // An outreach product is priced under LIST even when MEMBER is among its qualified
                // structures.
                qualifyingRateStructure = rateStructures.Contains("MEMBER") && !isOutreachMembership(ProductId) ? "MEMBER" : "LIST";
            }

            return qualifyingRateStructure;
        }
        #endregion

        #region GetQualifyingNumberOfUnits
        /// <summary>
        /// Same lookup as GetNumberOfUnits, except the rate structure is derived from
        /// QualifyingRateStructure instead of being passed in, which adds the product lookups that
        /// method makes.
        /// </summary>
        private static int GetQualifyingNumberOfUnits (long ProductId, string rateCode)
        {
            IProductRateCodes oProductRateCodes;
            int numberOfUnits;
            oProductRateCodes = (IProductRateCodes)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "ProductRateCodes");
            string rateStructure = QualifyingRateStructure(ProductId);
            oProductRateCodes.Filter.Add("ProductId", ProductId.ToString());
            oProductRateCodes.Filter.Add("RateStructure", rateStructure);
            oProductRateCodes.Filter.Add("RateCode", rateCode);
            oProductRateCodes.Fill();
            IProductRateCode oProductRateCode = oProductRateCodes[0];
            if (oProductRateCode != null)
            {
                numberOfUnits = oProductRateCode.NumberOfUnits;
            }
            else
            {
                numberOfUnits = 0;
            }
            return numberOfUnits;
        }
#endregion

        #region GetGroupProductsWithPrice

        /// <summary>
        /// Sends a pricing request to one of three flows. "ADDON" uses the caller-named stored
        /// procedure and the cycle dates. "JOINRENEW" becomes a renewal when an original order
        /// number is given and a join otherwise. Any other FLOW value returns null, as does an
        /// add-on that is not allowed.
        /// </summary>
        public static Response GetGroupProductsWithPrice(string FLOW, string SP, string ProductClassCode, string MasterCustomerId, int SubCustomerId, long productId, string rateStructure, string rateCode, DateTime CycleBeginDate, DateTime CycleEndDate, string OriginalOrderNumber)
        {

            if (FLOW == "ADDON")
                return ProcessAddon(SP, ProductClassCode, MasterCustomerId, SubCustomerId, productId, CycleBeginDate, CycleEndDate, OriginalOrderNumber);
            else if (FLOW == "JOINRENEW")
            {
                if (!string.IsNullOrEmpty(OriginalOrderNumber))
                {
                    return ProcessRenew(ProductClassCode, MasterCustomerId, SubCustomerId, productId, rateCode, CycleBeginDate, CycleEndDate, OriginalOrderNumber);
                }
                else
                {
                    return ProcessJoin(ProductClassCode, MasterCustomerId, SubCustomerId, productId, rateStructure, rateCode);
                }
            }
            return null;
        }
        /// <summary>
        /// Prices a new join starting on the server's current date with original order "0". The
        /// unit count comes from the rate structure and code the caller passed, but prices use the
        /// qualifying structure.
        /// </summary>
        private static Response ProcessJoin(string ProductClassCode, string MasterCustomerId, int SubCustomerId, long productId, string rateStructure, string rateCode)
        {
            int numberOfunits = GetNumberOfUnits(productId, rateStructure, rateCode);
            string qualifyingRateStructure = QualifyingRateStructure(productId);
            DataSet oProducts = null;
            // Only JOURNAL and SIAG are queried; for any other class oProducts stays null and
            // BuildProducts returns its "No qualifying products" failure.
            if (ProductClassCode == "JOURNAL")
            {
                oProducts = GetProductWithPrice2("JOURNAL", qualifyingRateStructure, TIMSS.Global.App.ServerDateTime.Date, MasterCustomerId, SubCustomerId, "0", "SUB", numberOfunits);
            }
            else if (ProductClassCode == "SIAG")
            {
                oProducts = GetProductWithPrice2("SIAG", qualifyingRateStructure, TIMSS.Global.App.ServerDateTime.Date, MasterCustomerId, SubCustomerId, "0", "MBR", numberOfunits);
            }
            return BuildProducts(MasterCustomerId, SubCustomerId, oProducts);
        }
        /// <summary>
        /// Prices a renewal from the start of the existing cycle, with the unit count taken from
        /// the cycle's length.
        /// </summary>
        private static Response ProcessRenew(string ProductClassCode, string MasterCustomerId, int SubCustomerId, long ProductId, string RateCode, DateTime CycleBeginDate, DateTime CycleEndDate, string OriginalOrderNumber)
        {
            string rateStructure = QualifyingRateStructure(ProductId);
            int numberofunits = GetQualifyingNumberOfUnits(ProductId, RateCode);
            // Days are converted to 30-day months using integer division, then rounded down to
            // whole years of 12 units, with a cap of 120. Examples: 365 days gives 12 months and
            // 12 units; 400 days gives 13 months and still 12 units; 730 days gives 24 units; 3650
            // days gives 121 months and is capped at 120; 200 days gives 6 months and 0 units.
            int months = CycleEndDate.Subtract(CycleBeginDate).Days / 30;
            if (months >= 120)
            {
                numberofunits = 120;
            }
            else
            {
                numberofunits = months / 12 * 12;
            }
            DataSet oProducts = null;
            if (ProductClassCode == "JOURNAL")
            {
                oProducts = GetProductWithPrice2("JOURNAL", rateStructure, CycleBeginDate, MasterCustomerId, SubCustomerId, OriginalOrderNumber, "SUB", numberofunits);
            }
            else if (ProductClassCode == "SIAG")
            {
                oProducts = GetProductWithPrice2("SIAG", rateStructure, CycleBeginDate, MasterCustomerId, SubCustomerId, OriginalOrderNumber, "MBR", numberofunits);

            }
            // When the length-based query finds no products, the query is repeated with a fixed 12
            // units.
            if (oProducts != null && oProducts.Tables != null && oProducts.Tables.Count > 0 && oProducts.Tables[0] != null && oProducts.Tables[0].Rows != null && oProducts.Tables[0].Rows.Count > 0)
            {
               
            }
            else
            {
                // Any class other than JOURNAL takes the SIAG query in this retry, including a
                // class the first pass did not query.
                if (ProductClassCode == "JOURNAL")
                {
                    oProducts = GetProductWithPrice2("JOURNAL", rateStructure, CycleBeginDate, MasterCustomerId, SubCustomerId, OriginalOrderNumber, "SUB", 12);
                }
                else
                {

                    oProducts = GetProductWithPrice2("SIAG", rateStructure, CycleBeginDate, MasterCustomerId, SubCustomerId, OriginalOrderNumber, "MBR", 12);
                }
            }
            return BuildProducts(MasterCustomerId, SubCustomerId, oProducts);
        }
        /// <summary>
        /// Decides whether an add-on can be sold against the current item and, if so, for how many
        /// units and from what date. The rules use the current month and how far the item's cycle
        /// runs. Returns null when no add-on applies.
        /// </summary>
        private static Response ProcessAddon(string SP, string ProductClassCode, string MasterCustomerId, int SubCustomerId, long productId, DateTime CycleBeginDate, DateTime CycleEndDate, string OriginalOrderNumber)
        {
            int numberOfunits = 12;
            DateTime itemCycleBeginDate = CycleBeginDate;
            DateTime itemCycleEndDate = CycleEndDate;
            DateTime addonCycleBeginDate = TIMSS.Global.App.ServerDateTime.Date;
            string Restriction = string.Empty;
            DateTime endOfYear = new DateTime(System.DateTime.Now.Year, 12, 31);
            DateTime startOfYear = new DateTime(System.DateTime.Now.Year, 1, 1);
            Boolean insertAddOn = true;
            // An item whose cycle has not started yet gets no add-on.
            if (itemCycleBeginDate > System.DateTime.Now)
            {
                insertAddOn = false;
            }
            else
            {
                // January to May, when the item runs at least to December 31 of this year: 12
                // units from January 1 of this year.
                if (System.DateTime.Now.Month < 6 && itemCycleEndDate >= endOfYear)
                {
                    Restriction = "1YEAR";
                    numberOfunits = 12;
                    addonCycleBeginDate = startOfYear;
                }
                else if (System.DateTime.Now.Month >= 6 && System.DateTime.Now.Month < 9 && itemCycleEndDate >= endOfYear.AddYears(1))
                {
                    Restriction = "18MTHS";
                    numberOfunits = 18;
                    addonCycleBeginDate = new DateTime(System.DateTime.Now.Year, 7, 1);
                }
                else if (System.DateTime.Now.Month >= 9 && System.DateTime.Now.Month < 12 && itemCycleEndDate >= endOfYear.AddYears(1))
                {
                    Restriction = "15MTHS";
                    numberOfunits = 15;
                    addonCycleBeginDate = new DateTime(System.DateTime.Now.Year, 10, 1);
                }
                else if (itemCycleEndDate >= endOfYear.AddYears(1))
                {
                    Restriction = "1YEAR";
                    numberOfunits = 12;
                    addonCycleBeginDate = startOfYear.AddYears(1);
                }
                else
                {
                    insertAddOn = false;
                }
            }
            if (!insertAddOn) return null;
            // The stored procedure is named by the caller, so the add-on flow queries a different
            // source than the join and renew flows.
            DataSet oProducts = CallProductSP(SP, ProductClassCode, MasterCustomerId, SubCustomerId, OriginalOrderNumber, numberOfunits, addonCycleBeginDate);
            return BuildProducts(MasterCustomerId, SubCustomerId, oProducts);
        }
        /// <summary>
        /// Passes the six add-on inputs to the named stored procedure and returns its DataSet. The
        /// @-prefixed names must match the procedure's declared parameters.
        /// </summary>
        private static DataSet CallProductSP(string SP, string ProductClassCode, string MasterCustomerId, int SubCustomerId, string OriginalOrderNumber, int NumberOfUnits, DateTime itemCycleBeginDate)
        {
            IStoredProcedureRequest oRequest = new StoredProcedureRequest(SP);
            oRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_ProductClassCode", ProductClassCode, ParameterDirection.Input));
            oRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_CycleBeginDate", itemCycleBeginDate, ParameterDirection.Input));
            oRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_MasterCustomerID", MasterCustomerId, ParameterDirection.Input));
            oRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_SubCustomerID", SubCustomerId, ParameterDirection.Input));
            oRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_OriginalOrderNo", OriginalOrderNumber, ParameterDirection.Input));
            oRequest.InvocationParameters.Add(new StoredProcedureParameterItem("@P_NumberOfUnits", NumberOfUnits, ParameterDirection.Input));
            return GetExecuteStoredProcedure(oRequest);
        }
        #endregion

        #region IsDomesticCustomer
        /// <summary>
        /// Same two-step ship-to lookup as the overload that takes a loaded customer, but it loads
        /// the customer first; an unknown customer gives an empty string.
        /// </summary>
        public static string GetShippingCountryCode(string MasterCustomerId, int SubCustomerId)
        {
            long customeraddressid = 0;
            string shippingCountryCode = string.Empty;

            ICustomers oCustomers = GetCustomer(MasterCustomerId, SubCustomerId);

            if (oCustomers != null && oCustomers.Count > 0)
            {
                if (oCustomers[0].AddressDetails != null && oCustomers[0].AddressDetails.Count > 0)
                {
                    foreach (ICustomerAddressDetail addressdetail in oCustomers[0].AddressDetails)
                    {
                        if (addressdetail.ShipToFlag)
                        {
                            customeraddressid = addressdetail.CustomerAddressId;
                            break;
                        }
                    }
                }

                if (oCustomers[0].Addresses != null && oCustomers[0].Addresses.Count > 0)
                {
                    foreach (ICustomerAddress address in oCustomers[0].Addresses)
                    {
                        if (address.CustomerAddressId == customeraddressid)
                        {
                            shippingCountryCode = address.CountryCodeString;
                            break;
                        }
                    }
                }
            }

            return shippingCountryCode;
        }

        /// <summary>
        /// Returns the domestic ship countries set up for this organisation and unit, or null when
        /// none are configured.
        /// </summary>
        public static IOrderDomesticShipCountries GetLoggedInCustomerDomesticCountries()
        {
            IOrderDomesticShipCountries oDomesticCountries = (IOrderDomesticShipCountries)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderDomesticShipCountries");
            oDomesticCountries.Filter.Add("OrgId", OrgId);
            oDomesticCountries.Filter.Add("OrgUnitId", OrgUnitId);
            oDomesticCountries.Fill();

            if (oDomesticCountries != null && oDomesticCountries.Count > 0)
            {
                return oDomesticCountries;
            }

            return null;

        }

        /// <summary>
        /// Compares the given country code with each domestic country, ignoring case. No configured
        /// countries means every customer counts as foreign. An empty code matches only a country
        /// whose code is also empty.
        /// </summary>
        public static bool IsLoggedInCustomerDomestic(string ShippingCountryCode)
        {
            IOrderDomesticShipCountries oDomesticCountries = GetLoggedInCustomerDomesticCountries();
            if (oDomesticCountries != null && oDomesticCountries.Count > 0)
            {
                foreach (IOrderDomesticShipCountry country in oDomesticCountries)
                {
                    if (string.Equals(country.CountryCode.ToUpper(), ShippingCountryCode.ToUpper()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
        /// <summary>
        /// Combines the DataSet from the pricing flows into listing objects: table 0 holds products
        /// and table 1 holds rate rows, joined on PRODUCT_ID. A product appears only if at least
        /// one rate row survives the country filter. An empty list becomes a failure response
        /// instead of success with no data.
        /// </summary>
        private static Response BuildProducts(string MasterCustomerId, int SubCustomerId, DataSet oProducts)
        {
            List<ProductListingInfo> oProductList = new List<ProductListingInfo>();
            if (oProducts != null && oProducts.Tables != null && oProducts.Tables.Count > 0 && oProducts.Tables[0] != null && oProducts.Tables[0].Rows != null && oProducts.Tables[0].Rows.Count > 0)
            {
                // The customer is loaded and the domestic check runs once per call, before the row
                // loop, and only when there are products to list.
                bool domesticCustomer = IsLoggedInCustomerDomestic(GetShippingCountryCode(MasterCustomerId, SubCustomerId));
                foreach (System.Data.DataRow dr in oProducts.Tables[0].Rows)
                {
                    long ProductId = Convert.ToInt32(dr["PRODUCT_ID"]);
                    string ShortName = Convert.ToString(dr["SHORT_NAME"]);
                    string LongName = Convert.ToString(dr["LONG_NAME"]);
                    // The 15- and 18-month variants are shown under their base name by cutting at
                    // the last " - ", so "Name - 18 Month" becomes "Name".
                    if (ShortName.Contains(" - 15 Month") || ShortName.Contains(" - 18 Month"))
                    {
                        ShortName = ShortName.Remove(ShortName.LastIndexOf(" - "));
                    }
                    if (LongName.Contains(" - 15 Month") || LongName.Contains(" - 18 Month"))
                    {
                        LongName = LongName.Remove(LongName.LastIndexOf(" - "));
                    }
                    List<ProductListingPriceInfo> oRatecode = null;

                    if (oProducts != null && oProducts.Tables != null && oProducts.Tables.Count > 1 && oProducts.Tables[1] != null && oProducts.Tables[1].Rows != null && oProducts.Tables[1].Rows.Count > 0)
                    {
                        if (oProducts.Tables[1].Rows.Count > 0)
                        {
                            oRatecode = new List<ProductListingPriceInfo>();
                            // Table 1 is scanned in full for each product row, so rate rows need
                            // no particular order.
                            foreach (System.Data.DataRow drr in oProducts.Tables[1].Rows)
                            {
                                long rateProductId = Convert.ToInt32(drr["PRODUCT_ID"]);
                                if (rateProductId == ProductId)
                                {
                                    string FormattedPrice = string.Empty;
                                    string FormattedRateCodePrice = string.Empty;
                                    FormattedPrice = Convert.ToString(drr["FormattedPrice"]);
                                    string rateStructure = Convert.ToString(drr["RATE_STRUCTURE"]);
                                    // The rate structure is added after a pipe, so a rate row's
                                    // formatted price "X" under MEMBER becomes "X|MEMBER".
                                    FormattedRateCodePrice = Convert.ToString(drr["FormattedRateCodePrice"]) + "|" + rateStructure;
                                    string RATE_CODE = Convert.ToString(drr["RATE_CODE"]);

                                    if (domesticCustomer)
                                    {
                                        // The fourth character of the rate code marks its market.
                                        // Domestic customers skip codes with "F" there, and other
                                        // customers skip codes with "D". RATE_CODE must be at
                                        // least four characters long, or Substring throws.
                                        if ((RATE_CODE.Substring(3, 1)) == "F")
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if ((RATE_CODE.Substring(3, 1)) == "D")
                                        {
                                            continue;
                                        }
                                    }

                                    oRatecode.Add(new ProductListingPriceInfo()
                                    {
                                        FormattedPrice = FormattedPrice,
                                        FormattedRateCodePrice = FormattedRateCodePrice
                                    });
                                }

                            }
                        }
                    }
                    if (oRatecode != null && oRatecode.Count > 0)
                    {
                        oProductList.Add(new ProductListingInfo()
                        {
                            ProductId = ProductId,
                            ShortName = ShortName,
                            Description = LongName,
                            prices = oRatecode

                        });
                    }
                }
            }

            if (oProductList != null && oProductList.Count > 0)
            {
                return new Response() { Success = true, Data = oProductList };
            }
            return new Response() { Success = false, ErrorMessage = "No qualifying products" };
        }
        #region Donations
        /// <summary>
        /// Lists every web product view in the "FND" subsystem as a listing with no prices, sorted
        /// by short name, and returns a failure when there are none.
        /// </summary>
        public static Response GetDonations()
        {
            List<ProductListingInfo> oDonations = new List<ProductListingInfo>();
            ITmarWebProductViewList oDonationList = (ITmarWebProductViewList)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.WebInfo, "TmarWebProductViewList");
            oDonationList.Filter.Add("SubSystem", QueryOperatorEnum.In, "FND");
            oDonationList.Fill();
            foreach (TIMSS.API.WebInfo.ITmarWebProductView oItem in oDonationList)
            {
                // inSalesPeriod is always true here, so no asterisk is ever appended to the names
                // below.
                bool inSalesPeriod = true;
                oDonations.Add(new ProductListingInfo()
                {
                    ProductId = oItem.ProductId,
                    ShortName = oItem.ShortName + ((!inSalesPeriod) ? "*" : ""),
                    Description = oItem.LongName + ((!inSalesPeriod) ? "*" : "")
                });
            }
            // CompareTo uses the current culture's ordering, and the sort runs after all items are
            // added, so the returned order is by name, not by fill order.
            oDonations.Sort((x, y) => x.ShortName.CompareTo(y.ShortName));

            Response response;
            if (oDonations != null && oDonations.Count > 0)
            {
                response = new Response() { Success = true, Data = oDonations };
            }
            else
                response = new Response() { Success = false, ErrorMessage = "No qualifying products" };
            return response;
        }
        #endregion

        #region Upgrade Blackout Period
        /// <summary>
        /// True from June 1 through August 31 of the current year, inclusive, comparing dates only.
        /// </summary>
        private static bool InJoinFlowBlackoutPeriodFor12MonthMemberships()
        {
            return (System.DateTime.Now.Date >= new System.DateTime(System.DateTime.Now.Year, 6, 1) &&
              System.DateTime.Now.Date <= new System.DateTime(System.DateTime.Now.Year, 8, 31));
        }
        /// <summary>
        /// A fixed table of allowed moves from a current membership product ID to a target product
        /// ID. Ten current IDs share the same six-ID target list, three allow only one target, six
        /// allow a four-ID list, and one may only move to itself. Any ID pair not listed is
        /// refused.
        /// </summary>
        private static bool IsUpgradeValid(long CurrentMembershipID, long ProductId)
        {
            if (CurrentMembershipID == 1444 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1447 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1448 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1449 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1450 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1451 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1456 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1459 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1460 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1455 && new long[] { 1455, 1417, 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1404 && new long[] { 1439 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1432 && new long[] { 1439 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1435 && new long[] { 1439 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1413 && new long[] { 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1417 && new long[] { 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1420 && new long[] { 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1423 && new long[] { 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1426 && new long[] { 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1429 && new long[] { 1439, 1404, 1432, 1435 }.Contains(ProductId)) return true;
            else if (CurrentMembershipID == 1439 && new long[] { 1439 }.Contains(ProductId)) return true;
            else return false;
        }

        /// <summary>
        /// Returns the product code for the ID, or an empty string when no product is found.
        /// </summary>
        public static string GetProductCode(long ProductId)
        {
            IProducts oProducts = (IProducts)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, NamespaceEnum.ProductInfo, "Products");
            oProducts.Filter.Add("ProductId", ProductId.ToString());
            oProducts.Fill();
            if (oProducts != null && oProducts.Count > 0 && oProducts[0] != null)
            {
                return oProducts[0].ProductCode;
            }
            return "";
        }
        #endregion
    }
}
