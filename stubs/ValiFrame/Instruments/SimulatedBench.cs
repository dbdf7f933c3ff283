// Stand-in for the test bench the instrument stand-ins share: the signal the generator produces
// from its settings, the cable to the oscilloscope, and the device under test that receives the
// signal, loops it back to the analyzer and makes errors when the stress is beyond its tolerance.
using System;
using System.Linq;

namespace TelbeRen.ValiFrame.Instruments
{
	public class SimulatedBench
	{
		public static SimulatedBench Instance { get; private set; } = new SimulatedBench();

		/// <summary>
		/// A fresh bench: generator settings at rest and a tolerant, powered DUT.
		/// </summary>
		public static void Reset()
		{
			Instance = new SimulatedBench();
		}

		public SimulatedDut Dut { get; } = new SimulatedDut();

		#region Generator settings

		public double DataRate { get; set; } = 6e9;

		public double DataRateDeviationPpm { get; set; }

		public double SscDeviationPpm { get; set; }

		public double SscFrequency { get; set; } = 33e3;

		/// <summary>
		/// Differential amplitude as set, in V.
		/// </summary>
		public double SetAmplitude { get; set; } = 0.4;

		public double SetDeEmphasisDb { get; set; }

		public double SetSinusoidalJitterUI { get; set; }

		public double SinusoidalJitterFrequency { get; set; } = 10e6;

		public double SetRandomJitterUI { get; set; }

		/// <summary>
		/// ISI the generator emulates internally, in s.
		/// </summary>
		public double InternalIsiSeconds { get; set; }

		/// <summary>
		/// ISI of the variable ISI channel in the path, in s.
		/// </summary>
		public double ChannelIsiSeconds { get; set; }

		public bool OutputsEnabled { get; set; } = true;

		/// <summary>
		/// The pattern the generator loops, as its script names it; null before a script is loaded.
		/// </summary>
		public string Pattern { get; set; }

		#endregion

		#region Signal at the DUT and at the oscilloscope

		/// <summary>
		/// Largest amplitude the generator can set, in V.
		/// </summary>
		public const double MaxSetAmplitude = 1.2;

		/// <summary>
		/// Random jitter of the generator with nothing added, in UI peak-to-peak (14 sigma).
		/// </summary>
		public const double IntrinsicRandomJitterUI = 0.03;

		/// <summary>
		/// Up to this frequency the generator sets its largest sinusoidal jitter; above it less.
		/// </summary>
		public const double FullSinusoidalJitterFrequency = 100e6;

		/// <summary>
		/// Time an edge takes from its zero crossing to the bit's level, in s.
		/// </summary>
		public const double EdgeSeconds = 50e-12;

		/// <summary>
		/// Patterns whose runs all have one length: each edge starts from a settled level, so
		/// inter-symbol interference moves none of their crossings.
		/// </summary>
		static readonly string[] UniformRunPatterns = { "CLK", "Dual" };

		public double UnitInterval
		{
			get { return 1.0 / ActualDataRate; }
		}

		public double ActualDataRate
		{
			get { return DataRate * (1 + DataRateDeviationPpm * 1e-6); }
		}

		/// <summary>
		/// The output stage loses 8 % of the set amplitude.
		/// </summary>
		public double Amplitude
		{
			get { return OutputsEnabled ? 0.92 * SetAmplitude : 0; }
		}

		public double DeEmphasisDb
		{
			get { return 0.95 * SetDeEmphasisDb; }
		}

		/// <summary>
		/// The jitter modulator loses amplitude at high frequencies.
		/// </summary>
		public double SinusoidalJitterUI
		{
			get { return SetSinusoidalJitterUI / Math.Sqrt(1 + Math.Pow(SinusoidalJitterFrequency / 600e6, 2)); }
		}

		public double RandomJitterUI
		{
			get { return Math.Sqrt(IntrinsicRandomJitterUI * IntrinsicRandomJitterUI + Math.Pow(1.1 * SetRandomJitterUI, 2)); }
		}

		public double IsiUI
		{
			get { return UniformRunPatterns.Contains(Pattern) ? 0 : (InternalIsiSeconds + ChannelIsiSeconds) * ActualDataRate; }
		}

		public double TotalJitterUI
		{
			get { return SinusoidalJitterUI + RandomJitterUI + IsiUI; }
		}

		/// <summary>
		/// Differential level of a bit after a transition, in V: half the amplitude.
		/// </summary>
		public double TransitionBitLevel
		{
			get { return Amplitude / 2; }
		}

		/// <summary>
		/// Differential level of a bit that repeats the bit before, lowered by the de-emphasis.
		/// </summary>
		public double NonTransitionBitLevel
		{
			get { return TransitionBitLevel * Math.Pow(10, DeEmphasisDb / 20); }
		}

		/// <summary>
		/// The share of its level (-1 to 1) the latest bit has reached at a time from the eye
		/// centre, in s: edges run linearly from their crossing to the level in EdgeSeconds, and
		/// the total jitter spreads the crossings around half a unit interval either side.
		/// </summary>
		public double WorstLevelShare(double time)
		{
			double fromCentre = Math.Abs(time - Math.Round(time / UnitInterval) * UnitInterval);
			double margin = UnitInterval / 2 - fromCentre - TotalJitterUI * UnitInterval / 2;
			return Math.Max(-1, Math.Min(1, margin / EdgeSeconds));
		}

		/// <summary>
		/// The largest sinusoidal jitter the generator can set at a frequency, next to the given
		/// random jitter, in UI.
		/// </summary>
		public static double MaxSetSinusoidalJitterUI(double frequency, double setRandomJitterUI)
		{
			double limit = frequency <= FullSinusoidalJitterFrequency ? 0.8 : 0.8 * FullSinusoidalJitterFrequency / frequency;
			return Math.Max(0, limit - setRandomJitterUI);
		}

		#endregion
	}
}
