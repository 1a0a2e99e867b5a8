/*
 * Three-way enum choosing connected, disconnected, or both.
 */
namespace Utils.Chronic
{
	public enum ChronType
	{
		Connected,
		Disconnected,
		All
	}
}
