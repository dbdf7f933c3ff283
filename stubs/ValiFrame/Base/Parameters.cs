// Stand-in for the ValiFrame framework: the parameter classes that plug-ins expose to the
// property grid, the report and the saved configuration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelbeRen.ValiFrame.Base
{
	public enum VFAccessRights
	{
		Editable,
		EditableInExpertMode,
		ReadOnly,
		ReadOnlyVisibleInReport,
		NotVisible
	}

	public class VFAccessRightsSetting
	{
		public VFAccessRights Value { get; private set; }

		public void SetValues(VFAccessRights accessRights)
		{
			Value = accessRights;
		}
	}

	public enum UnitType
	{
		None,
		Count,
		Second,
		Hertz,
		PartPerMillion,
		UnitInterval,
		Voltage,
		Percentage,
		DeEmphasisInDb
	}

	/// <summary>
	/// A setting as a property list holds it.
	/// </summary>
	public interface IVFParameter
	{
		string Name { get; }

		string Category { get; set; }

		string Description { get; set; }
	}

	/// <summary>
	/// The settings a station, product, subset or procedure shows in its property grid, in the
	/// order they were added.
	/// </summary>
	public class VFProperties : IEnumerable<IVFParameter>
	{
		readonly List<IVFParameter> m_Parameters = new List<IVFParameter>();

		public void Add(IVFParameter parameter)
		{
			if (!m_Parameters.Contains(parameter))
				m_Parameters.Add(parameter);
		}

		public void Add(IVFParameter parameter, string description)
		{
			parameter.Description = description;
			Add(parameter);
		}

		public void AddRange(IEnumerable<IVFParameter> parameters)
		{
			foreach (IVFParameter parameter in parameters)
				Add(parameter);
		}

		public void Remove(IVFParameter parameter)
		{
			m_Parameters.Remove(parameter);
		}

		public IVFParameter this[string name]
		{
			get { return m_Parameters.FirstOrDefault(p => p.Name == name); }
		}

		public IEnumerator<IVFParameter> GetEnumerator()
		{
			return m_Parameters.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A named setting. Its text form is what the configuration file and the report hold.
	/// </summary>
	public abstract class VFObject : IVFParameter
	{
		protected VFObject(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public string Category { get; set; }

		public string Description { get; set; }

		public VFAccessRightsSetting AccessRights { get; } = new VFAccessRightsSetting();

		public event EventHandler ValueChanged;

		protected void OnValueChanged()
		{
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		public abstract bool FromString(string text);

		public abstract void SetToDefault();
	}

	public class VFParameter<T> : VFObject
	{
		T m_Value;

		public VFParameter(string name, T value)
			: base(name)
		{
			m_Value = value;
			Default = value;
		}

		public T Default { get; set; }

		public virtual T Value
		{
			get { return m_Value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(m_Value, value))
					return;
				m_Value = value;
				OnValueChanged();
			}
		}

		public void SetValueAndDefault(T value)
		{
			Default = value;
			Value = value;
		}

		public override void SetToDefault()
		{
			Value = Default;
		}

		public override bool FromString(string text)
		{
			try
			{
				Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		public override string ToString()
		{
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}
	}

	public class VFString : VFParameter<string>
	{
		public VFString(string name, string value)
			: base(name, value)
		{
		}
	}

	public class VFBoolean : VFParameter<bool>
	{
		public VFBoolean(string name, bool value)
			: base(name, value)
		{
		}

		public VFBoolean(string name, bool value, string description)
			: base(name, value)
		{
			Description = description;
		}
	}

	public class VFInteger : VFParameter<int>
	{
		public VFInteger(string name, int value)
			: this(name, value, int.MinValue, int.MaxValue)
		{
		}

		public VFInteger(string name, int value, int minLimit, int maxLimit)
			: base(name, value)
		{
			MinLimit = minLimit;
			MaxLimit = maxLimit;
		}

		public int MinLimit { get; set; }

		public int MaxLimit { get; set; }

		public bool CheckLimits()
		{
			return Value >= MinLimit && Value <= MaxLimit;
		}
	}

	public class VFEnum<T> : VFParameter<T> where T : struct
	{
		List<T> m_VisibleValues = Enum.GetValues(typeof(T)).Cast<T>().ToList();

		public VFEnum(string name, T value)
			: base(name, value)
		{
		}

		/// <summary>
		/// The values the user may choose from.
		/// </summary>
		public IEnumerable<T> VisibleValues
		{
			get { return m_VisibleValues; }
		}

		public void SetVisibleEnumValues(List<T> values)
		{
			m_VisibleValues = values.ToList();
		}

		public void SetInvisibleEnumValues(List<T> values)
		{
			m_VisibleValues = Enum.GetValues(typeof(T)).Cast<T>().Except(values).ToList();
		}

		public override bool FromString(string text)
		{
			T value;
			if (!Enum.TryParse(text, out value))
				return false;
			Value = value;
			return true;
		}
	}

	/// <summary>
	/// A number with a unit and limits. The text form is the number with an SI prefix where the
	/// unit takes one, then the unit symbol, as in "1.5 GHz" or "-6 dB".
	/// </summary>
	public class VFValue : VFParameter<double>, IComparable<VFValue>, IComparable
	{
		static readonly string[] Prefixes = { "p", "n", "u", "m", "", "k", "M", "G", "T" };

		public VFValue(double value)
			: this(value, UnitType.None)
		{
		}

		public VFValue(double value, UnitType unit)
			: this("", value, unit)
		{
		}

		public VFValue(string name, double value, UnitType unit)
			: this(name, value, double.NegativeInfinity, double.PositiveInfinity, unit)
		{
		}

		public VFValue(string name, double value, double minLimit, double maxLimit)
			: this(name, value, minLimit, maxLimit, UnitType.None)
		{
		}

		public VFValue(string name, double value, double minLimit, double maxLimit, UnitType unit)
			: base(name, value)
		{
			MinLimit = minLimit;
			MaxLimit = maxLimit;
			Unit = unit;
		}

		public VFValue(string name, double value, double minLimit, double maxLimit, UnitType unit, string description)
			: this(name, value, minLimit, maxLimit, unit)
		{
			Description = description;
		}

		public VFValue(VFValue other)
			: this(other.Name, other.Value, other.MinLimit, other.MaxLimit, other.Unit, other.Description)
		{
			Category = other.Category;
			Default = other.Default;
		}

		public double MinLimit { get; set; }

		public double MaxLimit { get; set; }

		public UnitType Unit { get; set; }

		public bool CheckMinLimit()
		{
			return Value >= MinLimit;
		}

		public bool CheckMaxLimit()
		{
			return Value <= MaxLimit;
		}

		public bool CheckLimits()
		{
			return CheckMinLimit() && CheckMaxLimit();
		}

		public int CompareTo(VFValue other)
		{
			return Value.CompareTo(other.Value);
		}

		public int CompareTo(object other)
		{
			return CompareTo((VFValue)other);
		}

		static string Symbol(UnitType unit)
		{
			switch (unit)
			{
				case UnitType.Second: return "s";
				case UnitType.Hertz: return "Hz";
				case UnitType.PartPerMillion: return "ppm";
				case UnitType.UnitInterval: return "UI";
				case UnitType.Voltage: return "V";
				case UnitType.Percentage: return "%";
				case UnitType.DeEmphasisInDb: return "dB";
				default: return "";
			}
		}

		static bool TakesPrefix(UnitType unit)
		{
			return unit == UnitType.Second || unit == UnitType.Hertz || unit == UnitType.Voltage;
		}

		public string ToFormattedNumberString()
		{
			double value = Value;
			string prefix = "";
			if (TakesPrefix(Unit) && value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
			{
				int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
				exponent = Math.Max(-4, Math.Min(4, exponent));
				value /= Math.Pow(1000, exponent);
				prefix = Prefixes[exponent + 4];
			}
			string text = value.ToString("0.######", CultureInfo.InvariantCulture);
			string unit = prefix + Symbol(Unit);
			return unit.Length == 0 ? text : text + " " + unit;
		}

		public override string ToString()
		{
			return ToFormattedNumberString();
		}

		/// <summary>
		/// Reads the text form back; the unit symbol may be left out.
		/// </summary>
		public override bool FromString(string text)
		{
			string trimmed = text.Trim();
			string symbol = Symbol(Unit);
			if (symbol.Length > 0 && trimmed.EndsWith(symbol, StringComparison.Ordinal))
				trimmed = trimmed.Substring(0, trimmed.Length - symbol.Length).TrimEnd();
			double factor = 1;
			if (TakesPrefix(Unit) && trimmed.Length > 0 && char.IsLetter(trimmed[trimmed.Length - 1]))
			{
				int index = Array.IndexOf(Prefixes, trimmed.Substring(trimmed.Length - 1));
				if (index < 0)
					return false;
				factor = Math.Pow(1000, index - 4);
				trimmed = trimmed.Substring(0, trimmed.Length - 1).TrimEnd();
			}
			double value;
			if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return false;
			Value = value * factor;
			return true;
		}
	}
}
