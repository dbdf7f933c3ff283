/*
 * Runs the SATA RSG receiver jitter tolerance check as a fixed sequence of four steps, one per SJ
 * frequency (5, 10, 33 and 62 MHz). Each step applies the same SJ amplitude and counts frame
 * errors for a set duration. OnCreate builds the settings and hooks random jitter changes; Init
 * resets the pass flag and prepares the graph table. Each Step records one table row and requests
 * the next step, until the last step sets the overall result. The SJ limit is the smallest maximum
 * SJ over the four frequencies, recomputed whenever random jitter changes.
 */
using System;
using System.Collections.Generic;

using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using Services = TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily;
using TelbeRen.ValiFrame.Sequence;


namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// Derives directly from ReceiverProcedure and calls its measurement and jitter methods on
    /// itself.
    /// </summary>
    public class ReceiverLogoTest : ReceiverProcedure
    {
        /// <summary>
        /// m_TotalJitter is derived as SJ + RJ + ISI in Init and when SJ is clipped. It appears in
        /// the graph table but is not added to Properties.
        /// </summary>
        VFValue m_AllowedFrameErrors;
        VFValue m_IntegrationTime;
        /// <summary>
        /// Step reads this list by step index, so the sequence must not run past its four entries.
        /// </summary>
        List<double> m_SJFrequencies;
        VFValue m_SinusoidalJitter;
        VFValue m_TotalJitter;

        public ReceiverLogoTest(int procedureID, DataRateE sataDataRate)
            : base(procedureID, sataDataRate)
        {
            // This description stays only for data rates other than the three listed.
            Description = "Official RSG test";
            if(sataDataRate == DataRateE.DataRate1_5G)
            {
                Name = "RSG-01 Gen1 Rx Jitter Tolerance Test";
                Description = "RSG-01: Gen1 (1.5 Gbps) Receiver Jitter Tolerance Test.";
                TableName = "RSG-01";
            }
            else if(sataDataRate == DataRateE.DataRate3G)
            {
                Name = "RSG-02 Gen2 Rx Jitter Tolerance Test";
                Description = "RSG-02: Gen2 (3 Gbps) Receiver Jitter Tolerance Test.";
                TableName = "RSG-02";
            }
            else if(sataDataRate == DataRateE.DataRate6G)
            {
                Name = "RSG-03 Gen3 Rx Jitter Tolerance Test";
                Description = "RSG-03: Gen3 (6 Gbps) Receiver Jitter Tolerance Test.";
                TableName = "RSG-03";
            }
        }

        #region Initialization
        public override bool OnCreate()
        {
            if(!base.OnCreate())
                return false;

            // With the default of 0, any frame error fails a step.
            m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 0, 0, 1000, UnitType.Count);
            Properties.Add(m_AllowedFrameErrors,
                "The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed");

            m_IntegrationTime = new VFValue("Test Duration", 1200, 1, 3600, UnitType.Second);
            Properties.Add(m_IntegrationTime,
                "The duration of the Frame Error Measurement at each frequency.");
            // Any generation other than Gen1 and Gen2 falls into the default branch and gets 150
            // s.
            switch(SataGeneration)
            {
                case GenerationE.Gen1:
                    m_IntegrationTime.SetValueAndDefault(600);
                    m_IntegrationTime.Description += " The default value is 10 minutes = 600 seconds.";
                    break;
                case GenerationE.Gen2:
                    m_IntegrationTime.SetValueAndDefault(300);
                    m_IntegrationTime.Description += " The default value is 5 minutes = 300 seconds.";
                    break;
                default: //GenerationE.Gen3
                    m_IntegrationTime.SetValueAndDefault(150);
                    m_IntegrationTime.Description += " The default value is 2.5 minutes = 150 seconds.";
                    break;
            }

            m_SJFrequencies = new List<double>();
            m_SJFrequencies.Add(5e6);
            m_SJFrequencies.Add(10e6);
            m_SJFrequencies.Add(33e6);
            m_SJFrequencies.Add(62e6);
            // Starts at double.MaxValue so the first GetMaxSJ result replaces it. The result is
            // the tightest limit, which makes one SJ value valid at all four frequencies.
            double maxSJ = double.MaxValue;
            foreach(double f in m_SJFrequencies)
                maxSJ = Math.Min(maxSJ, GetMaxSJ(f, m_RandomJitter.Value));
            // SJ defaults to the spec maximum and ranges from 0.1 UI to maxSJ. The total jitter
            // limit here uses the maximum allowed RJ, not the current RJ value.
            m_SinusoidalJitter = new VFValue("Sinusoidal Jitter", m_SinusoidalJitterSpec.MaxAbsolute.Value, 0.1, maxSJ, UnitType.UnitInterval);
            m_TotalJitter = new VFValue("Total Jitter", m_TotalJitterSpec.CenterAbsolute.Value, 0.1, (m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI), UnitType.UnitInterval);
            Properties.Add(m_SinusoidalJitter,
                "The amount of sinusoidal jitter added to the test signal.");
            m_SinusoidalJitter.Category = SataProcedure.CategoryDataGenerator;
            m_TotalJitter.Category = SataProcedure.CategoryDataGenerator;

            m_DataRateDeviation.SetValueAndDefault(0);
            Properties.Add(m_DataRateDeviation, "Specifies deviation from the current data rate, SATA specification is +-350 ppm.");
            Properties.Add(m_SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 0 ppm.");
            Properties.Add(m_SscFrequency, "SSC frequency. SATA specification is from 30 to 33 kHz.");
            foreach(VFObject p in Properties)
                if(String.IsNullOrEmpty(p.Category))
                    p.Category = SataProcedure.CategoryPrefixSpecificTest + Name;

            // Subscribed last, after the handler's inputs m_SJFrequencies, m_SinusoidalJitter and
            // m_TotalJitter exist.
            m_RandomJitter.ValueChanged += OnRandomJitterChanged;
            return true;
        }
        #endregion

        protected override bool Init()
        {
            if(!base.Init())
                return false;

            if(Abort)
                return true;

            // Reset on every run so that a failure from an earlier run does not carry over.
            m_TestPassed = true;
            m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            SetRandomJitter(m_RandomJitter.Value);
            InitGraphTable();

            // The first step message shows the first frequency in MHz, e.g. 5e6 becomes 5.
            StepMessage = "Sinusoidal Jitter: " + m_SinusoidalJitter.ToString() + ", "
                            + (m_SJFrequencies[0] / 1e6).ToString() + " MHz";
            return true;
        }

        protected override void AddGraphTableDetails()
        {
            m_GraphTable.AddParameter(m_TotalJitter.Name, m_TotalJitter.ToString());
            m_GraphTable.AddParameter("ISI", (IsiLevelUI * 1000).ToString("###0") + " mUI");
            m_GraphTable.AddFurtherColumn("SJ Frequency", UnitType.Hertz, 6, 1, 10);
            m_GraphTable.AddFurtherColumn("Frame Errors", 10);
            m_GraphTable.AddFurtherColumn("Frames", 10);
        }

        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if(!base.Step(stepInfo))
                return false;

            if(Abort)
                return true;

            // If retraining fails, the step returns true without measuring, recording or
            // requesting a further step.
            if(!RetrainDUT())
                return true;

            SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequencies[stepInfo.StepIndex]);

            // Measures for the configured number of seconds at this step's frequency.
            ErrorRatioMeasurementResult result = MeasureFrameErrorRateForTimeInSeconds(m_IntegrationTime.Value);

            // A result with no received frames gets the largest possible error count, so the check
            // below fails the step.
            if(result.ReceivedCounter == 0)
                result.ErrorCounter = Double.MaxValue;

            if(Abort)
                return true;

            base.AddEntry(m_TableName, "SJ Frequency", new VFValue(m_SJFrequencies[stepInfo.StepIndex], UnitType.Hertz));
            base.AddEntry(m_TableName, "Frame Errors", result.ErrorCounter.ToString());
            base.AddEntry(m_TableName, "Frames", result.ReceivedCounter.ToString());

            // Only strictly more errors than allowed fails a step. The failure is latched in
            // m_TestPassed, and later steps still run.
            if(result.ErrorCounter > m_AllowedFrameErrors.Value)
            {
                base.AddResult(m_TableName, false);
                m_TestPassed = false;
            }
            else
                base.AddResult(m_TableName, true);

            // Only steps before the last request a next step; the last step (index 3) sets the
            // overall result instead.
            if(stepInfo.StepIndex < m_SJFrequencies.Count - 1)
            {
                StepMessage = "Sinusoidal Jitter: " + m_SinusoidalJitter.ToString() + ", "
                            + (m_SJFrequencies[stepInfo.StepIndex + 1] / 1e6).ToString() + " MHz";
                FireNextStepRequest();
            }
            else if(m_TestPassed)
                Result.Value = ProcedureResultType.Passed;
            else
                Result.Value = ProcedureResultType.Failed;

            return true;
        }

        /// <summary>
        /// event handler called when the random jitter value has been changed.
        /// If the value is inside the limits, recaluclate the sinusoidal jitter max limits and update the displayed values.
        /// </summary>
        /// <param name="src">  The source of the event.</param>
        /// <param name="args"> Details of the event.</param>
        void OnRandomJitterChanged(object src, EventArgs args)
        {
            // Random jitter values outside their limits are ignored, and the SJ and TJ limits stay
            // as they were.
            if(!m_RandomJitter.CheckLimits())
                return;
            double maxSJ = double.MaxValue;
            foreach(double f in m_SJFrequencies)
                maxSJ = Math.Min(maxSJ, GetMaxSJ(f, m_RandomJitter.Value));
            m_SinusoidalJitter.MaxLimit = maxSJ;
            // Here the total jitter limit uses the current RJ value, while OnCreate used RJ's
            // maximum limit.
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;
            // Clipping happens only when the current SJ is above the new limit; e.g. SJ 0.3 UI
            // with a new limit of 0.25 UI shows a notice naming 250 mUI, sets SJ to 0.25 UI and
            // recomputes total jitter.
            if(m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                Services.UserInteraction.ShowMessage(
                    "The changed Random Jitter value (" + m_RandomJitter + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1000).ToString() + " mUI." +
                    "\nThe current Sinusoidal Jitter value will be clipped to that amount.",
                    "Sinusoidal Jitter value changed",
                    UserInteraction.OptionsE.OK,
                    UserInteraction.IconE.Information
                );
                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }
    }
}
