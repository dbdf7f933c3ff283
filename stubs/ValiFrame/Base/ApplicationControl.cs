// Stand-in for the ValiFrame framework: what a program tells about itself to its dialogs.
namespace TelbeRen.ValiFrame.Base
{
	/// <summary>
	/// Implemented by the program's main window.
	/// </summary>
	public interface IApplicationControl
	{
		ApplicationInfo GetApplicationInfo();
	}

	public class ApplicationInfo
	{
		public string Copyright { get; set; }
	}
}
