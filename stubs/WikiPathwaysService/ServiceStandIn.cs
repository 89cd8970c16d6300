// Stand-in for the WikiPathways web service: answers its calls from a folder of files named
// <id>_<revision>.<fileType>, with name and species taken from each GPML file's root element.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WikiPathwaysService
{
  public sealed class ServiceStandIn : IDisposable
  {
    static readonly XNamespace Ns1 = "http://www.wso2.org/php/xsd";
    static readonly XNamespace Ns2 = "http://www.wikipathways.org/webservice";
    readonly HttpListener _listener = new HttpListener();

    public ServiceStandIn(string prefix, string folder = null)
    {
      Folder = folder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pathways");
      _listener.Prefixes.Add(prefix);
      _listener.Start();
      new Thread(Serve) {IsBackground = true}.Start();
    }

    public string Folder { get; }

    void Serve()
    {
      try
      {
        while( true )
          Answer(_listener.GetContext());
      }
      catch( Exception ) when( !_listener.IsListening )
      {
      }
    }

    void Answer(HttpListenerContext context)
    {
      var query = context.Request.QueryString;
      var url = context.Request.Url;
      var path = url.AbsolutePath;
      int revision;
      int.TryParse(query["revision"], out revision);
      XElement answer = null;
      switch( path.Substring(path.LastIndexOf('/') + 1) )
      {
        case "":
          answer = new XElement("online");
          break;
        case "listOrganisms":
          answer = Root("listOrganismsResponse", Pathways(url).Select(p => p.Element(Ns2 + "species").Value)
                                                              .Distinct()
                                                              .Select(s => new XElement(Ns1 + "organisms", s)));
          break;
        case "listPathways":
          var organism = query["organism"];
          answer = Root("listPathwaysResponse", Pathways(url).Where(p => organism == null ||
                                                                          p.Element(Ns2 + "species").Value == organism));
          break;
        case "getPathway":
          var gpml = Find(query["pwId"], revision, "gpml");
          if( gpml != null )
            answer = Root("getPathwayResponse", Fields(Ns1 + "pathway", gpml, url));
          break;
        case "index.php":
          var file = Find(query["pwId"], revision, query["fileType"]);
          if( file != null && query["method"] == "getPathwayAs" )
            answer = Root("getPathwayAsResponse",
                          new XElement(Ns1 + "data", Convert.ToBase64String(File.ReadAllBytes(file.Path))));
          break;
      }
      var response = context.Response;
      if( answer == null )
        response.StatusCode = 404;
      else
      {
        var body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
        response.ContentType = "text/xml; charset=utf-8";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
      }
      response.Close();
    }

    static XElement Root(string name, object content)
    {
      return new XElement(Ns1 + name, new XAttribute(XNamespace.Xmlns + "ns1", Ns1),
                          new XAttribute(XNamespace.Xmlns + "ns2", Ns2), content);
    }

    /// <summary>
    /// One ns1:pathways element per pathway id, from the GPML file of its newest revision.
    /// </summary>
    XElement[] Pathways(Uri url)
    {
      return Entries().Where(e => e.Type == "gpml")
                      .GroupBy(e => e.Id)
                      .Select(g => Fields(Ns1 + "pathways", g.OrderByDescending(e => e.Revision).First(), url))
                      .ToArray();
    }

    static XElement Fields(XName name, Entry gpml, Uri url)
    {
      var pathway = XDocument.Load(gpml.Path).Root;
      return new XElement(name,
                          new XElement(Ns2 + "id", gpml.Id),
                          new XElement(Ns2 + "url", new Uri(url, "getPathway?pwId=" + gpml.Id)),
                          new XElement(Ns2 + "name", (string) pathway.Attribute("Name")),
                          new XElement(Ns2 + "species", (string) pathway.Attribute("Organism")),
                          new XElement(Ns2 + "revision", gpml.Revision));
    }

    /// <summary>
    /// The file of one type at a revision of a pathway; revision 0 means its newest GPML revision.
    /// </summary>
    Entry Find(string id, int revision, string type)
    {
      var entries = Entries().Where(e => e.Id == id).ToArray();
      if( revision == 0 )
        revision = entries.Where(e => e.Type == "gpml").Select(e => e.Revision).DefaultIfEmpty().Max();
      return entries.FirstOrDefault(e => e.Revision == revision && e.Type == type);
    }

    Entry[] Entries()
    {
      return Directory.GetFiles(Folder).OrderBy(path => path).Select(path =>
      {
        var name = Path.GetFileNameWithoutExtension(path);
        var split = name.LastIndexOf('_');
        return new Entry
        {
          Id = name.Substring(0, split), Revision = int.Parse(name.Substring(split + 1)),
          Type = Path.GetExtension(path).TrimStart('.'), Path = path
        };
      }).ToArray();
    }

    public void Dispose()
    {
      _listener.Close();
    }

    sealed class Entry
    {
      public string Id;
      public int Revision;
      public string Type;
      public string Path;
    }
  }
}
