/*
 * Looks up stored credentials for a host on the server and writes them to the pipeline as a
 * PSCredential, or null when none exist. findCredentials fetches and parses the XML.
 * createPSCredential and toSecureString then convert the plain password into a read-only
 * SecureString.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace WFA
{
    [Cmdlet(VerbsCommon.Get, "WfaCredentials")]
    public class GetWfaCredentials : PSCmdlet
    {
        private string hostName;

        /// <summary>
        /// Position 0 and the Host alias let the host be given positionally, as -Host, or from a
        /// piped object's HostName property.
        /// </summary>
        [Parameter(Mandatory = false, Position = 0,
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "Host name or IP of the entity whose credentials are desired"
        )]
        [Alias("Host")]
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }
        /**
	 * Writes the credentials of the host as a PSCredential object, or null if none is found.
	 */
        protected override void ProcessRecord()
        {
            UserPassword credential = findCredentials(hostName);
            if (credential == null)
            {
                // A null is written explicitly, so callers can test the result for null instead of
                // receiving nothing.
                WriteObject(null);
                return;
            }

            WriteObject(createPSCredential(credential.userName, credential.password));
        }

        /**
	 * Returns the credentials of a given host
	 * @param host
	 * @return The credentials for the given host, or null if none is found.
	 */
        private UserPassword findCredentials(string host)
        {
            HttpUtils httpUtils = new HttpUtils(this);

            string uri = httpUtils.getActionURI("credentials");
            uri += "?hostId=";
            // The host string is appended to "?hostId=" as given. With no HostName bound it is
            // null, and the query ends at "hostId=".
            uri += host;

            string xml = null;
            try
            {
                xml = httpUtils.HttpGet(uri);
            }
            catch (Exception e)
            {
                throw new Exception("Could not get credentials for " + host, e);
            }

            XElement element = XElement.Parse(xml);
            XElement userName = element.Element("userName");
            XElement password = element.Element("password");
            // Both userName and password elements must be present. If either is missing, the host
            // is treated as having no credentials.
            if (userName == null || password == null)
            {
                return null;
            }
            return new UserPassword(userName.Value, password.Value);
        }

        private PSCredential createPSCredential(string user, string password)
        {
            SecureString securePassword;
            // A null password becomes an empty SecureString, so the PSCredential is still built.
            if (password == null)
            {
                securePassword = new SecureString();
            }
            else
            {
                securePassword = toSecureString(password);
            }
            return new PSCredential(user, securePassword);
        }

        private SecureString toSecureString(string input)
        {
            SecureString secureString = new SecureString();
            foreach (var c in input)
            {
                secureString.AppendChar(c);
            }

            // MakeReadOnly freezes the string after all characters are appended; further
            // AppendChar calls would throw.
            secureString.MakeReadOnly();
            return secureString;
        }


    }
}
