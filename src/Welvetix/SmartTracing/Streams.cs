using System.IO;

namespace Welvetix.SmartTracing
{
	/// <summary>
	/// Opens a stream for the given file name.
	/// </summary>
	public delegate Stream StreamObtainer(string fileName);
}
