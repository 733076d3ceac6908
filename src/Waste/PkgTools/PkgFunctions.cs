using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Waste.PkgTools
{
	public static class PkgFunctions
	{
		static int opened;	// package files open right now, over all reader threads

		// Reads a whole package file into unmanaged memory; length and buffer are zero when it is missing or unreadable.
		internal static int readFile(string path, out IntPtr buffer)
		{
			buffer = IntPtr.Zero;
			FileStream fs = null;
			try
			{
				fs = File.OpenRead(path);
				Interlocked.Increment(ref opened);
				var bytes = new byte[fs.Length];
				fs.ReadExactly(bytes);
				buffer = Marshal.AllocHGlobal(bytes.Length);
				Marshal.Copy(bytes, 0, buffer, bytes.Length);
				return bytes.Length;
			}
			catch (Exception)
			{
				return 0;
			}
			finally
			{
				if (fs != null)
				{
					fs.Dispose();
					Interlocked.Decrement(ref opened);
				}
			}
		}

		public static void destroyBuffer(IntPtr buffer) { Marshal.FreeHGlobal(buffer); }
		public static int countOfFileOpened() { return opened; }
	}
}
