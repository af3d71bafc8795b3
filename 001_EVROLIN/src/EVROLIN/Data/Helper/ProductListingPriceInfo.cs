namespace EVROLIN.Data.Helper
{
    /// <summary>
    /// One rate of a listed product as text. FormattedRateCodePrice ends with "|" and the rate
    /// structure.
    /// </summary>
    public class ProductListingPriceInfo
    {
        public string FormattedPrice { get; set; }
        public string FormattedRateCodePrice { get; set; }
    }
}
