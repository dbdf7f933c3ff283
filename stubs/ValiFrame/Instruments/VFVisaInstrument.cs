// Stand-in for the ValiFrame instrument layer: the base of SCPI instruments addressed by VISA resource strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// Opens raw socket resources (TCPIP0::host::port::SOCKET) over TCP with newline-terminated
	/// SCPI. No VISA library is on this machine, so any other resource fails to open. After each
	/// command the error queue is read until it answers DefaultNoErrorString.
	/// </summary>
	public abstract class VFVisaInstrument : VFInstrument
	{
		/// <summary>
		/// Bounds the error-queue read for an instrument that never answers DefaultNoErrorString.
		/// </summary>
		const int MaxErrorsRead = 20;

		TcpLineSession m_Session;

		protected VFVisaInstrument(string name)
			: base(name)
		{
			DefaultNoErrorString = "+0,\"No error\"";
		}

		/// <summary>
		/// The exact answer of the error queue (SYST:ERR?) when it holds no error.
		/// </summary>
		public string DefaultNoErrorString { get; set; }

		protected override void ConnectSpecific(string address, TimeSpan timeOut, bool queryIdentity, bool performReset)
		{
			Disconnect();
			m_Session = OpenResource(address, timeOut);
			m_Connected = true;
			if (queryIdentity)
				VFLogger.Instance.Info(Name + " at " + address + ": " + Query("*IDN?", "identity"));
			if (performReset)
				Reset();
		}

		static TcpLineSession OpenResource(string address, TimeSpan timeOut)
		{
			string[] parts = address.Split(new[] { "::" }, StringSplitOptions.None);
			int port;
			if (parts.Length == 4 && parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase)
				&& parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase)
				&& int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out port))
				return TcpLineSession.Open(parts[1], port, timeOut);
			throw new VFInstrumentException("Could not open " + address + ": no VISA library is installed, only TCPIP::host::port::SOCKET resources can be opened");
		}

		public override void Disconnect()
		{
			if (m_Session != null)
				m_Session.Close();
			m_Session = null;
			base.Disconnect();
		}

		TcpLineSession Session
		{
			get
			{
				if (m_Session == null)
					throw new VFInstrumentException(Name + " is not connected");
				return m_Session;
			}
		}

		/// <summary>
		/// Sends a command, then throws with the errors the instrument queued for it.
		/// </summary>
		public void SendCommand(string command)
		{
			Session.WriteLine(command);
			List<string> errors = new List<string>();
			string answer;
			while ((answer = Query("SYST:ERR?", "error queue")) != DefaultNoErrorString && errors.Count < MaxErrorsRead)
				errors.Add(answer);
			if (errors.Count > 0)
				throw new VFInstrumentException(string.Join("; ", errors));
		}

		/// <summary>
		/// The description names the value in error messages.
		/// </summary>
		public string Query(string query, string description)
		{
			return Session.Query(query, description);
		}

		public int QueryInt(string query, string description)
		{
			string answer = Query(query, description);
			int value;
			if (!int.TryParse(answer.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				throw new VFInstrumentException("Could not read " + description + ": '" + answer + "' is no integer");
			return value;
		}

		public override void Reset()
		{
			SendCommand("*CLS");
			SendCommand("*RST");
		}
	}
}
