// Stand-in for the devices on the bench: starts one device stand-in on 127.0.0.1 and prints what it receives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace TelbeRen.DeviceStandIns
{
	static class Program
	{
		const string Usage = "DeviceStandIns bit2100 [--port 5025] [--frames \"1:4,4,4,4;2:8,8\"]\n"
			+ "DeviceStandIns n5411b [--port 9010] [--name \"SATA6G Test\"] [--revision 1.86.0.0]";

		static int Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			for (int i = 1; i + 1 < args.Length; i += 2)
				options[args[i]] = args[i + 1];
			string mode = args.Length > 0 ? args[0] : "";
			LineServer server;
			if (mode == "bit2100")
				server = new Bit2100StandIn(Port(options, 5025), Option(options, "--frames", "1:4,4,4,4;2:8,8"));
			else if (mode == "n5411b")
				server = new N5411BStandIn(Port(options, 9010), Option(options, "--name", "SATA6G Test"), Option(options, "--revision", "1.86.0.0"));
			else
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			server.Traffic += Console.WriteLine;
			Console.WriteLine(mode + " stand-in listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		static string Option(Dictionary<string, string> options, string name, string defaultValue)
		{
			string value;
			return options.TryGetValue(name, out value) ? value : defaultValue;
		}

		static int Port(Dictionary<string, string> options, int defaultPort)
		{
			return int.Parse(Option(options, "--port", defaultPort.ToString()), CultureInfo.InvariantCulture);
		}
	}
}
