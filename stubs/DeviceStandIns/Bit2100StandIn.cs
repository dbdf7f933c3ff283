// Stand-in for the TelbeRen BIT-2100 switch system: a SCPI responder with frames, modules and paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelbeRen.DeviceStandIns
{
	/// <summary>
	/// Frames are given as "frame:paths,paths,...;frame:..." with the number of paths of each
	/// module. A module is set to a path from 0 (open) to its number of paths. Faults go to the
	/// error queue as 'code,"message"' and SYST:ERR? answers +0,"No Error" when it is empty.
	/// </summary>
	public class Bit2100StandIn : LineServer
	{
		public const string NoError = "+0,\"No Error\"";

		readonly SortedDictionary<int, int[]> m_ModulePaths = new SortedDictionary<int, int[]>();

		readonly Dictionary<int, int[]> m_Paths = new Dictionary<int, int[]>();

		readonly Queue<string> m_Errors = new Queue<string>();

		readonly List<string> m_Received = new List<string>();

		public Bit2100StandIn(int port, string frames)
			: base(port)
		{
			SetFrames(frames);
		}

		public int SelectedFrame { get; private set; }

		/// <summary>
		/// The answer to *TST?; 0 is a passed self-test.
		/// </summary>
		public int SelfTestResult { get; set; }

		public IList<string> Received
		{
			get { lock (this) return m_Received.ToArray(); }
		}

		/// <summary>
		/// Replaces the frames, all modules open, the first frame selected.
		/// </summary>
		public void SetFrames(string frames)
		{
			lock (this)
			{
				m_ModulePaths.Clear();
				foreach (string frame in frames.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] parts = frame.Split(':');
					m_ModulePaths[int.Parse(parts[0], CultureInfo.InvariantCulture)] = parts[1].Split(',').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
				}
				ResetPaths();
			}
		}

		/// <summary>
		/// The path each module of the frame is set to.
		/// </summary>
		public int[] GetPaths(int frame)
		{
			lock (this)
				return (int[])m_Paths[frame].Clone();
		}

		void ResetPaths()
		{
			m_Paths.Clear();
			foreach (KeyValuePair<int, int[]> frame in m_ModulePaths)
				m_Paths[frame.Key] = new int[frame.Value.Length];
			SelectedFrame = m_ModulePaths.Keys.FirstOrDefault();
		}

		protected override string Answer(string line)
		{
			m_Received.Add(line);
			string[] words = line.Split(new[] { ' ' }, 2);
			string argument = words.Length > 1 ? words[1] : "";
			switch (words[0].ToUpperInvariant())
			{
				case "*IDN?":
					return "TelbeRen,BIT-2100 Switch,0,1.0";
				case "*TST?":
					return SelfTestResult.ToString(CultureInfo.InvariantCulture);
				case "*RST":
					ResetPaths();
					return null;
				case "*CLS":
					m_Errors.Clear();
					return null;
				case "SYST:ERR?":
					return m_Errors.Count > 0 ? m_Errors.Dequeue() : NoError;
				case "SYST:CONF?":
					return string.Join(";", m_ModulePaths.Select(f => f.Key + ":" + string.Join(",", f.Value)));
				case "SEL:FRAM":
					SelectFrame(argument);
					return null;
				case "PATH":
					SetPath(argument);
					return null;
				default:
					m_Errors.Enqueue("-113,\"Undefined header;" + line + "\"");
					return null;
			}
		}

		void SelectFrame(string argument)
		{
			int frame;
			if (!int.TryParse(argument, NumberStyles.Integer, CultureInfo.InvariantCulture, out frame))
				m_Errors.Enqueue("-104,\"Data type error;" + argument + "\"");
			else if (!m_ModulePaths.ContainsKey(frame))
				m_Errors.Enqueue("-222,\"Data out of range;no frame " + frame + "\"");
			else
				SelectedFrame = frame;
		}

		void SetPath(string argument)
		{
			string[] values = argument.Split(',');
			int module, path;
			if (values.Length != 2 || !int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out module)
				|| !int.TryParse(values[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out path))
				m_Errors.Enqueue("-104,\"Data type error;" + argument + "\"");
			else if (!m_ModulePaths.ContainsKey(SelectedFrame) || module < 0 || module >= m_ModulePaths[SelectedFrame].Length)
				m_Errors.Enqueue("-222,\"Data out of range;no module " + module + " in frame " + SelectedFrame + "\"");
			else if (path < 0 || path > m_ModulePaths[SelectedFrame][module])
				m_Errors.Enqueue("-222,\"Data out of range;no path " + path + " on module " + module + " in frame " + SelectedFrame + "\"");
			else
				m_Paths[SelectedFrame][module] = path;
		}
	}
}
