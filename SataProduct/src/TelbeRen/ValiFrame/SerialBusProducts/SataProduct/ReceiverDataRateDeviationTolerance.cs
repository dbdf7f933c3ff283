/*
 * Measures how far the receiver's data rate can be moved below and above nominal before frame
 * errors exceed a set count, then judges the result against the data rate deviation spec. OnCreate
 * registers the user properties and hands TestDataRateDeviation to a binary search. Init applies
 * jitter, clears both passed-deviation results and puts the DUT into BIST L. Step index 0 searches
 * toward the minimum deviation; any later step searches toward the maximum and sets the verdict.
 * Two jitter handlers keep the sinusoidal and total jitter limits consistent when SJ frequency or
 * random jitter changes.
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
    /// Data Rate Deviation Tolerance Test Procedure
    /// </summary>
    public class ReceiverDataRateDeviationTolerance : ReceiverProcedure
    {
        VFValue m_AllowedFrameErrors;
        VFValue m_NoOfFrames;
        VFValue m_SJFrequency;
        VFValue m_SinusoidalJitter;
        VFValue m_TotalJitter;
        VFValue m_DataRateDeviationStepSize;
        VFValue m_MinDataRateDeviation;
        VFValue m_MaxDataRateDeviation;
        VFSearch m_Search;
        /// <summary>
        /// Deviations in ppm returned by the two searches; both are reset to 0 in Init, and the
        /// minimum one from step 0 is read again by the later step's pass check.
        /// </summary>
        double m_MinPassedDeviation;
        double m_MaxPassedDeviation;

        public ReceiverDataRateDeviationTolerance(int procedureID, DataRateE sataDataRate)
            : base(procedureID, sataDataRate)
        {
            base.Name = DataRateString + " Rcvr Data Rate Deviation Tolerance";
            this.Description = "Determine the upper and lower data rate deviation thresholds where the DUT starts producing errors.";
            TableName = DataRateStringWithoutSpecialChar + " Rcvr Data Rate Tol";
        }

        #region Public Functions
        public override bool OnCreate()
        {
            if (!base.OnCreate())
                return false;

            // Defaults to 1 allowed error and accepts 0 to 1000.
            m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 1, 0, 1e3, UnitType.None);
            base.Properties.Add(m_AllowedFrameErrors, @"The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed");

            m_NoOfFrames = new VFValue("Number of Frames", 5000, 1000, 1e9, UnitType.None);
            base.Properties.Add(m_NoOfFrames, "The number of frames used for one Frame Error Measurement.");

            m_SJFrequency = new VFValue("SJ Frequency", 62e6, 1E5, MaxSJFrequency, UnitType.Hertz);
            base.Properties.Add(m_SJFrequency, "The frequency of the sinusoidal jitter component.");
            m_SJFrequency.Category = SataProcedure.CategoryDataGenerator;

            // Defaults to the spec maximum; the upper limit comes from GetMaxSJ at the default SJ
            // frequency and the random jitter's maximum limit.
            m_SinusoidalJitter = new VFValue("Sinusoidal Jitter", m_SinusoidalJitterSpec.MaxAbsolute.Value, 0.1, GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.MaxLimit), UnitType.UnitInterval);
            base.Properties.Add(m_SinusoidalJitter, "The amount of sinusoidal jitter added to the test signal.");
            m_SinusoidalJitter.Category = SataProcedure.CategoryDataGenerator;

            // Not added to Properties, so the category loop below does not touch it; Init
            // recomputes its value from its parts.
            m_TotalJitter = new VFValue("Total Jitter", m_TotalJitterSpec.CenterAbsolute.Value, 0.1, m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI, UnitType.UnitInterval);
            m_TotalJitter.Category = SataProcedure.CategoryDataGenerator;

            //deviation
            m_DataRateDeviationStepSize = new VFValue("Deviation Step Size", 100, 5, 1e3, UnitType.PartPerMillion);
            base.Properties.Add(m_DataRateDeviationStepSize, "The amount by which the data rate deviation is increased every step to find out the maximum deviation a DUT can tolerate.");
            // Default -4000 ppm, range -10000 to 0; it is the end point of the step 0 search.
            m_MinDataRateDeviation = new VFValue("Min Deviation", -4e3, -10e3, 0, UnitType.PartPerMillion);
            base.Properties.Add(m_MinDataRateDeviation, "The minimum tested amount of data rate deviation.");
            m_MaxDataRateDeviation = new VFValue("Max Deviation", 4e3, 0, 10e3, UnitType.PartPerMillion);
            base.Properties.Add(m_MaxDataRateDeviation, "The maximum tested amount of data rate deviation.");

            //Ssc deviation
            base.Properties.Add(m_SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 0 ppm.");

            //Ssc Frequency
            base.Properties.Add(m_SscFrequency, "SSC frequency. Default is 33kHz");

            // Gives every property still without a category, including the shared SSC properties,
            // a category made from the test-specific prefix and this procedure's name.
            foreach (VFObject o in base.Properties)
                if (string.IsNullOrEmpty(o.Category))
                    o.Category = SataProcedure.CategoryPrefixSpecificTest + Name;

            // The search calls TestFunction once for each deviation it probes.
            m_Search = new VFSearch(AlgorithmE.BinarySearch, this);
            m_Search.TestFunction = TestDataRateDeviation;

            m_SJFrequency.ValueChanged += OnJitterFrequencyChanged;
            m_RandomJitter.ValueChanged += OnRandomJitterChanged;
            return true;
        }

        protected override bool Init()
        {
            if (!base.Init())
                return false;

            if (Abort)
                return true;

            // Total jitter is the sum of its parts, e.g. 0.3 UI SJ + 0.1 UI RJ + 0.05 UI ISI =
            // 0.45 UI.
            m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            SetRandomJitter(m_RandomJitter.Value);
            SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequency.Value);

            InitGraphTable();
            m_MinPassedDeviation = 0;
            m_MaxPassedDeviation = 0;
            StepMessage = "Min Deviation";

            // If the DUT cannot be put into BIST L, Init logs a critical message and fails.
            if (!SetDutInBistL())
            {
                Log.Critical("Could not receive frames");
                return false;
            }

            return true;
        }

        protected override void AddGraphTableDetails()
        {
            m_GraphTable.AddParameter(m_DataRateDeviationSpec.Description);
            m_GraphTable.AddParameter(m_TotalJitter.Name, m_TotalJitter.ToString());
            m_GraphTable.AddParameter("ISI", (IsiLevelUI * 1e3).ToString("###0") + " mUI");

            // Extra columns that receive the two found deviations.
            m_GraphTable.AddFurtherColumn("Min Passed Data Rate Deviation", UnitType.PartPerMillion, 0, 0, 9);
            m_GraphTable.AddFurtherColumn("Max Passed Data Rate Deviation", UnitType.PartPerMillion, 0, 0, 9);
        }

        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if (!base.Step(stepInfo))
                return false;
            if (Abort)
                return true;

            if (stepInfo.StepIndex == 0) // search min deviation
            {
                // Searches from 0 toward the configured minimum in steps of the step size; the
                // returned point's YValue becomes the minimum passed deviation.
                m_MinPassedDeviation = ((Y1Lane)m_Search.FindLimit(0, m_MinDataRateDeviation.Value, m_DataRateDeviationStepSize.Value)).YValue;
                // After an abort the partial result is neither recorded nor logged.
                if (Abort)
                    return true;

                AddEntry(m_TableName, "Min Passed Data Rate Deviation", m_MinPassedDeviation);
                Log.Progress("Min Passed Data Rate Deviation: " + m_MinPassedDeviation.ToString() + " ppm");
                StepMessage = "Max Deviation";
                // Requests the next step, which runs the maximum search.
                FireNextStepRequest();
            }
            else // search max deviation
            {
                m_MaxPassedDeviation = ((Y1Lane)m_Search.FindLimit(0, m_MaxDataRateDeviation.Value, m_DataRateDeviationStepSize.Value)).YValue;
                if (Abort)
                    return true;

                AddEntry(m_TableName, "Max Passed Data Rate Deviation", m_MaxPassedDeviation);
                Log.Progress("Max Passed Data Rate Deviation: " + m_MaxPassedDeviation.ToString() + " ppm");

                // Starts from the spec maximum. If the user's search range ends below it, the bar
                // drops to half a step below that end, e.g. max 4000 ppm and step 100 ppm gives
                // 3950 ppm.
                double maxLimit = m_DataRateDeviationSpec.MaxAbsolute.Value;
                if (m_MaxDataRateDeviation.Value < maxLimit)
                    maxLimit = m_MaxDataRateDeviation.Value - m_DataRateDeviationStepSize.Value / 2;

                // Mirrors the maximum case, e.g. min -4000 ppm and step 100 ppm gives -3950 ppm
                // when that is above the spec minimum.
                double minLimit = m_DataRateDeviationSpec.MinAbsolute.Value;
                if (m_MinDataRateDeviation.Value > minLimit)
                    minLimit = m_MinDataRateDeviation.Value + m_DataRateDeviationStepSize.Value / 2;

                // Passes only if both directions reached their bars; one short side fails the
                // procedure.
                if (m_MaxPassedDeviation >= maxLimit && m_MinPassedDeviation <= minLimit)
                {
                    AddResult(m_TableName, true);
                    Result.Value = ProcedureResultType.Passed;
                }
                else
                {
                    AddResult(m_TableName, false);
                    Result.Value = ProcedureResultType.Failed;
                }
            }

            return true;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Search callback: sets the generator deviation to the probed value, measures with one
        /// retry, logs the point and wraps the pass flag.
        /// </summary>
        private ITestPointResult TestDataRateDeviation(ITestPointY deviation)
        {
            SetDataRateDeviation(((Y1Lane)deviation).YValue);

            TestPointResult1Lane result = new TestPointResult1Lane();
            bool passed = TestCurrentPointWithRetry();
            LogTestPoint(((Y1Lane)deviation).YValue, passed);
            result.Result = passed;

            return result;
        }

        /// <summary>
        /// On a first failure, unless aborted, the DUT is put back into BIST L and measured once
        /// more; if that re-entry fails, the point fails without a second measurement.
        /// </summary>
        bool TestCurrentPointWithRetry()
        {
            if (TestCurrentPoint())
                return true;

            if (Abort)
                return false;

            if (!SetDutInBistL())
                return false;

            return TestCurrentPoint();
        }

        /// <summary>
        /// Passes when errors do not exceed the allowed count and at least one frame arrived, e.g.
        /// allowed 1 with 1 error in 5000 frames passes, while 0 received frames fails even with 0
        /// errors.
        /// </summary>
        bool TestCurrentPoint()
        {
            ErrorRatioMeasurementResult result = MeasureFrameErrorRateForNumFrames(m_NoOfFrames.Value);

            return result.ErrorCounter <= m_AllowedFrameErrors.Value && result.ReceivedCounter > 0;
        }

        void LogTestPoint(double deviation, bool passed)
        {
            // Rounds to 5 digits with midpoints away from zero before logging.
            Log.Progress("Data Rate Deviation: " + VFMath.Round(deviation, 5, MidpointRounding.AwayFromZero).ToString() + " ppm " + (passed ? "passed" : "failed"));
        }

        /// <summary>
        /// Simulation: after a 100 ms pause, deviations within three times the spec range report no
        /// errors, and others report errors for half the configured frame count.
        /// </summary>
        protected override ErrorRatioMeasurementResult GetSimulatedErrorRate()
        {
            System.Threading.Thread.Sleep(100);
            if (FrameGenerator.DataRateDeviationPpm >= m_DataRateDeviationSpec.MinAbsolute.Value * 3 &&
                FrameGenerator.DataRateDeviationPpm <= m_DataRateDeviationSpec.MaxAbsolute.Value * 3)
            {
                return new ErrorRatioMeasurementResult() { ErrorCounter = 0, ReceivedCounter = m_NoOfFrames.Value };
            }
            else
            {
                return new ErrorRatioMeasurementResult() { ErrorCounter = m_NoOfFrames.Value / 2, ReceivedCounter = m_NoOfFrames.Value };
            }
        }

        /// <summary>
        /// Ignores out-of-range frequencies. Otherwise it recomputes the SJ maximum from the
        /// current random jitter value and total jitter's maximum as SJ maximum + RJ + ISI. It
        /// clips SJ and tells the user only when the current SJ exceeds the new maximum.
        /// </summary>
        private void OnJitterFrequencyChanged(object src, EventArgs args)
        {
            if (m_SJFrequency.CheckLimits() == false)
                return; // value outside SJ Frequency range

            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                Services.UserInteraction.ShowMessage(
                    "The changed SJ Frequency (" + m_SJFrequency + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1e3).ToString() + " mUI.\nSinusoidal Jitter has been clipped to that amount.", "Sinusoidal Jitter value changed");

                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;

                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }

        /// <summary>
        /// Same recalculation and clipping as the frequency handler, triggered by random jitter
        /// changes and skipped when the new random jitter is out of range.
        /// </summary>
        private void OnRandomJitterChanged(object src, EventArgs args)
        {
            if (m_RandomJitter.CheckLimits() == false)
                return; // value outside Random Jitter range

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
