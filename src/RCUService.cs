/*
 * Clones one virtual machine from a template through the ApiImplService web service. handle builds
 * a requestSpec holding the vCenter SDK URL and credentials. It then uses the service to resolve
 * managed object references by name for the datacenter, template and datastore, and lists the
 * template's files. Each file is mapped to a destination on the given datastore, reached through
 * the storage controller and optionally a vFiler context. The finished cloneSpec asks for one
 * clone named VmName that is powered on; it is attached to the same request and passed to
 * createClones, and the service is disposed when handle returns.
 */
using System.Management.Automation;
using WFA.RCU;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace WFA
{
  [Cmdlet(VerbsCommon.Copy, "NaVM")]
  public class RCUService : Cmdlet
  {

    private  string vcServer;

    [Parameter(Mandatory = true)]
    public string VcServer
    {
      get { return vcServer; }
      set { vcServer = value; }
    }
    private  string user;

    [Parameter(Mandatory = true)]
    public string User
    {
      get { return user; }
      set { user = value; }
    }
    private  string password;

    [Parameter(Mandatory = true)]
    public string Password
    {
      get { return password; }
      set { password = value; }
    }
    private  string vmName;

    [Parameter(Mandatory = true)]
    public string VmName
    {
      get { return vmName; }
      set { vmName = value; }
    }
    private  string goldVm;

    [Parameter(Mandatory = true)]
    public string GoldVm
    {
      get { return goldVm; }
      set { goldVm = value; }
    }
    private  string datac;

    [Parameter(Mandatory = true)]
    public string Datac
    {
      get { return datac; }
      set { datac = value; }
    }
    private  string datastore;

    [Parameter(Mandatory = true)]
    public string Datastore
    {
      get { return datastore; }
      set { datastore = value; }
    }
    private  string filer;

    [Parameter(Mandatory = true)]
    public string Filer
    {
      get { return filer; }
      set { filer = value; }
    }
    private string vFiler;

    [Parameter(Mandatory = false)]
    public string VFiler
    {
      get { return vFiler; }
      set { vFiler = value; }
    }
 

    protected override void ProcessRecord()
    {
      handle();
    }

    private void handle()
    {
      using (ApiImplService service = new ApiImplService())
      {
        requestSpec request = new requestSpec();
        request.serviceUrl = "https://" + vcServer + "/sdk";

        request.vcUser = user;

        request.vcPassword = password;


        vmSpec vmSpec = new vmSpec();
        vmSpec.powerOn = true;

        cloneSpecEntry csEntry = new cloneSpecEntry();
        csEntry.key = vmName;
        csEntry.value = vmSpec;

        cloneSpecEntry[] clones = new cloneSpecEntry[1];
        clones[0] = csEntry;

        cloneSpec cSpec = new cloneSpec();
        cSpec.clones = clones;

        cSpec.containerMoref = service.getMoref(datac, "Datacenter", request);

        // The template lookup has to come first, because getVmFiles lists files for this same
        // reference.
        string templateId = service.getMoref(goldVm, "VirtualMachine", request);
        cSpec.templateMoref = templateId;

        vmFileSpec[] vmFiles = service.getVmFiles(templateId, request);

        controllerSpec controller = new controllerSpec();
        controller.ipAddress = filer;
        controller.username = "root";
        controller.password = "PASSWORD";
        controller.ssl = true;
        // Without VFiler, vfilerContext stays unset.
        if (vFiler != null)
        {
          controller.vfilerContext = vFiler;
        }

        vmFileSpec[] destFiles = new vmFileSpec[vmFiles.Length];
        // Each source file maps to one destination with the same sourcePath, all on the one
        // datastore and sharing one controller object. The datastore is looked up again for each
        // file, so a template with three files costs three identical lookups.
        for (int i = 0; i < vmFiles.Length; i++)
        {
          datastoreSpec datastoreSpec = new datastoreSpec();
          datastoreSpec.controller = controller;
          datastoreSpec.mor = service.getMoref(datastore, "Datastore", request);
          vmFileSpec destVmFile = new vmFileSpec();
          destVmFile.destDatastoreSpec = datastoreSpec;
          destVmFile.sourcePath = vmFiles[i].sourcePath;
          destFiles[i] = destVmFile;
        }

        cSpec.files = destFiles;

        // The clone spec is attached only now, after every lookup has used the request.
        request.cloneSpec = cSpec;

        service.createClones(request);

      }
    }
  }
}
