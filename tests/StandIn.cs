using System;
using System.Net;
using System.Net.Sockets;
using WikiPathwaysService;
using Xunit;

namespace WikiPathways.Tests
{
  /// <summary>
  /// Serves the stand-in on a free port and points Default and ServicePrefix at it, with short
  /// retries.
  /// </summary>
  public sealed class StandIn : IDisposable
  {
    public readonly ServiceStandIn Service;
    public readonly string Address;

    public StandIn()
    {
      var port = FreePort();
      Address = "http://127.0.0.1:" + port + "/";
      // The wildcard host lets the listener accept requests with any host name, such as the
      // proxied requests for wikipathways.test.
      Service = new ServiceStandIn("http://*:" + port + "/");
      WikiPathwaysServiceMethods.ServicePrefix = Address;
      var config = WikiPathwaysClientConfiguration.Default;
      config.ServiceAddress = Address;
      config.FailedRequestRetriesCount = 2;
      config.RetryTimeout = TimeSpan.FromMilliseconds(50);
    }

    /// <summary>
    /// Port 0 lets the system pick a free port; the listener is stopped before the port is
    /// returned, so another process could still take it.
    /// </summary>
    public static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint) listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    public void Dispose()
    {
      Service.Dispose();
    }
  }

  /// <summary>
  /// The name here matches the Collection attribute on ClientTests, which ties those tests to this
  /// single fixture.
  /// </summary>
  [CollectionDefinition("service")]
  public class ServiceCollection : ICollectionFixture<StandIn>
  {
  }
}
