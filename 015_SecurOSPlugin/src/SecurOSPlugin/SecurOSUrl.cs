/*
 * Builds relative API paths; for id "7" the unsubscribe path is "events/subscriptions/7".
 */
namespace SecurOSPlugin
{
    class SecurOSUrl
    {
        public static string SubscriptionsEventUrl() { return "events/subscriptions"; }

        public static string UnSubscriptionsEventUrl(string id) { return SubscriptionsEventUrl() + "/" + id; }
    }
}
