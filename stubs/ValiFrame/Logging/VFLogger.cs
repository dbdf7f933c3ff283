// Stand-in for the ValiFrame framework: the run log.
using System;
using System.Collections.Generic;

namespace TelbeRen.ValiFrame.Logging
{
	public enum VFLogLevel
	{
		Critical,
		Warning,
		Progress,
		Info,
		Internal
	}

	public class VFLogEntry
	{
		public VFLogEntry(VFLogLevel level, string message)
		{
			Level = level;
			Message = message;
			Time = DateTime.Now;
		}

		public VFLogLevel Level { get; private set; }

		public string Message { get; private set; }

		public DateTime Time { get; private set; }

		public override string ToString()
		{
			return Level + ": " + Message;
		}
	}

	public class VFLogger
	{
		public static VFLogger Instance { get; } = new VFLogger();

		readonly List<VFLogEntry> m_Entries = new List<VFLogEntry>();

		public event EventHandler<VFLogEntry> EntryAdded;

		public IList<VFLogEntry> Entries
		{
			get { lock (m_Entries) return m_Entries.ToArray(); }
		}

		public void Clear()
		{
			lock (m_Entries)
				m_Entries.Clear();
		}

		void Add(VFLogLevel level, string message)
		{
			VFLogEntry entry = new VFLogEntry(level, message);
			lock (m_Entries)
				m_Entries.Add(entry);
			EntryAdded?.Invoke(this, entry);
		}

		public void Critical(string message) { Add(VFLogLevel.Critical, message); }

		public void Critical(Exception exception) { Add(VFLogLevel.Critical, exception.ToString()); }

		public void Warning(string message) { Add(VFLogLevel.Warning, message); }

		public void Progress(string message) { Add(VFLogLevel.Progress, message); }

		public void Info(string message) { Add(VFLogLevel.Info, message); }

		public void Internal(string message) { Add(VFLogLevel.Internal, message); }
	}
}
