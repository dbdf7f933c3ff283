// Stand-in for the ValiFrame instrument layer: the interface of switch drivers.
namespace TelbeRen.ValiFrame.Instruments
{
	public interface IVFSwitch
	{
		/// <summary>
		/// Connects one module of the switch to one of its paths.
		/// </summary>
		void SetSwitch(int module, int path);

		/// <summary>
		/// Sets the first four modules at once.
		/// </summary>
		void SetSwitch(int port1, int port2, int port3, int port4);
	}
}
