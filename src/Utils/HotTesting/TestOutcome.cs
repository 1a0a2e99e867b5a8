namespace Utils.HotTesting
{
    /// <summary>
    /// A HotTest's possible result states.
    /// </summary>
    public enum TestOutcome
    {
        /// <summary>
        /// The test's condition was met.
        /// </summary>
        Success,

        /// <summary>
        /// The test's condition was not met, but the station will still work 
        /// to the end user's satisfaction.
        /// </summary>
        Warning,

        /// <summary>
        /// The test's condition was not met, and the station will not work 
        /// to the end user's satisfaction.
        /// </summary>
        Error
    }
}
