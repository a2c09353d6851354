/*
 * Reads a workflow parameter value back from the per-job XML file that AddWfaWorkflowParameter
 * writes, and outputs it. The value is null when no job id is available. An exception is thrown
 * when the name is not stored.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace WFA
{
    [Cmdlet(VerbsCommon.Get, "WfaWorkflowParameter")]
    public class GetWfaWorkflowParameter : PSCmdlet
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

        protected override void ProcessRecord()
        {
            WriteObject(getParameterValue(name));
        }

        private string getParameterValue(string parameterName)
        {
            HttpUtils httpUtils = new HttpUtils(this);
            string jobId;
            try
            {
                jobId = httpUtils.getRestParameter("jobId");
            }
            catch (Exception e)
            {
                // A missing job id yields null output rather than an error.
                return null;  // We're probably in the test environment
            }
            string workflowDataFolder = Directory.GetCurrentDirectory() +
                                        Path.DirectorySeparatorChar + "workflow_data" + Path.DirectorySeparatorChar;

            string cacheFile = workflowDataFolder + jobId + ".xml";
            // The folder is not created here. If no parameter was ever added for this job,
            // XDocument.Load fails on the missing file.
            XDocument xDoc = XDocument.Load(cacheFile);

            // The first parameter element with a matching name wins. After
            // AddWfaWorkflowParameter, names are unique unless duplicates were already present.
            foreach (XElement el in xDoc.Root.Descendants("parameter"))
            {
                if (el.Element("name").Value == parameterName)
                {
                    return el.Element("value").Value;
                }
            }
            // Reaching here means no entry matched. The message uses the bound Name, which is the
            // same value passed in as parameterName.
            throw new Exception("Could not get value for parameter " + name);
        }

    }
}
