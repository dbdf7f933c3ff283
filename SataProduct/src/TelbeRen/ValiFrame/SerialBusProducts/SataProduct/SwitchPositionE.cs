/*
 * Two switch positions, LoopbackActivation and Test, as passed to ISataGenerator.SetSwitch.
 */
namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public enum SwitchPositionE
	{
		LoopbackActivation,
		Test
	}
}
