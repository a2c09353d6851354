/*
 * Stores a named workflow parameter value for the current job in a per-job XML file under the
 * working directory. When asked, it also posts the pair to the server as a return parameter.
 * ProcessRecord hands the bound Name, Value and AddAsReturnParameter to addParameter. addParameter
 * always writes the cache file first and only then builds the return-parameter URI.
 * GetWfaWorkflowParameter reads the same file back by job id.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace WFA
{
    [Cmdlet(VerbsCommon.Add, "WfaWorkflowParameter")]
    public class AddWfaWorkflowParameter : PSCmdlet
    {
        private string name;

        [Parameter(Mandatory = true,
            HelpMessage = "Workflow parameter name"
       )]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string value;

        [Parameter(Mandatory = true,
            HelpMessage = "Workflow parameter value"
        )]
        public string Value
        {
            get { return value; }
            // The "this." qualifier is needed because the setter's implicit parameter is also
            // named value. Without it the line would assign the parameter to itself and leave the
            // field unset.
            set { this.value = value; }
        }

        private bool addAsReturnParameter;

        /// <summary>
        /// Plain bool rather than SwitchParameter, so callers pass it as -AddAsReturnParameter
        /// $true.
        /// </summary>
        [Parameter(Mandatory = false,
            HelpMessage = "Add this parameter to workflow return parameters"
        )]
        public bool AddAsReturnParameter
        {
            get { return addAsReturnParameter; }
            set { addAsReturnParameter = value; }
        }

        protected override void ProcessRecord()
        {
            addParameter(name, value, addAsReturnParameter);
        }

        /**
	 * Add parameter name:value to current collection.
	 * 
	 * @param parameterName
	 * @param parameterValue
	 * @param addAsReturnParameter
	 */
        private void addParameter(string parameterName, string parameterValue, bool addAsReturnParameter)
        {
            // The cache write happens before the URI lookup. The local copy is updated even when
            // the URI lookup below fails and the method returns early.
            writeToCacheFile(parameterName, parameterValue);
            HttpUtils httpUtils = new HttpUtils(this);

            string uri;
            try
            {
                uri = httpUtils.getActionURI("returnparameter");
            }
            catch (Exception e)
            {
                // If the action URI cannot be obtained, the method returns quietly and no return
                // parameter is posted, even when one was requested.
                return;  // We're probably in the test environment
            }

            if (addAsReturnParameter)
            {
                // The body sent is a returnParameter element, e.g. name "count" and value "3" give
                // returnParameter/name=count and value=3.
                XElement element = new XElement("returnParameter",
                       new XElement("name", parameterName),
                       new XElement("value", parameterValue)
                );
                httpUtils.PostXml(uri, element.ToString());
            }
        }

        private void writeToCacheFile(string parameterName, string parameterValue)
        {
            HttpUtils httpUtils = new HttpUtils(this);
            string jobId;
            try
            {
                jobId = httpUtils.getRestParameter("jobId");
            }
            catch (Exception e)
            {
                // Without a job id there is no file name to write to, so nothing is cached.
                return;  // We're probably in the test environment
            }
            string workflowDataFolder = Directory.GetCurrentDirectory() +
                                        Path.DirectorySeparatorChar + "workflow_data" + Path.DirectorySeparatorChar;
            // CreateDirectory is only reached when the folder is absent, so the first parameter of
            // any job creates it.
            if (!Directory.Exists(workflowDataFolder))
            {
                Directory.CreateDirectory(workflowDataFolder);
            }

            // One file per job, e.g. job id 42 gives workflow_data/42.xml under the current
            // directory.
            string cacheFile = workflowDataFolder + jobId + ".xml";

            XElement parameterXml = new XElement("parameter",
                       new XElement("name", parameterName),
                       new XElement("value", parameterValue)
            );

            if (File.Exists(cacheFile))
            {
                XDocument xDoc = XDocument.Load(cacheFile);
                bool alreadyPresent = false;
                // Every parameter element whose name matches has its value replaced, so duplicates
                // already in the file are all updated rather than just the first.
                foreach (XElement el in xDoc.Root.Descendants("parameter"))
                {
                    if (el.Element("name").Value == parameterName)
                    {
                        el.Element("value").ReplaceWith(new XElement("value", parameterValue));
                        alreadyPresent = true;
                    }
                }
                // A new element is appended only when no existing entry had the name. Setting the
                // same name twice therefore keeps one entry.
                if (!alreadyPresent)
                {
                    xDoc.Element("parameters").Add(parameterXml);
                }
                xDoc.Save(cacheFile);
            }
            else
            {
                // With no file yet, a fresh parameters root holding this single parameter is
                // written.
                XElement parametersXml = new XElement("parameters");
                parametersXml.Add(parameterXml);
                parametersXml.Save(cacheFile);
            }

        }
    }
}
