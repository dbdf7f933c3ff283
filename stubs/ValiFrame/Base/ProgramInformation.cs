// Stand-in for the ValiFrame framework: program information and the standard folders.
using System;
using System.IO;

namespace TelbeRen.ValiFrame.Base
{
	public enum ProductGroupE
	{
		K0,
		K1
	}

	public enum ProgramTypeE
	{
		Sequencer,
		StationConfigurator,
		FrameGenGui
	}

	/// <summary>
	/// What the running program is; the program sets it at its start.
	/// </summary>
	public static class ProgramInformation
	{
		/// <summary>
		/// Version of the framework the plug-ins are built against.
		/// </summary>
		public const string Version = "4.12";

		public static ProductGroupE ProductGroup { get; set; }

		public static ProgramTypeE ProgramType { get; set; }

		/// <summary>
		/// The serial standard the program works on, such as "SATA".
		/// </summary>
		public static string Standard { get; set; }

		public static string Name { get; set; }
	}

	/// <summary>
	/// Program files sit beside the program; settings and calibrations under a data root that a
	/// test or a host may move.
	/// </summary>
	public static class VFDirectories
	{
		public static string ProgramFilesRoot { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

		public static string DataRoot { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelbeRen", "ValiFrame");

		public static string ProgramFiles(string standard)
		{
			return Path.Combine(ProgramFilesRoot, standard);
		}

		public static string Images(string standard)
		{
			return Path.Combine(ProgramFiles(standard), "Images");
		}

		public static string Settings(string standard)
		{
			return Path.Combine(DataRoot, "Settings", standard);
		}

		public static string Calibrations(string standard)
		{
			return Path.Combine(DataRoot, "Calibrations", standard);
		}
	}
}
