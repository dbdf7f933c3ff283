/*
 * A modal settings dialog for InfiniiSim RX calibration. It exposes one checkbox and three
 * transfer-function file paths as properties, so a caller can fill them in before showing the
 * dialog and read them back afterwards. Checking the embed box enables the two custom-channel path
 * boxes. When either of those boxes loses focus, its text is rewritten through the product's
 * ToRootedTf4FilePath. OK sets DialogResult, and the hidden control box leaves that button as the
 * visible way to close.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public class InfiniiSimCalSettingsForm : Form
    {
        /// <summary>
        /// Used only by the Validating handlers; if it is null, validating either path box throws.
        /// </summary>
        private SataProduct m_Product;

        public InfiniiSimCalSettingsForm(SataProduct product)
        {
            InitializeComponent();
            this.ControlBox = false;
            m_Product = product;
        }

        /// <summary>
        /// Setting a different value raises CheckedChanged, so the path boxes' enabled state
        /// follows the new value.
        /// </summary>
        public bool EmbedCustomChannel
        {
            get
            {
                return this.EmbedCustomChannelCheckBox.Checked;
            }
            set
            {
                this.EmbedCustomChannelCheckBox.Checked = value;
            }
        }

        public string CustomChannelTransferFunctionFile
        {
            get
            {
                return this.CustomChannelTransferFunctionFileTextBox.Text;
            }
            set
            {
                this.CustomChannelTransferFunctionFileTextBox.Text = value;
            }
        }

        public string CustomChannelPlusCicTransferFunctionFile
        {
            get
            {
                return this.CustomChannelPlusCicTransferFunctionFileTextBox.Text;
            }
            set
            {
                this.CustomChannelPlusCicTransferFunctionFileTextBox.Text = value;
            }
        }

        /// <summary>
        /// Nothing in this form ever enables this box, so only code sets its text, and that text is
        /// never rooted.
        /// </summary>
        public string CicTransferFunctionFile
        {
            get
            {
                return this.CicTransferFunctionFileTextBox.Text;
            }
            set
            {
                this.CicTransferFunctionFileTextBox.Text = value;
            }
        }

        #region Event Handlers
        private void EmbedCustomChannelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Both boxes start disabled in InitializeComponent, which matches the checkbox
            // starting unchecked.
            this.CustomChannelTransferFunctionFileTextBox.Enabled = this.EmbedCustomChannelCheckBox.Checked;
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Enabled = this.EmbedCustomChannelCheckBox.Checked;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Assigning DialogResult on a form shown with ShowDialog closes it.
            DialogResult = DialogResult.OK;
        }

        private void CustomChannelTransferFunctionFileTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Validating runs as focus leaves the box, so the getter returns the rooted path
            // rather than the typed text; e.Cancel is never set, so focus always moves on.
            this.CustomChannelTransferFunctionFileTextBox.Text = m_Product.ToRootedTf4FilePath(this.CustomChannelTransferFunctionFileTextBox.Text);
        }

        private void CustomChannelTransferFunctionFileTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // With the arguments forward, tab stops only, nested and wrap, this acts like pressing
            // Tab, so Enter also triggers the rooting in Validating.
            if (e.KeyCode == Keys.Enter)
                this.CustomChannelTransferFunctionFileTextBox.Parent.SelectNextControl(this.CustomChannelTransferFunctionFileTextBox, true, true, true, true);
        }

        private void CustomChannelPlusCicTransferFunctionFileTextBox_Validating(object sender, CancelEventArgs e)
        {
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Text = m_Product.ToRootedTf4FilePath(this.CustomChannelPlusCicTransferFunctionFileTextBox.Text);
        }
        
        private void CustomChannelPlusCicTransferFunctionFileTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Parent here is the group box, so the search for the next control runs among the
            // group's children.
            if (e.KeyCode == Keys.Enter)
                this.CustomChannelPlusCicTransferFunctionFileTextBox.Parent.SelectNextControl(this.CustomChannelPlusCicTransferFunctionFileTextBox, true, true, true, true);
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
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
        /// Builds the layout and wires the CheckedChanged, KeyDown, Validating and Click handlers
        /// the logic above depends on.
        /// </summary>
        private void InitializeComponent()
        {
            this.EmbedCustomChannelCheckBox = new System.Windows.Forms.CheckBox();
            this.CustomChannelTransferFunctionFileTextBox = new System.Windows.Forms.TextBox();
            this.CustomChannelTransferFunctionFileLabel = new System.Windows.Forms.Label();
            this.CustomChannelPlusCicTransferFunctionFileLabel = new System.Windows.Forms.Label();
            this.CustomChannelPlusCicTransferFunctionFileTextBox = new System.Windows.Forms.TextBox();
            this.CicTransferFunctionFileLabel = new System.Windows.Forms.Label();
            this.CicTransferFunctionFileTextBox = new System.Windows.Forms.TextBox();
            this.Gen3UHostGroupBox = new System.Windows.Forms.GroupBox();
            this.OkButton = new System.Windows.Forms.Button();

            this.Gen3UHostGroupBox.SuspendLayout();
            this.SuspendLayout();

            // EmbedCustomChannelCheckBox
            this.EmbedCustomChannelCheckBox.AutoSize = true;
            this.EmbedCustomChannelCheckBox.Location = new System.Drawing.Point(12, 12);
            this.EmbedCustomChannelCheckBox.Name = "EmbedCustomChannelCheckBox";
            this.EmbedCustomChannelCheckBox.Size = new System.Drawing.Size(139, 17);
            this.EmbedCustomChannelCheckBox.TabIndex = 0;
            this.EmbedCustomChannelCheckBox.Text = "Embed Custom Channel";
            this.EmbedCustomChannelCheckBox.UseVisualStyleBackColor = true;
            this.EmbedCustomChannelCheckBox.CheckedChanged += new System.EventHandler(this.EmbedCustomChannelCheckBox_CheckedChanged);

            // CustomChannelTransferFunctionFileTextBox
            this.CustomChannelTransferFunctionFileTextBox.Enabled = false;
            this.CustomChannelTransferFunctionFileTextBox.Location = new System.Drawing.Point(12, 54);
            this.CustomChannelTransferFunctionFileTextBox.Name = "CustomChannelTransferFunctionFileTextBox";
            this.CustomChannelTransferFunctionFileTextBox.Size = new System.Drawing.Size(280, 20);
            this.CustomChannelTransferFunctionFileTextBox.TabIndex = 1;
            this.CustomChannelTransferFunctionFileTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CustomChannelTransferFunctionFileTextBox_KeyDown);
            this.CustomChannelTransferFunctionFileTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.CustomChannelTransferFunctionFileTextBox_Validating);

            // CustomChannelTransferFunctionFileLabel
            this.CustomChannelTransferFunctionFileLabel.AutoSize = true;
            this.CustomChannelTransferFunctionFileLabel.Location = new System.Drawing.Point(12, 35);
            this.CustomChannelTransferFunctionFileLabel.Margin = new System.Windows.Forms.Padding(3);
            this.CustomChannelTransferFunctionFileLabel.Name = "CustomChannelTransferFunctionFileLabel";
            this.CustomChannelTransferFunctionFileLabel.Size = new System.Drawing.Size(189, 13);
            this.CustomChannelTransferFunctionFileLabel.TabIndex = 2;
            this.CustomChannelTransferFunctionFileLabel.Text = "Custom Channel Transfer Function File";

            // CustomChannelPlusCicTransferFunctionFileLabel
            this.CustomChannelPlusCicTransferFunctionFileLabel.AutoSize = true;
            this.CustomChannelPlusCicTransferFunctionFileLabel.Location = new System.Drawing.Point(6, 19);
            this.CustomChannelPlusCicTransferFunctionFileLabel.Margin = new System.Windows.Forms.Padding(3);
            this.CustomChannelPlusCicTransferFunctionFileLabel.Name = "CustomChannelPlusCicTransferFunctionFileLabel";
            this.CustomChannelPlusCicTransferFunctionFileLabel.Size = new System.Drawing.Size(218, 13);
            this.CustomChannelPlusCicTransferFunctionFileLabel.TabIndex = 4;
            this.CustomChannelPlusCicTransferFunctionFileLabel.Text = "Custom Channel + CIC Transfer Function File";

            // CustomChannelPlusCicTransferFunctionFileTextBox
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Enabled = false;
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Location = new System.Drawing.Point(6, 38);
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Name = "CustomChannelPlusCicTransferFunctionFileTextBox";
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Size = new System.Drawing.Size(260, 20);
            this.CustomChannelPlusCicTransferFunctionFileTextBox.TabIndex = 3;
            this.CustomChannelPlusCicTransferFunctionFileTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CustomChannelPlusCicTransferFunctionFileTextBox_KeyDown);
            this.CustomChannelPlusCicTransferFunctionFileTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.CustomChannelPlusCicTransferFunctionFileTextBox_Validating);

            // CicTransferFunctionFileLabel
            this.CicTransferFunctionFileLabel.AutoSize = true;
            this.CicTransferFunctionFileLabel.Location = new System.Drawing.Point(6, 64);
            this.CicTransferFunctionFileLabel.Margin = new System.Windows.Forms.Padding(3);
            this.CicTransferFunctionFileLabel.Name = "CicTransferFunctionFileLabel";
            this.CicTransferFunctionFileLabel.Size = new System.Drawing.Size(129, 13);
            this.CicTransferFunctionFileLabel.TabIndex = 6;
            this.CicTransferFunctionFileLabel.Text = "CIC Transfer Function File";

            // CicTransferFunctionFileTextBox
            this.CicTransferFunctionFileTextBox.Enabled = false;
            this.CicTransferFunctionFileTextBox.Location = new System.Drawing.Point(6, 83);
            this.CicTransferFunctionFileTextBox.Name = "CicTransferFunctionFileTextBox";
            this.CicTransferFunctionFileTextBox.Size = new System.Drawing.Size(260, 20);
            this.CicTransferFunctionFileTextBox.TabIndex = 5;

            // Gen3UHostGroupBox
            this.Gen3UHostGroupBox.Controls.Add(this.CustomChannelPlusCicTransferFunctionFileLabel);
            this.Gen3UHostGroupBox.Controls.Add(this.CicTransferFunctionFileLabel);
            this.Gen3UHostGroupBox.Controls.Add(this.CustomChannelPlusCicTransferFunctionFileTextBox);
            this.Gen3UHostGroupBox.Controls.Add(this.CicTransferFunctionFileTextBox);
            this.Gen3UHostGroupBox.Location = new System.Drawing.Point(12, 80);
            this.Gen3UHostGroupBox.Name = "Gen3UHostGroupBox";
            this.Gen3UHostGroupBox.Size = new System.Drawing.Size(280, 116);
            this.Gen3UHostGroupBox.TabIndex = 7;
            this.Gen3UHostGroupBox.TabStop = false;
            this.Gen3UHostGroupBox.Text = "Gen3 UHost";

            // OkButton
            this.OkButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.OkButton.Location = new System.Drawing.Point(202, 202);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(90, 36);
            this.OkButton.TabIndex = 8;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += this.OkButton_Click;

            // InfiniiSimCalSettingsForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(296, 241);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.Gen3UHostGroupBox);
            this.Controls.Add(this.CustomChannelTransferFunctionFileLabel);
            this.Controls.Add(this.CustomChannelTransferFunctionFileTextBox);
            this.Controls.Add(this.EmbedCustomChannelCheckBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfiniiSimCalSettingsForm";
            this.ShowIcon = false;
            this.Text = "RX Cal InfiniiSim Settings";

            this.Gen3UHostGroupBox.ResumeLayout(false);
            this.Gen3UHostGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox EmbedCustomChannelCheckBox;
        private System.Windows.Forms.TextBox CustomChannelTransferFunctionFileTextBox;
        private System.Windows.Forms.Label CustomChannelTransferFunctionFileLabel;
        private System.Windows.Forms.Label CustomChannelPlusCicTransferFunctionFileLabel;
        private System.Windows.Forms.TextBox CustomChannelPlusCicTransferFunctionFileTextBox;
        private System.Windows.Forms.Label CicTransferFunctionFileLabel;
        private System.Windows.Forms.TextBox CicTransferFunctionFileTextBox;
        private System.Windows.Forms.GroupBox Gen3UHostGroupBox;
        private System.Windows.Forms.Button OkButton;

        #endregion
    }
}
