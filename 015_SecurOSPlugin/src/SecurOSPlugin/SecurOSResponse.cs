/*
 * Response shape: Data repeats the callback and filter and adds an id; SecurOSResponse wraps it
 * with a status.
 */
namespace SecurOSPlugin
{
    public class Data
    {
        public string callback { get; set; }
        public Filter filter { get; set; }
        public string id { get; set; }
    }

    public class SecurOSResponse
    {
        public Data data { get; set; }
        public string status { get; set; }
    }
}
