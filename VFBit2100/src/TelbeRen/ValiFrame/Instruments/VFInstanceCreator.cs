using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.Instruments
{
	public class VFInstanceCreator : TelbeRen.ValiFrame.Base.VFComponent
	{
		public override IVFComponentClass CreateInstance()
		{
			// OnCreate runs before the instance is handed out.
			VFBit2100 Switch = new VFBit2100();
			((IVFComponentClass)Switch).OnCreate();
			return Switch;
		}

	}
}
