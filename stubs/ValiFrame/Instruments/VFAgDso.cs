// Stand-in for the Infiniium real-time oscilloscope (with EZJIT+ jitter separation and
// InfiniiSim embedding) as a device: it keeps its setup; its measurements are of the bench's
// signal (VFAgDso.Measurements.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	public enum ScopeSourceE
	{
		Channel1,
		Channel2,
		Channel3,
		Channel4,
		Math1,
		Math2,
		Math3,
		Math4,
		MaskTest,
		EQUALIZED,
		Wav
	}

	public enum DsoTriggerSourceE { Channel1, Channel2, Channel3, Channel4 }

	public enum DsoTriggerSlopeE { Positive, Negative }

	public enum DsoTriggerHysteresisE { Normal, HighSensitivity }

	public enum DsoTriggerSweepE { Auto, Triggered, Single, Video }

	public enum DsoClockMethodE { Free, Explicit }

	public enum FixedModeE { Auto, Set }

	public enum DsoMathFunctionE { Math1, Math2, Math3, Math4 }

	public enum DSOFunctionE { Add, Subtract }

	public enum DsoMeasParTypeE { Amplitude }

	public enum EqualizerSourceE { MaskTest, BypassChannel }

	public enum MaskFoldingTypeE { NoOffset, ManualOffset, NotFolded, NonTransitionsFolded, MaskOpenedPartially, MaskOpenedFully }

	/// <summary>
	/// The direction of a histogram's bars: horizontal bars count voltages, vertical bars times.
	/// </summary>
	public enum HistogramAxisE { Vertical, Horizontal }

	public enum EzJitDataLengthModeE { Predefined, Custom }

	public enum InfSimEmbeddingStateE { Off, On }

	public interface IVFRealTimeOscilloscope : IVFInstrument
	{
		int NumberOfChannels { get; }
	}

	public interface IVFEzjitPlus
	{
		void SetDataLength(EzJitDataLengthModeE mode, int unitIntervals, int patternLength, int averages);

		void MeasureSeparatedJitterT(int transitions, int timeOutSeconds);

		void GetSeparatedJitterData(ref VFSeparatedJitterData data);
	}

	/// <summary>
	/// The jitter components EZJIT+ separates, in s; NaN when the measurement had too few
	/// transitions.
	/// </summary>
	public class VFSeparatedJitterData
	{
		public double TotalJitter = double.NaN;

		public double RandomJitterRootMeanSquare = double.NaN;

		public double PeriodicJitterRootMeanSquare = double.NaN;
	}

	public class VFTriggerEdgeSetup
	{
		public VFTriggerEdgeSetup(DsoTriggerSourceE source, DsoTriggerSlopeE slope)
		{
			Source = source;
			Slope = slope;
		}

		public DsoTriggerSourceE Source { get; private set; }

		public DsoTriggerSlopeE Slope { get; private set; }
	}

	public class VFScopeClockMethodSetup
	{
		public VFScopeClockMethodSetup(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public double Frequency { get; set; }

		public FixedModeE FixedMode { get; set; }
	}

	public class VFScopeMeasurementSetup
	{
		public VFScopeMeasurementSetup(string name, DsoMeasParTypeE type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }

		public DsoMeasParTypeE Type { get; private set; }

		public ScopeSourceE ThresholdSource { get; private set; }

		public double UpperThreshold { get; private set; }

		public double MiddleThreshold { get; private set; }

		public double LowerThreshold { get; private set; }

		public void SetVoltageThreshold(ScopeSourceE source, double upper, double middle, double lower)
		{
			ThresholdSource = source;
			UpperThreshold = upper;
			MiddleThreshold = middle;
			LowerThreshold = lower;
		}
	}

	/// <summary>
	/// A search for a bit pattern in the acquired signal.
	/// </summary>
	public class VFScopePatternSearchSetup
	{
		public VFScopePatternSearchSetup(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public double SearchSpeed { get; private set; }

		public int MaxAcquires { get; private set; }

		public ScopeSourceE DataSource { get; private set; }

		public ScopeSourceE TriggerSource { get; private set; }

		public double TimeOut { get; private set; }

		public double DataRate { get; private set; }

		public double Tolerance { get; private set; }

		public string Pattern { get; private set; }

		public void SetAcquisition(double searchSpeed, int maxAcquires, ScopeSourceE dataSource, ScopeSourceE triggerSource, double timeOut)
		{
			SearchSpeed = searchSpeed;
			MaxAcquires = maxAcquires;
			DataSource = dataSource;
			TriggerSource = triggerSource;
			TimeOut = timeOut;
		}

		public void SetSearchPattern(double dataRate, double tolerance, string pattern)
		{
			DataRate = dataRate;
			Tolerance = tolerance;
			Pattern = pattern;
		}
	}

	/// <summary>
	/// Acquisition candidates: the scope takes the first one it can do.
	/// </summary>
	public class AcquisitionSettings
	{
		public double MinBandwidth { get; private set; }

		public double SampleRate { get; private set; }

		public double NumberOfSamples { get; private set; }

		public static AcquisitionSettings FromNumberOfUi(double minBandwidth, double sampleRate, double numberOfUi, double dataRate)
		{
			return new AcquisitionSettings { MinBandwidth = minBandwidth, SampleRate = sampleRate, NumberOfSamples = Math.Ceiling(numberOfUi / dataRate * sampleRate) };
		}
	}

	public interface IVFAgDsoChannel
	{
		ScopeSourceE Source { get; }

		int Index { get; }

		void SetDisplay(bool display);

		void SetRange(double range);

		void SetScale(double scale);

		double GetScale();

		void SetDifferential(bool differential);

		bool GetDifferential();

		void SetDisplayAuto(bool auto);

		void InfSimSetState(InfSimEmbeddingStateE state);

		void InfSimApplyTransferFunction(string fileName);

		string InfSimGetTransferFunction();
	}

	public class VFAgDsoChannel : IVFAgDsoChannel
	{
		readonly Action<ScopeSourceE> m_Shown;

		/// <summary>
		/// shown is told when the channel is switched on.
		/// </summary>
		public VFAgDsoChannel(ScopeSourceE source, int index, Action<ScopeSourceE> shown)
		{
			Source = source;
			Index = index;
			Scale = 0.1;
			m_Shown = shown;
		}

		public ScopeSourceE Source { get; private set; }

		public int Index { get; private set; }

		public bool Display { get; private set; }

		public double Scale { get; private set; }

		public bool Differential { get; private set; }

		public bool DisplayAuto { get; private set; }

		public InfSimEmbeddingStateE InfSimState { get; private set; }

		public string TransferFunctionFile { get; private set; } = "";

		public void SetDisplay(bool display)
		{
			Display = display;
			if (display)
				m_Shown(Source);
		}

		/// <summary>
		/// The range spans eight divisions.
		/// </summary>
		public void SetRange(double range) { Scale = range / 8; }

		public void SetScale(double scale) { Scale = scale; }

		public double GetScale() { return Scale; }

		public void SetDifferential(bool differential) { Differential = differential; }

		public bool GetDifferential() { return Differential; }

		public void SetDisplayAuto(bool auto) { DisplayAuto = auto; }

		public void InfSimSetState(InfSimEmbeddingStateE state) { InfSimState = state; }

		public void InfSimApplyTransferFunction(string fileName) { TransferFunctionFile = fileName; }

		/// <summary>
		/// The file name in quotes, as the scope answers.
		/// </summary>
		public string InfSimGetTransferFunction() { return "\"" + TransferFunctionFile + "\""; }
	}

	public partial class VFAgDso : VFInstrument, IVFRealTimeOscilloscope, IVFEzjitPlus
	{
		readonly Dictionary<ScopeSourceE, VFAgDsoChannel> m_Channels;

		public VFAgDso()
			: base("DSO")
		{
			m_model.Value = "UXR0134A";
			m_company.Value = "Keysight Technologies";
			m_Channels = Enum.GetValues(typeof(ScopeSourceE)).Cast<ScopeSourceE>().ToDictionary(s => s, s => new VFAgDsoChannel(s, (int)s + 1, shown => DisplayedSource = shown));
		}

		public int NumberOfChannels
		{
			get { return 4; }
		}

		public bool IsUxr
		{
			get { return Model.StartsWith("UXR"); }
		}

		/// <summary>
		/// UXR models of 110 GHz and more.
		/// </summary>
		public bool IsUxrSenior
		{
			get { return IsUxr && int.Parse(Model.Substring(3, 3)) >= 110; }
		}

		public bool IsUxrJunior
		{
			get { return IsUxr && !IsUxrSenior; }
		}

		public IVFAgDsoChannel GetChannel(ScopeSourceE source)
		{
			return m_Channels[source];
		}

		public IVFAgDsoChannel GetFunction(ScopeSourceE source)
		{
			return m_Channels[source];
		}

		#region Setup

		public AcquisitionSettings CurrentAcquisition { get; private set; } = AcquisitionSettings.FromNumberOfUi(6e9, 40e9, 1e6, 6e9);

		public int Points { get; private set; } = 1000000;

		public int Averaging { get; private set; }

		public double TimeBaseScale { get; private set; } = 1e-9;

		public double TimeBasePosition { get; private set; }

		public bool Running { get; private set; }

		public bool Interpolate { get; private set; }

		public bool TriggerHighBandwidth { get; private set; }

		public VFTriggerEdgeSetup TriggerEdge { get; private set; }

		public DsoTriggerHysteresisE TriggerHysteresis { get; private set; }

		public DsoTriggerSweepE TriggerSweep { get; private set; }

		public VFScopeClockMethodSetup ClockMethod { get; private set; }

		public VFScopeMeasurementSetup MeasurementParameter { get; private set; }

		public MaskFoldingTypeE MaskFolding { get; private set; }

		public bool MaskEyeFolding { get; private set; }

		public bool ColorGrade { get; private set; }

		public HistogramAxisE HistogramAxis { get; private set; }

		public bool HistogramDisplay { get; private set; }

		public double HistogramVerticalTop { get; private set; }

		public double HistogramVerticalBottom { get; private set; }

		public double HistogramHorizontalLeft { get; private set; }

		public double HistogramHorizontalRight { get; private set; }

		/// <summary>
		/// The source switched on last, which the histogram and the jitter analysis measure.
		/// </summary>
		public ScopeSourceE DisplayedSource { get; private set; }

		/// <summary>
		/// The two sources each math function subtracts.
		/// </summary>
		public Dictionary<ScopeSourceE, ScopeSourceE[]> MathOperands { get; } = new Dictionary<ScopeSourceE, ScopeSourceE[]>();

		/// <summary>
		/// An acquisition was taken since the display was last cleared.
		/// </summary>
		public bool Acquired { get; private set; }

		public EqualizerSourceE EqualizerSource { get; private set; }

		public EzJitDataLengthModeE JitterDataLengthMode { get; private set; }

		public override void Reset()
		{
			Points = 1000000;
			Averaging = 0;
			TimeBaseScale = 1e-9;
			TimeBasePosition = 0;
			Running = true;
		}

		public void ResetAllChannels()
		{
			foreach (VFAgDsoChannel channel in m_Channels.Values)
			{
				channel.SetScale(0.1);
				channel.SetDifferential(false);
				channel.InfSimSetState(InfSimEmbeddingStateE.Off);
			}
		}

		public void SetAcquisition(AcquisitionSettings[] candidates)
		{
			CurrentAcquisition = candidates[0];
		}

		public AcquisitionSettings GetCurrentAcquisitionSettings() { return CurrentAcquisition; }

		public int GetPoints() { return Points; }

		public void SetPoints(int points) { Points = points; }

		public double GetSampleRate() { return CurrentAcquisition.SampleRate; }

		public void SetAveraging(int averages) { Averaging = averages; }

		public void SetTimeBaseScale(double scale) { TimeBaseScale = scale; }

		public double GetTimeBaseScale() { return TimeBaseScale; }

		public void SetTimeBasePosition(double position) { TimeBasePosition = position; }

		public void SetTriggerHighBandwidth(bool highBandwidth) { TriggerHighBandwidth = highBandwidth; }

		public void SetTriggerEdgeMode(VFTriggerEdgeSetup setup) { TriggerEdge = setup; }

		public void SetTriggerHysteresis(DsoTriggerHysteresisE hysteresis) { TriggerHysteresis = hysteresis; }

		/// <summary>
		/// The stub keeps neither the source nor the level, whereas an Infiniium scope sets the
		/// trigger threshold of that source to the level.
		/// </summary>
		public void SetTriggerLevel(ScopeSourceE source, double level) { }

		public void SetTriggerSweep(DsoTriggerSweepE sweep) { TriggerSweep = sweep; }

		public void SetClockMethod(DsoClockMethodE method, VFScopeClockMethodSetup setup) { ClockMethod = setup; }

		/// <summary>
		/// The math functions hold the difference of two channels.
		/// </summary>
		public void SetMathFunction(DsoMathFunctionE function, DSOFunctionE operation, ScopeSourceE source1, ScopeSourceE source2)
		{
			// The operation argument is dropped: the stub stores the two sources only as a
			// difference, which Show subtracts even for Add, whereas an Infiniium math function
			// set to add shows the sum of its sources.
			MathOperands[VFUtilities.ParseEnum<ScopeSourceE>(function.ToString())] = new[] { source1, source2 };
		}

		public void SetInterpolate(bool interpolate) { Interpolate = interpolate; }

		public void SetMeasurementParameter(VFScopeMeasurementSetup setup) { MeasurementParameter = setup; }

		public void DisplaySource(ScopeSourceE source)
		{
			DisplaySource(source, true, EqualizerSourceE.MaskTest);
		}

		public void DisplaySource(ScopeSourceE source, bool display, EqualizerSourceE equalizer)
		{
			m_Channels[source].SetDisplay(display);
			if (display)
				EqualizerSource = equalizer;
		}

		public void SetMaskFoldingBit(MaskFoldingTypeE folding, ScopeSourceE source) { MaskFolding = folding; }

		public void SetMaskEyeFolding(bool folding) { MaskEyeFolding = folding; }

		public void SetMaskEyeFolding(bool folding, ScopeSourceE source) { MaskEyeFolding = folding; }

		public void SetColorGrade(bool colorGrade) { ColorGrade = colorGrade; }

		public void SetColorGrade(bool colorGrade, ScopeSourceE source) { ColorGrade = colorGrade; }

		public void Run() { Running = true; }

		public void StartAcquiring() { Running = true; }

		public void StopAcquiring() { Running = false; }

		public void ClearDisplay() { Acquired = false; }

		public void SetHistogramAxis(HistogramAxisE axis) { HistogramAxis = axis; }

		public void SetHistogramDisplay(bool display) { HistogramDisplay = display; }

		public void SetHistogramVerticalLimits(double top, double bottom)
		{
			HistogramVerticalTop = top;
			HistogramVerticalBottom = bottom;
		}

		public void SetHistogramHorizontalLimits(double left, double right)
		{
			HistogramHorizontalLeft = left;
			HistogramHorizontalRight = right;
		}

		/// <summary>
		/// Only the mode is kept; the unit intervals, pattern length and averages, which EZJIT+ on
		/// the scope uses to set how much data it analyses, are dropped, and
		/// MeasureSeparatedJitterT gives the same figures whatever they are.
		/// </summary>
		public void SetDataLength(EzJitDataLengthModeE mode, int unitIntervals, int patternLength, int averages) { JitterDataLengthMode = mode; }

		#endregion
	}
}
