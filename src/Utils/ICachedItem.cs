/*
 * Contract for a cached reference-type value with forced refresh and cache clearing.
 */
namespace Utils
{
	public interface ICachedItem<T> where T : class
	{
		T Value { get; }
		void ForceRefresh();
		void ClearCache();
	}
}
