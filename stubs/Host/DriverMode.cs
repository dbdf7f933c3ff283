// Stand-in for the ValiFrame host program: its instrument manager, loading a driver and running its calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.Host
{
	/// <summary>
	/// Host driver &lt;driver.dll&gt; &lt;address&gt; [call ...]: loads the driver, creates it through its
	/// VFInstanceCreator, connects it and runs the calls in order. Switch calls: configuration,
	/// frame=N, path=MODULE,PATH, paths=P1,P2,P3,P4, selftest, reset. With no calls the driver is
	/// only connected and reported.
	/// </summary>
	static class DriverMode
	{
		public static int Run(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("Host driver <driver.dll> <address> [configuration|frame=N|path=M,P|paths=P1,P2,P3,P4|selftest|reset ...]");
				return 2;
			}
			VFComponent component = null;
			if (!new VFComponentLoader().Load(Path.GetFullPath(args[0]), ref component))
			{
				Console.Error.WriteLine(args[0] + " holds no VFComponent");
				return 1;
			}
			VFInstrument instrument = (VFInstrument)component.CreateInstance();
			instrument.Address = args[1];
			try
			{
				instrument.Connect();
			}
			catch (Exception exception)
			{
				Console.WriteLine("error: " + Program.Describe(exception));
				return 1;
			}
			Console.WriteLine("connected: " + instrument.Name + " (" + instrument.Model + ", " + instrument.Company + ") at " + instrument.Address);
			int result = 0;
			foreach (string call in args.Skip(2))
			{
				try
				{
					Console.WriteLine(call + ": " + RunCall(instrument, call));
				}
				catch (Exception exception)
				{
					Console.WriteLine(call + ": error: " + Program.Describe(exception));
					result = 1;
				}
			}
			instrument.Disconnect();
			return result;
		}

		static string RunCall(VFInstrument instrument, string call)
		{
			string[] words = call.Split('=');
			int[] values = words.Length > 1 ? words[1].Split(',').Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToArray() : new int[0];
			switch (words[0])
			{
				case "configuration":
					// GetConfiguration and SelectFrame are the switch's own, not IVFSwitch members.
					object[] frames = ((dynamic)instrument).GetConfiguration();
					return frames.Length + " frames" + string.Concat(frames.Select(f => Environment.NewLine + "  " + f));
				case "frame":
					((dynamic)instrument).SelectFrame(values[0]);
					return "selected";
				case "path":
					((IVFSwitch)instrument).SetSwitch(values[0], values[1]);
					return "set";
				case "paths":
					((IVFSwitch)instrument).SetSwitch(values[0], values[1], values[2], values[3]);
					return "set";
				case "selftest":
					return instrument.SelfTest() ? "passed" : "failed";
				case "reset":
					instrument.Reset();
					return "done";
				default:
					throw new ArgumentException("unknown call");
			}
		}
	}
}
