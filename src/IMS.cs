using System;
using System.Configuration;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace FrameworkCom
{
    #region IMS Web Service Proxy
    /// <summary>
    /// Client proxy of the vendor's apps.php web service
    /// </summary>
    [WebServiceBinding(Name = "appsBinding", Namespace = "urn:apps")]
    public class IMS : SoapHttpClientProtocol
    {
        /// <summary>
        /// appSettings key of the calling program that holds the service address
        /// </summary>
        public const string URLSETTING = "IMSUrl";

        /// <summary>
        /// The calling program's setting, read before the base class reads its own configuration
        /// (under Mono that read hands appSettings to the web configuration system)
        /// </summary>
        private static readonly string strUrl = ConfigurationManager.AppSettings[URLSETTING];

        /// <summary>
        /// The address from the calling program's appSettings, else the vendor's address
        /// </summary>
        public IMS()
        {
            // An empty or missing setting counts as absent and the vendor's address is used.
            // GetWebRequest still replaces the address whenever the setting exists.
            this.Url = string.IsNullOrEmpty(strUrl) ? FrameworkCom_Class.APPSMOSCOM : strUrl;
        }

        /// <summary>
        /// The calling program's address wherever it has the setting, also after the address was set otherwise
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            // This replaces the address of every request, including one set through Url after
            // construction. The setting must be an absolute URI, or each call throws here.
            return base.GetWebRequest(string.IsNullOrEmpty(strUrl) ? uri : new Uri(strUrl));
        }

        /// <summary>
        /// Sends one request document to the service and returns its answer
        /// </summary>
        [SoapDocumentMethod("urn:apps#getData", RequestNamespace = "urn:apps", ResponseNamespace = "urn:apps",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElement("return")]
        public string getData(string data)
        {
            // The wrapped call has one return value, the "return" element, so it sits at index 0.
            object[] results = this.Invoke("getData", new object[] { data });
            return (string)results[0];
        }
    }
    #endregion
}
