/*
 * Checks, outside the service collection, that surrounding spaces and underscores are normalized
 * for a known organism and that a blank name fails with null.
 */
using WikiPathways;
using Xunit;

namespace WikiPathways.Tests
{
  public class OrganismTests
  {
    [Fact]
    public void KnownOrganismsAreSupportedOfflineAndBlankIsNot()
    {
      string name;
      Assert.True(WikiPathwaysServiceMethods.IsOrganismSupported(" homo_sapiens ", out name));
      Assert.Equal("homo sapiens", name);
      Assert.False(WikiPathwaysServiceMethods.IsOrganismSupported("  ", out name));
      Assert.Null(name);
    }
  }
}
