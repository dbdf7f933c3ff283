// Stand-ins for peripheral instruments of a SATA station: the power switches, one outlet of which
// powers the bench's DUT, and the custom BER reader interface. The devices keep what the code sets.
using System;
using System.Collections.Generic;

namespace TelbeRen.ValiFrame.Instruments
{
	public interface IVFPowerSwitch : IVFInstrument
	{
		int GetNumberOfChannels();

		void SetState(int channel, bool on);
	}

	/// <summary>
	/// A switched power strip; every outlet starts on.
	/// </summary>
	public abstract class VFPowerSwitch : VFInstrument, IVFPowerSwitch
	{
		readonly bool[] m_States;

		protected VFPowerSwitch(string name, int numberOfChannels)
			: base(name)
		{
			m_States = new bool[numberOfChannels];
			for (int i = 0; i < numberOfChannels; i++)
				m_States[i] = true;
		}

		/// <summary>
		/// Raised with the channel and its new state.
		/// </summary>
		public event Action<int, bool> StateChanged;

		public int GetNumberOfChannels()
		{
			return m_States.Length;
		}

		/// <summary>
		/// Channels count from 1; the bench's DUT hangs on one of them.
		/// </summary>
		public void SetState(int channel, bool on)
		{
			if (channel < 1 || channel > m_States.Length)
				throw new VFInstrumentException(Name + " has no channel " + channel);
			m_States[channel - 1] = on;
			if (channel == SimulatedBench.Instance.Dut.PowerChannel)
				SimulatedBench.Instance.Dut.SetPower(on);
			StateChanged?.Invoke(channel, on);
		}
	}

	public class VFNetIo230B : VFPowerSwitch
	{
		public VFNetIo230B() : base("NetIo230B", 4) { }
	}

	public class VFAll4076 : VFPowerSwitch
	{
		public VFAll4076() : base("ALL4076", 4) { }
	}

	public class VFSynaccessNP : VFPowerSwitch
	{
		public VFSynaccessNP() : base("SynaccessNP", 8) { }
	}

	/// <summary>
	/// A customer's BER reader plug-in: counts the frames the DUT receives and the errors in them.
	/// </summary>
	public interface IBerReader
	{
		void Connect(string address);

		void Disconnect();

		/// <summary>
		/// Puts the DUT into a state, such as "IDLE" or "BIST-L".
		/// </summary>
		void Init(string state);

		void Start();

		void Stop();

		void ResetDut();

		bool GetReadCounterWithoutStopSupported();

		void GetCounter(ref double receivedCounter, ref double errorCounter);
	}

	public struct ErrorRatioMeasurementResult
	{
		public double ReceivedCounter;

		public double ErrorCounter;
	}
}
