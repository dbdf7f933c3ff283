// Stand-in for the ValiFrame instrument layer: the frame generator that a standard's plug-in
// library provides.
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// The generator's channels carry the output levels; de-emphasis, pre-shoot and the forced
	/// amplitude apply to all channels.
	/// </summary>
	public abstract partial class FrameGenerator : IVFComponentClass
	{
		public List<FrameGeneratorChannel> Channels { get; } = new List<FrameGeneratorChannel>();

		/// <summary>
		/// In dB.
		/// </summary>
		public double DeEmphasis { get; set; }

		/// <summary>
		/// In dB.
		/// </summary>
		public double PreShoot { get; set; }

		/// <summary>
		/// When set, every channel sends ForceAmplitudeLevel as its differential amplitude.
		/// </summary>
		public bool ForceAmplitudeEnabled { get; set; }

		public double ForceAmplitudeLevel { get; set; }

		public virtual bool OnCreate()
		{
			return true;
		}
	}
}
