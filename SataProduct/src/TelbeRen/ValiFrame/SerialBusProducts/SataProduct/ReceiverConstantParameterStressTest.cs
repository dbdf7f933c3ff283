/*
 * Runs a receiver stress test at one fixed set of jitter settings. OnCreate builds the editable
 * properties, Init programs the jitter and calls SetDutInBistL, and Step counts frame errors for
 * the set duration and passes or fails against the allowed count. The SJ frequency and the random
 * jitter from the base class set the upper limits of sinusoidal and total jitter. Two change
 * handlers keep those limits and the current values in step while the user edits. OnCreate reads
 * m_RandomJitter and the jitter spec values, so the base OnCreate must create them first.
 */
using System;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using Services = TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// A constant parameter stress test. Dut sends frames with # frame errors compared to allowed frame errors
    /// </summary>
    public class ReceiverConstantParameterStressTest : ReceiverProcedure
    {
        /// <summary>
        /// Step fails the procedure only when the counted errors are strictly greater than this
        /// value.
        /// </summary>
        VFValue m_AllowedFrameErrors;
        /// <summary>
        /// Measurement time in seconds; OnCreate replaces its 1200 s default for each generation.
        /// </summary>
        VFValue m_IntegrationTime;
        VFValue m_SJFrequency;
        VFValue m_SinusoidalJitter;
        /// <summary>
        /// Derived as sinusoidal plus random jitter plus ISI rather than typed in, and reported
        /// through the graph table; it is not added to Properties.
        /// </summary>
        VFValue m_TotalJitter;

        /// <summary>
        /// The data rate goes to the base class, which supplies the DataRateString and
        /// DataRateStringWithoutSpecialChar texts used below.
        /// </summary>
        public ReceiverConstantParameterStressTest(int procedureID, DataRateE sataDataRate)
            : base(procedureID, sataDataRate)
        {
            base.Name = DataRateString + " Rcvr Constant Parameter Stress Test";
            TableName = DataRateStringWithoutSpecialChar + " Const Par Rx Test";

            this.Description = DataRateString+" Constant Parameter Receiver Stress Test.";
        }

        #region Public Functions
        public override bool OnCreate()
        {
            // If the base creation fails, none of this test's properties are created.
            if (!base.OnCreate())
                return false;

            m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 1, 0, 1000, UnitType.None);

            //For SATA3, the SATA spec says a data rate Test Duration of 2.5 minutes is required.
            m_IntegrationTime = new VFValue("Test Duration", 1200, 1, 3600, UnitType.Second);
            // Gen1 gets 600 s, Gen2 300 s and any other generation 150 s, so the 1200 s default
            // above is overwritten in every branch.
            if (SataGeneration == GenerationE.Gen1)
            {
                m_IntegrationTime.SetValueAndDefault(600);//Set default to 10 minutes.
                m_IntegrationTime.Description += " The default value is 10 minutes = 600 seconds.";
            }
            else if (SataGeneration == GenerationE.Gen2)
            {
                m_IntegrationTime.SetValueAndDefault(300);//Set default to 5 minutes.
                m_IntegrationTime.Description += " The default value is 5 minutes = 300 seconds.";
            }
            else
            {
                m_IntegrationTime.SetValueAndDefault(150);
                m_IntegrationTime.Description += " The default value is 2.5 minutes = 150 seconds.";
            }

            base.Properties.Add(m_AllowedFrameErrors, @"The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed");
            base.Properties.Add(m_IntegrationTime, @"The duration for the Frame Error Measurement.");

            // The range runs from 100 kHz to the base class's MaxSJFrequency, with a default of 10
            // MHz.
            m_SJFrequency = new VFValue("SJ Frequency", 10e6, 100e3, MaxSJFrequency, UnitType.Hertz);
            base.Properties.Add(m_SJFrequency, "The frequency of the sinusoidal jitter component.");
            m_SJFrequency.Category = SataProcedure.CategoryDataGenerator;

            // The default is the spec maximum, and the upper limit is GetMaxSJ at the default
            // frequency combined with the random jitter's maximum limit.
            m_SinusoidalJitter = new VFValue("Sinusoidal Jitter", m_SinusoidalJitterSpec.MaxAbsolute.Value, 0.1, GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.MaxLimit), UnitType.UnitInterval);
            // The limit adds ISI to both maxima; for example, 0.4 + 0.2 + 0.1 UI gives 0.7 UI.
            m_TotalJitter = new VFValue("Total Jitter", m_TotalJitterSpec.CenterAbsolute.Value, 0.1, m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI, UnitType.UnitInterval);
            base.Properties.Add(m_SinusoidalJitter, "The amount of sinusoidal jitter added to the test signal");
            m_SinusoidalJitter.Category = SataProcedure.CategoryDataGenerator;
            m_TotalJitter.Category = SataProcedure.CategoryDataGenerator;

            //deviation
            m_DataRateDeviation.SetValueAndDefault(0);
            base.Properties.Add(m_DataRateDeviation, "Specifies deviation from the current data rate, SATA specification is +-350 ppm.");

            //Ssc deviation
            base.Properties.Add(m_SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 0 ppm.");

            //Ssc Frequency
            base.Properties.Add(m_SscFrequency, "SSC frequency. SATA specification is from 30 to 33 kHz.");

            // Only properties still without a category get this test's category, so the data
            // generator ones set above keep theirs.
            foreach (VFObject o in base.Properties)
                if (string.IsNullOrEmpty(o.Category))
                    o.Category = SataProcedure.CategoryPrefixSpecificTest + Name;

            // Subscribed last because both handlers read the SJ frequency and change the
            // sinusoidal and total jitter values, which must all exist by then.
            m_SJFrequency.ValueChanged += OnJitterFrequencyChanged;
            m_RandomJitter.ValueChanged += OnRandomJitterChanged;
            return true;
        }

        protected override bool Init()
        {
            if (!base.Init())
                return false;

            // An abort ends Init as a success, so the generator is not set up and the DUT is not
            // switched.
            if (Abort)
                return true;

            // Recomputed here because the user may have edited any of the three parts after
            // OnCreate.
            m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            SetRandomJitter(m_RandomJitter.Value);
            SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequency.Value);

            InitGraphTable();

            // Without the DUT in this mode no frames can be counted, so Init logs a critical
            // message and fails.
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
            // ISI is stored in UI and printed in mUI, so 0.05 shows as "50 mUI".
            m_GraphTable.AddParameter("ISI", (IsiLevelUI * 1e3).ToString("###0") + " mUI");
            // Adds the columns that Step fills for each measurement.
            m_GraphTable.AddFurtherColumn("Frame Errors", 10, false);
            m_GraphTable.AddFurtherColumn("Frames", 10, false);
        }

        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if (!base.Step(stepInfo))
                return false;
            if (Abort)
                return true;

            // Blocks for m_IntegrationTime seconds while errors and received frames are counted.
            ErrorRatioMeasurementResult result = MeasureFrameErrorRateForTimeInSeconds(m_IntegrationTime.Value);
            // When no frames arrive, the error count becomes Double.MaxValue, which always exceeds
            // the allowed count (at most 1000), so the step fails.
            if (result.ReceivedCounter == 0)
                result.ErrorCounter = Double.MaxValue;

            AddEntry(m_TableName, "Frame Errors", result.ErrorCounter.ToString());
            AddEntry(m_TableName, "Frames", result.ReceivedCounter.ToString());
            // With 1 error allowed, 1 error passes and 2 errors fail.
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
        #endregion

        #region Private Functions
        private void OnJitterFrequencyChanged(object src, EventArgs args)
        {
            // An out-of-range frequency leaves all limits unchanged.
            if (m_SJFrequency.CheckLimits() == false)
                return; // value outside SJ Frequency range

            // This uses the current random jitter value rather than its maximum limit, as OnCreate
            // does.
            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            // The user is told about the change only when the current value no longer fits the new
            // limit.
            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                Services.UserInteraction.ShowMessage(
                    "The changed SJ Frequency (" + m_SJFrequency + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1e3).ToString() + " mUI.\nSinusoidal Jitter has been clipped to that amount.", "Sinusoidal Jitter value changed");

                // The value is clipped to the new limit, and total jitter is then recomputed from
                // it.
                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;

                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }

        private void OnRandomJitterChanged(object src, EventArgs args)
        {
            // An out-of-range random jitter value leaves all limits unchanged.
            if (m_RandomJitter.CheckLimits() == false)
                return; // value outside Random Jitter range

            // Same recomputation as for a frequency change, driven here by the new random jitter
            // value.
            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                Services.UserInteraction.ShowMessage(
                    "The changed Random Jitter value (" + m_RandomJitter + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1e3).ToString() + " mUI.\nSinusoidal Jitter has been clipped to that amount.", "Sinusoidal Jitter value changed");

                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }
        #endregion
    }
}
