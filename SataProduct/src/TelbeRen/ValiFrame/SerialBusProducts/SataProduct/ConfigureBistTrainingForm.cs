/*
 * Lists the subdirectories of the manager's settings root as setting names, lets the user type or
 * pick a name and a data rate, and asks the manager to import or remove that setting. The name
 * box's TextChanged handler strips characters that a file name cannot hold and sets which action
 * buttons are enabled. After each successful import or removal, the name list is rebuilt from
 * disk. The manager must be assigned before the list is first filled, because the list is read
 * from the manager's root.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base.Services;
using static TelbeRen.ValiFrame.Base.Services.UserInteraction;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct {
	/// <summary>
	/// Dialog for adding, updating and removing BIST training settings, each stored as a
	/// subdirectory of the manager's settings root.
	/// </summary>
	public class ConfigureBistTrainingForm : Form {

		/// <summary>
		/// Supplies the settings root, the default and existence checks, and the import and remove
		/// operations. Set once, in the constructor.
		/// </summary>
		private JBertBistActivationManager m_Manager;

		private IContainer components;
		private Label descriptionLabel;
		private Button ImportSettingButton;
		private ComboBox SettingNameComboBox;
		private ComboBox DataRateComboBox;
		private Label SettingNameLabel;
		private Label DataRateLabel;
		private Button CloseButton;
		private Button RemoveSettingButton;

		public ConfigureBistTrainingForm(JBertBistActivationManager manager) {

			// The controls are created here, so this call must come before any control is touched
			// below.
			InitializeComponent();

			m_Manager = manager;
			UpdateSettingNameComboBoxItems();
			// Starting with no name keeps both buttons disabled until the user types or picks one.
			SettingNameComboBox.Text = "";

			DataRateComboBox.Items.Add(Conversion.DataRateEnumToString(DataRateE.DataRate1_5G));
			DataRateComboBox.Items.Add(Conversion.DataRateEnumToString(DataRateE.DataRate3G));
			DataRateComboBox.Items.Add(Conversion.DataRateEnumToString(DataRateE.DataRate6G));
			// The list is DropDownList, so this text must match an added item exactly.
			DataRateComboBox.Text = Conversion.DataRateEnumToString(DataRateE.DataRate1_5G);
		}

		/// <summary>
		/// Reads the disk again on each call, so the list shows the latest imports and removals.
		/// Directory.GetDirectories throws if the root directory does not exist.
		/// </summary>
		private void UpdateSettingNameComboBoxItems() {
			SettingNameComboBox.Items.Clear();
			foreach (string directoryName in Directory.GetDirectories(m_Manager.SataBistSettingsRoot)) {
				// Keeps only the last path segment, so items are bare setting names.
				SettingNameComboBox.Items.Add(directoryName.Substring(directoryName.LastIndexOf(Path.DirectorySeparatorChar) + 1));
			}
		}

		private void SettingNameComboBox_TextChanged(object sender, EventArgs e) {
			string text = SettingNameComboBox.Text;

			// The name is a folder name: path characters such as '/' would make it a folder in
			// another setting's folder.
			char[] invalidChars = Path.GetInvalidFileNameChars();
			// Writing Text back re-raises TextChanged, so the return leaves the button states to
			// the second pass with cleaned text. For example, "ab|c" becomes "abc".
			if (text.IndexOfAny(invalidChars) != -1) {
				// Splitting on every invalid character and joining the pieces drops those
				// characters and keeps the rest in order.
				string newText = string.Concat(text.Split(invalidChars));
				SettingNameComboBox.Text = newText;
				return;
			}

			bool notEmpty = !string.IsNullOrEmpty(text);
			// Both buttons stay disabled for any name that the manager reports as a default
			// setting.
			bool notDefaultSetting = !m_Manager.IsDefaultSetting(text);

			// Remove needs an existing setting, while Import also accepts a new name.
			RemoveSettingButton.Enabled = notEmpty && notDefaultSetting && m_Manager.SettingExists(text);
			ImportSettingButton.Enabled = notEmpty && notDefaultSetting;
		}

		private void ImportSettingButton_Click(object sender, EventArgs e) {
			string name = SettingNameComboBox.Text;
			if (string.IsNullOrEmpty(name)) {
				UserInteraction.ShowMessage("There is no name selected for the setting.\nPlease enter a new setting name or select an existing one to add the imported data to!", "No Setting Name");
				return;
			}

			// The rate is passed as the display string of the chosen item, the same text that the
			// constructor built through Conversion.
			if (m_Manager.ImportSetting(name, DataRateComboBox.Text)) {
				UserInteraction.ShowMessage("Successfully imported data for \"" + name + "\" with data rate " + DataRateComboBox.Text + ".", "Import Successful");
				UpdateSettingNameComboBoxItems();
				// Restoring the same name raises no TextChanged, so the check is run again here; it
				// now enables Remove because the setting exists.
				SettingNameComboBox.Text = name;
				SettingNameComboBox_TextChanged(SettingNameComboBox, EventArgs.Empty);
			} else {
				UserInteraction.ShowMessage("Importing data for \"" + name + "\" with data rate " + DataRateComboBox.Text + " failed.\nPossible reasons:\n - N4903B set to offline in the StationConfigurator\n - Sequence in the N4903B uses Aux Data in 'Second Channel' mode", "Import Failed");
			}
		}

		private void RemoveSettingButton_Click(object sender, EventArgs e) {
			string name = SettingNameComboBox.Text;
			if (string.IsNullOrEmpty(name)) {
				UserInteraction.ShowMessage("There is no setting selected.\nPlease select a setting for removal before clicking the 'Remove' button!", "No Setting Selected");
				return;
			}

			// On failure, the list and the typed name are left as they were, so the user can try
			// again.
			if (m_Manager.RemoveSetting(name)) {
				UserInteraction.ShowMessage("Successfully removed data for \"" + name + "\".", "Remove Successful");
				UpdateSettingNameComboBoxItems();
				// An empty name disables both buttons.
				SettingNameComboBox.Text = "";
			} else {
				UserInteraction.ShowMessage("Removing data for \"" + name + "\" failed.", "Remove Failed");
			}
		}

		private void CloseButton_Click(object sender, EventArgs e) {
			Close();
		}

		protected override void Dispose(bool disposing) {
			// The base Form disposes its child controls. The only extra work here is for the
			// designer's component container, which can be null.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout for a fixed-size dialog. Both action buttons start disabled, and only the
		/// TextChanged handler enables them. DataRateComboBox is a DropDownList, so the user can
		/// only pick one of the rates added in the constructor.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigureBistTrainingForm));
			descriptionLabel = new Label();
			ImportSettingButton = new Button();
			SettingNameComboBox = new ComboBox();
			DataRateComboBox = new ComboBox();
			SettingNameLabel = new Label();
			DataRateLabel = new Label();
			CloseButton = new Button();
			RemoveSettingButton = new Button();
			SuspendLayout();
			//
			// descriptionLabel
			//
			descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			descriptionLabel.Location = new Point(12, 9);
			descriptionLabel.Name = "descriptionLabel";
			descriptionLabel.Size = new Size(312, 117);
			descriptionLabel.TabIndex = 0;
			descriptionLabel.Text = resources.GetString("descriptionLabel.Text");
			//
			// ImportSettingButton
			//
			ImportSettingButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			ImportSettingButton.Enabled = false;
			ImportSettingButton.Location = new Point(118, 183);
			ImportSettingButton.Name = "ImportSettingButton";
			ImportSettingButton.Size = new Size(100, 32);
			ImportSettingButton.TabIndex = 4;
			ImportSettingButton.Text = "Import Setting";
			ImportSettingButton.UseVisualStyleBackColor = true;
			ImportSettingButton.Click += new EventHandler(ImportSettingButton_Click);
			//
			// SettingNameComboBox
			//
			SettingNameComboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			SettingNameComboBox.FormattingEnabled = true;
			SettingNameComboBox.Location = new Point(118, 129);
			SettingNameComboBox.Name = "SettingNameComboBox";
			SettingNameComboBox.Size = new Size(206, 21);
			SettingNameComboBox.TabIndex = 1;
			SettingNameComboBox.TextChanged += new EventHandler(SettingNameComboBox_TextChanged);
			//
			// DataRateComboBox
			//
			DataRateComboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			DataRateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			DataRateComboBox.FormattingEnabled = true;
			DataRateComboBox.Location = new Point(118, 156);
			DataRateComboBox.Name = "DataRateComboBox";
			DataRateComboBox.Size = new Size(206, 21);
			DataRateComboBox.TabIndex = 2;
			//
			// SettingNameLabel
			//
			SettingNameLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			SettingNameLabel.AutoSize = true;
			SettingNameLabel.Location = new Point(38, 132);
			SettingNameLabel.Name = "SettingNameLabel";
			SettingNameLabel.Size = new Size(74, 13);
			SettingNameLabel.TabIndex = 5;
			SettingNameLabel.Text = "Setting Name:";
			//
			// DataRateLabel
			//
			DataRateLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			DataRateLabel.AutoSize = true;
			DataRateLabel.Location = new Point(53, 159);
			DataRateLabel.Name = "DataRateLabel";
			DataRateLabel.Size = new Size(59, 13);
			DataRateLabel.TabIndex = 7;
			DataRateLabel.Text = "Data Rate:";
			//
			// CloseButton
			//
			CloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			CloseButton.Location = new Point(224, 183);
			CloseButton.Name = "CloseButton";
			CloseButton.Size = new Size(100, 32);
			CloseButton.TabIndex = 5;
			CloseButton.Text = "Close";
			CloseButton.UseVisualStyleBackColor = true;
			CloseButton.Click += new EventHandler(CloseButton_Click);
			//
			// RemoveSettingButton
			//
			RemoveSettingButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			RemoveSettingButton.Enabled = false;
			RemoveSettingButton.Location = new Point(12, 183);
			RemoveSettingButton.Name = "RemoveSettingButton";
			RemoveSettingButton.Size = new Size(100, 32);
			RemoveSettingButton.TabIndex = 3;
			RemoveSettingButton.Text = "Remove Setting";
			RemoveSettingButton.UseVisualStyleBackColor = true;
			RemoveSettingButton.Click += new EventHandler(RemoveSettingButton_Click);
			//
			// ConfigureBistTrainingForm
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(335, 227);
			Controls.Add(RemoveSettingButton);
			Controls.Add(CloseButton);
			Controls.Add(DataRateLabel);
			Controls.Add(SettingNameLabel);
			Controls.Add(DataRateComboBox);
			Controls.Add(SettingNameComboBox);
			Controls.Add(ImportSettingButton);
			Controls.Add(descriptionLabel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ConfigureBistTrainingForm";
			Text = "Manage BIST Training Sequences";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
