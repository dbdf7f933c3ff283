using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.ExceptionHandling;
using TelbeRen.ValiFrame.Base.Files;
using TelbeRen.ValiFrame.Base.Files.SettingsFile;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Instruments.Base;
using TelbeRen.ValiFrame.Instruments.FrameGenerator;
using TelbeRen.ValiFrame.UserInterface;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TelbeRen.FrameGeneratorGui
{
	public partial class MainForm : Form
	{
		private enum LevelSliderTargetE
		{
			Low,
			High,
			DiffAmpl,
			Offset
		}

		/// <summary>
		/// Settings for one generator state: output levels per channel plus de-emphasis, pre-shoot
		/// and forced amplitude, which are single values for all channels.
		/// </summary>
		private struct Parameters
		{
			public Dictionary<FrameGeneratorChannel, GuiOutputLevels> Levels;

			/// <summary>
			/// Kept apart from Levels so the two level sets stay separate per channel.
			/// </summary>
			public Dictionary<FrameGeneratorChannel, GuiOutputLevels> LsGenLevels;

			public double DeEmphasis;

			public double PreShoot;

			/// <summary>
			/// ForceAmplitudeLevel is read together with this flag.
			/// </summary>
			public bool ForceAmplitudeEnabled;

			public double ForceAmplitudeLevel;
		}
	}
}
