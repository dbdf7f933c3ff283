// Stand-in for the ValiFrame instrument layer: the base of drivers that remote-control a compliance application on a scope.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// Names an application revision a driver was tested with, on a member of the driver's
	/// revision enum.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RevisionAttribute : Attribute
	{
		public RevisionAttribute(string revision)
		{
			Revision = revision;
		}

		public string Revision { get; private set; }
	}

	/// <summary>
	/// The address is the scope's host, optionally with ":port". On connect the application is
	/// started by ApplicationNameForStartCommand, its own name must contain
	/// ApplicationNameExpectedRemoteResponse, and a revision that is not among the supported ones
	/// is logged as a warning. The remote interface exchanges text lines: START name, NAME?, REV?.
	/// </summary>
	public abstract class VFDvdFramework : VFInstrument
	{
		/// <summary>
		/// Port of the remote interface when the address names none.
		/// </summary>
		public const int DefaultPort = 9010;

		readonly List<string> m_SupportedRevisions = new List<string>();

		TcpLineSession m_Session;

		protected VFDvdFramework(string name)
			: base(name)
		{
		}

		protected abstract string ApplicationNameForStartCommand { get; }

		protected abstract string ApplicationNameExpectedRemoteResponse { get; }

		/// <summary>
		/// Reads the revisions from the RevisionAttribute of each given enum member.
		/// </summary>
		protected void SetSupportedRevisions(params Enum[] revisions)
		{
			m_SupportedRevisions.Clear();
			foreach (Enum revision in revisions)
			{
				FieldInfo field = revision.GetType().GetField(revision.ToString(), BindingFlags.Public | BindingFlags.Static);
				foreach (RevisionAttribute attribute in field.GetCustomAttributes(typeof(RevisionAttribute), false))
					m_SupportedRevisions.Add(attribute.Revision);
			}
		}

		protected override void ConnectSpecific(string address, TimeSpan timeOut, bool queryIdentity, bool performReset)
		{
			Disconnect();
			string host = address;
			int port = DefaultPort;
			int colon = address.LastIndexOf(':');
			if (colon >= 0)
			{
				host = address.Substring(0, colon);
				port = int.Parse(address.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture);
			}
			TcpLineSession session = TcpLineSession.Open(host, port, timeOut);
			try
			{
				string started = session.Query("START " + ApplicationNameForStartCommand, "start of the application");
				if (started != "OK")
					throw new VFInstrumentException("Could not start '" + ApplicationNameForStartCommand + "' (" + started + ")");
				string application = session.Query("NAME?", "application name");
				if (application.IndexOf(ApplicationNameExpectedRemoteResponse, StringComparison.Ordinal) < 0)
					throw new VFInstrumentException("Wrong application: '" + application + "' answered where '" + ApplicationNameExpectedRemoteResponse + "' was expected (started as '" + ApplicationNameForStartCommand + "')");
				string revision = session.Query("REV?", "application revision");
				if (!m_SupportedRevisions.Contains(revision))
					VFLogger.Instance.Warning(Name + ": revision " + revision + " of '" + application + "' is not among the tested revisions (" + string.Join(", ", m_SupportedRevisions) + ")");
				VFLogger.Instance.Info(Name + " at " + address + ": '" + application + "' revision " + revision);
			}
			catch
			{
				session.Close();
				throw;
			}
			m_Session = session;
			m_Connected = true;
		}

		public override void Disconnect()
		{
			if (m_Session != null)
				m_Session.Close();
			m_Session = null;
			base.Disconnect();
		}
	}
}
