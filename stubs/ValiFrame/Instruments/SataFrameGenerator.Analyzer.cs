// Stand-in for the SATA frame generator library: the analyzer and the sequencer of the J-BERT,
// counting the frames the bench's DUT loops back.
using System;
using System.Diagnostics;
using System.Linq;

namespace TelbeRen.ValiFrame.Instruments
{
	public partial class SataFrameGenerator
	{
		readonly Stopwatch m_MeasurementTime = new Stopwatch();
		string m_Script;
		int m_SequencerState;
		int m_ScriptFirstDataBlock;

		/// <summary>
		/// Loads a sequencer script; a null script stops the sequencer.
		/// </summary>
		public void SetScript(string script, string name)
		{
			m_Script = script;
			Bench.Pattern = LoopedPattern(script);
			m_SequencerState = 0;
			m_ScriptFirstDataBlock = 0;
			string line = (script ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(SataScriptGenerator.FirstDataBlockKey));
			if (line != null)
				m_ScriptFirstDataBlock = int.Parse(line.Substring(SataScriptGenerator.FirstDataBlockKey.Length));
			else if (script != null)
				m_SequencerState = 1;
		}

		#region Analyzer

		public double CdrPeakingEnumToDouble(JBertCdrPeakingE peaking)
		{
			return (int)peaking;
		}

		public void SetClockRecovery(bool enable, bool track, double loopBandwidth, double peaking, M8000CdrLoopSelectionE loopSelection, double transitionDensity, bool sscEnabled, bool autoLock, double sscSlope, double offset, M8000CdrLoopOrderE loopOrder)
		{
			CdrLoopBandwidth = loopBandwidth;
			CdrLoopSelection = loopSelection;
		}

		public double CdrLoopBandwidth { get; private set; }

		public M8000CdrLoopSelectionE CdrLoopSelection { get; private set; }

		public double AnalyzerSymbolRate { get; private set; }

		public void AdaptAnalyzerClock(bool automatic, double symbolRate)
		{
			AnalyzerSymbolRate = symbolRate;
		}

		public bool BerMeasurementEnabled { get; private set; }

		public void EnableBerMeasurement(bool enable)
		{
			BerMeasurementEnabled = enable;
		}

		public void ResetBerMeasurement()
		{
			m_MeasurementTime.Restart();
		}

		public void SynchronizeErrorDetector()
		{
			if (!m_MeasurementTime.IsRunning)
				m_MeasurementTime.Start();
		}

		public SignalPolarityType InputPolarity { get; private set; }

		public void SetInputPolarity(SignalPolarityType polarity)
		{
			InputPolarity = polarity;
		}

		/// <summary>
		/// Where in the eye the analyzer samples: the delay in UI and the threshold in V, NaN
		/// until an alignment has set them.
		/// </summary>
		public double SampleDelayUI { get; private set; } = double.NaN;

		public double SampleThresholdVolt { get; private set; } = double.NaN;

		/// <summary>
		/// Moves the sampling point to the centre of the eye in time and voltage; it needs data.
		/// </summary>
		public void AutoAlign(TimeSpan timeOut, out bool ok, out bool fail)
		{
			TimeCenter(timeOut, out ok, out fail);
			if (ok)
				SampleThresholdVolt = 0;
		}

		/// <summary>
		/// Moves the sampling point to the centre of the eye in time only.
		/// </summary>
		public void TimeCenter(TimeSpan timeOut, out bool ok, out bool fail)
		{
			ok = GetAnalyzerState() == AnalyzerState.Locked;
			fail = !ok;
			if (ok)
				SampleDelayUI = 0.5;
		}

		/// <summary>
		/// Frames the DUT looped back since the counters were reset, and the whole errors expected
		/// among them.
		/// </summary>
		public ErrorRatioMeasurementResult GetErrorRatioMeasurement()
		{
			ErrorRatioMeasurementResult result = new ErrorRatioMeasurementResult();
			if (GetAnalyzerState() == AnalyzerState.Unlocked)
				return result;
			result.ReceivedCounter = Math.Floor(m_MeasurementTime.Elapsed.TotalSeconds * Bench.ActualDataRate / BitsPerFrame);
			result.ErrorCounter = Math.Floor(result.ReceivedCounter * Bench.Dut.FrameErrorRatio(Bench));
			return result;
		}

		public override AnalyzerState GetAnalyzerState()
		{
			return Bench.Dut.InLoopback && Bench.Amplitude > 0 ? AnalyzerState.Locked : AnalyzerState.Unlocked;
		}

		public override int GetSequencerState()
		{
			return m_SequencerState;
		}

		/// <summary>
		/// Back to block 1: the DUT sees idle and leaves loopback.
		/// </summary>
		public override void RestartSequencer()
		{
			m_SequencerState = m_Script == null ? 0 : 1;
			Bench.Dut.Idle();
		}

		/// <summary>
		/// Plays on from block 1: the speed negotiation and the BIST activation reach the DUT and
		/// the sequencer loops in the data block.
		/// </summary>
		public override void BreakSequencerLoop()
		{
			if (m_ScriptFirstDataBlock == 0)
				return;
			m_SequencerState = m_ScriptFirstDataBlock;
			Bench.Dut.Activate(Bench);
		}

		#endregion
	}
}
