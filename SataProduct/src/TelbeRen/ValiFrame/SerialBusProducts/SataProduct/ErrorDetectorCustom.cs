/*
 * Adapts an IBerReader to IErrorDetector without any instrument or configurable parameters. Start,
 * ResetCounters and GetCounters are forwarded to the reader. The remaining setup calls do nothing
 * and report success.
 */
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    internal class ErrorDetectorCustom : IErrorDetector
    {
        private readonly IBerReader m_CustomBerReader;

        public IVFInstrument Instrument
        {
            get { return null; }
        }

        
        public IEnumerable<IVFParameter> GetGenericProperties()
        {
            return new List<IVFParameter>();
        }
        public IEnumerable<IVFParameter> GetDataRateDependentProperties(DataRateE dataRate)
        {
            return new List<IVFParameter>();
        }

        public ErrorDetectorCustom(IBerReader customBerReader)
        {
            m_CustomBerReader = customBerReader;
        }
        
        public void Init(DataRateE dataRate, bool dutSscEnabled, bool protocolLayerLoopbackEnabled) {}

        public void Start()
        {
            m_CustomBerReader.Start();
        }
        public void ResetCounters()
        {
            m_CustomBerReader.ResetDut();
        }
        public ErrorRatioMeasurementResult GetCounters()
        {
            // When the reader cannot read counters while running, it is stopped for the read and
            // started again, so the measurement resumes after each GetCounters.
            bool stopForRead = !m_CustomBerReader.GetReadCounterWithoutStopSupported();
            if (stopForRead) m_CustomBerReader.Stop();
            ErrorRatioMeasurementResult result = new ErrorRatioMeasurementResult();
            m_CustomBerReader.GetCounter(ref result.ReceivedCounter, ref result.ErrorCounter);
            if (stopForRead) m_CustomBerReader.Start();
            return result;
        }
        /// <summary>
        /// No alignment is done; success is reported so that callers proceed.
        /// </summary>
        public bool InitSamplePosition(bool fullEye) { return true; }
        public void ReSynchronize() { }
        public bool SupportsDataRate(DataRateE dataRate) { return true; }

        public void UpdateCdrSymbolRate(bool dutSscEnabled)
        {
        }
    }
}
