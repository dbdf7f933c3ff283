// Stand-in for the ValiFrame framework: the culture a program works in.
using System.Globalization;
using System.Threading;

namespace TelbeRen.ValiFrame.Base
{
	public static class VFCulture
	{
		/// <summary>
		/// Numbers and dates then read and print the same on every machine.
		/// </summary>
		public static void SetCultureInvariantOnCurrentThread()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
		}
	}
}
