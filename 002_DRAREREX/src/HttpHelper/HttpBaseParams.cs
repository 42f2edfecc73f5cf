/*
 * Client settings: base URL, timeout in milliseconds, and headers added to every request.
 */
using System.Collections.Generic;

namespace HttpHelper
{
    public class HttpBaseParams
    {
        public string baseUrl { get; set; }
        public int timeout { get; set; }
        public Dictionary<string, string> additionalHeaders { get; set; }
    }
}
