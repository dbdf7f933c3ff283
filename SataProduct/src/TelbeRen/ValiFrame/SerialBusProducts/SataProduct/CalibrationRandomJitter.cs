/*
 * Calibrates the frame generator's random jitter. It raises the set jitter from zero in fixed
 * steps, measures the resulting jitter on the oscilloscope, and records each set/measured pair in
 * RjCalTable and in a graph table. Init clears the table, sets up the BERT for the MFTP pattern,
 * sets sinusoidal jitter to 0.0 and resets the step state. Each Step then sets the jitter, waits,
 * measures and appends the pair, and either requests another step or ends the run once a
 * measurement reaches Stop Jitter. m_SetJitter and m_LastMeasuredJitter carry state from Init
 * through every later Step, so Init must run first.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using System;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    class CalibrationRandomJitter : CalibrationProcedure
    {
        #region constructor / destructor
        public CalibrationRandomJitter(int procedureID, DataRateE sataDataRate) :
            base(procedureID, sataDataRate)
        {
            Name = DataRateString + " Random Jitter Calibration";
            TableName = DataRateStringWithoutSpecialChar + " Random Jitter Calibration";
            Description = "Calibrates random jitter using the MFTP pattern.";
        }
        #endregion

        #region create / destroy
        public override bool OnCreate()
        {
            if (!base.OnCreate())
            {
                return false;
            }

            OnCreateHandleCalTable(FrameGenerator.RjCalTable);

            Properties.Add(m_Transitions,
                "The number of transitions (0 to 1 and 1 to 0) for the jitter measurement.");
            Properties.Add(m_StopMeasuredJitter,
                "The amount of measured random jitter where the calibration is stopped.");
            Properties.Add(m_StepSizeSetJitter,
                "The amount by which random jitter is increased for each step.");
            m_Transitions.AccessRights.SetValues(VFAccessRights.Editable);
            m_StopMeasuredJitter.AccessRights.SetValues(VFAccessRights.Editable);
            m_StepSizeSetJitter.AccessRights.SetValues(VFAccessRights.Editable);

            m_UseIsiTrace = false;
            m_UseSwitch = false;
            m_Connection = GetConnectionName();

            return true;
        }
        #endregion // create / destroy

        #region procedure
        protected override bool Init()
        {
            if (!base.Init())
            {
                return false;
            }
            // On abort, Init returns true at this point and leaves the calibration table and the
            // instruments untouched.
            if (Abort)
            {
                return true;
            }

            // Initialize calibration table
            FrameGenerator.RjCalTable.Clear();

            Product.Bert.SetupSequence(SequenceE.Pattern, PatternE.MFTP, m_DataRate);
            Product.Oscilloscope.InitRjCal(m_DataRate, InitDiffVoltage, m_Ezjit);
            SetSinusoidalJitter(0.0, 5e+6);

            // The first Step applies 0 UI. A last measurement of 0.0 is the baseline for the
            // monotonic correction on that first Step.
            m_SetJitter = 0;
            m_LastMeasuredJitter = 0.0;

            InitGraphTable(false);

            // For example, 0.025 UI is rounded to 25 and shown as "Set Random Jitter = 25 mUI".
            StepMessage = "Set Random Jitter = " + string.Format("{0:F0} mUI", Math.Round(m_SetJitter * 1000));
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

            SetRandomJitter(m_SetJitter);

            System.Threading.Thread.Sleep(500);

            double measuredJitter = MeasureRandomJitterUI(m_SetJitter);
            // A NaN result makes Step return false, and the pair is never appended to the table.
            if (double.IsNaN(measuredJitter))
            {
                Log.Critical("Can not measure random jitter. Please check the connections or reduce Stop Jitter.");
                return false;
            }

            // make sure results are monotonic
            if ((measuredJitter <= m_LastMeasuredJitter) && (measuredJitter > (m_LastMeasuredJitter - 0.01)))
            {
                // Only an equal value or a drop of less than 0.01 UI is raised to just above the
                // last value. For example, last 0.150 and measured 0.145 gives 0.1501, while
                // measured 0.135 is kept and later makes CheckMonotony fail. On the first step, a
                // measured 0.0 becomes 0.0001.
                measuredJitter = m_LastMeasuredJitter + 0.0001;
            }

            // add values to VFShowGraph table
            SetX(TableName, new VFValue("Set Jitter", m_SetJitter, UnitType.UnitInterval));
            AddY(TableName, "Measured Jitter", new VFValue(measuredJitter, UnitType.UnitInterval));

            FrameGenerator.RjCalTable.Append(m_SetJitter, measuredJitter);

            m_LastMeasuredJitter = measuredJitter;
            // The increment comes after the pair is recorded, so the next Step and its StepMessage
            // use the new value.
            m_SetJitter += m_StepSizeSetJitter.Value;

            // The point that reaches Stop Jitter is still stored. In the offline model with stop
            // 0.2 and step 0.025, set 0.125 gives 0.178 and continues, while set 0.15 gives 0.203
            // and ends the run with 7 points.
            if (measuredJitter < m_StopMeasuredJitter.Value)
            {
                StepMessage = "Set Random Jitter = " + string.Format("{0:F0} mUI", Math.Round(m_SetJitter * 1000));
                FireNextStepRequest();
                return true;
            }

            if (!FrameGenerator.RjCalTable.CheckMonotony())
            {
                Result.Value = ProcedureResultType.Failed;
                Log.Critical("Measured RJ is not monotonic rising. Please check measurement data!");
            }
            else if (FrameGenerator.RjCalTable.Count <= 1)
            {
                Result.Value = ProcedureResultType.Failed;
                Log.Critical("Could not measure enough RJ data points. Please check connections and re-run calibration!");
            }
            else
            {
                // Only a validated table is copied to the initial table, saved and announced
                // through FireRjCalChanged.
                FrameGenerator.RjCalTable.CopyToInitialCalTable();

                SaveCalTable(FrameGenerator.RjCalTable, true);

                Result.Value = ProcedureResultType.Passed;

                Product.FireRjCalChanged();
            }

            return true;
        }
        #endregion // procedure

        #region graph
        /// <summary>
        /// With fromCaldata, parameters come from RjCalTable and the axis ranges from its last
        /// initial entry. Otherwise the current settings are written into the graph, copied back to
        /// the table's parameters, and a viewer is attached.
        /// </summary>
        protected override bool InitGraphTable(bool fromCaldata)
        {
            m_GraphTable = new VFGraphTable(m_TableName);
            m_GraphTable.Caption = m_TableName;
            m_GraphTable.Title = m_GraphTable.Caption;
            m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;
            if (fromCaldata)
            {
                LoadCalParamToGraphTable(FrameGenerator.RjCalTable, m_GraphTable);
            }
            else
            {
                m_GraphTable.AddParameter("Test Pattern", "MFTP", true);
                m_GraphTable.AddParameter(m_Transitions.Name, m_Transitions.Value.ToString());
                m_GraphTable.AddParameter("Data Generator", VFCalTable.InstrumentToParameter(Product.Bert.Instrument), true);
            }
            double setJitterRange = m_StopMeasuredJitter.Value;
            double measJitterRange = m_StopMeasuredJitter.Value;
            if (fromCaldata)
            {
                FrameGenerator.RjCalTable.GetInitial(FrameGenerator.RjCalTable.CountInitial - 1, out setJitterRange, out measJitterRange);
            }

            // The ranges get a 10% margin and are rounded up to a multiple of 0.05 UI. For
            // example, 0.2 × 1.1 = 0.22, 0.22 / 0.05 = 4.4, ceiling 5, giving 0.25.
            setJitterRange = Math.Ceiling(setJitterRange * 1.1 / 0.05) * 0.05;
            measJitterRange = Math.Ceiling(measJitterRange * 1.1 / 0.05) * 0.05;

            m_GraphTable.DefineXAxis("Set Jitter", 0, setJitterRange, UnitType.UnitInterval);
            m_GraphTable.DefineY1Axis("Measured Jitter", 0, measJitterRange, UnitType.UnitInterval);

            m_GraphTable.AddXColumn("Set Jitter", 0, 8);
            m_GraphTable.AddY1Plot("Measured Jitter", 0, 8, false);

            if (!InitTableData(m_GraphTable))
            {
                Log.Critical("Could not initialize graph table \"" + m_GraphTable.Name + "\"");
                return false;
            }
            if (!fromCaldata)
            {
                LoadGraphTableParamToCalParam(m_GraphTable, FrameGenerator.RjCalTable);
                AttachViewer(false);
            }
            return true;
        }
        #endregion graph

        #region helper functions
        /// <summary>
        /// Offline, the result is a piecewise linear model of the set value with breakpoints at
        /// 0.025 and 0.05 UI. For example, 0 gives 0.074, 0.025 gives 0.08075 and 0.05 gives 0.103.
        /// </summary>
        private double MeasureRandomJitterUI(double setRandomJitter)
        {
            if (Offline)
            {
                if (setRandomJitter < 0.025)
                {
                    return setRandomJitter * 0.21 + 0.074;
                }
                else
                {
                    if (setRandomJitter < 0.05)
                    {
                        return setRandomJitter * 0.79 + 0.061;
                    }
                    else
                    {
                        return setRandomJitter * 1.0 + 0.053;
                    }
                }
            }

            VFSeparatedJitterData data = new VFSeparatedJitterData();

            int numberOfMeasurementsDone = 0;

            // The loop repeats while TotalJitter is NaN. The counter is checked after each
            // measurement, so at most 12 measurements run before the last data is used anyway. An
            // abort returns 0.0.
            do
            {
                if (Abort)
                {
                    return 0.0;
                }
                m_Ezjit.MeasureSeparatedJitterT(m_Transitions.Value, 20);             // measure separated jitter
                m_Ezjit.GetSeparatedJitterData(ref data);
                if (numberOfMeasurementsDone > 10)
                {
                    break;
                }
                numberOfMeasurementsDone++;
            } while (double.IsNaN(data.TotalJitter));

            // convert jitter from seconds to unit interval
            return data.RandomJitterRootMeanSquare * 14.0 * DataRate;
        }

        /// <summary>
        /// The set jitter in UI that the next Step applies.
        /// </summary>
        private double m_SetJitter;
        /// <summary>
        /// The last measured value that was stored, used as the reference for the monotonic
        /// correction.
        /// </summary>
        private double m_LastMeasuredJitter;
        private VFValue m_StopMeasuredJitter = new VFValue("Stop Jitter", 0.2, 0.18, 0.25, UnitType.UnitInterval);
        private VFValue m_StepSizeSetJitter = new VFValue("Jitter Step Size", 0.025, 0.025, 0.05, UnitType.UnitInterval);
        private VFInteger m_Transitions = new VFInteger("Transitions", 200000, 10000, 10000000);
        #endregion
    }
}
