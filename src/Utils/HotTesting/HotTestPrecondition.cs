/*
 * Base class for a named precondition whose subclass check runs under a lock. It records either
 * the check's return value or the thrown exception as Result and moves State to Met or Error.
 * After Met, later calls return AlreadyMet without running the check again; after Error, the next
 * call retries it.
 */
using System;

namespace Utils.HotTesting
{
	public abstract class HotTestPrecondition : IHotTestPrecondition
	{
		/// <summary>
		/// Guards state and result, so readers never see one updated without the other.
		/// </summary>
		object lockObj = new object();
		PreconditionState state;
		object result;
		string name;
		TestDependency dependency;
		/// <summary>
		/// Runs inside the lock; any exception it throws is caught and stored as Result.
		/// </summary>
		protected abstract object FullfillInternal(HotTestManager manager);

		public HotTestPrecondition(string name, TestDependency dependency)
		{
			this.name = name;
			this.dependency = dependency;
		}

		public PreconditionState State { get { lock (lockObj) return state; } }

		public object Result { get { lock (lockObj) return result; } }

		public TestDependency Dependency { get { return this.dependency; } }

		/// <summary>
		/// Проверяет предусловие и переводит его в состояние met или error.
		/// </summary>
		public PreconditionState Fullfill(HotTestManager manager)
		{
			lock (lockObj)
			{

				if (state == PreconditionState.Met)
					return PreconditionState.AlreadyMet;
				{
					try
					{
						result = FullfillInternal(manager);
						this.state = PreconditionState.Met;
					}
					catch (Exception e)
					{
						result = e;
						this.state = PreconditionState.Error;
					}
					return state;
				}
			}
		}

		public string Name { get { return name; } }
	}
}
