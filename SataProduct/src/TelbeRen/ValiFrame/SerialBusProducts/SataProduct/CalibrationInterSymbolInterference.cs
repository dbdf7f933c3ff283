/*
 * Shared base for inter-symbol-interference calibrations, expressed in unit intervals. OnCreate
 * enables the ISI trace and disables the switch, and Init turns random and sinusoidal jitter off.
 * MeasureInterSymbolInterferenceUI compares the current eye width with
 * m_ClockPatternEyeWidthSeconds, which a derived class must set first; offline, the derived class
 * supplies the result instead.
 */
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    internal abstract class CalibrationInterSymbolInterference : CalibrationProcedure
    {
        #region Protected Fields
        /// <summary>
        /// Reference eye width in seconds; the ISI result is how much narrower the measured eye is
        /// than this width.
        /// </summary>
        protected double m_ClockPatternEyeWidthSeconds;
        #endregion

        #region Constructor
        public CalibrationInterSymbolInterference(int procedureID, DataRateE sataDataRate) : base(procedureID, sataDataRate)
        {
            Name = DataRateString + " Inter Symbol Interference Calibration";
            TableName = DataRateStringWithoutSpecialChar + " ISI Calibration";
            Description = "Calibrates inter symbol interference using the FCOMP pattern.";
        }
        #endregion

        #region Public Methods

        public override bool OnCreate()
        {
            if (!base.OnCreate()) return false;

            m_UseIsiTrace = true;
            m_UseSwitch = false;
            m_Connection = GetConnectionName();
            return true;
        }
        #endregion

        #region Protected Methods

        protected override bool Init()
        {
            if (!base.Init()) return false;
            if (Abort) return true;

            SetRandomJitter(0);
            SetSinusoidalJitter(0, 33E6);

            return true;
        }

        /// <summary>
        /// Eye width from one fresh acquisition within ±1 mV of 0 V: the latest value in the UI
        /// before the reference and the earliest value in the UI after it. For example, -80 ps and
        /// +75 ps give 155 ps.
        /// </summary>
        protected double MeasureEyeWidthSeconds()
        {
            double crossingOne;
            double crossingZero;

            m_Dso.StopAcquiring();
            m_Dso.ClearDisplay(); 
            m_Dso.AcquireOnce();

            m_Dso.SetHistogramAxis(HistogramAxisE.Vertical);
            m_Dso.SetHistogramVerticalLimits(1E-3, -1E-3);
            m_Dso.SetHistogramHorizontalLimits(-1 / DataRate, 0);
            m_Dso.SetHistogramDisplay(true);
            System.Threading.Thread.Sleep(50);
            crossingZero = m_Dso.GetHistogramMax();
            m_Dso.SetHistogramHorizontalLimits(0, +1 / DataRate);

            System.Threading.Thread.Sleep(50);
            crossingOne = m_Dso.GetHistogramMin();
            m_Dso.SetHistogramDisplay(false);
            return crossingOne - crossingZero;
        }

        protected abstract double GetOfflineMeasurementResult();

        /// <summary>
        /// Multiplying by DataRate converts seconds to UI; a 160 ps reference and a 150 ps
        /// measurement at 6 Gb/s give 0.06 UI.
        /// </summary>
        protected double MeasureInterSymbolInterferenceUI()
        {
            if (Offline)
            {
                return GetOfflineMeasurementResult();
            }

            // Setup Dso
            // ---------

            double eyeWidthSeconds = MeasureEyeWidthSeconds();

            // return ISI Indicator
            // ------------
            return (m_ClockPatternEyeWidthSeconds - eyeWidthSeconds) * DataRate;
        }
        #endregion
    }
}
