// Stand-in for TACLibrary.Logger of the maker's application library: writes to standard error.
using System;

namespace TACLibrary
{
  public static class Logger
  {
    public static void Log(string message)
    {
      Console.Error.WriteLine(message);
    }

    public static void LogException(Exception exception)
    {
      Console.Error.WriteLine(exception);
    }
  }
}
