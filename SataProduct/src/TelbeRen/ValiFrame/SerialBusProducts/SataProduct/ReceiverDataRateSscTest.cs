/*
 * Runs a SATA receiver stress test with spread-spectrum clocking and a negative data-rate offset.
 * It adds random and sinusoidal jitter, counts frame errors over a set time, and passes or fails
 * against an allowed error count. OnCreate registers the settings and hooks two change handlers.
 * Init sets total jitter, prepares the result table and puts the device in BIST L mode. Step
 * programs the jitter, measures and records. The handlers keep the sinusoidal and total jitter
 * limits in step with the SJ frequency and random jitter.
 */
using System;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// The data rate given to the constructor goes straight to the base procedure, which owns the
    /// shared jitter, deviation and SSC values used here.
    /// </summary>
    public class ReceiverDataRateSscTest : ReceiverProcedure
    {
        VFValue m_AllowedFrameErrors;
        VFValue m_IntegrationTime;
        VFValue m_SJFrequency;
        VFValue m_SinusoidalJitter;
        /// <summary>
        /// Total jitter is never added to Properties; it is always derived as SJ plus RJ plus ISI
        /// and shown only in the graph table.
        /// </summary>
        VFValue m_TotalJitter;

        public ReceiverDataRateSscTest(int procedureID, DataRateE sataDataRate) : base(procedureID, sataDataRate)
        {
            Name = "RSG-06 Receiver Stress Test with SSC";
            Description = "RSG-06: Receiver Stress Test at Datarate -350 ppm " +
                          "with 5000 ppm downspread SSC (informative).";
            TableName = "RSG-06";
        }

        public override bool OnCreate()
        {
            if (!base.OnCreate()) return false;

            // With a range of 0 to 1000 and a default of 0, a single frame error fails the
            // measurement unless the user raises this.
            m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 0, 0, 1000, UnitType.None);
            Properties.Add(m_AllowedFrameErrors, "The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed.");

            m_IntegrationTime = new VFValue("Test Duration", 1, 1, 3600, UnitType.Second);
            Properties.Add(m_IntegrationTime, "The duration of the Frame Error Measurement.");

            m_SJFrequency = new VFValue("SJ Frequency", 62000000, 100000, MaxSJFrequency, UnitType.Hertz);
            Properties.Add(m_SJFrequency, "The frequency of the sinusoidal jitter component.");
            m_SJFrequency.Category = CategoryDataGenerator;

            // The initial SJ ceiling uses the random jitter's maximum limit, while the change
            // handlers below use its current value.
            m_SinusoidalJitter = new VFValue("Sinusoidal Jitter", m_SinusoidalJitterSpec.MaxAbsolute.Value, 0.1, GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.MaxLimit), UnitType.UnitInterval);
            Properties.Add(m_SinusoidalJitter, "The amount of sinusoidal jitter added to the test signal.");
            m_SinusoidalJitter.Category = CategoryDataGenerator;

            // The ceiling is the sum of each component's maximum plus ISI.
            m_TotalJitter = new VFValue("Total Jitter", m_TotalJitterSpec.CenterAbsolute.Value, 0.1, m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI, UnitType.UnitInterval);
            m_TotalJitter.Category = CategoryDataGenerator;

            m_DataRateDeviation.SetValueAndDefault(-350);
            Properties.Add(m_DataRateDeviation, "Specifies deviation from the current data rate. Default is -350 ppm.");

            m_SscDeviation.SetValueAndDefault(5000);
            Properties.Add(m_SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 5000 ppm.");

            Properties.Add(m_SscFrequency, "SSC frequency. Default is 33 kHz.");

            // Any property still without a category, inherited ones included, is grouped under a
            // test-specific category built from Name.
            foreach (VFObject prop in Properties)
            {
                if (String.IsNullOrEmpty(prop.Category))
                    prop.Category = CategoryPrefixSpecificTest + Name;
            }

            // Editing either value recomputes the SJ and total jitter ceilings and may clip SJ.
            m_SJFrequency.ValueChanged += OnJitterFrequencyChanged;
            m_RandomJitter.ValueChanged += OnRandomJitterChanged;

            return true;
        }


        protected override bool Init()
        {
            if (!base.Init()) return false;

            // On abort this returns true without touching the device or the table.
            if (Abort) return true;

            // Example: SJ 0.3 UI, RJ 0.1 UI and ISI 0.05 UI give a total of 0.45 UI.
            m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            InitGraphTable();

            // Frames can only be counted once the device is in BIST L mode; if that fails, Init
            // returns false.
            if (!SetDutInBistL())
            {
                Log.Critical("Could not receive frames");
                return false;
            }

            return true;
        }

        protected override void AddGraphTableDetails()
        {
            m_GraphTable.AddParameter(m_TotalJitter.Name, m_TotalJitter.ToString());
            // ISI is held in UI and shown in mUI, so 0.05 becomes "50 mUI".
            m_GraphTable.AddParameter("ISI", (IsiLevelUI * 1000).ToString("###0") + " mUI");
            m_GraphTable.AddFurtherColumn("Frame Errors", 10, false);
            m_GraphTable.AddFurtherColumn("Frames", 10, false);
        }


        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if (!base.Step(stepInfo)) return false;

            if (Abort) return true;

            // Jitter is reprogrammed from the current property values on every step before
            // measuring.
            SetRandomJitter(m_RandomJitter.Value);
            SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequency.Value);

            var result = MeasureFrameErrorRateForTimeInSeconds(m_IntegrationTime.Value);
            // Receiving no frames counts as a failure: Double.MaxValue is always above the allowed
            // count, which is at most 1000.
            if (result.ReceivedCounter == 0)
                result.ErrorCounter = Double.MaxValue;

            // An abort during the measurement skips recording, so no partial row is written.
            if (Abort) return true;

            AddEntry(m_TableName, "Frame Errors", result.ErrorCounter.ToString());
            AddEntry(m_TableName, "Frames", result.ReceivedCounter.ToString());

            // The comparison is strict, so an error count equal to the allowed count passes; with
            // 0 allowed, one error fails.
            if (result.ErrorCounter > m_AllowedFrameErrors.Value)
            {
                AddResult(m_TableName, false);
                Result.Value = ProcedureResultType.Failed;
            }
            else
            {
                AddResult(m_TableName, true);
                Result.Value = ProcedureResultType.Passed;
            }

            return true;
        }

        private void OnJitterFrequencyChanged(object src, EventArgs args)
        {
            // An out-of-range frequency is ignored and leaves all limits unchanged.
            if (!m_SJFrequency.CheckLimits()) return;

            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            // Only when the current SJ exceeds the new ceiling is the user warned, SJ clipped to
            // the ceiling and the total recomputed.
            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                UserInteraction.ShowMessage("The changed SJ Frequency (" + m_SJFrequency + ") resulted in a change of the Sinusoidal Jitter max level to " +
                                            (m_SinusoidalJitter.MaxLimit * 1000) + " mUI.\nSinusoidal Jitter has been clipped to that amount.",
                                            "Sinusoidal Jitter value changed", UserInteraction.OptionsE.OK, UserInteraction.IconE.Warning);
                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }

        private void OnRandomJitterChanged(object src, EventArgs args)
        {
            // Same as the frequency handler, but it is triggered by random jitter edits, which
            // also change the total ceiling directly.
            if (!m_RandomJitter.CheckLimits()) return;

            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                UserInteraction.ShowMessage("The changed Random Jitter value (" + m_RandomJitter + ") resulted in a change of the Sinusoidal Jitter max level to " +
                                            (m_SinusoidalJitter.MaxLimit * 1000) + " mUI.\nSinusoidal Jitter has been clipped to that amount.",
                                            "Sinusoidal Jitter value changed", UserInteraction.OptionsE.OK, UserInteraction.IconE.Warning);
                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }
    }
}
