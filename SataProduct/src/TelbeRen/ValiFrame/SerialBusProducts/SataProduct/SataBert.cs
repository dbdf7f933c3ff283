/*
 * Drives an M8000-series BERT through a SataFrameGenerator to supply SATA test signals, exposing
 * it as an ISataGenerator. Configure builds a single-channel GenericSystem description and hands
 * it to the frame generator. Init resets and initializes the instruments and sets the data rate,
 * using InitDoneAtDataRate to decide whether to reset and whether the loaded sequence is still
 * valid; InitCalibration and InitRxTest call Init with product settings. SetupSequence fills
 * script parameters from the product, chooses a script source by sequence type and activation
 * mode, loads the script, and records the sequence and pattern. The remaining methods forward
 * signal settings to the frame generator or set the trigger and clock outputs.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily;
using System;
using System.Collections.Generic;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public class SataBert : Bert, ISataGenerator
    {
        #region Public Getter

        #region ISataGenerator
        public IVFInstrument Instrument
        {
            get
            {
                return m_FrameGenerator.Instruments.M8000A;
            }
        }
        public bool Offline { get { return Instrument.DoNotConnect; } }
        public string Address { get { return Instrument.Address; } }
        public bool SupportsDeEmphasis
        {
            get
            {
                // De-emphasis counts as supported only for an M8020A generator on a station
                // outside product group K1.
                return !m_Product.Station.IsProductGroupK1() && m_FrameGenerator.GeneratorIsM8020A;
            }
        }
        public string DeEmphasisBoxIdn { get { return m_DeEmphasisBoxIdn; } }
        public int FirstDataBlockNo { get { return m_FirstDataBlockNo; } }
        public SequenceE? Sequence { get { return m_Sequence; } }
        public PatternE? Pattern { get { return m_Pattern; } }
        #endregion

        /// <summary>
        /// True only for the Legacy activation mode; Init passes it to InitializeInstruments, and
        /// SetupSequence generates no BIST script in this mode.
        /// </summary>
        protected bool LegacyMode { get { return m_Product.BistActivationSequence.Value == BistActivationSequenceE.Legacy; } }

        #endregion

        #region Protected Member Variables

        protected SataProduct m_Product;
        /// <summary>
        /// Only InitRxTest uses this flag as the error-detector choice; InitCalibration always
        /// passes false.
        /// </summary>
        protected bool m_CanUseAsErrorDetector;
        protected string m_DeEmphasisBoxIdn;
        /// <summary>
        /// SetupSequence sets this to 1, then script generators may change it through a ref
        /// argument.
        /// </summary>
        protected int m_FirstDataBlockNo;
        /// <summary>
        /// Null means no valid sequence is loaded; Init clears it after a data rate change, and
        /// InitRxTest then reloads LaneSync.
        /// </summary>
        protected SequenceE? m_Sequence;
        protected PatternE? m_Pattern;

        #endregion

        #region Private Member Variables

        private SataFrameGenerator m_FrameGenerator;

        #endregion


        #region Constructors
        public SataBert(SataFrameGenerator frameGenerator, ITimeService timeService, SataProduct product, bool canUseAsErrorDetector) : base(frameGenerator, timeService)
        {
            m_FrameGenerator = frameGenerator;
            m_Product = product;
            m_CanUseAsErrorDetector = canUseAsErrorDetector;
        }
        #endregion

        /// <summary>
        /// Any exception is logged as critical and yields false. The connection info declares one
        /// channel, analyzer channel 0 and the frame generator's M8000A address, with every other
        /// source empty or unavailable.
        /// </summary>
        public bool Configure()
        {


            try
            {
                // Establish Instrument Connections.
                var gsci = new GenericSystemConnectionInfo();
                gsci.BertConfig = m_FrameGenerator.Instruments.BertConfig;
                gsci.M8000System = m_FrameGenerator.Instruments.M8000A.Address;
                gsci.jBertAnalyzerChannel = 0;
                gsci.Channels = 1;
                gsci.useJBertDeEmphasisBox = false;
                gsci.useJBertAuxDeEmphasisBox = false;
                gsci.AnalyserRefSystem = "";
                gsci.ArbAvailable = false;
                gsci.ArbGenerator = "";
                gsci.CalibrationFolder = "";
                gsci.DataSameAsRef = false;
                gsci.DataSignalGenerator = "";
                gsci.DataSignalGeneratorAvailable = false;
                gsci.HsDataBertSystem = "";
                gsci.ParBertHost = "";
                gsci.RefSignalGenerator = "";
                gsci.RefSignalGeneratorAvailable = false;

                var system = new GenericSystem(GenericSystemConfigE.CryoSsdSystem20);
                system.ConnectionInfo = gsci;
                system.Connected = true;
                system.JBert = null;
                system.M8000A = m_FrameGenerator.Instruments.M8000A;

                // Replaces the frame generator's instrument set with this system, whose JBert is
                // null and whose M8000A is the generator's existing one.
                m_FrameGenerator.SetInstruments(system);



            }
            catch (Exception ex)
            {
                VFLogger.Instance.Critical("Failed to establish instrument connections. " + ex.Message);
                return false;
            }
            return true;
        }


        public bool WaitForOperationComplete(int timeout)
        {
            return m_FrameGenerator.WaitForOperationComplete(TimeSpan.FromMilliseconds(timeout));
        }
        public virtual void Init(bool useAsErrorDetector, bool useSwitch, DataRateE dataRate, double dataRateDeviationPpm, double differentialOutputAmplitude, bool useDifferentialOutputAmplitudeCalTable, bool useDeEmphasis, double deEmphasisDB, bool useDeEmphasisCalTable)
        {
            // Instruments are reset only on the first Init after construction or ResetInitState,
            // and only when the product does not skip resets; a later Init at a new rate does not
            // reset but still clears the sequence.
            bool resetInstruments = InitDoneAtDataRate == null && !m_Product.SkipInstrumentReset;
            if (resetInstruments)
            {
                InitDeEmphasisHardware();
            }

            m_FrameGenerator.InitializeInstruments(resetInstruments, useAsErrorDetector, LegacyMode, differentialOutputAmplitude, useDifferentialOutputAmplitudeCalTable);
            m_FrameGenerator.SetDataRate(Conversion.DataRateEnumToDouble(dataRate), dataRateDeviationPpm);

            // Invalidate the old sequence now because the initialization to a new data rate could impact the instrument.
            if (InitDoneAtDataRate != dataRate)
            {
                // On the first Init, InitDoneAtDataRate is null and so never equals dataRate,
                // which clears the sequence as well.
                m_Sequence = null;
            }

            // When de-emphasis or the switch is not requested, that hardware keeps its previous
            // state.
            if (useDeEmphasis)
            {
                SetDeEmphasisDB(deEmphasisDB, useDeEmphasisCalTable);
            }
            if (useSwitch)
            {
                SetSwitch(SwitchPositionE.Test);
            }
            // Recorded last, so if an earlier step throws, the previous value stays and a failed
            // first Init is reset again next time.
            InitDoneAtDataRate = dataRate;
        }

        #region Private Member Variables
        private DataRateE? m_InitDoneAtDataRate;
        protected DataRateE? InitDoneAtDataRate
        {
            get { return m_InitDoneAtDataRate; }
            set
            {
                m_InitDoneAtDataRate = value;
            }
        }
        #endregion Private Member Variables

        /// <summary>
        /// Makes the next Init reset the instruments, unless the product skips resets, and clear
        /// the loaded sequence.
        /// </summary>
        public void ResetInitState()
        {
            InitDoneAtDataRate = null;
        }

        public virtual void InitCalibration(DataRateE dataRate, double dataRateDeviationPpm, double differentialVoltage, bool useDiffVoltageCalTable, bool useDeEmphasisCalTable)
        {
            Init(false, m_Product.UseSwitch.Value, dataRate, dataRateDeviationPpm, differentialVoltage, useDiffVoltageCalTable, m_Product.UseDeEmphasis.Value, m_Product.DeEmphasis.Value, useDeEmphasisCalTable);
            m_FrameGenerator.SetScriptConstraints();
        }

        public virtual void InitRxTest(DataRateE dataRate, double dataRateDeviationPpm, double differentialVoltage, bool useDiffVoltageCalTable, bool useDeEmphasisCalTable)
        {
            Init(m_CanUseAsErrorDetector, m_Product.UseSwitch.Value, dataRate, dataRateDeviationPpm, differentialVoltage, useDiffVoltageCalTable, m_Product.UseDeEmphasis.Value, m_Product.DeEmphasis.Value, useDeEmphasisCalTable);
            m_FrameGenerator.SetScriptConstraints();
            // A ForceBreak sequence is also replaced, so an RX test always starts from LaneSync
            // with pattern 0 when nothing usable is loaded.
            if (m_Sequence == null || m_Sequence == SequenceE.ForceBreak)
            {
                SetupSequence(SequenceE.LaneSync, 0, dataRate);
            }

        }

        protected void InitDeEmphasisHardware()
        {

        }
        public virtual void SetupSequence(SequenceE sequence, DataRateE targetDataRate)
        {
            // The literal 0 converts implicitly to PatternE, so this loads the enum's zero value.
            SetupSequence(sequence, 0, targetDataRate);
        }
        public virtual void SetupSequence(SequenceE sequence, PatternE pattern, DataRateE targetDataRate)
        {

            m_FirstDataBlockNo = 1;

            String sequenceScript = null;
            ScriptParameters p = new ScriptParameters();
            p.UpdateDefaults(m_Product.UutType, m_Product.MaxDataRate, targetDataRate);
            p.Reset();

            p.UseTrigger.Value = m_Product.UseBistTrigger.Value;

            // Integer division: 8 aligns give 4 pairs, and 7 aligns give 3.
            p.NumAlignPairs.Value = (int)m_Product.FramedCompNumAligns / 2;

            p.AlternativeFillerPattern.Value = m_Product.ProtocolLayerLoopbackEnabled.Value;
            p.TargetPattern.Value = pattern;
            // ForceBreak and LaneSync use a plain pattern script with no BIST activation and no TX
            // pattern list.
            if (sequence == SequenceE.ForceBreak || sequence == SequenceE.LaneSync)
            {
                sequenceScript = SataScriptGenerator.GeneratePlainPatternScript(p);
            }
            else
            {
                IEnumerable<PatternE> txPatterns = null;
                // TX tests use mode AT and pass the fixed TX pattern list, RX tests use near-end
                // path mode DT, and any other sequence keeps the default mode with a null list.
                if (sequence == SequenceE.TxElectricalTest)
                {
                    p.TargetBistMode.Value = BistModeE.ModeATSendData;
                    txPatterns = GetTxTestPatternSequence(targetDataRate);
                }
                else if (sequence == SequenceE.RxElectricalTest)
                {
                    p.TargetBistMode.Value = BistModeE.ModeDTNearEndPathAlt;
                }

                if (m_Product.BistActivationSequence.Value == BistActivationSequenceE.Automatic)
                {
                    DataGeneratorE generator;
                    if (m_FrameGenerator.GeneratorIsM8040A)
                    {
                        generator = DataGeneratorE.M8040A;
                    }
                    else if (m_FrameGenerator.GeneratorIsM8020A)
                    {
                        generator = DataGeneratorE.M8020A;
                    }
                    else
                    {
                        // Automatic activation scripts exist only for the M8040A and M8020A, and other
                        // generators fail here before anything is loaded.
                        throw new NotSupportedException();
                    }
                    // m_FirstDataBlockNo is passed by ref so the generator can set the block where
                    // data starts.
                    sequenceScript = SataScriptGenerator.GenerateBistSequenceScript(ref m_FirstDataBlockNo, p, generator, txPatterns);
                }
                else if (m_Product.BistActivationSequence.Value == BistActivationSequenceE.Custom)
                {
                    // The custom script is read from the product's folder, and the generator type
                    // is passed only as an M8040A-or-not flag.
                    sequenceScript = SataScriptGenerator.GetCustomSequenceScript(ref m_FirstDataBlockNo, m_Product.CustomBistActivationSequenceFolder.Value, p, m_FrameGenerator.GeneratorIsM8040A, txPatterns);
                }


            }
            // With neither an Automatic nor a Custom activation sequence, a BIST sequence reaches
            // this point with a null script.
            m_FrameGenerator.SetScript(sequenceScript, "");
            // The sequence and pattern are stored only after SetScript returns, so an exception
            // leaves the previous values.
            m_Sequence = sequence;
            m_Pattern = pattern;
        }
        public string GetFramedCompPatternName()
        {
            // With 4 aligns and loopback enabled, the name is "FramedCOMP4Align_" plus the version
            // text, followed by "_ProtLoop".
            string framedCompName = "FramedCOMP" + m_Product.FramedCompNumAligns.ToString() + "Align_" + m_Product.FramedCompVersion.ToString();
            if (m_Product.ProtocolLayerLoopbackEnabled.Value)
            {
                framedCompName += "_ProtLoop";
            }
            return framedCompName;
        }
        public string GetLoneBitPatternName()
        {
            return "LBP+Gold2.6_92160Bits";
        }
        public virtual IList<PatternE> GetTxTestPatternSequence(DataRateE targetDataRate)
        {
            // The same five patterns are returned at every data rate; derived classes can override
            // this to vary the TX test list.
            return new List<PatternE>() { PatternE.FTP__B36, PatternE.SSC__B37h3x32, PatternE.SSC__B37h2x64, PatternE.SSC__B37h1x128, PatternE.CP1C };
        }
        #region Public Instrument Interface

        public void EnableTriggerOutput()
        {
            var trigOutChannel = m_FrameGenerator.Instruments.M8000A.GetTrigOutChannel();
            trigOutChannel.SetOutputTriggerMode(M8000OutTrigModeE.SampleClock);
            trigOutChannel.SetAmplitude(1);
            trigOutChannel.SetOffset(0);
            // The output is enabled only after mode, amplitude and offset are set.
            trigOutChannel.SetOutput(true);
        }
        public void DisableTriggerOutput()
        {
            m_FrameGenerator.Instruments.M8000A.GetTrigOutChannel().SetOutput(false);
        }
        public void SetDifferentialAmplitude(double differentialVoltage, bool useCalTable)
        {
            m_FrameGenerator.SetGeneratorVoltage(differentialVoltage, useCalTable);
        }
        /// <summary>
        /// Queries the generator on each read rather than caching the value.
        /// </summary>
        public double MaxDiffVoltage { get { return m_FrameGenerator.GetMaxAmplitude(); } }
        public void SetDeEmphasisDB(double deEmphasisDB, bool useCalTable)
        {
            m_FrameGenerator.SetDeEmphasis(deEmphasisDB, useCalTable);
        }

        public void SetSinusoidalJitter(double amplitudePkPkUI, double frequency, bool useSjCal, bool useRjCal)
        {
            m_FrameGenerator.SetSinusoidalJitter(amplitudePkPkUI, frequency, useSjCal, useRjCal);
        }
        public void SetRandomJitter(double amplitudePkPkUI, bool useCal)
        {
            m_FrameGenerator.SetRandomJitter(amplitudePkPkUI, useCal);
        }
        public void SetDataRateDeviation(double deviationPpm)
        {
            // Keeps the product's current data rate and changes only the ppm deviation.
            m_FrameGenerator.SetDataRate(m_Product.CurrentDataRate, deviationPpm);

        }
        public void SetSsc(double deviationPpm, double frequency)
        {

            m_FrameGenerator.SetSsc(deviationPpm, frequency);
        }

        /// <summary>
        /// The switch is driven through the clock output at 0.3 amplitude, with offset -0.6 for
        /// Test and +0.6 for any other position. The call then blocks the calling thread for 100 ms
        /// before returning.
        /// </summary>
        public void SetSwitch(SwitchPositionE position)
        {
            var clkOutChannel = m_FrameGenerator.Instruments.M8000A.GetClkOutChannel();
            clkOutChannel.SetAmplitude(0.3);
            if (position == SwitchPositionE.Test)
            {
                clkOutChannel.SetOffset(-0.6);
            }
            else
            {
                clkOutChannel.SetOffset(0.6);
            }
            System.Threading.Thread.Sleep(100);
        }
        #endregion
    }
}
