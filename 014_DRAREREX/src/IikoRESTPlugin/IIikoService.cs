/*
 * WCF REST contract for the point-of-sale server, used through a WebChannelFactory channel. Every
 * operation is an HTTP GET whose UriTemplate places its parameters in the query string. Each
 * returns the raw response body as a stream that the caller parses and must dispose. Every call
 * except Authorize needs the token returned by Authorize as key.
 */
using System;
using System.IO;
using ForwardContracts;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace IikoRESTPlugin
{
    [ServiceContract]
    public interface IIikoService
    {
        /// <summary>
        /// The reply body is the session token; password receives the lower-case hex SHA-1 computed
        /// by the plugin.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "auth?login={login}&pass={password}")]
        Stream Authorize(string login, string password);

        /// <summary>
        /// revision is written into from_rev as a decimal integer.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "events?key={token}&from_time={timeFrom}&from_rev={revision}")]
        Stream GetEvents(string token, string timeFrom, int revision);

        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "events/metadata?key={token}")]
        Stream GetMetadata(string token);

        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "employees?key={token}")]
        Stream GetEmployees(string token);

        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "logout?key={token}")]
        Stream LogOut(string token);

        /// <summary>
        /// anonymous=false is fixed in the template, not a parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "corporation/terminals/search?key={token}&anonymous=false")]
        Stream SearchTerminals(string token);
    }
}
