using System;

namespace Utils.HotTesting
{
    /// <summary>
    /// Thrown by a HotTest's asserts when a check fails.
    /// </summary>
    public class AssertionException : Exception
    {
        public AssertionException(string message)
            : base(message)
        {
        }

        public AssertionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
