using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WikiPathwaysService;
using Xunit;

namespace WikiPathways.Tests
{
  /// <summary>
  /// xUnit does not run tests of one collection in parallel, so changing the static settings inside
  /// a test cannot disturb another test.
  /// </summary>
  [Collection("service")]
  public class ClientTests
  {
    readonly StandIn _standIn;

    /// <summary>
    /// xUnit passes in the one StandIn that it creates for the whole collection.
    /// </summary>
    public ClientTests(StandIn standIn)
    {
      _standIn = standIn;
    }

    [Fact]
    public async Task IsOnlineOnlyWhereTheServiceAnswers()
    {
      var config = WikiPathwaysClientConfiguration.Default;
      using( var client = new WikiPathwaysClient() )
        Assert.True(await client.IsOnline());
      // The port was free a moment ago and nothing listens on it, so the connection fails and
      // IsOnline is expected to be false.
      config.ServiceAddress = "http://127.0.0.1:" + StandIn.FreePort() + "/";
      try
      {
        using( var client = new WikiPathwaysClient() )
          Assert.False(await client.IsOnline());
      }
      finally
      {
        config.ServiceAddress = _standIn.Address;
      }
    }

    [Fact]
    public async Task ListsTheOrganismsOfThePathwayFiles()
    {
      using( var client = new WikiPathwaysClient() )
        Assert.Equal(new[] {"Danio rerio", "Homo sapiens"}, (await client.ListOrganismsAsync()).OrderBy(s => s));
    }

    [Fact]
    public async Task ListsThePathwaysOfAnOrganismAtTheirNewestRevision()
    {
      using( var client = new WikiPathwaysClient() )
      {
        var pathways = await client.ListPathwaysAsync("Homo sapiens");
        Assert.Equal(new[] {"WP1", "WP2"}, pathways.Select(p => p.Id).OrderBy(id => id));
        var glycolysis = pathways.Single(p => p.Id == "WP1");
        Assert.Equal("Glycolysis and gluconeogenesis", glycolysis.Name);
        Assert.Equal(12, glycolysis.Revision);
      }
    }

    [Fact]
    public async Task ListsEveryPathwayWithoutAnOrganism()
    {
      using( var client = new WikiPathwaysClient() )
        Assert.Equal(new[] {"WP1", "WP2", "WP3"}, (await client.ListPathwaysAsync(null)).Select(p => p.Id).OrderBy(id => id));
    }

    [Fact]
    public async Task GetsAPathwaysDetailsAtTheNewestRevisionForRevisionZero()
    {
      using( var client = new WikiPathwaysClient() )
      {
        var pathway = await client.GetPathwayAsync("WP1", 10);
        Assert.Equal(new[] {"WP1", "Glycolysis", "Homo sapiens", _standIn.Address + "getPathway?pwId=WP1"},
                     new[] {pathway.Id, pathway.Name, pathway.Species, pathway.Url});
        Assert.Equal(10, pathway.Revision);
        // Without a revision the newest one, 12, is expected.
        Assert.Equal(12, (await client.GetPathwayAsync("WP1")).Revision);
      }
    }

    [Fact]
    public async Task GetsThePathwayFileInTheAskedFormat()
    {
      using( var client = new WikiPathwaysClient() )
      {
        Assert.Equal(Stored("WP1_12.gpml"), await client.GetPathwayAsAsync("WP1"));
        Assert.Equal(Stored("WP1_12.svg"), await client.GetPathwayAsAsync("WP1", 12, PathwayFormat.Svg));
      }
    }

    [Fact]
    public async Task SendsTheCallsThroughTheConfiguredProxy()
    {
      var config = WikiPathwaysClientConfiguration.Default;
      WikiPathwaysServiceMethods.ServicePrefix = "http://wikipathways.test/";
      config.SetProxy(_standIn.Address, "user", "secret");
      try
      {
        using( var client = new WikiPathwaysClient() )
          Assert.Equal(new[] {"Danio rerio", "Homo sapiens"}, (await client.ListOrganismsAsync()).OrderBy(s => s));
      }
      finally
      {
        config.ClearProxy();
        WikiPathwaysServiceMethods.ServicePrefix = _standIn.Address;
      }
    }

    [Fact]
    public void SupportsTheOrganismsThatTheServiceLists()
    {
      string name;
      Assert.True(WikiPathwaysServiceMethods.IsOrganismSupported("danio_rerio", out name));
      Assert.Equal("danio rerio", name);
      Assert.False(WikiPathwaysServiceMethods.IsOrganismSupported("Pan troglodytes", out name));
      Assert.Null(name);
    }

    [Fact]
    public async Task AnUnknownPathwayFailsTheCallWithTheResponseDetails()
    {
      using( var client = new WikiPathwaysClient() )
      {
        var exception = await Assert.ThrowsAsync<WikiPathwaysClient.WikiPathwaysRequestException>(
          () => client.GetPathwayAsAsync("WPX"));
        Assert.Contains("Error: 404", exception.ToString());
        Assert.Contains(_standIn.Address + "index.php?fileType=gpml&pwId=WPX&revision=0", exception.ToString());
      }
    }

    [Fact]
    public async Task ARetryRescuesACallWhoseFirstAttemptFailed()
    {
      var config = WikiPathwaysClientConfiguration.Default;
      var address = "http://127.0.0.1:" + StandIn.FreePort() + "/";
      WikiPathwaysServiceMethods.ServicePrefix = address;
      config.RetryTimeout = TimeSpan.FromSeconds(1);
      try
      {
        using( var client = new WikiPathwaysClient() )
        {
          // The call starts while nothing listens on the address, so its first attempt fails.
          var call = client.ListOrganismsAsync();
          await Task.Delay(300);
          // The second service starts about 300 ms later on the same address; with a 1 s retry
          // timeout and the fixture's two retries, a retry reaches it and gets both organisms.
          using( new ServiceStandIn(address) )
            Assert.Equal(2, (await call).Length);
        }
      }
      finally
      {
        // 50 ms is the value that StandIn sets for the rest of the collection.
        config.RetryTimeout = TimeSpan.FromMilliseconds(50);
        WikiPathwaysServiceMethods.ServicePrefix = _standIn.Address;
      }
    }

    byte[] Stored(string file)
    {
      return File.ReadAllBytes(Path.Combine(_standIn.Service.Folder, file));
    }
  }
}
