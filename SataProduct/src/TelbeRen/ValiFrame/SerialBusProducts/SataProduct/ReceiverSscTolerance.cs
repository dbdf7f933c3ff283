/*
 * Runs a receiver SSC tolerance test. It sweeps the SSC frequency linearly from a minimum to a
 * maximum, and at each frequency searches for the largest SSC deviation at which a frame error
 * measurement still passes. OnCreate registers the user settings and attaches the jitter handlers.
 * Init builds the frequency sweep, programs the jitter and puts the DUT into BIST L. Each Step
 * call runs one search, records the result and either schedules the next frequency or sets the
 * final verdict. The two handlers keep the sinusoidal jitter ceiling consistent with the SJ
 * frequency and the random jitter, and a table-driven estimate supplies error counts in
 * simulation.
 */
using System;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// One instance covers one data rate. Per-frequency results share m_TestPassed, so a single
    /// failing frequency fails the whole run.
    /// </summary>
    public class ReceiverSscTolerance : ReceiverProcedure
    {
        #region Variables
        #region Properties
        /// <summary>
        /// User settings created and registered in OnCreate; the frame error limits feed
        /// TestCurrentPoint and the SSC ranges feed Init and Step.
        /// </summary>
        private VFValue m_AllowedFrameErrors;
        private VFValue m_NoOfFrames;
        private VFValue m_SJFrequency;
        private VFValue m_SinusoidalJitter;
        private VFValue m_TotalJitter;
        private VFValue m_SscDeviationStepSize;
        private VFValue m_MaxSscDeviation;
        private VFValue m_MinSscFrequency;
        private VFValue m_MaxSscFrequency;
        private VFInteger m_SscFrequencySteps;
        #endregion Properties

        /// <summary>
        /// Built in Init from the min/max frequency and step count; its Current feeds
        /// m_SscFrequency, and Step advances it with MoveNext.
        /// </summary>
        private SweepRange m_SscFrequencyRange;

        /// <summary>
        /// Created once in OnCreate; its TestFunction is reassigned on every Step before FindLimit
        /// is called.
        /// </summary>
        private VFSearch m_Search;
        #endregion Variables

        #region Ctors and Procedure overrides
        /// <summary>
        /// The data rate string is part of Name and TableName, so each data rate gets its own
        /// result table.
        /// </summary>
        public ReceiverSscTolerance(int procedureID, DataRateE sataDataRate)
            : base(procedureID, sataDataRate)
        {
            Name = DataRateString + " Rcvr SSC Tolerance";
            TableName = DataRateStringWithoutSpecialChar + " Rcvr SSC Tolerance";
            Description = "Determine the maximum amount of SSC deviation over different frequencies the DUT tolerates without producing errors.";
        }

        public override bool OnCreate()
        {
            // If the base fails, nothing here is created and no handlers are attached.
            if (!base.OnCreate()) return false;

            var category = SataProcedure.CategoryDataGenerator;

            m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 1, 0, 1000);
            Properties.Add(m_AllowedFrameErrors, "The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed.");

            m_NoOfFrames = new VFValue("Number of Frames", 5000, 1000, 1E9);
            Properties.Add(m_NoOfFrames, "The number of frames used for one Frame Error Measurement.");

            m_SJFrequency = new VFValue("SJ Frequency", 62E6, 100e3, MaxSJFrequency, UnitType.Hertz);
            Properties.Add(
                m_SJFrequency,
                "The frequency of the sinusoidal jitter component.");
            m_SJFrequency.Category = category;

            // The initial SJ ceiling is computed with the random jitter's maximum limit, not its
            // current value; the handlers later recompute it from the actual random jitter value.
            m_SinusoidalJitter = new VFValue(
                "Sinusoidal Jitter",
                m_SinusoidalJitterSpec.MaxAbsolute.Value,
                0.1,
                GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.MaxLimit), UnitType.UnitInterval);
            Properties.Add(
                m_SinusoidalJitter,
                "The amount of sinusoidal jitter added to the test signal.");
            m_SinusoidalJitter.Category = category;

            // Total jitter ceiling is the sum of the SJ ceiling, the RJ ceiling and the ISI level
            // in UI, matching how Init derives its value.
            m_TotalJitter = new VFValue(
                "Total Jitter",
                m_TotalJitterSpec.CenterAbsolute.Value,
                0.1,
                m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI,
                UnitType.UnitInterval);
            m_TotalJitter.Category = category;

            // Replaces the inherited default with -350 ppm before registering the setting among
            // this test's properties.
            m_DataRateDeviation.SetValueAndDefault(-350.0);
            Properties.Add(
                m_DataRateDeviation,
                "Specifies deviation from the current data rate. Default is -350 ppm.");

            m_SscDeviationStepSize = new VFValue(
                "SSC Step Size",
                50,
                5,
                500,
                UnitType.PartPerMillion);

            Properties.Add(m_SscDeviationStepSize, "The amount by which the SSC deviation is increased every step to find out the maximum deviation a DUT can tolerate.");

            m_MaxSscDeviation = new VFValue("Max SSC Deviation", 5000, 0, 5000, UnitType.PartPerMillion);
            Properties.Add(m_MaxSscDeviation, "The maximum tested amount of SSC deviation.");

            m_MinSscFrequency = new VFValue("Min SSC Frequency", 30E3, 1E3, 33E3, UnitType.Hertz);
            Properties.Add(m_MinSscFrequency, "The minimum tested SSC frequency.");

            m_MaxSscFrequency = new VFValue("Max SSC Frequency", 33E3, 30E3, 66E3, UnitType.Hertz);
            Properties.Add(m_MaxSscFrequency, "The maximum tested SSC frequency.");

            m_SscFrequencySteps = new VFInteger("Number of SSC Frequency Steps", 10, 1, 100);
            Properties.Add(m_SscFrequencySteps, "The number of SSC frequency steps.");

            // Working value that tracks the current sweep point; it is not added to Properties.
            m_SscFrequency = new VFValue("SSC Frequency", 1E3, UnitType.Hertz);

            // Any setting still without a category goes under this test's own category; the jitter
            // settings already hold the data generator category and keep it.
            foreach (var item in Properties)
            {
                if (string.IsNullOrEmpty(item.Category))
                {
                    item.Category = CategoryPrefixSpecificTest + Name;
                }
            }

            m_Search = new VFSearch(AlgorithmE.SpeedOptimized, this);
            // Detaching before attaching keeps a repeated OnCreate from subscribing the same
            // handler twice.
            m_SJFrequency.ValueChanged -= OnJitterFrequencyChanged;
            m_SJFrequency.ValueChanged += OnJitterFrequencyChanged;
            m_RandomJitter.ValueChanged -= OnRandomJitterChanged;
            m_RandomJitter.ValueChanged += OnRandomJitterChanged;

            return true;
        }

        public override bool OnDispose()
        {
            // Handlers are detached only when the base dispose succeeds.
            if (!base.OnDispose()) return false;
            m_SJFrequency.ValueChanged -= OnJitterFrequencyChanged;
            m_RandomJitter.ValueChanged -= OnRandomJitterChanged;

            return true;
        }
        #endregion Ctors and Procedure overrides

        #region Procedure overrides
        protected override bool Init()
        {
            // The range is built before base.Init, so m_SscFrequency already holds the first sweep
            // point when the base initialisation runs.
            m_SscFrequencyRange = SweepRange.FromNumberOfSteps(
                m_MinSscFrequency.Value,
                m_MaxSscFrequency.Value,
                m_SscFrequencySteps.Value,
                ScaleType.Linear,
                RoundingTypeE.Normal,
                5);

            m_SscFrequency.Value = m_SscFrequencyRange.Current;

            if (!base.Init()) return false;
            // On abort, Init reports success but skips the jitter and DUT setup.
            if (Abort) return true;

            m_TestPassed = true;
            // Total jitter is recomputed from the current SJ, RJ and ISI on every run, whatever
            // its stored value was.
            m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;

            SetRandomJitter(m_RandomJitter.Value);
            SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequency.Value);

            InitGraphTable();

            StepMessage = "SSC Frequency: " + m_SscFrequency.ToFormattedNumberString();

            // Without BIST L no frames can be counted, so this failure ends initialisation.
            if (!SetDutInBistL())
            {
                Log.Critical("Could not receive frames");
                return false;
            }

            return true;
        }

        protected override void AddGraphTableDetails()
        {
            // With a single frequency the results go into plain columns; otherwise an XY plot of
            // deviation against frequency is defined. Step branches on the same count, so both
            // places must stay in agreement.
            if (m_SscFrequencyRange.Count == 1)
            {
                m_GraphTable.AddFurtherColumn("SSC Frequency", UnitType.Hertz, 3);
                m_GraphTable.AddFurtherColumn("Max Passed Deviation", UnitType.PartPerMillion, 0);
            }
            else
            {
                m_GraphTable.DefineXAxis("SSC Frequency", m_MinSscFrequency, m_MaxSscFrequency, 3);
                m_GraphTable.DefineY1Axis("SSC Deviation ", new VFValue(0.0, UnitType.PartPerMillion), m_MaxSscDeviation, 0);
                m_GraphTable.AddXColumn("SSC Frequency");
                m_GraphTable.AddY1Plot("Max Passed Deviation", 0);
                m_GraphTable.AddParameter(m_SscDeviationSpec.Description);
                m_GraphTable.AddParameter(m_SscFrequencySpec.Description);
                m_GraphTable.AddParameter(m_TotalJitter.Name, m_TotalJitter.ToString());
                m_GraphTable.AddParameter("ISI", ((IsiLevelUI * 1e3).ToString("###0") + " mUI"));
            }
        }

        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if (!base.Step(stepInfo)) return false;
            if (Abort) return true;

            // The delegate reads m_SscFrequency.Value each time it is invoked, so the search
            // always tests the frequency set for the current step.
            m_Search.TestFunction = delegate(ITestPointY testValue) { return this.TestSsc(testValue, m_SscFrequency.Value); };

            // Searches deviations from 0 up to the maximum in step-size increments. With a 50 ppm
            // step and a 5000 ppm maximum, the candidates are 0, 50, …, 5000. The YValue of the
            // found limit is the highest passing deviation, or NaN when none passed.
            double deviationPassed = m_Search.FindLimit(0, m_MaxSscDeviation.Value, m_SscDeviationStepSize.Value, StepParameterE.Y1Band).YValue;

            if (Abort) return true;

            if (Double.IsNaN(deviationPassed))
            {
                // Could not pass any SSC maybe DUT failed to receive data
                Log.Progress("DUT did not correctly loop back data at 0 SSC.");
                // -1 ppm is recorded and plotted, fails the spec comparison below, and ends the
                // sweep through the <= 0 check.
                deviationPassed = -1.0;   // Treat as failure
            }

            if (m_SscFrequencyRange.Count == 1)
            {
                AddEntry(TableName, "SSC Frequency", m_SscFrequency);
                AddEntry(TableName, "Max Passed Deviation", new VFValue(deviationPassed, UnitType.PartPerMillion));
            }
            else
            {
                SetX(TableName, m_SscFrequency);
                AddY(TableName, "Max Passed Deviation", new VFValue(deviationPassed, UnitType.PartPerMillion));
            }

            // A frequency passes only when its highest passing deviation reaches the spec's
            // maximum absolute value.
            if (deviationPassed >= m_SscDeviationSpec.MaxAbsolute.Value)
            {
                AddResult(m_TableName, true);
            }
            else
            {
                m_TestPassed = false;
                AddResult(m_TableName, false);
            }

            // The sweep stops early when no positive deviation passed (including a result of
            // exactly 0 ppm) and stops normally when the range is exhausted. Only then is the
            // verdict set from m_TestPassed. Otherwise the next frequency is loaded and another
            // Step is requested.
            if (deviationPassed <= 0 || !m_SscFrequencyRange.MoveNext())
            {
                if (m_TestPassed)
                {
                    Result.Value = ProcedureResultType.Passed;
                }
                else
                {
                    Result.Value = ProcedureResultType.Failed;
                }
            }
            else
            {
                m_SscFrequency.Value = m_SscFrequencyRange.Current;
                StepMessage = "SSC Frequency: " + m_SscFrequency.ToFormattedNumberString();
                FireNextStepRequest();
            }

            return true;
        }
        #endregion Procedure overrides

        #region Search functions

        /// <summary>
        /// Called by the search for each candidate deviation. It programs SSC, measures with one
        /// retry, logs the point and wraps the pass flag in a single-lane result.
        /// </summary>
        private ITestPointResult TestSsc(ITestPointY deviation, double frequency)
        {
            var testResult = new TestPointResult1Lane();

            SetSsc(deviation.YValue, frequency);

            bool testPassed = TestCurrentPointWithRetry();
            LogTestPoint(deviation.YValue, frequency, testPassed);

            testResult.Result = testPassed;

            return testResult;
        }

        /// <summary>
        /// Allows one retry after re-entering BIST L. An abort after the first failure, or a failed
        /// re-entry, returns failure without measuring again.
        /// </summary>
        bool TestCurrentPointWithRetry()
        {
            // Try to test current point
            if (TestCurrentPoint()) return true;
            if (Abort) return false;

            // DUT could be out of bist L - enter bist L again and retry
            if (!SetDutInBistL()) return false;

            // Retry again
            return TestCurrentPoint();
        }

        /// <summary>
        /// Passes when errors do not exceed the allowed count and at least one frame arrived. With
        /// 1 allowed error, 1 error in 5000 frames passes, while 0 errors in 0 received frames
        /// fails.
        /// </summary>
        bool TestCurrentPoint()
        {
            var errorRate = MeasureFrameErrorRateForNumFrames(m_NoOfFrames.Value);

            return errorRate.ErrorCounter <= m_AllowedFrameErrors.Value
                && errorRate.ReceivedCounter > 0;
        }

        private void LogTestPoint(double deviation, double frequency, bool passed)
        {
            // Deviation is logged in ppm and frequency in kHz, each rounded to five decimals;
            // 33000 Hz prints as 33 kHz.
            Log.Progress("SSC: " + VFMath.Round(deviation, 5, MidpointRounding.AwayFromZero) + " ppm, " + VFMath.Round(frequency / 1E3, 5, MidpointRounding.AwayFromZero) + " kHz " + (passed ? "passed" : "failed"));
        }
        #endregion Search functions


        protected override ErrorRatioMeasurementResult GetSimulatedErrorRate()
        {
            var testResult = new ErrorRatioMeasurementResult();
            testResult.ErrorCounter = GetSimulatedErrorCounter();
            // The received count always equals the configured frame count, so only the simulated
            // error counter decides pass or fail.
            testResult.ReceivedCounter = m_NoOfFrames.Value;

            return testResult;
        }

        /// <summary>
        /// Each row pairs an SSC frequency (column 0) with a deviation threshold in ppm (column 1).
        /// The threshold at the generator's current SSC frequency is linearly interpolated between
        /// neighbouring rows.
        /// </summary>
        private double GetSimulatedErrorCounter()
        {
            // Some linear estimation values to simulate SSC dependent CDR jitter tolerance 
            double[,] coordinates = new double[,] { {0, 6000 }, {2000, 5500 }, {4000, 5400}, {6000, 5381 }, {8000, 5361 }, {10000, 5356 }, {12000, 5351 }, {14000, 5351 }, {16000, 5351 }, {18000, 5351 }, {20000, 5341 }, {22000, 5331 }, {24000, 5331 }, {26000, 5331 }, {28000, 5331 }, {30000, 5251 }, {32000, 5231 }, {34000, 5071 }, {36000, 4991 }, {38000, 4991 }, {40000, 4991 }, {42000, 4991 }, {44000, 4991 }, {46000, 5001 }, {48000, 5031 }, {50000, 5011 }, {52000, 5041 }, {54000, 5061 }, {56000, 5091 }, {58000, 5101 }, {60000, 5171 }, {62000, 5201 }, {64000, 5171 }, {66000, 5161 } };

            double pointInterpolated;
            int i = 0;

            // Length / 2 is the row count. The loop stops at the first row whose frequency exceeds
            // the generator's SSC frequency.
            for (; i < coordinates.Length / 2; i++)
            {
                if(coordinates[i,0] > FrameGenerator.SscFrequency) break;
            }

            if(i == 0) // Below start point
            {
                pointInterpolated = coordinates[1, 0];
            }
            else if(i == coordinates.Length / 2) //After end 
            {
                // Above the last row, the last row's threshold is used unchanged.
                pointInterpolated = coordinates[i - 1, 1];
            }
            else
            {
                // Calculate interpolated value
                pointInterpolated = (coordinates[i, 1] - coordinates[i - 1, 1]) / (coordinates[i, 0] - coordinates[i - 1, 0]) * (FrameGenerator.SscFrequency - coordinates[i, 0]) + coordinates[i, 1];
            }

            // Each simulated measurement is delayed by 100 ms.
            Thread.Sleep(100);
            // Deviations strictly below the threshold give zero errors; at or above it, half the
            // frames are counted as errors, which exceeds any allowed count under 2500 at the
            // default frame count.
            if (pointInterpolated > FrameGenerator.SscDeviationPpm) return 0;

            return m_NoOfFrames.Value / 2;
        }

        #region Event handling functions

        /// <summary>
        /// Out-of-limit frequencies are ignored. Otherwise the SJ ceiling is recomputed from the
        /// current random jitter value, and a larger SJ is clamped to the new ceiling after telling
        /// the user, with total jitter updated to match.
        /// </summary>
        private void OnJitterFrequencyChanged(object src, EventArgs args)
        {
            if (!m_SJFrequency.CheckLimits()) return;

            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                // Show message that sinusoidal jitter has been clipped
                UserInteraction.ShowMessage("The changed SJ Frequency (" + m_SJFrequency + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1000).ToString() + " mUI." + "\n" + "Sinusoidal Jitter has been clipped to that amount.",
                    "Sinusoidal Jitter value changed", UserInteraction.OptionsE.OK, UserInteraction.IconE.Information);
                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }

        /// <summary>
        /// Mirrors the SJ frequency handler, triggered by a change of random jitter. Both must keep
        /// the same ceiling formula as OnCreate and Init.
        /// </summary>
        private void OnRandomJitterChanged(object src, EventArgs args)
        {
            if (!m_RandomJitter.CheckLimits()) return;

            m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);
            m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

            if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
            {
                // Show message that sinusoidal jitter has been clipped
                UserInteraction.ShowMessage("The changed Random Jitter value (" + m_RandomJitter + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1000).ToString() + " mUI." + "\n" + "Sinusoidal Jitter has been clipped to that amount.",
                    "Sinusoidal Jitter value changed", UserInteraction.OptionsE.OK, UserInteraction.IconE.Information);
                m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
                m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
            }
        }
        #endregion Event handling functions
    }
}
