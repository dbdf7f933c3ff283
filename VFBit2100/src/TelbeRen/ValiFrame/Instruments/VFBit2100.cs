/*
 * Drives a multi-module switch over an instrument connection, refreshing its frame configuration
 * through UpdateConfiguration after construction, reset and each successful connect. Connecting
 * tries the given address first and, if anything in that attempt throws, retries once, turning a
 * TCPIP INST0 address into a raw socket address on port 5025. Frame and path selection send text
 * commands and silently do nothing while not connected.
 */
using System;
using System.Collections.Generic;

using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	public partial class VFBit2100 : VFVisaInstrument, IVFSwitch
	{
		/// <summary>
		/// Starts as an empty array rather than null.
		/// </summary>
		VFSwitchFrame[] m_SystemConfiguration = new VFSwitchFrame[0];

		public VFBit2100()
			: base("TelbeRen BIT-2100 Switch")
		{
			m_model.Value = "BIT-2100 Switch";
			m_company.Value = "TelbeRen";
			UpdateConfiguration();
			DefaultNoErrorString = "+0,\"No Error\"";
		}

		public override void Reset()
		{
			base.Reset();
			try
			{
				// Only configuration failures are wrapped here; errors from base.Reset propagate
				// unchanged.
				UpdateConfiguration();
			}
			catch (Exception exception)
			{
				throw new ApplicationException("Could not connect to BIT-2100 Switch system.", exception);
			}
		}

		protected override void ConnectSpecific(string address, TimeSpan timeOut, bool queryIdentity, bool performReset)
		{
			// Add support for connection without VISA driver.
			try
			{
				base.ConnectSpecific(address, timeOut, queryIdentity, performReset);
				UpdateConfiguration();
			}
			catch
			{
				try
				{
					// The test ignores case, for example TCPIP0::host::inst0::instr becomes
					// TCPIP0::host::5025::SOCKET; any other address is retried unchanged.
					if (address.ToUpper().StartsWith("TCPIP") && address.ToUpper().EndsWith("::INST0::INSTR"))
					{
						// Convert to non VISA TCP/IP connection
						address = address.Remove(address.Length - "::INST0::INSTR".Length) + "::5025::SOCKET";
					}
					base.ConnectSpecific(address, timeOut, queryIdentity, performReset);
					UpdateConfiguration();
				}
				catch (Exception exception)
				{
					throw new ApplicationException("Could not connect to BIT-2100 Switch system.", exception);
				}
			}
		}

		public VFSwitchFrame[] GetConfiguration()
		{
			// Calls UpdateConfiguration on every read, then returns the field.
			UpdateConfiguration();
			return m_SystemConfiguration;
		}

		public void SelectFrame(int frame)
		{
			if (!Connected)
				return;
			try
			{
				SendCommand("SEL:FRAM " + frame.ToString());
			}
			catch (Exception exception)
			{
				throw new VFInstrumentException("Could not select frame " + frame.ToString() + " (" + exception.Message + ")", exception);
			}
		}
		
		#region IVFSwitch Members

		public void SetSwitch(int module/* zero-based */, int path)
		{
			if (!Connected)
				return;
			try
			{
				SendCommand("PATH " + module.ToString() + "," + path.ToString());
			}
			catch (Exception exception)
			{
				throw new VFInstrumentException("Could not set module " + module.ToString() + " to " + path.ToString() + " (" + exception.Message + ")", exception);
			}
		}
		/// <summary>
		/// Ports map in order to modules 0 to 3, one command each; a failure stops the remaining
		/// modules.
		/// </summary>
		public void SetSwitch(int port1, int port2, int port3, int port4)
		{
			SetSwitch(0, port1);
			SetSwitch(1, port2);
			SetSwitch(2, port3);
			SetSwitch(3, port4);
		}
		public override bool SelfTest()
		{
			// Passes only when the self-test query returns 0.
			return QueryInt("*TST?", "*TST?") == 0;
		}
		#endregion
	}

}
