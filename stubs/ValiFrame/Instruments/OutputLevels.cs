// Stand-in for the ValiFrame instrument layer: the levels of one differential generator output.
namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// Each leg of the pair swings between the single-ended low and high level. The
	/// differential amplitude is the peak-to-peak swing of the difference, twice that of one
	/// leg; the offset is the middle of the two levels.
	/// </summary>
	public class OutputLevels
	{
		double m_High;

		double m_Low;

		public bool Terminated { get; set; }

		public bool HasTerminationVoltage { get; set; }

		public void SetLevels(double singleEndedHighLevel, double singleEndedLowLevel)
		{
			m_High = singleEndedHighLevel;
			m_Low = singleEndedLowLevel;
		}

		public double SingleEndedHighLevel
		{
			get { return m_High; }
			set { m_High = value; }
		}

		public double SingleEndedLowLevel
		{
			get { return m_Low; }
			set { m_Low = value; }
		}

		/// <summary>
		/// Setting it keeps the offset.
		/// </summary>
		public double DifferentialAmplitude
		{
			get { return 2 * (m_High - m_Low); }
			set { SetLevels(Offset + value / 4, Offset - value / 4); }
		}

		/// <summary>
		/// Setting it keeps the amplitude.
		/// </summary>
		public double Offset
		{
			get { return (m_High + m_Low) / 2; }
			set { SetLevels(value + (m_High - m_Low) / 2, value - (m_High - m_Low) / 2); }
		}
	}
}
