namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    partial class ConfigureDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SataTypeLabel = new System.Windows.Forms.Label();
            this.SataTypeComboBox = new System.Windows.Forms.ComboBox();
            this.GenerationLabel = new System.Windows.Forms.Label();
            this.GenerationComboBox = new System.Windows.Forms.ComboBox();
            this.InterfaceLabel = new System.Windows.Forms.Label();
            this.InterfaceComboBox = new System.Windows.Forms.ComboBox();
            this.SpecVersionLabel = new System.Windows.Forms.Label();
            this.SpecVersionComboBox = new System.Windows.Forms.ComboBox();
            this.ParametersButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.CancelDialogButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SataTypeLabel
            // 
            this.SataTypeLabel.AutoSize = true;
            this.SataTypeLabel.Location = new System.Drawing.Point(12, 18);
            this.SataTypeLabel.Name = "SataTypeLabel";
            this.SataTypeLabel.Size = new System.Drawing.Size(100, 13);
            this.SataTypeLabel.TabIndex = 0;
            this.SataTypeLabel.Text = "SATA Type:";
            // 
            // SataTypeComboBox
            // 
            this.SataTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SataTypeComboBox.FormattingEnabled = true;
            this.SataTypeComboBox.Location = new System.Drawing.Point(130, 15);
            this.SataTypeComboBox.Name = "SataTypeComboBox";
            this.SataTypeComboBox.Size = new System.Drawing.Size(150, 21);
            this.SataTypeComboBox.TabIndex = 1;
            // 
            // GenerationLabel
            // 
            this.GenerationLabel.AutoSize = true;
            this.GenerationLabel.Location = new System.Drawing.Point(12, 50);
            this.GenerationLabel.Name = "GenerationLabel";
            this.GenerationLabel.Size = new System.Drawing.Size(100, 13);
            this.GenerationLabel.TabIndex = 2;
            this.GenerationLabel.Text = "SATA Generation:";
            // 
            // GenerationComboBox
            // 
            this.GenerationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GenerationComboBox.FormattingEnabled = true;
            this.GenerationComboBox.Location = new System.Drawing.Point(130, 47);
            this.GenerationComboBox.Name = "GenerationComboBox";
            this.GenerationComboBox.Size = new System.Drawing.Size(150, 21);
            this.GenerationComboBox.TabIndex = 3;
            // 
            // InterfaceLabel
            // 
            this.InterfaceLabel.AutoSize = true;
            this.InterfaceLabel.Location = new System.Drawing.Point(12, 82);
            this.InterfaceLabel.Name = "InterfaceLabel";
            this.InterfaceLabel.Size = new System.Drawing.Size(100, 13);
            this.InterfaceLabel.TabIndex = 4;
            this.InterfaceLabel.Text = "SATA Interface:";
            // 
            // InterfaceComboBox
            // 
            this.InterfaceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.InterfaceComboBox.FormattingEnabled = true;
            this.InterfaceComboBox.Location = new System.Drawing.Point(130, 79);
            this.InterfaceComboBox.Name = "InterfaceComboBox";
            this.InterfaceComboBox.Size = new System.Drawing.Size(150, 21);
            this.InterfaceComboBox.TabIndex = 5;
            // 
            // SpecVersionLabel
            // 
            this.SpecVersionLabel.AutoSize = true;
            this.SpecVersionLabel.Location = new System.Drawing.Point(12, 114);
            this.SpecVersionLabel.Name = "SpecVersionLabel";
            this.SpecVersionLabel.Size = new System.Drawing.Size(100, 13);
            this.SpecVersionLabel.TabIndex = 6;
            this.SpecVersionLabel.Text = "SATA Spec Version:";
            // 
            // SpecVersionComboBox
            // 
            this.SpecVersionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SpecVersionComboBox.FormattingEnabled = true;
            this.SpecVersionComboBox.Location = new System.Drawing.Point(130, 111);
            this.SpecVersionComboBox.Name = "SpecVersionComboBox";
            this.SpecVersionComboBox.Size = new System.Drawing.Size(150, 21);
            this.SpecVersionComboBox.TabIndex = 7;
            // 
            // ParametersButton
            // 
            this.ParametersButton.Location = new System.Drawing.Point(12, 148);
            this.ParametersButton.Name = "ParametersButton";
            this.ParametersButton.Size = new System.Drawing.Size(75, 23);
            this.ParametersButton.TabIndex = 8;
            this.ParametersButton.Text = "Parameters...";
            this.ParametersButton.UseVisualStyleBackColor = true;
            this.ParametersButton.Click += new System.EventHandler(this.ParametersButton_Click);
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(124, 148);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 9;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // CancelDialogButton
            // 
            this.CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelDialogButton.Location = new System.Drawing.Point(205, 148);
            this.CancelDialogButton.Name = "CancelDialogButton";
            this.CancelDialogButton.Size = new System.Drawing.Size(75, 23);
            this.CancelDialogButton.TabIndex = 10;
            this.CancelDialogButton.Text = "Cancel";
            this.CancelDialogButton.UseVisualStyleBackColor = true;
            // 
            // ConfigureDialog
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelDialogButton;
            this.ClientSize = new System.Drawing.Size(294, 183);
            this.Controls.Add(this.SpecVersionLabel);
            this.Controls.Add(this.SpecVersionComboBox);
            this.Controls.Add(this.InterfaceLabel);
            this.Controls.Add(this.InterfaceComboBox);
            this.Controls.Add(this.GenerationLabel);
            this.Controls.Add(this.GenerationComboBox);
            this.Controls.Add(this.SataTypeLabel);
            this.Controls.Add(this.SataTypeComboBox);
            this.Controls.Add(this.CancelDialogButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.ParametersButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure DUT";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label SataTypeLabel;
        private System.Windows.Forms.ComboBox SataTypeComboBox;
        private System.Windows.Forms.Label GenerationLabel;
        private System.Windows.Forms.ComboBox GenerationComboBox;
        private System.Windows.Forms.Label InterfaceLabel;
        private System.Windows.Forms.ComboBox InterfaceComboBox;
        private System.Windows.Forms.Label SpecVersionLabel;
        private System.Windows.Forms.ComboBox SpecVersionComboBox;
        private System.Windows.Forms.Button ParametersButton;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button CancelDialogButton;
    }
}
