/*
 * Public entry point: each call builds an absolute service URI, fetches it through SimpleHttp with
 * retries, passes the content to ResponseParser and disposes the response. TryGetResponse is the
 * single gate that turns every failure into WikiPathwaysRequestException, so parsing runs only on
 * a 2xx response. The HTTP layer is created once in the constructor and shared by all calls until
 * Dispose.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WikiPathways
{
  public sealed class WikiPathwaysClient : IDisposable
  {
    readonly IHttp _httpClient;

    public WikiPathwaysClient()
    {
      // The new configuration copies the static Default, so changes made to
      // WikiPathwaysClientConfiguration.Default before a client is constructed, such as SetProxy,
      // take effect here.
      var config = new WikiPathwaysClientConfiguration();
      _httpClient = new SimpleHttp(config);
    }

    public async Task<bool> IsOnline()
    {
      // Any failure, including a timeout, comes back as false rather than as an exception.
      bool isOnline = await _httpClient.CheckIsOnline();
      return isOnline;
    }

    public async Task<string[]> ListOrganismsAsync()
    {
      var method = WikiPathwaysServiceMethods.GetListOrganismsMethodUri();
      var response = await TryGetResponse(method)
        .ConfigureAwait(false);
      var result = await CompleteListOrganisms(response)
        .ConfigureAwait(false);
      response.Dispose();
      return result;
    }

    static async Task<string[]> CompleteListOrganisms(HttpResponseMessage response)
    {
      var parser = new ResponseParser(response.Content);
      var organisms = await parser.ParseOrganismsListAsync();
      return organisms;
    }

    public async Task<PathwayInfo[]> ListPathwaysAsync(string organism)
    {
      // The organism goes into the query as given; null or empty requests the list with no
      // organism filter.
      var method = WikiPathwaysServiceMethods.GetListPathwaysMethodUri(organism);
      var response = await TryGetResponse(method)
        .ConfigureAwait(false);
      var result = await CompleteListPathwaysAsync(response);
      response.Dispose();
      return result;
    }

    static async Task<PathwayInfo[]> CompleteListPathwaysAsync(HttpResponseMessage response)
    {
      var parser = new ResponseParser(response.Content);
      var result = await parser.ParsePathwaysListAsync();
      return result;
    }

    public async Task<PathwayInfo> GetPathwayAsync(string id, int revision = 0)
    {
      // revision defaults to 0 and is always sent, as revision=0 in that case.
      var method = WikiPathwaysServiceMethods.GetGetPathwayMethodUri(id, revision);
      var response = await TryGetResponse(method)
        .ConfigureAwait(false);
      var result = await CompleteGetPathwayAsync(response);
      response.Dispose();
      return result;
    }

    static async Task<PathwayInfo> CompleteGetPathwayAsync(HttpResponseMessage response)
    {
      var parser = new ResponseParser(response.Content);
      var result = await parser.ParsePathwayAsync();
      return result;
    }

    public async Task<byte[]> GetPathwayAsAsync(string id, int revision = 0, PathwayFormat format = PathwayFormat.Gpml)
    {
      // Every format goes through ParsePathwayGpmlAsync, which base64-decodes the root element's
      // text, so the result is raw bytes whatever format is asked for.
      var method = WikiPathwaysServiceMethods.GetGetPathwayAsMethodUri(id, revision, format);
      var response = await TryGetResponse(method)
        .ConfigureAwait(false);
      var result = await CompleteGetPathwayAsAsync(response);
      response.Dispose();
      return result;
    }

    static async Task<byte[]> CompleteGetPathwayAsAsync(HttpResponseMessage response)
    {
      var parser = new ResponseParser(response.Content);
      var result = await parser.ParsePathwayGpmlAsync();
      return result;
    }

    /// <summary>
    /// Null, non-success and transport failures all end as WikiPathwaysRequestException; the one
    /// thrown for a bad status carries the response itself, while a transport failure becomes its
    /// InnerException.
    /// </summary>
    async Task<HttpResponseMessage> TryGetResponse(Uri method)
    {
      try
      {
        // When every attempt times out, ExecuteAsync returns null without throwing; the check
        // below catches that and reports it with no response attached.
        var response = await _httpClient.ExecuteAsync(method);
        if( response == null || !response.IsSuccessStatusCode )
          throw new WikiPathwaysRequestException(response);
        return response;
      }
      catch( Exception exception ) when( !(exception is WikiPathwaysRequestException) )
      {
        throw new WikiPathwaysRequestException(exception);
      }
    }

    public void Dispose()
    {
      _httpClient.Dispose();
    }

    public class WikiPathwaysRequestException : Exception
    {
      readonly HttpResponseMessage _response;

      /// <summary>
      /// This uses the default Exception message; the details come from ToString.
      /// </summary>
      public WikiPathwaysRequestException(HttpResponseMessage response)
      {
        _response = response;
      }

      public WikiPathwaysRequestException(Exception exception) : base("Request to WikiPathways.org failed.",
                                                                      exception)
      {
      }

      /// <summary>
      /// When a response is attached, the report starts with the status, the request line and both
      /// header sets, then the usual message and stack trace; for example, a 503 with reason
      /// Service Unavailable prints "Error: 503 Service Unavailable".
      /// </summary>
      public override string ToString()
      {
        var sb = new StringBuilder();
        if( _response != null )
        {
          sb.AppendLine("Request to WikiPathways.org failed.\r\n");
          sb.AppendFormat("Error: {0} {1}\r\n", (int) _response.StatusCode, _response.ReasonPhrase);
          sb.AppendFormat("Requested address: {0} {1}\r\n", _response.RequestMessage.Method,
                          _response.RequestMessage.RequestUri);
          sb.AppendLine("Request headers:");
          WriteHeaders(_response.RequestMessage.Headers, sb);
          sb.AppendLine("Response headers:");
          WriteHeaders(_response.Headers, sb);
          sb.AppendLine("\r\n");
        }
        sb.Append(base.ToString());
        return sb.ToString();
      }

      static void WriteHeaders(System.Net.Http.Headers.HttpHeaders headers, StringBuilder sb)
      {
        foreach( var header in headers )
        {
          // A header with several values prints on one line, joined by a comma and a space.
          var line = string.Join(", ", header.Value);
          sb.AppendFormat("  {0}: {1}\r\n", header.Key, line);
        }
      }
    }
  }
}
