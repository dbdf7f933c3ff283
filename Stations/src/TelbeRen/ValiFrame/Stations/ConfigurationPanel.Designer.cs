namespace TelbeRen.ValiFrame.Stations
{
    partial class ConfigurationPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ConfigPictureBox = new System.Windows.Forms.PictureBox();
            this.ErrorDetectorLabel = new System.Windows.Forms.Label();
            this.ErrorDetectorComboBox = new System.Windows.Forms.ComboBox();
            this.BistControlLabel = new System.Windows.Forms.Label();
            this.BistControlComboBox = new System.Windows.Forms.ComboBox();
            this.PowerSwitchComboBox = new System.Windows.Forms.ComboBox();
            this.PowerSwitchLabel = new System.Windows.Forms.Label();
            this.DataGeneratorComboBox = new System.Windows.Forms.ComboBox();
            this.DataGeneratorLabel = new System.Windows.Forms.Label();
            this.DataGeneratorPictureBox = new System.Windows.Forms.PictureBox();
            this.ScopePictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ConfigPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGeneratorPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScopePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // ConfigPictureBox
            // 
            this.ConfigPictureBox.BackColor = System.Drawing.Color.White;
            this.ConfigPictureBox.Location = new System.Drawing.Point(320, 20);
            this.ConfigPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.ConfigPictureBox.Name = "ConfigPictureBox";
            this.ConfigPictureBox.Size = new System.Drawing.Size(513, 273);
            this.ConfigPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ConfigPictureBox.TabIndex = 2;
            this.ConfigPictureBox.TabStop = false;
            // 
            // ErrorDetectorLabel
            // 
            this.ErrorDetectorLabel.AutoSize = true;
            this.ErrorDetectorLabel.Location = new System.Drawing.Point(4, 57);
            this.ErrorDetectorLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ErrorDetectorLabel.Name = "ErrorDetectorLabel";
            this.ErrorDetectorLabel.Size = new System.Drawing.Size(102, 17);
            this.ErrorDetectorLabel.TabIndex = 3;
            this.ErrorDetectorLabel.Text = "Error Detector:";
            // 
            // ErrorDetectorComboBox
            // 
            this.ErrorDetectorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ErrorDetectorComboBox.FormattingEnabled = true;
            this.ErrorDetectorComboBox.Location = new System.Drawing.Point(123, 53);
            this.ErrorDetectorComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.ErrorDetectorComboBox.Name = "ErrorDetectorComboBox";
            this.ErrorDetectorComboBox.Size = new System.Drawing.Size(188, 24);
            this.ErrorDetectorComboBox.TabIndex = 4;
            this.ErrorDetectorComboBox.SelectionChangeCommitted += new System.EventHandler(this.ErrorDetectorComboBox_SelectionChangeCommitted);
            // 
            // BistControlLabel
            // 
            this.BistControlLabel.AutoSize = true;
            this.BistControlLabel.Location = new System.Drawing.Point(4, 90);
            this.BistControlLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.BistControlLabel.Name = "BistControlLabel";
            this.BistControlLabel.Size = new System.Drawing.Size(91, 17);
            this.BistControlLabel.TabIndex = 5;
            this.BistControlLabel.Text = "BIST Control:";
            // 
            // BistControlComboBox
            // 
            this.BistControlComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BistControlComboBox.FormattingEnabled = true;
            this.BistControlComboBox.Location = new System.Drawing.Point(123, 86);
            this.BistControlComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.BistControlComboBox.Name = "BistControlComboBox";
            this.BistControlComboBox.Size = new System.Drawing.Size(188, 24);
            this.BistControlComboBox.TabIndex = 6;
            this.BistControlComboBox.SelectionChangeCommitted += new System.EventHandler(this.RxBistControlComboBox_SelectionChangeCommitted);
            // 
            // PowerSwitchComboBox
            // 
            this.PowerSwitchComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PowerSwitchComboBox.FormattingEnabled = true;
            this.PowerSwitchComboBox.Location = new System.Drawing.Point(123, 234);
            this.PowerSwitchComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.PowerSwitchComboBox.Name = "PowerSwitchComboBox";
            this.PowerSwitchComboBox.Size = new System.Drawing.Size(188, 24);
            this.PowerSwitchComboBox.TabIndex = 10;
            this.PowerSwitchComboBox.SelectionChangeCommitted += new System.EventHandler(this.PowerSwitchComboBox_SelectionChangeCommitted);
            // 
            // PowerSwitchLabel
            // 
            this.PowerSwitchLabel.AutoSize = true;
            this.PowerSwitchLabel.Location = new System.Drawing.Point(4, 238);
            this.PowerSwitchLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PowerSwitchLabel.Name = "PowerSwitchLabel";
            this.PowerSwitchLabel.Size = new System.Drawing.Size(95, 17);
            this.PowerSwitchLabel.TabIndex = 9;
            this.PowerSwitchLabel.Text = "Power Switch:";
            // 
            // DataGeneratorComboBox
            // 
            this.DataGeneratorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DataGeneratorComboBox.FormattingEnabled = true;
            this.DataGeneratorComboBox.Location = new System.Drawing.Point(123, 20);
            this.DataGeneratorComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.DataGeneratorComboBox.Name = "DataGeneratorComboBox";
            this.DataGeneratorComboBox.Size = new System.Drawing.Size(188, 24);
            this.DataGeneratorComboBox.TabIndex = 2;
            this.DataGeneratorComboBox.SelectionChangeCommitted += new System.EventHandler(this.DataGeneratorComboBox_SelectionChangeCommitted);
            // 
            // DataGeneratorLabel
            // 
            this.DataGeneratorLabel.AutoSize = true;
            this.DataGeneratorLabel.Location = new System.Drawing.Point(4, 23);
            this.DataGeneratorLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.DataGeneratorLabel.Name = "DataGeneratorLabel";
            this.DataGeneratorLabel.Size = new System.Drawing.Size(111, 17);
            this.DataGeneratorLabel.TabIndex = 1;
            this.DataGeneratorLabel.Text = "Data Generator:";
            // 
            // DataGeneratorPictureBox
            // 
            this.DataGeneratorPictureBox.BackColor = System.Drawing.Color.White;
            this.DataGeneratorPictureBox.Location = new System.Drawing.Point(348, 121);
            this.DataGeneratorPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.DataGeneratorPictureBox.Name = "DataGeneratorPictureBox";
            this.DataGeneratorPictureBox.Size = new System.Drawing.Size(213, 103);
            this.DataGeneratorPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.DataGeneratorPictureBox.TabIndex = 11;
            this.DataGeneratorPictureBox.TabStop = false;
            // 
            // ScopePictureBox
            // 
            this.ScopePictureBox.BackColor = System.Drawing.Color.White;
            this.ScopePictureBox.Location = new System.Drawing.Point(593, 101);
            this.ScopePictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.ScopePictureBox.Name = "ScopePictureBox";
            this.ScopePictureBox.Size = new System.Drawing.Size(213, 123);
            this.ScopePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ScopePictureBox.TabIndex = 12;
            this.ScopePictureBox.TabStop = false;
            // 
            // ConfigurationPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ScopePictureBox);
            this.Controls.Add(this.DataGeneratorPictureBox);
            this.Controls.Add(this.DataGeneratorComboBox);
            this.Controls.Add(this.DataGeneratorLabel);
            this.Controls.Add(this.PowerSwitchComboBox);
            this.Controls.Add(this.PowerSwitchLabel);
            this.Controls.Add(this.BistControlComboBox);
            this.Controls.Add(this.BistControlLabel);
            this.Controls.Add(this.ErrorDetectorComboBox);
            this.Controls.Add(this.ErrorDetectorLabel);
            this.Controls.Add(this.ConfigPictureBox);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ConfigurationPanel";
            this.Size = new System.Drawing.Size(849, 318);
            ((System.ComponentModel.ISupportInitialize)(this.ConfigPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGeneratorPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScopePictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox ConfigPictureBox;
        private System.Windows.Forms.Label ErrorDetectorLabel;
        private System.Windows.Forms.ComboBox ErrorDetectorComboBox;
        private System.Windows.Forms.Label BistControlLabel;
        private System.Windows.Forms.ComboBox BistControlComboBox;
        private System.Windows.Forms.ComboBox PowerSwitchComboBox;
        private System.Windows.Forms.Label PowerSwitchLabel;
        private System.Windows.Forms.ComboBox DataGeneratorComboBox;
        private System.Windows.Forms.Label DataGeneratorLabel;
        private System.Windows.Forms.PictureBox DataGeneratorPictureBox;
        private System.Windows.Forms.PictureBox ScopePictureBox;
    }
}
