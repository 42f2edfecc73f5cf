/*
 * Holds action, id and type strings used in requests and responses.
 */
namespace SecurOSPlugin
{
    public class Filter
    {
        public string action { get; set; }
        public string id { get; set; }
        public string type { get; set; }
    }
}
