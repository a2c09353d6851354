using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

namespace WFA.Tests
{
    /// <summary>
    /// Runs the cmdlets as PowerShell runs them, against the stand-ins and job 42 of stubs/data.xml.
    /// </summary>
    [Collection("stand-ins")]
    public class CmdletTests
    {
        private readonly StandIns standIns;

        public CmdletTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        private static Collection<PSObject> Run(string script)
        {
            using PowerShell ps = PowerShell.Create();
            // Commands.Clear is needed because AddCommand queued Import-Module on this PowerShell;
            // without it, the script below would be added to that same pipeline.
            ps.AddCommand("Import-Module").AddArgument(Path.Combine(AppContext.BaseDirectory, "WFA.dll")).Invoke();
            ps.Commands.Clear();
            ps.Runspace.SessionStateProxy.SetVariable("Uri", "/rest/jobs/42");
            // With ErrorActionPreference set to Stop, a cmdlet error ends the script as a
            // RuntimeException, which is what the ThrowsAny assertions rely on.
            return ps.AddScript("$ErrorActionPreference = 'Stop'; " + script).Invoke();
        }

        private static string Single(string script)
        {
            // Fails unless the script outputs exactly one object, and that object must be a
            // string.
            return (string)Assert.Single(Run(script)).BaseObject;
        }

        private static XElement Job()
        {
            using HttpClient client = new HttpClient();
            return XElement.Parse(client.GetStringAsync("http://localhost/rest/rest/jobs/42").Result);
        }

        [Fact]
        public void AddWfaWorkflowParameter_CachesAndPostsReturnParameter()
        {
            // A fresh value is used because posted return parameters are appended to the job and
            // never removed, so a fixed value could match a post made in an earlier run of the
            // test.
            string value = Guid.NewGuid().ToString("N");
            Run("Add-WfaWorkflowParameter -Name size -Value " + value + " -AddAsReturnParameter $true");

            // The parameter cache is a workflow_data/42.xml file in the current directory, named
            // after the job number.
            XElement cache = XElement.Load(Path.Combine(Directory.GetCurrentDirectory(), "workflow_data", "42.xml"));
            Assert.Contains(cache.Elements("parameter"), p => (string)p.Element("name") == "size" && (string)p.Element("value") == value);
            Assert.Contains(Job().Elements("returnParameter"), p => (string)p.Element("name") == "size" && (string)p.Element("value") == value);
        }

        [Fact]
        public void GetWfaWorkflowParameter_ReadsCachedValue()
        {
            Assert.Equal("blue", Single("Add-WfaWorkflowParameter -Name color -Value blue; Get-WfaWorkflowParameter -Name color"));
        }

        [Fact]
        public void WorkflowParameter_ReplacesCachedNameAndRejectsUnknownName()
        {
            // Adding count twice and reading back "2" shows that the second add replaced the first
            // rather than adding a second entry.
            Assert.Equal("2", Single("Add-WfaWorkflowParameter -Name count -Value 1; Add-WfaWorkflowParameter -Name count -Value 2; Get-WfaWorkflowParameter -Name count"));
            Assert.ThrowsAny<RuntimeException>(() => Run("Get-WfaWorkflowParameter -Name nosuch"));
        }

        [Fact]
        public void GetWfaCredentials_ReturnsHostCredential()
        {
            PSCredential credential = (PSCredential)Assert.Single(Run("Get-WfaCredentials -HostName cluster1")).BaseObject;
            Assert.Equal("admin", credential.UserName);
            // Converting through NetworkCredential turns the SecureString password back into plain
            // text so it can be compared.
            Assert.Equal("Secret1", new NetworkCredential("", credential.Password).Password);
        }

        [Fact]
        public void GetNaCredentials_ReturnsHostCredential()
        {
            PSCredential credential = (PSCredential)Assert.Single(Run("Get-NaCredentials filer1")).BaseObject;
            Assert.Equal("root", credential.UserName);
            Assert.Equal("FilerPw", new NetworkCredential("", credential.Password).Password);
        }

        [Fact]
        public void GetWfaConfiguration_ReturnsValue()
        {
            Assert.Equal("mail.example.com", Single("Get-WfaConfiguration -ConfigKey smtp.server"));
        }

        [Fact]
        public void UnknownHostAndKey_WriteNull()
        {
            Assert.Null(Assert.Single(Run("Get-WfaCredentials -HostName nohost")));
            Assert.Null(Assert.Single(Run("Get-NaCredentials nohost")));
            Assert.Null(Assert.Single(Run("Get-WfaConfiguration -ConfigKey nokey")));
        }

        [Fact]
        public void GetWfaRestParameter_ReadsJobElement()
        {
            Assert.Equal("Clone VM", Single("Get-WfaRestParameter -Name workflowName"));
        }

        [Fact]
        public void GetWfaVendor_ReturnsVendor()
        {
            Assert.Equal("Example Systems", Single("Get-WfaVendor"));
        }

        [Fact]
        public void GetWfaVersion_ShortAndFull()
        {
            Assert.Equal("4.2.0", Single("Get-WfaVersion"));
            Assert.Equal("4.2.0.1.7", Single("Get-WfaVersion -Full"));
        }

        [Fact]
        public void SetWfaCommandProgress_ServerHoldsProgress()
        {
            PSObject output = Assert.Single(Run("Set-WfaCommandProgress -ProgressPercentage 40 -Note half"));
            // The cmdlet also outputs an object whose ProgressPercentage is the integer 40.
            Assert.Equal(40, output.Properties["ProgressPercentage"].Value);

            XElement progress = Job().Element("progress");
            Assert.Equal("40", (string)progress.Element("progressPercentage"));
            Assert.Equal("half", (string)progress.Element("note"));
        }

        [Fact]
        public void CopyNaVM_AsksCloneServiceForClone()
        {
            Run("Copy-NaVM -VcServer vc1 -User admin -Password pw -VmName web01 -GoldVm gold-linux -Datac DC1 -Datastore nfs-ds1 -Filer filer1 -VFiler vfiler1");

            // container and template are the morefs that getMoref found in the inventory for DC1
            // and gold-linux, and each file line shows the datastore and controller chosen for
            // nfs-ds1, filer1 and vfiler1.
            Assert.True(standIns.Printed("createClones clone=web01 powerOn=True container=datacenter-2 template=vm-101"));
            Assert.True(standIns.Printed("file [gold-ds] gold-linux/gold-linux.vmx -> datastore=datastore-7 controller=filer1 vfiler=vfiler1"));
            Assert.True(standIns.Printed("file [gold-ds] gold-linux/gold-linux.vmdk -> datastore=datastore-7 controller=filer1 vfiler=vfiler1"));
        }

        [Fact]
        public void CopyNaVM_WithoutVFilerAndWithUnknownTemplate()
        {
            Run("Copy-NaVM -VcServer vc1 -User admin -Password pw -VmName web02 -GoldVm gold-linux -Datac DC1 -Datastore nfs-ds1 -Filer filer2");
            Assert.True(standIns.Printed("gold-linux.vmdk -> datastore=datastore-7 controller=filer2 vfiler="));
            // With no -VFiler given, no line for filer2 may show a vfiler value beginning with
            // "v".
            Assert.False(standIns.Printed("controller=filer2 vfiler=v"));

            Assert.ThrowsAny<RuntimeException>(() => Run("Copy-NaVM -VcServer vc1 -User admin -Password pw -VmName web03 -GoldVm nosuch -Datac DC1 -Datastore nfs-ds1 -Filer filer1"));
            Assert.False(standIns.Printed("createClones clone=web03"));
        }
    }
}
