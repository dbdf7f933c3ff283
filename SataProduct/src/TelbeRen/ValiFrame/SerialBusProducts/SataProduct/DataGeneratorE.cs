namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// Station data generator; the name also names the calibration folder. The last four are
	/// deprecated values that old configurations may still hold.
	/// </summary>
	public enum DataGeneratorE
	{
		M8020A,
		M8040A,
		BR2A,
		JDDMultiCh,
		U4815_DataGenerator,
		U4815_MultiChannelDataGenerator
	}
}
