/*
 * Runs a SATA receiver jitter tolerance sweep. For each sinusoidal jitter frequency, the base
 * sweep steps the SJ level from a per-frequency start up to the largest SJ the setup allows, and a
 * point passes when a frame error measurement stays within the allowed error count. DUT setup,
 * instrument control and jitter limits are handed to an inner ReceiverProcedure that the
 * constructor creates and whose properties OnCreate merges into this procedure. OnCreate must run
 * before Init because it builds the JitterToleranceTestHelper that supplies frequencies, start
 * levels and steps. Results are reported as total jitter: the SJ level plus random jitter and ISI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily;
using TelbeRen.ValiFrame.Sequence;


namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// Drives the sweep through its base class, while m_ReceiverProcedure is a helper instance it
    /// owns rather than a base; that helper follows this procedure through OnCreate, Init and
    /// OnDispose.
    /// </summary>
    class ReceiverJitterTolerance : JitterToleranceTest2DimProcedure
    {
        /// <summary>
        /// Five zero-width space characters. This prefix is put before Name to form the category of
        /// any property that still has none at the end of OnCreate, so it adds no visible text.
        /// </summary>
        protected static string CategoryPrefixSpecificTest = new string('\u200B', 5);

        // the receiver procedure to be tested
        protected ReceiverProcedure m_ReceiverProcedure;
        //helper class which contains all jitter spec related values like frequencies, levels and allows to convert between step sizes and step factors and to handle default values
        protected JitterToleranceTestHelper m_JitterToleranceValues;

        /// <summary>
        /// Pass threshold for TestCurrentPoint: a point passes while its error count is at most
        /// this value, so the default of 1 tolerates one frame error; the range is 0 to 1000.
        /// </summary>
        protected VFValue m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 1, 0, 1000, UnitType.Count, "The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed");
        /// <summary>
        /// Number of frames measured per point. In offline mode, half of this value becomes the
        /// simulated error count of a failing point, e.g. 2500 for the default of 5000.
        /// </summary>
        protected VFValue m_NoOfFrames = new VFValue("Number of Frames", 5000, 1000, 1000000000, UnitType.Count, "The number of frames used for one Frame Error Measurement.");

        /// <summary>
        /// Read-through accessors to the inner procedure's settings; nothing is stored in this
        /// class for them.
        /// </summary>
        protected VFValue DataRateDeviation { get { return m_ReceiverProcedure.DataRateDeviation; } }
        protected double MaxSjFrequency { get { return m_ReceiverProcedure.MaxSJFrequency; } }
        protected VFValue RandomJitter { get { return m_ReceiverProcedure.RandomJitter; } }
        protected VFValue SscDeviation { get { return m_ReceiverProcedure.SscDeviation; } }
        protected VFValue SscFrequency { get { return m_ReceiverProcedure.SscFrequency; } }
        protected VFSpecification TotalJitterSpec { get { return m_ReceiverProcedure.TotalJitterSpec; } }

        protected override string GraphSubTitle { get { return m_ReceiverProcedure.Product.FullyQualifiedUutType; } }
        /// <summary>
        /// X is the SJ frequency, and Y is plotted as total jitter in UI, while step messages name
        /// the quantity that is actually swept, sinusoidal jitter.
        /// </summary>
        protected override string m_XName { get { return "Sinusoidal Jitter Frequency"; } }
        protected override string m_YName { get { return "Total Jitter"; } }
        protected override string m_YStepMessageName { get { return "Sinusoidal Jitter"; } }
        protected override UnitType m_YUnitType { get { return UnitType.UnitInterval; } }
        /// <summary>
        /// Whether Y steps are sizes or factors is decided by the helper and is not fixed here.
        /// </summary>
        protected override StepParameterE m_YStepParameterType { get { return m_JitterToleranceValues.GetStepParameterType(); } }

        /// <summary>
        /// The inner ReceiverProcedure is built first for the same ID and data rate, because Name
        /// and the table name derive from its data rate strings. Name and Description are then
        /// copied back so that both objects describe the same test.
        /// </summary>
        public ReceiverJitterTolerance(int procedureID, DataRateE sataDataRate)
                : base(procedureID)
        {
            m_ReceiverProcedure = new ReceiverProcedure(procedureID, sataDataRate);
            Name = m_ReceiverProcedure.DataRateString + " Rcvr Jitter Tolerance";
            Description = "Determine the jitter threshold where DUT produces errors over different frequencies.";
            m_ReceiverProcedure.Name = Name;
            m_ReceiverProcedure.Description = Description;
            m_TableNames.Add(m_ReceiverProcedure.DataRateStringWithoutSpecialChar + " Rcvr Jitter Tol");
        }

        public override bool OnCreate()
        {
            // Base creation must succeed before anything else is set up; if it fails, the inner
            // procedure's OnCreate never runs.
            if (!base.OnCreate())
                return false;
            // Parent is assigned before the inner OnCreate runs. This procedure then adopts the
            // inner procedure's properties and required instruments.
            m_ReceiverProcedure.Parent = Parent;
            m_ReceiverProcedure.OnCreate();
            AddUniqueProperties(m_ReceiverProcedure);
            SetRequiredInstruments(m_ReceiverProcedure.RequiredInstruments.ToArray());

            Properties.Add(m_AllowedFrameErrors);
            Properties.Add(m_NoOfFrames);

            // MechlerSearch becomes both the value and the default, and the selector shows only
            // the four listed algorithms.
            m_SearchAlgorithm.Description = "Select which search algorithm is used to find the maximum tolerated amount of jitter for each SJ frequency.";
            m_SearchAlgorithm.SetValueAndDefault(AlgorithmE.MechlerSearch);
            List<AlgorithmE> algorithms = new List<AlgorithmE>();
            algorithms.Add(AlgorithmE.BinarySearch);
            algorithms.Add(AlgorithmE.Interpolation);
            algorithms.Add(AlgorithmE.LinearSearch);
            algorithms.Add(AlgorithmE.MechlerSearch);
            m_SearchAlgorithm.SetVisibleEnumValues(algorithms);
            Properties.Add(m_SearchAlgorithm);

            // These column headings say total jitter because reported levels pass through
            // GetResultJitter, which converts SJ to TJ.
            m_MaxPassedJitterColumnName = "Max Passed Total Jitter";
            m_MinFailedJitterColumnName = "Min Failed Total Jitter";

            // The data rate deviation starts at 0 ppm, replacing both the value and the default
            // held by the inner procedure.
            DataRateDeviation.SetValueAndDefault(0.0);
            Properties.Add(DataRateDeviation, "Specifies deviation from the current data rate, SATA specification is +-350 ppm.");
            //only add the SSC settings if the DUT has SSC enabled
            if(m_ReceiverProcedure.Product.DutSscEnabled.Value)
            {
                Properties.Add(SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 0 ppm.");
                Properties.Add(SscFrequency, "SSC frequency. SATA specification is from 30 to 33 kHz.");
            }


            // The helper is created only here, after the inner OnCreate. Its properties are
            // appended before the category pass below, so any of them without a category also get
            // the test-specific one.
            InitializeJitterToleranceValues();
            Properties.AddRange(m_JitterToleranceValues.Properties.ToArray());
            // Every property still lacking a category, including those adopted from the inner
            // procedure, is grouped under the invisible prefix plus this test's name.
            foreach(VFObject p in Properties)
                if(String.IsNullOrEmpty(p.Category))
                    p.Category = CategoryPrefixSpecificTest + Name;

            return true;
        }

        protected override bool Init()
        {
            // The helper and the inner procedure are initialized before SetDutInBistL. If that
            // call fails, Init returns false after a critical log entry.
            m_JitterToleranceValues.Init();
            m_ReceiverProcedure.Initialize();
            if(!m_ReceiverProcedure.SetDutInBistL())
            {
                Log.Critical("Could not receive frames");
                return false;
            }

            // On abort, Init reports success but skips the rest, including base.Init.
            if(Abort)
                return true;

            m_ShowMinFailed = m_JitterToleranceValues.ShowMinFailed;

            // The X axis is exactly the helper's frequency list, not a generated range.
            m_XSweep = SweepRange.FromCustomValues(m_JitterToleranceValues.GetFrequencies());


            // Retraining behaviour is copied from the product setting at every Init and replaces
            // this procedure's own value and default.
            m_ForceRetraining.SetValueAndDefault(m_ReceiverProcedure.Product.ForceRetraining.Value);

            //pass on the random jitter and isi settings to the receiver procedure which will adjust the jitter tolerance specs accordingly
            m_ReceiverProcedure.SetRandomJitter(RandomJitter.Value);

            // The result starts as Passed before base.Init and the sweep run.
            Result.Value = ProcedureResultType.Passed;
            return base.Init();
        }

        public override bool OnDispose()
        {
            // The inner procedure is disposed first, whether or not base disposal succeeds
            // afterwards.
            m_ReceiverProcedure.OnDispose();
            if(!base.OnDispose())
                return false;
            return true;
        }

        public override string GetConnectionName()
        {
            return m_ReceiverProcedure.GetConnectionName();
        }

        /// <summary>
        /// For the four searching algorithms, the Y step is set back to a UI step with its default.
        /// For SingleStep, the unit becomes Count and each compliance frequency gets 1.2 as its
        /// level step. Any other algorithm throws.
        /// </summary>
        void OnAlgorithmChanged(object sender, EventArgs e)
        {
            //setup the test with desired configuration
            switch(m_SearchAlgorithm.Value)
            {
                case AlgorithmE.BinarySearch:
                case AlgorithmE.LinearSearch:
                case AlgorithmE.Interpolation:
                case AlgorithmE.MechlerSearch:
                    m_JitterToleranceValues.SetStepSizeOrFactorUnit(m_YUnitType);
                    m_JitterToleranceValues.SetDefaultStepSizeOrFactor();
                    return;
                //in case of singlestep algorithm the step size (and unit) is not eligible -> hide it and allow to set number of steps instead of step size
                case AlgorithmE.SingleStep:
                    m_JitterToleranceValues.SetStepSizeOrFactorUnit(UnitType.Count);
                    m_JitterToleranceValues.SetLevelSteps(Enumerable.Repeat(1.2, m_ReceiverProcedure.ComplianceFrequencies.Count).ToList());
                    return;
                default:
                    throw new Exception(m_SearchAlgorithm.Value + " is not supported!");
            }
        }

        /// <summary>
        /// The three lists match index by index, with one entry per compliance frequency, as the
        /// helper constructor receives them.
        /// </summary>
        private void InitializeJitterToleranceValues()
        {
            //initialize the jitter tolerance values with the sata compliance frequencies, 0.01 UI start level and 0.01 UI level step size
            List<Double> frequencies = m_ReceiverProcedure.ComplianceFrequencies;
            List<Double> levels = Enumerable.Repeat(0.01, frequencies.Count).ToList();
            List<Double> stepSizes = Enumerable.Repeat(0.01, frequencies.Count).ToList();
            m_JitterToleranceValues = new JitterToleranceTestHelper(frequencies, levels, stepSizes, m_YUnitType);
        }

        /// <summary>
        /// Converts an SJ level to total jitter by plain addition of the current random jitter and
        /// the inner procedure's ISI; e.g. SJ 0.40 UI, RJ 0.15 UI and ISI 0.10 UI give 0.65 UI.
        /// </summary>
        private double GetTJ(double sj)
        {
            return sj + RandomJitter.Value + m_ReceiverProcedure.IsiLevelUI;
        }

        private double GetMaxSj(double frequency, double randomJitter)
        {
            return m_ReceiverProcedure.GetMaxSJ(frequency, randomJitter);
        }

        /// <summary>
        /// Measures the point that SetupPoint has already applied. Offline, it simulates the error
        /// count and reports exactly m_NoOfFrames frames; online, it measures that many frames. A
        /// result with zero received frames fails even with zero errors.
        /// </summary>
        private bool TestCurrentPoint()
        {
            ErrorRatioMeasurementResult result;
            if(Offline)
            {
                result.ErrorCounter = GetSimulatedErrorCounter();
                result.ReceivedCounter = m_NoOfFrames.Value;
            }
            else
                result = m_ReceiverProcedure.MeasureFrameErrorRateForNumFrames(m_NoOfFrames.Value);

            return result.ErrorCounter <= m_AllowedFrameErrors.Value && result.ReceivedCounter > 0;
        }

        protected double GetSimulatedErrorCounter()
        {
            // Offline model: each row holds a frequency in Hz and the SJ level in UI tolerated
            // there. The frequencies ascend, which the lookup below relies on.
            double[,] frequencyLevelPairs = {
                              {      1000000 , 1.001 },
                              {      1092000 , 1.001 },
                              {      1192000 , 1.001 },
                              {      1301000 , 1.001 },
                              {      1420000 , 1.001 },
                              {      1550000 , 1.001 },
                              {      1692000 , 1.001 },
                              {      1847000 , 1.001 },
                              {      2016000 , 1.001 },
                              {      2201000 , 1.001 },
                              {      2402000 , 1.001 },
                              {      2622000 , 1.001 },
                              {      2862000 , 1.001 },
                              {      3125000 , 0.881 },
                              {      3411000 , 0.831 },
                              {      3723000 , 0.761 },
                              {      4064000 , 0.721 },
                              {      4437000 , 0.681 },
                              {      4843000 , 0.651 },
                              {      5287000 , 0.651 },
                              {      5771000 , 0.661 },
                              {      6299000 , 0.631 },
                              {      6876000 , 0.591 },
                              {      7506000 , 0.591 },
                              {      8194000 , 0.581 },
                              {      8944000 , 0.551 },
                              {      9764000 , 0.531 },
                              {     10658000 , 0.521 },
                              {     11634000 , 0.491 },
                              {     12700000 , 0.491 },
                              {     13863000 , 0.491 },
                              {     15133000 , 0.491 },
                              {     16519000 , 0.491 },
                              {     18032000 , 0.501 },
                              {     19683000 , 0.531 },
                              {     21486000 , 0.511 },
                              {     23454000 , 0.541 },
                              {     25603000 , 0.561 },
                              {     27948000 , 0.591 },
                              {     30508000 , 0.601 },
                              {     33302000 , 0.671 },
                              {     36352000 , 0.701 },
                              {     39682000 , 0.671 },
                              {     43317000 , 0.661 },
                              {     47285000 , 0.641 },
                              {     51616000 , 0.631 },
                              {     56343000 , 0.641 },
                              {     61504000 , 0.621 },
                              {     67138000 , 0.681 },
                              {     73287000 , 0.571 },
                              {     80000000 , 0.601 }
            };

            double toleratedLevel;
            int i;
            // Finds i, the first row whose frequency is above the current SJ frequency; Length / 2
            // is the row count of this two-column table.
            for(i = 0; i < frequencyLevelPairs.Length / 2; ++i)
            {
                if(frequencyLevelPairs[i, 0] > m_ReceiverProcedure.SJFreq)
                    break;
            }
            // Below the first row or past the last, the edge level is used unchanged; otherwise
            // the level is interpolated linearly between rows i-1 and i, anchored at row i.
            // Example: SJ at 3 MHz gives i = 13 (3.125 MHz) and a slope of -0.12 / 263000 per Hz;
            // times -125000 Hz that adds about 0.057, for about 0.938 UI.
            if(i == 0)
                toleratedLevel = frequencyLevelPairs[0, 1];
            else if(i == frequencyLevelPairs.Length / 2)
                toleratedLevel = frequencyLevelPairs[i - 1, 1];
            else
                toleratedLevel = (frequencyLevelPairs[(i), 1] - frequencyLevelPairs[(i - 1), 1])
                        / (frequencyLevelPairs[(i), 0] - frequencyLevelPairs[(i - 1), 0])
                        * (m_ReceiverProcedure.SJFreq - frequencyLevelPairs[i, 0]) + frequencyLevelPairs[i, 1];
            System.Threading.Thread.Sleep(100); //make offline mode more realistic

            // An SJ level below the tolerated level simulates zero errors. An equal or higher
            // level returns half the frame count, which is above the default allowed count of 1
            // and so fails the point.
            if(toleratedLevel > m_ReceiverProcedure.SJLevel)
                return 0.0;
            else
                return m_NoOfFrames.Value / 2;
        }

        #region Sweeping
        /// <summary>
        /// Prepares the DUT for one point: applies the jitter, resynchronizes the error detector,
        /// resets its sample position, and reports sync through RetrainDUT.
        /// </summary>
        public override bool InitializeDut(double xValue, ITestPointY yValue)
        {
            SetupPoint(xValue, yValue);
            m_ReceiverProcedure.ErrorDetector.ReSynchronize();
            // Force the ED to re-sync to the incoming bit-stream - there is no 
            // time to do this at the point of test because the long delay on 
            // the all-digital Tektronix DPPG leads to slip cycles at low Fj.
            m_ReceiverProcedure.ErrorDetector.InitSamplePosition(false);
            return IsDutInSync();
        }

        public override bool IsDutInSync()
        {
            // Sync is checked by retraining the DUT, and the result of RetrainDUT is the answer.
            return m_ReceiverProcedure.RetrainDUT();
        }

        public override bool SetupPoint(double xValue, ITestPointY yValue)
        {
            // The Y point is cast to Y1Lane, so it must be a single-lane value; its YValue is the
            // SJ level and xValue is the SJ frequency.
            m_ReceiverProcedure.SetSinusoidalJitter(((Y1Lane)yValue).YValue, xValue);
            return true;
        }

        public override ITestPointResult TestPoints(double xValue, ITestPointY testPoint, bool setupResult)
        {
            // The jitter is applied again before measuring, and setupResult is not consulted.
            SetupPoint(xValue, testPoint);
            bool result = TestCurrentPoint();

            return new TestPointResult1Lane() { Result = result };
        }

        /// <summary>
        /// The same center total jitter spec is returned for every frequency.
        /// </summary>
        protected override double GetAdjustedJitterSpecValue(double frequency)
        {
            //DO NOT include SJ and ISI in this. Only DJ (when comparing to the sum of pj and dj) or TJ in this. Any additions are done later.
            return TotalJitterSpec.CenterAbsolute.Value;
        }

        protected override double GetNominalJitterSpecValue(double frequency)
        {
            return GetAdjustedJitterSpecValue(frequency);
        }

        public override double GetYStart(double xValue)
        {
            return m_JitterToleranceValues.GetLevelStart(xValue);  // user supplied start
        }

        public override double GetYStop(double xValue)
        {
            // The sweep for a frequency stops at the largest SJ the inner procedure allows there
            // for the current random jitter.
            return GetMaxSj(xValue, RandomJitter.Value);
        }

        public override double GetYStep(double xValue, ResultConfidenceE confidenceLevel)
        {
            // The confidence level does not change the step; the step comes from the helper's
            // per-frequency setting.
            return m_JitterToleranceValues.GetLevelStep(xValue);
        }

        protected override void AddSpecificParametersToResult(VFGraphTable graphTable)
        {
            //display total jitter only - the pj and dj components might not be interesting in this specific test
            graphTable.AddParameter(TotalJitterSpec.Description);
            // ISI is shown in mUI with no decimals, e.g. 0.125 UI becomes 125 mUI.
            graphTable.AddParameter("ISI", (m_ReceiverProcedure.IsiLevelUI * 1000).ToString("###0") + " mUI");
        }

        protected override double GetJitterCapability(double frequency)
        {
            // Capability is the maximum SJ expressed as total jitter, so it is on the same scale
            // as the results from GetResultJitter.
            return GetTJ(GetMaxSj(frequency, RandomJitter.Value));
        }

        protected override double GetResultJitter(double jitter)
        {
            return GetTJ(jitter);
        }
        #endregion
    }
}
