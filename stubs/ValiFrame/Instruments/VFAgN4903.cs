// Stand-in for the N4903B J-BERT as a device: it keeps its aux data mode, its current sequence
// and the pattern files the sequence plays.
using System.Collections.Generic;

namespace TelbeRen.ValiFrame.Instruments
{
	public enum JBertAuxDataModeE
	{
		SecondChannel,
		UserDefined
	}

	public enum PatternFormatE
	{
		Nrz,
		Rz
	}

	public class VFAgN4903 : VFInstrument
	{
		public VFAgN4903()
			: base("N4903B")
		{
			m_model.Value = "N4903B";
			m_company.Value = "Keysight Technologies";
		}

		public JBertAuxDataModeE AuxDataMode { get; set; }

		/// <summary>
		/// The sequence text as the instrument returns it.
		/// </summary>
		public string Sequence { get; set; } = "";

		/// <summary>
		/// Pattern file contents by file path on the instrument.
		/// </summary>
		public Dictionary<string, string> Patterns { get; } = new Dictionary<string, string>();

		public JBertAuxDataModeE GetAuxDataMode()
		{
			return AuxDataMode;
		}

		public string GetSequence()
		{
			return Sequence;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a file the instrument does not hold.
		/// </summary>
		public string GetPattern(string path, PatternFormatE format)
		{
			return Patterns[path];
		}
	}
}
