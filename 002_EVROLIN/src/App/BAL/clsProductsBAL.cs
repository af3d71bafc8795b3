/*
 * Handles product, wish-list, favourite and recently-viewed operations for the catalogue pages,
 * each one a call on clsProductsDAL wrapped in the same try/catch. When an exception occurs, the
 * error is written to AppLog with a date taken when this object was built, and the method returns
 * a failure value instead of throwing: null for reads and -101 for the integer-returning writes.
 * Callers therefore check for null or -101 rather than catch exceptions.
 */
using System;
using App.BO;
using Shopping.Data;
using System.Collections.Generic;

namespace App.BAL
{
    public class clsProductsBAL
    {
        private clsProductsDAL objDAL => new clsProductsDAL();   // a new DAL per call: each DAL call disposes its connection

        /// <summary>
        /// Set once in the constructor from local time using the current culture's format. Every
        /// log entry from this instance carries that construction time, not the time of the error.
        /// </summary>
        private string USDate;

        public clsProductsBAL()
        {
            USDate = DateTime.Now.ToString();
        }

        public Items GetItems()
        {

            try
            {
                // An exception raised either while creating the DAL or during the call itself
                // lands in the catch below.
                return objDAL.GetItems();
            }
            catch (Exception ex)
            {
                // Null is returned on failure.
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        public List<Product> GetProducts(string SearchCondition)
        {
            try
            { return objDAL.GetProducts(SearchCondition); }
            catch (Exception ex)
            {
                // The log text starts with a line feed and then a carriage return, followed by the
                // date and an "Error : " label. The exception and this class's type are passed as
                // separate arguments.
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// This overload looks up one product by numeric id, while the string overload takes a
        /// search condition and returns a list.
        /// </summary>
        public Product GetProducts(long ProductId)
        {
            try
            {
                return objDAL.GetProducts(ProductId);
            }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }


        //Save Wish List
        public int SaveWishList(long ProductId, string CustomerID, int OperationType)
        {
            try
            { return objDAL.SaveWishList(ProductId, CustomerID, OperationType); }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // -101 marks an exception; any other value comes straight from the DAL.
                return -101;
            }
        }

        public List<Product> GetWishListItems(string CustomerID)
        {
            try
            { return objDAL.GetWishListItems(CustomerID); }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        public List<UmbrellaSubProduct> GetUmbrellProducts(long ProductId)
        {
            try
            { return objDAL.GetUmbrellProducts(ProductId); }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        public SubProductList GetSubProductDetails(long ProductId)
        {
            try
            { return objDAL.GetSubProductDetails(ProductId); }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }


        /// <summary>
        /// Gets the related items.
        /// </summary>
        /// <param name="productid">The product id.</param>
        /// <returns></returns>
        public List<Product> GetRelatedItems(int productid)
        {
            try
            {
                // Takes an int id, while the single-product lookups in this class take a long.
                return objDAL.GetRelatedItems(productid);
            }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Gets the Favourites.
        /// </summary>
        /// <param name="masterid">The master customer id.</param>
        /// <returns></returns>
        public List<FavouriteProduct> GetFavouriteItems(string masterid)
        {
            try
            {
                return objDAL.GetFavouriteItems(masterid);
            }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Gets the Recently Viewed Items.
        /// </summary>
        /// <param name="masterid">The master customer id.</param>
        /// <param name="productid">The product id.</param>
        /// <returns></returns>
        public List<LastViewedProduct> GetRecentlyViewedItems(string masterid, int productid)
        {
            try
            {
                return objDAL.GetRecentlyViewedItems(masterid, productid);
            }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }


        public List<PWCReview> GetProductReviews(Identity identity, string comments, int productId, short starRating, string SortDirection)
        {
            try
            {
                // Returns null without calling the DAL, whatever the arguments.
                return null;
            }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        public ShareProduct GetProductDetails(long ProductId)
        {
            try
            {
                return objDAL.GetProductDetails(ProductId);
            }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        //Remove Favourite Item
        public int RemoveFavouriteItem(string productid, string CustomerID)
        {
            try
            { return objDAL.RemoveFavouriteItem(productid, CustomerID); }
            catch (Exception ex)
            {
                AppLog.Write((Convert.ToChar(10).ToString() + Convert.ToChar(13)) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // Returns -101 on an exception, the same failure value as SaveWishList.
                return -101;
            }
        }
    }
}
