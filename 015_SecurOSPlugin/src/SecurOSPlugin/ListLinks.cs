/*
 * Holds two link texts, named _self and persons, as settable string properties.
 */
namespace SecurOSPlugin
{
    public class ListLinks
    {
        public string _self { get; set; }
        public string persons { get; set; }
    }
}
