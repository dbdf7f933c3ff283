// Stand-in for the ValiFrame framework: the program types of the ValiFrame programs.
using TelbeRen.ValiFrame.Base;

namespace ValiFrame.GUI
{
	/// <summary>
	/// Each value is that of the same program in ProgramTypeE, which the programs cast it to.
	/// </summary>
	public enum ValiFrameProgramTypeE
	{
		FrameGenGui = (int)ProgramTypeE.FrameGenGui
	}
}
