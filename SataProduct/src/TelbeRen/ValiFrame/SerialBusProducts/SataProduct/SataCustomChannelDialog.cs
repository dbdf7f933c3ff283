/*
 * Shows one IsiChannelTab per SATA generation, each seeded from the calibrated and user channels
 * at the same index. Tabs for generations above the selected data rate are hidden.
 * GetCustomChannels reads back one channel per tab, including from tabs that were removed from
 * view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public partial class SATACustomChannelDialog : Form
    {
        private DataRateE[] m_dataRateChannels;
        private TabPage[] m_TabPages;
        private IsiChannelTab[] m_TabContents;

        public SATACustomChannelDialog(M8000IsiChannel[] calibratedChannels, M8000IsiChannel[] userChannels, DataRateE dataRate)
        {
            InitializeComponent();
            // Fixes the order Gen1, Gen2, Gen3. The same index picks the entry of both channel
            // arrays, so each array needs at least three elements.
            m_dataRateChannels = new[] { DataRateE.DataRate1_5G, DataRateE.DataRate3G, DataRateE.DataRate6G };
            InitTabs(calibratedChannels, userChannels, dataRate);
        }

        public M8000IsiChannel[] GetCustomChannels()
        {
            var channels = new M8000IsiChannel[m_TabContents.Length];
            for (int index = 0; index < m_TabContents.Length; index++)
            {
                channels[index] = m_TabContents[index].GetChannel();
            }
            return channels;
        }

        private void InitTabs(M8000IsiChannel[] calibratedChannels, M8000IsiChannel[] userChannels, DataRateE dataRate)
        {
            // Layout is suspended while the tabs are filled and pages removed, then resumed once
            // at the end.
            this.SuspendLayout();
            ChannelTabs.SuspendLayout();

            m_TabPages = new[] { Gen1Tab, Gen2Tab, Gen3Tab };
            m_TabContents = new IsiChannelTab[m_dataRateChannels.Length];

            for (int index = 0; index < m_dataRateChannels.Length; index++)
            {
                m_TabContents[index] = new IsiChannelTab(m_dataRateChannels[index], calibratedChannels[index], userChannels[index]);
                AddContent(m_TabPages[index], m_TabContents[index]);
            }

            // Compares by enum order: assuming DataRate1_5G < DataRate3G < DataRate6G, DataRate3G
            // removes only Gen3, and DataRate1_5G removes both Gen3 and Gen2.
            if (dataRate < DataRateE.DataRate6G)
            {
                ChannelTabs.Controls.Remove(Gen3Tab);
            }
            if (dataRate < DataRateE.DataRate3G)
            {
                ChannelTabs.Controls.Remove(Gen2Tab);
            }

            ChannelTabs.ResumeLayout();
            this.ResumeLayout();
        }

        private void AddContent(TabPage tab, IsiChannelTab content)
        {
            // Zero margin and padding with fill docking make the content cover the whole page.
            tab.Margin = new Padding(0);
            tab.Padding = new Padding(0);
            tab.Controls.Add(content);
            content.Location = new Point(0, 0);
            content.Dock = DockStyle.Fill;
            content.SendToBack();
        }

        private void ApplyButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it. The ApplyButton is also the
            // AcceptButton, so Enter reaches this handler too.
            DialogResult = DialogResult.OK;
        }

        private void CancelDialogButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
