/*
 * Turns one HTTP response body into results by reading its root XML element and passing it to a
 * selector. Each public Parse method pairs ParseResponse with a static selector and a fallback
 * value, which is returned when there is no content or the body is empty. Selectors resolve
 * element names through namespace prefixes declared on the root, so the same code works whether or
 * not the service qualifies its elements.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace WikiPathways
{
  internal class ResponseParser
  {
    const string OrganismElementName = "organisms";
    const string PathwayElementName = "pathways";
    readonly HttpContent _source;
    readonly XmlReaderSettings _xmlReaderSettings;

    public ResponseParser(HttpContent source)
    {
      _source = source;
      _xmlReaderSettings = CreateXmlReaderSettings();
    }

    static XmlReaderSettings CreateXmlReaderSettings()
    {
      // Async must be on, or MoveToContentAsync throws; CloseInput false leaves the stream open
      // for the outer using to dispose.
      var result = new XmlReaderSettings {Async = true, CloseInput = false};
      return result;
    }

    public async Task<string[]> ParseOrganismsListAsync()
    {
      var result = await ParseResponse(CreateOrganismsList, new string[0])
        .ConfigureAwait(false);
      return result;
    }

    static string[] CreateOrganismsList(XElement xml)
    {
      // Descendants matches at any depth, so every organisms element in the body contributes its
      // text, in document order.
      var elementName = xml.GetElementName(OrganismElementName);
      var result = xml.Descendants(elementName)
                      .Select(InnerText)
                      .ToArray();
      return result;
    }

    public async Task<PathwayInfo[]> ParsePathwaysListAsync()
    {
      var result = await ParseResponse(CreatePathwayInfos, new PathwayInfo[0])
        .ConfigureAwait(false);
      return result;
    }

    static PathwayInfo[] CreatePathwayInfos(XElement xml)
    {
      var elementName = xml.GetElementName(PathwayElementName);
      var result = xml.Descendants(elementName)
                      .Select(CreatePathwayInfo)
                      .ToArray();
      return result;
    }

    public async Task<PathwayInfo> ParsePathwayAsync()
    {
      var result = await ParseResponse(SelectPathwayInfo, new PathwayInfo())
        .ConfigureAwait(false);
      return result;
    }

    static PathwayInfo SelectPathwayInfo(XElement xml)
    {
      // Only the first direct pathway child of the root is used.
      var elementName = xml.GetElementName("pathway");
      return CreatePathwayInfo(xml.Element(elementName));
    }

    async Task<T> ParseResponse<T>(Func<XElement, T> resultSelector, T def = default(T))
    {
      if( _source == null )
        return def;
      using( var stream = await _source.ReadAsStreamAsync()
                                       .ConfigureAwait(false) )
      {
        // An empty body returns the fallback instead of being handed to the XML reader.
        if( stream.Length == 0 )
          return def;
        using( var reader = await GetReaderAsync(stream)
          .ConfigureAwait(false) )
        {
          // After MoveToContentAsync the reader sits on the root element, so ReadFrom loads that
          // whole element as the tree the selector sees.
          var xml = (XElement) XNode.ReadFrom(reader);
          return resultSelector(xml);
        }
      }
    }

    async Task<XmlReader> GetReaderAsync(System.IO.Stream stream)
    {
      var reader = XmlReader.Create(stream, _xmlReaderSettings);
      await reader.MoveToContentAsync()
                  .ConfigureAwait(false);
      return reader;
    }

    static PathwayInfo CreatePathwayInfo(XElement source)
    {
      // Child fields use the ns2 prefix, unlike the ns1 default used for the list containers; if
      // ns2 is not declared, the names fall back to no namespace.
      var idElementName = source.GetElementName("id", "ns2");
      var urlElementName = source.GetElementName("url", "ns2");
      var nameElementName = source.GetElementName("name", "ns2");
      var speciesElementName = source.GetElementName("species", "ns2");
      var revisionElementName = source.GetElementName("revision", "ns2");
      // Missing children leave null strings, and a missing or non-numeric revision becomes 0.
      var result = new PathwayInfo
      {
        Id = source.GetElementStringValue(idElementName),
        Url = source.GetElementStringValue(urlElementName),
        Name = source.GetElementStringValue(nameElementName),
        Species = source.GetElementStringValue(speciesElementName),
        Revision = source.GetElementIntValue(revisionElementName),
      };
      return result;
    }

    static string InnerText(XElement e) => e.Value;

    public async Task<byte[]> ParsePathwayGpmlAsync()
    {
      // The root element's full text, concatenated across its descendants, is read as base64 and
      // decoded to raw bytes.
      var text = await ParseResponse<string>(e => e.Value, null);
      var gpml = System.Runtime.Remoting.Metadata.W3cXsd2001.SoapBase64Binary.Parse(text).Value;
      return gpml;
    }
  }
}
