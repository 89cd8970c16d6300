/*
 * Builds the absolute request URIs for the service calls by appending a method name and a
 * formatted query to ServicePrefix, and checks organism names against the service's list.
 * IsOrganismSupported accepts three names without any network use; for any other name it downloads
 * and caches the organism list once, under a lock, then compares case-insensitively. Values such
 * as ids and organisms are inserted with string.Format and are not escaped explicitly.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using TACLibrary;
using TACLibrary.Config;

namespace WikiPathways
{
  public static class WikiPathwaysServiceMethods
  {
    /// <summary>
    /// Default of ServicePrefix. Service calls go to ServicePrefix, not to ServiceAddress, which is
    /// used only for the online check and BaseAddress.
    /// </summary>
    private const string PREFIX = "https://webservice.wikipathways.org/";
    private const string ListOrganismsMethodUri = "listOrganisms";
    private const string ListPathwaysMethodUri = "listPathways";
    private const string ListPathwaysMethodQueryFormat = "?organism={0}";
    private const string GetPathwayMethodUri = "getPathway";
    private const string GetPathwayMethodQueryFormat = "?pwId={0}&revision={1}";
    private const string GetPathwayAsMethodUri = "index.php";
    /// <summary>
    /// {0} is the lower-cased format name, {1} the id and {2} the revision.
    /// </summary>
    private const string GetPathwayAsMethodQueryFormat = "?fileType={0}&pwId={1}&revision={2}&method=getPathwayAs";
    /// <summary>
    /// Null until the first lookup that misses the three built-in names; shared by all threads
    /// afterwards.
    /// </summary>
    private static List<string> _organismList;
    private static readonly object _organismListLock = new object();

    /// <summary>
    /// Address that every service call is built from. Default value
    /// "https://webservice.wikipathways.org/".
    /// </summary>
    public static string ServicePrefix { get; set; } = PREFIX;

    public static Uri GetListOrganismsMethodUri()
    {
      Uri uri = CreateMethodUri(ListOrganismsMethodUri);
      return uri;
    }

    public static bool IsOrganismSupported(string organism, out string wikiPathwayOrganismName)
    {
      if(string.IsNullOrWhiteSpace(organism))
      {
        wikiPathwayOrganismName = null;
        return false;
      }
      // For example, " homo_sapiens " is trimmed and becomes "homo sapiens", which matches Homo
      // sapiens below; the out value keeps the caller's casing, not the canonical one.
      wikiPathwayOrganismName = organism.Trim();
      
      if(wikiPathwayOrganismName.Contains("_"))
        wikiPathwayOrganismName = wikiPathwayOrganismName.Replace('_', ' ');

      // These three return true without touching the cached list or the network.
      if("Homo sapiens".Equals(wikiPathwayOrganismName, StringComparison.OrdinalIgnoreCase) ||
          "Mus musculus".Equals(wikiPathwayOrganismName, StringComparison.OrdinalIgnoreCase) ||
          "Rattus norvegicus".Equals(wikiPathwayOrganismName, StringComparison.OrdinalIgnoreCase))
        return true;

      // The list is fetched once per process; a failed fetch leaves it empty and it is never
      // retried. Concurrent first calls wait for the fetch.
      lock(_organismListLock)
      if(_organismList == null)
      {
        _organismList = new List<string>();
        try
        {
          using (var wc = ConfigService.Instance.GetWebClient())
          {
            var xml = wc.DownloadString(GetListOrganismsMethodUri());
            if(!string.IsNullOrWhiteSpace(xml))
            {
              using (var sr = new System.IO.StringReader(xml))
              {
                using (var tr = new XmlTextReader(sr))
                {
                  var doc = new XPathDocument(tr);
                  var nav = doc.CreateNavigator();
                  var nsmgr = new XmlNamespaceManager(nav.NameTable);
                  // Both path steps must be in this namespace, so a response with unqualified or
                  // differently qualified elements yields an empty list.
                  nsmgr.AddNamespace("wpns", "http://www.wso2.org/php/xsd");
                  foreach (XPathNavigator item in
                    nav.Select("wpns:listOrganismsResponse/wpns:organisms", nsmgr))
                  {
                    var s = item.Value;
                    // Blank entries are skipped and the rest are trimmed, so cached names line up
                    // with the trimmed input.
                    if(!string.IsNullOrWhiteSpace(s))
                    {
                      s = s.Trim();
                      _organismList.Add(s);
                    }
                  }
                }

              }
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Log("Unable to get wikipathway organism list.");
          Logger.LogException(ex);
        }
      }

      // This read runs outside the lock; once the fetch block has finished, the list is only read.
      foreach (var s in _organismList)
      {
        if(s.Equals(wikiPathwayOrganismName, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }

      // A miss clears the out value, so callers get null whenever false is returned.
      wikiPathwayOrganismName = null;
      return false;
    }

    public static Uri GetListPathwaysMethodUri(string organism = null)
    {
      string formatted = ListPathwaysMethodUri;
      // Null or empty gives the bare listPathways URI, with no organism filter.
      if(!string.IsNullOrEmpty(organism))
        formatted += string.Format(ListPathwaysMethodQueryFormat, organism);
      Uri uri = CreateMethodUri(formatted);
      return uri;
    }

    public static Uri GetGetPathwayMethodUri(string id, int revision)
    {
      Uri uri = CreateMethodUri(GetPathwayMethodUri + string.Format(GetPathwayMethodQueryFormat, id, revision));
      return uri;
    }

    private static Uri CreateMethodUri(string uriString)
    {
      // ServicePrefix must be an absolute URI ending in a slash; without the slash the method name
      // runs into the host, as in "...org" followed by "listOrganisms".
      return new Uri(ServicePrefix + uriString, UriKind.Absolute);
    }

    public static Uri GetGetPathwayAsMethodUri(string id, int revision, PathwayFormat format)
    {
      // For example, id WP1, revision 0 and PathwayFormat.Png give
      // "index.php?fileType=png&pwId=WP1&revision=0&method=getPathwayAs" after the prefix.
      Uri uri = CreateMethodUri(GetPathwayAsMethodUri +
                                string.Format(GetPathwayAsMethodQueryFormat, format.ToString().ToLowerInvariant(),
                                              id, revision));
      return uri;
    }
  }
}
