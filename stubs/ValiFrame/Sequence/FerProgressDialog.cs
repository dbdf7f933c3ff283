// Stand-in for the ValiFrame sequencer: the progress window of a frame error rate measurement.
// Its setters may be called from any thread.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelbeRen.ValiFrame.Sequence
{
	public class FerProgressDialog : Form
	{
		readonly Label m_StressLabel = new Label { Dock = DockStyle.Top, Height = 90 };
		readonly Label m_TimeLabel = new Label { Dock = DockStyle.Top, Height = 24 };
		double m_SjFrequency, m_SjLevel, m_RjLevel, m_IsiLevel, m_TjLevel, m_DiffVoltage;

		public FerProgressDialog()
		{
			Text = "Frame Error Rate Measurement";
			ClientSize = new Size(320, 120);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Controls.Add(m_TimeLabel);
			Controls.Add(m_StressLabel);
		}

		void OnGuiThread(Action action)
		{
			if (InvokeRequired)
				Invoke(action);
			else
				action();
		}

		void ShowStress()
		{
			OnGuiThread(() => m_StressLabel.Text = string.Format("SJ: {0:F0} mUI at {1:F3} MHz\nRJ: {2:F0} mUI\nISI: {3:F0} mUI\nTJ: {4:F0} mUI\nDifferential voltage: {5:F0} mV",
				m_SjLevel * 1000, m_SjFrequency / 1e6, m_RjLevel * 1000, m_IsiLevel * 1000, m_TjLevel * 1000, m_DiffVoltage * 1000));
		}

		public void SetSjFrequency(double frequency) { m_SjFrequency = frequency; ShowStress(); }

		public void SetSjLevel(double level) { m_SjLevel = level; ShowStress(); }

		public void SetRjLevel(double level) { m_RjLevel = level; ShowStress(); }

		public void SetIsiLevel(double level) { m_IsiLevel = level; ShowStress(); }

		public void SetTjLevel(double level) { m_TjLevel = level; ShowStress(); }

		public void SetDiffVoltage(double voltage) { m_DiffVoltage = voltage; ShowStress(); }

		public void SetRemainingTime(TimeSpan remaining)
		{
			OnGuiThread(() => m_TimeLabel.Text = "Remaining time: " + remaining.ToString(@"hh\:mm\:ss"));
		}

		public void CloseDialog()
		{
			OnGuiThread(Close);
		}
	}
}
