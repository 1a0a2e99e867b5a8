namespace Utils.Translation
{
	/// <summary>
	/// Names of the files that AppConfig reads and writes.
	/// </summary>
	internal static class Files
	{
		public const string AppConfigFile = "AppConfig.xml";
		public const string ServiceConfigFile = "ServiceConfig.xml";
		public const string UserLanguageCode = "UserLanguageCode.txt";
	}
}
