/*
 * Maps a range of doubles onto the integer positions of a WinForms TrackBar, so callers can read
 * and write the thumb as a floating value. Writes to FloatValue and to the two endpoint properties
 * all go through SetFloatValue, which converts linearly and clamps to an integer position. Reads
 * convert Value back through GetFloatValue. No float value is stored, so a read returns the
 * quantized value of the current position.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace TelbeRen.FrameGeneratorGui
{
    class FloatTrackBar : TrackBar
    {
        double m_TopRightFloatValue = 100.0;
        double m_BottomLeftFloatValue = 0.0;

        [Category("Float value")]
        public double TopRightFloatValue
        {
            get { return m_TopRightFloatValue; }
            set
            {
                // Read before the endpoint changes and then reapplied, so the thumb moves to keep
                // the same float value under the new range, clamped if it now falls outside.
                double OldValue = FloatValue;
                m_TopRightFloatValue = value;
                SetFloatValue(OldValue);
            }
        }

        [Category("Float value")]
        public double BottomLeftFloatValue
        {
            get { return m_BottomLeftFloatValue; }
            set
            {
                double OldValue = FloatValue;
                m_BottomLeftFloatValue = value;
                SetFloatValue(OldValue);
            }
        }

        [Category("Float value")]
        public double FloatValue
        {
            get
            {
                return GetFloatValue();
            }
            set
            {
                SetFloatValue(value);
            }
        }

        private void SetFloatValue(double NewFloatValue)
        {
            // This method may be called from a thread other than the GUI thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => SetFloatValue(NewFloatValue)));
                return;
            }
            int intValue;
            // With Minimum 0, Maximum 10 and a range of 0 to 100, the value 37 gives 0 +
            // Round(3.7) = 4, which reads back as 40. Inverted (top 0, bottom 100), the value 30
            // gives 10 - Round(3) = 7.
            if (m_TopRightFloatValue == m_BottomLeftFloatValue)
                intValue = this.Minimum; // Handle unreasonable setting
            else if (m_TopRightFloatValue > m_BottomLeftFloatValue)
                intValue = this.Minimum + (int)Math.Round(((NewFloatValue - m_BottomLeftFloatValue) / (m_TopRightFloatValue - m_BottomLeftFloatValue)) * (this.Maximum - this.Minimum));
            else
                intValue = this.Maximum - (int)Math.Round(((NewFloatValue - m_TopRightFloatValue) / (m_BottomLeftFloatValue - m_TopRightFloatValue)) * (this.Maximum - this.Minimum));
            
            // Saturate
            if (intValue < this.Minimum)
                this.Value = this.Minimum;
            else if (intValue > this.Maximum)
                this.Value = this.Maximum;
            else
                this.Value = intValue;
        }

        private double GetFloatValue()
        {
            // One formula covers both orientations, because a negative top-minus-bottom span
            // already reverses the direction. An empty integer range reads as the bottom value.
            return this.Minimum == this.Maximum 
                ? m_BottomLeftFloatValue 
                : m_BottomLeftFloatValue + ((double)(this.Value - this.Minimum) / (this.Maximum - this.Minimum)) * (m_TopRightFloatValue - m_BottomLeftFloatValue);
        }

        public FloatTrackBar()
        {
            // With the default range of 0 to 100, this puts the thumb at Minimum.
            SetFloatValue(0.0);
        }
    }
}
