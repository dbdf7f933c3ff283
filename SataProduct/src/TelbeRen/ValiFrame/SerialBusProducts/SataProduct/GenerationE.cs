namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// SATA generation; the names make the spec names ("Rx Sinusoidal Jitter Gen1") and each value
	/// equals that of the generation's DataRateE.
	/// </summary>
	public enum GenerationE
	{
		Gen1,
		Gen2,
		Gen3
	}
}
