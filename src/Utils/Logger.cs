/*
 * Static front for RollingFileLogger. Initialize creates one shared trace, and a separate trace
 * per logged-user profile directory is created on first use and cached by ProfileDirPath. A null
 * context always goes to the shared trace, so Initialize must run before any logging. If creating
 * a user's trace throws, the shared one is used instead. The DEBUG-conditional methods have their
 * calls removed by the compiler when DEBUG is not defined.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Utils
{
	public class Logger
	{
		static RollingFileLogger trace;
		static string baseName;
		/// <summary>
		/// Keyed by ProfileDirPath, so two contexts with the same path share one logger, the one
		/// built with the first context.
		/// </summary>
		static readonly Dictionary<string, RollingFileLogger> userTraceList = new Dictionary<string, RollingFileLogger>();
		/// <summary>
		/// C# lock is reentrant, so public methods can hold sync and still call
		/// GetTraceForLoggedUser, which locks it again.
		/// </summary>
		static readonly object sync = new object();
		static TimeSpan shortPeriod = TimeSpan.FromDays(7);
		static TimeSpan longPeriod = TimeSpan.FromDays(60);

		public static void Initialize(string baseName, string userDirectory)
		{
			lock (sync)
			{
				// A repeated call keeps the first trace and directory but replaces baseName, which
				// only affects user traces created afterwards.
				if (trace == null)
					trace = new RollingFileLogger(null, userDirectory, baseName, 15, 128, shortPeriod, longPeriod);
				Logger.baseName = baseName;
			}
		}

		static RollingFileLogger GetTraceForLoggedUser(ILoggedUserContext ctx)
		{
			lock (sync)
			{
				if (ctx == null)
					return trace;
				if (userTraceList.ContainsKey(ctx.ProfileDirPath))
					return userTraceList[ctx.ProfileDirPath];
				try
				{
					var newTrace = new RollingFileLogger(ctx, ctx.ProfileDirPath, baseName, 15, 128, shortPeriod, longPeriod);
					userTraceList.Add(ctx.ProfileDirPath, newTrace);
					return newTrace;
				}
				catch
				{
					// The failure is not cached, so the next call for that context tries to create
					// its logger again.
					return trace;
				}
			}
		}

		public static bool IsInitialized { get { return trace != null; } }

		public static SmartTraceSource GetTraceSource(string traceName, ILoggedUserContext loggedUserContext = null)
		{
			lock (sync)
			{
				if (loggedUserContext == null)
					trace.GetSource(traceName);
				return GetTraceForLoggedUser(loggedUserContext).GetSource(traceName);
			}
		}

		public static string GetFileName(ILoggedUserContext ctx = null)
		{
			lock (sync)
			{
				// Does not create a user's trace: returns null until some write for that profile
				// has created it.
				if (ctx == null)
					return trace.GetCurrentPath();
				if (userTraceList.ContainsKey(ctx.ProfileDirPath))
					return userTraceList[ctx.ProfileDirPath].GetCurrentPath();
				else
					return null;
			}
		}

		public static void WriteHeaders(ILoggedUserContext ctx, string appVersion)
		{
			lock (sync) GetTraceForLoggedUser(ctx).WriteHeader(appVersion);
		}

		public static void WriteHeaders(string appVersion)
		{
			lock (sync) GetTraceForLoggedUser(null).WriteHeader(appVersion);
		}

		public static void WriteException(Exception e)
		{
			lock (sync) GetTraceForLoggedUser(null).LogException(e);
		}
		public static void WriteException(ILoggedUserContext ctx, Exception e)
		{
			lock (sync) GetTraceForLoggedUser(ctx).LogException(e);
		}

		public static void WriteText(string format, params object[] args)
		{
			GetTraceForLoggedUser(null).LogFormat(format, args);
		}

		public static void WriteText(ILoggedUserContext ctx, string format, params object[] args)
		{
			GetTraceForLoggedUser(ctx).LogFormat(format, args);
		}

		[Conditional("DEBUG")]
		public static void WriteDebugText(string format, params object[] args)
		{
			WriteText(format, args);
		}

		[Conditional("DEBUG")]
		public static void WriteDebugText(ILoggedUserContext ctx, string format, params object[] args)
		{
			WriteText(ctx, format, args);
		}

		[Conditional("DEBUG")]
		public static void WriteDebugTextIf(string p, bool condition)
		{
		}

		[Conditional("DEBUG")]
		public static void WriteDebugTextIf(ILoggedUserContext ctx, string p, bool condition)
		{
		}
	}
}
