/*
 * Loads a SataProduct's settings into a modal form, lets the user edit them, and writes most of
 * them back when OK is clicked. The constructor fills the fixed lists and creates the helper
 * dialogs, then UpdateDialog copies product values into the controls; Set to Default resets
 * product values and calls UpdateDialog again to redisplay them. OkButton_Click copies control
 * states back, then ApplySataCustomChannel copies the user channels into the custom channels
 * before the dialog closes. Event handlers keep the enabled state of dependent controls in step
 * with the boxes that govern them, using the same rules UpdateDialog applies on load.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.Stations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Instruments;
using System.IO;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// Reads and writes the product through its setting objects' Value properties, so the product
    /// stays the single store and the controls only mirror it.
    /// </summary>
    public class ParametersDialog : Form
    {
        /// <summary>
        /// Consulted only for its ProductType, which decides whether the BIST trigger box can be
        /// used.
        /// </summary>
        ConfigureDialog m_ConfigureDialog;
        SataProduct m_Product;
        FolderBrowserDialog m_CustomBistSequenceFolderBrowser;
        InfiniiSimCalSettingsForm m_InfiniiSimCalSettingsForm;
        /// <summary>
        /// Provides the folder that holds the legacy settings, one subfolder per setting, and is
        /// handed to the form that manages them.
        /// </summary>
        JBertBistActivationManager m_LegacySequenceManager;
        /// <summary>
        /// Together with m_UserChannels, assigned in UpdateDialog rather than here, so Set to
        /// Default also picks them up again.
        /// </summary>
        M8000IsiChannel[] m_CalibratedChannels;
        M8000IsiChannel[] m_UserChannels;
        /// <summary>
        /// The product's own flag object, held so ApplySataCustomChannel can write the box state
        /// into it on OK.
        /// </summary>
        VFBoolean m_EmulateIsi;

        #region Constructor

        /// <summary>
        /// Controls must exist before anything touches them, hence InitializeComponent first.
        /// Construction throws from First if the station defines no VFAgN4903 instrument.
        /// </summary>
        public ParametersDialog(ConfigureDialog configureDialog, SataProduct product)
        {
            InitializeComponent();

            m_ConfigureDialog = configureDialog;
            m_Product = product;

            // Channels are numbered from 1: a switch with 4 channels offers 1 to 4.
            UsePowerSwitchAutoCheckBox.Enabled = Product.Station.PowerSwitchAvailable;
            if (UsePowerSwitchAutoCheckBox.Enabled)
            {
                int numChannels = Product.Station.PowerSwitch.GetNumberOfChannels();

                for (int channelNumber = 1; channelNumber <= numChannels; channelNumber++)
                    PowerSwitchChannelComboBox.Items.Add(channelNumber);
            }

            // Every sequence is offered; a stored one that is not in the list cannot be read back.
            if (Station.UseAutomatedBistTraining)
            {
                // The items are the enum names, so the selected text can be parsed back with
                // ParseEnum on OK and in the handlers.
                BistActivationSequenceComboBox.Items.Add(BistActivationSequenceE.Automatic.ToString());
                BistActivationSequenceComboBox.Items.Add(BistActivationSequenceE.Custom.ToString());
                BistActivationSequenceComboBox.Items.Add(BistActivationSequenceE.Legacy.ToString());
            }
            else
            {
                // With automated training off the list stays empty and the box disabled;
                // UpdateDialog applies the same flag again.
                BistActivationSequenceComboBox.Enabled = false;
            }

            // Created once and reused, so each browse starts from the current text rather than
            // from a fresh dialog.
            m_CustomBistSequenceFolderBrowser = new FolderBrowserDialog();
            m_CustomBistSequenceFolderBrowser.Description = "Select Custom BIST Activation Sequence Directory";

            // Created once and kept, so its settings persist across openings; they reach the
            // product only on OK.
            m_InfiniiSimCalSettingsForm = new InfiniiSimCalSettingsForm(Product);

            // The legacy settings are read from the station's N4903B J-BERT.
            m_LegacySequenceManager = new JBertBistActivationManager(Product, Station.InstrumentManager.DefinedInstruments.OfType<VFAgN4903>().First());

            // Runs last because it reads m_LegacySequenceManager and writes into
            // m_InfiniiSimCalSettingsForm, both created just above.
            UpdateDialog();
        }

        #endregion

        #region Properties

        public SataProduct Product { get { return m_Product; } }

        public VFProductInfo ProductInfo { get { return Product.ProductInfo; } }

        SataStation Station { get { return Product.Station; } }

        DeEmphasisManager DeEmphasisManager { get { return Product.DeEmphasisManager; } }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies every stored value into its control and sets the enabled states; it changes no
        /// product setting itself. Setting Checked or Text here can raise the control's change
        /// handlers, which is why some dependent states are also set directly below.
        /// </summary>
        private void UpdateDialog()
        {
            DutSscCheckBox.Checked = Product.DutSscEnabled.Value;
            ProtocolLoopbackEnabledCheckBox.Checked = Product.ProtocolLayerLoopbackEnabled.Value;
            IgnoreVoltageLimitsCheckBox.Checked = Product.IgnoreVoltageLimits.Value;

            UseSwitchCheckBox.Checked = Product.UseSwitch.Value;
            // OK saves Checked whatever the Enabled state, so a disabled box is cleared here to
            // make a user-controlled BIST save false.
            UseSwitchCheckBox.Enabled = Station.BistControl != RxTestBistControlE.Manual;
            if (!UseSwitchCheckBox.Enabled)
                UseSwitchCheckBox.Checked = false;

            UseBistTriggerCheckBox.Checked = Product.UseBistTrigger.Value;
            // The BIST trigger applies only to a host; for any other type it is cleared, so false
            // is saved.
            UseBistTriggerCheckBox.Enabled = m_ConfigureDialog.ProductType == UutTypeE.Host;
            if (!UseBistTriggerCheckBox.Enabled)
                UseBistTriggerCheckBox.Checked = false;

            // On a drop-down-list box, setting Text selects the item with that name; the group
            // enabling below then reads the text back.
            BistActivationSequenceComboBox.Text = Product.BistActivationSequence.Value.ToString();
            BistActivationSequenceComboBox.Enabled = Station.UseAutomatedBistTraining;
            // Both groups are cleared first so that at most one of them, the one for the parsed
            // sequence, ends up enabled.
            CustomSequenceGroupBox.Enabled = false;
            LegacySequenceGroupBox.Enabled = false;
            if (Station.UseAutomatedBistTraining)
            {
                BistActivationSequenceE bistActivationSequence = VFUtilities.ParseEnum<BistActivationSequenceE>(BistActivationSequenceComboBox.Text);
                if (bistActivationSequence == BistActivationSequenceE.Custom)
                    CustomSequenceGroupBox.Enabled = true;
                if (bistActivationSequence == BistActivationSequenceE.Legacy)
                    LegacySequenceGroupBox.Enabled = true;
            }

            CustomSequenceFolderTextBox.Text = Product.CustomBistActivationSequenceFolder.Value;
            // The list is rebuilt before the stored setting is written into the editable box, so a
            // name whose folder no longer exists still shows.
            UpdateLegacySequenceComboBox();
            LegacySequenceComboBox.Text = Product.JBertBistActivationSetting.Value;

            // The whole group follows the generator's de-emphasis support, including the checkbox
            // and the value box.
            DeEmphasisGroupBox.Enabled = Product.Bert.SupportsDeEmphasis;
            // Without generator support, de-emphasis is shown, and then saved, as off.
            UseDeEmphasisCheckBox.Checked = DeEmphasisGroupBox.Enabled && Product.UseDeEmphasis.Value;
            // Called directly because CheckedChanged does not fire when the value is unchanged.
            UpdateDeEmphasisComboBox();

            // The control accepts 0 to 20; a stored value outside that range makes this assignment
            // throw.
            LoopbackTrainingMaxRetriesNumericUpDown.Value = Product.LoopbackTrainingMaxRetries.Value;

            // The designer starts this box checked, so it is combined with Enabled to keep it off
            // when no power switch exists.
            UsePowerSwitchAutoCheckBox.Checked = Product.UsePowerSwitchAutomation.Value && UsePowerSwitchAutoCheckBox.Enabled;
            // The list holds the numbers 1 to N as items, so a stored channel of 2 selects the
            // item 2.
            PowerSwitchChannelComboBox.Text = Product.PowerSwitchChannelNumber.Value.ToString();
            // Stored in seconds, shown in milliseconds: 3.0 s becomes 3000. The control only
            // accepts 1 to 37500000, and setting Value outside that range throws.
            PowerCycleDelayNumericUpDown.Value = ((decimal)Product.PowerCycleDelay.Value) * 1000;
            // Same seconds-to-milliseconds conversion and 1 to 37500000 range as the delay above:
            // 0.5 s shows as 500.
            PowerCycleSettlingTimeNumericUpDown.Value = ((decimal)Product.PowerCycleSettlingTime.Value) * 1000;

            // Setting Checked above raises CheckedChanged only when the value changes, so the
            // enabled states are set here as well. Settling time stays enabled either way.
            PowerSwitchChannelComboBox.Enabled = UsePowerSwitchAutoCheckBox.Checked;
            PowerSwitchChannelLabel.Enabled = UsePowerSwitchAutoCheckBox.Checked;
            PowerCycleDelayNumericUpDown.Enabled = UsePowerSwitchAutoCheckBox.Checked;
            PowerCycleDelayLabel.Enabled = UsePowerSwitchAutoCheckBox.Checked;

            // The box and the Customize button both follow the stored flag; the button is set
            // directly in case CheckedChanged does not fire.
            m_EmulateIsi = m_Product.SataEmulateIsi;
            this.useInternalISIcheckBox.Checked = m_EmulateIsi.Value;
            CustomizeChannelButton.Enabled = m_EmulateIsi.Value;

            // Customize fills these arrays, and ApplySataCustomChannel later copies from
            // Product.SataUserChannels, so both must refer to the same data for the user's edits
            // to reach SataCustomChannels.
            m_UserChannels = m_Product.SataUserChannels;
            m_CalibratedChannels = m_Product.SataCalibratedChannels;

            // Any other generator type throws, so the dialog cannot be built for it.
            switch (Product.Station.DataGeneratorType)
            {
                // The channel group is usable only when output channel 0 of the generator reports
                // ISI support.
                case DataGeneratorE.M8020A:
                    // If DataGenerator is not a VFAgM8000, the 'as' cast gives null and the check
                    // throws.
                    if (CheckIsiEmulationAvailable(Station.DataGenerator as VFAgM8000))
                        ChannelGroupBox.Enabled = true;
                    else
                        ChannelGroupBox.Enabled = false;
                    break;
                // On this generator the group is disabled, but the ISI box state is still written
                // back by ApplySataCustomChannel on OK.
                case DataGeneratorE.M8040A:
                    ChannelGroupBox.Enabled = false;
                    break;
                default:
                    {
                        throw new NotSupportedException();
                    }
            }

            UseFullAutoAlignCheckBox.Checked = Product.UseFullAutoAlign.Value;
            // The value is loaded and saved on OK even when the box is disabled for other
            // detectors.
            UseFullAutoAlignCheckBox.Enabled = Station.ErrorDetectorType == ErrorDetectorE.M8020A ||
                                               Station.ErrorDetectorType == ErrorDetectorE.M8020A_M8062A;

            // The persistent form is reloaded from the product each time, so Set to Default also
            // discards edits made in it but not yet confirmed with OK.
            m_InfiniiSimCalSettingsForm.EmbedCustomChannel = Product.EmbedCustomChannel.Value;
            m_InfiniiSimCalSettingsForm.CustomChannelTransferFunctionFile = Product.CustomChannelTransferFunctionFile.Value;
            m_InfiniiSimCalSettingsForm.CustomChannelPlusCicTransferFunctionFile = Product.CustomChannelPlusCicTransferFunctionFile.Value;
            m_InfiniiSimCalSettingsForm.CicTransferFunctionFile = Product.CicTransferFunctionFile.Value;
        }

        /// <summary>
        /// Only data out channel 0 is asked.
        /// </summary>
        private bool CheckIsiEmulationAvailable(VFAgM8000 m8020a)
        {
            // The explicit cast throws InvalidCastException if channel 0 does not implement
            // IM8000IsiOutChannel.
            return ((IM8000IsiOutChannel)m8020a.GetDataOutChannel(0)).IsIsiAvailable();
        }
    

        /// <summary>
        /// Enables the value box with the checkbox. When disabled, the items and text are left as
        /// they were and are not saved, since OK saves a value only while de-emphasis is on.
        /// </summary>
        private void UpdateDeEmphasisComboBox()
        {
            DeEmphasisComboBox.Enabled = UseDeEmphasisCheckBox.Checked;
            if (DeEmphasisComboBox.Enabled)
            {
                DeEmphasisComboBox.Items.Clear();
                DeEmphasisComboBox.Items.AddRange(DeEmphasisManager.GetExistingValues().ToArray());
                // The list is rebuilt each time so a value added through Validating appears in it.
                DeEmphasisComboBox.Text = Product.DeEmphasis.ToString();
            }
        }

        /// <summary>
        /// Lists the settings in the legacy library, a folder each, and keeps the text.
        /// </summary>
        private void UpdateLegacySequenceComboBox()
        {
            // Kept before clearing and restored after, so a typed or stored name survives the
            // rebuild even when it has no folder.
            string text = LegacySequenceComboBox.Text;
            LegacySequenceComboBox.Items.Clear();
            // Without the folder the list stays empty; only folder names are listed, and files in
            // the folder are ignored.
            if (Directory.Exists(m_LegacySequenceManager.SataBistSettingsRoot))
                LegacySequenceComboBox.Items.AddRange(new DirectoryInfo(m_LegacySequenceManager.SataBistSettingsRoot).GetDirectories().Select(folder => folder.Name).ToArray());
            LegacySequenceComboBox.Text = text;
        }

        #endregion

        #region Events

        /// <summary>
        /// Also raised when UpdateDialog changes Checked, so loading a product with de-emphasis on
        /// runs the limit check as well.
        /// </summary>
        private void UseDeEmphasisCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDeEmphasisComboBox();

            // Limits are checked only when de-emphasis is switched on.
            if (UseDeEmphasisCheckBox.Checked)
                DeEmphasisManager.CheckLimitsDuringConfiguration();
        }

        /// <summary>
        /// Must match the group enabling in UpdateDialog.
        /// </summary>
        private void BistActivationSequenceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CustomSequenceGroupBox.Enabled = false;
            LegacySequenceGroupBox.Enabled = false;
            if (Station.UseAutomatedBistTraining)
            {
                BistActivationSequenceE bistActivationSequence = VFUtilities.ParseEnum<BistActivationSequenceE>(BistActivationSequenceComboBox.Text);
                if (bistActivationSequence == BistActivationSequenceE.Custom)
                    CustomSequenceGroupBox.Enabled = true;
                if (bistActivationSequence == BistActivationSequenceE.Legacy)
                    LegacySequenceGroupBox.Enabled = true;
            }
        }

        /// <summary>
        /// Writes the controls back in a fixed order. The Custom and Legacy branches read the
        /// sequence value stored just before, and the channel copy runs last.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            Product.DutSscEnabled.Value = DutSscCheckBox.Checked;
            Product.ProtocolLayerLoopbackEnabled.Value = ProtocolLoopbackEnabledCheckBox.Checked;
            Product.IgnoreVoltageLimits.Value = IgnoreVoltageLimitsCheckBox.Checked;

            // Without automated training the stored sequence is kept, and the Custom and Legacy
            // branches below act on that stored value.
            if (Station.UseAutomatedBistTraining)
                Product.BistActivationSequence.Value = VFUtilities.ParseEnum<BistActivationSequenceE>(BistActivationSequenceComboBox.Text);
            // The switch and trigger boxes were cleared when disabled, so in those cases false is
            // stored here.
            Product.UseSwitch.Value = UseSwitchCheckBox.Checked;
            Product.UseBistTrigger.Value = UseBistTriggerCheckBox.Checked;
            Product.UseDeEmphasis.Value = UseDeEmphasisCheckBox.Checked;
            // The control has no decimal places, so the cast to int loses nothing: 3 retries stays
            // 3.
            Product.LoopbackTrainingMaxRetries.Value = (int)LoopbackTrainingMaxRetriesNumericUpDown.Value;

            Product.UseFullAutoAlign.Value = UseFullAutoAlignCheckBox.Checked;

            // Automation, channel and off-on delay are saved only when a power switch exists;
            // otherwise their stored values stay as they were. Settling time below is always
            // saved.
            if (UsePowerSwitchAutoCheckBox.Enabled)
            {
                Product.UsePowerSwitchAutomation.Value = UsePowerSwitchAutoCheckBox.Checked;
                // Parses the selected 1-based channel number: the item 2 stores 2.
                Product.PowerSwitchChannelNumber.Value = int.Parse(PowerSwitchChannelComboBox.Text);
                // Back from milliseconds to seconds: 3000 becomes 3.0.
                Product.PowerCycleDelay.Value = ((double)PowerCycleDelayNumericUpDown.Value) / 1000;
            }
            // Milliseconds back to seconds: 2500 becomes 2.5.
            Product.PowerCycleSettlingTime.Value = ((double)PowerCycleSettlingTimeNumericUpDown.Value) / 1000;

            // A selected value is saved only while de-emphasis is in use.
            if (Product.UseDeEmphasis.Value)
                DeEmphasisManager.SaveSelectedValue();

            // Only the folder or setting of the active sequence is written; the other keeps its
            // stored value. Automatic writes neither.
            if (Product.BistActivationSequence.Value == BistActivationSequenceE.Custom)
            {
                Product.CustomBistActivationSequenceFolder.Value = CustomSequenceFolderTextBox.Text;
            }
            else if (Product.BistActivationSequence.Value == BistActivationSequenceE.Legacy)
            {
                // Unlike the Value writes above, this sets the setting's default as well as its
                // value.
                Product.JBertBistActivationSetting.SetValueAndDefault(LegacySequenceComboBox.Text);
            }

            // Copied whether or not the settings form was opened; since UpdateDialog loaded it
            // from the product, unchanged values simply round-trip.
            Product.EmbedCustomChannel.Value = m_InfiniiSimCalSettingsForm.EmbedCustomChannel;
            Product.CustomChannelTransferFunctionFile.Value = m_InfiniiSimCalSettingsForm.CustomChannelTransferFunctionFile;
            Product.CustomChannelPlusCicTransferFunctionFile.Value = m_InfiniiSimCalSettingsForm.CustomChannelPlusCicTransferFunctionFile;
            Product.CicTransferFunctionFile.Value = m_InfiniiSimCalSettingsForm.CicTransferFunctionFile;

            // Runs after every other value is saved; setting DialogResult below closes the modal
            // dialog.
            ApplySataCustomChannel();

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Resets a fixed set of product settings. The de-emphasis value, the internal-ISI flag,
        /// the channel arrays and the legacy setting name are not reset here; for the legacy
        /// setting only the flag below is set, and UpdateDialog shows the current values of the
        /// rest.
        /// </summary>
        private void SetToDefaultButton_Click(object sender, EventArgs e)
        {
            Product.IgnoreVoltageLimits.SetToDefault();
            Product.UseDeEmphasis.SetToDefault();
            Product.DutSscEnabled.SetToDefault();
            Product.ProtocolLayerLoopbackEnabled.SetToDefault();
            Product.BistActivationSequence.SetToDefault();
            Product.UseSwitch.SetToDefault();
            Product.UseBistTrigger.SetToDefault();
            Product.LoopbackTrainingMaxRetries.SetToDefault();
            Product.UseFullAutoAlign.SetToDefault();
            Product.UsePowerSwitchAutomation.SetToDefault();
            Product.PowerSwitchChannelNumber.SetToDefault();
            Product.PowerCycleDelay.SetToDefault();
            Product.PowerCycleSettlingTime.SetToDefault();
            // Cleared again once the user commits a legacy sequence choice.
            Product.UseDefaultJBertActivationSetting = true;
            // The custom folder is reset only when automated training is on, matching the only
            // case in which its box can be edited.
            if (Station.UseAutomatedBistTraining)
                Product.CustomBistActivationSequenceFolder.SetToDefault();
            Product.EmbedCustomChannel.SetToDefault();
            Product.CustomChannelTransferFunctionFile.SetToDefault();
            Product.CustomChannelPlusCicTransferFunctionFile.SetToDefault();
            Product.CicTransferFunctionFile.SetToDefault();

            // Set to Default writes the defaults straight into the product, so they stay in effect
            // even if the dialog is then closed without OK; UpdateDialog only reloads the controls
            // from them.
            UpdateDialog();
        }

        /// <summary>
        /// Cancelling keeps focus in the box until SetNewValue accepts the text.
        /// </summary>
        private void DeEmphasisComboBox_Validating(object sender, CancelEventArgs e)
        {
            // On acceptance the limits are checked again and the list is rebuilt so the new value
            // appears among the items.
            if (DeEmphasisManager.SetNewValue(DeEmphasisComboBox.Text))
            {
                DeEmphasisManager.CheckLimitsDuringConfiguration();
                UpdateDeEmphasisComboBox();
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Return moves focus to the next tab stop in the parent, going forward, tab stops only,
        /// including nested controls, and wrapping at the end, so leaving the box triggers
        /// Validating.
        /// </summary>
        private void DeEmphasisComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus on, rather than letting the form handle Return, makes the Validating
            // handler run on the typed value.
            if (e.KeyCode == Keys.Return)
            {
                // SelectNextControl selects next control in the tab order
                DeEmphasisComboBox.Parent.SelectNextControl(DeEmphasisComboBox, true, true, true, true);
            }
        }

        /// <summary>
        /// Mirrors the enabling done at the end of UpdateDialog; the settling-time controls are not
        /// touched and stay enabled.
        /// </summary>
        private void UsePowerSwitchAutoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            PowerSwitchChannelComboBox.Enabled = UsePowerSwitchAutoCheckBox.Checked;
            PowerSwitchChannelLabel.Enabled = UsePowerSwitchAutoCheckBox.Checked;
            PowerCycleDelayNumericUpDown.Enabled = UsePowerSwitchAutoCheckBox.Checked;
            PowerCycleDelayLabel.Enabled = UsePowerSwitchAutoCheckBox.Checked;
        }

        /// <summary>
        /// Raised only when the user commits a choice from the list, not when text is typed or set
        /// in code, so only a picked sequence clears the default flag.
        /// </summary>
        private void SequenceComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            Product.UseDefaultJBertActivationSetting = false;
        }

        private void ManageLegacySequencesButton_Click(object sender, EventArgs e)
        {
            // The form lists the library's folder, which a fresh installation does not have yet.
            Directory.CreateDirectory(m_LegacySequenceManager.SataBistSettingsRoot);
            // The management form is disposed when the using block ends, after it closes.
            using (ConfigureBistTrainingForm form = new ConfigureBistTrainingForm(m_LegacySequenceManager))
            {
                form.ShowDialog(this);
            }
            // The list is read again because sequences may have been added or removed in the
            // management form; the current text is kept.
            UpdateLegacySequenceComboBox();
        }

        /// <summary>
        /// The text box changes only when the browser returns OK; cancelling keeps the previous
        /// folder.
        /// </summary>
        private void CustomSequenceFolderBrowseButton_Click(object sender, EventArgs e)
        {
            // The browser opens at the folder currently entered.
            m_CustomBistSequenceFolderBrowser.SelectedPath = CustomSequenceFolderTextBox.Text;

            if (m_CustomBistSequenceFolderBrowser.ShowDialog() == DialogResult.OK)
            {
                CustomSequenceFolderTextBox.Text = m_CustomBistSequenceFolderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// The form's result is not checked; its fields are read only when this dialog's OK is
        /// clicked.
        /// </summary>
        private void RxInfiniiSimSettingsButton_Click(object sender, EventArgs e)
        {
            m_InfiniiSimCalSettingsForm.ShowDialog();
        }

        /// <summary>
        /// The dialog receives the calibrated and user arrays and the product's maximum data rate.
        /// </summary>
        private void CustomizeChannelButton_Click(object sender, EventArgs e)
        {
            SATACustomChannelDialog customChannelDialog = new SATACustomChannelDialog(m_CalibratedChannels, m_UserChannels, m_Product.MaxDataRate);
            // User channels change only on OK. The copy runs over m_UserChannels.Length, so the
            // returned array must be at least that long.
            if (customChannelDialog.ShowDialog() == DialogResult.OK)
            {
                // Copying element by element keeps m_UserChannels pointing at the same array
                // object instead of replacing the reference, which the shared-data rule in
                // UpdateDialog depends on.
                M8000IsiChannel[] customChannels = customChannelDialog.GetCustomChannels();
                for (int chn = 0; chn < m_UserChannels.Length; chn++)
                {
                    m_UserChannels[chn] = customChannels[chn];
                }
            }
            // Disposed only after the custom channels have been read from it.
            customChannelDialog.Dispose();
        }

        /// <summary>
        /// Each DataRateE value is used as an array index, so both channel arrays need a slot for
        /// the largest value of that enum.
        /// </summary>
        private void ApplySataCustomChannel()
        {
            // Written whatever the channel group's enabled state, so on an M8040A the box state is
            // still stored.
            m_EmulateIsi.Value = this.useInternalISIcheckBox.Checked;
            // Each defined rate is copied to the same index: a rate whose value is 2 copies user
            // slot 2 into custom slot 2.
            foreach (DataRateE dataRate in Enum.GetValues(typeof(DataRateE)))
            {
                this.Product.SataCustomChannels[(int)dataRate] = this.Product.SataUserChannels[(int)dataRate];
            }
        }

        /// <summary>
        /// Only the button follows the box here; the flag itself is written on OK.
        /// </summary>
        private void useInternalISIcheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Also raised when UpdateDialog changes the box, which UpdateDialog backs up by
            // setting the button directly.
            CustomizeChannelButton.Enabled = useInternalISIcheckBox.Checked;
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Holds designer-created components; it stays null here because no component is added to
        /// it, and Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox UseDeEmphasisCheckBox;
        private System.Windows.Forms.CheckBox IgnoreVoltageLimitsCheckBox;
        private System.Windows.Forms.CheckBox UseSwitchCheckBox;
        private System.Windows.Forms.CheckBox ProtocolLoopbackEnabledCheckBox;
        private System.Windows.Forms.CheckBox DutSscCheckBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button SetToDefaultbutton;
        private System.Windows.Forms.CheckBox UseBistTriggerCheckBox;
        private System.Windows.Forms.Label DeEmphasisLabel;
        private System.Windows.Forms.ComboBox DeEmphasisComboBox;
        private System.Windows.Forms.GroupBox PowerCyclingGroupBox;
        private System.Windows.Forms.Label PowerSwitchChannelLabel;
        private System.Windows.Forms.ComboBox PowerSwitchChannelComboBox;
        private System.Windows.Forms.NumericUpDown PowerCycleDelayNumericUpDown;
        private System.Windows.Forms.CheckBox UsePowerSwitchAutoCheckBox;
        private System.Windows.Forms.Label PowerCycleDelayLabel;
        private System.Windows.Forms.GroupBox DutBehaviorGroupBox;
        private System.Windows.Forms.GroupBox DeEmphasisGroupBox;
        private System.Windows.Forms.NumericUpDown PowerCycleSettlingTimeNumericUpDown;
        private System.Windows.Forms.Label PowerCycleSettlingTimeLabel;
        private System.Windows.Forms.NumericUpDown LoopbackTrainingMaxRetriesNumericUpDown;
        private System.Windows.Forms.Label LoopbackTrainingMaxRetriesLabel;
        private System.Windows.Forms.GroupBox LoopbackTrainingGroupBox;
        private System.Windows.Forms.GroupBox DataGeneratorGroupBox;
        private System.Windows.Forms.Button ManageLegacySequencesButton;
        private System.Windows.Forms.ComboBox LegacySequenceComboBox;
        private System.Windows.Forms.GroupBox LegacySequenceGroupBox;
        private System.Windows.Forms.GroupBox ErrorDetectorGroupBox;
        private System.Windows.Forms.CheckBox UseFullAutoAlignCheckBox;
        private System.Windows.Forms.GroupBox InfiniiSimGroupBox;
        private System.Windows.Forms.Button RxInfiniiSimSettingsButton;
        private System.Windows.Forms.TextBox CustomSequenceFolderTextBox;
        private System.Windows.Forms.Button CustomSequenceFolderBrowseButton;
        private System.Windows.Forms.ComboBox BistActivationSequenceComboBox;
        private System.Windows.Forms.GroupBox CustomSequenceGroupBox;
        private System.Windows.Forms.GroupBox ChannelGroupBox;
        private System.Windows.Forms.Button CustomizeChannelButton;
        private System.Windows.Forms.CheckBox useInternalISIcheckBox;

        /// <summary>
        /// Disposes the designer container when disposing is true, then lets the base form release
        /// the window and controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires their event handlers. It sets the ranges the
        /// code above relies on: both power-cycle boxes accept 1 to 37500000 ms, so stored times
        /// must lie between 0.001 and 37500 seconds, and the retry box accepts 0 to 20. The
        /// power-switch and sequence boxes are drop-down lists, while the legacy box is editable.
        /// The power-automation box starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.UseDeEmphasisCheckBox = new System.Windows.Forms.CheckBox();
            this.IgnoreVoltageLimitsCheckBox = new System.Windows.Forms.CheckBox();
            this.UseSwitchCheckBox = new System.Windows.Forms.CheckBox();
            this.ProtocolLoopbackEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.DutSscCheckBox = new System.Windows.Forms.CheckBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.SetToDefaultbutton = new System.Windows.Forms.Button();
            this.UseBistTriggerCheckBox = new System.Windows.Forms.CheckBox();
            this.DeEmphasisLabel = new System.Windows.Forms.Label();
            this.DeEmphasisComboBox = new System.Windows.Forms.ComboBox();
            this.PowerCyclingGroupBox = new System.Windows.Forms.GroupBox();
            this.PowerCycleSettlingTimeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.PowerCycleSettlingTimeLabel = new System.Windows.Forms.Label();
            this.PowerSwitchChannelLabel = new System.Windows.Forms.Label();
            this.PowerSwitchChannelComboBox = new System.Windows.Forms.ComboBox();
            this.PowerCycleDelayNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.UsePowerSwitchAutoCheckBox = new System.Windows.Forms.CheckBox();
            this.PowerCycleDelayLabel = new System.Windows.Forms.Label();
            this.LoopbackTrainingMaxRetriesNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.LoopbackTrainingMaxRetriesLabel = new System.Windows.Forms.Label();
            this.DutBehaviorGroupBox = new System.Windows.Forms.GroupBox();
            this.DeEmphasisGroupBox = new System.Windows.Forms.GroupBox();
            this.LoopbackTrainingGroupBox = new System.Windows.Forms.GroupBox();
            this.BistActivationSequenceComboBox = new System.Windows.Forms.ComboBox();
            this.CustomSequenceGroupBox = new System.Windows.Forms.GroupBox();
            this.CustomSequenceFolderTextBox = new System.Windows.Forms.TextBox();
            this.CustomSequenceFolderBrowseButton = new System.Windows.Forms.Button();
            this.LegacySequenceGroupBox = new System.Windows.Forms.GroupBox();
            this.ManageLegacySequencesButton = new System.Windows.Forms.Button();
            this.LegacySequenceComboBox = new System.Windows.Forms.ComboBox();
            this.DataGeneratorGroupBox = new System.Windows.Forms.GroupBox();
            this.ErrorDetectorGroupBox = new System.Windows.Forms.GroupBox();
            this.UseFullAutoAlignCheckBox = new System.Windows.Forms.CheckBox();
            this.InfiniiSimGroupBox = new System.Windows.Forms.GroupBox();
            this.RxInfiniiSimSettingsButton = new System.Windows.Forms.Button();
            this.ChannelGroupBox = new System.Windows.Forms.GroupBox();
            this.CustomizeChannelButton = new System.Windows.Forms.Button();
            this.useInternalISIcheckBox = new System.Windows.Forms.CheckBox();
            this.PowerCyclingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PowerCycleSettlingTimeNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PowerCycleDelayNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LoopbackTrainingMaxRetriesNumericUpDown)).BeginInit();
            this.DutBehaviorGroupBox.SuspendLayout();
            this.DeEmphasisGroupBox.SuspendLayout();
            this.LoopbackTrainingGroupBox.SuspendLayout();
            this.CustomSequenceGroupBox.SuspendLayout();
            this.LegacySequenceGroupBox.SuspendLayout();
            this.DataGeneratorGroupBox.SuspendLayout();
            this.ErrorDetectorGroupBox.SuspendLayout();
            this.InfiniiSimGroupBox.SuspendLayout();
            this.ChannelGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // UseDeEmphasisCheckBox
            // 
            this.UseDeEmphasisCheckBox.AutoSize = true;
            this.UseDeEmphasisCheckBox.Location = new System.Drawing.Point(8, 24);
            this.UseDeEmphasisCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.UseDeEmphasisCheckBox.Name = "UseDeEmphasisCheckBox";
            this.UseDeEmphasisCheckBox.Size = new System.Drawing.Size(140, 21);
            this.UseDeEmphasisCheckBox.TabIndex = 311;
            this.UseDeEmphasisCheckBox.Text = "Use de-emphasis";
            this.UseDeEmphasisCheckBox.UseVisualStyleBackColor = true;
            this.UseDeEmphasisCheckBox.CheckedChanged += new System.EventHandler(this.UseDeEmphasisCheckBox_CheckedChanged);
            // 
            // IgnoreVoltageLimitsCheckBox
            // 
            this.IgnoreVoltageLimitsCheckBox.AutoSize = true;
            this.IgnoreVoltageLimitsCheckBox.Location = new System.Drawing.Point(15, 24);
            this.IgnoreVoltageLimitsCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.IgnoreVoltageLimitsCheckBox.Name = "IgnoreVoltageLimitsCheckBox";
            this.IgnoreVoltageLimitsCheckBox.Size = new System.Drawing.Size(155, 21);
            this.IgnoreVoltageLimitsCheckBox.TabIndex = 301;
            this.IgnoreVoltageLimitsCheckBox.Text = "Ignore voltage limits";
            this.IgnoreVoltageLimitsCheckBox.UseVisualStyleBackColor = true;
            // 
            // UseSwitchCheckBox
            // 
            this.UseSwitchCheckBox.AutoSize = true;
            this.UseSwitchCheckBox.Location = new System.Drawing.Point(15, 24);
            this.UseSwitchCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.UseSwitchCheckBox.Name = "UseSwitchCheckBox";
            this.UseSwitchCheckBox.Size = new System.Drawing.Size(97, 21);
            this.UseSwitchCheckBox.TabIndex = 1;
            this.UseSwitchCheckBox.Text = "Use switch";
            this.UseSwitchCheckBox.UseVisualStyleBackColor = true;
            // 
            // ProtocolLoopbackEnabledCheckBox
            // 
            this.ProtocolLoopbackEnabledCheckBox.AutoSize = true;
            this.ProtocolLoopbackEnabledCheckBox.Location = new System.Drawing.Point(15, 52);
            this.ProtocolLoopbackEnabledCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.ProtocolLoopbackEnabledCheckBox.Name = "ProtocolLoopbackEnabledCheckBox";
            this.ProtocolLoopbackEnabledCheckBox.Size = new System.Drawing.Size(209, 21);
            this.ProtocolLoopbackEnabledCheckBox.TabIndex = 202;
            this.ProtocolLoopbackEnabledCheckBox.Text = "DUT uses protocol loopback";
            this.ProtocolLoopbackEnabledCheckBox.UseVisualStyleBackColor = true;
            // 
            // DutSscCheckBox
            // 
            this.DutSscCheckBox.AutoSize = true;
            this.DutSscCheckBox.Location = new System.Drawing.Point(15, 24);
            this.DutSscCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.DutSscCheckBox.Name = "DutSscCheckBox";
            this.DutSscCheckBox.Size = new System.Drawing.Size(179, 21);
            this.DutSscCheckBox.TabIndex = 201;
            this.DutSscCheckBox.Text = "DUT transmits with SSC";
            this.DutSscCheckBox.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkButton.Location = new System.Drawing.Point(468, 485);
            this.OkButton.Margin = new System.Windows.Forms.Padding(4);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(118, 60);
            this.OkButton.TabIndex = 11;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // SetToDefaultbutton
            // 
            this.SetToDefaultbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SetToDefaultbutton.Location = new System.Drawing.Point(345, 485);
            this.SetToDefaultbutton.Margin = new System.Windows.Forms.Padding(4);
            this.SetToDefaultbutton.Name = "SetToDefaultbutton";
            this.SetToDefaultbutton.Size = new System.Drawing.Size(118, 60);
            this.SetToDefaultbutton.TabIndex = 10;
            this.SetToDefaultbutton.Text = "Set to Default";
            this.SetToDefaultbutton.UseVisualStyleBackColor = true;
            this.SetToDefaultbutton.Click += new System.EventHandler(this.SetToDefaultButton_Click);
            // 
            // UseBistTriggerCheckBox
            // 
            this.UseBistTriggerCheckBox.AutoSize = true;
            this.UseBistTriggerCheckBox.Location = new System.Drawing.Point(172, 245);
            this.UseBistTriggerCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.UseBistTriggerCheckBox.Name = "UseBistTriggerCheckBox";
            this.UseBistTriggerCheckBox.Size = new System.Drawing.Size(100, 21);
            this.UseBistTriggerCheckBox.TabIndex = 31;
            this.UseBistTriggerCheckBox.Text = "Use trigger";
            this.UseBistTriggerCheckBox.UseVisualStyleBackColor = true;
            // 
            // DeEmphasisLabel
            // 
            this.DeEmphasisLabel.AutoSize = true;
            this.DeEmphasisLabel.Location = new System.Drawing.Point(8, 56);
            this.DeEmphasisLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.DeEmphasisLabel.Name = "DeEmphasisLabel";
            this.DeEmphasisLabel.Size = new System.Drawing.Size(96, 17);
            this.DeEmphasisLabel.TabIndex = 312;
            this.DeEmphasisLabel.Text = "De-Emphasis:";
            // 
            // DeEmphasisComboBox
            // 
            this.DeEmphasisComboBox.FormattingEnabled = true;
            this.DeEmphasisComboBox.Location = new System.Drawing.Point(105, 52);
            this.DeEmphasisComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.DeEmphasisComboBox.Name = "DeEmphasisComboBox";
            this.DeEmphasisComboBox.Size = new System.Drawing.Size(155, 24);
            this.DeEmphasisComboBox.TabIndex = 313;
            this.DeEmphasisComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DeEmphasisComboBox_KeyDown);
            this.DeEmphasisComboBox.Validating += new System.ComponentModel.CancelEventHandler(this.DeEmphasisComboBox_Validating);
            // 
            // PowerCyclingGroupBox
            // 
            this.PowerCyclingGroupBox.Controls.Add(this.PowerCycleSettlingTimeNumericUpDown);
            this.PowerCyclingGroupBox.Controls.Add(this.PowerCycleSettlingTimeLabel);
            this.PowerCyclingGroupBox.Controls.Add(this.PowerSwitchChannelLabel);
            this.PowerCyclingGroupBox.Controls.Add(this.PowerSwitchChannelComboBox);
            this.PowerCyclingGroupBox.Controls.Add(this.PowerCycleDelayNumericUpDown);
            this.PowerCyclingGroupBox.Controls.Add(this.UsePowerSwitchAutoCheckBox);
            this.PowerCyclingGroupBox.Controls.Add(this.PowerCycleDelayLabel);
            this.PowerCyclingGroupBox.Location = new System.Drawing.Point(8, 85);
            this.PowerCyclingGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.PowerCyclingGroupBox.Name = "PowerCyclingGroupBox";
            this.PowerCyclingGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.PowerCyclingGroupBox.Size = new System.Drawing.Size(261, 150);
            this.PowerCyclingGroupBox.TabIndex = 10;
            this.PowerCyclingGroupBox.TabStop = false;
            this.PowerCyclingGroupBox.Text = "Power Cycling";
            // 
            // PowerCycleSettlingTimeNumericUpDown
            // 
            this.PowerCycleSettlingTimeNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PowerCycleSettlingTimeNumericUpDown.Location = new System.Drawing.Point(184, 119);
            this.PowerCycleSettlingTimeNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.PowerCycleSettlingTimeNumericUpDown.Maximum = new decimal(new int[] { 37500000, 0, 0, 0 });
            this.PowerCycleSettlingTimeNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.PowerCycleSettlingTimeNumericUpDown.Name = "PowerCycleSettlingTimeNumericUpDown";
            this.PowerCycleSettlingTimeNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.PowerCycleSettlingTimeNumericUpDown.TabIndex = 17;
            this.PowerCycleSettlingTimeNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.PowerCycleSettlingTimeNumericUpDown.Value = new decimal(new int[] { 3000, 0, 0, 0 });
            // 
            // PowerCycleSettlingTimeLabel
            // 
            this.PowerCycleSettlingTimeLabel.AutoSize = true;
            this.PowerCycleSettlingTimeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.PowerCycleSettlingTimeLabel.Location = new System.Drawing.Point(8, 121);
            this.PowerCycleSettlingTimeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PowerCycleSettlingTimeLabel.Name = "PowerCycleSettlingTimeLabel";
            this.PowerCycleSettlingTimeLabel.Size = new System.Drawing.Size(121, 17);
            this.PowerCycleSettlingTimeLabel.TabIndex = 16;
            this.PowerCycleSettlingTimeLabel.Text = "Settling time (ms):";
            // 
            // PowerSwitchChannelLabel
            // 
            this.PowerSwitchChannelLabel.AutoSize = true;
            this.PowerSwitchChannelLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.PowerSwitchChannelLabel.Location = new System.Drawing.Point(8, 56);
            this.PowerSwitchChannelLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PowerSwitchChannelLabel.Name = "PowerSwitchChannelLabel";
            this.PowerSwitchChannelLabel.Size = new System.Drawing.Size(64, 17);
            this.PowerSwitchChannelLabel.TabIndex = 12;
            this.PowerSwitchChannelLabel.Text = "Channel:";
            // 
            // PowerSwitchChannelComboBox
            // 
            this.PowerSwitchChannelComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PowerSwitchChannelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PowerSwitchChannelComboBox.FormattingEnabled = true;
            this.PowerSwitchChannelComboBox.Location = new System.Drawing.Point(184, 52);
            this.PowerSwitchChannelComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.PowerSwitchChannelComboBox.Name = "PowerSwitchChannelComboBox";
            this.PowerSwitchChannelComboBox.Size = new System.Drawing.Size(69, 24);
            this.PowerSwitchChannelComboBox.TabIndex = 13;
            // 
            // PowerCycleDelayNumericUpDown
            // 
            this.PowerCycleDelayNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PowerCycleDelayNumericUpDown.Location = new System.Drawing.Point(184, 86);
            this.PowerCycleDelayNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.PowerCycleDelayNumericUpDown.Maximum = new decimal(new int[] { 37500000, 0, 0, 0 });
            this.PowerCycleDelayNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.PowerCycleDelayNumericUpDown.Name = "PowerCycleDelayNumericUpDown";
            this.PowerCycleDelayNumericUpDown.Size = new System.Drawing.Size(70, 22);
            this.PowerCycleDelayNumericUpDown.TabIndex = 15;
            this.PowerCycleDelayNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.PowerCycleDelayNumericUpDown.Value = new decimal(new int[] { 3000, 0, 0, 0 });
            // 
            // UsePowerSwitchAutoCheckBox
            // 
            this.UsePowerSwitchAutoCheckBox.AutoSize = true;
            this.UsePowerSwitchAutoCheckBox.Checked = true;
            this.UsePowerSwitchAutoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.UsePowerSwitchAutoCheckBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.UsePowerSwitchAutoCheckBox.Location = new System.Drawing.Point(8, 24);
            this.UsePowerSwitchAutoCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.UsePowerSwitchAutoCheckBox.Name = "UsePowerSwitchAutoCheckBox";
            this.UsePowerSwitchAutoCheckBox.Size = new System.Drawing.Size(213, 21);
            this.UsePowerSwitchAutoCheckBox.TabIndex = 11;
            this.UsePowerSwitchAutoCheckBox.Text = "Use power switch automation";
            this.UsePowerSwitchAutoCheckBox.UseVisualStyleBackColor = true;
            this.UsePowerSwitchAutoCheckBox.CheckedChanged += new System.EventHandler(this.UsePowerSwitchAutoCheckBox_CheckedChanged);
            // 
            // PowerCycleDelayLabel
            // 
            this.PowerCycleDelayLabel.AutoSize = true;
            this.PowerCycleDelayLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.PowerCycleDelayLabel.Location = new System.Drawing.Point(8, 89);
            this.PowerCycleDelayLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PowerCycleDelayLabel.Name = "PowerCycleDelayLabel";
            this.PowerCycleDelayLabel.Size = new System.Drawing.Size(133, 17);
            this.PowerCycleDelayLabel.TabIndex = 14;
            this.PowerCycleDelayLabel.Text = "Off - On delay (ms):";
            // 
            // LoopbackTrainingMaxRetriesNumericUpDown
            // 
            this.LoopbackTrainingMaxRetriesNumericUpDown.Location = new System.Drawing.Point(204, 52);
            this.LoopbackTrainingMaxRetriesNumericUpDown.Margin = new System.Windows.Forms.Padding(4);
            this.LoopbackTrainingMaxRetriesNumericUpDown.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.LoopbackTrainingMaxRetriesNumericUpDown.Name = "LoopbackTrainingMaxRetriesNumericUpDown";
            this.LoopbackTrainingMaxRetriesNumericUpDown.Size = new System.Drawing.Size(58, 22);
            this.LoopbackTrainingMaxRetriesNumericUpDown.TabIndex = 4;
            this.LoopbackTrainingMaxRetriesNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.LoopbackTrainingMaxRetriesNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // LoopbackTrainingMaxRetriesLabel
            // 
            this.LoopbackTrainingMaxRetriesLabel.AutoSize = true;
            this.LoopbackTrainingMaxRetriesLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.LoopbackTrainingMaxRetriesLabel.Location = new System.Drawing.Point(15, 55);
            this.LoopbackTrainingMaxRetriesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LoopbackTrainingMaxRetriesLabel.Name = "LoopbackTrainingMaxRetriesLabel";
            this.LoopbackTrainingMaxRetriesLabel.Size = new System.Drawing.Size(187, 17);
            this.LoopbackTrainingMaxRetriesLabel.TabIndex = 3;
            this.LoopbackTrainingMaxRetriesLabel.Text = "Max retries for BIST training:";
            // 
            // DutBehaviorGroupBox
            // 
            this.DutBehaviorGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.DutBehaviorGroupBox.Controls.Add(this.DutSscCheckBox);
            this.DutBehaviorGroupBox.Controls.Add(this.ProtocolLoopbackEnabledCheckBox);
            this.DutBehaviorGroupBox.Location = new System.Drawing.Point(299, 15);
            this.DutBehaviorGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.DutBehaviorGroupBox.Name = "DutBehaviorGroupBox";
            this.DutBehaviorGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.DutBehaviorGroupBox.Size = new System.Drawing.Size(286, 84);
            this.DutBehaviorGroupBox.TabIndex = 200;
            this.DutBehaviorGroupBox.TabStop = false;
            this.DutBehaviorGroupBox.Text = "DUT Behavior";
            // 
            // DeEmphasisGroupBox
            // 
            this.DeEmphasisGroupBox.Controls.Add(this.UseDeEmphasisCheckBox);
            this.DeEmphasisGroupBox.Controls.Add(this.DeEmphasisComboBox);
            this.DeEmphasisGroupBox.Controls.Add(this.DeEmphasisLabel);
            this.DeEmphasisGroupBox.Location = new System.Drawing.Point(8, 52);
            this.DeEmphasisGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.DeEmphasisGroupBox.Name = "DeEmphasisGroupBox";
            this.DeEmphasisGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.DeEmphasisGroupBox.Size = new System.Drawing.Size(271, 88);
            this.DeEmphasisGroupBox.TabIndex = 310;
            this.DeEmphasisGroupBox.TabStop = false;
            this.DeEmphasisGroupBox.Text = "De-Emphasis";
            // 
            // LoopbackTrainingGroupBox
            // 
            this.LoopbackTrainingGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.LoopbackTrainingGroupBox.Controls.Add(this.BistActivationSequenceComboBox);
            this.LoopbackTrainingGroupBox.Controls.Add(this.CustomSequenceGroupBox);
            this.LoopbackTrainingGroupBox.Controls.Add(this.UseBistTriggerCheckBox);
            this.LoopbackTrainingGroupBox.Controls.Add(this.LegacySequenceGroupBox);
            this.LoopbackTrainingGroupBox.Controls.Add(this.LoopbackTrainingMaxRetriesNumericUpDown);
            this.LoopbackTrainingGroupBox.Controls.Add(this.LoopbackTrainingMaxRetriesLabel);
            this.LoopbackTrainingGroupBox.Controls.Add(this.PowerCyclingGroupBox);
            this.LoopbackTrainingGroupBox.Controls.Add(this.UseSwitchCheckBox);
            this.LoopbackTrainingGroupBox.Location = new System.Drawing.Point(15, 15);
            this.LoopbackTrainingGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.LoopbackTrainingGroupBox.Name = "LoopbackTrainingGroupBox";
            this.LoopbackTrainingGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.LoopbackTrainingGroupBox.Size = new System.Drawing.Size(276, 449);
            this.LoopbackTrainingGroupBox.TabIndex = 0;
            this.LoopbackTrainingGroupBox.TabStop = false;
            this.LoopbackTrainingGroupBox.Text = "Loopback Training";
            // 
            // BistActivationSequenceComboBox
            // 
            this.BistActivationSequenceComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BistActivationSequenceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BistActivationSequenceComboBox.FormattingEnabled = true;
            this.BistActivationSequenceComboBox.Location = new System.Drawing.Point(8, 242);
            this.BistActivationSequenceComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.BistActivationSequenceComboBox.Name = "BistActivationSequenceComboBox";
            this.BistActivationSequenceComboBox.Size = new System.Drawing.Size(156, 24);
            this.BistActivationSequenceComboBox.TabIndex = 18;
            this.BistActivationSequenceComboBox.SelectedIndexChanged += new System.EventHandler(this.BistActivationSequenceComboBox_SelectedIndexChanged);
            // 
            // CustomSequenceGroupBox
            // 
            this.CustomSequenceGroupBox.Controls.Add(this.CustomSequenceFolderTextBox);
            this.CustomSequenceGroupBox.Controls.Add(this.CustomSequenceFolderBrowseButton);
            this.CustomSequenceGroupBox.Location = new System.Drawing.Point(8, 276);
            this.CustomSequenceGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.CustomSequenceGroupBox.Name = "CustomSequenceGroupBox";
            this.CustomSequenceGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.CustomSequenceGroupBox.Size = new System.Drawing.Size(261, 60);
            this.CustomSequenceGroupBox.TabIndex = 34;
            this.CustomSequenceGroupBox.TabStop = false;
            this.CustomSequenceGroupBox.Text = "Custom Sequence";
            // 
            // CustomSequenceFolderTextBox
            // 
            this.CustomSequenceFolderTextBox.Location = new System.Drawing.Point(8, 24);
            this.CustomSequenceFolderTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.CustomSequenceFolderTextBox.Name = "CustomSequenceFolderTextBox";
            this.CustomSequenceFolderTextBox.Size = new System.Drawing.Size(202, 22);
            this.CustomSequenceFolderTextBox.TabIndex = 32;
            // 
            // CustomSequenceFolderBrowseButton
            // 
            this.CustomSequenceFolderBrowseButton.Location = new System.Drawing.Point(218, 24);
            this.CustomSequenceFolderBrowseButton.Margin = new System.Windows.Forms.Padding(4);
            this.CustomSequenceFolderBrowseButton.Name = "CustomSequenceFolderBrowseButton";
            this.CustomSequenceFolderBrowseButton.Size = new System.Drawing.Size(36, 25);
            this.CustomSequenceFolderBrowseButton.TabIndex = 33;
            this.CustomSequenceFolderBrowseButton.Text = "...";
            this.CustomSequenceFolderBrowseButton.UseVisualStyleBackColor = true;
            this.CustomSequenceFolderBrowseButton.Click += new System.EventHandler(this.CustomSequenceFolderBrowseButton_Click);
            // 
            // LegacySequenceGroupBox
            // 
            this.LegacySequenceGroupBox.Controls.Add(this.ManageLegacySequencesButton);
            this.LegacySequenceGroupBox.Controls.Add(this.LegacySequenceComboBox);
            this.LegacySequenceGroupBox.Location = new System.Drawing.Point(8, 344);
            this.LegacySequenceGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.LegacySequenceGroupBox.Name = "LegacySequenceGroupBox";
            this.LegacySequenceGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.LegacySequenceGroupBox.Size = new System.Drawing.Size(261, 99);
            this.LegacySequenceGroupBox.TabIndex = 30;
            this.LegacySequenceGroupBox.TabStop = false;
            this.LegacySequenceGroupBox.Text = "Legacy Sequence";
            // 
            // ManageLegacySequencesButton
            // 
            this.ManageLegacySequencesButton.Location = new System.Drawing.Point(8, 58);
            this.ManageLegacySequencesButton.Margin = new System.Windows.Forms.Padding(4);
            this.ManageLegacySequencesButton.Name = "ManageLegacySequencesButton";
            this.ManageLegacySequencesButton.Size = new System.Drawing.Size(246, 35);
            this.ManageLegacySequencesButton.TabIndex = 33;
            this.ManageLegacySequencesButton.Text = "Manage Sequences";
            this.ManageLegacySequencesButton.UseVisualStyleBackColor = true;
            this.ManageLegacySequencesButton.Click += new System.EventHandler(this.ManageLegacySequencesButton_Click);
            // 
            // LegacySequenceComboBox
            // 
            this.LegacySequenceComboBox.FormattingEnabled = true;
            this.LegacySequenceComboBox.Location = new System.Drawing.Point(8, 24);
            this.LegacySequenceComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.LegacySequenceComboBox.Name = "LegacySequenceComboBox";
            this.LegacySequenceComboBox.Size = new System.Drawing.Size(245, 24);
            this.LegacySequenceComboBox.TabIndex = 32;
            this.LegacySequenceComboBox.SelectionChangeCommitted += new System.EventHandler(this.SequenceComboBox_SelectionChangeCommitted);
            // 
            // DataGeneratorGroupBox
            // 
            this.DataGeneratorGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.DataGeneratorGroupBox.Controls.Add(this.IgnoreVoltageLimitsCheckBox);
            this.DataGeneratorGroupBox.Controls.Add(this.DeEmphasisGroupBox);
            this.DataGeneratorGroupBox.Location = new System.Drawing.Point(299, 106);
            this.DataGeneratorGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.DataGeneratorGroupBox.Name = "DataGeneratorGroupBox";
            this.DataGeneratorGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.DataGeneratorGroupBox.Size = new System.Drawing.Size(286, 149);
            this.DataGeneratorGroupBox.TabIndex = 300;
            this.DataGeneratorGroupBox.TabStop = false;
            this.DataGeneratorGroupBox.Text = "Data Generator";
            // 
            // ErrorDetectorGroupBox
            // 
            this.ErrorDetectorGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ErrorDetectorGroupBox.Controls.Add(this.UseFullAutoAlignCheckBox);
            this.ErrorDetectorGroupBox.Location = new System.Drawing.Point(299, 324);
            this.ErrorDetectorGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.ErrorDetectorGroupBox.Name = "ErrorDetectorGroupBox";
            this.ErrorDetectorGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.ErrorDetectorGroupBox.Size = new System.Drawing.Size(286, 56);
            this.ErrorDetectorGroupBox.TabIndex = 400;
            this.ErrorDetectorGroupBox.TabStop = false;
            this.ErrorDetectorGroupBox.Text = "Error Detector";
            // 
            // UseFullAutoAlignCheckBox
            // 
            this.UseFullAutoAlignCheckBox.AutoSize = true;
            this.UseFullAutoAlignCheckBox.Location = new System.Drawing.Point(15, 24);
            this.UseFullAutoAlignCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.UseFullAutoAlignCheckBox.Name = "UseFullAutoAlignCheckBox";
            this.UseFullAutoAlignCheckBox.Size = new System.Drawing.Size(143, 21);
            this.UseFullAutoAlignCheckBox.TabIndex = 401;
            this.UseFullAutoAlignCheckBox.Text = "Use full auto align";
            this.UseFullAutoAlignCheckBox.UseVisualStyleBackColor = true;
            // 
            // InfiniiSimGroupBox
            // 
            this.InfiniiSimGroupBox.Controls.Add(this.RxInfiniiSimSettingsButton);
            this.InfiniiSimGroupBox.Location = new System.Drawing.Point(299, 388);
            this.InfiniiSimGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.InfiniiSimGroupBox.Name = "InfiniiSimGroupBox";
            this.InfiniiSimGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.InfiniiSimGroupBox.Size = new System.Drawing.Size(286, 76);
            this.InfiniiSimGroupBox.TabIndex = 100;
            this.InfiniiSimGroupBox.TabStop = false;
            this.InfiniiSimGroupBox.Text = "InfiniiSim";
            // 
            // RxInfiniiSimSettingsButton
            // 
            this.RxInfiniiSimSettingsButton.Location = new System.Drawing.Point(8, 21);
            this.RxInfiniiSimSettingsButton.Margin = new System.Windows.Forms.Padding(4);
            this.RxInfiniiSimSettingsButton.Name = "RxInfiniiSimSettingsButton";
            this.RxInfiniiSimSettingsButton.Size = new System.Drawing.Size(270, 49);
            this.RxInfiniiSimSettingsButton.TabIndex = 101;
            this.RxInfiniiSimSettingsButton.Text = "Rx Calibration Settings";
            this.RxInfiniiSimSettingsButton.UseVisualStyleBackColor = true;
            this.RxInfiniiSimSettingsButton.Click += new System.EventHandler(this.RxInfiniiSimSettingsButton_Click);
            // 
            // ChannelGroupBox
            // 
            this.ChannelGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ChannelGroupBox.Controls.Add(this.CustomizeChannelButton);
            this.ChannelGroupBox.Controls.Add(this.useInternalISIcheckBox);
            this.ChannelGroupBox.Location = new System.Drawing.Point(299, 260);
            this.ChannelGroupBox.Margin = new System.Windows.Forms.Padding(4);
            this.ChannelGroupBox.Name = "ChannelGroupBox";
            this.ChannelGroupBox.Padding = new System.Windows.Forms.Padding(4);
            this.ChannelGroupBox.Size = new System.Drawing.Size(286, 56);
            this.ChannelGroupBox.TabIndex = 401;
            this.ChannelGroupBox.TabStop = false;
            this.ChannelGroupBox.Text = "Channel";
            // 
            // CustomizeChannelButton
            // 
            this.CustomizeChannelButton.Location = new System.Drawing.Point(176, 19);
            this.CustomizeChannelButton.Margin = new System.Windows.Forms.Padding(4);
            this.CustomizeChannelButton.Name = "CustomizeChannelButton";
            this.CustomizeChannelButton.Size = new System.Drawing.Size(102, 29);
            this.CustomizeChannelButton.TabIndex = 402;
            this.CustomizeChannelButton.Text = "Customize";
            this.CustomizeChannelButton.UseVisualStyleBackColor = true;
            this.CustomizeChannelButton.Click += new System.EventHandler(this.CustomizeChannelButton_Click);
            // 
            // useInternalISIcheckBox
            // 
            this.useInternalISIcheckBox.AutoSize = true;
            this.useInternalISIcheckBox.Location = new System.Drawing.Point(15, 24);
            this.useInternalISIcheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.useInternalISIcheckBox.Name = "useInternalISIcheckBox";
            this.useInternalISIcheckBox.Size = new System.Drawing.Size(125, 21);
            this.useInternalISIcheckBox.TabIndex = 401;
            this.useInternalISIcheckBox.Text = "Use internal ISI";
            this.useInternalISIcheckBox.UseVisualStyleBackColor = true;
            this.useInternalISIcheckBox.CheckedChanged += new System.EventHandler(this.useInternalISIcheckBox_CheckedChanged);
            // 
            // ParametersDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(608, 560);
            this.Controls.Add(this.ChannelGroupBox);
            this.Controls.Add(this.InfiniiSimGroupBox);
            this.Controls.Add(this.ErrorDetectorGroupBox);
            this.Controls.Add(this.DataGeneratorGroupBox);
            this.Controls.Add(this.LoopbackTrainingGroupBox);
            this.Controls.Add(this.DutBehaviorGroupBox);
            this.Controls.Add(this.SetToDefaultbutton);
            this.Controls.Add(this.OkButton);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ParametersDialog";
            this.Text = "SATA Parameters";
            this.PowerCyclingGroupBox.ResumeLayout(false);
            this.PowerCyclingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PowerCycleSettlingTimeNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PowerCycleDelayNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LoopbackTrainingMaxRetriesNumericUpDown)).EndInit();
            this.DutBehaviorGroupBox.ResumeLayout(false);
            this.DutBehaviorGroupBox.PerformLayout();
            this.DeEmphasisGroupBox.ResumeLayout(false);
            this.DeEmphasisGroupBox.PerformLayout();
            this.LoopbackTrainingGroupBox.ResumeLayout(false);
            this.LoopbackTrainingGroupBox.PerformLayout();
            this.CustomSequenceGroupBox.ResumeLayout(false);
            this.CustomSequenceGroupBox.PerformLayout();
            this.LegacySequenceGroupBox.ResumeLayout(false);
            this.DataGeneratorGroupBox.ResumeLayout(false);
            this.DataGeneratorGroupBox.PerformLayout();
            this.ErrorDetectorGroupBox.ResumeLayout(false);
            this.ErrorDetectorGroupBox.PerformLayout();
            this.InfiniiSimGroupBox.ResumeLayout(false);
            this.ChannelGroupBox.ResumeLayout(false);
            this.ChannelGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
