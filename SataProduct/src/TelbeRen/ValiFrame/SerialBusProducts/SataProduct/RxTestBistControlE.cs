namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// How the DUT is trained into BIST-L for receiver tests: by the generator's sequencer, by the
	/// custom BER reader, by the user, or by the user through an external relay. The values from
	/// BertScript on are deprecated values that old configurations may still hold.
	/// </summary>
	public enum RxTestBistControlE
	{
		Automated,
		NoAutomatedBist,
		Manual,
		ExternalRelay,
		BertScript,
		Script,
		BistL,
		BistU
	}
}
