// Stand-in for TACLibrary.Config.ConfigService of the maker's application library: hands out a
// plain WebClient.
using System.Net;

namespace TACLibrary.Config
{
  public sealed class ConfigService
  {
    public static ConfigService Instance { get; } = new ConfigService();

    public WebClient GetWebClient()
    {
      return new WebClient();
    }
  }
}
