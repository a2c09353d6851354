/*
 * Reports a command's progress to the server and echoes the reported percentage. ProcessRecord
 * packs current, total, progressPercentage and note into a progress XML element. It asks HttpUtils
 * for the "updateprogress" action link and PUTs the XML there, then writes a PSObject holding only
 * ProgressPercentage.
 */
using System;
using System.Web.Services;
using System.Xml.Serialization;
using System.Management.Automation;
using System.Xml.Linq;

namespace WFA
{

  [Cmdlet(VerbsCommon.Set, "WfaCommandProgress")]
  public class SetWfaCommandProgress : PSCmdlet
  {
    private String _total;
    private String _current;
    /// <summary>
    /// Only the percentage is mandatory, and it is not range-checked.
    /// </summary>
    private Int32 _progressPercentage;
    private String _note;

    /// <summary>
    ///     Total work scheduled to complete
    /// </summary>
    [Parameter(Mandatory = false, HelpMessage = "Total work scheduled to complete")]
    public string Total
    {
      get
      {
        return _total;
      }
      set
      {
        _total = value;
      }
    }

    /// <summary>
    ///     Amount of work completed till now
    /// </summary>
    [Parameter(Mandatory = false, HelpMessage = "Amount of work completed till now")]
    public string Current
    {
      get
      {
        return _current;
      }
      set
      {
        _current = value;
      }
    }

    /// <summary>
    ///    Percentage of work completed till now
    /// </summary>
    [Parameter(Mandatory = true, HelpMessage = "Percentage of work completed till now")]
    public Int32 ProgressPercentage
    {
      get
      {
        return _progressPercentage;
      }
      set
      {
        _progressPercentage = value;
      }
    }

    /// <summary>
    ///     Any comment to store for this command progress
    /// </summary>
    [Parameter(Mandatory = false, HelpMessage = "Any comment to store for this command progress")]
    public string Note
    {
      get
      {
        return _note;
      }
      set
      {
        _note = value;
      }
    }



    protected override void ProcessRecord()
    {
      // Unset optional values are null and become empty elements, so no Note gives <note />; a
      // percentage of 40 gives <progressPercentage>40</progressPercentage>.
      XElement progress = new XElement("progress",
       new XElement("current", _current),
       new XElement("total", _total),
       new XElement("progressPercentage", _progressPercentage),
       new XElement("note", _note)
      );

      HttpUtils httpUtils = new HttpUtils(this);
      String url = httpUtils.getActionURI("updateprogress");

      // Because a rejected PUT throws, the output object is written only after the server has
      // accepted the update.
      httpUtils.PutXml(url, progress.ToString());

      // The output carries the percentage alone, not the other fields that were sent.
      PSObject outputPsObject = new PSObject();
      outputPsObject.Properties.Add(new PSNoteProperty("ProgressPercentage", _progressPercentage));
      WriteObject(outputPsObject);
    }


  }

}
