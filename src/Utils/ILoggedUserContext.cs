/*
 * Read-only contract exposing the logged-in user's directories, file paths, hashes, system login
 * and email as strings. Implementations supply every value, and nothing here says how they are
 * derived or whether any may be null.
 */
namespace Utils
{
	public interface ILoggedUserContext
	{
		string LoggedUserDirectory { get; }
		string UserTemporaryDir { get; }
		string ProfileDirPath { get; }
		string ProfileConfigurationFilePath { get; }
		string CrashRecoveryFilePath { get; }
		string UserTransferLogsDir { get; }
		string SynchronizationDatabaseFilename { get; }
		string SQLServerBackupFilePath { get; }
		string TransferTaskListHistoryFilePath { get; }
		string CryptingStoreKeyFilePath { get; }
		string HomeRemoteDir { get; }
		string ProfileHash { get; }
		string SSOUserHash { get; }
		string SystemLogin { get; }
		string Email { get; }
	}
}
