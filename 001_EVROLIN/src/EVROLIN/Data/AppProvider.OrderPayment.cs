/*
 * Finishes the shopping-cart order that earlier steps left in the ASP.NET session under the key
 * "OrderMasters", and answers a few related order queries. The save and pay methods read that
 * session order, which is the state they all share. They either save it with no payment, or build
 * an AR receipt for the still-unsaved order, fill in card or e-check details and authorize the
 * card. They then save the order before the receipt and write the saved order back to the session.
 * The other methods list the USD receipt types of the eCommerce batch, add badges to a line of a
 * saved order, and list the products of a saved order for one ship-to customer. Outcomes come back
 * as a MessageResult holding Status and ErrorMessage, and failures are written to LogWriter at
 * Debug level.
 */
using App.BO;
using System;
using System.Collections.Generic;
using System.Linq;
using TIMSS.API.AccountingInfo;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CachedApplicationData;
using TIMSS.API.Core.Validation;
using TIMSS.API.OrderInfo;
using System.Web;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System.Configuration;
using System.Diagnostics;
using System.Web.Configuration;

namespace EVROLIN.Data
{
    #region CartInfo

    public partial class AppProvider
    {
        #region API CALLS
        /// <summary>
        /// Saves the session order with no payment when its balance is zero or when every line's
        /// product allows bill-me. It returns Status true after a save and a call to
        /// PrepareCartOrderSummary. It returns Status false with either the validation messages or
        /// the exception text. It returns GenericMessage in every other case, for example when the
        /// session holds no order, or when the balance is not zero and some line does not allow
        /// bill-me.
        /// </summary>
        public static MessageResult APISaveOrderIfZeroDollar()
        {
            // The collection fetched here is replaced at once by the session value; if the session
            // holds nothing of type IOrderMasters, oOrder becomes null and the method drops
            // through to GenericMessage.
            IOrderMasters oOrder = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderEntry, "OrderMasters");
            try
            {
                HttpContext oContext = HttpContext.Current;
                oOrder = oContext.Session["OrderMasters"] as IOrderMasters;

                if (oOrder != null && oOrder.Count > 0 && oOrder[0] != null)
                {
                    // Starts as true, so an order with no detail lines counts as allowing bill-me
                    // and is saved even when its balance is not zero.
                    bool allowBillMe = true;

                    if (oOrder[0].Details != null && oOrder[0].Details.Count > 0)
                    {
                        foreach (IOrderDetail orderDetail in oOrder[0].Details)
                        {
                            // A single line whose product web control turns bill-me off is enough
                            // to block bill-me for the whole order; the break stops the scan at
                            // that first line.
                            if (!orderDetail.Product.WebControl.AllowBillMeFlag)
                            {
                                allowBillMe = false;
                                break;
                            }
                        }
                    }
                    if (allowBillMe)
                    {
                        // Lines are flagged as bill-me only when every line allowed it; in a mixed
                        // order the IsBillMe flags are left as they are.
                        if (oOrder[0].Details != null && oOrder[0].Details.Count > 0)
                        {
                            foreach (IOrderDetail dr in oOrder[0].Details)
                            {
                                //the order entry bo doesn't define the IsBillMe property as =true, so set it here before saving
                                dr.IsBillMe = true;
                            }
                        }
                    }

                    // Example: balance 25.00 with every line allowing bill-me is saved; balance
                    // 25.00 with one line that blocks bill-me is not saved and returns
                    // GenericMessage; a balance of 0 is saved whatever the flags are.
                    if (oOrder[0].OrderBalance == decimal.Zero || allowBillMe)
                    {
                        if (oOrder.Save())
                        {
                            PrepareCartOrderSummary();
                            return new MessageResult { Status = true };
                        }
                        else
                        {
                            // When the first save fails, two kinds of issue get an automatic
                            // answer so that a second save can pass: an existing registration is
                            // answered YES and an out-of-stock product is accepted. The message of
                            // every other issue is collected.
                            if (oOrder.ValidationIssues.Count > 0)
                            {
                                String errorMessage = string.Empty;
                                for (int i = 0; i <= oOrder.ValidationIssues.Count - 1; i++)
                                {
                                    if (oOrder.ValidationIssues[i].Key.Contains("RegistrationExistsForCustomerIssue"))
                                    {
                                        IssueResponse oResponse = new IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.YES);
                                        oOrder.ValidationIssues[i].Responses.SelectedResponse = oResponse;
                                    }
                                    else if (oOrder.ValidationIssues[i].Key.Contains("ProductOutOfStockIssue"))
                                    {
                                        IssueResponse oResponse = new IssueResponse(TIMSS.API.Core.Validation.StandardResponseEnum.AcceptIssue);
                                        oOrder.ValidationIssues[i].Responses.SelectedResponse = oResponse;
                                    }
                                    else
                                        errorMessage += oOrder.ValidationIssues[i].Message + Environment.NewLine;
                                }
                                // If any issue could not be answered automatically, the method
                                // stops here with the collected messages and makes no second save.
                                if (errorMessage.Length > 0)
                                {
                                    new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + errorMessage);
                                    return new MessageResult { Status = false, ErrorMessage = errorMessage };
                                }
                                else
                                {
                                    // Second save, made only after every issue received a selected
                                    // response; if it fails too, the method logs and falls through
                                    // to GenericMessage.
                                    if (oOrder.Save())
                                    {
                                        if (oOrder[0].OrderInvoiceSummaryInfo != null && oOrder[0].OrderInvoiceSummaryInfo.Count > 0)
                                        {
                                            IOrderInvoiceSummaryView oCheck = oOrder[0].OrderInvoiceSummaryInfo[oOrder[0].OrderInvoiceSummaryInfo.GetMostRecentItemIndex];
                                        }
                                        // The cart summary is prepared only after a save succeeds,
                                        // on either the first or the second attempt.
                                        PrepareCartOrderSummary();
                                        return new MessageResult { Status = true };
                                    }
                                    new LogWriter(LogWriter.Level.Debug, "APISaveOrderIfZeroDollar result:\n" + errorMessage);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex1)
            {
                // An exception from any step, including reading a line's product or web control,
                // turns into Status false carrying the exception message.
                new LogWriter(LogWriter.Level.Debug, "APISaveOrderIfZeroDollar result:\n" + ex1.Message);
                return new MessageResult { Status = false, ErrorMessage = ex1.Message };
            }
            return new MessageResult { Status = false, ErrorMessage = GenericMessage };
        }

        /// <summary>
        /// Pays the session order by card or e-check. It builds a receipt for the unsaved order,
        /// removes the receipt transactions of bill-me lines, fills in the payment details and
        /// authorizes the card unless authorization is turned off. It then saves the order and,
        /// only if that succeeds, the receipts. oCardParams is read for its Type before the
        /// card-or-check choice, so it has to be non-null even for an e-check payment.
        /// </summary>
        public static MessageResult APIPayOrder(CreditCardParameters oCardParams, EcheckParameters oCheckParams = null)
        {
            try
            {
                IOrderMasters _Orders;
                IOrderMaster _OrderMaster;

                HttpContext oContext = HttpContext.Current;
                _Orders = oContext.Session["OrderMasters"] as IOrderMasters;

                // A missing or empty session order ends the call here, before any receipt is
                // created.
                if (_Orders != null && _Orders.Count > 0)
                {
                    _OrderMaster = _Orders[0];
                }
                else
                {
                    return new MessageResult { Status = false, ErrorMessage = "Error, order does not exist" };
                }

                IApplicationOrganizationUnits oOrganizationUnits;

                IARReceipts oARReceipts;
                IARReceipt oARReceipt;
                IARBatches oBatches;

                Boolean isAuthorized;

                // Starts as true so that paths which skip authorization (e-check, authorization
                // turned off, an order that fails validation) go on to the save.
                isAuthorized = true;
                // Read once from the order and used as the card receipt's ActualAmount; the same
                // property also sets the amount of the created receipt.
                decimal amount = _OrderMaster.TotalWebBillMeNowOrderAmount;

                oOrganizationUnits = ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);

                // SetCurrentECommerceBatch is called on the first organization unit before the
                // receipt is created; when the cache returns no units, the call is skipped.
                if (oOrganizationUnits.Count > 0)
                {
                    oBatches = oOrganizationUnits[0].SetCurrentECommerceBatch();
                }

                oARReceipts = (IARReceipts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Accounting, "ARReceipts");
                // Builds receipts for the unsaved session order using the card type code and the
                // amount; the receipt at index 0 is the one filled in below.
                oARReceipts.CreateReceiptForUnsavedOrder(_Orders, oCardParams.Type, _OrderMaster.TotalWebBillMeNowOrderAmount);

                oARReceipt = oARReceipts[0];

                foreach (IOrderDetail orderDetail in _OrderMaster.Details)
                    if (orderDetail.IsBillMe)
                    {
                        for (int i = 0; i <= oARReceipt.Transactions.Count - 1; i++)
                        {
                            if (oARReceipt.Transactions[i].OrderNumber == orderDetail.OrderNumber && oARReceipt.Transactions[i].OrderLineNumber == orderDetail.OrderLineNumber)
                            {
                                oARReceipt.Transactions.RemoveAt(i);
                                break;
                            }
                        }
                    }
                // The card takes precedence: when both IsCardSelected and IsEcheck are set, only
                // the card fields are filled in.
                if (oCardParams != null && oCardParams.IsCardSelected)
                {
                    // The order's bill-to customer is used for both the bill-to and the master
                    // customer IDs on the receipt.
                    oARReceipt.BillMasterCustomerId = _Orders[0].BillMasterCustomerId;
                    oARReceipt.BillSubCustomerId = _Orders[0].BillSubCustomerId;
                    oARReceipt.MasterCustomerId = _Orders[0].BillMasterCustomerId;
                    oARReceipt.SubCustomerId = _Orders[0].BillSubCustomerId;
                    oARReceipt.ActualAmount = amount;
                    // receipt type code
                    oARReceipt.ReceiptTypeCode = oARReceipt.ReceiptTypeCode.List[oCardParams.Type].ToCodeObject();
                    // credit card information
                    oARReceipt.CCName = oCardParams.Name;
                    // Cvv2 is copied only when it is not empty; an empty string leaves the
                    // receipt's CVV value as it was.
                    if (oCardParams.Cvv2.Length > 0)
                        oARReceipt.Cvv2Number = oCardParams.Cvv2;
                    // The expiration date is set to the first day of the given month; a Month
                    // outside 1 to 12 makes the DateTime constructor throw, which the catch below
                    // returns as the error message.
                    oARReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                    oARReceipt.CCReferenceDecrypted = oCardParams.Number;
                    oARReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                    // billing address
                    oARReceipt.CCAddress1 = oCardParams.Address1;
                    oARReceipt.CCCity = oCardParams.City;
                    oARReceipt.CCState = oCardParams.State;
                    oARReceipt.CCPostalCode = oCardParams.PostalCode;
                    oARReceipt.CCCountryCode = oCardParams.CountryCode;
                }
                else if (oCheckParams != null && oCheckParams.IsEcheck)
                {
                    oARReceipt.BankRoutingNumber = oCheckParams.RoutingNumber;
                    oARReceipt.BankAccountNumber = oCheckParams.AccountNumber;
                    oARReceipt.PersonalIdentifier = oCheckParams.IDType;
                    oARReceipt.DriversLicenseStateCode = oCheckParams.DriversLicenseState;
                    oARReceipt.DriversLicenseNumber = oCheckParams.DriversLicense;
                    oARReceipt.FederalTaxId = oCheckParams.FederalTaxId;
                    // DateOfBirth is parsed by Convert.ToDateTime under the current culture; text
                    // that cannot be parsed throws FormatException, which is caught below.
                    if (oCheckParams.DateOfBirth != string.Empty)
                    {
                        oARReceipt.BirthDate = Convert.ToDateTime(oCheckParams.DateOfBirth);
                    }
                    oARReceipt.CheckReference = oCheckParams.CheckNumber;
                    // The account type is looked up in the check type code list only when it is
                    // not empty, otherwise the receipt keeps its current check type.
                    if (oCheckParams.AccountType != string.Empty)
                    {
                        oARReceipt.CheckTypeCode = oARReceipt.CheckTypeCode.List[oCheckParams.AccountType].ToCodeObject();
                    }
                }
                else
                {
                    // With neither payment kind chosen, the call returns before anything is
                    // authorized or saved.
                    return new MessageResult { Status = false, ErrorMessage = "Check(IsEcheck) and Card(IsCardSelected) parameter's value are not provided." };
                }
                if (oCardParams.IsCardSelected)
                {
                    // Card authorization can be turned off with the CreditCardAuthorization app
                    // setting; the comparison ignores case, so "off" and "Off" also work. The
                    // receipt is then given status code "A" without contacting the processor. If
                    // the setting is missing or has any other value, the card of an order that
                    // validates is authorized.
                    if (ConfigurationManager.AppSettings["CreditCardAuthorization"] != null && ConfigurationManager.AppSettings["CreditCardAuthorization"].ToUpper() == "OFF")
                    {
                        oARReceipt.ReceiptStatusCode = oARReceipt.ReceiptStatusCode.List["A"].ToCodeObject();
                    }
                    else if (_Orders.IsValid())
                    {
                        // A card that fails authorization ends the call before the order or the
                        // receipt is saved.
                        isAuthorized = oARReceipt.AuthorizeCreditCard();
                        if (!isAuthorized)
                        {
                            return new MessageResult { Status = false, ErrorMessage = "Card does not authorize." };
                        }
                    }
                }

                // The order is saved before the receipt, and the receipt is only saved if the
                // order save succeeds. The card is authorized above only for an order that
                // validates, so an order that fails validation is reported below with no hold on
                // the card.
                if (_Orders.Save())
                {
                    // The saved order is written back to the same session key it was read from.
                    HttpContext oContext1 = HttpContext.Current;
                    oContext1.Session["OrderMasters"] = _Orders;

                    // Runs after the order save and before the receipt save, so any OrderLineInfo
                    // child of each remaining transaction is marked unfilled at the point the
                    // order lines exist in saved form.
                    foreach (IARTransaction aRTransaction in oARReceipt.Transactions)
                    {
                        if (aRTransaction.Children != null && aRTransaction.Children["OrderLineInfo"] != null)
                        {
                            aRTransaction.Children["OrderLineInfo"].IsFilled = false;
                        }
                    }
                    // The order is already saved by this point, so a failed receipt save returns
                    // its messages while the order stays saved.
                    if (oARReceipts.Save())
                    {
                        return new MessageResult { Status = true };
                        
                    }
                    else
                    {
                        // A failed receipt save with no validation issues falls through to the
                        // "APIPayOrder End" log and GenericMessage.
                        if (oARReceipts.ValidationIssues.Count > 0)
                        {
                            string errorMessage = string.Empty;
                            for (int i = 0; i <= oARReceipts.ValidationIssues.Count - 1; i++)
                            {
                                {
                                    errorMessage = errorMessage + oARReceipts.ValidationIssues[i].Message + Environment.NewLine;
                                }
                            }
                            new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + errorMessage);
                            return new MessageResult { Status = false, ErrorMessage = errorMessage };
                        }
                    }
                }
                else
                {
                    // A failed order save with no validation issues also falls through to
                    // GenericMessage.
                    if (_Orders.ValidationIssues.Count > 0)
                    {
                        string errorMessage = string.Empty;
                        for (int i = 0; i <= _Orders.ValidationIssues.Count - 1; i++)
                        {
                            {
                                errorMessage = errorMessage + _Orders.ValidationIssues[i].Message + Environment.NewLine;
                            }
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + errorMessage);
                        return new MessageResult { Status = false, ErrorMessage = errorMessage };
                    }
                }
            }
            catch (Exception ex1)
            {
                // Any exception, for example a receipt type code missing from the list, is logged
                // and its message returned.
                new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + ex1.Message);
                return new MessageResult { Status = false, ErrorMessage = ex1.Message };
            }
            new LogWriter(LogWriter.Level.Debug, "APIPayOrder End");
            return new MessageResult { Status = false, ErrorMessage = GenericMessage };
        }

