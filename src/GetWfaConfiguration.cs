/*
 * Reads one global configuration value from the server and writes it to the pipeline. The value
 * may be null when the key has no value.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace WFA
{
    [Cmdlet(VerbsCommon.Get, "WfaConfiguration")]
    public class GetWfaConfiguration : PSCmdlet
    {
        private string configKey;

        [Parameter(Mandatory = true,
            HelpMessage = "WFA configuration key"
       )]
        public string ConfigKey
        {
            get { return configKey; }
            set { configKey = value; }
        }

        protected override void ProcessRecord()
        {
            WriteObject(getConfigValue(configKey));
        }

        /**
	 * Returns the value of a WFA configuration key
	 * @param configKey
	 * @return The configuration value, or null if none is set.
	 */
        private string getConfigValue(string configKey)
        {
            HttpUtils httpUtils = new HttpUtils(this);

            // Builds the request as the globalconfig action URI followed by "?configKey=" and the
            // key, e.g. key "x" gives "...?configKey=x".
            string uri = httpUtils.getActionURI("globalconfig");
            uri += "?configKey=";
            uri += configKey;

            string xml = null;
            try
            {
                xml = httpUtils.HttpGet(uri);
            }
            catch (Exception e)
            {
                // Request failures are rethrown with the key in the message and the original error
                // kept as the inner exception.
                throw new Exception("Could not get configuration key for " + configKey, e);
            }

            XElement element = XElement.Parse(xml);
            // The value is read from a value attribute on the response's root element. A response
            // without that attribute yields null rather than an error.
            XAttribute value = element.Attribute("value");
            if (value == null)
            {
                return null;
            }
            return value.Value;
        }


    }
}
