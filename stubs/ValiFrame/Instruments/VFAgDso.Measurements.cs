// Stand-in for the Infiniium real-time oscilloscope: the measurements, of the bench's signal as
// the scope's channels, math functions and mask folding show it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelbeRen.ValiFrame.Instruments
{
	public partial class VFAgDso
	{
		/// <summary>
		/// What a histogram answers when no sample falls into its window.
		/// </summary>
		public const double NoData = 9.99e37;

		VFSeparatedJitterData m_JitterData = new VFSeparatedJitterData();

		static Exception NotMeasured()
		{
			return new NotSupportedException("The oscilloscope stand-in does not measure this.");
		}

		SimulatedBench Bench
		{
			get { return SimulatedBench.Instance; }
		}

		/// <summary>
		/// A single acquisition: the scope stops with it on the display.
		/// </summary>
		public void AcquireOnce()
		{
			Acquired = true;
			Running = false;
		}

		#region Signal as the sources show it

		/// <summary>
		/// The voltage a source shows for a differential voltage of the signal: the positive line on
		/// channel 1, the negative line on channel 3, differences in the math functions, the
		/// differential in the equalizer; each clipped to its eight divisions. Open channels show 0 V.
		/// </summary>
		double Show(ScopeSourceE source, double differential)
		{
			double voltage = 0;
			ScopeSourceE[] operands;
			if (source == ScopeSourceE.Channel1)
				voltage = differential / 2;
			else if (source == ScopeSourceE.Channel3)
				voltage = -differential / 2;
			else if (MathOperands.TryGetValue(source, out operands))
				voltage = Show(operands[0], differential) - Show(operands[1], differential);
			else if (source == ScopeSourceE.EQUALIZED)
				voltage = Show(ScopeSourceE.Math1, differential);
			double limit = 4 * m_Channels[source].Scale;
			return Math.Max(-limit, Math.Min(limit, voltage));
		}

		/// <summary>
		/// The worst share of their level the bits reach in a time window around the eye centre:
		/// at a crossing when the window holds one.
		/// </summary>
		double WorstLevelShare(double left, double right)
		{
			double ui = Bench.UnitInterval;
			if (right - left >= ui || Math.Floor(left / ui + 0.5) != Math.Floor(right / ui + 0.5))
				return Bench.WorstLevelShare(ui / 2);
			return Math.Min(Bench.WorstLevelShare(left), Bench.WorstLevelShare(right));
		}

		/// <summary>
		/// The voltages the shown source takes in a time window, as ranges of the upper and the
		/// lower bits. With mask folding on, the folding bit picks the bits: only those after a
		/// transition (not folded) or only the de-emphasized ones (non-transitions folded).
		/// </summary>
		List<double[]> VoltageRanges(double left, double right)
		{
			double outer = Bench.TransitionBitLevel, inner = Bench.NonTransitionBitLevel;
			if (MaskEyeFolding && MaskFolding == MaskFoldingTypeE.NotFolded)
				inner = outer;
			else if (MaskEyeFolding && MaskFolding == MaskFoldingTypeE.NonTransitionsFolded)
				outer = inner;
			double share = WorstLevelShare(left, right);
			return new[] { new[] { inner * share, outer }, new[] { -outer, -inner * share } }
				.Select(r => new[] { Show(DisplayedSource, r[0]), Show(DisplayedSource, r[1]) }.OrderBy(v => v).ToArray()).ToList();
		}

		/// <summary>
		/// The times in a window at which the shown source passes through a voltage band: around
		/// each crossing, spread by the total jitter and by the edge's time to reach the band.
		/// </summary>
		List<double[]> CrossingRanges(double left, double right, double bottom, double top)
		{
			double ui = Bench.UnitInterval, level = Bench.TransitionBitLevel;
			double gain = (Show(DisplayedSource, 1e-3) - Show(DisplayedSource, -1e-3)) / 2e-3;
			if (gain == 0 || level == 0)
				return bottom <= 0 && top >= 0 ? new List<double[]> { new[] { left, right } } : new List<double[]>();
			double[] band = { bottom / gain, top / gain };
			if (band.Max() <= -level || band.Min() >= level)
				return new List<double[]>();
			double spread = Bench.TotalJitterUI * ui / 2 + Math.Min(band.Max(Math.Abs) / level, 1) * SimulatedBench.EdgeSeconds;
			List<double[]> ranges = new List<double[]>();
			for (double k = Math.Floor(left / ui) - 2; k <= Math.Ceiling(right / ui) + 1; k++)
				ranges.Add(new[] { (k + 0.5) * ui - spread, (k + 0.5) * ui + spread });
			return ranges;
		}

		#endregion

		#region Histogram

		/// <summary>
		/// The histogram's samples inside its window: on the horizontal axis the voltages of the
		/// shown source in the time window, on the vertical axis the times it passes the voltage
		/// band. Without an acquisition on the display there are none.
		/// </summary>
		List<double[]> HistogramRanges()
		{
			if (!Running && !Acquired)
				return new List<double[]>();
			double bottom = Math.Min(HistogramVerticalTop, HistogramVerticalBottom), top = Math.Max(HistogramVerticalTop, HistogramVerticalBottom);
			double left = Math.Min(HistogramHorizontalLeft, HistogramHorizontalRight), right = Math.Max(HistogramHorizontalLeft, HistogramHorizontalRight);
			bool voltages = HistogramAxis == HistogramAxisE.Horizontal;
			List<double[]> ranges = voltages ? VoltageRanges(left, right) : CrossingRanges(left, right, bottom, top);
			double low = voltages ? bottom : left, high = voltages ? top : right;
			return ranges.Where(r => r[1] >= low && r[0] <= high).Select(r => new[] { Math.Max(r[0], low), Math.Min(r[1], high) }).ToList();
		}

		public double GetHistogramMin()
		{
			List<double[]> ranges = HistogramRanges();
			return ranges.Count == 0 ? NoData : ranges.Min(r => r[0]);
		}

		public double GetHistogramMax()
		{
			List<double[]> ranges = HistogramRanges();
			return ranges.Count == 0 ? NoData : ranges.Max(r => r[1]);
		}

		/// <summary>
		/// Only measurements of the differential voltage calibration that nothing calls ask for the
		/// following (mean levels, lone bits); the bench's signal has no bit sequence to search.
		/// </summary>
		public double GetHistogramMean() { throw NotMeasured(); }

		public double GetHistogramStandardDeviation() { throw NotMeasured(); }

		public double GetHistogramMostFrequentlyValue() { throw NotMeasured(); }

		public bool SearchPattern(VFScopePatternSearchSetup setup, out double patternTime) { throw NotMeasured(); }

		#endregion

		#region EZJIT+

		/// <summary>
		/// Separates the jitter of the shown source's crossings: the random jitter's standard
		/// deviation (its peak-to-peak spans 14), the RMS of the periodic jitter, and the total
		/// jitter at a bit error ratio of 1e-12 with the data-dependent jitter. A source without
		/// transitions gives no result.
		/// </summary>
		public void MeasureSeparatedJitterT(int transitions, int timeOutSeconds)
		{
			m_JitterData = new VFSeparatedJitterData();
			if (Bench.TransitionBitLevel == 0 || Show(DisplayedSource, 1) == Show(DisplayedSource, -1))
				return;
			double ui = Bench.UnitInterval;
			m_JitterData.RandomJitterRootMeanSquare = Bench.RandomJitterUI / 14 * ui;
			m_JitterData.PeriodicJitterRootMeanSquare = Bench.SinusoidalJitterUI / 2 / Math.Sqrt(2) * ui;
			m_JitterData.TotalJitter = (Bench.SinusoidalJitterUI + Bench.IsiUI) * ui + 14.069 * m_JitterData.RandomJitterRootMeanSquare;
		}

		public void GetSeparatedJitterData(ref VFSeparatedJitterData data)
		{
			data.TotalJitter = m_JitterData.TotalJitter;
			data.RandomJitterRootMeanSquare = m_JitterData.RandomJitterRootMeanSquare;
			data.PeriodicJitterRootMeanSquare = m_JitterData.PeriodicJitterRootMeanSquare;
		}

		#endregion
	}
}
