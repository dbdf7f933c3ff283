/*
 * Edits one single-point ISI channel as a frequency in GHz and an insertion loss in dB. InitGUI
 * loads the spinners from a channel, and each edit is tested by building a channel and rolled back
 * on failure. GetChannel builds a new channel from the current values.
 */
using System;
using System.Windows.Forms;

using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public partial class IsiChannelTab : UserControl
    {
        private DataRateE m_dataRate;
        private M8000IsiChannel m_UserChannel;
        private readonly M8000IsiChannel m_CalibratedChannel;

        public IsiChannelTab(DataRateE dataRate, M8000IsiChannel calibratedChannel, M8000IsiChannel userChannel)
        {
            InitializeComponent();
            m_dataRate = dataRate;
            m_CalibratedChannel = calibratedChannel;
            m_UserChannel = userChannel;
            InitGUI(userChannel);
        }

        public M8000IsiChannel GetChannel()
        {
            return CreateChannel();
        }

        /// <summary>
        /// Last pair that CreateChannel accepted; failed edits roll back to it.
        /// </summary>
        private decimal m_LastValidILoss;
        private decimal m_LastValidFrequency;

        private void InitGUI(M8000IsiChannel channel)
        {
            // Both spinners share the validating handler, so it is detached while loading;
            // otherwise the new loss would be checked against the old frequency. Values outside
            // the designer ranges make the Value setter throw.
            ILossNumUpDown.ValueChanged -= ILossNumUpDown_ValueChanged;
            FrequencyNumUpDown.ValueChanged -= ILossNumUpDown_ValueChanged;
            m_LastValidILoss = ILossNumUpDown.Value = (decimal)channel.GetInsertionLoss(2);
            // Shown in GHz, so 3e9 appears as 3.00; CreateChannel multiplies back by 1e9.
            m_LastValidFrequency = FrequencyNumUpDown.Value = (decimal)(channel.GetFrequency(2) / 1e9);
            ILossNumUpDown.ValueChanged += ILossNumUpDown_ValueChanged;
            FrequencyNumUpDown.ValueChanged += ILossNumUpDown_ValueChanged;
        }

        private void ILossNumUpDown_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // The channel is built only to test the pair. An exception restores both spinners,
                // which raises this handler again with the restored pair.
                CreateChannel();
                m_LastValidILoss = ILossNumUpDown.Value;
                m_LastValidFrequency = FrequencyNumUpDown.Value;
            }
            catch
            {
                ILossNumUpDown.Value = m_LastValidILoss;
                FrequencyNumUpDown.Value = m_LastValidFrequency;
            }
        }

        private M8000IsiChannel CreateChannel()
        {
            var point = M8000IsiPointFactory.Create((double)FrequencyNumUpDown.Value * 1e9, (double)ILossNumUpDown.Value);
            return new OnePointM8000IsiChannel(point);
        }

        private void CalibratedButton_Click(object sender, EventArgs e)
        {
            InitGUI(m_CalibratedChannel);
        }

        private void StandardButton_Click(object sender, EventArgs e)
        {
            var standardChannel = SataCustomChannel.GetSataCustomChannel(m_dataRate);
            InitGUI(standardChannel);
        }
    }
}
