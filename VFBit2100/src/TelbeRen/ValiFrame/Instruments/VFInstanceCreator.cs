/*
 * Factory hook that builds a BIT-2100 switch and runs its OnCreate before returning it.
 */
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	public class VFInstanceCreator : VFComponent
	{
		public override IVFComponentClass CreateInstance()
		{
			VFBit2100 instrument = new VFBit2100();
			instrument.OnCreate();
			return instrument;
		}

	}
}
