/*
 * Base class for error detectors that measure through a SataFrameGenerator. The constructor builds
 * one set of CDR parameters per data rate, and their visibility depends on whether the generator
 * is an M8040A. GetDataRateDependentProperties exposes one rate's set, and GetGenericProperties
 * exposes the auto-align flag. Start, ResetCounters, GetCounters, alignment and resynchronisation
 * are forwarded to the frame generator. Subclasses implement Init and react to CDR bandwidth
 * changes. UpdateCdrSymbolRate rewrites the symbol-rate defaults and values depending on whether
 * the DUT uses SSC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Helpers;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    internal abstract class ErrorDetectorJBert : IErrorDetector
    {
        private readonly IVFInstrument m_Instrument;
        protected SataFrameGenerator m_FrameGenerator;
        /// <summary>
        /// Supplied by the caller; the constructor sets its category and access rights on that same
        /// object.
        /// </summary>
        protected VFBoolean m_UseFullAutoAlign;

        // constructor
        protected ErrorDetectorJBert(SataFrameGenerator frameGenerator, IVFInstrument instrument, VFBoolean useFullAutoAlign)
        {
            m_Instrument = instrument;
            m_FrameGenerator = frameGenerator;

            // Runs after the field initializers, so the dictionaries exist. Any DataRateE member
            // other than the three SATA rates makes GetSymbolRate throw, which aborts
            // construction.
            foreach (DataRateE dataRate in Enum.GetValues(typeof(DataRateE)))
            {
                // CDR bandwidth
                VFValue cdrBandwidth = new VFValue("CDR Bandwidth", 7.5e6, 0.5e6, 12.0e6, UnitType.Hertz);
                cdrBandwidth.Category = SataProcedure.CategoryErrorDetector;
                cdrBandwidth.AccessRights.SetValues(VFAccessRights.Editable);
                cdrBandwidth.Description = "The Clock Data Recovery Loop Bandwidth.";
                m_CdrBandwidth.Add(dataRate, cdrBandwidth);
                // The foreach variable is fresh on each iteration, so each handler passes its own
                // data rate to OnCdrBandwidthValueChanged.
                m_CdrBandwidth[dataRate].ValueChanged += (sender, e) => OnCdrBandwidthValueChanged(sender, e, dataRate);

                // CDR peaking
                VFEnum<JBertCdrPeakingE> cdrPeaking = new VFEnum<JBertCdrPeakingE>("CDR Peaking", JBertCdrPeakingE.Peak50MHz);
                cdrPeaking.Category = SataProcedure.CategoryErrorDetector;
                // Peaking is shown only for generators other than the M8040A, and loop selection
                // and symbol rate are shown only for the M8040A.
                cdrPeaking.AccessRights.SetValues((frameGenerator.GeneratorIsM8040A)?VFAccessRights.NotVisible:VFAccessRights.Editable);
                cdrPeaking.Description = "The Clock Data Recovery Peaking.";
                m_CdrPeaking.Add(dataRate, cdrPeaking);

                // CDR loop selection
                VFEnum<M8000CdrLoopSelectionE> cdrLoopSelection = new VFEnum<M8000CdrLoopSelectionE>("Loop Selection", M8000CdrLoopSelectionE.LowFrequency);
                cdrLoopSelection.Category = SataProcedure.CategoryErrorDetector;
                cdrLoopSelection.AccessRights.SetValues((frameGenerator.GeneratorIsM8040A) ? VFAccessRights.Editable : VFAccessRights.NotVisible);
                cdrLoopSelection.Description = "The 2nd order CDR loop setting";
                m_CdrLoopSelection.Add(dataRate, cdrLoopSelection);

                // CDR transition density
                VFValue cdrTransitionDensity = new VFValue("Transition Density", 67.0, 25.0, 100.0, UnitType.Percentage);
                cdrTransitionDensity.Category = SataProcedure.CategoryErrorDetector;
                cdrTransitionDensity.AccessRights.SetValues(VFAccessRights.Editable);
                cdrTransitionDensity.Description = "The expected pattern transition density set at the J-BERT Error Detector.";
                m_CdrTransitionDensity.Add(dataRate, cdrTransitionDensity);

                // CDR symbol rate
                VFValue cdrSymbolRate = GetSymbolRate(dataRate);
                cdrSymbolRate.Category = SataProcedure.CategoryErrorDetector;
                cdrSymbolRate.AccessRights.SetValues(frameGenerator.GeneratorIsM8040A ? VFAccessRights.Editable : VFAccessRights.NotVisible);
                m_CdrSymbolRate.Add(dataRate, cdrSymbolRate);
            }

            // Auto-align
            m_UseFullAutoAlign = useFullAutoAlign;
            m_UseFullAutoAlign.Category = SataProcedure.CategoryErrorDetector;
            m_UseFullAutoAlign.AccessRights.SetValues(VFAccessRights.Editable);
        }

        /// <summary>
        /// Limits are nominal ±0.3%: 1.5e9 × 0.003 = 4.5e6, which gives 1.4955e9 to 1.5045e9; 3G
        /// and 6G scale the same way.
        /// </summary>
        private VFValue GetSymbolRate(DataRateE dataRate)
        {
            switch (dataRate)
            {
                case DataRateE.DataRate1_5G: return new VFValue("CDR symbol rate", 1.5e+9, 1.4955e+9, 1.5045e+9, UnitType.UnitInterval, "CDR symbol rate");
                case DataRateE.DataRate3G: return new VFValue("CDR symbol rate", 3.0e+9, 2.991e+9, 3.009e+9, UnitType.UnitInterval, "CDR symbol rate");
                case DataRateE.DataRate6G: return new VFValue("CDR symbol rate", 6.0e+9, 5.982e+9, 6.018e+9, UnitType.UnitInterval, "CDR symbol rate");
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sets Default and Value together for all three rates. With SSC the rate is 0.25% below
        /// nominal; otherwise it is the nominal rate.
        /// </summary>
        public void UpdateCdrSymbolRate(bool dutSscEnabled)
        {
            if (dutSscEnabled)
            {
                m_CdrSymbolRate[DataRateE.DataRate1_5G].Default = CalculateAdaptedSymbolRate(DataRateE.DataRate1_5G);
                m_CdrSymbolRate[DataRateE.DataRate1_5G].Value = CalculateAdaptedSymbolRate(DataRateE.DataRate1_5G);
                m_CdrSymbolRate[DataRateE.DataRate3G].Default = CalculateAdaptedSymbolRate(DataRateE.DataRate3G);
                m_CdrSymbolRate[DataRateE.DataRate3G].Value = CalculateAdaptedSymbolRate(DataRateE.DataRate3G);
                m_CdrSymbolRate[DataRateE.DataRate6G].Default = CalculateAdaptedSymbolRate(DataRateE.DataRate6G);
                m_CdrSymbolRate[DataRateE.DataRate6G].Value = CalculateAdaptedSymbolRate(DataRateE.DataRate6G);
            }
            else
            {
                m_CdrSymbolRate[DataRateE.DataRate1_5G].Default = dataRateEnumToDouble(DataRateE.DataRate1_5G);
                m_CdrSymbolRate[DataRateE.DataRate1_5G].Value = dataRateEnumToDouble(DataRateE.DataRate1_5G);
                m_CdrSymbolRate[DataRateE.DataRate3G].Default = dataRateEnumToDouble(DataRateE.DataRate3G);
                m_CdrSymbolRate[DataRateE.DataRate3G].Value = dataRateEnumToDouble(DataRateE.DataRate3G);
                m_CdrSymbolRate[DataRateE.DataRate6G].Default = dataRateEnumToDouble(DataRateE.DataRate6G);
                m_CdrSymbolRate[DataRateE.DataRate6G].Value = dataRateEnumToDouble(DataRateE.DataRate6G);
            }
        }

        /// <summary>
        /// For 6G: 6.0e9 - 0.0025 × 6.0e9 = 5.985e9, which lies inside the 5.982e9 lower limit.
        /// </summary>
        private double CalculateAdaptedSymbolRate(DataRateE dataRate)
        {
            const double offset = 0.0025;
            return dataRateEnumToDouble(dataRate) - offset * dataRateEnumToDouble(dataRate);
        }

        private double dataRateEnumToDouble(DataRateE dataRateEnum)
        {
            switch (dataRateEnum)
            {
                case DataRateE.DataRate1_5G: return 1.5e+9;
                case DataRateE.DataRate3G: return 3.0e+9;
                case DataRateE.DataRate6G: return 6.0e+9;
                default: throw new NotSupportedException();
            }
        }

        public IVFInstrument Instrument
        {
            get { return m_Instrument; }
        }

        public virtual IEnumerable<IVFParameter> GetGenericProperties()
        {
            return new List<IVFParameter>(
                new IVFParameter[] 
                        { 
                            m_UseFullAutoAlign
                        }
                );
        }
        public virtual IEnumerable<IVFParameter> GetDataRateDependentProperties(DataRateE dataRate)
        {
            return new List<IVFParameter>(
                new IVFParameter[]
                        {
                            m_CdrBandwidth[dataRate], 
                            m_CdrPeaking[dataRate],
                            m_CdrLoopSelection[dataRate],
                            m_CdrTransitionDensity[dataRate],
                            m_CdrSymbolRate[dataRate]
                        }
                );
        }


        /// <summary>
        /// Called from each rate's ValueChanged subscription with the rate that changed.
        /// </summary>
        protected abstract void OnCdrBandwidthValueChanged(object sender, EventArgs e, DataRateE dataRate);

        public abstract void Init(DataRateE dataRate, bool dutSscEnabled, bool protocolLayerLoopbackEnabled);
            
        public virtual void Start()
        {
            m_FrameGenerator.EnableBerMeasurement(true); 
        }
        public virtual void ResetCounters()
        {
            m_FrameGenerator.ResetBerMeasurement();
        }
        public virtual ErrorRatioMeasurementResult GetCounters()
        {
            return m_FrameGenerator.GetErrorRatioMeasurement();
        }
        /// <summary>
        /// A full eye or the auto-align option sets the input polarity to non-inverted and runs
        /// AutoAlign with 120 seconds; otherwise it runs TimeCenter with 60 seconds. Success
        /// requires ok set and fail clear.
        /// </summary>
        public virtual bool InitSamplePosition(bool fullEye)
        {
            bool ok = false, fail = false;
            if (fullEye || m_UseFullAutoAlign.Value)
            {
                m_FrameGenerator.SetInputPolarity(SignalPolarityType.NonInverted);
                m_FrameGenerator.AutoAlign(TimeSpan.FromSeconds(120), out ok, out fail);
            }
            else
            {
                m_FrameGenerator.TimeCenter(TimeSpan.FromSeconds(60), out ok, out fail);
            }
            return ok && !fail;
        }
        public virtual void ReSynchronize()
        {
            m_FrameGenerator.SynchronizeErrorDetector();
        }
        /// <summary>
        /// True for every rate whose enum value is at or below 6G.
        /// </summary>
        public bool SupportsDataRate(DataRateE dataRate)
        {
            // BERTs support all SATA data rates
            return dataRate <= DataRateE.DataRate6G;
        }

        /// <summary>
        /// Keyed by DataRateE and filled once per rate in the constructor; a rate missing from a
        /// dictionary makes GetDataRateDependentProperties throw.
        /// </summary>
        protected Dictionary<DataRateE, VFValue> m_CdrBandwidth = new Dictionary<DataRateE, VFValue>();
        protected Dictionary<DataRateE, VFEnum<JBertCdrPeakingE>> m_CdrPeaking = new Dictionary<DataRateE, VFEnum<JBertCdrPeakingE>>();
        protected Dictionary<DataRateE, VFEnum<M8000CdrLoopSelectionE>> m_CdrLoopSelection = new Dictionary<DataRateE, VFEnum<M8000CdrLoopSelectionE>>();
        protected Dictionary<DataRateE, VFValue> m_CdrTransitionDensity = new Dictionary<DataRateE, VFValue>();
        protected Dictionary<DataRateE, VFValue> m_CdrSymbolRate = new Dictionary<DataRateE, VFValue>();
    }
}
