// Stand-in for the clone service: answers the WFA.RCU contract from the inventory of data.xml and
// prints each clone it is asked for instead of cloning anything.
using System.ServiceModel;
using System.Xml.Linq;
using WFA.RCU;

class CloneService : ApiImpl
{
    private readonly XElement inventory;

    public CloneService(XElement inventory)
    {
        this.inventory = inventory;
    }

    // Inventory elements are named after the object type, e.g. <VirtualMachine name="..." moref="...">.
    public string getMoref(string name, string type, requestSpec requestSpec)
    {
        Console.WriteLine("getMoref name=" + name + " type=" + type + " serviceUrl=" + requestSpec?.serviceUrl + " vcUser=" + requestSpec?.vcUser);
        XElement found = inventory.Elements(type).FirstOrDefault(e => (string)e.Attribute("name") == name);
        if (found == null)
        {
            throw new FaultException("No " + type + " named " + name);
        }
        return (string)found.Attribute("moref");
    }

    public vmFileSpec[] getVmFiles(string moref, requestSpec requestSpec)
    {
        Console.WriteLine("getVmFiles moref=" + moref);
        XElement template = inventory.Elements("VirtualMachine").FirstOrDefault(e => (string)e.Attribute("moref") == moref);
        if (template == null)
        {
            throw new FaultException("No VirtualMachine " + moref);
        }
        return template.Elements("file").Select(f => new vmFileSpec { sourcePath = f.Value }).ToArray();
    }

    public void createClones(requestSpec requestSpec)
    {
        cloneSpec spec = requestSpec.cloneSpec;
        foreach (cloneSpecEntry clone in spec.clones)
        {
            Console.WriteLine("createClones clone=" + clone.key + " powerOn=" + clone.value?.powerOn
                + " container=" + spec.containerMoref + " template=" + spec.templateMoref);
        }
        foreach (vmFileSpec file in spec.files)
        {
            controllerSpec controller = file.destDatastoreSpec.controller;
            Console.WriteLine("  file " + file.sourcePath + " -> datastore=" + file.destDatastoreSpec.mor
                + " controller=" + controller.ipAddress + " vfiler=" + controller.vfilerContext);
        }
    }
}
