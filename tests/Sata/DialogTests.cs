/*
 * Drives the SATA product's configuration panel and dialogs as a user would, and checks what
 * reaches the station and the product. Screens finds controls by name anywhere below a root and
 * raises their protected event methods by reflection. It answers a modal dialog from a timer that
 * fires while the opener's call is blocked in the dialog. Each test holds a SataSetup in a using
 * block, so it is disposed even when an assertion fails. Product values are checked before
 * OkButton, to show edits wait for it, and again after.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;

namespace TelbeRen.Tests.Sata
{
	/// <summary>
	/// What a user does on a screen: pick, type, leave a field, click; and a modal dialog answered
	/// while its opener waits.
	/// </summary>
	static class Screens
	{
		public static T Find<T>(Control root, string name) where T : Control
		{
			// Searches every descendant because of the true argument, and takes the first match.
			// First throws InvalidOperationException when no control has the name, so a renamed
			// control fails the test here rather than later on a null.
			return (T)root.Controls.Find(name, true).First();
		}

		public static string[] Items(ComboBox comboBox)
		{
			// Items become their ToString texts, so combo boxes holding enums or other objects can
			// be compared with plain string arrays.
			return comboBox.Items.Cast<object>().Select(item => item.ToString()).ToArray();
		}

		/// <summary>
		/// Raises what the user's action raises, such as OnClick or OnSelectionChangeCommitted.
		/// </summary>
		public static void Raise(Control control, string method, EventArgs e)
		{
			// The method is matched by name and by the exact runtime type of e, so a
			// CancelEventArgs selects OnValidating(CancelEventArgs). NonPublic is needed because
			// the On methods are protected. If nothing matches, GetMethod returns null and the
			// call throws NullReferenceException. An exception inside the invoked method arrives
			// wrapped in TargetInvocationException.
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		public static void Click(Control root, string button)
		{
			// Calling OnClick directly runs the Click handlers without a shown window or mouse
			// input.
			Raise(Find<Button>(root, button), "OnClick", EventArgs.Empty);
		}

		/// <summary>
		/// Types into a numeric field and leaves it.
		/// </summary>
		public static decimal Type(NumericUpDown field, string text)
		{
			field.Text = text;
			// Setting Text alone only changes the edit text. ValidateEditText parses it into Value
			// as leaving the field would. In the channel test, typing 3 into a loss field reads
			// back 0, and typing x into the frequency field reads back its previous 3.
			typeof(UpDownBase).GetMethod("ValidateEditText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(field, null);
			return field.Value;
		}

		/// <summary>
		/// Runs open, which shows a modal T, and acts on the dialog once it is shown; act must close
		/// it. A failure inside act closes the dialog and is thrown here.
		/// </summary>
		public static void OnDialog<T>(Action open, Action<T> act) where T : Form
		{
			// Keeps the exception from act until open has returned, so that it is thrown on the
			// test's own call stack rather than from inside the tick handler.
			Exception failure = null;
			// This is a Windows Forms timer, so Tick runs on this thread, inside the message loop
			// that the modal dialog opened by open keeps pumping. If open shows no T, act never
			// runs and nothing is thrown here.
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += (sender, e) =>
				{
					// Forms that are not yet shown are skipped; the tick just returns and the
					// timer tries again 50 ms later.
					T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible);
					if (dialog == null)
						return;
					// Stopped before act, so a tick raised while act itself pumps messages cannot
					// run act a second time on the same dialog.
					timer.Stop();
					try
					{
						act(dialog);
					}
					catch (Exception exception)
					{
						failure = exception;
						// Closing ends the modal loop so that open can return; without it the test
						// would wait on an unanswered dialog.
						dialog.Close();
					}
				};
				timer.Start();
				open();
			}
			// The dialog type's name goes into the message, and the original exception is kept as
			// InnerException.
			if (failure != null)
				throw new Exception("On " + typeof(T).Name + ": " + failure.Message, failure);
		}
	}

	public class DialogTests
	{
		[Fact]
		public void Panel_OffersWhatTheProductTakesAndAChoiceRebuildsTheStationAndItsPicture()
		{
			using (SataSetup setup = new SataSetup(ProductGroupE.K1))
			{
				// The panel is built straight from the station after OnCreate, not through BringUp
				// as in the other tests.
				Assert.True(setup.Station.OnCreate());
				setup.Station.CreateConfigPanel();
				IConfigurationPanel panel = setup.Station.ConfigurationPanel;
				panel.UpdatePanel();
				ComboBox generators = Screens.Find<ComboBox>(panel, "DataGeneratorComboBox");
				Assert.Equal(new[] { "M8020A", "M8040A" }, Screens.Items(generators));
				Assert.Equal(new[] { "M8020A", "M8040A" }, Screens.Items(Screens.Find<ComboBox>(panel, "ErrorDetectorComboBox")));
				Assert.Equal(new[] { "Manual" }, Screens.Items(Screens.Find<ComboBox>(panel, "PowerSwitchComboBox")));
				Assert.Equal("Automated", Screens.Find<ComboBox>(panel, "BistControlComboBox").Text);
				PictureBox picture = Screens.Find<PictureBox>(panel, "DataGeneratorPictureBox");
				// The bottom edge is taken before the choice so that the resized box can be
				// checked against it.
				int bottom = picture.Bottom;

				generators.SelectedItem = "M8040A";
				// Setting SelectedItem in code does not raise SelectionChangeCommitted, which
				// fires only on a user's choice, so it is raised here by hand. The station's
				// generator, its detector and its first instrument in use must all follow the
				// choice.
				Screens.Raise(generators, "OnSelectionChangeCommitted", EventArgs.Empty);
				Assert.Equal(DataGeneratorE.M8040A, setup.Station.DataGeneratorType);
				Assert.Equal(ErrorDetectorE.M8040A, setup.Station.ErrorDetectorType);
				Assert.IsType<M8040A>(setup.Station.InstrumentManager.InstrumentsInUse.First());
				// M8040A.png is 400 x 240; the box keeps its width and its bottom edge.
				Assert.Equal(240, picture.Image.Height);
				// With the width kept, the height follows the image's 240 / 400 = 0.6: a box 300
				// wide becomes 180 high. The last argument compares to 0 decimal places.
				Assert.Equal(Math.Round(picture.Width * 0.6), picture.Height, 0);
				Assert.Equal(bottom, picture.Bottom);
			}
		}

		[Fact]
		public void ConfigureDialog_GivesItsTypeToTheParametersAndOkWritesTheDut()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				using (ConfigureDialog dialog = new ConfigureDialog(setup.Product))
				{
					Assert.Equal("Device", Screens.Find<ComboBox>(dialog, "SataTypeComboBox").Text);
					Screens.Find<ComboBox>(dialog, "SataTypeComboBox").Text = "Host";
					Screens.Find<ComboBox>(dialog, "GenerationComboBox").Text = "Gen2";
					bool triggerOffered = false;
					// The Parameters dialog is opened while the type box reads Host but nothing is
					// saved yet. The enabled BIST trigger box shows that the dialog follows the
					// unsaved choice.
					Screens.OnDialog<ParametersDialog>(() => Screens.Click(dialog, "ParametersButton"), parameters =>
					{
						triggerOffered = Screens.Find<CheckBox>(parameters, "UseBistTriggerCheckBox").Enabled;
						parameters.Close();
					});
					Assert.True(triggerOffered);
					// The product still holds Device after the Parameters dialog closes;
					// ConfigureDialog writes its edits on OK, not before.
					Assert.Equal(UutTypeE.Device, setup.Product.UutType);

					Screens.Click(dialog, "OkButton");
					Assert.Equal(DialogResult.OK, dialog.DialogResult);
					Assert.Equal(UutTypeE.Host, setup.Product.UutType);
					Assert.Equal(GenerationE.Gen2, setup.Product.Generation);
				}
			}
		}

		[Fact]
		public void ParametersDialog_OkWritesTheParametersRefusingWhatIsOutOfRangeAndSetToDefaultResets()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				SataProduct product = setup.Product;
				using (ConfigureDialog configure = new ConfigureDialog(product))
				using (ParametersDialog dialog = new ParametersDialog(configure, product))
				{
					// These edits change only the dialog's controls; none of them is checked on
					// the product until OkButton.
					Screens.Find<CheckBox>(dialog, "DutSscCheckBox").Checked = true;
					Screens.Find<NumericUpDown>(dialog, "PowerCycleSettlingTimeNumericUpDown").Value = 2500;
					Screens.Find<ComboBox>(dialog, "BistActivationSequenceComboBox").SelectedItem = "Custom";
					// Choosing Custom enables the group that holds the sequence folder typed next.
					Assert.True(Screens.Find<GroupBox>(dialog, "CustomSequenceGroupBox").Enabled);
					Screens.Find<TextBox>(dialog, "CustomSequenceFolderTextBox").Text = "/sequences";
					Screens.Find<CheckBox>(dialog, "UseDeEmphasisCheckBox").Checked = true;
					ComboBox deEmphasis = Screens.Find<ComboBox>(dialog, "DeEmphasisComboBox");
					deEmphasis.Text = "x";
					// The queued No answers the question raised by the bad entry x. The cancelled
					// CancelEventArgs shows that the field refuses to be left.
					setup.User.Answers.Enqueue(UserInteraction.ResultE.No);
					CancelEventArgs leaving = new CancelEventArgs();
					Screens.Raise(deEmphasis, "OnValidating", leaving);
					Assert.True(leaving.Cancel);
					// Above 0 dB is out of range; the user takes the sign turned round.
					deEmphasis.Text = "3";
					setup.User.Answers.Enqueue(UserInteraction.ResultE.Yes);
					// Yes accepts the turned-round sign, and the field shows 3 as -3 dB.
					Screens.Raise(deEmphasis, "OnValidating", new CancelEventArgs());
					Assert.Equal("-3 dB", deEmphasis.Text);

					Screens.Click(dialog, "OkButton");
					Assert.Equal(DialogResult.OK, dialog.DialogResult);
					Assert.True(product.DutSscEnabled.Value);
					// The 2500 set in the field arrives as 2.5 on the product.
					Assert.Equal(2.5, product.PowerCycleSettlingTime.Value);
					Assert.Equal(BistActivationSequenceE.Custom, product.BistActivationSequence.Value);
					Assert.Equal("/sequences", product.CustomBistActivationSequenceFolder.Value);
					Assert.True(product.UseDeEmphasis.Value);
					Assert.Equal(-3, product.DeEmphasis.Value);
					Assert.Equal(new[] { "-3 dB" }, product.DeEmphasisManager.GetExistingValues());

					// Set to default writes the defaults straight to the product and also clears
					// the dialog's de-emphasis check box.
					Screens.Click(dialog, "SetToDefaultbutton");
					Assert.False(product.DutSscEnabled.Value);
					Assert.Equal(10, product.PowerCycleSettlingTime.Value);
					Assert.Equal(BistActivationSequenceE.Automatic, product.BistActivationSequence.Value);
					Assert.False(Screens.Find<CheckBox>(dialog, "UseDeEmphasisCheckBox").Checked);
				}
			}
		}

		/// <summary>
		/// ToRootedTf4FilePath is written for Windows paths; here Path has Unix rules, so the paths
		/// typed are Unix-rooted ones (a relative or "c:\" path is not rooted here, and each pass
		/// of the product's normalising change handler roots it again, without end).
		/// </summary>
		[Fact]
		public void InfiniiSimSettings_ReachTheProductOnOkAsRootedTf4Paths()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				using (ConfigureDialog configure = new ConfigureDialog(setup.Product))
				using (ParametersDialog dialog = new ParametersDialog(configure, setup.Product))
				{
					Screens.OnDialog<InfiniiSimCalSettingsForm>(() => Screens.Click(dialog, "RxInfiniiSimSettingsButton"), form =>
					{
						Screens.Find<CheckBox>(form, "EmbedCustomChannelCheckBox").Checked = true;
						TextBox file = Screens.Find<TextBox>(form, "CustomChannelPlusCicTransferFunctionFileTextBox");
						// The product ends up holding this path as /filters/channelandcic.tf4: the
						// colons are gone and the extension is replaced.
						file.Text = "/filters/channel:and:cic.txt";
						Screens.Raise(file, "OnValidating", new CancelEventArgs());
						Screens.Click(form, "OkButton");
					});
					// OK on the settings form leaves the product unchanged; the values reach it
					// only on ParametersDialog's OK.
					Assert.False(setup.Product.EmbedCustomChannel.Value);

					Screens.Click(dialog, "OkButton");
					Assert.True(setup.Product.EmbedCustomChannel.Value);
					Assert.Equal("/filters/channelandcic.tf4", setup.Product.CustomChannelPlusCicTransferFunctionFile.Value);
				}
			}
		}

		[Fact]
		public void CustomChannels_ApplyHandsTheEditedChannelsToTheTestsAndTheFieldsRefuseWhatTheFactoryWould()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				SataProduct product = setup.Product;
				using (ConfigureDialog configure = new ConfigureDialog(product))
				using (ParametersDialog dialog = new ParametersDialog(configure, product))
				{
					// OK later writes this check as SataEmulateIsi.
					Screens.Find<CheckBox>(dialog, "useInternalISIcheckBox").Checked = true;
					string[] tabs = null;
					decimal[] typed = null;
					Screens.OnDialog<SATACustomChannelDialog>(() => Screens.Click(dialog, "CustomizeChannelButton"), channels =>
					{
						// Results are copied out of act and asserted after the dialog has closed.
						tabs = Screens.Find<TabControl>(channels, "ChannelTabs").TabPages.Cast<TabPage>().Select(tab => tab.Text).ToArray();
						TabPage gen2 = Screens.Find<TabPage>(channels, "Gen2Tab");
						NumericUpDown loss = Screens.Find<NumericUpDown>(gen2, "ILossNumUpDown");
						typed = new[] { Screens.Type(loss, "3"), Screens.Type(Screens.Find<NumericUpDown>(gen2, "FrequencyNumUpDown"), "x") };
						// -8.5 set directly becomes the Gen 2 loss, asserted at index 1.
						loss.Value = -8.5m;
						// The Gen 3 tab's Calibrated button makes user channel 2 equal to
						// calibrated channel 2.
						Screens.Click(Screens.Find<TabPage>(channels, "Gen3Tab"), "CalibratedButton");
						// Apply writes SataUserChannels at once, while SataCustomChannels keeps -6
						// dB until the parameters dialog's OK.
						Screens.Click(channels, "ApplyButton");
					});
					Assert.Equal(new[] { "Gen 1", "Gen 2", "Gen 3" }, tabs);
					Assert.Equal(new[] { 0m, 3m }, typed);
					Assert.Equal("3 GHz: -8.5 dB", product.SataUserChannels[1].ToString());
					Assert.Equal(product.SataCalibratedChannels[2], product.SataUserChannels[2]);
					Assert.Equal("3 GHz: -6 dB", product.SataCustomChannels[1].ToString());

					Screens.Click(dialog, "OkButton");
					Assert.True(product.SataEmulateIsi.Value);
					Assert.Equal("3 GHz: -8.5 dB", product.SataCustomChannels[1].ToString());
				}
			}
		}
	}
}
