using System;

namespace Waste.PkgTools
{
	public static class PkgFunctions
	{
		public static void destroyBuffer(IntPtr buffer) { throw new NotImplementedException("issue: Asset loading (Waste)"); }
		public static int countOfFileOpened() { throw new NotImplementedException("issue: Asset loading (Waste)"); }
	}
}
