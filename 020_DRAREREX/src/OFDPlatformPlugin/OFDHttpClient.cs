/*
 * Sends GET requests by appending a relative path to the base URL, passes the token in a TOKEN
 * header and returns the response body as a string. The client keeps the start of the receipt
 * window per register. Each receipts request covers the span from that register's previous end
 * time, or from the moment the client was created, up to the given end time, and moves the start
 * forward; a failed request moves it back. Consecutive calls for a register therefore ask for
 * adjoining time spans.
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
            var dateFrom = m_dateFrom.GetOrAdd(kktRegNumber, m_created);
            var request = string.Format("{0}/receipts?dateFrom={1}&dateTo={2}&dataType=1",
                                        kktRegNumber,
                                        dateFrom.ToLocalTime().ToString(TIME_ISO),
                                        dateTo.ToLocalTime().ToString(TIME_ISO));

            m_dateFrom[kktRegNumber] = dateTo;

            try
            {
                return sendRequest(request);
            }
            catch
            {
                // A failed span is asked for again: the start goes back to it, unless the start
                // of an earlier failed span is already there.
                m_dateFrom.AddOrUpdate(kktRegNumber, dateFrom, (key, start) => start < dateFrom ? start : dateFrom);
                throw;
            }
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
