// Stand-in for the ValiFrame framework: a program's version as the Info dialog shows it.
using System;
using System.IO;

namespace TelbeRen.ValiFrame.Base
{
	public enum BuildTypeE
	{
		Alpha,
		Beta,
		Release
	}

	public class VFVersion
	{
		public int Major { get; set; }

		public int Minor { get; set; }

		public BuildTypeE BuildType { get; set; }

		public string Comment { get; set; }

		public DateTime BuildDateTime { get; set; }

		/// <summary>
		/// Reads a version such as ProgramInformation.Version ("4.12"): a release of the framework,
		/// built when its assembly was written.
		/// </summary>
		public static implicit operator VFVersion(string version)
		{
			Version parsed = Version.Parse(version);
			return new VFVersion
			{
				Major = parsed.Major,
				Minor = parsed.Minor,
				BuildType = BuildTypeE.Release,
				BuildDateTime = File.GetLastWriteTime(typeof(VFVersion).Assembly.Location)
			};
		}
	}
}
