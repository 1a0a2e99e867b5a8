namespace Utils.HotTesting
{
    /// <summary>
    /// Describes severity of a HotTest - i.e. when it should be run.
    /// </summary>
    public enum TestSeverity
    {
        /// <summary>
        /// A basic test, which should be completed quickly and will result in 
        /// ongoing services being denied to the invalid hardware/process.
        /// </summary>
        Basic,

        /// <summary>
        /// A nightly test, which can be completed more slowly, but will take 
        /// services offline until the test passes.
        /// </summary>
        Nightly
    }
}
