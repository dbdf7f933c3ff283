/*
 * Describes a generator instrument driven by the SATA product. It reports its instrument, address,
 * offline state and de-emphasis support, prepares for calibration or receiver testing at a data
 * rate, and loads sequences and patterns. It then sets signal properties such as amplitude,
 * de-emphasis, jitter, rate deviation, SSC and the switch position.
 */
using System.Collections.Generic;

using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public interface ISataGenerator
	{
		IVFInstrument Instrument { get; }
		bool Offline { get; }
		string Address { get; }

		bool SupportsDeEmphasis { get; }
		string DeEmphasisBoxIdn { get; }
		int FirstDataBlockNo { get; }

		/// <summary>
		/// Both properties are nullable, so callers must handle a missing value.
		/// </summary>
		SequenceE? Sequence { get; }
		PatternE? Pattern { get; }

		bool Configure();
		bool WaitForOperationComplete(int timeout);

		void ResetInitState();
		/// <summary>
		/// InitCalibration and InitRxTest take the same arguments; two flags choose whether the
		/// voltage and de-emphasis calibration tables are applied.
		/// </summary>
		void InitCalibration(DataRateE dataRate, double dataRateDeviationPpm, double differentialVoltage, bool useDiffVoltageCalTable, bool useDeEmphasisCalTable);
		void InitRxTest(DataRateE dataRate, double dataRateDeviationPpm, double differentialVoltage, bool useDiffVoltageCalTable, bool useDeEmphasisCalTable);
		void SetupSequence(SequenceE sequence, DataRateE targetDataRate);
		void SetupSequence(SequenceE sequence, PatternE pattern, DataRateE targetDataRate);
		string GetFramedCompPatternName();
		string GetLoneBitPatternName();
		IList<PatternE> GetTxTestPatternSequence(DataRateE targetDataRate);
		void EnableTriggerOutput();
		void DisableTriggerOutput();
		void SetDifferentialAmplitude(double differentialVoltage, bool useCalData);
		double MaxDiffVoltage { get; }
		void SetDeEmphasisDB(double deEmphasisDB, bool useCal);
		void SetSinusoidalJitter(double amplitudePkPkUI, double frequency, bool useSjCal, bool useRjCal);
		void SetRandomJitter(double amplitudePkPkUI, bool useCal);
		void SetDataRateDeviation(double deviationPpm);
		void SetSsc(double deviationPpm, double frequency);
		void SetSwitch(SwitchPositionE position);
	}
}