        /// <summary>
        /// Follows the same steps as APIPayOrder, but first requires a financial batch to exist for
        /// OrgId and OrgUnitId. Its log entries use the "APIPayOrder" label.
        /// </summary>
        public static MessageResult APIPayOrder0(CreditCardParameters oCardParams, EcheckParameters oCheckParams = null)
        {
            try
            {
                IOrderMasters _Orders;
                IOrderMaster _OrderMaster;

                HttpContext oContext = HttpContext.Current;
                _Orders = oContext.Session["OrderMasters"] as IOrderMasters;

                if (_Orders != null && _Orders.Count > 0)
                {
                    _OrderMaster = _Orders[0];
                }
                else
                {
                    return new MessageResult { Status = false, ErrorMessage = "Error, order does not exist" };
                }

                Boolean isAuthorized;
                isAuthorized = true;
                // With no financial batch for this organization unit, the call returns before any
                // receipt is built.
                if (!TIMSS.Global.FinancialBatches.Exists(OrgId, OrgUnitId))
                {
                    return new MessageResult { Status = false, ErrorMessage = "Cannot open eCommerce batch" };
                }

                IApplicationOrganizationUnits oOrganizationUnits;

                IARReceipts oARReceipts;
                IARReceipt oARReceipt;
                IARBatches oBatches;

                decimal amount = _OrderMaster.TotalWebBillMeNowOrderAmount;

                oOrganizationUnits = ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);

                if (oOrganizationUnits.Count > 0)
                {
                    oBatches = oOrganizationUnits[0].SetCurrentECommerceBatch();
                }

                oARReceipts = (IARReceipts)TIMSS.Global.GetCollection(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.Accounting, "ARReceipts");
                // oCardParams.Type is read here, so a null oCardParams throws even when the
                // payment is by e-check, and the catch returns the exception message.
                oARReceipts.CreateReceiptForUnsavedOrder(_Orders, oCardParams.Type, _OrderMaster.TotalWebBillMeNowOrderAmount);

                oARReceipt = oARReceipts[0];

                // Removes at most one matching receipt transaction for each bill-me line, as
                // APIPayOrder does, so that only the pay-now lines stay on the receipt.
                foreach (IOrderDetail orderDetail in _OrderMaster.Details)
                    if (orderDetail.IsBillMe)
                    {
                        for (int i = 0; i <= oARReceipt.Transactions.Count - 1; i++)
                        {
                            if (oARReceipt.Transactions[i].OrderNumber == orderDetail.OrderNumber && oARReceipt.Transactions[i].OrderLineNumber == orderDetail.OrderLineNumber)
                            {
                                oARReceipt.Transactions.RemoveAt(i);
                                break;
                            }
                        }
                    }
                // Card details take precedence over e-check details when both are flagged.
                if (oCardParams != null && oCardParams.IsCardSelected)
                {
                    oARReceipt.BillMasterCustomerId = _Orders[0].BillMasterCustomerId;
                    oARReceipt.BillSubCustomerId = _Orders[0].BillSubCustomerId;
                    oARReceipt.MasterCustomerId = _Orders[0].BillMasterCustomerId;
                    oARReceipt.SubCustomerId = _Orders[0].BillSubCustomerId;
                    oARReceipt.ActualAmount = amount;
                    // receipt type code
                    oARReceipt.ReceiptTypeCode = oARReceipt.ReceiptTypeCode.List[oCardParams.Type].ToCodeObject();
                    // credit card information
                    oARReceipt.CCName = oCardParams.Name;
                    if (oCardParams.Cvv2.Length > 0)
                        oARReceipt.Cvv2Number = oCardParams.Cvv2;
                    oARReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                    oARReceipt.CCReferenceDecrypted = oCardParams.Number;
                    oARReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                    // billing address
                    oARReceipt.CCAddress1 = oCardParams.Address1;
                    oARReceipt.CCCity = oCardParams.City;
                    oARReceipt.CCState = oCardParams.State;
                    oARReceipt.CCPostalCode = oCardParams.PostalCode;
                    oARReceipt.CCCountryCode = oCardParams.CountryCode;
                }
                else if (oCheckParams != null && oCheckParams.IsEcheck)
                {
                    oARReceipt.BankRoutingNumber = oCheckParams.RoutingNumber;
                    oARReceipt.BankAccountNumber = oCheckParams.AccountNumber;
                    oARReceipt.PersonalIdentifier = oCheckParams.IDType;
                    oARReceipt.DriversLicenseStateCode = oCheckParams.DriversLicenseState;
                    oARReceipt.DriversLicenseNumber = oCheckParams.DriversLicense;
                    oARReceipt.FederalTaxId = oCheckParams.FederalTaxId;
                    if (oCheckParams.DateOfBirth != string.Empty)
                    {
                        // Unparseable date-of-birth text throws FormatException, which is returned
                        // through the catch below.
                        oARReceipt.BirthDate = Convert.ToDateTime(oCheckParams.DateOfBirth);
                    }
                    oARReceipt.CheckReference = oCheckParams.CheckNumber;
                    if (oCheckParams.AccountType != string.Empty)
                    {
                        oARReceipt.CheckTypeCode = oARReceipt.CheckTypeCode.List[oCheckParams.AccountType].ToCodeObject();
                    }
                }
                else
                {
                    return new MessageResult { Status = false, ErrorMessage = "Check(IsEcheck) and Card(IsCardSelected) parameter's value are not provided." };
                }
                // With the CreditCardAuthorization setting equal to "OFF" in any case, status code
                // "A" is set without contacting the processor; otherwise a valid order is
                // authorized and an invalid one reaches the save unauthorized.
                if (oCardParams.IsCardSelected)
                {
                    if (ConfigurationManager.AppSettings["CreditCardAuthorization"] != null && ConfigurationManager.AppSettings["CreditCardAuthorization"].ToUpper() == "OFF")
                    {
                        oARReceipt.ReceiptStatusCode = oARReceipt.ReceiptStatusCode.List["A"].ToCodeObject();
                    }
                    else if (_Orders.IsValid())
                    {
                        isAuthorized = oARReceipt.AuthorizeCreditCard();
                        if (!isAuthorized)
                        {
                            // A declined card returns before anything is saved.
                            return new MessageResult { Status = false, ErrorMessage = "Card does not authorize." };
                        }
                    }
                }

    
                // The order is saved first; the receipts are saved only after the order save
                // succeeds.
                if (_Orders.Save())
                {
                    HttpContext oContext1 = HttpContext.Current;
                    oContext1.Session["OrderMasters"] = _Orders;

                    foreach (IARTransaction aRTransaction in oARReceipt.Transactions)
                    {
                        if (aRTransaction.Children != null && aRTransaction.Children["OrderLineInfo"] != null)
                        {
                            aRTransaction.Children["OrderLineInfo"].IsFilled = false;
                        }
                    }
                    // A failure here leaves the order saved and returns the receipt's validation
                    // messages.
                    if (oARReceipts.Save())
                    {
                        return new MessageResult { Status = true };

                    }
                    else
                    {
                        if (oARReceipts.ValidationIssues.Count > 0)
                        {
                            string errorMessage = string.Empty;
                            for (int i = 0; i <= oARReceipts.ValidationIssues.Count - 1; i++)
                            {
                                {
                                    errorMessage = errorMessage + oARReceipts.ValidationIssues[i].Message + Environment.NewLine;
                                }
                            }
                            new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + errorMessage);
                            return new MessageResult { Status = false, ErrorMessage = errorMessage };
                        }
                    }
                }
                else
                {
                    if (_Orders.ValidationIssues.Count > 0)
                    {
                        string errorMessage = string.Empty;
                        for (int i = 0; i <= _Orders.ValidationIssues.Count - 1; i++)
                        {
                            {
                                errorMessage = errorMessage + _Orders.ValidationIssues[i].Message + Environment.NewLine;
                            }
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + errorMessage);
                        return new MessageResult { Status = false, ErrorMessage = errorMessage };
                    }
                }
            }
            catch (Exception ex1)
            {
                new LogWriter(LogWriter.Level.Debug, "APIPayOrder result:\n" + ex1.Message);
                return new MessageResult { Status = false, ErrorMessage = ex1.Message };
            }
            new LogWriter(LogWriter.Level.Debug, "APIPayOrder End");
            return new MessageResult { Status = false, ErrorMessage = GenericMessage };
        }

        /// <summary>
        /// Validates and saves the session order with no receipt. It acts only when the session
        /// holds exactly one order; with more than one it returns null instead of a MessageResult,
        /// so callers have to handle null. There is no try/catch, so exceptions reach the caller.
        /// </summary>
        public static MessageResult APIPayOrderIfBillMeLater()
        {
            IOrderMasters _Orders;
            IOrderMaster _OrderMaster;

            HttpContext oContext = HttpContext.Current;
            _Orders = oContext.Session["OrderMasters"] as IOrderMasters;

            if (_Orders != null && _Orders.Count > 0)
            {
                _OrderMaster = _Orders[0];
            }
            else
            {
                return new MessageResult { Status = false, ErrorMessage = "Error, order does not exist" };
            }

            if (_Orders.Count == 1)
            {

                // Reading Details[0] throws when the order has no detail lines; that exception
                // goes straight to the caller.
                IOrderDetail _OrderDetail = _OrderMaster.Details[0];

                // Messages are returned only when validation fails and reports issues; a failed
                // validation with zero issues goes on to the save.
                if (!_Orders.Validate() && _Orders.ValidationIssues.Count > 0)
                {
                    string errorMessage = string.Empty;
                    for (int i = 0; i <= _Orders.ValidationIssues.Count - 1; i++)
                    {
                        {
                            errorMessage = errorMessage + _Orders.ValidationIssues[i].Message + Environment.NewLine;
                        }
                    }
                    new LogWriter(LogWriter.Level.Debug, "APIPayOrderIfBillMeLater result:\n" + errorMessage);
                    return new MessageResult { Status = false, ErrorMessage = errorMessage };
                }
                else
                {
                    // On success the saved order replaces the session value under the same key.
                    if (_Orders.Save())
                    {

                        HttpContext oContext1 = HttpContext.Current;
                        oContext1.Session["OrderMasters"] = _Orders;

                        return new MessageResult { Status = true };

                    }
                    else
                    {

                        // A failed save with no validation issues returns Status false with an
                        // empty ErrorMessage.
                        string errorMessage = string.Empty;
                        for (int i = 0; i <= _Orders.ValidationIssues.Count - 1; i++)
                        {
                            {
                                errorMessage = errorMessage + _Orders.ValidationIssues[i].Message + Environment.NewLine;
                            }
                        }
                        new LogWriter(LogWriter.Level.Debug, "APIPayOrderIfBillMeLater result:\n" + errorMessage);
                        return new MessageResult { Status = false, ErrorMessage = errorMessage };
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Lists the receipt types of the eCommerce batch's USD detail lines: the credit-card ones
        /// as "CC" when forCC is true, the others as "ECHK" when it is false. It returns null when
        /// the helper gives no batch (ErrorMessage is passed to the helper by ref) and null when
        /// the first batch has no details. It returns an empty list when the batch collection is
        /// empty or no detail matches.
        /// </summary>
        public static List<ValidCreditCardParameters> APIGetValidReceiptsForECommerceBatch(bool forCC, ref string ErrorMessage)
        {
            IARBatches _ECommerceBatch = null;
            List<ValidCreditCardParameters> oValidReceiptTypes = new List<ValidCreditCardParameters>();
            // Only the first batch in the returned collection is examined below.
            _ECommerceBatch = HelperFunctions.GetECommerceBatch(ref ErrorMessage);
            if (_ECommerceBatch == null)
                return null;

            if (_ECommerceBatch.Count > 0)
            {
                string sessionVariable = TIMSS.Global.FinancialBatches[OrgId, OrgUnitId].BatchId + "USA" + "ValidReceiptTypes";
                if (_ECommerceBatch[0].Details.Count > 0)
                {

                    foreach (IARBatchDetail aBatchDetail in _ECommerceBatch[0].Details)
                    {
                        // Details in any other currency are skipped, so a batch set up only in
                        // other currencies yields an empty list.
                        if (aBatchDetail.CurrencyCodeString == "USD")
                        {

                            // tell the calling function they want info about valid receipt types for credit cards
                            if (forCC && aBatchDetail.ReceiptTypeInfo.CreditCardReceiptFlag)
                            {

                                oValidReceiptTypes.Add(new ValidCreditCardParameters { ReceiptCode = aBatchDetail.ReceiptTypeCode.Code, ReceiptDescription = aBatchDetail.ReceiptTypeInfo.WebDescription, ReceiptType = "CC" });
                            }
                            // tell the calling function they want info about valid receipt types for non-credit cards
                            if (!forCC && !aBatchDetail.ReceiptTypeInfo.CreditCardReceiptFlag)
                            {

                                oValidReceiptTypes.Add(new ValidCreditCardParameters { ReceiptCode = aBatchDetail.ReceiptTypeCode.Code, ReceiptDescription = aBatchDetail.ReceiptTypeInfo.WebDescription, ReceiptType = "ECHK" });

                            }
                        }
                    }
                }
                else
                { // no eCommerce receipt types set up
                    // With no detail rows at all, the caller gets null rather than an empty list.
                    oValidReceiptTypes = null;

                }

                return oValidReceiptTypes;
            }

            return oValidReceiptTypes;
        }

        /// <summary>
        /// Adds one badge per entry in Badges to an order line that is already saved, found by
        /// order number and line number. Returns true once the loop ends. Returns false for null or
        /// empty Badges, a null order number, a line number of 0, a line that cannot be found, or
        /// an exception, which is logged.
        /// </summary>
        public static Boolean APISaveBadgesInExistingOrder(String orderNumber, int OrderLineNumber, List<SavedBadgeParameters> Badges)
        {
            try
            {
                if (Badges != null && Badges.Count > 0 && orderNumber != null && OrderLineNumber != 0)
                {
                    // Only the first matching detail receives the badges.
                    IOrderDetails oOrderDetails = GetOrderDetails(orderNumber, OrderLineNumber);
                    if (oOrderDetails != null && oOrderDetails.Count > 0)
                    {
                        foreach (SavedBadgeParameters badge in Badges)
                        {
                            IOrderDetailBadge oOrderDtailBadge = oOrderDetails[0].Badges.AddNew();
                            // The badge's line number comes from the detail's RelatedLineNumber,
                            // not from the OrderLineNumber argument.
                            oOrderDtailBadge.OrderLineNumber = oOrderDetails[0].RelatedLineNumber;
                            oOrderDtailBadge.OrderNumber = oOrderDetails[0].OrderNumber;
                            oOrderDtailBadge.Nickname = badge.NickName;
                            oOrderDtailBadge.FirstName = badge.FirstName;
                            oOrderDtailBadge.LastName = badge.LastName;
                            oOrderDtailBadge.FullName = badge.FullName;
                            oOrderDtailBadge.CompanyName = badge.Company;
                            oOrderDtailBadge.City = badge.City;
                            oOrderDtailBadge.State = badge.State;
                            // Each badge is saved inside the loop, so an exception on a later
                            // badge leaves the earlier ones saved while the method returns false.
                            oOrderDtailBadge.BadgeFields.Save();
                            oOrderDetails[0].Badges.Save();
                        }
                        return true;
                    }

                }
            }
            catch (Exception ex1)
            {
                new LogWriter(LogWriter.Level.Debug, "APISaveBadgesInExistingOrder result:\n" + ex1.Message);
            }
            return false;
        }

        /// <summary>
        /// Fills a read-only OrderDetails collection filtered on the order number and the line
        /// number; the int passed by the caller becomes a decimal and then a string through
        /// ToString, for example 3 becomes "3".
        /// </summary>
        private static IOrderDetails GetOrderDetails(String orderNumber, decimal OrderLineNumber)
        {
            IOrderDetails oOrderDetails = (IOrderDetails)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderEntry, "OrderDetails");
            oOrderDetails.Filter.Add("OrderNumber", orderNumber);
            oOrderDetails.Filter.Add("OrderLineNumber", OrderLineNumber.ToString());
            oOrderDetails.Fill(); //Populate order detail
            return oOrderDetails;
        }

        /// <summary>
        /// Lists the lines of a saved order that ship to the given master and sub customer, leaving
        /// out lines whose LineStatusCode is "C", as ProductInfoFromOrder entries. Returns null for
        /// a null order number, when no line matches, or when an exception is logged.
        /// </summary>
        public static List<ProductInfoFromOrder> APIGetProductsFromOrder(String orderNumber, String ShipMasterCustomerId, int ShipSubCustomerId)
        {
            try
            {
                if (orderNumber != null)
                {
                    IOrderDetails oOrderDetails = (IOrderDetails)TIMSS.Global.GetCollectionReadOnly(OrgId, OrgUnitId, TIMSS.Enumerations.NamespaceEnum.OrderEntry, "OrderDetails");
                    oOrderDetails.Filter.Add("OrderNumber", orderNumber);
                    oOrderDetails.Filter.Add("ShipMasterCustomerId", ShipMasterCustomerId);
                    oOrderDetails.Filter.Add("ShipSubCustomerId", ShipSubCustomerId.ToString());
                    // The NotEqualTo operator removes every line whose status code is exactly "C"
                    // from the fill.
                    oOrderDetails.Filter.Add("LineStatusCode", TIMSS.Enumerations.QueryOperatorEnum.NotEqualTo, "C");
                    oOrderDetails.Fill(); //Populate order detail
                    if (oOrderDetails != null && oOrderDetails.Count > 0)
                    {
                        List<ProductInfoFromOrder> listProductInfo = new List<ProductInfoFromOrder>();
                        foreach (IOrderDetail orderDetail in oOrderDetails)
                        {
                            // Price is the line's ActualTotalAmount, and the rate code and rate
                            // structure are copied as their string forms.
                            listProductInfo.Add(new ProductInfoFromOrder
                            {
                                ProductId = orderDetail.ProductId,
                                Subsystem = orderDetail.Subsystem,
                                RateCode = orderDetail.RateCodeString,
                                RateStructure = orderDetail.RateStructureString,
                                CycleBeginDate = orderDetail.CycleBeginDate,
                                CycleEndDate = orderDetail.CycleEndDate,
                                Price = orderDetail.ActualTotalAmount
                            });
                        }
                        return listProductInfo;
                    }
                }
            }
            catch (Exception ex1)
            {
                new LogWriter(LogWriter.Level.Debug, "APISaveBadgesInExistingOrder result:\n" + ex1.Message);
            }
            return null;
        }
        #endregion


    }
    #endregion

}
