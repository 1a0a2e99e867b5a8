/*
 * Installs process-wide handlers so that an unhandled exception, on a WinForms UI thread or
 * elsewhere, is logged, shown in an error box, and ends the process with exit code 1. Initalize
 * must run before any failure. Its message is a format string in which XXXX becomes the app name
 * and {0} the report text.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Utils
{
	public class UnhandledExceptionHandler
	{
		private static string _errorMsg;
		private static string _appName;

		public static void Initalize(string errorMsg, string appName)
		{
			_errorMsg = errorMsg;
			_appName = appName;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			Application.ThreadException += Application_ThreadException;
			// CatchException routes UI-thread exceptions to the ThreadException handler instead of
			// letting them reach the AppDomain handler.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			HandleException(e.Exception, "ThreadException");
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			HandleException(e.ExceptionObject, "UnhandledException");
		}

		static void HandleException(object exceptionObject, string handler)
		{
			StringBuilder builder = new StringBuilder();
			// Logging and the message box each sit in their own empty catch, so a failing logger
			// cannot stop the box and neither can stop the exit.
			try
			{
				builder.AppendLine("Unhandled exception!");
				builder.AppendLine(string.Format("Exception caught in '{0}'", handler));

				if (exceptionObject is Exception)
				{
					builder.AppendLine((exceptionObject as Exception).ToString());
					builder.AppendLine((exceptionObject as Exception).Message);
				}
				else if (exceptionObject == null)
				{
					builder.AppendLine("(exceptionObject == null)");
				}
				else
				{
					builder.AppendLine(string.Format("(exceptionObject is not Exception and is '{0}') = '{1}'", exceptionObject.GetType(), exceptionObject));
				}

				Logger.WriteText(builder.ToString());
			}
			catch
			{
			}

			try
			{
				// The StringBuilder passed as the format argument inserts the accumulated report
				// text.
				MessageBox.Show(string.Format(_errorMsg.Replace("XXXX", _appName), builder), _appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch
			{
			}

			Environment.Exit(1);
		}
	}
}
