// Stand-in for the WikiPathways web service: mono WikiPathwaysService.exe <prefix> [<folder of pathway files>]
using System;
using System.Threading;

namespace WikiPathwaysService
{
  static class Program
  {
    static void Main(string[] args)
    {
      using( var service = new ServiceStandIn(args[0], args.Length > 1 ? args[1] : null) )
      {
        Console.WriteLine("Listening on {0}, serving {1}", args[0], service.Folder);
        Thread.Sleep(Timeout.Infinite);
      }
    }
  }
}
