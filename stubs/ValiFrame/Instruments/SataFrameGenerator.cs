// Stand-in for the SATA frame generator library: drives the M8020A or M8040A J-BERT of a SATA
// station, applies the station's calibration tables to what it sets, and reads the analyzer.
// The generated signal and the looped back data are the bench's (SimulatedBench).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// The calibration tables of a generator, one set per data rate.
	/// </summary>
	public class VFCalTableSet
	{
		public VFCalTableSet(IEnumerable<VFCalTable> tables)
		{
			CalTables = tables.ToList();
		}

		public IEnumerable<VFCalTable> CalTables { get; private set; }
	}

	public partial class SataFrameGenerator : FrameGenerator
	{
		/// <summary>
		/// Bits per frame of the compliance pattern the analyzer counts in.
		/// </summary>
		public const double BitsPerFrame = 92160;

		const int RateCount = 3;

		readonly VFCalTable1dim[] m_RjCalTables = new VFCalTable1dim[RateCount];
		readonly VFCalTable2dim[] m_SjCalTables = new VFCalTable2dim[RateCount];
		readonly VFCalTable1dim[] m_DeEmphasisCalTables = new VFCalTable1dim[RateCount];
		readonly VFCalTable1dim[] m_DiffVoltageCalTables = new VFCalTable1dim[RateCount];
		readonly VFCalTable1dim[] m_VariableIsiCalTables = new VFCalTable1dim[RateCount];
		readonly VFCalTable0dim[] m_StaticIsiCalTables = new VFCalTable0dim[RateCount];

		public SataFrameGenerator()
		{
			CreateCalTables();
		}

		SimulatedBench Bench
		{
			get { return SimulatedBench.Instance; }
		}

		public GenericSystem Instruments { get; private set; }

		public VFCalTableSet CalData { get; private set; }

		/// <summary>
		/// The SATA data rate the procedures work at (the product's DataRateE); it picks the
		/// calibration tables.
		/// </summary>
		public Enum TargetDataRate { get; set; }

		public Enum UtdRevision { get; set; }

		public Enum Interface { get; set; }

		public Enum UutType { get; private set; }

		public Enum MaxDataRate { get; private set; }

		int RateIndex
		{
			get { return TargetDataRate == null ? RateCount - 1 : Convert.ToInt32(TargetDataRate); }
		}

		public bool GeneratorIsM8020A
		{
			get { return Instruments != null && Instruments.BertConfig == GenericSystemConfigE.M8020A; }
		}

		public bool GeneratorIsM8040A
		{
			get { return Instruments != null && Instruments.BertConfig == GenericSystemConfigE.M8040A; }
		}

		public VFCalTable1dim RjCalTable { get { return m_RjCalTables[RateIndex]; } }

		public VFCalTable2dim SjCalTable { get { return m_SjCalTables[RateIndex]; } }

		public VFCalTable1dim DeEmphasisCalTable { get { return m_DeEmphasisCalTables[RateIndex]; } }

		public VFCalTable1dim DiffVoltageCalTable { get { return m_DiffVoltageCalTables[RateIndex]; } }

		public VFCalTable1dim VariableIsiCalTable { get { return m_VariableIsiCalTables[RateIndex]; } }

		public VFCalTable0dim StaticIsiCalTable { get { return m_StaticIsiCalTables[RateIndex]; } }

		#region Set values, as requested

		public double DiffVoltage { get; private set; }

		public double SJLevel { get; private set; }

		public double SJFreq { get; private set; }

		public double RJLevel { get; private set; }

		public double DeEmphasis { get; private set; }

		public double DataRateDeviationPpm { get; private set; }

		public double SscDeviationPpm { get; private set; }

		public double SscFrequency { get; private set; }

		public bool InternalIsi { get; private set; }

		public M8000IsiChannel InternalIsiCustomChannel { get; private set; }

		#endregion

		#region Instruments and calibration

		void CreateCalTables()
		{
			for (int i = 0; i < RateCount; i++)
			{
				string prefix = "Sata" + (i + 1) + "_";
				m_RjCalTables[i] = new VFCalTable1dim(prefix + "RandomJitter");
				m_SjCalTables[i] = new VFCalTable2dim(prefix + "SinusoidalJitter");
				m_DeEmphasisCalTables[i] = new VFCalTable1dim(prefix + "DeEmphasis");
				m_DiffVoltageCalTables[i] = new VFCalTable1dim(prefix + "DiffVoltage");
				m_VariableIsiCalTables[i] = new VFCalTable1dim(prefix + "VariableIsi");
				m_StaticIsiCalTables[i] = new VFCalTable0dim(prefix + "StaticIsi");
			}
			CalData = new VFCalTableSet(m_RjCalTables.Cast<VFCalTable>().Concat(m_SjCalTables).Concat(m_DeEmphasisCalTables)
				.Concat(m_DiffVoltageCalTables).Concat(m_VariableIsiCalTables).Concat(m_StaticIsiCalTables));
		}

		public void SetInstruments(GenericSystem instruments)
		{
			Instruments = instruments;
			UpdateCalibrationDataFolderNames();
		}

		/// <summary>
		/// New, empty tables for a generator type; skipParameterChecks accepts tables made with
		/// other instruments.
		/// </summary>
		public void InitCalTables(Enum dataGeneratorType, VFInstrumentManager instrumentManager, bool skipParameterChecks)
		{
			CreateCalTables();
			foreach (VFCalTable table in CalData.CalTables)
				table.SkipParameterChecks = skipParameterChecks;
			UpdateCalibrationDataFolderNames();
		}

		/// <summary>
		/// Ties the tables to the generator now in use, which their validity is checked against.
		/// </summary>
		public void UpdateCalibrationDataFolderNames()
		{
			foreach (VFCalTable table in CalData.CalTables)
				table.ReferenceInstrument = Instruments == null ? null : Instruments.M8000A;
			foreach (VFCalTable1dim table in m_DiffVoltageCalTables)
				table.MonotonyY = MonotonyType.Rising;
		}

		/// <summary>
		/// The pattern a script leaves the generator playing: the one its last block loops.
		/// </summary>
		static string LoopedPattern(string script)
		{
			string loop = (script ?? "").Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.Contains("Loop "));
			return loop == null ? null : loop.Substring(loop.IndexOf("Loop ") + 5).Split(' ')[0];
		}

		public static M8000IsiChannel GetChannelFromCalTable(VFCalTable calTable)
		{
			string channel;
			return calTable.Parameters.TryGetValue("ISI Channel", out channel) ? M8000IsiChannel.Parse(channel) : null;
		}

		/// <summary>
		/// The internal ISI channel the variable ISI table of the rate was calibrated with, or the
		/// standard channel of the rate.
		/// </summary>
		public M8000IsiChannel LoadIsiChannelFromCal(Enum dataRate)
		{
			return GetChannelFromCalTable(m_VariableIsiCalTables[Convert.ToInt32(dataRate)]) ?? SataCustomChannel.GetSataCustomChannel(dataRate);
		}

		public void ReconfigureDut(Enum uutType, Enum maxDataRate, Enum dataRate)
		{
			UutType = uutType;
			MaxDataRate = maxDataRate;
		}

		public bool WaitForOperationComplete(TimeSpan timeOut)
		{
			return true;
		}

		/// <summary>
		/// A reset turns all stress off; then the outputs go on at the amplitude.
		/// </summary>
		public void InitializeInstruments(bool reset, bool useAsErrorDetector, bool legacyMode, double differentialAmplitude, bool useCalTable)
		{
			if (reset)
			{
				SetSinusoidalJitter(0, SJFreq == 0 ? 10e6 : SJFreq, false, false);
				SetRandomJitter(0, false);
				SetSsc(0, SscFrequency == 0 ? 33e3 : SscFrequency);
				SetDeEmphasis(0, false);
			}
			SetGeneratorVoltage(differentialAmplitude, useCalTable);
			EnableOutputs(true);
		}

		public void SetDataRate(double dataRate, double deviationPpm)
		{
			DataRateDeviationPpm = deviationPpm;
			Bench.DataRate = dataRate;
			Bench.DataRateDeviationPpm = deviationPpm;
		}

		public void SetSsc(double deviationPpm, double frequency)
		{
			SscDeviationPpm = deviationPpm;
			SscFrequency = frequency;
			Bench.SscDeviationPpm = deviationPpm;
			Bench.SscFrequency = frequency;
		}

		public void SetScriptConstraints()
		{
		}

		public void EnableOutputs(bool enable)
		{
			Bench.OutputsEnabled = enable;
		}

		public void SetOutputAmplitudesToMinimum()
		{
			Bench.SetAmplitude = 0.05;
		}

		double ApplyCal(VFCalTable1dim table, bool useCalTable, double value)
		{
			double setValue;
			return useCalTable && table.ContainsInitialData() && table.GetInitialX(value, out setValue) ? setValue : value;
		}

		public double GetMaxAmplitude()
		{
			return SimulatedBench.MaxSetAmplitude;
		}

		/// <summary>
		/// With the table, the largest calibrated value.
		/// </summary>
		public double GetMaxDiffVoltageHardwareLimit(bool useCalTable)
		{
			double measured;
			return useCalTable && DiffVoltageCalTable.ContainsInitialData() && DiffVoltageCalTable.GetInitialY(GetMaxAmplitude(), out measured) ? measured : GetMaxAmplitude();
		}

		public void SetGeneratorVoltage(double differentialVoltage, bool useCalTable)
		{
			DiffVoltage = differentialVoltage;
			Bench.SetAmplitude = Math.Min(ApplyCal(DiffVoltageCalTable, useCalTable, differentialVoltage), GetMaxAmplitude());
		}

		public void SetDeEmphasis(double deEmphasisDb, bool useCalTable)
		{
			DeEmphasis = deEmphasisDb;
			Bench.SetDeEmphasisDb = ApplyCal(DeEmphasisCalTable, useCalTable, deEmphasisDb);
		}

		public void SetRandomJitter(double amplitudePkPkUI, bool useCalTable)
		{
			RJLevel = amplitudePkPkUI;
			Bench.SetRandomJitterUI = Math.Max(0, ApplyCal(RjCalTable, useCalTable, amplitudePkPkUI));
		}

		public void SetSinusoidalJitter(double amplitudePkPkUI, double frequency, bool useSjCalTable, bool useRjCalTable)
		{
			SJLevel = amplitudePkPkUI;
			SJFreq = frequency;
			double setValue;
			if (!(useSjCalTable && SjCalTable.GetInitialX(frequency, amplitudePkPkUI, out setValue)))
				setValue = amplitudePkPkUI;
			Bench.SetSinusoidalJitterUI = Math.Max(0, setValue);
			Bench.SinusoidalJitterFrequency = frequency;
		}

		/// <summary>
		/// The smallest random jitter there is, with the table as measured.
		/// </summary>
		public double GetMinRJ(bool useRjCalTable)
		{
			double measured;
			return useRjCalTable && RjCalTable.ContainsInitialData() && RjCalTable.GetInitialY(0, out measured) ? measured : 0;
		}

		public double GetMaxSetSJ(double frequency, double randomJitter, bool useRjCalTable)
		{
			return SimulatedBench.MaxSetSinusoidalJitterUI(frequency, ApplyCal(RjCalTable, useRjCalTable, randomJitter));
		}

		public double GetMaxSJ(double frequency, double randomJitter, bool useSjCalTable, bool useRjCalTable)
		{
			double maxSet = GetMaxSetSJ(frequency, randomJitter, useRjCalTable);
			double measured;
			return useSjCalTable && SjCalTable.GetInitialZ(maxSet, frequency, out measured) ? measured : maxSet;
		}

		/// <summary>
		/// The highest frequency of sinusoidal jitter at which the generator reaches its largest
		/// amplitude.
		/// </summary>
		public double GetMaxSjFrequency()
		{
			return SimulatedBench.FullSinusoidalJitterFrequency;
		}

		public void SetInternalIsiCustomChannel(M8000IsiChannel channel)
		{
			InternalIsiCustomChannel = channel;
			SetInternalIsi(InternalIsi);
		}

		/// <summary>
		/// The emulated channel spreads each bit by 5 ps per dB of its largest loss.
		/// </summary>
		public void SetInternalIsi(bool enable)
		{
			InternalIsi = enable;
			Bench.InternalIsiSeconds = enable && InternalIsiCustomChannel != null ? -InternalIsiCustomChannel.MaxInsertionLoss * 5e-12 : 0;
		}

		#endregion
	}
}
