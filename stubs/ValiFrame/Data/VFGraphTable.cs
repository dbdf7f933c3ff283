// Stand-in for the ValiFrame framework: the result table a procedure fills and the report and
// graph viewer show.
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Data
{
	/// <summary>
	/// Keeps only parameters, the X column name, plot names and cells; every axis and
	/// further-column definition is dropped, as are the inCaption, unit, width, decimals and
	/// showPoints arguments. AddEntry("X", 1), AddEntry("Y", 2), AddEntry("X", 3) gives two rows,
	/// the second holding only X.
	/// </summary>
	public enum PassFailColumnType
	{
		None,
		First,
		Last
	}

	/// <summary>
	/// Rows of named cells. SetX starts a row; an entry for a column the row already holds starts
	/// the next one.
	/// </summary>
	public class VFGraphTable
	{
		public const string ResultColumn = "Result";

		readonly List<KeyValuePair<string, string>> m_Parameters = new List<KeyValuePair<string, string>>();
		readonly List<string> m_Plots = new List<string>();
		readonly List<Dictionary<string, object>> m_Rows = new List<Dictionary<string, object>>();

		public VFGraphTable(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public string Caption { get; set; }

		public string Title { get; set; }

		public string SubTitle { get; set; }

		public PassFailColumnType PassFailColumn { get; set; }

		public string XColumn { get; private set; }

		public IList<string> Plots
		{
			get { return m_Plots; }
		}

		public IList<KeyValuePair<string, string>> Parameters
		{
			get { return m_Parameters; }
		}

		public IList<Dictionary<string, object>> Rows
		{
			get { return m_Rows; }
		}

		#region Layout

		public void AddParameter(string name, string value)
		{
			m_Parameters.Add(new KeyValuePair<string, string>(name, value));
		}

		public void AddParameter(string name, string value, bool inCaption)
		{
			AddParameter(name, value);
		}

		public void AddParameter(string text)
		{
			AddParameter(text, "");
		}

		public void AddParameter(string text, bool inCaption)
		{
			AddParameter(text, "");
		}

		public void AddParameter(VFValue value, bool inCaption)
		{
			AddParameter(value.Name, value.ToString());
		}

		public void AddFurtherColumn(string name, int width)
		{
		}

		public void AddFurtherColumn(string name, int width, bool visible)
		{
		}

		public void AddFurtherColumn(string name, UnitType unit, int exponent)
		{
		}

		public void AddFurtherColumn(string name, UnitType unit, int exponent, int decimals, int width)
		{
		}

		public void AddFurtherColumn(string name, UnitType unit, int exponent, int decimals, int width, bool visible)
		{
		}

		public void DefineXAxis(string name, double min, double max)
		{
		}

		public void DefineXAxis(string name, double min, double max, UnitType unit, int exponent = 0, ScaleType scale = ScaleType.Linear)
		{
		}

		public void DefineXAxis(string name, VFValue min, VFValue max, int exponent, ScaleType scale = ScaleType.Linear)
		{
		}

		public void DefineY1Axis(string name, double min, double max)
		{
		}

		public void DefineY1Axis(string name, double min, double max, UnitType unit, int exponent = 0, ScaleType scale = ScaleType.Linear)
		{
		}

		public void DefineY1Axis(string name, VFValue min, VFValue max, int exponent, ScaleType scale = ScaleType.Linear)
		{
		}

		public void AddXColumn(string name, int decimals = 0, int width = 8)
		{
			XColumn = name;
		}

		public void AddY1Plot(string name, int decimals, int width = 8, bool showPoints = true)
		{
			m_Plots.Add(name);
		}

		#endregion

		#region Data

		public void NewRow()
		{
			m_Rows.Add(new Dictionary<string, object>());
		}

		public void SetCell(string column, object value)
		{
			if (m_Rows.Count == 0)
				NewRow();
			m_Rows[m_Rows.Count - 1][column] = value;
		}

		public void AddEntry(string column, object value)
		{
			if (m_Rows.Count == 0 || m_Rows[m_Rows.Count - 1].ContainsKey(column))
				NewRow();
			SetCell(column, value);
		}

		#endregion
	}
}
