// Stand-in for the ValiFrame host program: picks the mode from the first argument.
using System;
using System.Linq;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.Host
{
	static class Program
	{
		static int Main(string[] args)
		{
			VFLogger.Instance.EntryAdded += (sender, entry) => Console.WriteLine("log: " + entry);
			string mode = args.Length > 0 ? args[0] : "";
			string[] rest = args.Skip(1).ToArray();
			switch (mode)
			{
				case "driver":
					return DriverMode.Run(rest);
				case "sata":
					return SataMode.Run(rest);
				default:
					Console.Error.WriteLine("Host driver <driver.dll> <address> [call ...] | Host sata <SataProduct.dll> [k0|k1] [expert] [show] [panel] [\"Setting=Value\" ...]");
					return 2;
			}
		}

		/// <summary>
		/// The message of an exception and of every exception inside it.
		/// </summary>
		public static string Describe(Exception exception)
		{
			string text = exception.GetType().Name + ": " + exception.Message;
			return exception.InnerException == null ? text : text + " <- " + Describe(exception.InnerException);
		}
	}
}
