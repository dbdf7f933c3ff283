/*
 * Drives the main window and its Info dialog through their controls. Controls are found by name,
 * protected event handlers are invoked by reflection, and results are read back from labels, check
 * states or the form's private generator. Each test builds its own MainForm from command-line
 * arguments and disposes it at the end. Tests that expect messages register a recording user
 * interaction before the form is built, because the framework's user interaction is a single
 * registered service shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TelbeRen.FrameGeneratorGui;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using Xunit;

namespace TelbeRen.Tests.Gui
{
	/// <summary>
	/// The frame generator GUI driven through its main window and Info dialog, as a user
	/// drives them: the window is built from the command line the program hands on.
	/// </summary>
	public class FrameGeneratorGuiTests
	{
		/// <summary>
		/// Records every message text and answers OK to both messages and connection dialogs, so a
		/// test can assert on what a user would have been shown without any window appearing.
		/// </summary>
		class RecordingUserInteraction : IUserInteraction
		{
			public List<string> Messages = new List<string>();

			public UserInteraction.ResultE ShowMessage(string message, string title, UserInteraction.OptionsE options, UserInteraction.IconE icon, UserInteraction.DefaultOptionE defaultOption)
			{
				Messages.Add(message);
				return UserInteraction.ResultE.OK;
			}

			public UserInteraction.ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title, string message, string helpText, bool showCancel)
			{
				return UserInteraction.ResultE.OK;
			}
		}

		/// <summary>
		/// Searches nested controls as well; Single throws unless exactly one control has the name,
		/// so a renamed or duplicated control fails the test here.
		/// </summary>
		static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Raises what a user's mouse raises: OnScroll, OnClick, OnLinkClicked.
		/// </summary>
		static void Raise(Control control, string method, EventArgs e)
		{
			// Looks up the non-public instance overload whose one parameter is exactly the
			// argument's runtime type and invokes it. The control then runs its own handlers and
			// raises its public events, as real input would; for example, a
			// LinkLabelLinkClickedEventArgs selects OnLinkClicked.
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// The slider runs over ticks 0..200; for a level that is -1..1 V.
		/// </summary>
		static void MoveSlider(Form form, int tick)
		{
			// Setting Value on a TrackBar raises ValueChanged but not Scroll, so OnScroll is
			// raised afterwards for the form to react as it does to a drag.
			TrackBar slider = Find<TrackBar>(form, "LevelTrackBar");
			slider.Value = tick;
			Raise(slider, "OnScroll", EventArgs.Empty);
		}

		static void SelectChannel(Form form, string name)
		{
			ComboBox channels = Find<ComboBox>(form, "ChannelComboBox");
			// Matches by displayed text; Single throws if the name is missing or listed twice.
			channels.SelectedItem = channels.Items.Cast<object>().Single(_item => _item.ToString() == name);
		}

		static string Levels(Form form)
		{
			return Find<Label>(form, "LevelsLabel").Text;
		}

		[Fact]
		public void TestSwitchLoadsTheTestGeneratorAndNamesTheStandard()
		{
			// The switch is matched regardless of case: "-TEST" here and "-test" in later tests
			// load the same test generator.
			using (MainForm form = new MainForm(new[] { "-TEST" }))
			{
				Assert.Equal("Frame Generator Test Environment", ProgramInformation.Standard);
				// The test generator offers four channels plus one entry that acts on all of them
				// at once.
				Assert.Equal(new[] { "Channel 1", "Channel 2", "Channel 3", "Channel 4", "All channels" }, Find<ComboBox>(form, "ChannelComboBox").Items.Cast<object>().Select(_item => _item.ToString()));
			}
		}

		[Fact]
		public void TwoStandardsAreRefused()
		{
			// The constructor itself throws, so there is no form to dispose.
			Exception exception = Assert.Throws<Exception>(() => new MainForm(new[] { "-sata", "-usb3" }));
			Assert.Equal("Only one standard can be selected at a time.", exception.Message);
		}

		[Fact]
		public void MissingLibraryGivesAMessageAndLeavesTheGeneratorControlsOff()
		{
			// Registered before the form is built, because the load failure is reported while the
			// form is being constructed.
			RecordingUserInteraction userInteraction = new RecordingUserInteraction();
			UserInteraction.Register(userInteraction);
			using (MainForm form = new MainForm(new[] { "-sata" }))
			{
				Assert.Equal("Could not load the frame generator library SataFrameGenerator.dll.", Assert.Single(userInteraction.Messages));
				// The generator controls stay disabled when no generator library could be loaded.
				Assert.False(Find<Panel>(form, "GeneratorPanel").Enabled);
			}
		}

		[Fact]
		public void HighSliderSetsOneChannelAndShowsItsAmplitudeAndOffset()
		{
			using (MainForm form = new MainForm(new[] { "-test" }))
			{
				// On the -1..1 V scale, tick 180 is -1 + 180 × 2 / 200 = 0.8 V, applied as the
				// high level of the channel selected at start.
				MoveSlider(form, 180);
				Assert.Equal("High 0.800 V   Low 0.000 V   Amplitude 1.600 V   Offset 0.400 V", Levels(form));
				// Channel 2 still shows its starting high of 0.4 V, so the slider changed only the
				// channel that was selected.
				SelectChannel(form, "Channel 2");
				Assert.StartsWith("High 0.400 V", Levels(form));
			}
		}

		[Fact]
		public void AlignGivesEveryChannelTheMean()
		{
			using (MainForm form = new MainForm(new[] { "-test" }))
			{
				MoveSlider(form, 180);
				// Align is clicked with All channels selected. Channel 1 is at 0.8 V and the other
				// three are at 0.4 V, so the mean is (0.8 + 3 × 0.4) / 4 = 0.5 V. Channel 4 is
				// read to show that every channel now has that value.
				SelectChannel(form, "All channels");
				Raise(Find<Button>(form, "AlignButton"), "OnClick", EventArgs.Empty);
				SelectChannel(form, "Channel 4");
				Assert.StartsWith("High 0.500 V", Levels(form));
			}
		}

		[Fact]
		public void MixedTerminationShowsIndeterminateAndAClickTerminatesAll()
		{
			using (MainForm form = new MainForm(new[] { "-test" }))
			{
				CheckBox terminated = Find<CheckBox>(form, "TerminatedCheckBox");
				// The first click changes termination on the selected single channel only, so the
				// four channels no longer agree.
				Raise(terminated, "OnClick", EventArgs.Empty);
				SelectChannel(form, "All channels");
				// With the channels in mixed states, the shared checkbox shows neither checked nor
				// unchecked.
				Assert.Equal(CheckState.Indeterminate, terminated.CheckState);
				// A click from the indeterminate state terminates every channel.
				Raise(terminated, "OnClick", EventArgs.Empty);
				Assert.Equal(CheckState.Checked, terminated.CheckState);
			}
		}

		[Fact]
		public void LsGeneratorLevelsAreKeptApart()
		{
			using (MainForm form = new MainForm(new[] { "-test" }))
			{
				CheckBox lsGenerator = Find<CheckBox>(form, "LsGenCheckBox");
				// While the low-speed generator is chosen, the slider moves its level (tick 20 is
				// -0.8 V). After switching back, the channel still shows its own starting high.
				lsGenerator.Checked = true;
				MoveSlider(form, 20);
				lsGenerator.Checked = false;
				Assert.StartsWith("High 0.400 V", Levels(form));
			}
		}

		[Fact]
		public void DeEmphasisPreShootAndForcedAmplitudeReachTheGenerator()
		{
			using (MainForm form = new MainForm(new[] { "-test" }))
			{
				// Setting Value or Checked raises the controls' change events, so the form
				// forwards each value to the generator without any other input.
				Find<NumericUpDown>(form, "DeEmphasisNumericUpDown").Value = -3.5m;
				Find<NumericUpDown>(form, "PreShootNumericUpDown").Value = 1.5m;
				Find<CheckBox>(form, "ForceAmplitudeCheckBox").Checked = true;
				Find<NumericUpDown>(form, "ForceAmplitudeNumericUpDown").Value = 0.6m;
				// Reads the form's private generator field by reflection to see exactly what the
				// form passed on.
				FrameGenerator generator = (FrameGenerator)typeof(MainForm).GetField("m_FrameGenerator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
				// Compared as boxed objects, so the generator's values must be double and bool;
				// the decimal 0.6m arrives as the double 0.6.
				Assert.Equal(new object[] { -3.5, 1.5, true, 0.6 }, new object[] { generator.DeEmphasis, generator.PreShoot, generator.ForceAmplitudeEnabled, generator.ForceAmplitudeLevel });
			}
		}

		[Fact]
		public void InfoShowsTheStartPageWithItsTokensAndFollowsALink()
		{
			using (MainForm form = new MainForm(new[] { "-test" }))
			using (InfoForm info = new InfoForm(form))
			{
				info.Show();
				LinkLabel page = Find<LinkLabel>(info, "InfoLabel");
				Assert.Matches(@"Version 4\.12 of \d{4}-\d{2}-\d{2}\nCopyright © TelbeRen\n", page.Text);
				// The first link's span within the label text must read Usage.
				Assert.Equal("Usage", page.Text.Substring(page.Links[0].Start, page.Links[0].Length));
				// Following the link replaces the label's text with the linked page.
				Raise(page, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(page.Links[0]));
				Assert.StartsWith("Pick a channel", page.Text);
			}
		}

		[Fact]
		public void InfoWithoutAPageFileSaysSo()
		{
			// Registered so that messages raised while building the usb3 window are recorded
			// instead of shown.
			UserInteraction.Register(new RecordingUserInteraction());
			using (MainForm form = new MainForm(new[] { "-usb3" }))
			using (InfoForm info = new InfoForm(form))
			{
				info.Show();
				// When no page file exists for the selected standard, the label holds this fixed
				// notice instead of a page.
				Assert.Equal("Information file corrupted or missing", Find<LinkLabel>(info, "InfoLabel").Text);
			}
		}
	}
}
