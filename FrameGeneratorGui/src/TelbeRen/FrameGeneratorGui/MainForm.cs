/*
 * Main window that loads a frame generator library for a chosen standard and lets the user edit
 * its output levels and waveform settings. The constructor picks the standard from the command
 * line or a dialog, then loads the library; if that fails, it disables the generator panel and
 * stops there. Channel and LS-generator choices select which levels object m_Levels points to. The
 * slider, check boxes and align button change m_Levels, and then UpdateLevelControls redraws from
 * it. De-emphasis, pre-shoot and forced amplitude go from the numeric controls into m_Parameters
 * and then onto the generator.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.ExceptionHandling;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TelbeRen.FrameGeneratorGui
{
	public partial class MainForm : Form, IApplicationControl
	{
		/// <summary>
		/// Picks which of the four level values the slider edits; the target box lists these in
		/// declaration order.
		/// </summary>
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
			/// <summary>
			/// Keyed by the channel objects from m_FrameGenerator.Channels, the same objects put
			/// into ChannelComboBox, so a selected item looks up its entry directly.
			/// </summary>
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

		/// <summary>
		/// Stays null when loading fails; the constructor then returns early, so both level
		/// dictionaries stay null too.
		/// </summary>
		private FrameGenerator m_FrameGenerator;

		/// <summary>
		/// A struct held in a field, so assignments such as m_Parameters.DeEmphasis change this
		/// stored value, not a copy.
		/// </summary>
		private Parameters m_Parameters;

		private LevelSliderTargetE m_SliderTarget;

		/// <summary>
		/// What the level controls show and set: the selected channel's levels, or those of all
		/// channels together.
		/// </summary>
		private GuiOutputLevels m_Levels;

		/// <summary>
		/// The standard comes from its command-line switch, or else the user picks it. Two
		/// switches throw, which reaches the error dialog through Program.
		/// </summary>
		public MainForm(string[] args)
		{
			// Must run first, since the rest of the constructor fills controls it creates.
			InitializeComponent();
			// The selection dialog opens only when the switches yield null.
			KnownStandard standard = KnownStandards.GetFromCommandLineSwitches(args) ?? SelectStandard();
			ProgramInformation.Standard = standard.Name;
			ProgramInformation.Name = standard.Name;
			Text += " - " + standard.Name;

			try
			{
				VFComponent component = null;
				// Load reports success and fills component through ref; only then is an instance
				// created and cast.
				if (new VFComponentLoader().Load(standard.DllFileName, ref component))
					m_FrameGenerator = (FrameGenerator)component.CreateInstance();
			}
			catch (FileNotFoundException)
			{
				// The library is not there: no generator, which the message below tells.
			}
			// Covers both a false return from Load and a missing file.
			if (m_FrameGenerator == null)
			{
				UserInteraction.ShowMessage("Could not load the frame generator library " + standard.DllFileName + ".", ProgramInformation.Name, UserInteraction.OptionsE.OK, UserInteraction.IconE.Error);
				GeneratorPanel.Enabled = false;
				return;
			}

			m_Parameters.Levels = m_FrameGenerator.Channels.ToDictionary(_channel => _channel, _channel => new GuiOutputLevels(_channel.OutputLevels));
			m_Parameters.LsGenLevels = m_FrameGenerator.Channels.ToDictionary(_channel => _channel, _channel => new GuiOutputLevels(_channel.LsGenOutputLevels));
			ChannelComboBox.Items.AddRange(m_FrameGenerator.Channels.ToArray());
			// This string is the last entry; Levels_SelectionChanged's as-cast gives null for it,
			// which selects the combined levels.
			ChannelComboBox.Items.Add("All channels");
			ChannelComboBox.SelectedIndex = 0;
			// The items are boxed enum values, so the target handler can cast SelectedItem
			// straight back.
			TargetComboBox.Items.AddRange(Enum.GetValues(typeof(LevelSliderTargetE)).Cast<object>().ToArray());
			TargetComboBox.SelectedItem = LevelSliderTargetE.High;
		}

		private static KnownStandard SelectStandard()
		{
			using (Form form = new Form { Text = "Select Standard", ClientSize = new Size(320, 72), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen })
			{
				ComboBox namesComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 304 };
				namesComboBox.Items.AddRange(KnownStandards.Names.ToArray());
				namesComboBox.SelectedIndex = 0;
				Button okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Location = new Point(232, 40) };
				form.Controls.Add(namesComboBox);
				form.Controls.Add(okButton);
				form.AcceptButton = okButton;
				// The dialog result is not checked: closing the window still returns whatever name
				// is selected.
				form.ShowDialog();
				return KnownStandards.GetFromName((string)namesComboBox.SelectedItem);
			}
		}

		public ApplicationInfo GetApplicationInfo()
		{
			return new ApplicationInfo { Copyright = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(typeof(MainForm).Assembly, typeof(AssemblyCopyrightAttribute))).Copyright };
		}

		/// <summary>
		/// Maps m_SliderTarget to one property of m_Levels; Offset is the default branch for both
		/// get and set.
		/// </summary>
		private double SliderTargetValue
		{
			get
			{
				switch (m_SliderTarget)
				{
					case LevelSliderTargetE.Low: return m_Levels.SingleEndedLowLevel;
					case LevelSliderTargetE.High: return m_Levels.SingleEndedHighLevel;
					case LevelSliderTargetE.DiffAmpl: return m_Levels.DifferentialAmplitude;
					default: return m_Levels.Offset;
				}
			}
			set
			{
				switch (m_SliderTarget)
				{
					case LevelSliderTargetE.Low: m_Levels.SingleEndedLowLevel = value; break;
					case LevelSliderTargetE.High: m_Levels.SingleEndedHighLevel = value; break;
					case LevelSliderTargetE.DiffAmpl: m_Levels.DifferentialAmplitude = value; break;
					default: m_Levels.Offset = value; break;
				}
			}
		}

		/// <summary>
		/// A null from the levels is shown as a mixed box.
		/// </summary>
		private static CheckState ToCheckState(bool? value)
		{
			if (value == null)
				return CheckState.Indeterminate;
			return value.Value ? CheckState.Checked : CheckState.Unchecked;
		}

		/// <summary>
		/// Redraws every level control from m_Levels; Align is enabled only when m_Levels covers
		/// several channels.
		/// </summary>
		private void UpdateLevelControls()
		{
			LevelTrackBar.FloatValue = SliderTargetValue;
			// Each value gets three decimals, e.g. 0.4 shows as "0.400 V".
			LevelsLabel.Text = string.Format("High {0:0.000} V   Low {1:0.000} V   Amplitude {2:0.000} V   Offset {3:0.000} V", m_Levels.SingleEndedHighLevel, m_Levels.SingleEndedLowLevel, m_Levels.DifferentialAmplitude, m_Levels.Offset);
			TerminatedCheckBox.CheckState = ToCheckState(m_Levels.Terminated);
			TerminationVoltageCheckBox.CheckState = ToCheckState(m_Levels.HasTerminationVoltage);
			AlignButton.Enabled = m_Levels.IsCollection;
		}

		private void Levels_SelectionChanged(object sender, EventArgs e)
		{
			// The LS generator levels are a set of their own.
			Dictionary<FrameGeneratorChannel, GuiOutputLevels> levels = LsGenCheckBox.Checked ? m_Parameters.LsGenLevels : m_Parameters.Levels;
			FrameGeneratorChannel channel = ChannelComboBox.SelectedItem as FrameGeneratorChannel;
			// For "All channels", a new combined object is built from each channel's OutputLevels
			// in the chosen set, and it is built again on every selection change.
			m_Levels = channel != null ? levels[channel] : new GuiOutputLevels(levels.Values.Select(_levels => _levels.OutputLevels));
			UpdateLevelControls();
		}

		private void TargetComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Unboxes the enum value that the constructor put into the box.
			m_SliderTarget = (LevelSliderTargetE)TargetComboBox.SelectedItem;
			// The amplitude spans 0..2 V, the levels and the offset -1..1 V.
			LevelTrackBar.BottomLeftFloatValue = m_SliderTarget == LevelSliderTargetE.DiffAmpl ? 0.0 : -1.0;
			LevelTrackBar.TopRightFloatValue = m_SliderTarget == LevelSliderTargetE.DiffAmpl ? 2.0 : 1.0;
			UpdateLevelControls();
		}

		private void LevelTrackBar_Scroll(object sender, EventArgs e)
		{
			// Writes the slider value into the target level first, and then redraws.
			SliderTargetValue = LevelTrackBar.FloatValue;
			UpdateLevelControls();
		}

		private void AlignButton_Click(object sender, EventArgs e)
		{
			// Only reachable with a collection, since UpdateLevelControls disables the button
			// otherwise.
			m_Levels.AlignContainedLevels();
			UpdateLevelControls();
		}

		// The boxes do not check themselves (AutoCheck is off), so a click writes a plain bool,
		// never null: a mixed box becomes checked.
		private void TerminatedCheckBox_Click(object sender, EventArgs e)
		{
			// E.g. a checked box gives false; an unchecked or mixed box gives true.
			m_Levels.Terminated = TerminatedCheckBox.CheckState != CheckState.Checked;
			UpdateLevelControls();
		}

		private void TerminationVoltageCheckBox_Click(object sender, EventArgs e)
		{
			m_Levels.HasTerminationVoltage = TerminationVoltageCheckBox.CheckState != CheckState.Checked;
			UpdateLevelControls();
		}

		private void GeneratorValues_Changed(object sender, EventArgs e)
		{
			// NumericUpDown values are decimal and are cast to double.
			m_Parameters.DeEmphasis = (double)DeEmphasisNumericUpDown.Value;
			m_Parameters.PreShoot = (double)PreShootNumericUpDown.Value;
			m_Parameters.ForceAmplitudeEnabled = ForceAmplitudeCheckBox.Checked;
			m_Parameters.ForceAmplitudeLevel = (double)ForceAmplitudeNumericUpDown.Value;
			// The level box can only be edited while forced amplitude is on.
			ForceAmplitudeNumericUpDown.Enabled = m_Parameters.ForceAmplitudeEnabled;

			// All four settings are pushed to the generator whenever any one of them changes.
			m_FrameGenerator.DeEmphasis = m_Parameters.DeEmphasis;
			m_FrameGenerator.PreShoot = m_Parameters.PreShoot;
			m_FrameGenerator.ForceAmplitudeEnabled = m_Parameters.ForceAmplitudeEnabled;
			m_FrameGenerator.ForceAmplitudeLevel = m_Parameters.ForceAmplitudeLevel;
		}

		private void InfoButton_Click(object sender, EventArgs e)
		{
			// Opened modal over this form and disposed once it closes.
			using (InfoForm infoForm = new InfoForm(this))
				infoForm.ShowDialog(this);
		}
	}
}
