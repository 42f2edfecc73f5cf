/*
 * Settings read from XML by Setup: URL prefix for requests, TOKEN header value and poll delay in
 * milliseconds.
 */
namespace OFDPlatformPlugin
{
    public class OFDSettings
    {
        public string BaseUrl;
        public string Token;
        public int RequestInterval;
    }

    public class Person
    {
        public string Name { get; set; }
        public int? Age { get; set; }
    }
}
