/*
 * Holds a detection's own link and its image link as strings.
 */
namespace SecurOSPlugin
{
    public class Links
    {
        public string _self { get; set; }
        public string detection_image { get; set; }
    }
}
