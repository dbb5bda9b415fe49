// Stand-in for the remote-service agent, Connector/EKernel.exe, which can't be had here.
// On http://127.0.0.1:8084/ it answers the SOAP calls of the program's web service proxy
// from a table of data items. It also plays the helpdesk's side: a plain GET sets the data
// items named in its query, such as /?RemoteSessionInProgress=1, and answers the table.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

class EKernel
{
    static Dictionary<string, string> items = new Dictionary<string, string>
    {
        { "EnterpriseOnline", "0" }, { "RemoteSessionInProgress", "0" }, { "StopRemoteSessions", "0" }, { "NeedHelp", "0" }
    };

    static void Set(string name, string value)
    {
        items[name] = value;
        // Stopping the remote sessions ends the one in progress
        if (name == "StopRemoteSessions" && value == "1")
        {
            items["RemoteSessionInProgress"] = "0";
        }
    }

    static void Main()
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:8084/");
        listener.Start();
        string call = "";
        while (call != "Shutdown")
        {
            HttpListenerContext context = listener.GetContext();
            string answer = "";
            if (context.Request.HttpMethod == "GET")
            {
                foreach (string name in context.Request.QueryString)
                {
                    Set(name, context.Request.QueryString[name]);
                }
                foreach (KeyValuePair<string, string> item in items)
                {
                    answer += item.Key + "=" + item.Value + "\n";
                }
            }
            else
            {
                // Envelope, Body, then the call, each argument an element of it
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlElement body = (XmlElement)request.DocumentElement.LastChild;
                XmlElement arguments = (XmlElement)body.FirstChild;
                call = arguments.LocalName;
                string ns = arguments.NamespaceURI, value;
                // A data item belongs to a device: a call that names none is refused
                bool refused = call.EndsWith("Dataitem") && arguments["id", ns] == null;
                if (call == "GetDeviceIds")
                {
                    answer = "<GetDeviceIdsResult><DeviceIdentification /></GetDeviceIdsResult>";
                }
                if (call == "GetDataitem" && !refused)
                {
                    string name = arguments["name", ns].InnerText;
                    items.TryGetValue(name, out value);
                    answer = "<GetDataitemResult><name>" + name + "</name><value>" + value + "</value></GetDataitemResult>";
                }
                if (call == "SetDataitem" && !refused)
                {
                    XmlElement item = arguments["item", ns];
                    Set(item["name", ns].InnerText, item["value", ns].InnerText);
                }
                answer = "<" + call + "Response xmlns=\"" + ns + "\">" + answer + "</" + call + "Response>";
                if (refused)
                {
                    context.Response.StatusCode = 500;
                    answer = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>No device is named</faultstring></soap:Fault>";
                }
                answer = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + body.NamespaceURI + "\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>";
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            // The proxy reads no chunked answer, so the length goes first
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
