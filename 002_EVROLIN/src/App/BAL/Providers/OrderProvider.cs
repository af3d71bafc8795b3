/*
 * Provides order-side reads for the account pages: web cart items, paged order history and
 * searches, downloadable file links, file bytes, an order summary and coupon application. Each
 * method forwards to AppProvider, either statically or through a new instance per call, and
 * returns its result unchanged, so paging, search and null behavior are decided in AppProvider.
 */
using App.BO;
using Shopping.Data;
using System.Collections.Generic;
using System;

namespace App.BAL.Providers
{
    public class OrderProvider
    {

        public static List<Cart> GetWebCartItems(string MasterCustomerID)
        {
            // Uses a fixed sub-customer id of 0 and a null third argument.
            return AppProvider.GetWebCartItems(MasterCustomerID, 0, null);

        }

        /// <summary>
        /// Get list of order progress and history
        /// </summary>
        /// <param name="MasterCustomerID"></param>
        /// <returns></returns>
        public List<OrderSummary> GetOrderHistroy(string MasterCustomerID, int pageno, int pagesize)
        {
            return new AppProvider().GetOrderHistroy(MasterCustomerID, pageno, pagesize);
        }

        /// <summary>
        /// This is for order search
        /// </summary>
        /// <param name="searchWord"></param>
        /// <returns></returns>
        public List<OrderSummary> GetSearchedOrderHistroy(string searchWord, string searchType, string MasterCustomerID, int pageno, int pagesize)
        {
            return new AppProvider().GetSearchedOrderHistroy(searchWord, searchType, MasterCustomerID, pageno, pagesize);
        }

        public List<OrderSummary> GetOrderReOrder(string ordernumber, string searchType, string MasterCustomerID, int pageno, int pagesize)
        {
            // Reuses the order search with the order number as the search word, so it returns the
            // same as GetSearchedOrderHistroy for equal arguments.
            return new AppProvider().GetSearchedOrderHistroy(ordernumber, searchType, MasterCustomerID, pageno, pagesize);
        }

        public List<OrderSummary> GetSearchedOrderHistroyByDates(string startDate, string endDate, string MasterCustomerID, int pageno, int pagesize)
        {
            // The start and end dates are passed on as strings, without any parsing here.
            return new AppProvider().GetSearchedOrderHistroyByDates(startDate, endDate, MasterCustomerID, pageno, pagesize);
        }

        public List<ECDFileInfo> GetOrderedECDFileLinks(string masterCustomerId)
        {
            return AppProvider.GetOrderedECDFileLinks(masterCustomerId);
        }

        public byte[] DownLoadFile(string filename, string prodid, string fileid, string ordernumber, string orderlinenumber)
        {
            return new AppProvider().DownLoadFile(filename, prodid, fileid, ordernumber, orderlinenumber);
        }

        public OrderSummary GetOrderSummary(string ordernumber, DateTime? orderdate, string masterCustomerId)
        {
            return new AppProvider().GetOrderSummary(ordernumber, orderdate, masterCustomerId);
        }

        public object ApplyCouponforOrder(string coupon)
        {
            // The provider result is returned typed as object.
            return AppProvider.APIApplyPromoCode(coupon);
        }

    }
}
