/*
 * Reports the Windows version family. One check reads OS version data through kernel32
 * GetVersionEx into the sequential OsVersionInfo layout, and the other uses Environment.OSVersion.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils
{
	public static class WindowsVersioning
	{
		[DllImport("kernel32")]
		static extern bool GetVersionEx([In, Out] OsVersionInfo osvi);

		public static bool IsRunningOnWindows2008Server()
		{
			OsVersionInfo osvi = new OsVersionInfo();
			// The API reads Size to tell which structure variant it was given; the product fields
			// make this the extended layout.
			osvi.Size = (UInt32)Marshal.SizeOf(osvi);
			GetVersionEx(osvi);
			// Major version 6 with a ProductType other than 1 returns true; every other major
			// version returns false.
			if (osvi.MajorVersion == 6)
			{
				if (osvi.ProductType != 1) // != Windows Vista
					return true;
			}
			return false;
		}

		public static bool IsSystemHigherThanWindowsXP()
		{
			var os = Environment.OSVersion;
			if (os.Platform == PlatformID.Win32NT)
			{
				// Any NT-family system with major version 6 or higher counts as newer than XP.
				if (os.Version.Major >= 6)
					return true;
			}
			return false;
		}
	}
}

[StructLayout(LayoutKind.Sequential)]
internal sealed class OsVersionInfo
{
	public UInt32 Size;
	public UInt32 MajorVersion;
	public UInt32 MinorVersion;
	public UInt32 BuildNumber;
	public UInt32 PlatformId;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
	public string ServicePackName;
	public short ServicePackMajor;
	public short ServicePackMinor;
	public short SuiteMask;
	public Byte ProductType;
	public Byte Reserved;
}
