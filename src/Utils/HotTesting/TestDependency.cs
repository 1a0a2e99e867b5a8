/*
 * Marks whether a test depends on the not-logged or the logged state.
 */
namespace Utils.HotTesting
{
	public enum TestDependency
	{
		NotLogged,
		Logged
	}
}
