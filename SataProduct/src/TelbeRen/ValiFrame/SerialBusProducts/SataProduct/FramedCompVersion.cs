/*
 * Two choices, OldLBP and NewLBP, holding the default values 0 and 1.
 */
namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public enum FramedCompVersion
	{
		OldLBP,
		NewLBP
	}
}
