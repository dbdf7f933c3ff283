namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    partial class SATACustomChannelDialog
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
            this.ChannelTabs = new System.Windows.Forms.TabControl();
            this.Gen1Tab = new System.Windows.Forms.TabPage();
            this.Gen2Tab = new System.Windows.Forms.TabPage();
            this.Gen3Tab = new System.Windows.Forms.TabPage();
            this.ApplyButton = new System.Windows.Forms.Button();
            this.CancelDialogButton = new System.Windows.Forms.Button();
            this.ChannelTabs.SuspendLayout();
            this.SuspendLayout();
            // 
            // ChannelTabs
            // 
            this.ChannelTabs.Controls.Add(this.Gen1Tab);
            this.ChannelTabs.Controls.Add(this.Gen2Tab);
            this.ChannelTabs.Controls.Add(this.Gen3Tab);
            this.ChannelTabs.Location = new System.Drawing.Point(2, 2);
            this.ChannelTabs.Name = "ChannelTabs";
            this.ChannelTabs.SelectedIndex = 0;
            this.ChannelTabs.Size = new System.Drawing.Size(229, 140);
            this.ChannelTabs.TabIndex = 0;
            // 
            // Gen1Tab
            // 
            this.Gen1Tab.Location = new System.Drawing.Point(4, 22);
            this.Gen1Tab.Name = "Gen1Tab";
            this.Gen1Tab.Size = new System.Drawing.Size(221, 114);
            this.Gen1Tab.TabIndex = 5;
            this.Gen1Tab.Text = "Gen 1";
            this.Gen1Tab.UseVisualStyleBackColor = true;
            // 
            // Gen2Tab
            // 
            this.Gen2Tab.Location = new System.Drawing.Point(4, 22);
            this.Gen2Tab.Name = "Gen2Tab";
            this.Gen2Tab.Size = new System.Drawing.Size(221, 114);
            this.Gen2Tab.TabIndex = 3;
            this.Gen2Tab.Text = "Gen 2";
            this.Gen2Tab.UseVisualStyleBackColor = true;
            // 
            // Gen3Tab
            // 
            this.Gen3Tab.Location = new System.Drawing.Point(4, 22);
            this.Gen3Tab.Name = "Gen3Tab";
            this.Gen3Tab.Size = new System.Drawing.Size(221, 114);
            this.Gen3Tab.TabIndex = 4;
            this.Gen3Tab.Text = "Gen 3";
            this.Gen3Tab.UseVisualStyleBackColor = true;
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new System.Drawing.Point(19, 158);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(91, 30);
            this.ApplyButton.TabIndex = 13;
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // CancelDialogButton
            // 
            this.CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelDialogButton.Location = new System.Drawing.Point(121, 158);
            this.CancelDialogButton.Name = "CancelDialogButton";
            this.CancelDialogButton.Size = new System.Drawing.Size(91, 30);
            this.CancelDialogButton.TabIndex = 14;
            this.CancelDialogButton.Text = "Cancel";
            this.CancelDialogButton.UseVisualStyleBackColor = true;
            // 
            // SATACustomChannelDialog
            // 
            this.AcceptButton = this.ApplyButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(231, 203);
            this.Controls.Add(this.CancelDialogButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.ChannelTabs);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SATACustomChannelDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ISI Channel Customization";
            this.ChannelTabs.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl ChannelTabs;
        private System.Windows.Forms.TabPage Gen1Tab;
        private System.Windows.Forms.TabPage Gen2Tab;
        private System.Windows.Forms.Button ApplyButton;
        private System.Windows.Forms.Button CancelDialogButton;
        private System.Windows.Forms.TabPage Gen3Tab;
    }
}
