// Stand-in for Prime31's Google Play billing plug-in: the store's description of a product.
namespace Prime31
{
    public class GoogleSkuInfo
    {
        public string productId;
        public string price;
        public string priceCurrencyCode;
    }
}
