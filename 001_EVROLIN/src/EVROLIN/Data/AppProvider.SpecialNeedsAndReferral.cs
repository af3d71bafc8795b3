/*
 * Reads and writes special-needs entries, application question answers and referral relationships
 * through TIMSS API collections, and applies a promo code to the order held in the HTTP session.
 * Most methods get a collection from TIMSS.Global.GetCollection with AppProvider.OrgId and
 * AppProvider.OrgUnitId, add filters, call Fill, then change, add or remove items and call Save.
 * The outcome becomes a MessageResult or Response, carrying either success or the joined
 * validation messages or exception text. Question answers are first written with the order number
 * the caller supplies; the APIUpdateCustomerSpecialNeedForOrder overloads later stamp those that
 * still have an empty ORDER_NO. Errors are recorded by constructing a LogWriter, mostly at Debug
 * level, and the methods without a try block let exceptions reach their caller.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Shopping.Data;
using Shopping.Data.DataObjects;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Get info about Customer Special Needs from Personify system
        /// </summary>
        /// <param name="mcid">Master Customer Id</param>
        /// <param name="scid">Customer Sub Id</param>
        /// <param name="NeedTypeCode">Needs code for filter the results from the web service</param>
        public static List<SpecialNeedsParameters> APIGetCustomerSpecialNeeds_Old(string mcid, int? scid, string NeedTypeCode)
        {
            // The try block covers retrieval, filtering, Fill and copying, so any exception along
            // the way is logged and the method falls through to the same null return that an empty
            // result gives.
            try
            {
                // GetCollection returns a general collection object that is cast to
                // ICustomerSpecialNeeds; a failed cast throws and is handled by the catch below.
                TIMSS.API.CustomerInfo.ICustomerSpecialNeeds oCustomerSpecNeedsCollection =
                (TIMSS.API.CustomerInfo.ICustomerSpecialNeeds)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Customers, "CustomerSpecialNeeds");

                // The filters are added before Fill, so the query that Fill runs is restricted by
                // customer id, sub id and need type code.
                oCustomerSpecNeedsCollection.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, mcid);
                // For a null scid, Nullable<int>.ToString() yields an empty string, so the sub id
                // filter compares against "" rather than throwing.
                oCustomerSpecNeedsCollection.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, scid.ToString());
                oCustomerSpecNeedsCollection.Filter.Add("NeedTypeCode", TIMSS.Enumerations.QueryOperatorEnum.Equals, NeedTypeCode);

                // Fill runs the query against the filters added above; the collection is empty
                // until this call.
                oCustomerSpecNeedsCollection.Fill();

                // When Fill returns no rows the block is skipped and the method returns null, the
                // same value used after an exception.
                if (oCustomerSpecNeedsCollection != null && oCustomerSpecNeedsCollection.Count > 0)
                {
                    List<SpecialNeedsParameters> list = new List<SpecialNeedsParameters>();
                    // The index runs from 0 to Count - 1, so each filled record is copied once and
                    // the list keeps the order Fill produced.
                    for (int i = 0; i <= oCustomerSpecNeedsCollection.Count - 1; i++)
                    {
                        // Each record becomes a detached SpecialNeedsParameters carrying the ids,
                        // the two code strings, the subsystem and the comments, so callers never
                        // hold the TIMSS objects themselves.
                        list.Add(new SpecialNeedsParameters()
                        {
                            MasterCustomerIdString = oCustomerSpecNeedsCollection[i].MasterCustomerId,
                            SubCustomerId = oCustomerSpecNeedsCollection[i].SubCustomerId,
                            NeedTypeCodeString = oCustomerSpecNeedsCollection[i].NeedTypeCodeString,
                            NeedCodeString = oCustomerSpecNeedsCollection[i].NeedCodeString,
                            Subsystem = oCustomerSpecNeedsCollection[i].Subsystem,
                            Comments = oCustomerSpecNeedsCollection[i].Comments
                        });
                    }

                    return list;
                }
            }
            catch (Exception ex)
            {
                // The LogWriter is constructed only for its side effect of writing the exception
                // message at Debug level; the instance is not kept.
                new LogWriter(LogWriter.Level.Debug, "APIGetCustomerSpecialNeeds result:\n" + ex.Message);
            }

            return null;
        }

		/// <summary>
        /// Create new app question answers
        /// </summary>
        /// <param name="oParams">All necessary parameters</param>
        public static MessageResult APICreateCustomerSpecialNeeds(List<SpecialNeedsParameters> oParams)
        {
            // Each entry in the list becomes a new question answer in the Orders namespace, and
            // the whole batch is saved with a single Save call.
            try
            {
                TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswersCollection =
                (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Orders, "ApplicationQuestionAnswers");

                // A null or empty list skips all work and ends in the generic failure result at
                // the bottom of the method.
                if (oParams != null && oParams.Count > 0)
                {
                    TIMSS.API.ApplicationInfo.IApplicationQuestionAnswer oAppQuestionAnswerItem;
                    foreach (SpecialNeedsParameters oItem in oParams)
                    {
                        // CreateNew only builds an item; it joins the collection, and therefore
                        // the Save below, only when Add is called after the fields are filled.
                        oAppQuestionAnswerItem = oAppQuestionAnswersCollection.CreateNew();
                        oAppQuestionAnswerItem.MasterCustomerId = oItem.MasterCustomerIdString;
                        oAppQuestionAnswerItem.SubCustomerId = oItem.SubCustomerId;
                        oAppQuestionAnswerItem.ApplicationQuestionId = oItem.QuestionId;
                        oAppQuestionAnswerItem.QuestionText = oItem.QuestionText;
                        // DisplayOrder from the caller becomes the answer's response sequence.
                        oAppQuestionAnswerItem.QuestionResponseSeq = oItem.DisplayOrder;
                        oAppQuestionAnswerItem.AnswerDate = DateTime.Now;
                        // The need code goes into AnswerSubcode and the need type code into
                        // AnswerText; APIRemoveCustomerSpecialNeeds later matches answers on
                        // AnswerSubcode against the need code string.
                        oAppQuestionAnswerItem.AnswerSubcode = oItem.NeedCodeString;
                        oAppQuestionAnswerItem.AnswerText = oItem.NeedTypeCodeString;
                        oAppQuestionAnswerItem.CustomerResponseDate = DateTime.Now;
                        // The order number is taken as given; answers whose ORDER_NO is still
                        // empty are the ones the APIUpdateCustomerSpecialNeedForOrder overloads
                        // stamp later.
                        oAppQuestionAnswerItem.OrderNumber = oItem.OrderNo;
                        oAppQuestionAnswerItem.ProductId = oItem.ProductId;

                        // The result of Validate is not inspected here; any issues are read from
                        // the collection's ValidationIssues after Save fails.
                        oAppQuestionAnswerItem.Validate();

                        oAppQuestionAnswersCollection.Add(oAppQuestionAnswerItem);
                    }

                    // All new items are saved in one call, and Count > 0 keeps Save from running
                    // on an empty collection.
                    if (oAppQuestionAnswersCollection.Count > 0 && oAppQuestionAnswersCollection.Save())
                    {
                        return new MessageResult() { Status = true };
                    }
                    else
                    {
                        // Validation messages are concatenated, each followed by
                        // Environment.NewLine; two issues "A" and "B" give "A" + newline + "B" +
                        // newline.
                        string strMsg = string.Empty;

                        for (int j = 0; j <= oAppQuestionAnswersCollection.ValidationIssues.Count - 1; j++)
                        {
                            strMsg += oAppQuestionAnswersCollection.ValidationIssues[j].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APICreateCustomerSpecialNeeds result:\n" + strMsg);

                        // The same joined text that was logged is returned as ErrorMessage so the
                        // caller can show it.
                        return new MessageResult() { Status = false, ErrorMessage = strMsg };
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APICreateCustomerSpecialNeeds result:\n" + ex.Message);

                // An exception anywhere in the batch turns into a failed result carrying only the
                // exception message.
                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            // This point is reached only when oParams is null or empty, since every other path
            // returns inside the try or the catch.
            new LogWriter(LogWriter.Level.Debug, "APICreateCustomerSpecialNeeds End");

            return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
        }

        /// <summary>
        /// Create new customer special needs
        /// </summary>
        /// <param name="oParams">All necessary parameters</param>
        public static MessageResult APICreateCustomerSpecialNeeds_Old(List<SpecialNeedsParameters> oParams)
        {
            // Each entry becomes a new CustomerSpecialNeed in the Customers namespace, and all of
            // them are saved together at the end.
            try
            {
                TIMSS.API.CustomerInfo.ICustomerSpecialNeeds oCustomerSpecNeedsCollection =
                (TIMSS.API.CustomerInfo.ICustomerSpecialNeeds)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Customers, "CustomerSpecialNeeds");

                // A null or empty list falls through to the generic failure result at the end of
                // the method.
                if (oParams != null && oParams.Count > 0)
                {
					string strDescription;
                    TIMSS.API.CustomerInfo.ICustomerSpecialNeed oCustSpecNeedItem;
                    foreach (SpecialNeedsParameters oItem in oParams)
                    {
                        // The description is fetched from HelperFunctions.GetDescrOfAppSubCodes
                        // with "CUS", "SPECIAL_NEEDS" and the item's two code strings, once per
                        // item.
                        strDescription = HelperFunctions.GetDescrOfAppSubCodes("CUS","SPECIAL_NEEDS", oItem.NeedTypeCodeString, oItem.NeedCodeString);

                        oCustSpecNeedItem = oCustomerSpecNeedsCollection.CreateNew();
                        oCustSpecNeedItem.MasterCustomerId = oItem.MasterCustomerIdString;
                        oCustSpecNeedItem.SubCustomerId = oItem.SubCustomerId;
                        oCustSpecNeedItem.Subsystem = oItem.Subsystem;
                        // The code fields are set by looking up the item's string in the field's
                        // own List and converting the entry with ToCodeObject, instead of
                        // assigning the string directly.
                        oCustSpecNeedItem.NeedTypeCode = oCustSpecNeedItem.NeedTypeCode.List[oItem.NeedTypeCodeString].ToCodeObject();
                        oCustSpecNeedItem.NeedCode = oCustSpecNeedItem.NeedCode.List[oItem.NeedCodeString].ToCodeObject();
                        oCustSpecNeedItem.Description = strDescription;
                        oCustSpecNeedItem.Comments = oItem.Comments;

                        // Only items passed to Add are part of the Save below.
                        oCustomerSpecNeedsCollection.Add(oCustSpecNeedItem);
                    }

                    // Save persists every added item in one call; when it fails, its
                    // ValidationIssues supply the error text.
                    if (oCustomerSpecNeedsCollection.Count > 0 && oCustomerSpecNeedsCollection.Save())
                    {
                        return new MessageResult() { Status = true };
                    }
                    else
                    {
                        string strMsg = string.Empty;

                        // Messages are joined with Environment.NewLine, the same way as in
                        // APICreateCustomerSpecialNeeds.
                        for (int j = 0; j <= oCustomerSpecNeedsCollection.ValidationIssues.Count - 1; j++)
                        {
                            strMsg += oCustomerSpecNeedsCollection.ValidationIssues[j].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APICreateCustomerSpecialNeeds result:\n" + strMsg);

                        return new MessageResult() { Status = false, ErrorMessage = strMsg };
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APICreateCustomerSpecialNeeds result:\n" + ex.Message);

                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            new LogWriter(LogWriter.Level.Debug, "APICreateCustomerSpecialNeeds End");

            return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
        }

		/// <summary>
        /// Update app question answers with new order number with orderline number
        /// </summary>
        /// <param name="MasterCustomerId">Master Customer ID of current shopper</param>
        /// <param name="SubCustomerId">Sub Customer ID of current shopper</param>
        /// <param name="orderNo">New order number</param>
		/// <param name="orderlineNo">New order line number</param>
		/// <param name="ProductId">Product Id</param>
        public static MessageResult APIUpdateCustomerSpecialNeedForOrder(string MasterCustomerId, string SubCustomerId, string orderNo, decimal orderlineNo, string ProductId)
        {
			// There is no try block here, so an exception from GetCollection, Fill or Save
			// propagates to the caller instead of becoming a failed result.
			TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswers =
            (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)
            TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Orders, "ApplicationQuestionAnswers");

            oAppQuestionAnswers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
			oAppQuestionAnswers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId);
			// IsEmpty on ORDER_NO selects only answers that have not yet been given an order
			// number, so once an answer is stamped and saved it no longer matches a later call.
			oAppQuestionAnswers.Filter.Add("ORDER_NO", TIMSS.Enumerations.QueryOperatorEnum.IsEmpty, null);
			// The product filter limits stamping to answers for this one product, so answers for
			// other products in the same cart keep an empty order number.
			oAppQuestionAnswers.Filter.Add("ProductId", TIMSS.Enumerations.QueryOperatorEnum.Equals, ProductId);

            // Fill loads the matching answers; the loop below visits each of them.
            oAppQuestionAnswers.Fill();

            // i keeps pace with the enumeration and is used as the index into the collection.
            int i = 0;

            foreach (object o in oAppQuestionAnswers)
            {
                // The collection is indexed by the running counter i, so each pass of the
                // enumeration stamps the next filled answer in order; Save() runs inside the loop
                // after every assignment, so each pass persists all changes made so far.
                oAppQuestionAnswers[i].OrderNumber = orderNo;
				oAppQuestionAnswers[i].OrderLineNumber = orderlineNo;
                i += 1;

                // A rejected save is reported; when no answers matched, the method still reports
                // success.
                if (oAppQuestionAnswers.Count > 0 && oAppQuestionAnswers.Save())
				{
				}
                else
                    return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
            }

            // Reached after every matching answer has been stamped and saved.
            return new MessageResult() { Status = true };
        }

		/// <summary>
        /// Update app question answers with new order number without orderline number
        /// </summary>
        /// <param name="MasterCustomerId">Master Customer ID of current shopper</param>
        /// <param name="SubCustomerId">Sub Customer ID of current shopper</param>
        /// <param name="orderNo">New order number</param>
        public static MessageResult APIUpdateCustomerSpecialNeedForOrder(string MasterCustomerId, string SubCustomerId, string orderNo)
        {
            // Stamps every answer of the customer that has no order number yet, whatever its
            // product, and gives each the fixed order line number 1. There is no try block, so
            // exceptions reach the caller.
            TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswers =
            (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)
            TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Orders, "ApplicationQuestionAnswers");

            oAppQuestionAnswers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerId);
            oAppQuestionAnswers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, SubCustomerId);
            // As in the other overload, only answers with an empty ORDER_NO are selected, so
            // answers already tied to an order are not touched.
            oAppQuestionAnswers.Filter.Add("ORDER_NO", TIMSS.Enumerations.QueryOperatorEnum.IsEmpty, null);

            oAppQuestionAnswers.Fill();

            int i = 0;

            // Inside the loop Count is at least 1, so the outcome of each pass depends only on
            // Save; the first failed Save ends the method with a failure.
            foreach (object o in oAppQuestionAnswers)
            {
                oAppQuestionAnswers[i].OrderNumber = orderNo;
                // Every stamped answer gets line number 1 here, unlike the other overload, which
                // takes the line number as a parameter.
                oAppQuestionAnswers[i].OrderLineNumber = 1;
                i += 1;

                if (oAppQuestionAnswers.Count > 0 && oAppQuestionAnswers.Save())
                {
                }
                else
                    return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
            }

            // Returned after every pass has saved, and also when Fill found no unstamped answers.
            return new MessageResult() { Status = true };
        }

		/// <summary>
        /// Update or create app question answer
        /// </summary>
        /// <param name="oParam">All necessary parameters</param>
        public static MessageResult APIUpdateCustomerSpecialNeeds(SpecialNeedsParameters oParam)
        {
            // Updates the first answer that matches the customer, sub id, question id and product
            // id, or creates one when none matches, then saves.
            try
            {
                TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswers =
                (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Orders, "ApplicationQuestionAnswers");

                if (oParam != null)
                {
                    // Clear and ClearAll both run before any filter is added, so the filters and
                    // the Fill below start from an emptied collection.
                    oAppQuestionAnswers.Clear();
                    oAppQuestionAnswers.ClearAll();

                    oAppQuestionAnswers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.MasterCustomerIdString);
                    oAppQuestionAnswers.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.SubCustomerId.ToString());
                    // QuestionId and ProductId are converted with ToString so they can be passed
                    // as filter values.
                    oAppQuestionAnswers.Filter.Add("ApplicationQuestionId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.QuestionId.ToString());
					oAppQuestionAnswers.Filter.Add("ProductId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.ProductId.ToString());

                    oAppQuestionAnswers.Fill();

                    TIMSS.API.ApplicationInfo.IApplicationQuestionAnswer oAppQuestionAnswersItem;

                    // Only the first matching answer is updated; any further matches are left as
                    // they are.
                    if (oAppQuestionAnswers != null && oAppQuestionAnswers.Count > 0 && oAppQuestionAnswers[0] != null)
                    {
                        oAppQuestionAnswers[0].MasterCustomerId = oParam.MasterCustomerIdString;
                        oAppQuestionAnswers[0].SubCustomerId = oParam.SubCustomerId;
                        oAppQuestionAnswers[0].ApplicationQuestionId = oParam.QuestionId;
                        oAppQuestionAnswers[0].ApplicationQuestionCode = oParam.QuestionCode;
                        oAppQuestionAnswers[0].QuestionText = oParam.QuestionText;
                        oAppQuestionAnswers[0].QuestionResponseSeq = oParam.DisplayOrder;
                        oAppQuestionAnswers[0].AnswerDate = DateTime.Now;
                        // AnswerSubcode prefers AnswerCode and falls back to AnswerText; with
                        // AnswerCode empty and AnswerText "Yes", both stored fields become "Yes".
                        oAppQuestionAnswers[0].AnswerSubcode = !string.IsNullOrEmpty(oParam.AnswerCode) ? oParam.AnswerCode : oParam.AnswerText;
                        // AnswerText prefers the text and falls back to the code; with AnswerCode
                        // "Y" and AnswerText null, both stored fields become "Y".
                        oAppQuestionAnswers[0].AnswerText = !string.IsNullOrEmpty(oParam.AnswerText) ? oParam.AnswerText : oParam.AnswerCode;
                        oAppQuestionAnswers[0].CustomerResponseDate = DateTime.Now;
                        // The stored order number is replaced by the caller's value, including on
                        // an answer that already had one.
                        oAppQuestionAnswers[0].OrderNumber = oParam.OrderNo;
                        oAppQuestionAnswers[0].ProductId = oParam.ProductId;
						// An updated answer gets order line number 1; the new answer created in
						// the else branch does not set OrderLineNumber.
						oAppQuestionAnswers[0].OrderLineNumber = 1;
                    }
                    else
                    {
                        // A new answer is created only when Fill found no match for the four
                        // filter values.
                        oAppQuestionAnswersItem = oAppQuestionAnswers.CreateNew();
                        oAppQuestionAnswersItem.MasterCustomerId = oParam.MasterCustomerIdString;
                        oAppQuestionAnswersItem.SubCustomerId = oParam.SubCustomerId;
                        oAppQuestionAnswersItem.ApplicationQuestionId = oParam.QuestionId;
                        oAppQuestionAnswersItem.ApplicationQuestionCode = oParam.QuestionCode;
                        oAppQuestionAnswersItem.QuestionText = oParam.QuestionText;
                        oAppQuestionAnswersItem.QuestionResponseSeq = oParam.DisplayOrder;
                        oAppQuestionAnswersItem.AnswerDate = DateTime.Now;
                        oAppQuestionAnswersItem.AnswerSubcode = !string.IsNullOrEmpty(oParam.AnswerCode) ? oParam.AnswerCode : oParam.AnswerText;
                        oAppQuestionAnswersItem.AnswerText = !string.IsNullOrEmpty(oParam.AnswerText) ? oParam.AnswerText : oParam.AnswerCode;
                        oAppQuestionAnswersItem.CustomerResponseDate = DateTime.Now;
                        oAppQuestionAnswersItem.OrderNumber = oParam.OrderNo;
                        oAppQuestionAnswersItem.ProductId = oParam.ProductId;

                        // The new answer joins the collection so that the single Save below writes
                        // it.
                        oAppQuestionAnswers.Add(oAppQuestionAnswersItem);
                    }

                    // After the if/else the collection holds at least one item, so Save decides
                    // the outcome.
                    if (oAppQuestionAnswers.Count > 0 && oAppQuestionAnswers.Save())
                    {
                        return new MessageResult() { Status = true };
                    }
                    else
                    {
                        string strMsg = string.Empty;

                        // Validation messages are joined with Environment.NewLine and then logged
                        // and returned.
                        for (int j = 0; j <= oAppQuestionAnswers.ValidationIssues.Count - 1; j++)
                        {
                            strMsg += oAppQuestionAnswers.ValidationIssues[j].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIUpdateCustomerSpecialNeeds result:\n" + strMsg);

                        return new MessageResult() { Status = false, ErrorMessage = strMsg };
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIUpdateCustomerSpecialNeeds result:\n" + ex.Message);

                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            // Reached only when oParam is null.
            new LogWriter(LogWriter.Level.Debug, "APIUpdateCustomerSpecialNeeds End");

            return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
        }

		/// <summary>
        /// Update or create customer special need
        /// </summary>
        /// <param name="oParam">All necessary parameters</param>
        public static MessageResult APIUpdateCustomerSpecialNeeds_Old(SpecialNeedsParameters oParam)
        {
            // Updates the first special-need record that matches the customer, sub id, need type
            // code and need code, or creates one, recomputing the description in both cases.
            try
            {
                TIMSS.API.CustomerInfo.ICustomerSpecialNeeds oCustomerSpecNeedCollection =
                (TIMSS.API.CustomerInfo.ICustomerSpecialNeeds)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Customers, "CustomerSpecialNeeds");

                if (oParam != null)
                {
                    // Clear and ClearAll run before the filters are added, the same order used in
                    // APIUpdateCustomerSpecialNeeds.
                    oCustomerSpecNeedCollection.Clear();
                    oCustomerSpecNeedCollection.ClearAll();

                    oCustomerSpecNeedCollection.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.MasterCustomerIdString);
                    oCustomerSpecNeedCollection.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.SubCustomerId.ToString());
                    // Calling ToString on a null NeedTypeCodeString or NeedCodeString throws a
                    // NullReferenceException, which the catch turns into a failed result.
                    oCustomerSpecNeedCollection.Filter.Add("NeedTypeCode", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.NeedTypeCodeString.ToString());
                    oCustomerSpecNeedCollection.Filter.Add("NeedCode", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.NeedCodeString.ToString());

                    // Fill loads the records matching all four filter values.
                    oCustomerSpecNeedCollection.Fill();

                    string strDescription;
                    TIMSS.API.CustomerInfo.ICustomerSpecialNeed oCustSpecNeedItem;
                    if (oCustomerSpecNeedCollection != null && oCustomerSpecNeedCollection.Count > 0 && oCustomerSpecNeedCollection[0] != null)
                    {
						// The description is looked up again from the current codes, so an updated
						// record gets the text for its current need type and code.
						strDescription = HelperFunctions.GetDescrOfAppSubCodes("CUS","SPECIAL_NEEDS", oParam.NeedTypeCodeString, oParam.NeedCodeString);
                        oCustomerSpecNeedCollection[0].MasterCustomerId = oParam.MasterCustomerIdString;
                        oCustomerSpecNeedCollection[0].SubCustomerId = oParam.SubCustomerId;
                        oCustomerSpecNeedCollection[0].Subsystem = oParam.Subsystem;
                        // The existing record is updated through the string code properties, while
                        // a new record below sets its codes through List lookups and ToCodeObject.
                        oCustomerSpecNeedCollection[0].NeedTypeCodeString = oParam.NeedTypeCodeString;
                        oCustomerSpecNeedCollection[0].NeedCodeString = oParam.NeedCodeString;
                        oCustomerSpecNeedCollection[0].Description = strDescription;
                        oCustomerSpecNeedCollection[0].Comments = oParam.Comments;
                    }
                    else
                    {
						// A new record is created only when no existing record matched the four
						// filter values.
						strDescription = HelperFunctions.GetDescrOfAppSubCodes("CUS","SPECIAL_NEEDS", oParam.NeedTypeCodeString, oParam.NeedCodeString);

                        oCustSpecNeedItem = oCustomerSpecNeedCollection.CreateNew();
                        oCustSpecNeedItem.MasterCustomerId = oParam.MasterCustomerIdString;
                        oCustSpecNeedItem.SubCustomerId = oParam.SubCustomerId;
                        oCustSpecNeedItem.Subsystem = oParam.Subsystem;
                        oCustSpecNeedItem.NeedTypeCode = oCustSpecNeedItem.NeedTypeCode.List[oParam.NeedTypeCodeString].ToCodeObject();
                        oCustSpecNeedItem.NeedCode = oCustSpecNeedItem.NeedCode.List[oParam.NeedCodeString].ToCodeObject();
                        oCustSpecNeedItem.Description = strDescription;
                        oCustSpecNeedItem.Comments = oParam.Comments;

                        // Add makes the new record part of the Save below.
                        oCustomerSpecNeedCollection.Add(oCustSpecNeedItem);
                    }

                    // One Save writes either the updated record or the new one.
                    if (oCustomerSpecNeedCollection.Count > 0 && oCustomerSpecNeedCollection.Save())
                    {
                        return new MessageResult() { Status = true };
                    }
                    else
                    {
                        string strMsg = string.Empty;

                        for (int j = 0; j <= oCustomerSpecNeedCollection.ValidationIssues.Count - 1; j++)
                        {
                            strMsg += oCustomerSpecNeedCollection.ValidationIssues[j].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIUpdateCustomerSpecialNeeds result:\n" + strMsg);

                        return new MessageResult() { Status = false, ErrorMessage = strMsg };
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIUpdateCustomerSpecialNeeds result:\n" + ex.Message);

                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            new LogWriter(LogWriter.Level.Debug, "APIUpdateCustomerSpecialNeeds End");

            return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
        }

	    /// <summary>
        /// Chech and get referral data for shopper
        /// </summary>
        /// <param name="MasterCustomerId">Master Customer ID of current shopper</param>
        /// <param name="SubCustomerId">Sub Customer ID of current shopper</param>
        /// <returns>Referral data</returns>
        public static Referral GetReferral(string MasterCustomerId, int SubCustomerId)
        {
            // Returns the name and email of the customer's first relationship with type "MGAM",
            // code "MNOMINEE1" and reciprocal "MNOMINATOR", or null when none exists. There is no
            // try block, so exceptions reach the caller.
            TIMSS.API.CustomerInfo.ICustomerRelationships oCustomerRelationships =
            (TIMSS.API.CustomerInfo.ICustomerRelationships)
            TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Customers, "CustomerRelationships");

            // This filter list matches the one in CreateReferral, so a record saved there is the
            // one returned here.
            oCustomerRelationships.Filter.Add("MasterCustomerId", MasterCustomerId);
            oCustomerRelationships.Filter.Add("SubcustomerId", SubCustomerId.ToString());
            oCustomerRelationships.Filter.Add("RelationshipType", "MGAM");
            oCustomerRelationships.Filter.Add("RelationshipCode", "MNOMINEE1");
            oCustomerRelationships.Filter.Add("ReciprocalCode ", "MNOMINATOR");

            // Fill loads the matching relationships; only the first is read below.
            oCustomerRelationships.Fill();

            if (oCustomerRelationships != null && oCustomerRelationships.Count > 0 && oCustomerRelationships[0] != null)
            {
                // The referral email is read from the relationship's Comments field, which is
                // where CreateReferral stores it; RelatedName holds the name.
                return new Referral
                {
                    name = oCustomerRelationships[0].RelatedName,
                    email = oCustomerRelationships[0].Comments
                };
            }

            // Null means no matching relationship was found.
            return null;
        }

		/// <summary>
        /// Create referral item for shopper
        /// </summary>
        /// <param name="MasterCustomerId">Master Customer ID of current shopper</param>
        /// <param name="SubCustomerId">Sub Customer ID of current shopper</param>
        /// <param name="name">Name of referral</param>
		/// <param name="email">Email of referral</param>
        public static Response CreateReferral(string MasterCustomerId, int SubCustomerId, string name, string email)
        {
            // Keeps at most one referral relationship per customer: an identical one is left
            // alone, a different one is replaced, and a new one is added when none exists.
            try
            {
                // blnFlag becomes true only when a new relationship has been added, and it decides
                // whether Save runs at all.
                bool blnFlag = false;

                TIMSS.API.CustomerInfo.ICustomerRelationships oCustomerRelationships =
                (TIMSS.API.CustomerInfo.ICustomerRelationships)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Customers, "CustomerRelationships");

                // The filters match GetReferral, so both methods work on the same relationship
                // record.
                oCustomerRelationships.Filter.Add("MasterCustomerId", MasterCustomerId);
                oCustomerRelationships.Filter.Add("SubcustomerId", SubCustomerId.ToString());
                oCustomerRelationships.Filter.Add("RelationshipType", "MGAM");
                oCustomerRelationships.Filter.Add("RelationshipCode", "MNOMINEE1");
                oCustomerRelationships.Filter.Add("ReciprocalCode ", "MNOMINATOR");

                oCustomerRelationships.Fill();

                TIMSS.API.CustomerInfo.ICustomerRelationship oReferralItem;
                if (oCustomerRelationships != null && oCustomerRelationships.Count > 0 && oCustomerRelationships[0] != null)
                {
                    oReferralItem = oCustomerRelationships[0];

                    // string.Compare with ignoreCase true treats "ABC" and "abc" as equal, so a
                    // referral differing only in letter case counts as unchanged and nothing is
                    // saved.
                    if (string.Compare(oReferralItem.RelatedName, name, true) == 0 && string.Compare(oReferralItem.Comments, email, true) == 0)
                    {
                        var result = new Response();
                        result.Success = true;

                        return result;
                    }
                    else
                    {
                        // A differing referral is removed only for a replacement, which is saved
                        // together with the removal below, so a rejected replacement or an empty
                        // name or email leaves the stored referral in place.
                        // A replacement is added only when both name and email are given.
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(email))
                        {
                            // The old relationship is removed from the collection and the
                            // replacement is added with AddNew; neither change is persisted until
                            // Save.
                            oCustomerRelationships.RemoveAt(0);
                            oReferralItem = oCustomerRelationships.AddNew();
                            oReferralItem.MasterCustomerId = MasterCustomerId;
                            oReferralItem.SubCustomerId = SubCustomerId;
                            // BeginDate is set to the time of this call, so a replacement starts
                            // on the day it is made.
                            oReferralItem.BeginDate = DateTime.Now;
                            // The type, relationship and reciprocal codes use the same three
                            // constants as the filters above, which keeps the new record findable
                            // by GetReferral and by later calls of this method.
                            oReferralItem.RelationshipType = oReferralItem.RelationshipType.List["MGAM"].ToCodeObject();
                            oReferralItem.RelationshipCode = oReferralItem.RelationshipCode.List["MNOMINEE1"].ToCodeObject();
                            oReferralItem.ReciprocalCode = oReferralItem.ReciprocalCode.List["MNOMINATOR"].ToCodeObject();
                            oReferralItem.RelatedName = name;
                            // The email is stored in Comments, matching where GetReferral reads
                            // it.
                            oReferralItem.Comments = email;

                            blnFlag = true;
                        }
                    }
                }
                else
                {
                    // With no existing referral, a new one is added only when both name and email
                    // are non-empty.
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(email))
                    {
                        oReferralItem = oCustomerRelationships.AddNew();
                        oReferralItem.MasterCustomerId = MasterCustomerId;
                        oReferralItem.SubCustomerId = SubCustomerId;
                        oReferralItem.BeginDate = DateTime.Now;
                        oReferralItem.RelationshipType = oReferralItem.RelationshipType.List["MGAM"].ToCodeObject();
                        oReferralItem.RelationshipCode = oReferralItem.RelationshipCode.List["MNOMINEE1"].ToCodeObject();
                        oReferralItem.ReciprocalCode = oReferralItem.ReciprocalCode.List["MNOMINATOR"].ToCodeObject();
                        oReferralItem.RelatedName = name;
                        oReferralItem.Comments = email;

                        blnFlag = true;
                    }
                }

                // Save runs only when a relationship was added or replaced in this call.
                if (blnFlag)
                {
                    // One Save persists both the removal and the replacement, or the new record
                    // when none existed.
                    if (oCustomerRelationships.Save())
                    {
                        var result = new Response();
                        result.Success = true;

                        return result;
                    }
                    else if (oCustomerRelationships.ValidationIssues != null && oCustomerRelationships.ValidationIssues.Count > 0)
                    {
                        string strTextError = "";
                        foreach (TIMSS.API.Core.Validation.IIssue issue in oCustomerRelationships.ValidationIssues)
                        {
                            strTextError += issue.Message + ";";
                        }

                        var result = new Response();
                        result.Success = false;
                        result.ErrorMessage = strTextError;

                        return result;
                    }
                }
                else
                {
                    // No change to save counts as success, which covers an unchanged referral and
                    // an empty name or email.
                    var result = new Response();
                    result.Success = true;

                    return result;
                }
            }
            catch (Exception ex)
            {
                // This LogWriter overload takes the exception itself rather than a level and a
                // message.
                new LogWriter(ex);

                var result = new Response();
                result.Success = false;
                result.ErrorMessage = ex.Message;

                return result;
            }
            // Reached only when Save returns false without reporting any validation issues.
            return null;
        }

		/// <summary>
        /// Remove all questions and answer for the product(used on dismiss mini-cart)
        /// </summary>
        /// <param name="MasterCustomerID">Master Customer Id</param>
        /// <param name="ProductID">Product Id for which need update question and answer</param>
        /// <returns>Result of updating</returns>
        public static MessageResult APIRemoveAdditionInfoForProduct(string MasterCustomerID, string ProductID)
        {
            // Deletes every question answer of the customer for one product and saves the
            // deletion; there is no try block, so exceptions reach the caller.
            TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswers =
            (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)
            TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Orders, "ApplicationQuestionAnswers");

            oAppQuestionAnswers.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, MasterCustomerID);
            // The filters use the master customer id and product only, so answers under every sub
            // customer id of that customer are matched.
            oAppQuestionAnswers.Filter.Add("product_id", TIMSS.Enumerations.QueryOperatorEnum.Equals, ProductID);

            // Fill loads every matching answer, and all of them are removed below.
            oAppQuestionAnswers.Fill();

            if (oAppQuestionAnswers != null && oAppQuestionAnswers.Count > 0 && oAppQuestionAnswers[0] != null)
            {
                // RemoveAll marks every loaded answer for removal, and the Save below persists the
                // deletions.
                oAppQuestionAnswers.RemoveAll();

                if (oAppQuestionAnswers.Save())
                {
                    return new MessageResult() { Status = true };
                }
            }

            // Null is returned both when nothing matched and when Save fails, so callers get no
            // success result in either case.
            return null;
        }

        /// <summary>
        /// Remove Customer Special Needs
        /// </summary>
        /// <param name="oParam">Necessary parameters for identification and delete</param>
        /// <returns>Result of deleting</returns>
        public static MessageResult APIRemoveCustomerSpecialNeeds(SpecialNeedsParameters oParam)
        {
            // Deletes the question answers that match the customer, sub id, question code and
            // answer subcode, saves, and reports the outcome.
            try
            {
                TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers oAppQuestionAnswerCollection =
                (TIMSS.API.ApplicationInfo.IApplicationQuestionAnswers)
                TIMSS.Global.GetCollection(AppProvider.OrgId, AppProvider.OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Orders, "ApplicationQuestionAnswers");

                if (oParam != null)
                {
                    oAppQuestionAnswerCollection.Filter.Add("MasterCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.MasterCustomerIdString);
                    oAppQuestionAnswerCollection.Filter.Add("SubCustomerId", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.SubCustomerId.ToString());
                    // The question code is matched against NeedTypeCodeString and the answer
                    // subcode against NeedCodeString; APICreateCustomerSpecialNeeds stores the
                    // need code in AnswerSubcode.
                    oAppQuestionAnswerCollection.Filter.Add("ApplicationQuestionCode", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.NeedTypeCodeString);
                    oAppQuestionAnswerCollection.Filter.Add("AnswerSubcode", TIMSS.Enumerations.QueryOperatorEnum.Equals, oParam.NeedCodeString);

                    oAppQuestionAnswerCollection.Fill();
                    // Every matching answer is removed, not only the first.
                    if (oAppQuestionAnswerCollection != null && oAppQuestionAnswerCollection.Count > 0 && oAppQuestionAnswerCollection[0] != null)
                    {
                        oAppQuestionAnswerCollection.RemoveAll();

                        if (oAppQuestionAnswerCollection.Save())
                        {
                            return new MessageResult() { Status = true };
                        }
                        else
                        {
                            string strMsg = string.Empty;

                            // On a failed Save the validation messages are joined with
                            // Environment.NewLine, logged and returned.
                            for (int j = 0; j <= oAppQuestionAnswerCollection.ValidationIssues.Count - 1; j++)
                            {
                                strMsg += oAppQuestionAnswerCollection.ValidationIssues[j].Message + Environment.NewLine;
                            }
                            new LogWriter(LogWriter.Level.Debug, "APIRemoveCustomerSpecialNeeds result:\n" + strMsg);

                            return new MessageResult() { Status = false, ErrorMessage = strMsg };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIRemoveCustomerSpecialNeeds result:\n" + ex.Message);

                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            // Reached when oParam is null or when no answer matched the filters.
            return new MessageResult() { Status = false, ErrorMessage = "Error, please try later" };
        }

		/// <summary>
        /// Apply promo code for goal amount if allowed 
        /// </summary>
        /// <param name="PromoCode">Customer entered promo code</param>
        public static bool APIApplyPromoCode(string PromoCode)
        {
            // Works on the order kept in the HTTP session: the code is tried as a market code
            // first and as a coupon code second, and the order is written back to the session when
            // one of them is accepted.
            try
            {
                // If there is no current HTTP context, the session access below throws a
                // NullReferenceException, which the catch turns into false.
                var context = HttpContext.Current;

                // The as cast gives null when the session holds nothing under "OrderMasters" or
                // holds another type, and the method then returns false.
                TIMSS.API.OrderInfo.IOrderMasters oOrderMasters = context.Session["OrderMasters"] as TIMSS.API.OrderInfo.IOrderMasters;

                if (oOrderMasters != null && oOrderMasters.Count > 0)
                {
                    // Only the first order master in the session collection is changed.
                    TIMSS.API.OrderInfo.IOrderMaster oMasterItem = oOrderMasters[0];
                    // The market code is assigned first and then read back; the code counts as
                    // applied only if the read-back value equals PromoCode, ignoring case, and the
                    // order has details.
                    oMasterItem.MarketCode = PromoCode;

                    if (oMasterItem != null && oMasterItem.Details != null
                                            && oMasterItem.Details.Count > 0
                                            && string.Compare(oMasterItem.MarketCode, PromoCode, true) == 0)
                    {
                        // The same order collection is stored back under the same session key once
                        // the code has been accepted.
                        HttpContext.Current.Session["OrderMasters"] = oOrderMasters;

                        return true;
                    }
                    else
                    {
                        // When the market code check fails, the code is tried as a coupon; the
                        // market code assigned above stays on the order.
                        oMasterItem.CouponCode = PromoCode;

                        // The coupon is accepted under the same rule: read back equal to PromoCode
                        // ignoring case, and at least one detail line on the order.
                        if (oMasterItem != null && oMasterItem.Details != null
                                                && oMasterItem.Details.Count > 0
                                                && string.Compare(oMasterItem.CouponCode, PromoCode, true) == 0)
                        {
                            HttpContext.Current.Session["OrderMasters"] = oOrderMasters;

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new LogWriter(LogWriter.Level.Debug, "APIApplyPromoCode result:\n" + ex.Message);

                // Any exception, including one from the session access or the setters, ends in
                // false after being logged at Debug level.
                return false;
            }

            // False is returned when no order is in the session or when neither the market code
            // nor the coupon check passed.
            return false;
        }
    }
}
