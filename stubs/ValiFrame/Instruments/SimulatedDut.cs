// Stand-in for the device under test on the simulated bench: trained into BIST-L it loops the
// pattern back; it receives without errors while the stress stays within its tolerances.
using System;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// The device under test. Trained into BIST-L it loops the pattern back; it receives without
	/// errors while the stress stays within its tolerances.
	/// </summary>
	public class SimulatedDut
	{
		public double JitterToleranceUI { get; set; } = 0.75;

		public double SensitivityVolt { get; set; } = 0.1;

		public double DataRateTolerancePpm { get; set; } = 2000;

		public double SscTolerancePpm { get; set; } = 6000;

		public bool Powered { get; private set; } = true;

		public bool InLoopback { get; private set; }

		/// <summary>
		/// The DUT ignores BIST activation until it is power cycled.
		/// </summary>
		public bool NeedsPowerCycle { get; set; }

		public int PowerCycles { get; private set; }

		public void SetPower(bool on)
		{
			if (on && !Powered)
			{
				PowerCycles++;
				NeedsPowerCycle = false;
			}
			Powered = on;
			if (!on)
				InLoopback = false;
		}

		/// <summary>
		/// The generator stops the link: the DUT leaves loopback.
		/// </summary>
		public void Idle()
		{
			InLoopback = false;
		}

		/// <summary>
		/// The BIST-L activation reaches the DUT; it enters loopback when it is powered, willing
		/// and can receive the signal.
		/// </summary>
		public void Activate(SimulatedBench bench)
		{
			InLoopback = Powered && !NeedsPowerCycle && StressRatio(bench) <= 1;
		}

		/// <summary>
		/// The stress relative to the tolerance: 1 or less is received without errors.
		/// </summary>
		public double StressRatio(SimulatedBench bench)
		{
			double ratio = bench.TotalJitterUI / JitterToleranceUI;
			ratio = Math.Max(ratio, bench.Amplitude > 0 ? SensitivityVolt / bench.Amplitude : double.PositiveInfinity);
			ratio = Math.Max(ratio, Math.Abs(bench.DataRateDeviationPpm) / DataRateTolerancePpm);
			return Math.Max(ratio, bench.SscDeviationPpm / SscTolerancePpm);
		}

		/// <summary>
		/// The share of the frames the DUT gets wrong under the bench's stress.
		/// </summary>
		public double FrameErrorRatio(SimulatedBench bench)
		{
			double excess = StressRatio(bench) - 1;
			return excess <= 0 ? 0 : Math.Min(0.5, excess * 0.01 + 1e-4);
		}
	}
}
