/*
 * Runs the legacy BIST activation library end to end on the simulated setup. A sequence read from
 * the simulated pattern generator is imported under a typed name, stored as files under the
 * library root, listed, and removed from the manage dialog. The remaining setting is then chosen
 * in the parameters dialog. Modal dialogs are driven by a helper that clicks the opening button
 * and then runs a callback on the form that opens.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;

namespace TelbeRen.Tests.Sata
{
	public class BistLibraryTests
	{
		/// <summary>
		/// The J-BERT's pattern paths are Unix ones: the manager splits them with this platform's
		/// Path, which does not take "C:\..." apart.
		/// </summary>
		[Fact]
		public void LegacySequences_AreImportedFromTheJBertListedRemovedAndChosenInTheParameters()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				SataProduct product = setup.Product;
				// Legacy is selected before the dialogs are built, and the legacy group's enabled
				// state is checked right after they open.
				product.BistActivationSequence.Value = BistActivationSequenceE.Legacy;
				VFAgN4903 jBert = setup.Station.InstrumentManager.DefinedInstruments.OfType<VFAgN4903>().Single();
				// Only train.ptrn has content in the generator. In the saved sequence it is
				// referred to under the default pattern folder with a VF_ prefix.
				jBert.Sequence = "Block 1: Pattern=/patterns/train.ptrn, Loop; Block 2: Pattern=/patterns/data.ptrn";
				jBert.Patterns["/patterns/train.ptrn"] = "train bits";
				// Read before the dialogs open, so the saved files can be found and the whole
				// library deleted at the end.
				string root = new JBertBistActivationManager(product, jBert).SataBistSettingsRoot;
				using (ConfigureDialog configure = new ConfigureDialog(product))
				using (ParametersDialog dialog = new ParametersDialog(configure, product))
				{
					Assert.True(Screens.Find<GroupBox>(dialog, "LegacySequenceGroupBox").Enabled);
					string typed = null;
					bool removable = false;
					string[] listed = null;
					Screens.OnDialog<ConfigureBistTrainingForm>(() => Screens.Click(dialog, "ManageLegacySequencesButton"), form =>
					{
						ComboBox name = Screens.Find<ComboBox>(form, "SettingNameComboBox");
						name.Text = "Host/Gen2";
						// The slash is removed from the typed text, so the setting is saved as
						// HostGen2.
						typed = name.Text;
						// Index 1 is the 3 Gbit/s rate, as the import message and the DataRate3G
						// folder show.
						Screens.Find<ComboBox>(form, "DataRateComboBox").SelectedIndex = 1;
						Screens.Click(form, "ImportSettingButton");
						name.Text = "Old";
						// A sequence of built-in patterns only saves no pattern file.
						jBert.Sequence = "Block 1: Pattern=PRBS2^7-1, Loop";
						Screens.Click(form, "ImportSettingButton");
						// The button is enabled, and the click removes Old, the setting just
						// imported, so only HostGen2 remains listed.
						removable = Screens.Find<Button>(form, "RemoveSettingButton").Enabled;
						Screens.Click(form, "RemoveSettingButton");
						listed = Screens.Items(name);
						Screens.Click(form, "CloseButton");
					});
					Assert.Equal("HostGen2", typed);
					Assert.Contains("Successfully imported data for \"Old\" with data rate 3.0 GBit/s.", setup.User.Messages);
					Assert.True(removable);
					Assert.Equal(new[] { "HostGen2" }, listed);
					// Each setting keeps one folder per data rate for its pattern files and
					// sequence; flags.txt sits one level up, in the setting's own folder.
					string rate = Path.Combine(root, "HostGen2", "DataRate3G");
					Assert.Equal("train bits", File.ReadAllText(Path.Combine(rate, "train.ptrn")));
					string sequence = File.ReadAllText(Path.Combine(rate, "BistLActivation.seq"));
					Assert.StartsWith("Block 1: Pattern=[DefaultPatternFolder]VF_train.ptrn, Loop;\n Block 2: Pattern=", sequence);
					Assert.EndsWith("[Pattern]", sequence);
					Assert.Equal("SingleChannel = False", File.ReadAllText(Path.Combine(root, "HostGen2", "flags.txt")));

					ComboBox legacy = Screens.Find<ComboBox>(dialog, "LegacySequenceComboBox");
					// The parameters dialog lists the library's remaining settings, and choosing
					// one there writes it to the product on OK.
					Assert.Equal(new[] { "HostGen2" }, Screens.Items(legacy));
					legacy.SelectedIndex = 0;
					Screens.Click(dialog, "OkButton");
					Assert.Equal("HostGen2", product.JBertBistActivationSetting.Value);
				}
				// The library's folder is fixed when the manager is first used, maybe under an
				// earlier test's data root.
				Directory.Delete(Path.GetFullPath(Path.Combine(root, "..", "..", "..")), true);
			}
		}
	}
}
