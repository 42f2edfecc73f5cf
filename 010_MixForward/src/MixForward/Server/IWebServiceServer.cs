/*
 * The WCF service contract that WebServiceHolder hosts: five POST operations, each taking the
 * request body as a stream and answering with a Responce.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace MixForward.Server
{
    [ServiceContract]
    public interface IWebServiceServer
    {
        [OperationContract]
        [WebInvoke(Method = "POST")]
        Responce PosEventDefault(Stream stream);

        [OperationContract]
        [WebInvoke(Method = "POST")]
        Responce PosEventJson(Stream stream);

        [OperationContract]
        [WebInvoke(Method = "POST")]
        Responce PosEventXml(Stream stream);

        [OperationContract]
        [WebInvoke(Method = "POST")]
        Responce RawEventXml(Stream stream);

        [OperationContract]
        [WebInvoke(Method = "POST")]
        Responce RawEventJson(Stream stream);
    }
}
