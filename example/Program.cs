/*
 * Reads a service address, an organism, a pathway id and an optional format from the command line,
 * and aims both the static service prefix and the default client configuration at that address. It
 * then uses one client to print whether the service is online, its organisms, and the organism's
 * pathways with their revisions. It also prints whether the organism is supported under its
 * normalized name, and the pathway's details. Finally it downloads the pathway in the chosen
 * format and writes the bytes to a file in the working directory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using WikiPathways;

namespace Example
{
  /// <summary>
  /// mono Example.exe &lt;service address&gt; &lt;organism&gt; &lt;pathway id&gt; [&lt;format&gt;]
  /// </summary>
  static class Program
  {
    static async Task Main(string[] args)
    {
      WikiPathwaysServiceMethods.ServicePrefix = args[0];
      WikiPathwaysClientConfiguration.Default.ServiceAddress = args[0];
      var organism = args[1];
      var id = args[2];
      // Parsing ignores case, so "svg" and "Svg" both give PathwayFormat.Svg; an unknown name
      // throws, and a missing fourth argument means Gpml.
      var format = args.Length > 3 ? (PathwayFormat) Enum.Parse(typeof(PathwayFormat), args[3], true) : PathwayFormat.Gpml;
      using( var client = new WikiPathwaysClient() )
      {
        Console.WriteLine("Online: {0}", await client.IsOnline());
        Console.WriteLine("Organisms: {0}", string.Join(", ", await client.ListOrganismsAsync()));
        Console.WriteLine("Pathways of {0}:", organism);
        foreach( var pathway in await client.ListPathwaysAsync(organism) )
          Console.WriteLine("  {0} {1} (revision {2})", pathway.Id, pathway.Name, pathway.Revision);
        string normalized;
        // The tests expect normalized to be lower case with underscores turned into spaces, and
        // null when the organism is not supported.
        var supported = WikiPathwaysServiceMethods.IsOrganismSupported(organism, out normalized);
        Console.WriteLine("Supported: {0} ({1})", supported, normalized);
        var details = await client.GetPathwayAsync(id);
        Console.WriteLine("Pathway {0}: {1}, {2}, {3}, revision {4}", details.Id, details.Name, details.Species,
                          details.Url, details.Revision);
        var bytes = await client.GetPathwayAsAsync(id, 0, format);
        // For example, id WP1 with Svg gives the file name WP1.svg.
        var file = id + "." + format.ToString().ToLowerInvariant();
        File.WriteAllBytes(file, bytes);
        Console.WriteLine("Wrote {0}: {1} bytes", file, bytes.Length);
      }
    }
  }
}
