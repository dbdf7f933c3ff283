// Stand-in for the ValiFrame licence manager. It refuses every feature, always: no key, setting
// or test makes a feature available.
namespace TelbeRen.ValiFrame.Base
{
	public enum VFFeatureE
	{
		SepPs,
		DyncalProc,
		Synaccess,
		SerialBus_SATA,
		SerialBus_SATA_PowerSwitchAutomation
	}

	public class VFFeatureManager
	{
		public static VFFeatureManager Instance { get; } = new VFFeatureManager();

		VFFeatureManager()
		{
		}

		public bool FeatureAvailable(VFFeatureE feature)
		{
			return false;
		}
	}
}
