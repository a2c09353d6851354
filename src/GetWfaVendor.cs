/*
 * Asks the local server's system endpoint for its vendor and writes the wfa-vendor text to the
 * pipeline.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace WFA
{
    [Cmdlet(VerbsCommon.Get, "WfaVendor")]
    public class GetWfaVendor : PSCmdlet
    {

        protected override void ProcessRecord()
        {
            HttpUtils httpUtils = new HttpUtils(this);

            string uri = httpUtils.getUri();
            string xml = null;
            try
            {
                xml = httpUtils.HttpGet("http://localhost" + uri.Substring(0, uri.IndexOf("rest")) + "rest/system");
            }
            catch (Exception e)
            {
                throw new Exception("Could not get vendor information.", e);
            }

            XElement element = XElement.Parse(xml);
            WriteObject(element.Element("wfa-vendor").Value);

        }


    }
}
