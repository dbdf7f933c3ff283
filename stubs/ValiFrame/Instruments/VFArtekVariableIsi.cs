// Stand-in for the variable ISI channel as a device: it keeps the ISI it is set to and puts it
// into the bench's signal path.
namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// A variable ISI channel: 0 to 100 percent of its largest inter-symbol interference.
	/// </summary>
	public class VFArtekVariableIsi : VFInstrument
	{
		public VFArtekVariableIsi()
			: base("Artek Variable ISI")
		{
		}

		/// <summary>
		/// The ISI at 100 percent.
		/// </summary>
		public double MaxIsiSeconds
		{
			get { return 100e-12; }
		}

		public double IsiPercent { get; private set; }

		/// <summary>
		/// The shortest setting still spreads each bit by 15 percent of the largest ISI; the rest
		/// grows with the setting.
		/// </summary>
		public void SetIsi(double percent)
		{
			IsiPercent = percent;
			SimulatedBench.Instance.ChannelIsiSeconds = MaxIsiSeconds * (0.15 + 0.85 * percent / 100);
		}
	}
}
