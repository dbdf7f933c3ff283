namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// The SATA interface of the DUT; stored by name in "SATA Interface".
	/// </summary>
	public enum InterfaceE
	{
		TxSATA_RxSAS,
		RxSATA,
		RxSAS,
		ElectricalHost,
		TX
	}
}
