namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// The kind of DUT; stored by name in "SATA Type".
	/// </summary>
	public enum UutTypeE
	{
		Device,
		Host,
		uSSD
	}
}
