/*
 * Turns the order held in the web session into a paid order, and builds the confirmation summary
 * that later pages read back from the session. APIMyCartPayOrder applies the caller's answers to
 * validation issues and creates a receipt for the order balance. It then fills in a saved or newly
 * entered card, authorizes it unless configuration turns authorization off, and saves the orders
 * before the receipts. After a successful receipt save it builds an OrderSummary, stores it under
 * "OrderProducts", clears the other cart session keys and removes the user's shopping cart items.
 * MyCartOrderSummary rebuilds the same kind of summary from the session order and its first
 * receipt info, without taking payment. The two ECD helpers read order detail download records,
 * filtered by order number or by bill master customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Configuration;
using TIMSS;
using Enumerations = TIMSS.Enumerations;
using System.Data;
using System.Data.SqlClient;
using TIMSS.API.AccountingInfo;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.Core.Validation;
using TIMSS.API.OrderInfo;
using TIMSS.API.WebInfo;
using App.BO;
using Shopping.Data.DataObjects;
using System.Web.UI.WebControls;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        #region Main Order Methods
        /// <summary>
        /// Pays the first order in the session collection and returns a MessageResult. Status is
        /// true only after both the orders and the receipts have saved. Every failure comes back as
        /// Status false with a message, including exceptions, which the catch at the end turns into
        /// their message text instead of rethrowing.
        /// </summary>
        public static MessageResult APIMyCartPayOrder(CreditCardParameters oCardParams, ValidationIssue[] vissues)
        {
            IOrderMaster oOrder;
            IOrderMasters oOrders;
            HttpContext oContext;
            bool bIsValid = true;
            decimal mPaymentAmt;


            try
            {
                oContext = HttpContext.Current;

                // The same session key is read by MyCartOrderSummary and is written back at the
                // save step. Only the first order in the collection is paid and summarized, but
                // validation and saving run on the whole collection.
                oOrders = oContext.Session["OrderMasters"] as IOrderMasters;

                if (oOrders != null && oOrders.Count > 0)
                {
                    oOrder = oOrders[0];

                    if (vissues != null && vissues.Length > 0)
                    {
                        // Answers are matched to the order's issues by Key. An issue with no
                        // matching answer, or whose answer has a null SelectedResponse, keeps its
                        // current response.
                        for (int iIndex = 0; iIndex < oOrders[0].ValidationIssues.Count; iIndex++)
                        {
                            ValidationIssue vissue = (from x in vissues where x.Key == oOrders[0].ValidationIssues[iIndex].Key select x).FirstOrDefault();

                            if (vissue != null && vissue.SelectedResponse != null)
                            {
                                IssueResponse issueresponse = new IssueResponse(vissue.SelectedResponse);
                                oOrders[0].ValidationIssues[iIndex].Responses.SelectedResponse = issueresponse;
                            }
                        }

                        // Revalidation happens only when answers were supplied. If the collection
                        // is invalid but produces no messages, the method does not return here and
                        // goes on to payment.
                        if (!oOrders.IsValid())
                        {
                            if (oOrders.ValidationIssues.Count > 0)
                            {
                                string sValidationMsg = string.Empty;

                                // Messages are joined with a newline after each one, so two issues
                                // give "first\nsecond\n", including the trailing newline.
                                for (int issueIndex = 0; issueIndex < oOrders.ValidationIssues.Count; issueIndex++)
                                {
                                    sValidationMsg += oOrders.ValidationIssues[issueIndex].Message + Environment.NewLine;
                                }

                                if (sValidationMsg.Length > 0)
                                {
                                    return new MessageResult()
                                    {
                                        ErrorMessage = sValidationMsg,
                                        Status = false
                                    };
                                }
                            }
                        }
                    }
                }
                else
                {
                    return new MessageResult() { Status = false, ErrorMessage = "Error, order does not exist" };
                }

                // The receipt amount is the order balance, read before bill-me lines are taken off
                // the receipt. The same value is copied to ActualAmount for a new card.
                mPaymentAmt = oOrder.OrderBalance;

                // When the organization unit list has entries, the current e-commerce batch is set
                // on its first entry before the receipt is created. An empty list skips this step.
                IApplicationOrganizationUnits appOrgUnits = TIMSS.API.CachedApplicationData.ApplicationDataCache.get_ApplicationOrganizationUnits(OrgId, OrgUnitId);

                if (appOrgUnits.Count > 0)
                {
                    appOrgUnits[0].SetCurrentECommerceBatch();
                }

                // The receipt is created from the unsaved order collection for the card type and
                // balance. The code works only with the first receipt in the collection from then
                // on.
                IARReceipts oReceipts = (IARReceipts)Global.GetCollection(OrgId, OrgUnitId, Enumerations.NamespaceEnum.Accounting, "ARReceipts");

                oReceipts.CreateReceiptForUnsavedOrder(oOrders, oCardParams.Type, mPaymentAmt, true, true, false, 0);
                IARReceipt oReceipt = oReceipts[0];

                // For each detail flagged IsBillMe, the first receipt transaction with the same
                // order number and line number is removed. The break is needed because RemoveAt
                // shifts the later entries down, and it stops the loop after one removal per
                // detail.
                foreach (IOrderDetail detail in oOrder.Details)
                {
                    if (detail.IsBillMe == true)
                    {
                        for (int jj = 0; jj <= oReceipt.Transactions.Count - 1; jj++)
                        {
                            if (oReceipt.Transactions[jj].OrderNumber == detail.OrderNumber && oReceipt.Transactions[jj].OrderLineNumber == detail.OrderLineNumber)
                            {
                                oReceipt.Transactions.RemoveAt(jj);
                                break;
                            }
                        }
                    }
                }


                if (oCardParams != null && oCardParams.IsCardSelected)
                {
                    // In saved-card mode, Number holds only the last four digits to compare
                    // against the stored cards. If the saved-card list is missing from the
                    // session, no card profile is set and the flow continues to authorization.
                    if(oCardParams.UseSavedCC)
                    {
                        if (System.Web.HttpContext.Current.Session["CustomerCreditCards"] != null)
                        {
                            var savedCards = (List<CreditCardDetails>)System.Web.HttpContext.Current.Session["CustomerCreditCards"];

                            // Compares the last four characters of each stored partial number:
                            // "************4321" gives "4321", which must equal Number exactly.
                            // The first matching card wins. A stored number shorter than four
                            // characters makes Substring throw, and the catch returns that error.
                            var cc = savedCards.Where(x => x.PartialCardNumber.Substring(x.PartialCardNumber.Length - 4) == oCardParams.Number).ToList().FirstOrDefault();
                            if (cc == null)
                                return new MessageResult() { Status = false, ErrorMessage = "Error, saved card does not exist" };
                            // Links the receipt to the stored card profile chosen above.
                            oReceipt.CustomerCreditCardProfileId = cc.CCProfileId;
                            var cct = oReceipt.RetrieveCreditCardOfRecord();
                        }
                    }
                    else
                    {
                        // Both the billing IDs and the customer IDs on the receipt are taken from
                        // the order's bill-to customer.
                        oReceipt.BillMasterCustomerId = oOrders[0].BillMasterCustomerId;
                        oReceipt.BillSubCustomerId = oOrders[0].BillSubCustomerId;
                        oReceipt.MasterCustomerId = oOrders[0].BillMasterCustomerId;
                        oReceipt.SubCustomerId = oOrders[0].BillSubCustomerId;

                        oReceipt.ActualAmount = mPaymentAmt;
                        // The card Type is used as a key into the receipt type code list. A key
                        // that is not in the list throws, and the catch turns that into the error
                        // message.
                        oReceipt.ReceiptTypeCode = oReceipt.ReceiptTypeCode.List[oCardParams.Type].ToCodeObject();
                        oReceipt.CCName = oCardParams.Name;

                        // An empty CVV leaves Cvv2Number as the receipt had it.
                        if (oCardParams.Cvv2.Length > 0)
                        {
                            oReceipt.Cvv2Number = oCardParams.Cvv2;
                        }

                        // Only month and year are given, so the day is fixed to 1. Year 2030 and
                        // Month 7 give 1 July 2030. A month outside 1 to 12 throws
                        // ArgumentOutOfRangeException, which the catch turns into the error
                        // message.
                        oReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                        oReceipt.CCReferenceDecrypted = oCardParams.Number;
                        oReceipt.CCExpirationDate = new DateTime(oCardParams.Year, oCardParams.Month, 1);
                    }
                }
                else
                {
                    // Reached when oCardParams is null or no card is selected, so no receipt or
                    // order has been saved at this point.
                    return new MessageResult() { Status = false, ErrorMessage = "Check(IsEcheck) and Card(IsCardSelected) parameter's value are not provided." };
                }

                if (oCardParams.IsCardSelected)
                {
                    // The setting is upper-cased before the comparison, so "off" and "Off" also
                    // skip authorization. A missing key means the card is authorized.
                    if (System.Configuration.ConfigurationManager.AppSettings["CreditCardAuthorization"] != null && System.Configuration.ConfigurationManager.AppSettings["CreditCardAuthorization"].ToUpper() == "OFF")
                    {

                        // With authorization off, the receipt status comes from code "A" in the
                        // status list, and the card is not contacted at all.
                        oReceipt.ReceiptStatusCode = oReceipt.ReceiptStatusCode.List["A"].ToCodeObject();
                    }
                    else if (oOrders.IsValid())
                    {
                        // A declined authorization returns before anything is saved, so neither
                        // the order nor the receipt is written. An order that fails validation
                        // holds no authorization on the card.
                        bIsValid = oReceipt.AuthorizeCreditCard();

                        if (!bIsValid)
                        {
                            return new MessageResult() { Status = false, ErrorMessage = "Card does not authorize." };
                        }
                    }
                }

                // Orders are saved before receipts. If the receipt save then fails, the order
                // stays saved and only the receipt messages are returned.
                if (oOrders.Save())
                {
                    HttpContext current = HttpContext.Current;
                    // The saved collection is put back in the session so that MyCartOrderSummary
                    // reads the same order later.
                    current.Session["OrderMasters"] = oOrders;
                    OrderSummary order = null;

                    List<CouponDetails> coupondetails = new List<CouponDetails>();

                    // Clears IsFilled on each transaction's OrderLineInfo child once the orders
                    // have saved, and before the receipts are saved. Transactions without children
                    // or without that child are skipped.
                    for (int index = 0; index < oReceipt.Transactions.Count; index++)
                    {
                        if (oReceipt.Transactions[index].Children != null && oReceipt.Transactions[index].Children["OrderLineInfo"] != null)
                        {
                            oReceipt.Transactions[index].Children["OrderLineInfo"].IsFilled = false;
                        }
                    }

                    if (oReceipts.Save())
                    {
                        // The cart is read before it is cleared near the end of this block, so the
                        // item count and order numbers reflect the cart as it stood at payment.
                        var shopCarts = GetWebShoppingCartItems(oOrder.BillMasterCustomerId, oOrder.BillSubCustomerId, null);
                        List<CartProduct> products = new List<CartProduct>();

                        IOrderDetails mainItems = oOrder.Details;

                        // The ECD download records are read after both saves, using the order's
                        // number.
                        var ECDFileLinks = GetECDFileLinks(oOrder.OrderNumber);

                        string shippreference = string.Empty;
                        // Every detail line gets its own CartProduct, including lines that also
                        // appear as components of another line.
                        for (int index = 0; index < mainItems.Count; index++)
                        {
                            #region Added for adding file id, file name, download count and downloads purchased if in ecd details
                            // These defaults stay for non-ECD lines and for ECD lines with no
                            // matching record: id 0, empty name, 0 allowed, 0 downloaded, no end
                            // date.
                            long? ecdfi = 0;
                            string ecdfn = string.Empty;
                            long? dpr = 0, dc = 0;
                            DateTime? duf = null;

                            if (mainItems[index].Subsystem == "ECD")
                            {
                                if (ECDFileLinks != null && ECDFileLinks.Count > 0)
                                {
                                    // The loop has no break, so when several records share a line
                                    // number the last one wins.
                                    for (int i = 0; i < ECDFileLinks.Count; i++)
                                    {
                                        if (ECDFileLinks[i].OrderLineNumber == mainItems[index].OrderLineNumber)
                                        {
                                            ecdfi = ECDFileLinks[i].FileId;
                                            ecdfn = ECDFileLinks[i].FileName;
                                            dpr = ECDFileLinks[i].NumberOfDownloadsPurchased;
                                            dc = ECDFileLinks[i].DownloadCount;
                                            duf = ECDFileLinks[i].DownloadUntilDate;
                                        }
                                    }
                                }
                            }
                            #endregion

                            // The last line with a non-blank ship-via code sets the preference,
                            // and that preference is looked up for the summary's ShipViaCode.
                            if (!string.IsNullOrWhiteSpace(mainItems[index].ShipViaCodeString))
                            { shippreference = mainItems[index].ShipViaCodeString; }

                            List<ProductComponent> components = new List<ProductComponent>();
                            for (int i = 0; i < oOrder.Details.Count; i++)
                            {
                                if (oOrder.Details[i].RelatedLineNumber != oOrder.Details[i].OrderLineNumber && oOrder.Details[i].RelatedLineNumber == mainItems[index].OrderLineNumber)
                                {
                                    components.Add(new ProductComponent
                                    {
                                        Description = oOrder.Details[i].Description,
                                        ProductID = oOrder.Details[i].ProductId
                                    });
                                }
                            }


                            // One coupon entry is added per line with a non-blank code, so two
                            // lines using the same coupon give two entries. The values come from
                            // the line's Coupon object, not from the code string.
                            if (!string.IsNullOrWhiteSpace(mainItems[index].CouponCode))
                            {
                                coupondetails.Add(new CouponDetails
                                {
                                    Code = mainItems[index].Coupon.CouponCode,
                                    Description = mainItems[index].Coupon.Description,
                                    Amount = mainItems[index].Coupon.CouponAmount
                                });
                            }

                            // Looks at the first cart item with the same product ID. When that
                            // item has an order number, IsOldItem is false; when it has none, or
                            // no cart item matches, IsOldItem is true.
                            bool hasOrderNumber = (from cartItem in shopCarts.Cast<IWebShoppingCartItem>() where cartItem.ProductId == mainItems[index].ProductId select cartItem.OrderNumber).FirstOrDefault() != null;
                            string productImage = string.Empty;

                            // Quantity and RelatedLineNumber are cast to short.
                            // ECDDownloadsRemaining is allowed minus downloaded on nullable longs,
                            // so it is null if either value is null.
                            products.Add(new CartProduct
                            {
                                IsOldItem = !hasOrderNumber,
                                AllowHotelReservation = mainItems[index].IsHotelReservationFlag,
                                BeginDate = mainItems[index].CycleBeginDate,
                                DeliveryMethodCode = mainItems[index].ShipViaCodeString,
                                Description = mainItems[index].Description,
                                EndDate = mainItems[index].CycleEndDate,
                                FacilityAddress = mainItems[index].FacilityAddressInfo != null ? mainItems[index].FacilityAddressInfo.Address1 : "",
                                MeetingLocation = mainItems[index].MeetingFacilityLocation,
                                PackageUnitPrice = mainItems[index].UnitAmount,
                                ProductID = mainItems[index].ProductId,
                                Quantity = (short)mainItems[index].OrderQuantity,
                                RateCodeDescription = mainItems[index].RateCodeString,
                                RelatedLineNumber = (short)mainItems[index].RelatedLineNumber,
                                ShipViaCode = mainItems[index].ShipViaCodeString,
                                ShipViaDescription = mainItems[index].ShipViaCode.Description,
                                Status = mainItems[index].LineStatusCodeString,
                                Subsystem = mainItems[index].Subsystem,
                                TotalAmount = mainItems[index].ActualTotalAmount,
                                MemberPrice = mainItems[index].UnitAmount,
                                UnitPrice = mainItems[index].UnitAmount,
                                Components = components,
                                ProductImage = productImage,
                                ECDFileId = ecdfi,
                                ECDFileName = ecdfn,
                                ECDDownloadsAllowed = dpr,
                                ECDDownloadsCount = dc,
                                ECDDownloadsRemaining = dpr - dc,
                                ECDDownloadUntilDate = duf,
                                ParentProduct = mainItems[index].ParentProduct,
                                ProductCode = mainItems[index].ProductCode,
                                ProductClassCode = mainItems[index].Product.ProductClassCodeString,
                                ProductTypeCode = mainItems[index].ProductTypeCodeString
                            });
                        }

                        string billAddress = string.Empty;
                        // The bill address label comes from the first address detail, and stays
                        // empty when there is none.
                        if (oOrder.BillAddressInfo != null && oOrder.BillAddressInfo.Details != null && oOrder.BillAddressInfo.Details.Count > 0)
                        {
                            billAddress = oOrder.BillAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                        }

                        string shipViaDescription = string.Empty;
                        // The ship-via preference is turned into its description through the app
                        // code list. With no list or no matching code, the description stays
                        // empty.
                        List<AppCodeParameters> appcodeparams = APIGetAppCodes("ORD", "SHIP_VIA");
                        if (appcodeparams != null && appcodeparams.Count > 0)
                        {
                            AppCodeParameters selectedCode = appcodeparams.Where(x => x.Code == shippreference).FirstOrDefault();

                            if (selectedCode != null) shipViaDescription = selectedCode.Description;
                        }

                        // NumberOfItems counts the shopping cart items read earlier, not the order
                        // details. The receipt fields come from the first receipt after saving.
                        order = new OrderSummary()
                        {
                            BalanceAmount = oOrder.OrderBalance,
                            BillAddress = billAddress,
                            CurrencyCode = oOrder.CurrencyCodeString,
                            MemberSavingsAmount = oOrder.TotalDiscountAmount,
                            NumberOfItems = (short)shopCarts.Count,
                            OrderNumber = oOrder.OrderNumber,
                            OrderDate = oOrder.OrderDate,
                            PartialCrediCardNumber = oReceipts[0].PartialCCAccountNumber,
                            ReceiptAmount = oReceipts[0].PaymentAmount,
                            ReceiptCurrency = oReceipts[0].CurrencyCode,
                            ReceiptDate = oReceipts[0].ReceiptDate,
                            ReceiptType = oReceipts[0].ReceiptTypeCodeString,
                            ShipAddress = oOrder.ShipAddressDetailInfo.AddressLabelWithoutAddressTypeCode,
                            ShippingAmount = oOrder.TotalShippingAmount,
                            ShipViaCode = shipViaDescription,
                            TaxAmount = oOrder.TotalTaxAmount,
                            TotalAmount = oOrder.TotalOrderAmount,
                            Products = products,
                            Coupons = coupondetails,
                            OrderTrackNo = "",
                        };
                        HttpContext.Current.Session["OrderProducts"] = order;

                        // Clears the step and cart keys after storing the summary, so later pages
                        // find only "OrderProducts" with content.
                        HttpContext.Current.Session["OnLastStep"] = null;
                        HttpContext.Current.Session["OrderProducts"] = order;
                        HttpContext.Current.Session["AddToCartProducts"] = null;
                        HttpContext.Current.Session["CustomItems"] = null;
                        HttpContext.Current.Session["CartItems"] = null;

                        // Removes the stored shopping cart items for the bill-to master customer
                        // after the session is cleared. Status true is returned once the receipts
                        // have saved.
                        ShoppingCartOperationResult response = RemoveExistingShoppingCartItemsForCurrentUser(oOrder.BillMasterCustomerId, false);

                        return new MessageResult() { Status = true };
                    }
                    else
                    {
                        // When the receipt save fails without validation issues, this block
                        // returns nothing, and the generic message at the end is used.
                        if (oReceipts.ValidationIssues.Count > 0)
                        {
                            string sValidationMsg1 = string.Empty;

                            for (int iIndex = 0; iIndex <= oReceipts.ValidationIssues.Count - 1; iIndex++)
                            {
                                sValidationMsg1 = sValidationMsg1 + oReceipts.ValidationIssues[iIndex].Message + Environment.NewLine;
                            }
                            return new MessageResult() { Status = false, ErrorMessage = sValidationMsg1 };
                        }
                    }



                }
                else
                {
                    // When the order save fails without validation issues, control also falls
                    // through to the generic message.
                    if (oOrders.ValidationIssues.Count > 0)
                    {
                        string sValidationMsg = string.Empty;

                        for (int iIndex = 0; iIndex <= oOrders.ValidationIssues.Count - 1; iIndex++)
                        {
                            sValidationMsg = sValidationMsg + oOrders.ValidationIssues[iIndex].Message + Environment.NewLine;
                        }
                        return new MessageResult() { Status = false, ErrorMessage = sValidationMsg };
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown along the way, including invalid card dates or unknown code
                // keys, comes back as its message with Status false.
                return new MessageResult() { Status = false, ErrorMessage = ex.Message };
            }

            // Reached only when a save failed and produced no validation issues.
            return new MessageResult() { Status = false, ErrorMessage = GenericMessage };
        }

        /// <summary>
        /// Rebuilds the confirmation summary from the session order without paying or saving
        /// anything. It stores the summary under "OrderProducts" and returns Status true. It
        /// returns Status false when the session has no order, and it rethrows exceptions instead
        /// of turning them into messages.
        /// </summary>
        public static MessageResult MyCartOrderSummary(string ordernumber = "")
        {
            IOrderMaster oOrder;
            IOrderMasters oOrders;
            HttpContext oContext;
            OrderSummary order = null;
            try
            {
                oContext = HttpContext.Current;

                oOrders = oContext.Session["OrderMasters"] as IOrderMasters;

                if (oOrders != null && oOrders.Count > 0)
                {
                    oOrder = oOrders[0];

                    IOrderReceiptInfoView RecInfo;

                    IOrderMaster oMaster = oOrder;

                    string AddressLabel = string.Empty;

                    List<CouponDetails> coupondetails = new List<CouponDetails>();

                    // The same per-line mapping as in the payment path, but IsOldItem,
                    // ParentProduct and the product codes are not filled in.
                    IOrderDetails mainItems = oOrder.Details;

                    var ECDFileLinks = GetECDFileLinks(oOrder.OrderNumber);

                    List<CartProduct> products = new List<CartProduct>();
                    for (int i = 0; i < mainItems.Count; i++)
                    {
                        #region Added for adding file id, file name, download count and downloads purchased if in ecd details
                        long? ecdfi = 0;
                        string ecdfn = string.Empty;
                        long? dpr = 0, dc = 0;
                        DateTime? duf = null;

                        // For ECD lines the last matching download record supplies the file data;
                        // other lines keep the zero and empty defaults.
                        if (mainItems[i].Subsystem == "ECD")
                        {
                            if (ECDFileLinks != null && ECDFileLinks.Count > 0)
                            {
                                for (int j = 0; j < ECDFileLinks.Count; j++)
                                {
                                    if (ECDFileLinks[j].OrderLineNumber == mainItems[i].OrderLineNumber)
                                    {
                                        ecdfi = ECDFileLinks[j].FileId;
                                        ecdfn = ECDFileLinks[j].FileName;
                                        dpr = ECDFileLinks[j].NumberOfDownloadsPurchased;
                                        dc = ECDFileLinks[j].DownloadCount;
                                        duf = ECDFileLinks[j].DownloadUntilDate;
                                    }
                                }
                            }
                        }
                        #endregion

                        List<ProductComponent> components = new List<ProductComponent>();
                        for (int j = 0; j < oOrder.Details.Count; j++)
                        {
                            // Component rule as in the payment path: another line whose
                            // RelatedLineNumber equals this line's number, excluding
                            // self-references.
                            if (oOrder.Details[j].RelatedLineNumber != oOrder.Details[j].OrderLineNumber && oOrder.Details[j].RelatedLineNumber == mainItems[i].OrderLineNumber)
                            {
                                components.Add(new ProductComponent
                                {
                                    Description = oOrder.Details[j].Description,
                                    ProductID = oOrder.Details[j].ProductId
                                });
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(mainItems[i].CouponCode))
                        {
                            coupondetails.Add(new CouponDetails
                            {
                                Code = mainItems[i].Coupon.CouponCode,
                                Description = mainItems[i].Coupon.Description,
                                Amount = mainItems[i].Coupon.CouponAmount
                            });
                        }

                        string productimage = "";

                        products.Add(new CartProduct
                        {
                            AllowHotelReservation = mainItems[i].IsHotelReservationFlag,
                            BeginDate = mainItems[i].CycleBeginDate,
                            DeliveryMethodCode = mainItems[i].ShipViaCodeString,
                            Description = mainItems[i].Description,
                            EndDate = mainItems[i].CycleEndDate,
                            FacilityAddress = mainItems[i].FacilityAddressInfo != null ? mainItems[i].FacilityAddressInfo.Address1 : "",
                            MeetingLocation = mainItems[i].MeetingFacilityLocation,
                            PackageUnitPrice = mainItems[i].UnitAmount,
                            ProductID = mainItems[i].ProductId,
                            Quantity = (short)mainItems[i].OrderQuantity,
                            RateCodeDescription = mainItems[i].RateCodeString,
                            RelatedLineNumber = (short)mainItems[i].RelatedLineNumber,
                            ShipViaCode = mainItems[i].ShipViaCodeString,
                            ShipViaDescription = mainItems[i].ShipViaCode.Description,
                            Status = mainItems[i].LineStatusCodeString,
                            Subsystem = mainItems[i].Subsystem,
                            TotalAmount = mainItems[i].ActualTotalAmount,
                            MemberPrice = mainItems[i].UnitAmount,
                            UnitPrice = mainItems[i].UnitAmount,
                            Components = components,
                            ProductImage = productimage,
                            ECDFileId = ecdfi,
                            ECDFileName = ecdfn,
                            ECDDownloadsAllowed = dpr,
                            ECDDownloadsCount = dc,
                            ECDDownloadsRemaining = dpr - dc,
                            ECDDownloadUntilDate = duf
                        });
                    }

                    // The billing label comes from the first bill address detail, or stays empty
                    // when there is none.
                    if (oMaster.BillAddressInfo != null && oMaster.BillAddressInfo.Details != null && oMaster.BillAddressInfo.Details.Count > 0)
                    {
                        AddressLabel = oMaster.BillAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                    }

                    string shipViaDescription = string.Empty;
                    List<AppCodeParameters> appcodeparams = APIGetAppCodes("ORD", "SHIP_VIA");
                    if(appcodeparams != null && appcodeparams.Count > 0)
                    {
                        // The ship-via code is taken from the first detail line. If no code
                        // matches, the first entry's description is used. For example, a first
                        // line with code "X" that is not in the list still yields the description
                        // of the first list entry.
                        AppCodeParameters selectedCode = appcodeparams.Where(x => x.Code == oMaster.Details[0].ShipViaCodeString).FirstOrDefault();

                        if (selectedCode != null) shipViaDescription = selectedCode.Description; else shipViaDescription = appcodeparams[0].Description;
                    }

                    // Uses the first receipt info on the order. An order with no receipt info
                    // throws here, and the catch rethrows it to the caller.
                    RecInfo = oMaster.ReceiptInfo[0];

                    // Unlike the payment path, NumberOfItems counts the order detail lines.
                    // ReceiptAmount comes from BaseDeferredAmount through Convert.ToDecimal.
                    order = new OrderSummary()
                    {
                        BalanceAmount = oOrder.OrderBalance,
                        BillAddress = AddressLabel,
                        CurrencyCode = oOrder.CurrencyCodeString,
                        MemberSavingsAmount = oOrder.TotalDiscountAmount,
                        NumberOfItems = (short)oOrder.Details.Count,
                        OrderNumber = oOrder.OrderNumber,
                        OrderDate = oOrder.OrderDate,
                        PartialCrediCardNumber = RecInfo.CreditCardIssuerNumber,
                        ReceiptAmount = Convert.ToDecimal(RecInfo.BaseDeferredAmount),
                        ReceiptCurrency = RecInfo.CurrencyCode,
                        ReceiptDate = RecInfo.ReceiptDate,
                        ReceiptType = RecInfo.ReceiptTypeCode,
                        ShipAddress = oMaster.ShipAddressDetailInfo.AddressLabelWithoutAddressTypeCode,
                        ShippingAmount = oOrder.TotalShippingAmount,
                        ShipViaCode = shipViaDescription,
                        TaxAmount = oOrder.TotalTaxAmount,
                        TotalAmount = oOrder.TotalOrderAmount,
                        Products = products,
                        Coupons = coupondetails,
                        OrderTrackNo = "",
                    };
                    HttpContext.Current.Session["OrderProducts"] = order;

                    return new MessageResult() { Status = true };
                }
                else
                {
                    return new MessageResult() { Status = false, ErrorMessage = "Error, order does not exist" };
                }
            }
            catch (Exception)
            {
                // The exception is rethrown, so callers must handle failures here themselves,
                // unlike APIMyCartPayOrder.
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Returns the read-only ECD detail list filtered to one order number. A null orderno
        /// throws a NullReferenceException at ToString, which is rethrown.
        /// </summary>
        public static IOrderDetailECDInfoList GetECDFileLinks(string orderno)
        {
            try
            {
                // The collection is filled from the store only after the filter is added, so the
                // filter must be set before Fill.
                IOrderDetailECDInfoList orderecd = (IOrderDetailECDInfoList)Global.GetCollectionReadOnly(OrgId, OrgUnitId, Enumerations.NamespaceEnum.Order, "OrderDetailECDInfoList");
                orderecd.Filter.Add("OrderNumber", orderno.ToString());
                orderecd.Fill();

                return orderecd;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists every ECD download record billed to a master customer as ECDFileInfo items, in
        /// collection order. The result is empty when nothing matches, and any exception is
        /// rethrown.
        /// </summary>
        public static List<ECDFileInfo> GetOrderedECDFileLinks(string masterid)
        {
            try
            {
                IOrderDetailECDInfoList orderecd = (IOrderDetailECDInfoList)Global.GetCollectionReadOnly(OrgId, OrgUnitId, Enumerations.NamespaceEnum.Order, "OrderDetailECDInfoList");
                // Filters by bill-to master customer, not by order, so records from every order of
                // that customer are returned.
                orderecd.Filter.Add("BillMasterCustomerId", masterid.ToString());
                orderecd.Fill();

                List<ECDFileInfo> files = new List<ECDFileInfo>();

                if (orderecd != null && orderecd.Count > 0)
                {
                    for (int i = 0; i < orderecd.Count; i++)
                    {
                        // Only the first file detail of each ECD line is read. A line with no file
                        // details throws and is rethrown. Remaining downloads equal allowed minus
                        // downloaded, so 5 allowed and 2 downloaded gives 3.
                        files.Add(new ECDFileInfo
                        {
                            DocumentTitle = orderecd[i].DCDFileDetails[0].DocumentTitle,
                            DownloadsAllowed = orderecd[i].DCDFileDetails[0].DownloadsAllowed,
                            DownloadsCount = orderecd[i].DownloadCount,
                            DownloadsRemaining = orderecd[i].DCDFileDetails[0].DownloadsAllowed - orderecd[i].DownloadCount,
                            DownloadUntilDate = orderecd[i].DownloadUntilDate,
                            FileId = orderecd[i].DCDFileDetails[0].FileId,
                            FileName = orderecd[i].DCDFileDetails[0].FileName,
                            FileStatus = orderecd[i].StatusString,
                            LimitedDownloadsFlag = orderecd[i].DCDFileDetails[0].LimitedDownloadsFlag,
                            NumberOfDownloadsPurchased = orderecd[i].NumberOfDownloadsPurchased,
                            OrderDate = orderecd[i].OrderDetail.OrderDate,
                            OrderLineNumber = orderecd[i].OrderDetail.OrderLineNumber,
                            OrderNumber = orderecd[i].OrderDetail.OrderNumber,
                            OrderValidFrom = orderecd[i].DCDFileDetails[0].ValidFrom,
                            OrderValidTo = orderecd[i].DCDFileDetails[0].ValidTo,
                            ProductId = orderecd[i].DCDFileDetails[0].ProductId,
                            ProductImage = ""
                        });
                    }
                }

                // An empty list comes back when the query finds no records.
                return files;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
