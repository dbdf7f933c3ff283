/*
 * Component factory whose CreateInstance override returns a new SataProduct on each call.
 */
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public class VFInstanceCreator : VFComponent
	{
		public override IVFComponentClass CreateInstance()
		{
			return new SataProduct();
		}
	}
}
