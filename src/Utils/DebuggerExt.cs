/*
 * Prompts to attach a debugger, only in builds defining DEBUG.
 */
using System.Diagnostics;

namespace Utils
{
  public static class DebuggerExt
  {
    [Conditional("DEBUG")]
    public static void LaunchInDebug()
    {
      Debugger.Launch();
    }   
  }
}
