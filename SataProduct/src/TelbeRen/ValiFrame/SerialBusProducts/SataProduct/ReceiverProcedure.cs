using System;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Sequence;
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base.Services;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public class ReceiverProcedure : SataProcedure
    {
        protected VFValue m_DiffVoltage;
        protected VFValue m_RandomJitter;

        protected VFValue m_DataRateDeviation;
        protected VFValue m_SscDeviation;
        protected VFValue m_SscFrequency;

        FerProgressDialog m_ProgressDialog;
        ManualResetEvent m_ProgressDialogShown = new ManualResetEvent(false);

        /// <summary>
        /// Returns a list with instruments required for RX tests.
        /// </summary>
        public List<IVFInstrument> RequiredInstruments
        {
            get
            {
                List<IVFInstrument> instruments = new List<IVFInstrument>();
                instruments.Add(Product.Bert.Instrument);
                // An error detector instrument is required only for detector types other than
                // Oscilloscope, NotUsed and Dca.
                if (Station.ErrorDetectorType != ErrorDetectorE.Oscilloscope &&
                    Station.ErrorDetectorType != ErrorDetectorE.NotUsed &&
                    Station.ErrorDetectorType != ErrorDetectorE.Dca)
                {
                    instruments.Add(m_ErrorDetector.Instrument);
                }
                // The list depends on UsePowerSwitchAutomation and is rebuilt through
                // InstrumentUsageValueChanged when that value changes.
                if (Product.UsePowerSwitchAutomation.Value == true)
                {
                    instruments.Add(Station.PowerSwitch);
                }
                return instruments;
            }
        }

        /// <summary>
        /// Returns the list of compliance frequencies.
        /// </summary>
        public List<double> ComplianceFrequencies
        {
            get
            {
                // A new list is built on each get, so changing it does not affect later reads.
                return new List<double>() 
                        {
                          5.0E+6, 
                          1.0E+7, 
                          33.0E+6,
                          62.0E+6,
                        };
            }
        }

        /// <summary>
        /// Changed to be read only. The user can not change the values of the parameters.
        /// This is to prevent accidental changes that deviate from the SATA CTS.
        /// </summary>
        public VFValue DataRateDeviation
        {
            get
            {
                return m_DataRateDeviation;
            }
        }

        /// <summary>
        /// Changed to be read only. The user can not change the values of the parameters.
        /// This is to prevent accidental changes that deviate from the SATA CTS.
        /// </summary>
        public VFValue SscDeviation
        {
            get
            {
                return m_SscDeviation;
            }
        }

        /// <summary>
        /// Changed to be read only. The user can not change the values of the parameters.
        /// This is to prevent accidental changes that deviate from the SATA CTS.
        /// </summary>
        public VFValue SscFrequency
        {
            get
            {
                return m_SscFrequency;
            }
        }

        public VFValue RandomJitter
        {
            get { return m_RandomJitter; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReceiverProcedure(int procedureID, DataRateE sataDataRate)
            : base(procedureID, sataDataRate)
        {
        }

        /// <summary>
        /// Create procedure common properties that are used by all receiver tests.
        /// </summary>
        public override bool OnCreate()
        {
            if (!base.OnCreate())
            {
                return false;
            }

            // Following the same argument order as the ppm values below, this starts at the spec
            // minimum and is limited to 0.1 and MaxDiffVoltage.
            m_DiffVoltage = new VFValue("Differential Voltage",
                                        m_DiffVoltageSpec.MinAbsolute.Value,
                                        0.1,
                                        MaxDiffVoltage,
                                        UnitType.Voltage);
            Properties.Add(m_DiffVoltage, "The Differential Voltage for this test.");
            m_DiffVoltage.Category = CategoryDataGenerator;

            // The minimum comes from GetMinRJ() and is updated in OnRjCalDataChanged when the RJ
            // calibration changes.
            m_RandomJitter = new VFValue("Random Jitter",                             // Add RJ level to parameters.
                                          m_RandomJitterSpec.MaxAbsolute.Value,
                                          GetMinRJ(),
                                          0.2,
                                          UnitType.UnitInterval);
            Properties.Add(m_RandomJitter, "The amount of random jitter added to the test signal.");
            m_RandomJitter.Category = CategoryDataGenerator;

            // Only differential voltage and random jitter are added to Properties. The deviation
            // and SSC values here are exposed through getters only. This one ranges over ±10000
            // ppm from a default of 0.
            m_DataRateDeviation = new VFValue("Data Rate Deviation", 0.0, -10000.0, 10000.0, UnitType.PartPerMillion);
            m_DataRateDeviation.Category = CategoryDataGenerator;

            m_SscDeviation = new VFValue("SSC Deviation", 0.0, 0.0, 5000.0, UnitType.PartPerMillion);
            m_SscDeviation.Category = CategoryDataGenerator;

            // The default is the spec maximum, with limits of 27 kHz and 36 kHz.
            m_SscFrequency = new VFValue("SSC Frequency", m_SscFrequencySpec.MaxAbsolute.Value, 27E+3, 36E+3, UnitType.Hertz);
            m_SscFrequency.Category = CategoryDataGenerator;

            SetRequiredInstruments();

            //
            // To control reconfiguration of the test setup due to power switch configuration changes.
            //
            Product.UsePowerSwitchAutomation.ValueChanged += InstrumentUsageValueChanged;
            Product.RjCalChanged += OnRjCalDataChanged;

            return true;
        }

        void InstrumentUsageValueChanged(object sender, EventArgs e)
        {
            SetRequiredInstruments();
        }

        public void SetRequiredInstruments()
        {
            SetRequiredInstruments(RequiredInstruments.ToArray());
        }

        protected void OnRjCalDataChanged(object src, EventArgs args)
        {
            if (m_RandomJitter != null)
            {
                // When the minimum is raised above the current value, the value is pulled up to
                // it.
                m_RandomJitter.MinLimit = GetMinRJ();
                if (m_RandomJitter.CheckMinLimit() == false)
                {
                    m_RandomJitter.Value = m_RandomJitter.MinLimit;
                }
            }
        }

        public override bool OnDispose()
        {
            Product.UsePowerSwitchAutomation.ValueChanged -= InstrumentUsageValueChanged;
            Product.RjCalChanged -= OnRjCalDataChanged;
            return base.OnDispose();
        }

        /// <summary>
        /// All Rx test procedures must initialize the J-BERT, DUT and
        /// setup the instruments for an Rx measurement.
        /// </summary>
        protected override bool Init()
        {
            m_Connection = GetConnectionName();
            m_CalTablesRequired = true;
            if (base.Init() == false)
            {
                return false;
            }

            // Abort returns true, so an aborted Init is not reported as a failure. The same holds
            // below.
            if (Abort)
            {
                return true;
            }

            //
            // Limit maximum differential voltage to MaxVDiff.
            // MaxVDiff Is subclass specific and must be defined on a per test specific sub-class.
            //
            m_DiffVoltage.MaxLimit = MaxDiffVoltage;
            // The maximum is reapplied on each Init, and a value above it is clamped down.
            if (m_DiffVoltage.CheckMaxLimit() == false)
            {
                m_DiffVoltage.Value = m_DiffVoltage.MaxLimit;
            }

            Product.Bert.InitRxTest(DataRateEnum,
                          m_DataRateDeviation.Value,
                          m_DiffVoltage.Value,
                          m_UseDiffVoltageCalTable,
                          m_UseDeEmphasisCalTable);

            m_ErrorDetector.Init(DataRateEnum,
                                 Product.DutSscEnabled.Value,
                                 Product.ProtocolLayerLoopbackEnabled.Value);

            SetSsc(m_SscDeviation.Value, m_SscFrequency.Value);

            // Start of with all jitter off
            SetSinusoidalJitter(0.0, 10000000.0);
            SetRandomJitter(0.0);

            if (Station.UseVariableIsiChannel == true)
            {
                SetInterSymbolInterference(IsiLevelUI, true);
            }

            // Setup the internal ISI generator
            if (Station.DataGeneratorType == DataGeneratorE.M8020A)
            {
                SetInternalIsi();
            }

            if (Abort)
            {
                return true;
            }

            //
            // The Init procedure does not put DUT into BIST, that is done in the test step.
            // This is intentional in order to support DBIST tests where the BUT is in sync with the sequencer.
            // Then the same handling can be used for the BIST and DBIST cases.
            //
            return true;
        }

        /// <summary>
        /// Create graph table like FER-vs-TJ for pass/fail plots.
        /// </summary>
        protected bool InitGraphTable()
        {
            m_GraphTable = new VFGraphTable(m_TableName);
            m_GraphTable.Caption = m_TableName;
            m_GraphTable.Title = m_GraphTable.Caption;
            m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;
            m_GraphTable.PassFailColumn = PassFailColumnType.First;

            AddGraphTableDetails();

            if (InitTableData(m_GraphTable) == false)
            {
                Log.Critical("Could not initialize graph table " + m_GraphTable.Name);
                return false;
            }

            AttachViewer(false);

            return true;
        }

        /// <summary>
        /// Subclasses can add additional data to the graph table here.
        /// </summary>
        protected virtual void AddGraphTableDetails()
        {
        }

        #region Sequence Handling

        /// <summary>
        /// Each step of the sequence executes this function to accumulate
        /// test results. 
        /// This function should normally be overidden in tests.
        /// </summary>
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

            // The error detector is started only after the base step succeeded and no abort is
            // pending.
            m_ErrorDetector.Start();
            return true;
        }

        /// <summary>
        /// If the bist link is lost, tries to re-establish the communication.
        /// </summary>
        public bool RetrainDUT()
        {
            if (Product.ForceRetraining.Value)
            {
                Log.Info("Re-training DUT into BIST-L");
            }
            else
            {
                // Without forced retraining, a locked analyzer that also receives error-free data
                // means the link still holds, and nothing is retrained.
                if ((FrameGenerator.GetAnalyzerState() == AnalyzerState.Locked) && IsValidDataReceived())
                {
                    return true;
                }
                Log.Info("DUT out of BIST-L, trying to re-train BIST-L");
            }
            //
            // Retraining using high jitter can potentially be too dificult to succeed.
            // Make a new attempt using no jitter, then reapply high jitter
            //
            double rjLevel = RJLevel;
            double sjLevel = SJLevel;
            double sjFreq = SJFreq;
            double diffVoltage = DiffVoltage;

            SetRandomJitter(0);
            SetSinusoidalJitter(0.0, SJFreq);
            SetDifferentialAmplitude(m_DiffVoltage.Value);

            if (SetDutInBistL() == false)
            {
                // A failed retrain marks the whole procedure as canceled, not failed.
                Result.Value = ProcedureResultType.Canceled;
                Log.Critical("DUT out of BIST-L, re-training failed. Test canceled.");
                return false;
            }

            SetRandomJitter(rjLevel);
            SetSinusoidalJitter(sjLevel, sjFreq);
            SetDifferentialAmplitude(diffVoltage);

            return true;
        }

        public bool SetDutInBistL()
        {
            Log.Internal("SetDutInBistL() start");

            // Training is skipped only when retraining is not forced, the sequence is BIST with
            // the CTS pattern or the sequencer already sits at the first data block, and loopback
            // is confirmed active.
            if (!Product.ForceRetraining.Value &&
                ((Product.Bert.Sequence == SequenceE.Bist && Product.Bert.Pattern ==PatternE.CTS) ||
                 FrameGenerator.GetSequencerState() == Product.Bert.FirstDataBlockNo))
            {
                if (CheckLoopbackActive())
                {
                    return true;
                }
            }

            Log.Info("BIST-L training started.");
            if (Station.BistControl == RxTestBistControlE.Automated)
            {
                // Sequencer-controlled BIST needs the DBIST sequence, so any other sequence is
                // replaced before training.
                if (Product.Bert.Sequence != SequenceE.Dbist)
                {
                    Product.Bert.SetupSequence(SequenceE.Dbist, m_DataRate);
                }
            }

            // Since retry runs up to the maximum inclusively, there are LoopbackTrainingMaxRetries
            // + 1 attempts, and a value of 0 still gives one. Abort ends the loop, which then logs
            // failure and returns false.
            for (int retry = 0; retry <= Product.LoopbackTrainingMaxRetries.Value && !Abort; retry++)
            {
                SetLoopbackActivationConnection();

                if (Abort)
                {
                    return false;
                }

                // With Always every attempt power cycles. With OnlyOnRetry only the
                // second and later attempts do. Any other mode never power cycles here.
                bool powerCycleRequired = Product.RxPowerCycleMode == PowerCycleModeE.Always ||
                    (Product.RxPowerCycleMode == PowerCycleModeE.OnlyOnRetry && retry > 0);
                if (BistTraining(powerCycleRequired))
                {
                    if (Abort)
                    {
                        return false;
                    }

                    // The connection is switched back to the test path before loopback is checked,
                    // so the check runs on the test connection.
                    SetRxTestConnection();
                    if (Abort)
                    {
                        return false;
                    }

                    if (CheckLoopbackActive())
                    {
                        Log.Info("BIST-L training succeeded.");
                        return true;
                    }
                }
            }
            Log.Info("BIST-L training failed.");
            return false;
        }

        private void SetLoopbackActivationConnection()
        {
            if (m_UseSwitch)
            {
                SetSwitch(SwitchPositionE.LoopbackActivation);
            }
            else if (Station.BistControl == RxTestBistControlE.ExternalRelay)
            {
                string bistConnectionName = SataConnectionGenerator.GetBistConnectionName(DataRateEnum, Product.UutType.ToString(), SataConnectionGenerator.BistMessageE.HiZLoopActivation);
                ShowCustomConnectionDiagram("Connection Setup for BIST-L Activation", bistConnectionName);
            }
        }

        private void SetRxTestConnection()
        {
            if (m_UseSwitch)
            {
                SetSwitch(SwitchPositionE.Test);
            }
            else if (Station.BistControl == RxTestBistControlE.ExternalRelay)
            {
                string sataConnectionName = GetConnectionName();
                ShowCustomConnectionDiagram("Connection Setup for Receiver Test", sataConnectionName);
            }
        }

        /// <summary>
        /// Puts the DUT in BIST-L.
        /// </summary>
        private bool BistTraining(bool powerCycleRequired)
        {
            // The DUT is put idle first, any power cycle happens in between, and only then is
            // BIST-L started.
            BistTrainingIdle();
            if (powerCycleRequired)
            {
                Product.PowerCycle();
            }
            BistTrainingStart();

            if (Station.BistControl == RxTestBistControlE.Automated)
            {
                // An offline BERT skips the wait for the framed block.
                if (Product.Bert.Offline || WaitForFramedComp(TimeSpan.FromSeconds(2.0)))
                {
                    return true;
                }
                Log.Warning("J-BERT sequencer did not get to the expected pattern block.");
                return false;
            }
            return true;
        }

        private void BistTrainingIdle()
        {
            if (Station.BistControl == RxTestBistControlE.Automated)
            {
                FrameGenerator.RestartSequencer();       // Puts DUT in Isolated state
            }
            else if (Station.BistControl == RxTestBistControlE.NoAutomatedBist)
            {
                m_CustomBerReader.Init("IDLE");
            }
            else
            {
                string bistConnectionName = SataConnectionGenerator.GetBistConnectionName(DataRateEnum, Product.UutType.ToString(), SataConnectionGenerator.BistMessageE.FreqSync);
                ShowCustomConnectionDiagram("BIST-L Initialization", bistConnectionName);
            }
        }

        private void BistTrainingStart()
        {
            if (Station.BistControl == RxTestBistControlE.Automated)
            {
                FrameGenerator.BreakSequencerLoop();
            }
            else if (Station.BistControl == RxTestBistControlE.NoAutomatedBist)
            {
                m_CustomBerReader.Init("BIST-L");
            }
            else
            {
                string bistConnectionName = SataConnectionGenerator.GetBistConnectionName(DataRateEnum, Product.UutType.ToString(), SataConnectionGenerator.BistMessageE.Activation);
                ShowCustomConnectionDiagram("BIST-L Activation", bistConnectionName);
            }
        }

        /// <summary>
        /// Initializes the procedure.
        /// Setup instruments using configuration files etc.
        /// </summary>
        internal bool Initialize()
        {
            return (Init());
        }

        /// <summary>
        /// Waits until the J-Bert Sequencer is executing the correct framed block.
        /// </summary>
        private bool WaitForFramedComp(TimeSpan timeout)
        {
            DateTime startTime = DateTime.Now;
            do
            {
                // Polling is every 200 ms up to the timeout. On a match a further 2 s pass before
                // returning, so success can take up to about timeout + 2 s.
                if (FrameGenerator.GetSequencerState() == Product.Bert.FirstDataBlockNo)
                {
                    Thread.Sleep(2000);     // Allow the DUT to lock on found random data.
                    return true;
                }
                Thread.Sleep(200);
                // Abort is checked only after a failed poll, so a match found just before an abort
                // still returns true.
                if (Abort)
                {
                    return false;
                }
            } while (DateTime.Now - startTime < timeout);
            return false;
        }

        /// <summary>
        /// Check connections for loop back activation.
        /// </summary>
        protected bool CheckLoopbackActive()
        {
            bool pauseBeforeApply = Product.PauseBeforeAutoAlign.Value;
            // The pause comes before the offline check, so the message also appears offline.
            if (pauseBeforeApply == true)
            {
                UserInteraction.ShowMessage("DUT should be now in loopback mode. If DUT settings need\nto be optimized this can be done now. When finished press\nOK to proceed with auto-align.", "Pause before Auto-Alignment.");
            }
            if (Offline)
            {
                return true;
            }
            //
            // Tests if the loop back connection worked
            //
            m_ErrorDetector.ReSynchronize();
            m_ErrorDetector.InitSamplePosition(true);

            // Only the Unlocked state gets a second look after 2 s. Any other analyzer state goes
            // straight on to the frame check.
            if (FrameGenerator.GetAnalyzerState() == AnalyzerState.Unlocked)
            {
                Thread.Sleep(2000);
                if (FrameGenerator.GetAnalyzerState() == AnalyzerState.Unlocked)
                {
                    return false;
                }
            }

            return IsValidDataReceived();
        }

        /// <summary>
        /// Checks for errorfree data by sampling frame error counter.
        /// This method assumes that a properly alignment is allready 
        /// established between the BIST-L generator and the BUT.
        /// </summary>
        protected bool IsValidDataReceived()
        {
            Log.Internal("IsValidDataReceived() start");

            ErrorRatioMeasurementResult counters = MeasureFrameErrorRate(TimeSpan.FromMilliseconds(100));
            Log.Internal("IsValidDataReceived(): frame counter = " + counters.ReceivedCounter + ", error counter = " + counters.ErrorCounter);
            // The check needs at least one received frame and no errors. A window with no frames
            // counts as invalid data, not as error free.
            return (counters.ReceivedCounter > 0) && (counters.ErrorCounter == 0);
        }

        /// <summary>
        /// Measures the error ratio. Returns the measurement results.
        /// </summary>
        public ErrorRatioMeasurementResult MeasureFrameErrorRateForNumFrames(double numFrames)
        {
            // The window is numFrames * 92160 / DataRate seconds. For example, 1000000 frames at a
            // DataRate of 6.0E+9 give 15.36 s. A DataRate of zero makes the seconds infinite, and
            // TimeSpan.FromSeconds then throws OverflowException.
            return MeasureFrameErrorRate(TimeSpan.FromSeconds(numFrames * 92160.0 / DataRate));
        }

        protected ErrorRatioMeasurementResult MeasureFrameErrorRateForTimeInSeconds(double durationSeconds)
        {
            return MeasureFrameErrorRate(TimeSpan.FromSeconds(durationSeconds));
        }

        protected ErrorRatioMeasurementResult MeasureFrameErrorRate(TimeSpan duration)
        {
            // The recovery pause comes first, then the resync, then the counter reset. Errors
            // raised while the link settles are therefore cleared and never reach the result.
            Thread.Sleep(TimeSpan.FromSeconds(Product.RecoveryTime.Value));
            m_ErrorDetector.ReSynchronize();

            m_ErrorDetector.ResetCounters();
            DateTime startTime = DateTime.Now;
            TimeSpan elapsedTime = TimeSpan.Zero;

            // The dialog is shown only for windows of 5 s or more. Shorter windows, such as the
            // 100 ms loopback check, run without it.
            bool showProgressDialog = (duration >= TimeSpan.FromSeconds(5));
            if (showProgressDialog)
            {
                StartProgressDialog();
            }

            try
            {
                if (showProgressDialog)
                {
                    InitializeProgressDialog();
                }
                elapsedTime = DateTime.Now - startTime;
                // Without the dialog the loop polls every 100 ms. With it,
                // UpdateProgressDialogTime adds 400 ms, so each pass is about 500 ms and the
                // window can overrun duration by that much. Abort ends the window early, and the
                // counters then cover less time than requested.
                while (!Abort && (elapsedTime < duration))
                {
                    if (showProgressDialog)
                    {
                        UpdateProgressDialogTime(duration, elapsedTime);
                    }
                    Thread.Sleep(100);
                    elapsedTime = DateTime.Now - startTime;
                }
            }
            finally
            {
                // Closing in finally keeps the dialog from staying open when the measurement
                // throws.
                if (showProgressDialog)
                {
                    m_ProgressDialog.CloseDialog();
                }
            }

            ErrorRatioMeasurementResult result = m_ErrorDetector.GetCounters();

            // The hardware counters are still read when offline, but the simulated result replaces
            // them.
            if (Offline)
            {
                result = GetSimulatedErrorRate();
            }

            return result;
        }

        private void StartProgressDialog()
        {
            // ShowDialog blocks, so the dialog runs on its own thread. m_ProgressDialog is
            // assigned on that thread, not on the caller's, before m_ProgressDialogShown is set.
            m_ProgressDialogShown.Reset();
            Thread thread = new Thread(CreateProgressDialog) { Name = "Progress Dialog Thread" };
            thread.Start();
        }

        private void CreateProgressDialog()
        {
            m_ProgressDialog = new FerProgressDialog();
            m_ProgressDialog.Shown += (sender, e) => m_ProgressDialogShown.Set();
            m_ProgressDialog.ShowDialog();
        }

        private void InitializeProgressDialog()
        {
            // The dialog thread must have created and shown the dialog before its fields are set.
            m_ProgressDialogShown.WaitOne();
            m_ProgressDialog.SetSjFrequency(SJFreq);
            m_ProgressDialog.SetSjLevel(SJLevel);
            m_ProgressDialog.SetRjLevel(RJLevel);
            m_ProgressDialog.SetIsiLevel(IsiLevelUI);
            // Total jitter shown is the plain sum, for example RJ 0.2 + SJ 0.5 + ISI 0.1 = 0.8.
            m_ProgressDialog.SetTjLevel(RJLevel + SJLevel + IsiLevelUI);
            m_ProgressDialog.SetDiffVoltage(DiffVoltage);
        }

        private void UpdateProgressDialogTime(TimeSpan duration, TimeSpan elapsed)
        {
            TimeSpan remaining = duration - elapsed;
            if (remaining >= TimeSpan.Zero)
            {
                m_ProgressDialog.SetRemainingTime(remaining);
            }
            Thread.Sleep(400);
        }

        #endregion  // Sequence Handling

        /// <summary>
        /// Testing tests only. 
        /// Actual tests should never override this.
        /// </summary>
        protected virtual ErrorRatioMeasurementResult GetSimulatedErrorRate()
        {
            ErrorRatioMeasurementResult result = new ErrorRatioMeasurementResult();
            result.ErrorCounter = 0.0;
            // Offline runs see 0 errors in 1000000 frames, so the data check passes.
            result.ReceivedCounter = 1000000.0;
            
            return result;
        }

        /// <summary>
        /// Returns the correct connection name for RX tests.
        /// </summary>
        public override string GetConnectionName()
        {
            // useGen3DutLane is the inverse of IsGen3UHost.
            bool useGen3DutLane = !IsGen3UHost;
            return SataConnectionGenerator.GetRxTestConnectionName(DataRateEnum,
                                                                  Product.UutType.ToString(),
                                                                  Station.DataGeneratorType,
                                                                  Station.ErrorDetectorType,
                                                                  Product.UseDeEmphasis.Value,
                                                                  m_UseSwitch,
                                                                  useGen3DutLane,
                                                                  Product.UseBistTrigger.Value);
        }
    }
}
