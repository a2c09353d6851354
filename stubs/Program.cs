// Stand-in for the workflow server (http://localhost:80) and the clone service
// (http://localhost:8143), which command other machines and can't be had here. Both answer from
// data.xml beside this file and print each request they get.
using System.Xml.Linq;
using SoapCore;
using WFA.RCU;

var data = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "data.xml")).Root;
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning).AddFilter("SoapCore", LogLevel.Warning);
builder.WebHost.UseUrls("http://localhost:80", "http://localhost:8143");
builder.Services.AddSoapCore();
builder.Services.AddSingleton<ApiImpl>(new CloneService(data.Element("inventory")));
var app = builder.Build();

IResult Xml(XElement element) => Results.Content(element.ToString(), "application/xml");

// The job whose jobId is the last segment of the path, or null.
XElement Job(string path) =>
    data.Element("jobs").Elements("job").FirstOrDefault(j => (string)j.Element("jobId") == path.Split('/').Last());

var workflow = app.MapGroup("").RequireHost("*:80");
workflow.MapGet("/rest/system", () =>
{
    Console.WriteLine("GET system");
    return Xml(data.Element("system"));
});
workflow.MapGet("/rest/{**path}", (string path, HttpRequest request) =>
{
    Console.WriteLine("GET job " + path);
    XElement job = Job(path);
    if (job == null)
    {
        return Results.NotFound();
    }
    string server = "http://" + request.Host + "/";
    string jobUrl = server + "jobs/" + (string)job.Element("jobId") + "/";
    XElement Action(string rel, string href) => new XElement("action", new XAttribute("rel", rel), new XAttribute("href", href));
    XElement answer = new XElement(job);
    answer.Add(Action("credentials", server + "credentials"), Action("globalconfig", server + "globalconfig"),
        Action("updateprogress", jobUrl + "updateprogress"), Action("returnparameter", jobUrl + "returnparameter"));
    return Xml(answer);
});
workflow.MapGet("/credentials", (string hostId) =>
{
    Console.WriteLine("GET credentials hostId=" + hostId);
    XElement host = data.Element("credentials").Elements("host").FirstOrDefault(h => (string)h.Attribute("id") == hostId);
    return Xml(new XElement("credentials", host?.Elements()));
});
workflow.MapGet("/globalconfig", (string configKey) =>
{
    Console.WriteLine("GET globalconfig configKey=" + configKey);
    XElement config = data.Element("configuration").Elements("config").FirstOrDefault(c => (string)c.Attribute("key") == configKey);
    return Xml(config ?? new XElement("config", new XAttribute("key", configKey ?? "")));
});
workflow.MapPut("/jobs/{id}/updateprogress", async (string id, HttpRequest request) =>
{
    XElement progress = await XElement.LoadAsync(request.Body, LoadOptions.None, default);
    Console.WriteLine("PUT progress job " + id + ": " + progress.ToString(SaveOptions.DisableFormatting));
    XElement job = Job(id);
    if (job == null)
    {
        return Results.NotFound();
    }
    job.Element("progress")?.Remove();
    job.Add(progress);
    return Results.Ok();
});
workflow.MapPost("/jobs/{id}/returnparameter", async (string id, HttpRequest request) =>
{
    XElement parameter = await XElement.LoadAsync(request.Body, LoadOptions.None, default);
    Console.WriteLine("POST returnParameter job " + id + ": " + parameter.ToString(SaveOptions.DisableFormatting));
    XElement job = Job(id);
    if (job == null)
    {
        return Results.NotFound();
    }
    job.Add(parameter);
    return Results.Ok();
});

app.UseWhen(context => context.Connection.LocalPort == 8143,
    clone => clone.UseSoapEndpoint<ApiImpl>("/kamino/public/api", new SoapEncoderOptions(), SoapSerializer.XmlSerializer));
app.Run();
