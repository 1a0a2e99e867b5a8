/*
 * Contract for any type able to hand out a HotTestManager.
 */
namespace Utils.HotTesting
{
	public interface IHotTestManagerProvider
	{
		HotTestManager GetManager();
	}
}
