// Stand-in for the ValiFrame serial bus family: the two-dimensional jitter tolerance test. For
// each x (a jitter frequency) it searches the largest y (jitter level) the DUT passes, reports it
// as result jitter against the spec and lowers the result to Failed where the DUT failed below
// the spec.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily
{
	public abstract class JitterToleranceTest2DimProcedure : VFProcedure
	{
		protected List<string> m_TableNames = new List<string>();

		protected VFEnum<AlgorithmE> m_SearchAlgorithm = new VFEnum<AlgorithmE>("Search Algorithm", AlgorithmE.BinarySearch);

		protected VFBoolean m_ForceRetraining = new VFBoolean("Force Retraining", false);

		protected string m_MaxPassedJitterColumnName = "Max Passed Jitter";

		protected string m_MinFailedJitterColumnName = "Min Failed Jitter";

		protected bool m_ShowMinFailed;

		protected SweepRange m_XSweep;

		protected JitterToleranceTest2DimProcedure(int procedureID)
			: base(procedureID)
		{
		}

		protected abstract string GraphSubTitle { get; }

		protected abstract string m_XName { get; }

		protected abstract string m_YName { get; }

		protected abstract string m_YStepMessageName { get; }

		protected abstract UnitType m_YUnitType { get; }

		protected abstract StepParameterE m_YStepParameterType { get; }

		public abstract bool InitializeDut(double xValue, ITestPointY yValue);

		public abstract bool IsDutInSync();

		public abstract bool SetupPoint(double xValue, ITestPointY yValue);

		public abstract ITestPointResult TestPoints(double xValue, ITestPointY testPoint, bool setupResult);

		protected abstract double GetAdjustedJitterSpecValue(double frequency);

		protected abstract double GetNominalJitterSpecValue(double frequency);

		public abstract double GetYStart(double xValue);

		public abstract double GetYStop(double xValue);

		public abstract double GetYStep(double xValue, ResultConfidenceE confidenceLevel);

		protected abstract void AddSpecificParametersToResult(VFGraphTable graphTable);

		protected abstract double GetJitterCapability(double frequency);

		protected abstract double GetResultJitter(double jitter);

		protected override bool Init()
		{
			if (!base.Init())
				return false;
			m_TableName = m_TableNames[0];
			m_GraphTable = new VFGraphTable(m_TableName);
			m_GraphTable.Caption = m_TableName;
			m_GraphTable.Title = m_TableName;
			m_GraphTable.SubTitle = "for " + GraphSubTitle;
			m_GraphTable.PassFailColumn = PassFailColumnType.First;
			m_GraphTable.AddXColumn(m_XName);
			m_GraphTable.AddY1Plot(m_MaxPassedJitterColumnName, 3);
			if (m_ShowMinFailed)
				m_GraphTable.AddY1Plot(m_MinFailedJitterColumnName, 3);
			m_GraphTable.AddY1Plot("Spec", 3);
			m_GraphTable.AddY1Plot("Capability", 3);
			AddSpecificParametersToResult(m_GraphTable);
			if (!InitTableData(m_GraphTable))
				return false;
			AttachViewer(false);
			return true;
		}

		/// <summary>
		/// One x per step: the DUT is brought to the start level, then the search finds the largest
		/// passing level; a failed point retrains the DUT before the next one.
		/// </summary>
		protected override bool Step(VFSequenceStepInfo stepInfo)
		{
			if (!base.Step(stepInfo))
				return false;
			if (Abort)
				return true;
			double x = m_XSweep.Current;
			double start = GetYStart(x), stop = GetYStop(x), step = GetYStep(x, ResultConfidenceE.High);
			StepMessage = m_XName + " " + x.ToString(CultureInfo.InvariantCulture);
			if (!InitializeDut(x, new Y1Lane(start)))
			{
				Log.Critical("DUT not in sync at " + m_XName + " " + x.ToString(CultureInfo.InvariantCulture));
				Result.Value = ProcedureResultType.Failed;
				return true;
			}
			VFSearch search = new VFSearch(m_SearchAlgorithm.Value, this, m_YName, m_YUnitType);
			search.TestFunction = y =>
			{
				if (m_ForceRetraining.Value)
					IsDutInSync();
				StepMessage = m_YStepMessageName + " " + y.YValue.ToString(CultureInfo.InvariantCulture);
				ITestPointResult result = TestPoints(x, y, SetupPoint(x, y));
				if (!result.Result)
					IsDutInSync();
				return result;
			};
			double maxPassed = search.FindLimit(start, stop, step, m_YStepParameterType).YValue;
			if (Abort)
				return true;
			double spec = GetAdjustedJitterSpecValue(x);
			double resultJitter = double.IsNaN(maxPassed) ? double.NaN : GetResultJitter(maxPassed);
			bool reachedStop = !double.IsNaN(maxPassed) && Math.Abs(maxPassed - stop) < Math.Abs(step);
			bool passed = !double.IsNaN(resultJitter) && (resultJitter >= spec || reachedStop);
			SetX(m_TableName, x);
			AddY(m_TableName, m_MaxPassedJitterColumnName, resultJitter);
			if (m_ShowMinFailed && !reachedStop && !double.IsNaN(maxPassed))
				AddY(m_TableName, m_MinFailedJitterColumnName, GetResultJitter(maxPassed + step));
			AddY(m_TableName, "Spec", spec);
			AddY(m_TableName, "Capability", GetJitterCapability(x));
			AddResult(m_TableName, passed);
			if (!passed)
			{
				Result.Value = ProcedureResultType.Failed;
				Log.Warning(m_YName + " " + resultJitter.ToString(CultureInfo.InvariantCulture) + " below the spec " + spec.ToString(CultureInfo.InvariantCulture) + " at " + m_XName + " " + x.ToString(CultureInfo.InvariantCulture));
			}
			if (m_XSweep.MoveNext())
				FireNextStepRequest();
			return true;
		}
	}

	/// <summary>
	/// The jitter frequencies of a jitter tolerance test with the start level and level step of
	/// each, as settings.
	/// </summary>
	public class JitterToleranceTestHelper
	{
		readonly VFString m_Frequencies;
		readonly VFString m_StartLevels;
		readonly VFString m_LevelSteps;
		readonly VFBoolean m_ShowMinFailed = new VFBoolean("Show Min Failed", false);
		readonly UnitType m_LevelUnit;
		readonly List<double> m_DefaultSteps;
		UnitType m_StepUnit;
		List<double> m_FrequencyList, m_StartList, m_StepList;

		public JitterToleranceTestHelper(List<double> frequencies, List<double> levels, List<double> stepSizes, UnitType levelUnit)
		{
			m_LevelUnit = m_StepUnit = levelUnit;
			m_DefaultSteps = stepSizes;
			m_Frequencies = new VFString("Jitter Frequencies", Join(frequencies));
			m_StartLevels = new VFString("Start Levels", Join(levels));
			m_LevelSteps = new VFString("Level Steps", Join(stepSizes));
			Properties.Add(m_Frequencies, "Jitter frequencies, separated by ';'.");
			Properties.Add(m_StartLevels, "Jitter level each search starts at, one per frequency.");
			Properties.Add(m_LevelSteps, "Jitter level step of each search, one per frequency.");
			Properties.Add(m_ShowMinFailed, "Also show the smallest failed level.");
			Init();
		}

		public VFProperties Properties { get; } = new VFProperties();

		public bool ShowMinFailed
		{
			get { return m_ShowMinFailed.Value; }
		}

		static string Join(IEnumerable<double> values)
		{
			return string.Join(";", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
		}

		static List<double> Split(string text)
		{
			return text.Split(';').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToList();
		}

		/// <summary>
		/// Reads the settings into the lists the test sweeps.
		/// </summary>
		public void Init()
		{
			m_FrequencyList = Split(m_Frequencies.Value);
			m_StartList = Split(m_StartLevels.Value);
			m_StepList = Split(m_LevelSteps.Value);
		}

		public IEnumerable<double> GetFrequencies()
		{
			return m_FrequencyList;
		}

		int IndexOf(double frequency)
		{
			int index = m_FrequencyList.IndexOf(frequency);
			return index < 0 ? 0 : index;
		}

		public double GetLevelStart(double frequency)
		{
			return m_StartList[IndexOf(frequency)];
		}

		public double GetLevelStep(double frequency)
		{
			return m_StepList[IndexOf(frequency)];
		}

		/// <summary>
		/// Steps in the level unit are step sizes; in any other unit they set the resolution.
		/// </summary>
		public StepParameterE GetStepParameterType()
		{
			return m_StepUnit == m_LevelUnit ? StepParameterE.StepSize : StepParameterE.Y1Band;
		}

		public void SetStepSizeOrFactorUnit(UnitType unit)
		{
			m_StepUnit = unit;
		}

		public void SetDefaultStepSizeOrFactor()
		{
			SetLevelSteps(m_DefaultSteps);
		}

		public void SetLevelSteps(List<double> steps)
		{
			m_LevelSteps.Value = Join(steps);
			m_StepList = new List<double>(steps);
		}
	}
}
