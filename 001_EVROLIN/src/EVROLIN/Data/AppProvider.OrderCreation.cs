using App.BO;
using Shopping.Data;
using Shopping.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TIMSS.API.OrderInfo;
using TIMSS.API.WebInfo;
using TIMSS.Enumerations;

namespace EVROLIN.Data
{
    public partial class AppProvider
    {

        #region Create and Update Order
        /// <summary>
        /// Adds each entry as a cart row, with its sub-products under it, and then creates one
        /// order from the cart. A null or empty list returns the generic failure message.
        /// </summary>
        public static MessageResult APICreateOrder(List<OrderEntryParameters> OrderParams)
        {
            try
            {

                if (OrderParams != null && OrderParams.Count > 0)
                {
                    //CreateOrderViaAPI
                    for (int item = 0; item < OrderParams.Count; item++)
                    {
                        // The id is reset for each entry, so a failed add stops only that entry's
                        // sub-products.
                        long WebShoppingCartItemId = 0;
                        if (OrderParams[item] != null)
                        {
                            // The emergency contact is saved only from the first entry. The
                            // contacts on later entries are ignored in this method, whereas
                            // APIUpdateOrder saves them for every entry.
                            if (item == 0)
                            {
                                // added ec
                                if (OrderParams[item].EmergencyContact != null)
                                {
                                    SaveDemographicEC(OrderParams[item].MasterCustomerId, OrderParams[item].SubCustomerId, "MTG_EC", "NAME", OrderParams[item].EmergencyContact.ContactName);
                                    SaveDemographicEC(OrderParams[item].MasterCustomerId, OrderParams[item].SubCustomerId, "MTG_EC", "RELATIONSHIP", OrderParams[item].EmergencyContact.Relationship);
                                    SaveDemographicEC(OrderParams[item].MasterCustomerId, OrderParams[item].SubCustomerId, "MTG_EC", "PHONE", OrderParams[item].EmergencyContact.PhoneNumber);
                                }

                                //Added to AddToWebShoppingCart
                                WebShoppingCartItemId = AddToWebShoppingCart(OrderParams[item].ProductId, 0, OrderParams[item].MasterCustomerId, OrderParams[item].MasterCustomerId, null, 0, OrderParams[item].Badges);
                            }
                            else
                            {
                                //Added to AddToWebShoppingCart
                                WebShoppingCartItemId = AddToWebShoppingCart(OrderParams[item].ProductId, 0, OrderParams[item].MasterCustomerId, OrderParams[item].MasterCustomerId, null, 0, OrderParams[item].Badges);
                            }

                            // Sub-products are added only when the parent's cart row was created,
                            // and they carry the parent's cart item id so that they are grouped
                            // under it.
                            if (WebShoppingCartItemId > 0)
                            {
                                if (OrderParams[item].SubProducts != null && OrderParams[item].SubProducts.Count > 0)
                                {
                                    long WebShoppingCartItemIdForSub = 0;
                                    foreach (var subProduct in OrderParams[item].SubProducts)
                                    {
                                        WebShoppingCartItemIdForSub = AddToWebShoppingCart(subProduct.ProductId, WebShoppingCartItemId, OrderParams[item].MasterCustomerId, OrderParams[item].MasterCustomerId, null, 0, subProduct.Badges);
                                    }
                                }
                            }
                        }
                    }
                    // The order is created once from the cart rows above and kept in the session,
                    // where the review's summary and the payment read it.
                    CreateOrderFromShoppingCart(OrderParams[0].MasterCustomerId, 0, null, null, null, null, null, true, null, null);
                    return new MessageResult { Status = true };
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged at debug level, and their message is returned to the
                // caller as the error.
                new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + e.Message);
                return new MessageResult
                {
                    Status = false,
                    ErrorMessage = e.Message
                };
            }
            new LogWriter(LogWriter.Level.Debug, "APICreateOrder End");
            return new MessageResult
            {
                Status = false,
                ErrorMessage = GenericMessage
            };
        }



