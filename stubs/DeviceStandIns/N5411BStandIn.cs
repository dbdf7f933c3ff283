// Stand-in for the N5411B SATA Tx compliance application on its scope: the remote interface that starts it and names it.
using System.Collections.Generic;

namespace TelbeRen.DeviceStandIns
{
	/// <summary>
	/// Answers START name with OK and starts the one application it holds, whatever the name;
	/// NAME? and REV? then answer that application's name and revision.
	/// </summary>
	public class N5411BStandIn : LineServer
	{
		readonly List<string> m_Started = new List<string>();

		bool m_Running;

		public N5411BStandIn(int port, string name, string revision)
			: base(port)
		{
			Name = name;
			Revision = revision;
		}

		public string Name { get; private set; }

		public string Revision { get; private set; }

		/// <summary>
		/// The names the application was started by.
		/// </summary>
		public IList<string> Started
		{
			get { lock (this) return m_Started.ToArray(); }
		}

		protected override string Answer(string line)
		{
			if (line.StartsWith("START "))
			{
				m_Started.Add(line.Substring("START ".Length));
				m_Running = true;
				return "OK";
			}
			if (line == "NAME?")
				return m_Running ? Name : "";
			if (line == "REV?")
				return m_Running ? Revision : "";
			return "ERROR unknown command " + line;
		}
	}
}
