/*
 * Even values 2 through 16; casting a member to int yields its number.
 */
namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public enum FramedCompNumAligns
	{
		_2 = 2,
		_4 = 4,
		_6 = 6,
		_8 = 8,
		_10 = 10,
		_12 = 12,
		_14 = 14,
		_16 = 16
	}
}
