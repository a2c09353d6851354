/*
 * Describes the clone service's SOAP interface and a client that calls it. The interface's three
 * operations take a requestSpec, and getVmFiles and createClones send and receive the
 * XML-serialized types below. The client reads its endpoint address from settings, picks transport
 * security from that address's scheme, and passes each call to the WCF channel unchanged. A caller
 * resolves morefs with getMoref, lists a template's files with getVmFiles, then places both in a
 * cloneSpec for createClones.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace WFA.RCU
{
  /// <summary>
  /// SOAP contract of the clone service, with the three operations that Copy-NaVM calls.
  /// </summary>
  [ServiceContract(Namespace = ApiImpl.Ns)]
  [XmlSerializerFormat]
  public interface ApiImpl
  {
    /// <summary>
    /// The contract and every data type share this namespace, so the elements in requests and
    /// replies all carry it; changing it on one side only would stop the two sides from matching.
    /// </summary>
    public const string Ns = "urn:wfa:rcu:api";

    [OperationContract]
    string getMoref(string name, string type, requestSpec requestSpec);

    [OperationContract]
    vmFileSpec[] getVmFiles(string moref, requestSpec requestSpec);

    [OperationContract]
    void createClones(requestSpec requestSpec);
  }

  /// <summary>
  /// Client of the clone service at the address of the setting WFA_RCU_ApiImplService.
  /// </summary>
  public class ApiImplService : ClientBase<ApiImpl>, ApiImpl
  {
    /// <summary>
    /// The binding and the endpoint come from the same setting string, so a single setting controls
    /// both the address and whether TLS is used.
    /// </summary>
    public ApiImplService()
      : base(bindingFor(Properties.Settings.Default.WFA_RCU_ApiImplService),
             new EndpointAddress(Properties.Settings.Default.WFA_RCU_ApiImplService))
    {
    }

    // https addresses use transport security, http addresses none.
    private static Binding bindingFor(string url)
    {
      // The prefix test ignores case, so an address beginning "HTTPS:" also gets Transport; any
      // other scheme gets None, which means the password fields in requestSpec travel unencrypted.
      return new BasicHttpBinding(url.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
        ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
    }

    public string getMoref(string name, string type, requestSpec requestSpec)
    {
      // The three proxy methods pass their arguments to the channel unchanged, and a SOAP fault
      // from the service reaches the caller as a FaultException.
      return Channel.getMoref(name, type, requestSpec);
    }

    public vmFileSpec[] getVmFiles(string moref, requestSpec requestSpec)
    {
      return Channel.getVmFiles(moref, requestSpec);
    }

    public void createClones(requestSpec requestSpec)
    {
      Channel.createClones(requestSpec);
    }
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class requestSpec
  {
    /// <summary>
    /// The service address and credentials travel in every call; cloneSpec is read by createClones.
    /// </summary>
    public string serviceUrl;
    public string vcUser;
    public string vcPassword;
    public cloneSpec cloneSpec;
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class cloneSpec
  {
    public cloneSpecEntry[] clones;
    public string containerMoref;
    public string templateMoref;
    /// <summary>
    /// Each file's source path comes from getVmFiles, and its destination datastore and controller
    /// are filled in before createClones.
    /// </summary>
    public vmFileSpec[] files;
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class cloneSpecEntry
  {
    public string key;
    public vmSpec value;
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class vmSpec
  {
    public bool powerOn;
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class vmFileSpec
  {
    public string sourcePath;
    public datastoreSpec destDatastoreSpec;
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class datastoreSpec
  {
    public string mor;
    public controllerSpec controller;
  }

  [XmlType(Namespace = ApiImpl.Ns)]
  public class controllerSpec
  {
    public string ipAddress;
    public string username;
    public string password;
    public bool ssl;
    public string vfilerContext;
  }
}
