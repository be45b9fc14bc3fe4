/*
 * Declares the web operation whose query-string parameters bind by name to Url2Image's arguments;
 * the stream is returned as the bare response body.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace IECaptSvc
{    
    [ServiceContract]
    public interface IIECaptWCF
    {        
        [OperationContract] [WebGet(BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "Url2Image?url={url}&width={width}&height={height}&refresh={refresh}&credential={credential}&loginurl={loginurl}")]
        System.IO.Stream Url2Image(string url, int width, int height, bool refresh, string credential, string loginurl);
    }  
}
