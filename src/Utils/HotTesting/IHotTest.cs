/*
 * Contract for a named test with severity and dependency, run against a manager.
 */
namespace Utils.HotTesting
{
	public interface IHotTest
	{
		string Name { get; }
		TestSeverity Severity { get; }
		TestDependency Dependency { get; }
		TestOutcome Run(HotTestManager ctx);
	}
}
