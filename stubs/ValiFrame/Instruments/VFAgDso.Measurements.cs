// Stand-in for the Infiniium real-time oscilloscope: the measurements, of the bench's signal.
using System;

namespace TelbeRen.ValiFrame.Instruments
{
	public partial class VFAgDso
	{
		static Exception NotMeasured()
		{
			return new NotSupportedException("The oscilloscope stand-in does not measure this yet.");
		}

		public void AcquireOnce() { throw NotMeasured(); }

		public double GetHistogramMin() { throw NotMeasured(); }

		public double GetHistogramMax() { throw NotMeasured(); }

		public double GetHistogramMean() { throw NotMeasured(); }

		public double GetHistogramStandardDeviation() { throw NotMeasured(); }

		public double GetHistogramMostFrequentlyValue() { throw NotMeasured(); }

		public bool SearchPattern(VFScopePatternSearchSetup setup, out double patternTime) { throw NotMeasured(); }

		public void MeasureSeparatedJitterT(int transitions, int timeOutSeconds) { throw NotMeasured(); }

		public void GetSeparatedJitterData(ref VFSeparatedJitterData data) { throw NotMeasured(); }
	}
}
