// Stand-in for the SATA frame generator library: the instruments a frame generator drives and
// how they are connected.
namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// Holds settings only: nothing connects, Connected is whatever a caller sets, and BertConfig
	/// follows ConnectionInfo once one is set.
	/// </summary>
	public enum GenericSystemConfigE
	{
		None,
		M8020A,
		M8040A,
		CryoSsdSystem20
	}

	public class GenericSystemConnectionInfo
	{
		public GenericSystemConfigE BertConfig { get; set; }
		public string M8000System { get; set; }
		public int jBertAnalyzerChannel { get; set; }
		public int Channels { get; set; }
		public bool useJBertDeEmphasisBox { get; set; }
		public bool useJBertAuxDeEmphasisBox { get; set; }
		public string AnalyserRefSystem { get; set; }
		public bool ArbAvailable { get; set; }
		public string ArbGenerator { get; set; }
		public string CalibrationFolder { get; set; }
		public bool DataSameAsRef { get; set; }
		public string DataSignalGenerator { get; set; }
		public bool DataSignalGeneratorAvailable { get; set; }
		public string HsDataBertSystem { get; set; }
		public string ParBertHost { get; set; }
		public string RefSignalGenerator { get; set; }
		public bool RefSignalGeneratorAvailable { get; set; }
	}

	public class GenericSystem
	{
		readonly GenericSystemConfigE m_Config;

		public GenericSystem(GenericSystemConfigE config)
		{
			m_Config = config;
		}

		public bool Connected { get; set; }

		public VFAgM8000 M8000A { get; set; }

		public VFAgN4903 JBert { get; set; }

		public GenericSystemConnectionInfo ConnectionInfo { get; set; }

		/// <summary>
		/// The BERT the connection information names, else the system's configuration.
		/// </summary>
		public GenericSystemConfigE BertConfig
		{
			get { return ConnectionInfo != null ? ConnectionInfo.BertConfig : m_Config; }
		}
	}
}
