/*
 * Sends GET requests through one HttpClient, limited by a semaphore and retried on failure. The
 * constructor sets the process-wide connection limit and default proxy before it builds the
 * client, so every later request inherits them. ExecuteAsync loops over ExecuteRequestAsync, which
 * holds a semaphore slot for each send and turns timeouts into a null response. CheckIsOnline
 * makes one request to ServiceAddress without retries and reports any failure as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace WikiPathways
{
  internal sealed class SimpleHttp : IHttp
  {
    readonly WikiPathwaysClientConfiguration _configuration;
    /// <summary>
    /// Sized to MaxConcurrentConnections, the same value given to ServicePointManager, so with the
    /// default of 20 at most 20 sends from this instance are in flight at once.
    /// </summary>
    readonly SemaphoreSlim _semaphore;
    HttpClient _client;

    public SimpleHttp(WikiPathwaysClientConfiguration configuration)
    {
      _configuration = configuration;
      _semaphore = new SemaphoreSlim(_configuration.MaxConcurrentConnections);
      InitializeHttpClient();
    }

    void InitializeHttpClient()
    {
      // Proxy must be set before the HttpClient is created, because its handler is given the
      // default proxy then.
      ConfigureConnectionsLimit();
      ConfigureProxy();
      CreateHttpClient();
    }

    void ConfigureConnectionsLimit()
    {
      // This is a static setting, so it affects every HTTP connection the process makes, not only
      // this client's.
      ServicePointManager.DefaultConnectionLimit = _configuration.MaxConcurrentConnections;
    }

    void CreateHttpClient()
    {
      _client = new HttpClient(new HttpClientHandler {Proxy = WebRequest.DefaultWebProxy})
      {
        // BaseAddress applies only to relative URIs; the absolute URIs built by
        // WikiPathwaysServiceMethods ignore it.
        BaseAddress = new Uri(_configuration.ServiceAddress), Timeout = _configuration.RequestTimeout
      };
    }

    /// <summary>
    /// Tries up to FailedRequestRetriesCount times, waiting RetryTimeout after each failure; with 5
    /// and 5 seconds a fully failing call takes about 25 seconds of delays. When no attempt
    /// succeeded, the caught exceptions are rethrown as an AggregateException.
    /// </summary>
    public async Task<HttpResponseMessage> ExecuteAsync(Uri method)
    {
      HttpResponseMessage response = null;
      var exceptions = new List<Exception>();
      // With FailedRequestRetriesCount at 0 the loop never runs, and null is returned without an
      // exception.
      int attempt = 0;

      while( attempt < _configuration.FailedRequestRetriesCount )
      {
        try
        {
          // The previous attempt's response is disposed before it is replaced, so only the last
          // one survives to be returned.
          response?.Dispose();
          // Each attempt needs a new message, because HttpClient will not send the same
          // HttpRequestMessage twice.
          var request = CreateHttpRequestMessage(method);
          response = await ExecuteRequestAsync(request)
            .ConfigureAwait(false);
        }
        catch( Exception exception )
        {
          exceptions.Add(exception);
        }
        // Only 200 ends the loop early; any other 2xx is retried until the count runs out, and the
        // last response is then returned.
        if( IsSuccessfull(response) ) break;
        await Task.Delay(_configuration.RetryTimeout);
        attempt++;
      }
      // If every attempt returned a response or timed out without throwing, there is nothing to
      // aggregate, and the last response, which may be null, is returned.
      if( !IsSuccessfull(response) && exceptions.Any() )
        throw new AggregateException(exceptions);
      return response;
    }

    public async Task<bool> CheckIsOnline()
    {
      try
      {
        var result = await CanSendRequestToPathwaysService();
        return result;
      }
      catch
      {
        return false;
      }
    }

    async Task<bool> CanSendRequestToPathwaysService()
    {
      var request = CreateHttpRequestMessage(new Uri(_configuration.ServiceAddress));
      var response = await ExecuteRequestAsync(request);
      bool result = response != null && response.IsSuccessStatusCode;
      response?.Dispose();
      return result;
    }

    static bool IsSuccessfull(HttpResponseMessage response)
    {
      return response != null && response.StatusCode == HttpStatusCode.OK;
    }

    HttpRequestMessage CreateHttpRequestMessage(Uri method)
    {
      var request = new HttpRequestMessage(HttpMethod.Get, method);
      request.Headers.Accept.Clear();
      request.Headers.Accept.Add(_configuration.MediaTypeHeader);
      return request;
    }

    async Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage request)
    {
      try
      {
        await _semaphore.WaitAsync();
        // HttpClient reports its Timeout as TaskCanceledException, which is swallowed below so the
        // caller sees null; other exceptions reach the retry loop.
        var response = await _client.SendAsync(request)
                                    .ConfigureAwait(false);
        return response;
      }
      catch( TaskCanceledException )
      {
      }
      finally
      {
        _semaphore.Release();
      }
      return null;
    }

    void ConfigureProxy()
    {
      // Without SetProxy the existing default proxy is left as it is.
      if( !_configuration.IsProxyConfigured ) return;

      var credentials = CreateNetworkCredentials();
      WebRequest.DefaultWebProxy = CreateWebProxy(credentials);
    }

    WebProxy CreateWebProxy(ICredentials credentials)
    {
      var result = new WebProxy {Address = new Uri(_configuration.HttpProxyAddress), Credentials = credentials};
      return result;
    }

    NetworkCredential CreateNetworkCredentials()
    {
      var result = new NetworkCredential(_configuration.HttpProxyUserName, _configuration.HttpProxyPassword);
      return result;
    }

    public void Dispose()
    {
      _client.CancelPendingRequests();
      _client.Dispose();
    }
  }
}
