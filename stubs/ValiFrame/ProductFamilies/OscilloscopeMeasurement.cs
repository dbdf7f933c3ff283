// Stand-in for the ValiFrame serial bus family: oscilloscope measurement helpers.
using System;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily
{
	public class OscilloscopeMeasurement
	{
		static readonly ScopeSourceE[] Sources = { ScopeSourceE.Channel1, ScopeSourceE.Channel2, ScopeSourceE.Channel3, ScopeSourceE.Channel4, ScopeSourceE.Math1, ScopeSourceE.Math2, ScopeSourceE.Math3, ScopeSourceE.Math4 };

		readonly VFAgDso m_Dso;

		public OscilloscopeMeasurement(VFAgDso dso)
		{
			m_Dso = dso;
		}

		public void HideAllChannelsAndFunctions()
		{
			foreach (ScopeSourceE source in Sources)
				m_Dso.DisplaySource(source, false, EqualizerSourceE.MaskTest);
		}

		public void SetPositiveTrigger(ScopeSourceE source, double level, DsoTriggerSweepE sweep)
		{
			m_Dso.SetTriggerEdgeMode(new VFTriggerEdgeSetup((DsoTriggerSourceE)source, DsoTriggerSlopeE.Positive));
			m_Dso.SetTriggerLevel(source, level);
			m_Dso.SetTriggerSweep(sweep);
		}

		/// <summary>
		/// Measures the channel's peak-to-peak amplitude with a histogram of its voltages,
		/// widening the range by the factor until the signal fits, up to the given number of tries,
		/// and scales the channel to it.
		/// </summary>
		public double MeasureAmplitudePeakPeak(IVFAgDsoChannel channel, int tries, double minRange, double initialRange, double factor)
		{
			double range = Math.Max(minRange, initialRange);
			double amplitude = double.NaN;
			for (int i = 0; i < tries; i++)
			{
				channel.SetRange(range);
				m_Dso.SetHistogramAxis(HistogramAxisE.Horizontal);
				m_Dso.SetHistogramVerticalLimits(range / 2, -range / 2);
				m_Dso.SetHistogramHorizontalLimits(-m_Dso.GetTimeBaseScale() * 5, m_Dso.GetTimeBaseScale() * 5);
				m_Dso.SetHistogramDisplay(true);
				amplitude = m_Dso.GetHistogramMax() - m_Dso.GetHistogramMin();
				m_Dso.SetHistogramDisplay(false);
				if (amplitude < range / factor)
					break;
				range *= factor;
			}
			channel.SetRange(amplitude * factor);
			return amplitude;
		}
	}

	/// <summary>
	/// Measurement of an equalized differential signal through a low-pass filter.
	/// </summary>
	public class EqualizationMeasurement
	{
		public EqualizationMeasurement(IVFRealTimeOscilloscope scope, double lowPassFilterFrequency, ScopeSourceE positiveSource, ScopeSourceE negativeSource)
		{
			Scope = scope;
			LowPassFilterFrequency = lowPassFilterFrequency;
			PositiveSource = positiveSource;
			NegativeSource = negativeSource;
		}

		public IVFRealTimeOscilloscope Scope { get; private set; }

		public double LowPassFilterFrequency { get; private set; }

		public ScopeSourceE PositiveSource { get; private set; }

		public ScopeSourceE NegativeSource { get; private set; }
	}
}
