/*
 * Three message severities: information, warning and error, in that order.
 */
namespace Utils
{
	public enum MessageType
	{
		Information,
		Warning,
		Error
	}
}
