/*
 * Calibrates the generator's differential output voltage by stepping the set amplitude and storing
 * the differential eye height measured on the oscilloscope in a one-dimensional calibration table.
 * OnCreate binds the table. Init sets up generator and scope, measures once at the hardware limit
 * to derive a correction factor and the last set voltage of the sweep, and builds the graph. Each
 * Step then sets one amplitude, measures it, appends a point, and either requests the next step or
 * checks and saves the table. m_SetVoltage carries the sweep position between steps, so Init must
 * run before the first Step. Offline, the voltage-measuring helpers return fixed fractions of the
 * set voltage instead of reading the scope.
 */
using System;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    internal class CalibrationDifferentialVoltage : CalibrationProcedure
    {
        #region Private Fields

        /// <summary>
        /// Calibration table with set voltage as X and measured eye height as Y; Init clears it,
        /// each Step appends to it, and the last Step checks and saves it.
        /// </summary>
        private VFCalTable1dim m_CalTable;
        /// <summary>
        /// Last set voltage of the sweep, computed in Init; it is also the X-axis maximum of a
        /// fresh graph.
        /// </summary>
        private double m_StopSetVoltage;
        /// <summary>
        /// Set voltage for the next Step; it starts at m_StartSetVoltage and advances by a quarter
        /// of the sweep span per step.
        /// </summary>
        private double m_SetVoltage;
        /// <summary>
        /// Measured voltage expected at m_StopSetVoltage; 1.1 times this value sizes the Y axis of
        /// a fresh graph.
        /// </summary>
        private double m_StopMeasuredVoltage;
        /// <summary>
        /// Edge times in seconds of the lone one bit and lone zero bit; FindLoneBitPosition resets
        /// all four to zero.
        /// </summary>
        private double m_PosEdgeOneBit;
        private double m_NegEdgeOneBit;
        private double m_PosEdgeZeroBit;
        private double m_NegEdgeZeroBit;
        /// <summary>
        /// Horizontal histogram limits used by MeasureDifferentialLoneBitAmplitude, the first pair
        /// for the one bit and the second for the zero bit.
        /// </summary>
        private double m_OneBit40PercentUI;
        private double m_OneBit60PercentUI;
        private double m_ZeroBit40PercentUI;
        private double m_ZeroBit60PercentUI;
        /// <summary>
        /// First set voltage of the sweep (200 mV) and the lower end of the span that sets the step
        /// size.
        /// </summary>
        private double m_StartSetVoltage = 200E-3;
        #endregion

        #region Constructor

        public CalibrationDifferentialVoltage(int procedureID, DataRateE sataDataRate, UutTypeE dutType) : base(procedureID, sataDataRate)
        {
            Name = DataRateString + " Differential Voltage Calibration";
            Description = "Calibrates the differential voltage with an eye height measurement over 5e6 unit intervals on the Framed COMP pattern.";
            TableName = DataRateStringWithoutSpecialChar + " Diff Voltage Cal";
        }

        #endregion

        #region Public Methods

        public override bool OnCreate()
        {
            if (!base.OnCreate()) return false;

            // This is the table that Init clears, Step appends to and SaveCalTable stores.
            m_CalTable = FrameGenerator.DiffVoltageCalTable;
            OnCreateHandleCalTable(m_CalTable);
            // The ISI trace is used except on a Gen3U host; the de-emphasis calibration table is
            // enabled unconditionally for this procedure.
            m_UseIsiTrace = !IsGen3UHost;
            m_UseDeEmphasisCalTable = true;
            m_Connection = GetConnectionName();

            return true;
        }
        #endregion

        #region Protected Methods

        protected override bool Init()
        {
            if (!base.Init()) return false;
            if (Abort) return true;

            // Init
            // ----
            m_SetVoltage = m_StartSetVoltage;
            // Clearing the table means the monotony and point-count checks in the last Step see
            // only this run's points.
            m_CalTable.Clear();

            // Setup Data Generator and DSO
            // ----------------------------
            Product.Bert.SetupSequence(SequenceE.Alignp, PatternE.Comp, m_DataRate);

            Product.Oscilloscope.InitForEyeHeightMeas(m_DataRate, Product.UseDeEmphasis.Value);
            SetupEmbedding();
            SetRandomJitter(m_RandomJitterSpec.MaxAbsolute.Value);
            SetSinusoidalJitter(m_SinusoidalJitterSpec.MaxAbsolute.Value, 10E6);
            // Drives the output at the hardware maximum, so the following eye-height reading gives
            // the largest voltage the setup can produce.
            SetDifferentialAmplitude(MaxDiffVoltageHardwareLimit);

            // read out max diff amplitude (at hardware limit)
            double maxMeasuredVoltage = MeasureVoltage(MaxDiffVoltageHardwareLimit, true);

            // calculate gain and offset correction coefficients
            double inputCorrectionFactor = MaxDiffVoltageHardwareLimit / maxMeasuredVoltage;
            // The correction factor maps measured voltage to set voltage; for example, a 1.2 V
            // limit measured as 1.0 V gives 1.2.
            Log.Info("Max Measured Voltage = " + maxMeasuredVoltage + " V");
            Log.Info("Scale Factor = " + inputCorrectionFactor);

            // calculate maximum diff amplitude to set
            if (m_IgnoreVoltageLimits)
            {
                m_StopSetVoltage = MaxDiffVoltageHardwareLimit;
            }
            else
            {
                // The sweep ends 10 % above the spec maximum, converted to set voltage, and never
                // goes beyond the hardware limit. Example: a 0.6 V spec maximum with factor 1.2
                // gives 0.792 V, which is kept if the limit is 1.2 V.
                m_StopSetVoltage = Math.Min(m_DiffVoltageSpec.MaxAbsolute.Value * inputCorrectionFactor * 1.1, MaxDiffVoltageHardwareLimit);
            }

            // This is the reading expected at the end of the sweep; 0.792 V with factor 1.2 gives
            // 0.66 V.
            m_StopMeasuredVoltage = m_StopSetVoltage / inputCorrectionFactor;
            Log.Info("Expected Max Calibrated Voltage = " + m_StopMeasuredVoltage + "V");

            // A negative factor, or a maximum below 102 % of the spec minimum, stops the
            // calibration; a maximum below 110 % only warns. Example: with a 0.4 V spec minimum
            // the run fails below 0.408 V and warns below 0.44 V.
            if ((inputCorrectionFactor < 0) || (maxMeasuredVoltage < m_DiffVoltageSpec.MinAbsolute.Value * 1.02))
            {
                Log.Critical("Eye height too small for reasonable calibration. Please check connections!");
                return false;
            }
            else if (maxMeasuredVoltage < m_DiffVoltageSpec.MinAbsolute.Value * 1.1)
            {
                Log.Warning("Eye height smaller than expected. Calibration is still possible and will continue, but please check your connections!");
            }

            // A fresh graph takes its axes from m_StopSetVoltage and m_StopMeasuredVoltage, so
            // both must already be set above.
            InitGraphTable(false);

            StepMessage = "Set Voltage = " + string.Format("{0:F0} mV", Math.Round(m_SetVoltage * 1000));

            return true;
        }

        protected override bool CleanUp(bool sequenceComplete)
        {
            return base.CleanUp(sequenceComplete);
        }

        protected override bool Step(VFSequenceStepInfo stepInfo)
        {
            if (!base.Step(stepInfo)) return false;
            if (Abort) return true;

            // Set level
            // ---------
            SetDifferentialAmplitude(m_SetVoltage);

            // Measure the voltage
            // -------------------
            double measuredVoltage = MeasureVoltage(m_SetVoltage, false);
            // Each step adds exactly one point.
            m_CalTable.Append(m_SetVoltage, measuredVoltage);

            // Table + Viewer Stuff
            // --------------------
            SetX(TableName, new VFValue("Set Voltage", m_SetVoltage, UnitType.Voltage));
            AddY(TableName, "Measured Voltage", new VFValue("Measured Voltage", measuredVoltage, UnitType.Voltage));

            // Additionally check if we have reached the lowest point available
            // ----------------------------------------------------------------
            m_SetVoltage += (m_StopSetVoltage - m_StartSetVoltage) / 4;
            // The step is a quarter of the span, which gives five points. Example: start 0.2 V and
            // stop 0.6 V give steps of 0.1 V through 0.2, 0.3, 0.4, 0.5 and 0.6 V, and 0.7 V ends
            // the sweep. Rounding to four decimals lets a sum such as 0.6000000001 still count as
            // the stop point, where it is clamped to exactly m_StopSetVoltage.
            if (VFMath.Round(m_SetVoltage, 4) <= VFMath.Round(m_StopSetVoltage, 4))
            {
                if (m_SetVoltage > m_StopSetVoltage)
                {
                    m_SetVoltage = m_StopSetVoltage;
                }
                StepMessage = "Set Voltage = " + string.Format("{0:F0} mV", Math.Round(m_SetVoltage * 1000));
                // m_SetVoltage already holds the voltage for the requested step.
                FireNextStepRequest();
            }
            else
            {
                // Check result
                // ------------
                m_CalTable.MonotonyY = MonotonyType.Rising;
                // A measured voltage that is not rising fails the calibration before the point
                // count is checked.
                if (!m_CalTable.CheckMonotony())
                {
                    Result.Value = ProcedureResultType.Failed;
                    Log.Critical("Measured differential voltage is not monotonic rising. Please check measurement data!");
                }
                else if (m_CalTable.Count <= 1)
                {
                    Result.Value = ProcedureResultType.Failed;
                    Log.Critical("Could not measure enough differential voltage data points. Please check connections and re-run calibration!");
                }
                else
                {
                    // Only a passing table is copied to the initial table and saved.
                    m_CalTable.CopyToInitialCalTable();
                    SaveCalTable(m_CalTable, true);
                    Result.Value = ProcedureResultType.Passed;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the graph table. With fromCaldata, the axes end at the table's last initial point
        /// and the stored parameters are loaded. Otherwise, the axes end at the planned sweep
        /// limits, the pattern and generator are recorded as parameters, and these are copied into
        /// the calibration table before the viewer is attached.
        /// </summary>
        protected override bool InitGraphTable(bool fromCaldata)
        {
            // create new graph table
            // ----------------------
            m_GraphTable = new VFGraphTable(m_TableName);
            m_GraphTable.Caption = m_TableName;
            m_GraphTable.Title = m_GraphTable.Caption;
            m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;

            // Define axes
            // -----------
            double voltageX, voltageY;
            if (fromCaldata)
            {
                // The last initial point supplies both axis maxima; saved tables have passed the
                // rising check in Step.
                m_CalTable.GetInitial(m_CalTable.CountInitial - 1, out voltageX, out voltageY);
            }
            else
            {
                voltageX = m_StopSetVoltage;
                // Gives 10 % headroom above the expected maximum reading.
                voltageY = m_StopMeasuredVoltage * 1.1;
            }
            // Rounds up to the next 0.1 V above the value. Example: 0.734 becomes 0.8. On an exact
            // multiple the floating-point remainder decides: 0.4 becomes 0.5, but 0.7 stays 0.7.
            voltageX = Math.Round(voltageX - (voltageX % 0.1) + 0.1, 3);
            voltageY = Math.Round(voltageY - (voltageY % 0.1) + 0.1, 3);

            m_GraphTable.DefineXAxis("Set Voltage", new VFValue(0, UnitType.Voltage), new VFValue(voltageX, UnitType.Voltage), -3, ScaleType.Linear);
            m_GraphTable.DefineY1Axis("Measured Voltage", new VFValue(0, UnitType.Voltage), new VFValue(voltageY, UnitType.Voltage), -3, ScaleType.Linear);

            // Define curves
            // -------------
            m_GraphTable.AddXColumn("Set Voltage", 0, 6);
            m_GraphTable.AddY1Plot("Measured Voltage", 0, 6, false);

            // Test conditions
            // ---------------
            if (fromCaldata)
            {
                LoadCalParamToGraphTable(m_CalTable, m_GraphTable);
            }
            else
            {
                string pattern = Product.Bert.GetFramedCompPatternName();
                m_GraphTable.AddParameter("Test Pattern", pattern, true);
                m_GraphTable.AddParameter("Data Generator", VFCalTable.InstrumentToParameter(Product.Bert.Instrument), true);
            }

            if (!InitTableData(m_GraphTable))
            {
                Log.Critical("Could not initialize graph table \"" + m_GraphTable.Name + "\"");
                return false;
            }

            if (!fromCaldata)
            {
                // Only a fresh run copies the graph parameters into the calibration table, so they
                // are saved together with it.
                LoadGraphTableParamToCalParam(m_GraphTable, m_CalTable);
                AttachViewer(false);
            }

            return true;
        }

        /// <summary>
        /// Searches the differential signal for the 20-bit pattern and derives edge times from the
        /// match time. In the pattern, bit 4 is a single 1 between zeros and bit 18 a single 0
        /// between ones, so the one bit spans 4 to 5 UI and the zero bit 18 to 19 UI after the
        /// match. The m_ edge fields are reset to zero, and the results go to the out parameters.
        /// </summary>
        private void FindLoneBitPosition(out double posEdgeOneBit, out double negEdgeOneBit, out double posEdgeZeroBit, out double negEdgeZeroBit)
        {
            double searchSpeed = 2e10;
            int maxAcquires = 4096;
            double searchVoltage = 100E-03; // 100mV
            // This value is overwritten below by the framed pattern length in UI divided by
            // DataRate; for example, two aligns give 41520 + 400 + 14 = 41934 UI.
            double timeout = 1.41e-5;
            double tolerance = 0;
            string pattern = "00001000110110111101";

            // initialize variables
            // --------------------
            m_PosEdgeOneBit = 0;
            m_NegEdgeOneBit = 0;
            m_PosEdgeZeroBit = 0;
            m_NegEdgeZeroBit = 0;

            // calculate time out
            // ------------------
            timeout = (41520 + 5 * (int)Product.FramedCompNumAligns * 40 + 14) / DataRate;

            // setup scope
            // -----------
            SetDifferentialAmplitude(searchVoltage * 4);
            // Sets the output to 400 mV, both channels to 100 mV/div and the Math1 range to 400
            // mV, with a 50 ms pause after each change.
            System.Threading.Thread.Sleep(50);
            m_Dso.GetChannel(ScopeSourceE.Channel1).SetScale(searchVoltage);
            System.Threading.Thread.Sleep(50);
            m_Dso.GetChannel(ScopeSourceE.Channel3).SetScale(searchVoltage);
            System.Threading.Thread.Sleep(50);
            m_Dso.GetFunction(ScopeSourceE.Math1).SetRange(searchVoltage * 4);
            System.Threading.Thread.Sleep(50);
            m_Dso.GetChannel(ScopeSourceE.Channel4).SetScale(0.1);
            System.Threading.Thread.Sleep(50);
            // Math1 is Channel1 minus Channel3, and the pattern search runs on it.
            m_Dso.SetMathFunction(DsoMathFunctionE.Math1, DSOFunctionE.Subtract, ScopeSourceE.Channel1, ScopeSourceE.Channel3);

            VFScopePatternSearchSetup setup = new VFScopePatternSearchSetup("Lonebit");
            setup.SetAcquisition(searchSpeed, maxAcquires, ScopeSourceE.Math1, ScopeSourceE.Channel4, timeout);
            setup.SetSearchPattern(DataRate, tolerance, pattern);

            // A failed search throws when online; offline, the run continues with whatever time
            // the search returned.
            if (!m_Dso.SearchPattern(setup, out double patternTime) && !Offline)
            {
                throw new Exception("Can not find Lone Bit pattern, Please check if cables to scope are connected properly");
            }

            // Edges are whole-UI offsets from the match; at 6 Gb/s, bit 4 starts 4/6e9 ≈ 667 ps
            // after it.
            posEdgeOneBit = patternTime + 4.0 / DataRate;
            negEdgeOneBit = patternTime + 5.0 / DataRate;
            posEdgeZeroBit = patternTime + 18.0 / DataRate;
            negEdgeZeroBit = patternTime + 19.0 / DataRate;
        }

        /// <summary>
        /// Centres the time base on crossingPoint and limits the histogram to ±1/3 UI around it
        /// (about ±55.6 ps at 6 Gb/s) and to a ±5 mV band around 0 V. After the display is cleared
        /// and 2 s of accumulation, it returns the histogram's most frequent value.
        /// </summary>
        private double MeasureExactCrossingPoint(double crossingPoint)
        {
            m_Dso.SetHistogramAxis(HistogramAxisE.Vertical);
            m_Dso.SetTimeBasePosition(crossingPoint);
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramHorizontalLimits(crossingPoint - (1.0 / DataRate) / 3, crossingPoint + (1.0 / DataRate) / 3);
            System.Threading.Thread.Sleep(500);
            m_Dso.SetHistogramVerticalLimits(+5E-3, -5E-3);
            System.Threading.Thread.Sleep(500);
            m_Dso.ClearDisplay();
            System.Threading.Thread.Sleep(2000);
            return m_Dso.GetHistogramMostFrequentlyValue();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Init and Step both read their voltages through this method, so both use the eye height.
        /// </summary>
        private double MeasureVoltage(double diffVoltage, bool fast = false)
        {
            return MeasureEyeHeight(diffVoltage);
        }

        /// <summary>
        /// Measures the inner eye height of Math1. After an autoscale at 500 ns/div, the time base
        /// is set to 0.15 UI per division, and m_NumAcquisitions single sweeps are taken. Two
        /// histograms in a window of ±1 % of a UI then give the lowest level of the upper rail (0 V
        /// to 5 × setAmplitude) and the highest level of the lower rail; the method returns their
        /// difference.
        /// </summary>
        private double MeasureEyeHeight(double setAmplitude)
        {
            if (Offline)
            {
                // For example, a 1.174 V set amplitude gives 1.0 V.
                return setAmplitude / 1.174;
            }

            // Setup DSO
            // ---------
            m_Dso.ClearDisplay();

            m_Dso.SetMaskEyeFolding(false);
            m_Dso.SetColorGrade(false);

            m_Dso.SetTimeBaseScale(5e-7);

            m_Dso.StartAcquiring();
            Product.Oscilloscope.AutoScaleSource(setAmplitude);
            // When IsUxrJunior is set, the autoscaled scales of both channels are tripled.
            if(m_Dso.IsUxrJunior)
            {
                m_Dso.GetChannel(ScopeSourceE.Channel1).SetScale(m_Dso.GetChannel(ScopeSourceE.Channel1).GetScale() * 3);
                m_Dso.GetChannel(ScopeSourceE.Channel3).SetScale(m_Dso.GetChannel(ScopeSourceE.Channel3).GetScale() * 3);
            }
            m_Dso.ClearDisplay();
            m_Dso.SetMaskEyeFolding(true);
            m_Dso.SetColorGrade(true);
            m_Dso.SetTimeBaseScale((1 / DataRate / 10) * 1.5);
            m_Dso.DisplaySource(ScopeSourceE.Math1);

            if (Product.UseDeEmphasis.Value)
            {
               m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.MaskOpenedPartially, ScopeSourceE.Math1);
            }
            else
            {
               m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.MaskOpenedFully, ScopeSourceE.Math1);
            }

            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Single);

            for (int i = 0; i < Product.Oscilloscope.m_NumAcquisitions; i++)
            {
                m_Dso.AcquireOnce();
            }

            // Setup Histogram
            // ---------------
            m_Dso.SetHistogramVerticalLimits(setAmplitude * 5, 0);
            System.Threading.Thread.Sleep(50);
            double horLimit_Left_UI;
            double horLimit_Right_UI;
            horLimit_Left_UI = -1;
            horLimit_Right_UI = +1;

            m_Dso.SetHistogramHorizontalLimits(horLimit_Left_UI * (1 / DataRate) / 100, horLimit_Right_UI * (1 / DataRate) / 100);
            // Waits 5 s after setting the window, before the histogram is switched on and read.
            System.Threading.Thread.Sleep(5000);

            m_Dso.SetHistogramAxis(HistogramAxisE.Horizontal);
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramDisplay(true);
            System.Threading.Thread.Sleep(50);
            // Example: an upper-rail minimum of 0.38 V and a lower-rail maximum of -0.37 V give
            // 0.75 V.
            double highVoltage = m_Dso.GetHistogramMin();
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramVerticalLimits(0, -setAmplitude * 5);
            System.Threading.Thread.Sleep(50);
            double lowVoltage = m_Dso.GetHistogramMax();
            m_Dso.SetHistogramDisplay(false);
            return highVoltage - lowVoltage;
        }

        /// <summary>
        /// Uses the same histogram windows as MeasureEyeHeight, but without the series of single
        /// acquisitions. Each rail level is its mean minus or plus three standard deviations: 0.40
        /// − 0.03 = 0.37 V and −0.40 + 0.03 = −0.37 V give 0.74 V. Acquisition is stopped
        /// afterwards.
        /// </summary>
        private double MeasureEyeOpening(double diffVoltage)
        {
            if (Offline)
            {
                return diffVoltage / 1.174;
            }

            // Setup Dso
            // ---------
            m_Dso.SetMaskEyeFolding(false);
            m_Dso.SetColorGrade(false);
            m_Dso.ClearDisplay();
            m_Dso.SetTimeBaseScale(5e-7);
            m_Dso.StartAcquiring();
            Product.Oscilloscope.AutoScaleSource(diffVoltage);
            m_Dso.DisplaySource(ScopeSourceE.Math1);
            m_Dso.SetTimeBaseScale((1 / DataRate / 10) * 1.5);

            if (Product.UseDeEmphasis.Value)
            {
                m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.MaskOpenedPartially, ScopeSourceE.Math1);
            }
            else
            {
                m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.MaskOpenedFully, ScopeSourceE.Math1);
            }
            m_Dso.SetColorGrade(true);
            m_Dso.SetMaskEyeFolding(true);

            // Setup Histogram
            // ---------------
            m_Dso.SetHistogramVerticalLimits(diffVoltage * 5, 0);
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramHorizontalLimits(-1 / DataRate / 100, +1 / DataRate / 100);
            System.Threading.Thread.Sleep(5000);

            m_Dso.SetHistogramAxis(HistogramAxisE.Horizontal);
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramDisplay(true);
            System.Threading.Thread.Sleep(50);
            double highVoltage = m_Dso.GetHistogramMean() - 3 * m_Dso.GetHistogramStandardDeviation();
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramVerticalLimits(0, -diffVoltage * 5);
            System.Threading.Thread.Sleep(50);
            double lowVoltage = m_Dso.GetHistogramMean() + 3 * m_Dso.GetHistogramStandardDeviation();
            m_Dso.SetHistogramDisplay(false);
            m_Dso.StopAcquiring();
            return highVoltage - lowVoltage;
        }

        /// <summary>
        /// For each lone bit, centres the time base between its edges and applies its histogram
        /// window. It then reads the level with +diffVoltage for the one bit and -diffVoltage for
        /// the zero bit, and returns high minus low. It depends on the edge and window fields being
        /// set beforehand.
        /// </summary>
        private double MeasureDifferentialLoneBitAmplitude(double diffVoltage)
        {
            if (Offline)
            {
                return diffVoltage / 1.174;
            }

            m_Dso.SetTimeBasePosition((m_PosEdgeOneBit + m_NegEdgeOneBit) / 2);
            m_Dso.SetHistogramHorizontalLimits(m_OneBit40PercentUI, m_OneBit60PercentUI);
            Log.Internal("Measuring one bit at " + diffVoltage + "V");
            double vpHigh = MeasureLoneBitAmplitude(diffVoltage);

            m_Dso.SetTimeBasePosition((m_PosEdgeZeroBit + m_NegEdgeZeroBit) / 2);
            m_Dso.SetHistogramHorizontalLimits(m_ZeroBit40PercentUI, m_ZeroBit60PercentUI);
            Log.Internal("Measuring zero bit at " + (-diffVoltage) + "V");
            double vpLow = MeasureLoneBitAmplitude(-diffVoltage);
            return vpHigh - vpLow;
        }

        /// <summary>
        /// Reads the level of one lone bit, with the sign of setAmplitude choosing the histogram
        /// maximum or minimum. The offline value is half of setAmplitude/1.174, so a high/low pair
        /// differs by setAmplitude/1.174.
        /// </summary>
        private double MeasureLoneBitAmplitude(double setAmplitude)
        {
            if (Offline)
            {
                return setAmplitude / 2.348;
            }

            double pulseWidth = 1.0;
            // Adjust vertical scaling for this range
            System.Threading.Thread.Sleep(50);
            // Rough first scaling: ±0.8 V gives 0.2 V/div on both channels and a 3.2 V Math1
            // range, and the histogram then spans ±2 V.
            m_Dso.GetChannel(ScopeSourceE.Channel1).SetScale(Math.Abs(setAmplitude * pulseWidth/ 4));
            System.Threading.Thread.Sleep(50);
            m_Dso.GetChannel(ScopeSourceE.Channel3).SetScale(Math.Abs(setAmplitude * pulseWidth / 4));
            System.Threading.Thread.Sleep(50);
            m_Dso.GetFunction(ScopeSourceE.Math1).SetRange(Math.Abs(4 * setAmplitude * pulseWidth));

            // Adjust Histogram
            // ----------------
            System.Threading.Thread.Sleep(50);
            m_Dso.SetHistogramVerticalLimits(+2, -2);
            System.Threading.Thread.Sleep(500);
            m_Dso.ClearDisplay();
            System.Threading.Thread.Sleep(2000);

            // Measure
            // -------
            double maxMin = 0;
            int retryCount = 0;
            while (true)
            {
                if (setAmplitude > 0)
                {
                    maxMin = m_Dso.GetHistogramMax();
                }
                else
                {
                    maxMin = m_Dso.GetHistogramMin();
                }

                // A reading at or above 2.49999e36 is rejected, and the loop waits 2 s and reads
                // again; after four rejected reads it throws.
                if (maxMin < 2.49999e36)
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(2000);
                }

                retryCount++;

                if (retryCount > 3)
                {
                    throw new Exception("Can not measure lone bit amplitude at" + setAmplitude + "V");
                }
            }

            // Adjust vertical scaling
            // -----------------------
            double scaleF1;
            // Rescales to the reading: the channel scale is a quarter of it, at least 1 mV/div,
            // and the Math1 range is 16 times that scale. Example: 0.4 V gives 0.1 V/div and 1.6
            // V.
            scaleF1 = Math.Abs(maxMin / 4.0);
            if (scaleF1 < 1e-3) scaleF1 = 1e-3;


            double scaleC1 = 2.0 * 8.0 * scaleF1;

            m_Dso.GetChannel(ScopeSourceE.Channel1).SetScale(scaleF1);
            System.Threading.Thread.Sleep(20);
            m_Dso.GetChannel(ScopeSourceE.Channel3).SetScale(scaleF1);
            System.Threading.Thread.Sleep(20);
            m_Dso.GetFunction(ScopeSourceE.Math1).SetRange(scaleC1);
            System.Threading.Thread.Sleep(20);

            // Adjust Histogram
            // ----------------
            if (setAmplitude > 0)
            {
                // The band runs from 20 % to 160 % of the reading, upper limit first. For example,
                // 0.4 V gives 0.64 to 0.08 V, and -0.4 V gives -0.08 to -0.64 V.
                m_Dso.SetHistogramVerticalLimits(maxMin * 1.6, maxMin * 0.2);
            }
            else
            {
                m_Dso.SetHistogramVerticalLimits(maxMin * 0.2, maxMin * 1.6);
            }
            System.Threading.Thread.Sleep(20);
            m_Dso.ClearDisplay();
            System.Threading.Thread.Sleep(5000);
            // After 5 s of accumulation, the most frequent level is taken as the bit amplitude.
            return m_Dso.GetHistogramMostFrequentlyValue();
        }
        #endregion
    }
}
