/*
 * Request body holding a callback string and a Filter object.
 */
namespace SecurOSPlugin
{
    public class SecurOSRequest
    {
        public string callback { get; set; }
        public Filter filter { get; set; }
    }
}
