/*
 * Observer contract whose single callback receives a sender and EventArgs-derived arguments.
 */
using System;

namespace Utils
{
	public interface IObserver<TArgs> where TArgs : EventArgs
	{
		void PerformAction(Object sender, TArgs args);
	}
}
