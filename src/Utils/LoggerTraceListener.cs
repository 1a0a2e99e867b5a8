using System.Diagnostics;

namespace Utils
{
	/// <summary>
	/// Routes System.Diagnostics trace output into the shared Logger trace, with each Write and
	/// WriteLine logged as its own entry.
	/// </summary>
	public class LoggerTraceListener : TraceListener
	{
		public override void Write(string message)
		{
			Logger.WriteText(message);
		}

		public override void WriteLine(string message)
		{
			Logger.WriteText(message);
		}
	}
}
