using System;
using System.Net.Http.Headers;

namespace WikiPathways
{
  public class WikiPathwaysClientConfiguration
  {
    /// <summary>
    /// Built in the static constructor; during that build the instance constructor sees
    /// DefaultConfig as null and copies nothing.
    /// </summary>
    static readonly WikiPathwaysClientConfiguration DefaultConfig;

    static WikiPathwaysClientConfiguration()
    {
      DefaultConfig = new WikiPathwaysClientConfiguration
      {
        ServiceAddress = "https://www.wikipathways.org/",
        MaxConcurrentConnections = 20,
        FailedRequestRetriesCount = 5,
        RetryTimeout = TimeSpan.FromSeconds(5.0),
        RequestTimeout = TimeSpan.FromSeconds(60.0),
        MediaTypeHeader = new MediaTypeWithQualityHeaderValue("*/*")
      };
    }

    /// <summary>
    /// Returns the shared instance; setting its properties changes what later new configurations
    /// copy.
    /// </summary>
    public static WikiPathwaysClientConfiguration Default
    {
      get { return DefaultConfig; }
    }

    /// <summary>
    /// Copies defaults so changes to a new instance never alter Default, though the header object
    /// is shared by reference.
    /// </summary>
    public WikiPathwaysClientConfiguration()
    {
      if( DefaultConfig == null ) return;
      ServiceAddress = DefaultConfig.ServiceAddress;
      FailedRequestRetriesCount = DefaultConfig.FailedRequestRetriesCount;
      RetryTimeout = DefaultConfig.RetryTimeout;
      MaxConcurrentConnections = DefaultConfig.MaxConcurrentConnections;
      RequestTimeout = DefaultConfig.RequestTimeout;
      MediaTypeHeader = DefaultConfig.MediaTypeHeader;
      IsProxyConfigured = DefaultConfig.IsProxyConfigured;
      HttpProxyAddress = DefaultConfig.HttpProxyAddress;
      HttpProxyPassword = DefaultConfig.HttpProxyPassword;
      HttpProxyUserName = DefaultConfig.HttpProxyUserName;
    }

    /// <summary>
    ///   API end-point. Default value "https://www.wikipathways.org/".
    /// </summary>
    public string ServiceAddress { get; set; }

    /// <summary>
    ///   Maximum number of simultaneous connections that may be established
    ///   to API backend. Default value is 20.
    /// </summary>
    public int MaxConcurrentConnections { get; set; }

    /// <summary>
    ///   The number of times to retry the request in case of service failure.
    ///   Default value is 5.
    /// </summary>
    public int FailedRequestRetriesCount { get; set; }

    /// <summary>
    ///   Timeout between request retries in case of service failure.
    ///   Default value is 5 seconds.
    /// </summary>
    public TimeSpan RetryTimeout { get; set; }

    /// <summary>
    ///   Indicates whether proxy configuration was specified.
    /// </summary>
    public bool IsProxyConfigured { get; private set; }

    /// <summary>
    ///   Gets the password value used to authenticate against Http proxy server.
    /// </summary>
    public string HttpProxyPassword { get; private set; }

    /// <summary>
    ///   Gets the Http proxy server address.
    /// </summary>
    public string HttpProxyAddress { get; private set; }

    /// <summary>
    ///   Gets the user name value used to authenticate against Http proxy server.
    /// </summary>
    public string HttpProxyUserName { get; private set; }

    /// <summary>
    ///   Gets the request timeout value. Default value is 60 seconds.
    /// </summary>
    public TimeSpan RequestTimeout { get; set; }

    /// <summary>
    ///   Value of Accept header for request.
    /// </summary>
    public MediaTypeWithQualityHeaderValue MediaTypeHeader { get; set; }

    /// <summary>
    ///   Configures API Client to use proxy for http API calls.
    /// </summary>
    /// <param name="address">Address of proxy server</param>
    /// <param name="userName">User name to authenticate agains proxy server</param>
    /// <param name="password">User password to authenticate against proxy server</param>
    public void SetProxy(string address, string userName, string password)
    {
      // Proxy values take effect only for a SimpleHttp created after this call.
      HttpProxyAddress = address;
      HttpProxyUserName = userName;
      HttpProxyPassword = password;
      IsProxyConfigured = true;
    }

    public void ClearProxy()
    {
      // Cleared values become empty strings, not null.
      HttpProxyAddress = string.Empty;
      HttpProxyUserName = string.Empty;
      HttpProxyPassword = string.Empty;
      IsProxyConfigured = false;
    }
  }
}
