/*
 * Writes the inner text of the first element named by Name in the execution's REST document,
 * through HttpUtils.getRestParameter; if no such element exists, it throws.
 */
using System;
using System.Web.Services;
using System.Xml.Serialization;
using System.Management.Automation;


namespace WFA
{
  [Cmdlet(VerbsCommon.Get, "WfaRestParameter")]
  public class GetWfaRestParameter : PSCmdlet
  {
    private String name;
    [Parameter(Mandatory = false, Position = 0, ValueFromPipelineByPropertyName = true)]
    public String Name
    {
      get { return name; }
      set { name = value; }
    }

  	protected override void ProcessRecord()
    {
      HttpUtils httpUtils = new HttpUtils(this);
      WriteObject(httpUtils.getRestParameter(name));
    }



	
  }

}
