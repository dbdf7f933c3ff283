// Stand-in for the ValiFrame serial bus family: the base of serial bus stations.
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.SerialBus
{
	public class SerialBusStation : VFStation
	{
		public SerialBusStation(string name)
			: base(name)
		{
		}
	}
}
