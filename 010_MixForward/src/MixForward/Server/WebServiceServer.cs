/*
 * Implements the service contract that WCF calls per request. Each operation reads the whole
 * request body as text, hands it to the static Server holder and answers with a Responce whose
 * status is "ok", or "error" with the exception message. The default and JSON operations validate
 * JSON, the XML operation validates XML, and both raw operations forward the body unchecked.
 */
using System;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ForwardContracts;
using System.IO;

namespace MixForward.Server
{
    /// <summary>
    /// Result returned to the poster: Status is "ok" or "error", and Description carries the error
    /// text or is empty.
    /// </summary>
    public class Responce
    {
        public Responce() { }

        public string Status { get; set; }
        public string Description { get; set; }
    }

    class WebServiceServer : IWebServiceServer
    {
        /// <summary>
        /// Must be set, as the WebServiceHolder constructor does, before requests arrive; otherwise
        /// every call answers "error".
        /// </summary>
        public static WebServiceHolder Server { get; set; }

        /// <summary>
        /// Requests without a specific format are treated as JSON.
        /// </summary>
        public Responce PosEventDefault(Stream stream)
        {
            return PosEventJson(stream);
        }

        public Responce PosEventJson(Stream stream)
        {
            return createAnswer(true, stream);
        }

        public Responce PosEventXml(Stream stream)
        {
            return createAnswer(false, stream);
        }

        /// <summary>
        /// Catching everything turns validation failures into a normal "error" reply instead of a
        /// service fault; disposing the reader also disposes the request stream.
        /// </summary>
        private Responce createAnswer(bool jsonFormat, Stream stream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string reqFromStream = reader.ReadToEnd();
                    Server.ProcessData(reqFromStream, jsonFormat);
                    return responce("ok", string.Empty);
                }
            }
            catch (Exception e)
            {
                return responce("error", e.Message);
            }
        }

        private Responce responce(string resultStatus, string resultDescription)
        {
            return new Responce { Status = resultStatus, Description = resultDescription };
        }

        public Responce RawEventXml(Stream stream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {

                    string reqFromStream = reader.ReadToEnd();
                    Server.ProcessRawData(reqFromStream);
                    return responce("ok", string.Empty);
                }
            }
            catch (Exception e)
            {
                return responce("error", e.Message);
            }
        }

        /// <summary>
        /// Shares the XML raw handler, since raw forwarding never parses the body.
        /// </summary>
        public Responce RawEventJson(Stream stream)
        {
            return RawEventXml(stream);
        }
    }
}
