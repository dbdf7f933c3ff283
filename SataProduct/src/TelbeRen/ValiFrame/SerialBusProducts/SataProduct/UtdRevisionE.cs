namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// Revision of the SATA Unified Test Document; stored as "UTD 1.6".
	/// </summary>
	public enum UtdRevisionE
	{
		UTD_1_5,
		UTD_1_6
	}
}
