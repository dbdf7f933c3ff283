/*
 * Defines what the SATA product needs from an error detector instrument: reporting generic and
 * per-data-rate parameters, initializing for a data rate with DUT SSC and loopback flags,
 * starting, resetting and reading error counters, and adjusting sampling and clock recovery.
 */
using System.Collections.Generic;

using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public interface IErrorDetector
	{
		IVFInstrument Instrument { get; }

		IEnumerable<IVFParameter> GetGenericProperties();
		IEnumerable<IVFParameter> GetDataRateDependentProperties(DataRateE dataRate);
		void Init(DataRateE dataRate, bool dutSscEnabled, bool protocolLayerLoopbackEnabled);

		void Start();
		void ResetCounters();
		ErrorRatioMeasurementResult GetCounters();
		bool InitSamplePosition(bool fullEye);
		void ReSynchronize();

		bool SupportsDataRate(DataRateE dataRate);
		void UpdateCdrSymbolRate(bool dutSscEnabled);
	}
}
