/*
 * Shared helpers for the cmdlets, with UserPassword holding a name and password pair. HttpUtils
 * takes the execution path from the session variable Uri when it is built, and fetches that
 * execution's REST XML from the local server on first use. It answers XPath lookups against that
 * XML for action links and parameter values, and sends GET, PUT and POST requests with a Basic
 * Authorization header. Each cmdlet call builds its own HttpUtils, so the cached document is not
 * shared between calls.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Management.Automation;
using System.Net;
using System.IO;
using System.Web.Services;
using System.Security;

namespace WFA
{
  class UserPassword
  {
    public string userName;
    public string password;
    public UserPassword(string userName, string password)
    {
      this.userName = userName;
      this.password = password;
    }
  }

  class HttpUtils
  {

    /// <summary>
    /// Raw XML text cached after the first lookup; it is parsed again on every query.
    /// </summary>
    private String executionActionsXml;
    private String uri;

    public HttpUtils(PSCmdlet cmdlet)
    {
      // A missing Uri variable stops construction, so every later request can rely on uri being
      // set.
      String uriVariable = (String)cmdlet.SessionState.PSVariable.GetValue("Uri");
      if (uriVariable == null)
      {
        throw new Exception("Execution URI input line was not set");
      }
      this.uri = uriVariable;
    }

    public String getUri()
    {
      return uri;
    }

    public void PostXml(String url, String xml)
    {
      sendRequest(url, xml, "Post");
    }

    public void PutXml(String url, String xml)
    {
      sendRequest(url, xml, "Put");
    }

    public String HttpGet(String url)
    {
      HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
      string headerData = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("USERNAME:PASSWORD"));
      request.Headers["Authorization"] = "Basic " + headerData;
      string xmlResponse = null;
      using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
      {
        StreamReader reader = new StreamReader(response.GetResponseStream());
        xmlResponse = reader.ReadToEnd();
      }
      return xmlResponse;
    }

    public String getActionURI(String action)
    {
      // For action "updateprogress", this selects the first element whose rel attribute equals it
      // and returns that element's href.
      return getRelevantNodeFromServerRest("//*[@rel='" + action + "']").Attributes["href"].Value;
    }

    public String getRestParameter(String name)
    {
      // Name "foo" becomes "//foo" and returns the text of the first such element anywhere in the
      // document.
      return getRelevantNodeFromServerRest("//" + name).InnerText;
    }

    private XmlNode getRelevantNodeFromServerRest(String xpathQuery)
    {
      //lazy loading :  we load the XML only when needed.
      if (executionActionsXml == null)
      {
        executionActionsXml = HttpGet("http://localhost/rest" + uri);
      }
      XmlDocument actionsXml = new XmlDocument();
      // With no resolver set, loading fetches no external DTD or entity.
      actionsXml.XmlResolver = null;
      actionsXml.LoadXml(executionActionsXml);
      XmlNodeList actionParameterNodes = actionsXml.SelectNodes(xpathQuery);
      if (actionParameterNodes.Count < 1)
      {
        throw new Exception("could not find Parameter " + xpathQuery + " in " + executionActionsXml);
      }
      return actionParameterNodes.Item(0);
    }

    private void sendRequest(String url, String xml, String method)
    {
      UTF8Encoding encoder = new UTF8Encoding();
      Byte[] xmlBytes = encoder.GetBytes(xml);
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
      request.Method = method;
      // ContentLength is the UTF-8 byte count, not the character count, and it must be set before
      // the body stream is opened.
      request.ContentLength = xmlBytes.Length;
      request.ContentType = "application/xml";
      string headerData = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("USERNAME:PASSWORD"));
      request.Headers["Authorization"] = "Basic " + headerData;
      // The request is sent only when its response is fetched; the response is closed unread,
      // and a rejected PUT or POST throws there.
      using (var stream = request.GetRequestStream())
      {
        stream.Write(xmlBytes, 0, xmlBytes.Length);
      }
      request.GetResponse().Close();
    }


  }
}
