/*
 * Sends GET requests by appending a relative path to the base URL, passes the token in a TOKEN
 * header and returns the response body as a string. The client keeps the start of the receipt
 * window per register. Each receipts request covers the span from that register's previous end
 * time, or from the moment the client was created, up to the given end time, and then moves the
 * start forward. Consecutive calls for a register therefore ask for adjoining time spans.
 */
using System;
using System.IO;
using System.Net;

namespace  OFDPlatformPlugin
{
    class OFDHttpClient
    {
        private string m_token;
        private string m_baseUrl;
        private DateTime m_created = DateTime.UtcNow;
        private System.Collections.Concurrent.ConcurrentDictionary<string, DateTime> m_dateFrom = new System.Collections.Concurrent.ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Writes the date and the time joined by %20, the URL-encoded space, so the value can go
        /// straight into the query string.
        /// </summary>
        private const string TIME_ISO = "yyyy'-'MM'-'dd'%20'HH':'mm':'ss";

        public delegate void OnMessageLog(string logStr);
        public event OnMessageLog onEventLog;

        public OFDHttpClient(string baseUrl, string token)
        {
            m_token   = token;
            m_baseUrl = baseUrl;
        }

        public string GetKKTS()
        {
            return sendRequest("kkts");
        }

        public string GetReceipts(string kktRegNumber, DateTime dateTo)
        {
            var request = string.Format("{0}/receipts?dateFrom={1}&dateTo={2}&dataType=1",
                                        kktRegNumber,
                                        m_dateFrom.GetOrAdd(kktRegNumber, m_created).ToLocalTime().ToString(TIME_ISO),
                                        dateTo.ToLocalTime().ToString(TIME_ISO));

            m_dateFrom[kktRegNumber] = dateTo;

            return sendRequest(request);
        }

        private string sendRequest(string requestUri)
        {
            // The path is appended with no separator, so BaseUrl has to end with a slash for
            // requests such as kkts to land under it.
            var request = (HttpWebRequest)WebRequest.Create(m_baseUrl + requestUri);

            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers.Add("TOKEN", m_token);
            // Timeout is 20000 ms. GetResponse throws WebException on a timeout or an error
            // status, and the exception passes to the caller.
            request.Timeout = 20000;

            onEventLog("Http request: " + request.RequestUri.ToString());

            string responseFromServer = string.Empty;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (Stream dataStream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        responseFromServer = reader.ReadToEnd();
                    }
                }
            }

            onEventLog("Http response: " + responseFromServer);

            return responseFromServer;
        }
    }
}
