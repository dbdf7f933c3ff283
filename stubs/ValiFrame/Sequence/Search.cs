// Stand-in for the ValiFrame sequencer: the limit searches and sweep ranges that procedures use.
using System;
using System.Collections.Generic;
using System.Linq;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Sequence
{
	public enum AlgorithmE
	{
		BinarySearch,
		Interpolation,
		LinearSearch,
		MechlerSearch,
		SpeedOptimized,
		SingleStep
	}

	/// <summary>
	/// StepSize: the step between tested points; Y1Band: the resolution the limit is found to.
	/// </summary>
	public enum StepParameterE
	{
		StepSize,
		Y1Band
	}

	public enum ResultConfidenceE
	{
		Low,
		High
	}

	public interface ITestPointY
	{
		double YValue { get; }
	}

	public interface ITestPointResult
	{
		bool Result { get; }
	}

	public class Y1Lane : ITestPointY
	{
		public Y1Lane(double yValue)
		{
			YValue = yValue;
		}

		public double YValue { get; private set; }
	}

	public class TestPointResult1Lane : ITestPointResult
	{
		public bool Result { get; set; }
	}

	/// <summary>
	/// Finds how far from a start value towards a stop value the test function still passes. The
	/// points lie on the grid start + k * step. A search whose start point fails finds NaN.
	/// </summary>
	public class VFSearch
	{
		readonly AlgorithmE m_Algorithm;
		readonly VFProcedure m_Owner;
		double m_Start;
		double m_Step;
		int m_PointCount;
		int m_NextPoint;
		int m_LastPassedPoint = -1;

		public VFSearch(AlgorithmE algorithm, VFProcedure owner)
			: this(algorithm, owner, "Y", UnitType.None)
		{
		}

		public VFSearch(AlgorithmE algorithm, VFProcedure owner, string yName, UnitType yUnit)
		{
			m_Algorithm = algorithm;
			m_Owner = owner;
			YName = yName;
			YUnit = yUnit;
		}

		public string YName { get; private set; }

		public UnitType YUnit { get; private set; }

		public Func<ITestPointY, ITestPointResult> TestFunction { get; set; }

		/// <summary>
		/// The last point that passed, with NaN when none did.
		/// </summary>
		public ITestPointY LastPassedValue
		{
			get { return new Y1Lane(m_LastPassedPoint < 0 ? double.NaN : Point(m_LastPassedPoint)); }
		}

		double Point(int index)
		{
			return m_Start + index * m_Step;
		}

		/// <summary>
		/// Prepares a point-by-point search that Step runs one point at a time.
		/// </summary>
		public void Initialize(double start, double stop, double step, StepParameterE stepParameter)
		{
			m_Start = start;
			m_Step = stop >= start ? Math.Abs(step) : -Math.Abs(step);
			m_PointCount = (int)Math.Floor(Math.Round((stop - start) / m_Step, 9)) + 1;
			m_NextPoint = 0;
			m_LastPassedPoint = -1;
		}

		bool Passes(int index)
		{
			return TestFunction(new Y1Lane(Point(index))).Result;
		}

		/// <summary>
		/// Tests the next point; false when the search is over (a point failed, the points ran out
		/// or the owner aborts).
		/// </summary>
		public bool Step()
		{
			if (m_NextPoint >= m_PointCount || (m_Owner != null && m_Owner.Abort))
				return false;
			if (!Passes(m_NextPoint))
				return false;
			m_LastPassedPoint = m_NextPoint++;
			return m_NextPoint < m_PointCount;
		}

		public ITestPointY FindLimit(double start, double stop, double step)
		{
			return FindLimit(start, stop, step, StepParameterE.StepSize);
		}

		public ITestPointY FindLimit(double start, double stop, double step, StepParameterE stepParameter)
		{
			Initialize(start, stop, step, stepParameter);
			switch (m_Algorithm)
			{
				case AlgorithmE.LinearSearch:
					while (Step())
					{
					}
					break;
				case AlgorithmE.SingleStep:
					if (Passes(0))
						m_LastPassedPoint = 0;
					break;
				case AlgorithmE.BinarySearch:
				case AlgorithmE.Interpolation:
					Bisect(0, m_PointCount - 1);
					break;
				default:
					Coarse();
					break;
			}
			return LastPassedValue;
		}

		bool Aborted
		{
			get { return m_Owner != null && m_Owner.Abort; }
		}

		/// <summary>
		/// Checks the start and the end, then halves the interval between the last passed and the
		/// first failed point.
		/// </summary>
		void Bisect(int passed, int failed)
		{
			if (m_LastPassedPoint < 0)
			{
				if (!Passes(0))
					return;
				m_LastPassedPoint = 0;
				if (Aborted)
					return;
				if (Passes(failed))
				{
					m_LastPassedPoint = failed;
					return;
				}
			}
			while (failed - passed > 1 && !Aborted)
			{
				int middle = (passed + failed) / 2;
				if (Passes(middle))
					passed = m_LastPassedPoint = middle;
				else
					failed = middle;
			}
		}

		/// <summary>
		/// Walks in steps of four points until one fails, then bisects the last interval.
		/// </summary>
		void Coarse()
		{
			const int coarseStep = 4;
			if (!Passes(0))
				return;
			m_LastPassedPoint = 0;
			int index = 0;
			while (index < m_PointCount - 1 && !Aborted)
			{
				int next = Math.Min(index + coarseStep, m_PointCount - 1);
				if (!Passes(next))
				{
					Bisect(index, next);
					return;
				}
				index = m_LastPassedPoint = next;
			}
		}
	}

	/// <summary>
	/// The points of a sweep, with Current on the first point from the start.
	/// </summary>
	public class SweepRange
	{
		readonly List<double> m_Points;
		int m_Index;

		SweepRange(IEnumerable<double> points)
		{
			m_Points = points.ToList();
		}

		public double Current
		{
			get { return m_Points[m_Index]; }
		}

		public int Count
		{
			get { return m_Points.Count; }
		}

		public bool MoveNext()
		{
			if (m_Index + 1 >= m_Points.Count)
				return false;
			m_Index++;
			return true;
		}

		public static SweepRange FromCustomValues(IEnumerable<double> values)
		{
			return new SweepRange(values);
		}

		static double RoundPoint(double value, RoundingTypeE rounding, int digits)
		{
			if (rounding == RoundingTypeE.Decimal || value == 0)
				return Math.Round(value, digits);
			double scale = Math.Pow(10, digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(value))));
			return Math.Round(value * scale) / scale;
		}

		/// <summary>
		/// From start to stop in steps of step; the last point does not pass stop.
		/// </summary>
		public static SweepRange FromLinearStepSize(double start, double stop, double step, RoundingTypeE rounding, int digits)
		{
			int count = (int)Math.Floor(Math.Round((stop - start) / step, 9)) + 1;
			return new SweepRange(Enumerable.Range(0, Math.Max(count, 1)).Select(i => RoundPoint(start + i * step, rounding, digits)));
		}

		/// <summary>
		/// steps points from min to max, both included, on a linear or logarithmic scale.
		/// </summary>
		public static SweepRange FromNumberOfSteps(double min, double max, int steps, ScaleType scale, RoundingTypeE rounding, int digits)
		{
			if (steps <= 1)
				return new SweepRange(new[] { RoundPoint(min, rounding, digits) });
			return new SweepRange(Enumerable.Range(0, steps).Select(i =>
			{
				double fraction = (double)i / (steps - 1);
				double value = scale == ScaleType.Logarithmic ? min * Math.Pow(max / min, fraction) : min + (max - min) * fraction;
				return RoundPoint(value, rounding, digits);
			}));
		}
	}
}
