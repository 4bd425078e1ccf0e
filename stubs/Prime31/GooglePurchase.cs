// Stand-in for Prime31's Google Play billing plug-in: a purchase the store reports.
namespace Prime31
{
    public class GooglePurchase
    {
        public string orderId;
        public string productId;
        public string signature;
        public string originalJson;
    }
}
