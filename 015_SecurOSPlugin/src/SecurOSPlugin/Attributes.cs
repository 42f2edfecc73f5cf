/*
 * Holds five string attributes of a detection, such as glasses and headwear.
 */
namespace SecurOSPlugin
{
    public class Attributes
    {
        public string facial_hair { get; set; }
        public string glasses { get; set; }
        public string hair_color { get; set; }
        public string hair_type { get; set; }
        public string headwear { get; set; }
    }
}
