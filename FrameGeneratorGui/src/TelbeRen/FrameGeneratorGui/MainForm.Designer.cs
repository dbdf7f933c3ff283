namespace TelbeRen.FrameGeneratorGui
{
    partial class MainForm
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
            this.GeneratorPanel = new System.Windows.Forms.Panel();
            this.ChannelLabel = new System.Windows.Forms.Label();
            this.ChannelComboBox = new System.Windows.Forms.ComboBox();
            this.LsGenCheckBox = new System.Windows.Forms.CheckBox();
            this.TargetLabel = new System.Windows.Forms.Label();
            this.TargetComboBox = new System.Windows.Forms.ComboBox();
            this.LevelTrackBar = new TelbeRen.FrameGeneratorGui.FloatTrackBar();
            this.LevelsLabel = new System.Windows.Forms.Label();
            this.TerminatedCheckBox = new System.Windows.Forms.CheckBox();
            this.TerminationVoltageCheckBox = new System.Windows.Forms.CheckBox();
            this.AlignButton = new System.Windows.Forms.Button();
            this.DeEmphasisLabel = new System.Windows.Forms.Label();
            this.DeEmphasisNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.PreShootLabel = new System.Windows.Forms.Label();
            this.PreShootNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.ForceAmplitudeCheckBox = new System.Windows.Forms.CheckBox();
            this.ForceAmplitudeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.InfoButton = new System.Windows.Forms.Button();
            this.GeneratorPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LevelTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DeEmphasisNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PreShootNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ForceAmplitudeNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // GeneratorPanel
            // 
            this.GeneratorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GeneratorPanel.Controls.Add(this.ChannelLabel);
            this.GeneratorPanel.Controls.Add(this.ChannelComboBox);
            this.GeneratorPanel.Controls.Add(this.LsGenCheckBox);
            this.GeneratorPanel.Controls.Add(this.TargetLabel);
            this.GeneratorPanel.Controls.Add(this.TargetComboBox);
            this.GeneratorPanel.Controls.Add(this.LevelTrackBar);
            this.GeneratorPanel.Controls.Add(this.LevelsLabel);
            this.GeneratorPanel.Controls.Add(this.TerminatedCheckBox);
            this.GeneratorPanel.Controls.Add(this.TerminationVoltageCheckBox);
            this.GeneratorPanel.Controls.Add(this.AlignButton);
            this.GeneratorPanel.Controls.Add(this.DeEmphasisLabel);
            this.GeneratorPanel.Controls.Add(this.DeEmphasisNumericUpDown);
            this.GeneratorPanel.Controls.Add(this.PreShootLabel);
            this.GeneratorPanel.Controls.Add(this.PreShootNumericUpDown);
            this.GeneratorPanel.Controls.Add(this.ForceAmplitudeCheckBox);
            this.GeneratorPanel.Controls.Add(this.ForceAmplitudeNumericUpDown);
            this.GeneratorPanel.Location = new System.Drawing.Point(0, 0);
            this.GeneratorPanel.Name = "GeneratorPanel";
            this.GeneratorPanel.Size = new System.Drawing.Size(480, 248);
            this.GeneratorPanel.TabIndex = 0;
            // 
            // ChannelLabel
            // 
            this.ChannelLabel.Location = new System.Drawing.Point(8, 11);
            this.ChannelLabel.Name = "ChannelLabel";
            this.ChannelLabel.Size = new System.Drawing.Size(80, 16);
            this.ChannelLabel.TabIndex = 0;
            this.ChannelLabel.Text = "Channel";
            // 
            // ChannelComboBox
            // 
            this.ChannelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ChannelComboBox.Location = new System.Drawing.Point(96, 8);
            this.ChannelComboBox.Name = "ChannelComboBox";
            this.ChannelComboBox.Size = new System.Drawing.Size(200, 21);
            this.ChannelComboBox.TabIndex = 1;
            this.ChannelComboBox.SelectedIndexChanged += new System.EventHandler(this.Levels_SelectionChanged);
            // 
            // LsGenCheckBox
            // 
            this.LsGenCheckBox.Location = new System.Drawing.Point(312, 10);
            this.LsGenCheckBox.Name = "LsGenCheckBox";
            this.LsGenCheckBox.Size = new System.Drawing.Size(160, 20);
            this.LsGenCheckBox.TabIndex = 2;
            this.LsGenCheckBox.Text = "LS generator levels";
            this.LsGenCheckBox.UseVisualStyleBackColor = true;
            this.LsGenCheckBox.CheckedChanged += new System.EventHandler(this.Levels_SelectionChanged);
            // 
            // TargetLabel
            // 
            this.TargetLabel.Location = new System.Drawing.Point(8, 39);
            this.TargetLabel.Name = "TargetLabel";
            this.TargetLabel.Size = new System.Drawing.Size(80, 16);
            this.TargetLabel.TabIndex = 3;
            this.TargetLabel.Text = "Slider";
            // 
            // TargetComboBox
            // 
            this.TargetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TargetComboBox.Location = new System.Drawing.Point(96, 36);
            this.TargetComboBox.Name = "TargetComboBox";
            this.TargetComboBox.Size = new System.Drawing.Size(120, 21);
            this.TargetComboBox.TabIndex = 4;
            this.TargetComboBox.SelectedIndexChanged += new System.EventHandler(this.TargetComboBox_SelectedIndexChanged);
            // 
            // LevelTrackBar
            // 
            this.LevelTrackBar.LargeChange = 20;
            this.LevelTrackBar.Location = new System.Drawing.Point(8, 64);
            this.LevelTrackBar.Maximum = 200;
            this.LevelTrackBar.Name = "LevelTrackBar";
            this.LevelTrackBar.Size = new System.Drawing.Size(464, 45);
            this.LevelTrackBar.TabIndex = 5;
            this.LevelTrackBar.TickFrequency = 20;
            this.LevelTrackBar.Scroll += new System.EventHandler(this.LevelTrackBar_Scroll);
            // 
            // LevelsLabel
            // 
            this.LevelsLabel.Location = new System.Drawing.Point(8, 112);
            this.LevelsLabel.Name = "LevelsLabel";
            this.LevelsLabel.Size = new System.Drawing.Size(464, 16);
            this.LevelsLabel.TabIndex = 6;
            this.LevelsLabel.Text = "";
            // 
            // TerminatedCheckBox
            // 
            this.TerminatedCheckBox.AutoCheck = false;
            this.TerminatedCheckBox.Location = new System.Drawing.Point(8, 136);
            this.TerminatedCheckBox.Name = "TerminatedCheckBox";
            this.TerminatedCheckBox.Size = new System.Drawing.Size(104, 20);
            this.TerminatedCheckBox.TabIndex = 7;
            this.TerminatedCheckBox.Text = "Terminated";
            this.TerminatedCheckBox.ThreeState = true;
            this.TerminatedCheckBox.UseVisualStyleBackColor = true;
            this.TerminatedCheckBox.Click += new System.EventHandler(this.TerminatedCheckBox_Click);
            // 
            // TerminationVoltageCheckBox
            // 
            this.TerminationVoltageCheckBox.AutoCheck = false;
            this.TerminationVoltageCheckBox.Location = new System.Drawing.Point(120, 136);
            this.TerminationVoltageCheckBox.Name = "TerminationVoltageCheckBox";
            this.TerminationVoltageCheckBox.Size = new System.Drawing.Size(160, 20);
            this.TerminationVoltageCheckBox.TabIndex = 8;
            this.TerminationVoltageCheckBox.Text = "Termination voltage";
            this.TerminationVoltageCheckBox.ThreeState = true;
            this.TerminationVoltageCheckBox.UseVisualStyleBackColor = true;
            this.TerminationVoltageCheckBox.Click += new System.EventHandler(this.TerminationVoltageCheckBox_Click);
            // 
            // AlignButton
            // 
            this.AlignButton.Location = new System.Drawing.Point(352, 132);
            this.AlignButton.Name = "AlignButton";
            this.AlignButton.Size = new System.Drawing.Size(120, 28);
            this.AlignButton.TabIndex = 9;
            this.AlignButton.Text = "&Align";
            this.AlignButton.UseVisualStyleBackColor = true;
            this.AlignButton.Click += new System.EventHandler(this.AlignButton_Click);
            // 
            // DeEmphasisLabel
            // 
            this.DeEmphasisLabel.Location = new System.Drawing.Point(8, 171);
            this.DeEmphasisLabel.Name = "DeEmphasisLabel";
            this.DeEmphasisLabel.Size = new System.Drawing.Size(120, 16);
            this.DeEmphasisLabel.TabIndex = 10;
            this.DeEmphasisLabel.Text = "De-emphasis (dB)";
            // 
            // DeEmphasisNumericUpDown
            // 
            this.DeEmphasisNumericUpDown.DecimalPlaces = 1;
            this.DeEmphasisNumericUpDown.Increment = new decimal(new int[] {
            5, 0, 0, 65536});
            this.DeEmphasisNumericUpDown.Location = new System.Drawing.Point(136, 168);
            this.DeEmphasisNumericUpDown.Maximum = new decimal(new int[] {
            0, 0, 0, 0});
            this.DeEmphasisNumericUpDown.Minimum = new decimal(new int[] {
            12, 0, 0, -2147483648});
            this.DeEmphasisNumericUpDown.Name = "DeEmphasisNumericUpDown";
            this.DeEmphasisNumericUpDown.Size = new System.Drawing.Size(80, 20);
            this.DeEmphasisNumericUpDown.TabIndex = 11;
            this.DeEmphasisNumericUpDown.ValueChanged += new System.EventHandler(this.GeneratorValues_Changed);
            // 
            // PreShootLabel
            // 
            this.PreShootLabel.Location = new System.Drawing.Point(8, 199);
            this.PreShootLabel.Name = "PreShootLabel";
            this.PreShootLabel.Size = new System.Drawing.Size(120, 16);
            this.PreShootLabel.TabIndex = 12;
            this.PreShootLabel.Text = "Pre-shoot (dB)";
            // 
            // PreShootNumericUpDown
            // 
            this.PreShootNumericUpDown.DecimalPlaces = 1;
            this.PreShootNumericUpDown.Increment = new decimal(new int[] {
            5, 0, 0, 65536});
            this.PreShootNumericUpDown.Location = new System.Drawing.Point(136, 196);
            this.PreShootNumericUpDown.Maximum = new decimal(new int[] {
            6, 0, 0, 0});
            this.PreShootNumericUpDown.Name = "PreShootNumericUpDown";
            this.PreShootNumericUpDown.Size = new System.Drawing.Size(80, 20);
            this.PreShootNumericUpDown.TabIndex = 13;
            this.PreShootNumericUpDown.ValueChanged += new System.EventHandler(this.GeneratorValues_Changed);
            // 
            // ForceAmplitudeCheckBox
            // 
            this.ForceAmplitudeCheckBox.Location = new System.Drawing.Point(8, 224);
            this.ForceAmplitudeCheckBox.Name = "ForceAmplitudeCheckBox";
            this.ForceAmplitudeCheckBox.Size = new System.Drawing.Size(128, 20);
            this.ForceAmplitudeCheckBox.TabIndex = 14;
            this.ForceAmplitudeCheckBox.Text = "Force amplitude (V)";
            this.ForceAmplitudeCheckBox.UseVisualStyleBackColor = true;
            this.ForceAmplitudeCheckBox.CheckedChanged += new System.EventHandler(this.GeneratorValues_Changed);
            // 
            // ForceAmplitudeNumericUpDown
            // 
            this.ForceAmplitudeNumericUpDown.DecimalPlaces = 3;
            this.ForceAmplitudeNumericUpDown.Enabled = false;
            this.ForceAmplitudeNumericUpDown.Increment = new decimal(new int[] {
            1, 0, 0, 131072});
            this.ForceAmplitudeNumericUpDown.Location = new System.Drawing.Point(136, 224);
            this.ForceAmplitudeNumericUpDown.Maximum = new decimal(new int[] {
            2, 0, 0, 0});
            this.ForceAmplitudeNumericUpDown.Name = "ForceAmplitudeNumericUpDown";
            this.ForceAmplitudeNumericUpDown.Size = new System.Drawing.Size(80, 20);
            this.ForceAmplitudeNumericUpDown.TabIndex = 15;
            this.ForceAmplitudeNumericUpDown.ValueChanged += new System.EventHandler(this.GeneratorValues_Changed);
            // 
            // InfoButton
            // 
            this.InfoButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.InfoButton.Location = new System.Drawing.Point(352, 256);
            this.InfoButton.Name = "InfoButton";
            this.InfoButton.Size = new System.Drawing.Size(120, 32);
            this.InfoButton.TabIndex = 1;
            this.InfoButton.Text = "&Info";
            this.InfoButton.UseVisualStyleBackColor = true;
            this.InfoButton.Click += new System.EventHandler(this.InfoButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 296);
            this.Controls.Add(this.InfoButton);
            this.Controls.Add(this.GeneratorPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Frame Generator";
            this.GeneratorPanel.ResumeLayout(false);
            this.GeneratorPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LevelTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DeEmphasisNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PreShootNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ForceAmplitudeNumericUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel GeneratorPanel;
        private System.Windows.Forms.Label ChannelLabel;
        private System.Windows.Forms.ComboBox ChannelComboBox;
        private System.Windows.Forms.CheckBox LsGenCheckBox;
        private System.Windows.Forms.Label TargetLabel;
        private System.Windows.Forms.ComboBox TargetComboBox;
        private TelbeRen.FrameGeneratorGui.FloatTrackBar LevelTrackBar;
        private System.Windows.Forms.Label LevelsLabel;
        private System.Windows.Forms.CheckBox TerminatedCheckBox;
        private System.Windows.Forms.CheckBox TerminationVoltageCheckBox;
        private System.Windows.Forms.Button AlignButton;
        private System.Windows.Forms.Label DeEmphasisLabel;
        private System.Windows.Forms.NumericUpDown DeEmphasisNumericUpDown;
        private System.Windows.Forms.Label PreShootLabel;
        private System.Windows.Forms.NumericUpDown PreShootNumericUpDown;
        private System.Windows.Forms.CheckBox ForceAmplitudeCheckBox;
        private System.Windows.Forms.NumericUpDown ForceAmplitudeNumericUpDown;
        private System.Windows.Forms.Button InfoButton;
    }
}
