/*
 * Returns fixed values for review operations without using their inputs: FlagReview and
 * CreateReview return 0, and GetReviews sets totalCount and averageRating to 0 and returns null.
 */
using System;
using System.Collections.Generic;
using App.BO;

namespace App.BAL.Providers
{
    public class ProductProvider
    {
        public int FlagReview(Identity identity, long productStarRatingId)
        {
            return 0;
        }

        public Int64? CreateReview(Identity identity, string comments, int productId, short starRating)
        {
            return 0;
        }

        public List<PWCReview> GetReviews(string productId, int pageSize, int startIndex, string sort, out int totalCount, out decimal averageRating)
        {
            totalCount = 0;
            averageRating = 0;
            return null;
        }
    }
}
