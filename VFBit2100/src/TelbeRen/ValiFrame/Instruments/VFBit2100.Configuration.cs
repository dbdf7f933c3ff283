using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelbeRen.ValiFrame.Instruments
{
	public partial class VFBit2100
	{
		/// <summary>
		/// Reads the frames and their modules from the instrument. Does nothing while
		/// disconnected. A failed read throws and keeps the last configuration.
		/// </summary>
		void UpdateConfiguration()
		{
			if (!Connected)
				return;
			// The answer lists the frames separated by ';', each as "frame:paths,paths,..." with the
			// number of paths of each module in module order.
			string answer = Query("SYST:CONF?", "system configuration");
			List<VFSwitchFrame> frames = new List<VFSwitchFrame>();
			foreach (string frame in answer.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = frame.Split(':');
				if (parts.Length != 2)
					throw new VFInstrumentException("Could not read the configuration of the BIT-2100 Switch system ('" + answer + "')");
				List<int> modulePaths = new List<int>();
				foreach (string paths in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					modulePaths.Add(int.Parse(paths, NumberStyles.None, CultureInfo.InvariantCulture));
				frames.Add(new VFSwitchFrame(int.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture), modulePaths.ToArray()));
			}
			m_SystemConfiguration = frames.ToArray();
		}
	}

	/// <summary>
	/// One frame of a BIT-2100 Switch system and the modules it holds.
	/// </summary>
	public class VFSwitchFrame
	{
		public VFSwitchFrame(int frame, int[] modulePaths)
		{
			Frame = frame;
			ModulePaths = modulePaths;
		}

		/// <summary>
		/// The number SelectFrame takes.
		/// </summary>
		public int Frame { get; private set; }

		/// <summary>
		/// The number of paths of each module, indexed by the zero-based module number.
		/// </summary>
		public int[] ModulePaths { get; private set; }

		public override string ToString()
		{
			return "Frame " + Frame.ToString() + ": " + ModulePaths.Length.ToString() + " modules, paths " + string.Join(", ", ModulePaths);
		}
	}
}
