/*
 * Progress stages from waiting through connection, counting and transferring to stop.
 */
namespace Utils
{
	public enum StatusTypes
	{
		Waiting,
		Connection,
		Counting,
		Transfering,
		Stop
	}
}
