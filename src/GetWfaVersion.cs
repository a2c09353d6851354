/*
 * Fetches the same system document as GetWfaVendor and formats the software version from its
 * wfa-software-version element. -Full appends the configuration and content versions.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace WFA
{
    [Cmdlet(VerbsCommon.Get, "WfaVersion")]
    public class GetWfaVersion : PSCmdlet
    {
        private bool full;

        /// <summary>
        /// SwitchParameter converts implicitly to bool, which lets the setter store it in the bool
        /// field.
        /// </summary>
        [Parameter(Mandatory = false,
            HelpMessage = "Use -Full to get the complete WFA software and content version"
        )]
        public SwitchParameter Full
        {
            get { return full; }
            set { full = value; }
        }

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
                throw new Exception("Could not get version information.",e);
            }

            XElement element = XElement.Parse(xml);
            XElement version = element.Element("wfa-software-version");
            // Three parts are joined with dots, e.g. major 4, minor 2 and maintenance 0 give
            // "4.2.0".
            string wfaVersion = version.Element("majorVersion").Value + "." + version.Element("minorVersion").Value + "." + version.Element("maintenanceVersion").Value;
            if (full)
            {
                // With -Full, configurationVersion 1 and contentVersion 3 extend "4.2.0" to
                // "4.2.0.1.3".
                wfaVersion = wfaVersion + "." + version.Element("configurationVersion").Value + "." + version.Element("contentVersion").Value;
            }

            WriteObject(wfaVersion);

        }
    }
}
