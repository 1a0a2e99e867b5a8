using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Utils;

namespace Welvetix.SmartTracing
{
	/// <summary>
	/// Opens a stream for the given file name.
	/// </summary>
	public delegate Stream StreamObtainer(string fileName);

	/// <summary>
	/// Write-only stream over a set of files "baseName_timestamp.extension" in one folder, each
	/// opened through the obtainer. A write goes whole into the current file; once that file has
	/// reached the size limit the next write starts a new one, and the files of the set older than
	/// maxAge, then the oldest while the set is over the total limit, are deleted.
	/// </summary>
	public class RotatingStream : Stream
	{
		private readonly StreamObtainer obtainer;
		private readonly long maxFileSize;
		private readonly long maxTotalSize;
		private readonly TimeSpan maxAge;
		private readonly string directory;
		private readonly string baseName;
		private readonly string extension;
		private Stream current;
		private string currentPath;
		private long currentLength;

		public RotatingStream(StreamObtainer obtainer, long maxFileSizeMB, long maxTotalSizeMB, TimeSpan maxAge,
			string directory, string baseName, string extension)
		{
			this.obtainer = obtainer;
			maxFileSize = maxFileSizeMB * 1024L * 1024L;
			maxTotalSize = maxTotalSizeMB * 1024L * 1024L;
			this.maxAge = maxAge;
			this.directory = directory;
			this.baseName = baseName;
			this.extension = extension;
			Directory.CreateDirectory(directory);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (current == null || currentLength >= maxFileSize)
				OpenNextFile();
			current.Write(buffer, offset, count);
			currentLength += count;
		}

		private void OpenNextFile()
		{
			Close();
			string stamp = MathUtils.GetStringedTimestamp();
			string path = Path.Combine(directory, string.Format("{0}_{1}.{2}", baseName, stamp, extension));
			for (int i = 1; File.Exists(path); i++)
				path = Path.Combine(directory, string.Format("{0}_{1}_{2}.{3}", baseName, stamp, i, extension));
			current = obtainer(path);
			currentPath = path;
			currentLength = 0;
			DeleteOldFiles();
		}

		private void DeleteOldFiles()
		{
			var files = new DirectoryInfo(directory).GetFiles(baseName + "_*." + extension)
				.Where(f => f.FullName != Path.GetFullPath(currentPath))
				.OrderBy(f => f.LastWriteTimeUtc).ToList();
			long total = files.Sum(f => f.Length);
			foreach (var file in files)
			{
				if (DateTime.UtcNow - file.LastWriteTimeUtc > maxAge || total > maxTotalSize)
				{
					total -= file.Length;
					file.Delete();
				}
			}
		}

		public override void Flush()
		{
			if (current != null)
				current.Flush();
		}

		public override void Close()
		{
			if (current != null)
				current.Close();
			current = null;
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}

	/// <summary>
	/// Appends to a file that the file system is asked to keep compressed (NTFS compression on
	/// Windows); where that call is not there, as under Mono, the file stays plain. Either way the
	/// bytes read back are the bytes written.
	/// </summary>
	public class CompressedStream : FileStream
	{
		private const int FSCTL_SET_COMPRESSION = 0x9C040;
		private const short COMPRESSION_FORMAT_DEFAULT = 1;

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool DeviceIoControl(SafeFileHandle hDevice, int dwIoControlCode, ref short lpInBuffer,
			int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

		public CompressedStream(string fileName, int bufferSize)
			: base(fileName, FileMode.Append, FileAccess.Write, FileShare.Read, bufferSize)
		{
			short format = COMPRESSION_FORMAT_DEFAULT;
			try
			{
				DeviceIoControl(SafeFileHandle, FSCTL_SET_COMPRESSION, ref format, sizeof(short), IntPtr.Zero, 0, out _, IntPtr.Zero);
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
		}
	}
}
