// Stand-in for the ValiFrame framework: calibration tables. A calibration fills the table's
// current data; CopyToInitialCalTable makes it the calibrated (initial) data, which is what is
// saved, loaded and looked up.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.Base
{
	public enum MonotonyType
	{
		Rising,
		Falling
	}

	public abstract class VFCalTable
	{
		protected static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		bool m_Offline;

		protected VFCalTable(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public DateTime TimeStamp { get; private set; }

		/// <summary>
		/// The conditions the table was measured under, such as the instruments used.
		/// </summary>
		public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

		/// <summary>
		/// The instrument the table applies to; a table measured with another one is invalid
		/// unless parameter checks are skipped.
		/// </summary>
		public IVFInstrument ReferenceInstrument { get; set; }

		public bool SkipParameterChecks { get; set; }

		public MonotonyType MonotonyY { get; set; }

		public static string InstrumentToParameter(IVFInstrument instrument)
		{
			return instrument == null ? "" : instrument.Name;
		}

		public abstract void Clear();

		public abstract void ClearInitial();

		public abstract bool ContainsInitialData();

		protected abstract void CopyCurrentToInitial();

		protected abstract bool InitialIsMonotonic();

		protected abstract IEnumerable<string> WriteData();

		protected abstract void ReadData(IList<string> lines);

		public void CopyToInitialCalTable()
		{
			CopyCurrentToInitial();
			TimeStamp = DateTime.Now;
			m_Offline = false;
		}

		public bool IsOffline()
		{
			return m_Offline;
		}

		/// <summary>
		/// The initial data must be there and monotonic, and with checkParameters the instrument it
		/// was measured with must be the reference instrument.
		/// </summary>
		public bool IsValid(bool allowEmpty, bool checkParameters)
		{
			if (!ContainsInitialData())
				return allowEmpty;
			if (!InitialIsMonotonic())
				return false;
			string generator;
			if (checkParameters && !SkipParameterChecks && ReferenceInstrument != null && Parameters.TryGetValue("Data Generator", out generator))
				return generator == InstrumentToParameter(ReferenceInstrument);
			return true;
		}

		protected bool IsMonotonic(IList<double> values)
		{
			for (int i = 1; i < values.Count; i++)
			{
				if (MonotonyY == MonotonyType.Rising ? values[i] <= values[i - 1] : values[i] >= values[i - 1])
					return false;
			}
			return true;
		}

		protected static string Join(IEnumerable<double> values)
		{
			return string.Join(";", values.Select(v => v.ToString("R", Invariant)));
		}

		protected static List<double> Split(string text)
		{
			return text.Length == 0 ? new List<double>() : text.Split(';').Select(v => double.Parse(v, Invariant)).ToList();
		}

		/// <summary>
		/// Linear interpolation in a table of x and y, extrapolated from the end segments.
		/// </summary>
		protected static bool Interpolate(IList<double> xs, IList<double> ys, double x, out double y)
		{
			y = double.NaN;
			if (xs.Count == 0)
				return false;
			if (xs.Count == 1)
			{
				y = ys[0];
				return true;
			}
			int i = 1;
			bool rising = xs[xs.Count - 1] > xs[0];
			while (i < xs.Count - 1 && (rising ? x > xs[i] : x < xs[i]))
				i++;
			double dx = xs[i] - xs[i - 1];
			y = dx == 0 ? ys[i] : ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / dx;
			return true;
		}

		internal void Save(string fileName, bool offline)
		{
			m_Offline = offline;
			List<string> lines = new List<string>
			{
				"Name=" + Name,
				"TimeStamp=" + TimeStamp.ToString("o", Invariant),
				"Offline=" + offline
			};
			lines.AddRange(Parameters.Select(p => "Parameter=" + p.Key + "=" + p.Value));
			lines.AddRange(WriteData());
			File.WriteAllLines(fileName, lines);
		}

		internal void Load(string fileName)
		{
			List<string> data = new List<string>();
			Parameters.Clear();
			foreach (string line in File.ReadAllLines(fileName))
			{
				if (line.StartsWith("TimeStamp="))
					TimeStamp = DateTime.Parse(line.Substring(10), Invariant, DateTimeStyles.RoundtripKind);
				else if (line.StartsWith("Offline="))
					m_Offline = bool.Parse(line.Substring(8));
				else if (line.StartsWith("Parameter="))
				{
					string[] parameter = line.Substring(10).Split(new[] { '=' }, 2);
					Parameters[parameter[0]] = parameter[1];
				}
				else if (!line.StartsWith("Name="))
					data.Add(line);
			}
			ReadData(data);
		}
	}

	/// <summary>
	/// A single calibrated value.
	/// </summary>
	public class VFCalTable0dim : VFCalTable
	{
		List<double> m_Values = new List<double>();

		List<double> m_InitialValues = new List<double>();

		public VFCalTable0dim(string name)
			: base(name)
		{
		}

		public int Count
		{
			get { return m_Values.Count; }
		}

		public void Append(double value)
		{
			m_Values.Add(value);
		}

		public bool GetInitial(out double value)
		{
			value = m_InitialValues.LastOrDefault();
			return m_InitialValues.Count > 0;
		}

		public override void Clear() { m_Values.Clear(); }

		public override void ClearInitial() { m_InitialValues.Clear(); }

		public override bool ContainsInitialData() { return m_InitialValues.Count > 0; }

		protected override void CopyCurrentToInitial() { m_InitialValues = new List<double>(m_Values); }

		protected override bool InitialIsMonotonic() { return true; }

		protected override IEnumerable<string> WriteData() { yield return Join(m_InitialValues); }

		protected override void ReadData(IList<string> lines) { m_InitialValues = Split(lines.FirstOrDefault() ?? ""); }
	}

	/// <summary>
	/// Measured y against set x.
	/// </summary>
	public class VFCalTable1dim : VFCalTable
	{
		List<double> m_X = new List<double>();
		List<double> m_Y = new List<double>();
		List<double> m_InitialX = new List<double>();
		List<double> m_InitialY = new List<double>();

		public VFCalTable1dim(string name)
			: base(name)
		{
		}

		public int Count
		{
			get { return m_X.Count; }
		}

		public int CountInitial
		{
			get { return m_InitialX.Count; }
		}

		public void Append(double x, double y)
		{
			m_X.Add(x);
			m_Y.Add(y);
		}

		public bool CheckMonotony()
		{
			return IsMonotonic(m_Y);
		}

		public void GetInitial(int index, out double x, out double y)
		{
			x = m_InitialX[index];
			y = m_InitialY[index];
		}

		/// <summary>
		/// The calibrated y at set value x, interpolated.
		/// </summary>
		public bool GetInitialY(double x, out double y)
		{
			return Interpolate(m_InitialX, m_InitialY, x, out y);
		}

		/// <summary>
		/// The set value that gives y, interpolated.
		/// </summary>
		public bool GetInitialX(double y, out double x)
		{
			return Interpolate(m_InitialY, m_InitialX, y, out x);
		}

		public override void Clear()
		{
			m_X.Clear();
			m_Y.Clear();
		}

		public override void ClearInitial()
		{
			m_InitialX.Clear();
			m_InitialY.Clear();
		}

		public override bool ContainsInitialData()
		{
			return m_InitialX.Count > 0;
		}

		protected override void CopyCurrentToInitial()
		{
			m_InitialX = new List<double>(m_X);
			m_InitialY = new List<double>(m_Y);
		}

		protected override bool InitialIsMonotonic()
		{
			return IsMonotonic(m_InitialY);
		}

		protected override IEnumerable<string> WriteData()
		{
			yield return Join(m_InitialX);
			yield return Join(m_InitialY);
		}

		protected override void ReadData(IList<string> lines)
		{
			m_InitialX = Split(lines[0]);
			m_InitialY = Split(lines[1]);
		}
	}

	/// <summary>
	/// Measured z against set x (rows) and a second quantity y (columns), such as measured
	/// sinusoidal jitter against set jitter and jitter frequency.
	/// </summary>
	public class VFCalTable2dim : VFCalTable
	{
		List<double> m_Y = new List<double>();
		List<double> m_X = new List<double>();
		List<List<double>> m_Z = new List<List<double>>();
		List<double> m_InitialY = new List<double>();
		List<double> m_InitialX = new List<double>();
		List<List<double>> m_InitialZ = new List<List<double>>();

		public VFCalTable2dim(string name)
			: base(name)
		{
		}

		public int CountX
		{
			get { return m_X.Count; }
		}

		public int CountInitialX
		{
			get { return m_InitialX.Count; }
		}

		public int CountInitialY
		{
			get { return m_InitialY.Count; }
		}

		public void SetY(List<double> yValues)
		{
			m_Y = new List<double>(yValues);
		}

		public void AppendFurtherRow(double x, List<double> row)
		{
			m_X.Add(x);
			m_Z.Add(new List<double>(row));
		}

		public void GetXColumn(out List<double> xValues)
		{
			xValues = new List<double>(m_X);
		}

		public void GetColumn(int yIndex, out List<double> zValues)
		{
			zValues = m_Z.Select(row => row[yIndex]).ToList();
		}

		public void GetInitial(int xIndex, int yIndex, ref double x, ref double y, ref double z)
		{
			x = m_InitialX[xIndex];
			y = m_InitialY[yIndex];
			z = m_InitialZ[xIndex][yIndex];
		}

		public void GetInitialYRow(out ArrayList yValues)
		{
			yValues = new ArrayList(m_InitialY);
		}

		/// <summary>
		/// The calibrated z column at y, interpolated between the columns.
		/// </summary>
		List<double> InitialColumnAt(double y)
		{
			return m_InitialZ.Select(row =>
			{
				double z;
				Interpolate(m_InitialY, row, y, out z);
				return z;
			}).ToList();
		}

		public bool GetInitialZ(double x, double y, out double z)
		{
			z = double.NaN;
			return ContainsInitialData() && Interpolate(m_InitialX, InitialColumnAt(y), x, out z);
		}

		/// <summary>
		/// The set value x that gives z at y, interpolated.
		/// </summary>
		public bool GetInitialX(double y, double z, out double x)
		{
			x = double.NaN;
			return ContainsInitialData() && Interpolate(InitialColumnAt(y), m_InitialX, z, out x);
		}

		public bool CheckMonotony()
		{
			return Enumerable.Range(0, m_Y.Count).All(i => IsMonotonic(m_Z.Select(row => row[i]).ToList()));
		}

		public override void Clear()
		{
			m_X.Clear();
			m_Z.Clear();
		}

		public override void ClearInitial()
		{
			m_InitialX.Clear();
			m_InitialY.Clear();
			m_InitialZ.Clear();
		}

		public override bool ContainsInitialData()
		{
			return m_InitialX.Count > 0;
		}

		protected override void CopyCurrentToInitial()
		{
			m_InitialY = new List<double>(m_Y);
			m_InitialX = new List<double>(m_X);
			m_InitialZ = m_Z.Select(row => new List<double>(row)).ToList();
		}

		protected override bool InitialIsMonotonic()
		{
			return Enumerable.Range(0, m_InitialY.Count).All(i => IsMonotonic(m_InitialZ.Select(row => row[i]).ToList()));
		}

		protected override IEnumerable<string> WriteData()
		{
			yield return Join(m_InitialY);
			yield return Join(m_InitialX);
			foreach (List<double> row in m_InitialZ)
				yield return Join(row);
		}

		protected override void ReadData(IList<string> lines)
		{
			m_InitialY = Split(lines[0]);
			m_InitialX = Split(lines[1]);
			m_InitialZ = lines.Skip(2).Select(Split).ToList();
		}
	}
}
