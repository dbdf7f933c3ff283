/*
 * Calibrates the data generator's sinusoidal jitter output. It sweeps the set SJ amplitude upward
 * and measures the resulting jitter at every frequency in a list, building
 * FrameGenerator.SjCalTable row by row. OnCreate defines the editable properties, Init takes a
 * zero-SJ reading and an initial scale factor and prepares the sweep and graph, and each Step
 * measures one set level across all frequencies and then either requests the next step or decides
 * pass or fail. MeasureSinusoidalJitterUI converts the analyzer's periodic jitter RMS into
 * peak-to-peak UI. Once Init has set the scale factor, it uses it to bound which readings are
 * accepted.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// A calibration for sinusoidal jitter. For a given random jitter value the sj values are
    /// swept. For each sj value the measured jitter is recorded. If a value cannot be measured,
    /// it is extrapolated from the values measured so far.
    /// </summary>
    internal class CalibrationSinusoidalJitter : CalibrationProcedure
    {
        private VFInteger m_Transitions;
        private VFValue m_RandomJitter;
        private VFValue m_StopSetJitter;
        private VFValue m_StepSizeSetJitter;
        private VFValue m_MaxFrequency;

        /// <summary>
        /// Filled in Init; each entry becomes one Y column of the SJ calibration table, in this
        /// order.
        /// </summary>
        private List<double> m_FrequencyList = new List<double>();
        /// <summary>
        /// Reading taken with SJ set to zero; it is subtracted when deriving the scale factor and
        /// added back when predicting expected readings.
        /// </summary>
        private double m_ZeroMeasuredJitter;
        /// <summary>
        /// Ratio of set SJ to measured SJ above the zero reading; MeasureSinusoidalJitterUI divides
        /// the set level by it to predict a reading.
        /// </summary>
        private double m_ScaleFactor;
        /// <summary>
        /// While false, MeasureSinusoidalJitterUI applies no acceptance window, so the Init
        /// readings taken before the factor exists are never rejected as out of range.
        /// </summary>
        private bool m_ScaleFactorInitialized;
        /// <summary>
        /// Set-jitter levels from zero to Stop Jitter; its Current value is the level used by the
        /// running Step.
        /// </summary>
        private SweepRange m_SetJitterRange;
        /// <summary>
        /// Smallest measured value of the last complete row, compared against the spec to decide
        /// when to stop and whether the run passes.
        /// </summary>
        private double m_MaxMeasurableJitter;

        public CalibrationSinusoidalJitter(int procedureID, DataRateE sataDataRate) : base(procedureID, sataDataRate)
        {
            Name = DataRateString + " Sinusoidal Jitter Calibration";
            Description = "Calibrates sinusoidal jitter using the MFTP pattern.";
            TableName = DataRateStringWithoutSpecialChar + " SJ Calibration";
        }

        public override bool OnCreate()
        {
            if (!base.OnCreate())
            {
                return false;
            }
            m_UseRJCalTable = true;
            m_UseIsiTrace = false;
            m_UseSwitch = false;

            // Random Jitter
            m_RandomJitter = new VFValue("Random Jitter", m_RandomJitterSpec.MaxAbsolute.Value, 0, 0.22, UnitType.UnitInterval);
            m_RandomJitter.SetValueAndDefault(0);
            m_RandomJitter.AccessRights.SetValues(VFAccessRights.EditableInExpertMode);
            m_RandomJitter.Description = "The amount of random jitter used during this calibration. This value stays the same for all steps.";
            m_RandomJitter.Category = SataProcedure.CategoryDataGenerator;

            // Transitions
            m_Transitions = new VFInteger("Transitions", 200000, 100000, 1000000);
            m_Transitions.AccessRights.SetValues(VFAccessRights.Editable);
            m_Transitions.Description = "The number of transitions (0 to 1 and 1 to 0) for the jitter measurement.";

            // Step Size
            m_StepSizeSetJitter = new VFValue("Jitter Step Size", 0.1, 0.1, m_SinusoidalJitterSpec.MaxAbsolute.Value * 0.6, UnitType.UnitInterval);
            m_StepSizeSetJitter.AccessRights.SetValues(VFAccessRights.Editable);
            m_StepSizeSetJitter.Description = "The amount of sinusoidal jitter is increased for each step.";

            // Stop
            double maxSJ = GetMaxSJ(MaxSJFrequency, m_RandomJitter.Value);
            // Twice the spec maximum rounded up to a whole number of steps; e.g. spec 0.37 UI and
            // step 0.1 gives 0.74 / 0.1 = 7.4, ceiling 8, so 0.8 UI.
            double minStopSJ = Math.Ceiling((m_SinusoidalJitterSpec.MaxAbsolute.Value * 2) / m_StepSizeSetJitter.Value) * m_StepSizeSetJitter.Value;
            // Rounding to three decimals removes floating-point residue such as 8 * 0.1 giving
            // 0.8000000000000002.
            minStopSJ = VFMath.Round(minStopSJ, 3, MidpointRounding.AwayFromZero);
            // The default is capped by the frequency-dependent maximum, and the allowed range runs
            // from 1.2 times the spec maximum up to that same maximum.
            m_StopSetJitter = new VFValue("Stop Jitter", Math.Min(minStopSJ, maxSJ), m_SinusoidalJitterSpec.MaxAbsolute.Value * 1.2, maxSJ, UnitType.UnitInterval);
            m_StopSetJitter.AccessRights.SetValues(VFAccessRights.Editable);
            m_StopSetJitter.Description = "The maximum amount of sinusoidal jitter that is set on the data generator. The calibration procedure will stop "
                + "before reaching this set value if the measured values already cover the relevant spec range.";

            // Max Frequency
            m_MaxFrequency = new VFValue("Max Jitter Frequency", 150e6, 100e6 * 0.62, 100e6 * 2.4, UnitType.Hertz);
            m_MaxFrequency.AccessRights.SetValues(VFAccessRights.Editable);
            m_MaxFrequency.Description = "The maximum jitter frequency that will be calibrated.";

            // Add Properties
            Properties.Add(m_Transitions);
            Properties.Add(m_StopSetJitter);
            Properties.Add(m_StepSizeSetJitter);
            Properties.Add(m_MaxFrequency);
            Properties.Add(m_RandomJitter);

            // Add more things
            OnCreateHandleCalTable(FrameGenerator.SjCalTable);

            m_Connection = GetConnectionName();

            return true;
        }

        protected override bool Init()
        {
            if (!base.Init())
            {
                return false;
            }
            if (Abort)
            {
                return true;
            }

            // Rebuilds the frequency list from the max frequency property, empties the SJ table
            // and installs the frequencies as its Y columns before any row is appended.
            InitFrequencyList(m_FrequencyList, m_MaxFrequency.Value);
            FrameGenerator.SjCalTable.Clear();
            FrameGenerator.SjCalTable.SetY(m_FrequencyList);

            Product.Bert.SetupSequence(SequenceE.Mftp, PatternE.Mftp, m_DataRate);
            Product.Oscilloscope.InitSjCal(m_DataRate, InitDiffVoltage, m_Ezjit);

            // Max SJ
            double maxSJ = GetMaxSJ(MaxSJFrequency, m_RandomJitter.Value);
            // A Stop Jitter sitting at its old upper limit is treated as tracking the limit, so it
            // follows the newly computed maximum, which depends on the current random jitter
            // value.
            if (m_StopSetJitter.Value == m_StopSetJitter.MaxLimit)
            {
                m_StopSetJitter.SetValueAndDefault(maxSJ);
            }
            // After raising or lowering the limit, any value now above it is clamped down to it.
            m_StopSetJitter.MaxLimit = maxSJ;
            if (!m_StopSetJitter.CheckMaxLimit())
            {
                m_StopSetJitter.Value = m_StopSetJitter.MaxLimit;
            }

            // Random jitter is applied once here and stays constant for every step of the sweep.
            SetRandomJitter(m_RandomJitter.Value);

            // Determine initial scale factor
            m_ScaleFactorInitialized = false;
            double jitterFreq = m_MaxFrequency.Value / 2;
            SetSinusoidalJitter(0, jitterFreq);

            // The 500 ms pauses let the generator output settle before each measurement.
            Thread.Sleep(500);
            // The scale factor is not yet initialized, so this reading and the next are taken
            // without an acceptance window.
            m_ZeroMeasuredJitter = MeasureSinusoidalJitterUI();
            double setJitter = m_SinusoidalJitterSpec.MaxAbsolute.Value / 2;
            SetSinusoidalJitter(setJitter, jitterFreq);
            Thread.Sleep(500);
            double measuredJitter = MeasureSinusoidalJitterUI();

            // A reading far below the set value suggests the half-maximum frequency cannot carry
            // that amplitude. The factor is re-measured at the full stop limit and 5 MHz instead.
            // A NaN reading never compares greater, so it reaches the check below unchanged.
            if (setJitter > 8 * measuredJitter)
            {
                setJitter = m_StopSetJitter.MaxLimit;
                SetSinusoidalJitter(setJitter, 5e6);
                Thread.Sleep(500);
                measuredJitter = MeasureSinusoidalJitterUI();
            }
            // Make sure initial scale factor is in range
            if (double.IsNaN(measuredJitter))
            {
                Log.Critical("Cannot measure sinusoidal jitter. Please check the connections! If the connections are ok try reducing Stop Jitter!");
                return false;
            }

            // E.g. set 0.25 UI, measured 0.27 UI, zero reading 0.02 UI gives 0.25 / (0.27 - 0.02)
            // = 1.0.
            m_ScaleFactor = setJitter / (measuredJitter - m_ZeroMeasuredJitter);
            m_ScaleFactorInitialized = true;

            // Five-decimal rounding keeps the stepped levels free of accumulated floating-point
            // error.
            m_SetJitterRange = SweepRange.FromLinearStepSize(0, m_StopSetJitter.Value, m_StepSizeSetJitter.Value, RoundingTypeE.Decimal, 5);
            m_MaxMeasurableJitter = 0;

            InitGraphTable(false);

            // Shows the level in milli-UI, e.g. 0.1 UI becomes "100 mUI".
            StepMessage = "Set Sinusoidal Jitter = " + string.Format("{0:F0} mUI", Math.Round(m_SetJitterRange.Current * 1000d));

            return true;
        }

        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if (!base.Step(stepInfo))
            {
                return false;
            }
            if (Abort)
            {
                return true;
            }
            // Set when any frequency in this row needed extrapolation; it ends the sweep after
            // this row.
            bool extrapolate = false;

            List<double> newRow = new List<double>();
            SetX(TableName, new VFValue("Set Jitter", m_SetJitterRange.Current, UnitType.UnitInterval));
            for (int freqIndex = 0; freqIndex < m_FrequencyList.Count; freqIndex++)
            {
                if (Abort)
                {
                    return true;
                }

                SetSinusoidalJitter(m_SetJitterRange.Current, m_FrequencyList[freqIndex]);
                Thread.Sleep(500);

                double jitterValue = MeasureSinusoidalJitterUI();
                // NaN means the reading fell outside the acceptance window. It is replaced by an
                // estimate from earlier rows; if none can be made, the row stops short and is not
                // stored.
                if (double.IsNaN(jitterValue))
                {
                    extrapolate = true;
                    if (!GetExtrapolatedValue(ref jitterValue, freqIndex, m_SetJitterRange.Current))
                    {
                        break;
                    }
                }
                newRow.Add(jitterValue);
                AddY(TableName, "Sinusoidal Jitter (" + (m_FrequencyList[freqIndex] / 1000000).ToString() + " MHz)", new VFValue(jitterValue, UnitType.UnitInterval));
            }
            // Only complete rows go into the table, so every stored row has one value per
            // frequency.
            if (newRow.Count == m_FrequencyList.Count)
            {
                List<double> newRowSorted = new List<double>(newRow);
                newRowSorted.Sort();
                // The minimum over all frequencies is used, so the stop and pass checks hold for
                // the worst frequency.
                m_MaxMeasurableJitter = newRowSorted[0]; // check smallest value to ensure we comply with spec in all cases
                FrameGenerator.SjCalTable.AppendFurtherRow(m_SetJitterRange.Current, newRow);
            }
            // MoveNext is evaluated first and advances the range. The sweep continues only while
            // levels remain, no value was extrapolated and the worst frequency is still below 1.2
            // times the spec; e.g. with a 0.5 UI spec it stops once every frequency reads 0.6 UI
            // or more.
            if (m_SetJitterRange.MoveNext() && !extrapolate && m_MaxMeasurableJitter < m_SinusoidalJitterSpec.MaxAbsolute.Value * 1.2)
            {
                StepMessage = "Set Sinusoidal Jitter = " + string.Format("{0:F0} mUI", Math.Round(m_SetJitterRange.Current * 1000d));
                FireNextStepRequest();
            }
            else if (m_MaxMeasurableJitter < m_SinusoidalJitterSpec.MaxAbsolute.Value)
            {
                Result.Value = ProcedureResultType.Failed;
                Log.Critical("Max measurable sinusoidal jitter is smaller than required for compliance test. Please check the connections! " + 
                    "If the connections are ok, try reducing Max Jitter Frequency and/or increasing Stop Jitter!");
            }
            else if (!FrameGenerator.SjCalTable.CheckMonotony())
            {
                Result.Value = ProcedureResultType.Failed;
                Log.Critical("Measured SJ values are not monotonic rising. Please check measurement data!");
            }
            else if (FrameGenerator.SjCalTable.CountX <= 1)
            {
                Result.Value = ProcedureResultType.Failed;
                Log.Critical("Could not measure enough SJ data points. Please check connections and re-run calibration!");
            }
            else
            {
                // The measured table becomes the initial calibration table and is then saved.
                FrameGenerator.SjCalTable.CopyToInitialCalTable();
                SaveCalTable(FrameGenerator.SjCalTable, true);
                Result.Value = ProcedureResultType.Passed;
            }

            return true;
        }

        /// <summary>
        /// Linearly extrapolates a missing reading for one frequency column. It uses the slope
        /// between the first and last stored rows, evaluated at the set level that failed.
        /// </summary>
        private bool GetExtrapolatedValue(ref double extrapolatedValue, int frequencyIndex, double lastSetJitterLevel)
        {
            // The first frequency of a row is never extrapolated, so a NaN there always ends the
            // row.
            if (frequencyIndex == 0)
            {
                return false;
            }
            List<double> xValues;
            FrameGenerator.SjCalTable.GetXColumn(out xValues); // get all currently measured x values
            List<double> yValues;
            FrameGenerator.SjCalTable.GetColumn(frequencyIndex, out yValues); // get all currently measured y values for this frequency
            int countMeasured = yValues.Count;
            // Two stored rows are the minimum needed for a slope.
            if (countMeasured < 2)
            {
                return false;
            }
            double jitterSlope = (yValues[countMeasured - 1] - yValues[0]) / (xValues[countMeasured - 1] - xValues[0]);
            // E.g. rows at set 0 and 0.4 UI reading 0.02 and 0.42 UI give slope 1.0, so set level
            // 0.5 UI yields 0.42 + 1.0 * 0.1 = 0.52 UI.
            extrapolatedValue = yValues[countMeasured - 1] + jitterSlope * (lastSetJitterLevel - xValues[countMeasured - 1]); // extrapolate to be able to calculate upper limit
            return true;
        }

        /// <summary>
        /// Builds the graph for this calibration, either from stored calibration data or from the
        /// current properties before a new sweep.
        /// </summary>
        protected override bool InitGraphTable(bool fromCaldata)
        {
            m_GraphTable = new VFGraphTable(m_TableName);
            m_GraphTable.Caption = m_TableName;
            m_GraphTable.Title = m_GraphTable.Caption;
            m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;

            if (fromCaldata)
            {
                LoadCalParamToGraphTable(FrameGenerator.SjCalTable, m_GraphTable);
            }
            else
            {
                m_GraphTable.AddParameter("Test Pattern", "MFTP", true);
                m_GraphTable.AddParameter(m_RandomJitter, true);
                m_GraphTable.AddParameter(m_Transitions.Name, m_Transitions.Value.ToString());
                m_GraphTable.AddParameter("Data Generator", VFCalTable.InstrumentToParameter(Product.Bert.Instrument), true);
            }

            double maxSjCal = 0, maxSjMeas = 0;
            if (fromCaldata)
            {
                List<double> maxJitterCalList = new List<double>();
                List<double> maxJitterMeasList = new List<double>();
                // For each frequency column, reads the values of the last initial X row, keeping
                // the first and third returned values as set and measured maxima.
                for (int i = 0, count = FrameGenerator.SjCalTable.CountInitialY; i < count; i++)
                {
                    double dummyValue = 0;
                    FrameGenerator.SjCalTable.GetInitial(FrameGenerator.SjCalTable.CountInitialX - 1, i, ref maxSjCal, ref dummyValue, ref maxSjMeas);
                    maxJitterCalList.Add(maxSjCal);
                    maxJitterMeasList.Add(maxSjMeas);
                }
                maxSjCal = maxJitterCalList.Max();
                maxSjMeas = maxJitterMeasList.Max();
            }
            else
            {
                // A fresh sweep can set no more than Stop Jitter, and the measured axis gets 10%
                // headroom above it.
                maxSjCal = m_StopSetJitter.Value;
                maxSjMeas = maxSjCal * 1.1;
            }
            double step = 0.05;
            // Rounds each axis maximum up to a multiple of 0.05 UI, e.g. 0.72 becomes 0.75.
            maxSjCal = Math.Ceiling(maxSjCal / step) * step;
            maxSjMeas = Math.Ceiling(maxSjMeas / step) * step;
            m_GraphTable.DefineXAxis("Set Jitter", 0, maxSjCal, UnitType.UnitInterval, -3, ScaleType.Linear);
            m_GraphTable.DefineY1Axis("Measured Jitter", 0, maxSjMeas, UnitType.UnitInterval, -3, ScaleType.Linear);
            m_GraphTable.AddXColumn("Set Jitter", 0, 8);

            ArrayList freqList;
            if (fromCaldata)
            {
                // Stored data supplies its own frequency list, which may differ from the current
                // property.
                FrameGenerator.SjCalTable.GetInitialYRow(out freqList);
            }
            else
            {
                freqList = new ArrayList(m_FrequencyList);
            }
            foreach (double frequency in freqList)
            {
                // Plot names match the Y column names that Step writes with AddY, so measurements
                // land on these plots.
                m_GraphTable.AddY1Plot("Sinusoidal Jitter (" + (frequency / 1000000).ToString() + " MHz)", 0, 8, false);
            }

            if (!InitTableData(m_GraphTable))
            {
                Log.Critical("Could not initialize graph table \"" + m_GraphTable.Name + "\"");
                return false;
            }

            // For a new sweep, the graph parameters are copied into the calibration table so they
            // are saved with it, and the viewer is attached.
            if (!fromCaldata)
            {
                LoadGraphTableParamToCalParam(m_GraphTable, FrameGenerator.SjCalTable);
                AttachViewer(false);
            }

            return true;
        }

        /// <summary>
        /// Returns measured sinusoidal jitter in UI, or NaN when the reading stays outside the
        /// expected window.
        /// </summary>
        private double MeasureSinusoidalJitterUI()
        {
            if (Offline)
            {
                // Offline mode returns a value derived from the generator's current SJ level
                // instead of measuring.
                return FrameGenerator.SJLevel * 0.98 + 0.007;
            }

            double lowerLimit = 0;
            double upperLimit = double.MaxValue;
            if (m_ScaleFactorInitialized)
            {
                // The window brackets the expected reading, which is the zero reading plus the set
                // level divided by the scale factor, with ±10 mUI. E.g. zero 0.02, level 0.3 and
                // factor 1.0 give lower 0.707 * 0.31 ≈ 0.219 and upper 1.414 * 0.33 ≈ 0.467. The
                // lower bound is kept at 0 or more and the upper bound at 0.1 or more.
                lowerLimit = Math.Max(0.707 * (m_ZeroMeasuredJitter - 0.010 + FrameGenerator.SJLevel / m_ScaleFactor), 0);
                upperLimit = Math.Max(1.414 * (m_ZeroMeasuredJitter + 0.010 + FrameGenerator.SJLevel / m_ScaleFactor), 0.1);
            }

            double periodicJitter;
            VFSeparatedJitterData jitterData = new VFSeparatedJitterData();
            int loopCount = 0;
            do
            {
                if (Abort)
                {
                    // Abort returns 0 rather than NaN, so the caller does not attempt
                    // extrapolation.
                    return 0;
                }
                m_Ezjit.MeasureSeparatedJitterT(m_Transitions.Value, 10);
                m_Ezjit.GetSeparatedJitterData(ref jitterData);
                // A sinusoid's peak equals its RMS times √2 and peak-to-peak doubles that, and
                // multiplying seconds by the data rate gives UI. E.g. 10 ps RMS at 6 Gb/s gives
                // 10e-12 * 1.414 * 2 * 6e9 ≈ 0.17 UI.
                periodicJitter = jitterData.PeriodicJitterRootMeanSquare * Math.Sqrt(2) * 2 * DataRate;
                // The break comes after the increment check, so there are at most 12 measurements
                // (loopCount 0 to 11).
                if (loopCount > 10)
                {
                    break;
                }
                loopCount++;
            } while (double.IsNaN(jitterData.TotalJitter) || (periodicJitter < lowerLimit || periodicJitter > upperLimit));

            // If the retries run out, an out-of-window value becomes NaN. Without an initialized
            // scale factor the window is 0 to MaxValue, so only a NaN reading returns NaN.
            if ((periodicJitter < lowerLimit || periodicJitter > upperLimit))
            {
                periodicJitter = double.NaN;
            }

            return periodicJitter;
        }
    }
}
