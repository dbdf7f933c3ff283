namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// Station error detector. The values from N4803 on are deprecated values that old
	/// configurations may still hold.
	/// </summary>
	public enum ErrorDetectorE
	{
		M8020A,
		M8020A_M8062A,
		M8040A,
		CustomBer,
		Oscilloscope,
		Dca,
		NotUsed,
		N4803,
		U80001A_H12,
		U80001A_H34,
		TekBERT,
		N4888A,
		C4946A,
		U4815_ErrorDetector
	}
}
