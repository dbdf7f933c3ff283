namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    partial class IsiChannelTab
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
            this.ILossLabel = new System.Windows.Forms.Label();
            this.FrequencyLabel = new System.Windows.Forms.Label();
            this.ILossNumUpDown = new System.Windows.Forms.NumericUpDown();
            this.FrequencyNumUpDown = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.StandardButton = new System.Windows.Forms.Button();
            this.CalibratedButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ILossNumUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FrequencyNumUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // ILossLabel
            // 
            this.ILossLabel.AutoSize = true;
            this.ILossLabel.Location = new System.Drawing.Point(10, 43);
            this.ILossLabel.Name = "ILossLabel";
            this.ILossLabel.Size = new System.Drawing.Size(68, 13);
            this.ILossLabel.TabIndex = 11;
            this.ILossLabel.Text = "Insertion loss";
            // 
            // FrequencyLabel
            // 
            this.FrequencyLabel.AutoSize = true;
            this.FrequencyLabel.Location = new System.Drawing.Point(10, 9);
            this.FrequencyLabel.Name = "FrequencyLabel";
            this.FrequencyLabel.Size = new System.Drawing.Size(57, 13);
            this.FrequencyLabel.TabIndex = 15;
            this.FrequencyLabel.Text = "Frequency";
            // 
            // ILossNumUpDown
            // 
            this.ILossNumUpDown.DecimalPlaces = 2;
            this.ILossNumUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.ILossNumUpDown.Location = new System.Drawing.Point(131, 41);
            this.ILossNumUpDown.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.ILossNumUpDown.Minimum = new decimal(new int[] {
            30,
            0,
            0,
            -2147483648});
            this.ILossNumUpDown.Name = "ILossNumUpDown";
            this.ILossNumUpDown.Size = new System.Drawing.Size(53, 20);
            this.ILossNumUpDown.TabIndex = 19;
            this.ILossNumUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ILossNumUpDown.ValueChanged += new System.EventHandler(this.ILossNumUpDown_ValueChanged);
            // 
            // FrequencyNumUpDown
            // 
            this.FrequencyNumUpDown.DecimalPlaces = 2;
            this.FrequencyNumUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.FrequencyNumUpDown.Location = new System.Drawing.Point(131, 7);
            this.FrequencyNumUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.FrequencyNumUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.FrequencyNumUpDown.Name = "FrequencyNumUpDown";
            this.FrequencyNumUpDown.Size = new System.Drawing.Size(53, 20);
            this.FrequencyNumUpDown.TabIndex = 20;
            this.FrequencyNumUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.FrequencyNumUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.FrequencyNumUpDown.ValueChanged += new System.EventHandler(this.ILossNumUpDown_ValueChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(188, 43);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 13);
            this.label3.TabIndex = 21;
            this.label3.Text = "dB";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(188, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(28, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "GHz";
            // 
            // StandardButton
            // 
            this.StandardButton.Location = new System.Drawing.Point(115, 75);
            this.StandardButton.Name = "StandardButton";
            this.StandardButton.Size = new System.Drawing.Size(91, 23);
            this.StandardButton.TabIndex = 26;
            this.StandardButton.Text = "Standard";
            this.StandardButton.UseVisualStyleBackColor = true;
            this.StandardButton.Click += new System.EventHandler(this.StandardButton_Click);
            // 
            // CalibratedButton
            // 
            this.CalibratedButton.Location = new System.Drawing.Point(13, 75);
            this.CalibratedButton.Name = "CalibratedButton";
            this.CalibratedButton.Size = new System.Drawing.Size(91, 23);
            this.CalibratedButton.TabIndex = 25;
            this.CalibratedButton.Text = "Calibrated";
            this.CalibratedButton.UseVisualStyleBackColor = true;
            this.CalibratedButton.Click += new System.EventHandler(this.CalibratedButton_Click);
            // 
            // IsiChannelTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.StandardButton);
            this.Controls.Add(this.CalibratedButton);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.FrequencyNumUpDown);
            this.Controls.Add(this.ILossNumUpDown);
            this.Controls.Add(this.FrequencyLabel);
            this.Controls.Add(this.ILossLabel);
            this.Name = "IsiChannelTab";
            this.Size = new System.Drawing.Size(221, 114);
            ((System.ComponentModel.ISupportInitialize)(this.ILossNumUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FrequencyNumUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label ILossLabel;
        private System.Windows.Forms.Label FrequencyLabel;
        private System.Windows.Forms.NumericUpDown ILossNumUpDown;
        private System.Windows.Forms.NumericUpDown FrequencyNumUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button StandardButton;
        private System.Windows.Forms.Button CalibratedButton;
    }
}
