/*
 * Three named choices for a BIST activation sequence: Automatic, Custom or Legacy.
 */
namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public enum BistActivationSequenceE
	{
		Automatic,
		Custom,
		Legacy
	}
}
