namespace Utils.HotTesting
{
	/// <summary>
	/// A named prerequisite; Fullfill attempts it and reports Unmet, Error or Met (AlreadyMet when
	/// it was met before), with any output left in Result.
	/// </summary>
	public interface IHotTestPrecondition
	{
		string Name { get; }
		PreconditionState State { get; }
		TestDependency Dependency { get; }
		object Result { get; }
		PreconditionState Fullfill(HotTestManager manager);
	}

	public enum PreconditionState
	{
		Unmet,
		Error,
		Met,
		AlreadyMet
	}
}