        /// <summary>
        /// Reconciles an existing order with the entries given. Lines no longer requested are
        /// removed, missing lines and sub-products are added and their badges set, and then the
        /// order is validated and saved.
        /// </summary>
        public static MessageResult APIUpdateOrder_Old(string OrderNo, List<OrderEntryParameters> OrderParams)
        {
            try
            {
                HttpContext currentSessionData = HttpContext.Current;
                // The session order is cleared first. It is set again only after a successful
                // save, so any failure leaves no order in the session.
                currentSessionData.Session["OrderMasters"] = null;
                if (OrderParams != null && OrderParams.Count > 0)
                {
                    IOrderMasters OrderMasters = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderMasters");
                    OrderMasters.Filter.Add("OrderNumber", OrderNo);
                    OrderMasters.Fill();
                    if (!string.IsNullOrEmpty(OrderNo))
                    {
                        if (OrderParams != null && OrderParams.Count > 0)
                        {

                            var webShoppingcartItems = GetShoppingCartAPI(OrderParams[0].MasterCustomerId, 0, null, OrderNo);
                            if (OrderMasters != null && OrderMasters.Count > 0 && OrderMasters[0].Details != null && OrderMasters[0].Details.Count > 0)
                            {
                                for (int i = 0; i < OrderMasters[0].Details.Count; i++)
                                {
                                    // A detail is kept when its product id matches any top-level
                                    // entry or any sub-product entry. The customer is not compared
                                    // here, unlike the matching further down.
                                    var keepRow = OrderParams.Exists(x => x.ProductId == OrderMasters[0].Details[i].ProductId);
                                    if (!keepRow)
                                    {
                                        keepRow = OrderParams.Exists(x => x.SubProducts != null && x.SubProducts.Exists(s => s.ProductId == OrderMasters[0].Details[i].ProductId));
                                    }
                                    if (!keepRow)
                                    {
                                        //Remove from WebShopping
                                        long productIdToBeDeleted = OrderMasters[0].Details[i].ProductId;
                                        int OrderLineNo = OrderMasters[0].Details[i].OrderLineNumber;
                                        OrderMasters[0].Details.Remove(OrderMasters[0].Details[i]);
                                        var removeResult = RemoveWebShoppingCartItemByOrderNo(productIdToBeDeleted, OrderParams[0].MasterCustomerId, OrderParams[0].MasterCustomerId, OrderNo, OrderLineNo);
                                        // Remove shifts the next detail down into index i, so i is
                                        // stepped back to look at that same index again. Without
                                        // this, the row after each removed row would be skipped.
                                        i--;
                                    }
                                }
                            }
                            // This first save writes the removals before any lines are added, and
                            // it runs only when the collection is valid.
                            bool isValidResult = OrderMasters.IsValid();
                            bool isSave = false;
                            if (isValidResult)
                                isSave = OrderMasters.Save();
                            if (!isSave && OrderMasters.ValidationIssues.Count > 0)
                            {
                            }

                            foreach (OrderEntryParameters orderParam in OrderParams)
                            {
                                IOrderDetail OrderDetail = null;
                                var isProductAlreadyExitInOrder = false;
                                long wsItemId = 0;
                                if (OrderMasters != null && OrderMasters.Count > 0 && OrderMasters[0].Details != null && OrderMasters[0].Details.Count > 0)
                                {
                                    foreach (var orderDetail in OrderMasters[0].Details)
                                    {
                                        // An existing line is reused only when the product, the
                                        // ship master customer and the ship sub customer all
                                        // match. The same product for another attendee counts as a
                                        // new line.
                                        if (orderParam.ProductId == orderDetail.ProductId && orderParam.MasterCustomerId == orderDetail.ShipMasterCustomerId && orderParam.SubCustomerId == orderDetail.ShipSubCustomerId)
                                        {
                                            OrderDetail = orderDetail;
                                            isProductAlreadyExitInOrder = true;
                                            break;
                                        }
                                    }
                                }

                                if (!isProductAlreadyExitInOrder)
                                {
                                    // A new line is created only for products with no matching
                                    // line. Rate and ship-to customer are then set on both new and
                                    // reused lines.
                                    OrderDetail = OrderMasters[0].Details.AddNew();
                                    OrderDetail.ProductId = orderParam.ProductId;
                                }

                                if (OrderDetail != null)
                                {
                                    OrderDetail.RateStructure = OrderDetail.RateStructure.List[orderParam.RateStructure].ToCodeObject();
                                    OrderDetail.RateCode = OrderDetail.RateCode.List[orderParam.RateCode].ToCodeObject();
                                    OrderDetail.ShipMasterCustomerId = orderParam.MasterCustomerId;
                                    OrderDetail.ShipSubCustomerId = Convert.ToInt32(orderParam.SubCustomerId);
                                }
                                bool wsfindProduct = false;
                                for (int i = 0; i < webShoppingcartItems.Count; i++)
                                {
                                    if (webShoppingcartItems[i].ProductId == orderParam.ProductId)
                                    {
                                        wsItemId = webShoppingcartItems[i].WebShoppingCartItemId;
                                        wsfindProduct = true;
                                        break;
                                    }
                                }
                                if (!wsfindProduct)
                                {
                                    // The new cart row takes the line number of the order's most
                                    // recent detail, which here is the one just added by AddNew.
                                    wsItemId = AddToWebShoppingCart(orderParam.ProductId, 0, orderParam.MasterCustomerId, orderParam.MasterCustomerId, OrderMasters[0].OrderNumber, OrderMasters[0].Details[OrderMasters[0].Details.GetMostRecentItemIndex].OrderLineNumber, null);
                                    wsfindProduct = false;
                                }
                                //Add to badges

                                if (orderParam.Badges != null && orderParam.Badges.Count > 0)
                                {
                                    List<OrderEntryParametersForBadges> lstOrderEntryParametersForBadges = new List<OrderEntryParametersForBadges>();
                                    if (orderParam.Badges != null)
                                    {
                                        // The line's existing badges are replaced. Only badges
                                        // whose ProductId equals this entry's product are added
                                        // back.
                                        OrderDetail.Badges.RemoveAll();
                                        foreach (var b in orderParam.Badges)
                                        {
                                            if (orderParam.ProductId == b.ProductId)
                                            {
                                                var obadge = OrderDetail.Badges.AddNew();
                                                obadge.OrderLineNumber = OrderDetail.RelatedLineNumber;
                                                obadge.Nickname = b.NickName;
                                                obadge.FirstName = b.FirstName;
                                                obadge.LastName = b.LastName;
                                                obadge.FullName = b.FullName;
                                                obadge.CompanyName = b.Company;
                                                obadge.City = b.City;
                                                obadge.State = b.State;
                                            }
                                        }
                                    }
                                }

                                //Add and Update the sub Products
                                foreach (var subProduct in orderParam.SubProducts ?? new List<SubProductOrderEntryParameters>())
                                {
                                    //Add Sub Products
                                    var childExitInOrder = false;
                                    wsfindProduct = false;
                                    foreach (var orderDetail in OrderMasters[0].Details)
                                    {
                                        if (subProduct.ProductId == orderDetail.ProductId)
                                            {
                                            childExitInOrder = true;
                                            break;
                                        }
                                    }
                                    // A sub-product is skipped when any detail in the order
                                    // already has that product id, whatever customer it ships to.
                                    // Otherwise it is added with quantity 1.
                                    if (!childExitInOrder)
                                    {
                                        OrderMasters[0].AddSubProduct(subProduct.ProductId, 1);
                                    }

                                    for (int i = 0; i < webShoppingcartItems.Count; i++)
                                    {
                                        if (webShoppingcartItems[i].ProductId == subProduct.ProductId)
                                        {
                                            wsfindProduct = true;
                                            break;
                                        }
                                    }
                                    if (!wsfindProduct)
                                    {
                                        var subWsItemsId = AddToWebShoppingCart(subProduct.ProductId, wsItemId, orderParam.MasterCustomerId, orderParam.MasterCustomerId, OrderMasters[0].OrderNumber, OrderMasters[0].Details[OrderMasters[0].Details.GetMostRecentItemIndex].OrderLineNumber, null);
                                        wsfindProduct = false; // reset this to false.
                                    }
                                }
                            }
                        }


                    }

                    // Validation issues are joined with one message per line and returned to the
                    // caller.
                    bool isValid = OrderMasters.Validate();
                    if (!isValid && OrderMasters.ValidationIssues.Count > 0)
                    {
                        string errorMessage = string.Empty;
                        for (int i = 0; i <= OrderMasters.ValidationIssues.Count - 1; i++)
                        {
                            errorMessage = errorMessage + OrderMasters.ValidationIssues[i].Message + Environment.NewLine;
                        }
                        new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + errorMessage);
                        return new MessageResult
                        {
                            Status = false,
                            ErrorMessage = errorMessage
                        };
                    }
                    else
                    {
                        bool isSave = OrderMasters.Save();

                        if (!isSave && OrderMasters.ValidationIssues.Count > 0)
                        {
                            string errorMessage = string.Empty;
                            for (int i = 0; i <= OrderMasters.ValidationIssues.Count - 1; i++)
                            {
                                errorMessage = errorMessage + OrderMasters.ValidationIssues[i].Message + Environment.NewLine;
                            }
                            new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + errorMessage);
                            return new MessageResult
                            {
                                Status = false,
                                ErrorMessage = errorMessage
                            };
                        }
                        else
                        {
                            HttpContext updatedSessionData = HttpContext.Current;
                            // The saved order is stored for PrepareCartOrderSummary, which reads
                            // it under the same key.
                            updatedSessionData.Session["OrderMasters"] = OrderMasters;
                            return new MessageResult
                            {
                                Status = true
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + e.Message);
                return new MessageResult
                {
                    Status = false,
                    ErrorMessage = e.Message
                };
            }
            new LogWriter(LogWriter.Level.Debug, "APICreateOrder End");
            return new MessageResult
            {
                Status = false,
                ErrorMessage = GenericMessage
            };
        }

        /// <summary>
        /// Reconciles an existing order with the entries given. Lines no longer requested are
        /// removed from the order and from the cart, and new products and sub-products are added as
        /// cart rows tied to the order number.
        /// </summary>
        public static MessageResult APIUpdateOrder(string OrderNo, List<OrderEntryParameters> OrderParams)
        {
            try
            {
                HttpContext currentSessionData = HttpContext.Current;
                // The session order is cleared first, so every exit from this method, including
                // exceptions, leaves no order in the session for PrepareCartOrderSummary.
                currentSessionData.Session["OrderMasters"] = null;
                if (OrderParams != null && OrderParams.Count > 0)
                {
                    IOrderMasters OrderMasters = (IOrderMasters)TIMSS.Global.GetCollection(OrgId, OrgUnitId, NamespaceEnum.OrderInfo, "OrderMasters");
                    OrderMasters.Filter.Add("OrderNumber", OrderNo);
                    OrderMasters.Fill();
                    // An empty order number, or no order matching it, returns "Order Not Exists!".
                    if (!string.IsNullOrEmpty(OrderNo) && OrderParams != null && OrderParams.Count > 0 && (OrderMasters != null && OrderMasters.Count > 0))
                    {
                        //Remove Product from current order if it does not exists in the structure
                        // Get the WSC id
                        var webShoppingcartItems = GetShoppingCartAPI(OrderParams[0].MasterCustomerId, 0, null, null);
                        if (OrderMasters != null && OrderMasters.Count > 0 && OrderMasters[0].Details != null && OrderMasters[0].Details.Count > 0)
                        {
                            for (int i = 0; i < OrderMasters[0].Details.Count; i++)
                            {
                                // A detail is kept when its product id matches any top-level entry
                                // or any sub-product entry. The customer is not compared here,
                                // unlike the matching further down.
                                var keepRow = OrderParams.Exists(x => x.ProductId == OrderMasters[0].Details[i].ProductId);
                                if (!keepRow)
                                {
                                    keepRow = OrderParams.Exists(x => x.SubProducts != null && x.SubProducts.Exists(s => s.ProductId == OrderMasters[0].Details[i].ProductId));
                                }
                                if (!keepRow)
                                {
                                    //Remove from WebShopping
                                    long productIdToBeDeleted = OrderMasters[0].Details[i].ProductId;
                                    int OrderLineNo = OrderMasters[0].Details[i].OrderLineNumber;
                                    OrderMasters[0].Details.Remove(OrderMasters[0].Details[i]);
                                    var removeResult = RemoveWebShoppingCartItemByOrderNo(productIdToBeDeleted, OrderParams[0].MasterCustomerId, OrderParams[0].MasterCustomerId, OrderNo, OrderLineNo);
                                    // Remove shifts the next detail down into index i, so i is
                                    // stepped back to look at that same index again. Without this,
                                    // the row after each removed row would be skipped.
                                    i--;
                                }
                            }
                        }

                        // New cart rows are numbered after the order's most recent line and the
                        // counter advances once per row added, parents and sub-products alike, in
                        // list order. If the most recent line is 4, a new parent gets 5 and its
                        // two new sub-products get 6 and 7.
                        var lineNumber = OrderMasters[0].Details[OrderMasters[0].Details.GetMostRecentItemIndex].OrderLineNumber + 1;

                        foreach (OrderEntryParameters orderParam in OrderParams)
                        {

                            if (orderParam.EmergencyContact != null)
                            {
                                // added ec                                
                                SaveDemographicEC(orderParam.MasterCustomerId, orderParam.SubCustomerId, "MTG_EC", "NAME", orderParam.EmergencyContact.ContactName);
                                SaveDemographicEC(orderParam.MasterCustomerId, orderParam.SubCustomerId, "MTG_EC", "RELATIONSHIP", orderParam.EmergencyContact.Relationship);
                                SaveDemographicEC(orderParam.MasterCustomerId, orderParam.SubCustomerId, "MTG_EC", "PHONE", orderParam.EmergencyContact.PhoneNumber);
                            }

                            IOrderDetail OrderDetail = null;
                            var isProductAlreadyExitInOrder = false;
                            long wsItemId = 0;
                            if (OrderMasters != null && OrderMasters.Count > 0 && OrderMasters[0].Details != null && OrderMasters[0].Details.Count > 0)
                            {
                                foreach (var orderDetail in OrderMasters[0].Details)
                                {
                                    // An existing line is reused only when the product, the ship
                                    // master customer and the ship sub customer all match. The
                                    // same product for another attendee counts as a new line.
                                    if (orderParam.ProductId == orderDetail.ProductId && orderParam.MasterCustomerId == orderDetail.ShipMasterCustomerId && orderParam.SubCustomerId == orderDetail.ShipSubCustomerId)
                                    {
                                        OrderDetail = orderDetail;
                                        isProductAlreadyExitInOrder = true;
                                        break;
                                    }
                                }
                            }
                            if (!isProductAlreadyExitInOrder)
                            {
                                // A cart row is added only for products that have no matching line
                                // yet. Lines that already match are left as they are, including
                                // their badges.
                                wsItemId = AddToWebShoppingCart(orderParam.ProductId, 0, orderParam.MasterCustomerId, orderParam.MasterCustomerId, OrderNo, lineNumber++, orderParam.Badges);
                            }

                            if (orderParam.SubProducts != null && orderParam.SubProducts.Count > 0)
                            {
                                foreach (var subProduct in orderParam.SubProducts)
                                {
                                    //Add Sub Products
                                    bool childExitInOrder = false;
                                    foreach (var orderDetail in OrderMasters[0].Details)
                                    {
                                        if (subProduct.ProductId == orderDetail.ProductId)
                                        {
                                            childExitInOrder = true;
                                            break;
                                        }
                                    }

                                    // A sub-product is skipped when any detail in the order
                                    // already has that product id, whatever customer it ships to.
                                    if (!childExitInOrder)
                                    {
                                        var subWsItemsId = AddToWebShoppingCart(subProduct.ProductId, OrderDetail != null ? OrderDetail.ProductId : wsItemId, orderParam.MasterCustomerId, orderParam.MasterCustomerId, OrderMasters[0].OrderNumber, lineNumber++, subProduct.Badges);
                                    }
                                }
                            }
                        }

                        return new MessageResult
                        {
                            Status = true
                        };


                    }
                    else
                    {
                        return new MessageResult
                        {
                            Status = false,
                            ErrorMessage = "Order Not Exists!"
                        };
                    }

                }
            }
            catch (Exception e)
            {
                new LogWriter(LogWriter.Level.Debug, "APICreateOrder result:\n" + e.Message);
                return new MessageResult
                {
                    Status = false,
                    ErrorMessage = e.Message
                };
            }
            new LogWriter(LogWriter.Level.Debug, "APICreateOrder End");
            return new MessageResult
            {
                Status = false,
                ErrorMessage = GenericMessage
            };
        }


        /// <summary>
        /// Builds the OrderSummary for the order held in the session, stores it under
        /// "OrderProducts", and then empties the user's cart. Any exception is swallowed, and the
        /// session keeps whatever was set before the failure.
        /// </summary>
        public static void PrepareCartOrderSummary()
        {
            try
            {
                HttpContext currentSessionData = HttpContext.Current;
                var Order = currentSessionData.Session["OrderMasters"] as IOrderMasters;


                // When there is no order in the session, nothing is built and the cart is left as
                // it is.
                if (Order != null && Order.Count > 0)
                {

                    List<CouponDetails> lstCouponDetails = new List<CouponDetails>();
                    IOrderMaster OM = Order[0];

                    var webItem = GetWebShoppingCartItems(OM.BillMasterCustomerId, OM.BillSubCustomerId, null, null);
                    List<CartProduct> ListOfProduct = new List<CartProduct>();
                    IOrderDetails mainItems = OM.Details;
                    IOrderDetailECDInfoList ECDinfo = GetECDFileLinks(OM.OrderNumber);                    

                    for (int i = 0; i < mainItems.Count; i++)
                    {
                        // Non-ECD lines keep these zero defaults, so their downloads remaining
                        // come out as 0 - 0 = 0. For an ECD line with 5 downloads purchased and 2
                        // used, remaining is 3.
                        long? ECDFileId = 0;
                        string ECDFileName = string.Empty;
                        long? ECDNumberOfDownloadsPurchased = 0;
                        long? ECDDownloadCount = 0;
                        DateTime? ECDDownloadUntilDate = null;

                        if (mainItems[i].Subsystem == "ECD")
                        {
                            if (ECDinfo != null && ECDinfo.Count > 0)
                            {
                                // There is no break here, so when several ECD rows share this line
                                // number, the last one wins.
                                for (int j = 0; j < ECDinfo.Count; j++)
                                {
                                    if (ECDinfo[j].OrderLineNumber == mainItems[i].OrderLineNumber)
                                    {
                                        ECDFileId = Convert.ToInt64(ECDinfo[j].FileId);
                                        ECDFileName = ECDinfo[j].FileName;
                                        ECDNumberOfDownloadsPurchased = Convert.ToInt64(ECDinfo[j].NumberOfDownloadsPurchased);
                                        ECDDownloadCount = Convert.ToInt64(ECDinfo[j].DownloadCount);
                                        ECDDownloadUntilDate = Convert.ToDateTime(ECDinfo[j].DownloadUntilDate);
                                    }
                                }
                            }
                        }

                        List<ProductComponent> lstProductComponents = new List<ProductComponent>();
                        for (int k = 0; k < OM.Details.Count; k++)
                        {
                            if (OM.Details[k].RelatedLineNumber != OM.Details[k].OrderLineNumber && OM.Details[k].RelatedLineNumber == mainItems[i].OrderLineNumber)
                            {
                                lstProductComponents.Add(new ProductComponent
                                {
                                    Description = OM.Details[k].Description,
                                    ProductID = OM.Details[k].ProductId
                                });
                            }
                        }
                        // A coupon entry is added for each line that carries a code, so the same
                        // coupon used on two lines is listed twice.
                        if (!string.IsNullOrWhiteSpace(mainItems[i].CouponCode))
                        {
                            lstCouponDetails.Add(new CouponDetails
                            {
                                Code = mainItems[i].Coupon.CouponCode,
                                Description = mainItems[i].Coupon.Description,
                                Amount = mainItems[i].Coupon.CouponAmount

                            });
                        }
                        // This looks at the first cart row with the same product id. IsOldItem is
                        // true when there is no such row or when that row has no order number.
                        var hasOrderNumber = webItem.Cast<IWebShoppingCartItem>().Where(cartItem => cartItem.ProductId == mainItems[i].ProductId).Select(cartItem => cartItem.OrderNumber).FirstOrDefault() != null ? true : false;
                        var productImage = string.Empty;
                        ListOfProduct.Add(new CartProduct
                        {
                            IsOldItem = !hasOrderNumber,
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
                            Components = lstProductComponents,
                            ProductImage = productImage,
                            ECDFileId = ECDFileId,
                            ECDFileName = ECDFileName,
                            ECDDownloadsAllowed = ECDNumberOfDownloadsPurchased,
                            ECDDownloadsCount = ECDDownloadCount,
                            ECDDownloadsRemaining = ECDNumberOfDownloadsPurchased - ECDDownloadCount,
                            ECDDownloadUntilDate = ECDDownloadUntilDate,
                            ParentProduct = mainItems[i].ParentProduct,
                            ProductCode = mainItems[i].ProductCode,
                            ProductClassCode=mainItems[i].Product.ProductClassCodeString,
                            ProductTypeCode= mainItems[i].ProductTypeCodeString
                        });
                    }

                    string billAddress = string.Empty;
                    if (OM.BillAddressInfo != null)
                    {
                        if (OM.BillAddressInfo.Details != null && OM.BillAddressInfo.Details.Count > 0)
                        {
                            billAddress = OM.BillAddressInfo.Details[0].AddressLabelWithoutAddressTypeCode;
                        }
                    }
                    string shipViaCode = string.Empty;



                    var codeInfos = APIGetAppCodes("ORD", "SHIP_VIA");
                    if (codeInfos != null && codeInfos.Count > 0)
                    {
                        // The ship-via description is taken from the first detail only.
                        var codeInfo = codeInfos.Where(x => x.Code == OM.Details[0].ShipViaCodeString).FirstOrDefault();
                        if (codeInfo != null)
                            shipViaCode = codeInfo.Description;

                    }

                    // NumberOfItems counts the cart rows read for the billing customer, not the
                    // order details.
                    OrderSummary order = new OrderSummary
                    {
                        BalanceAmount = OM.OrderBalance,
                        BillAddress = billAddress,
                        CurrencyCode = OM.CurrencyCodeString,
                        MemberSavingsAmount = OM.TotalDiscountAmount,
                        NumberOfItems = (short)webItem.Count,
                        OrderNumber = OM.OrderNumber,
                        OrderDate = OM.OrderDate,
                        PartialCrediCardNumber = "",
                        ReceiptAmount = decimal.Zero,
                        ReceiptCurrency = "",
                        ReceiptDate = DateTime.Now,
                        ReceiptType = "",
                        ShipAddress = OM.ShipAddressDetailInfo.AddressLabelWithoutAddressTypeCode,
                        ShippingAmount = OM.TotalShippingAmount,
                        ShipViaCode = shipViaCode,
                        TaxAmount = OM.TotalTaxAmount,
                        TotalAmount = OM.TotalOrderAmount,
                        Products = ListOfProduct,
                        Coupons = lstCouponDetails,
                        OrderTrackNo = ""
                    };



                    // The summary replaces the cart's session data. The cart product keys are
                    // cleared so that the next request starts empty.
                    HttpContext.Current.Session["OrderProducts"] = order;
                    HttpContext.Current.Session["AddToCartProducts"] = null;
                    HttpContext.Current.Session["CustomItems"] = null;
                    // The cart rows are removed only after the summary is built, because the
                    // IsOldItem flags above are read from those same rows.
                    var deleteResult = RemoveExistingShoppingCartItemsForCurrentUser(OM.BillMasterCustomerId, false);

                }



            }
            catch (Exception)
            {

            }
        }



    }
}
#endregion
