// Stand-in for the device under test on the simulated bench: trained into BIST-L it loops the
// pattern back; it receives without errors while the stress stays within its tolerances, and
// beyond them gets the more frames wrong the further the stress goes.
using System;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// The device under test. Trained into BIST-L it loops the pattern back; it receives without
	/// errors while the stress stays within its tolerances.
	/// </summary>
	public class SimulatedDut
	{
		/// <summary>
		/// Beyond its tolerance the DUT gets one frame in 10^4 wrong, ten times as many for every
		/// 10 % more stress, at most every other frame.
		/// </summary>
		const double ErrorOnset = 1e-4;

		const double StressPerDecade = 0.1;

		/// <summary>
		/// It can lock to a signal up to half as much again as it tolerates.
		/// </summary>
		const double LockLimit = 1.5;

		/// <summary>
		/// Total jitter (sinusoidal, random and ISI) it receives, in UI.
		/// </summary>
		public double JitterToleranceUI { get; set; } = 0.75;

		/// <summary>
		/// Its clock recovery follows sinusoidal jitter below this frequency, which then does not
		/// count towards the total it sees.
		/// </summary>
		public double CdrBandwidth { get; set; } = 3e6;

		public double SensitivityVolt { get; set; } = 0.1;

		public double DataRateTolerancePpm { get; set; } = 2000;

		public double SscTolerancePpm { get; set; } = 6000;

		/// <summary>
		/// The power switch outlet the DUT hangs on.
		/// </summary>
		public int PowerChannel { get; set; } = 1;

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
		/// and can lock to the signal.
		/// </summary>
		public void Activate(SimulatedBench bench)
		{
			InLoopback = Powered && !NeedsPowerCycle && StressRatio(bench) <= LockLimit;
		}

		/// <summary>
		/// The total jitter the DUT sees: sinusoidal jitter its clock recovery does not follow,
		/// random jitter and ISI.
		/// </summary>
		public double SeenJitterUI(SimulatedBench bench)
		{
			double f = bench.SinusoidalJitterFrequency;
			return bench.SinusoidalJitterUI * f / Math.Sqrt(f * f + CdrBandwidth * CdrBandwidth) + bench.RandomJitterUI + bench.IsiUI;
		}

		/// <summary>
		/// The stress relative to the tolerance: 1 or less is received without errors.
		/// </summary>
		public double StressRatio(SimulatedBench bench)
		{
			double ratio = SeenJitterUI(bench) / JitterToleranceUI;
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
			return excess <= 0 ? 0 : Math.Min(0.5, ErrorOnset * Math.Pow(10, excess / StressPerDecade));
		}
	}
}
