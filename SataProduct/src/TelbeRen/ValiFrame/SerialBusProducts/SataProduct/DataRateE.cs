namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// SATA line rates. The values index the three-slot per-rate arrays, in ascending order.
	/// </summary>
	public enum DataRateE
	{
		DataRate1_5G,
		DataRate3G,
		DataRate6G
	}
}
