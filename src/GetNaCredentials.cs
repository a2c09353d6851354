/*
 * Looks up the stored user name and password for a host on the server and writes them out as a
 * PowerShell credential. ProcessRecord calls findCredentials, which asks HttpUtils for the
 * "credentials" action link, adds the host as the hostId query value, fetches the XML reply and
 * reads its userName and password children. createPSCredential then wraps the password in a
 * read-only SecureString. When either element is missing, null is written instead of a credential.
 */
using System;
using System.Web.Services;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Management.Automation;
using System.Security;


namespace WFA
{

  [Cmdlet(VerbsCommon.Get, "NaCredentials")]
  public class GetNaCredentials : PSCmdlet
  {
    private String hostName;
    /// <summary>
    /// Optional: when it is omitted the query ends in a bare "hostId=", because a null string
    /// concatenates as empty.
    /// </summary>
    [Parameter(Mandatory = false, Position = 0, ValueFromPipelineByPropertyName = true, HelpMessage = "Host name or IP of the entity whose credentials are desired")]
    [Alias("Host")]
    public String HostName
    {
      get { return hostName; }
      set { hostName = value; }
    }


    protected override void ProcessRecord()
    {
      UserPassword cred = findCredentials(hostName);
      if (cred == null) {
        WriteObject(null);
        return; }
      WriteObject(createPSCredential(cred.userName, cred.password));
    }

    /// <summary>
    /// An HTTP failure is rethrown wrapped with the host name, while a reply that is not XML throws
    /// from the parse unwrapped.
    /// </summary>
    private UserPassword findCredentials(String host)
    {
      HttpUtils httpUtils = new HttpUtils(this);
      String url = httpUtils.getActionURI("credentials");
      url += "?hostId=";
      url += host;
      string xmlResponse = null;
      try{
      xmlResponse = httpUtils.HttpGet(url);
      }
      catch(Exception e){
           throw new Exception("Could not get credentials for " + host, e);
      }
      XElement root = XElement.Parse(xmlResponse);
      XElement userNameElement = root.Element("userName");
      XElement passwordElement = root.Element("password");
      if(userNameElement == null || passwordElement == null){
        return null;
      }

      return new UserPassword(userNameElement.Value, passwordElement.Value);
    }

    private PSCredential createPSCredential(String user, String password)
    {
      SecureString securePassword;
      if(password == null){
        securePassword = new SecureString();
      }
      else{
        securePassword = toSecureString(password);
      }
      return new PSCredential(user, securePassword);
    }

    private SecureString toSecureString(String input)
    {
      var secureString = new SecureString();
      foreach (var c in input)
      {
        secureString.AppendChar(c);
      }
      secureString.MakeReadOnly();
      return secureString;
    }

    

  }

}
