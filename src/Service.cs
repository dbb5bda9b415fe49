using System;
using System.Web.Services;
using System.Web.Services.Protocols;

// The proxy for the agent's SOAP web services, in the form that Add Web Reference
// generates, with the calls that Agent makes
namespace ClinicalHelpdeskConnector.AxedaWebServices
{
    /// <summary>
    /// The agent's web services, reached at Url
    /// </summary>
    [WebServiceBinding]
    public class Service : SoapHttpClientProtocol
    {
        [SoapDocumentMethod]
        public void Shutdown(ShutdownMode mode)
        {
            Invoke("Shutdown", new object[] { mode });
        }

        [SoapDocumentMethod]
        public DeviceIdentification[] GetDeviceIds()
        {
            return (DeviceIdentification[])Invoke("GetDeviceIds", new object[0])[0];
        }

        [SoapDocumentMethod]
        public DataitemValue GetDataitem(string name, DeviceIdentification id)
        {
            return (DataitemValue)Invoke("GetDataitem", new object[] { name, id })[0];
        }

        [SoapDocumentMethod]
        public void SetDataitem(DataitemValue item, DeviceIdentification id)
        {
            Invoke("SetDataitem", new object[] { item, id });
        }
    }

    public enum ShutdownMode
    {
        StopAgent
    }

    /// <summary>
    /// A device that the agent serves
    /// </summary>
    public class DeviceIdentification
    {
    }

    /// <summary>
    /// A data item of a device, by its name
    /// </summary>
    public class DataitemValue
    {
        public string name;
        public string value;
        public DateTime timestamp;
    }
}
