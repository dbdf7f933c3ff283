/*
 * Three power-cycling policies: Always, OnlyOnRetry or Never.
 */
namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public enum PowerCycleModeE
	{
		Always,
		OnlyOnRetry,
		Never
	}
}
