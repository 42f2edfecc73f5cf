/*
 * Per-request method, content type and parameter text for SimpleHttpRequester.
 */
namespace HttpHelper
{
    public class RequestParams
    {
        public string method { get; set; }
        public string contentType { get; set; }
        public string parameters { get; set; }
    }
}
