/*
 * Configures an M8000 error detector's clock recovery for SATA at each data rate. The constructor
 * sets a CDR bandwidth range and default for each rate. Init programs clock recovery on the frame
 * generator from those per-rate settings. On an M8040A it also adapts the analyzer clock, and it
 * selects a coding configuration based on whether protocol-layer loopback is enabled. When the
 * bandwidth changes, the loop selection choices are narrowed to those the new bandwidth allows.
 */
using System;
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
  internal class ErrorDetectorM8000 : ErrorDetectorJBert
  {
    #region Protected members
    /// <summary>
    /// The same instrument is passed to the base class, but keeping it here typed as VFAgM8000 lets
    /// Init call M8000-specific coding configuration.
    /// </summary>
    protected VFAgM8000 m_M8000;
    #endregion
    #region Constructor and destructor
    public ErrorDetectorM8000(SataFrameGenerator frameGenerator, VFAgM8000 m8000, VFBoolean useFullAutoAlign) : base(frameGenerator, m8000, useFullAutoAlign)
    {
      m_M8000 = m8000;
      // Each rate's limits and default are double the previous rate's: the defaults are 2, 4 and 8
      // MHz for 1.5, 3 and 6 Gb/s.
      m_CdrBandwidth[DataRateE.DataRate1_5G].MinLimit = 0.303e+6;
      m_CdrBandwidth[DataRateE.DataRate1_5G].SetValueAndDefault(2.0e+6);
      m_CdrBandwidth[DataRateE.DataRate1_5G].MaxLimit = 2.97e+6;
      m_CdrBandwidth[DataRateE.DataRate3G].MinLimit = 0.606e+6;
      m_CdrBandwidth[DataRateE.DataRate3G].SetValueAndDefault(4.0e+6);
      m_CdrBandwidth[DataRateE.DataRate3G].MaxLimit = 5.94e+6;
      m_CdrBandwidth[DataRateE.DataRate6G].MinLimit = 1.212e+6;
      m_CdrBandwidth[DataRateE.DataRate6G].SetValueAndDefault(8.0e+6);
      m_CdrBandwidth[DataRateE.DataRate6G].MaxLimit = 11.88e+6;
    }
    #endregion
    #region Implementation of abstract methods
    public override void Init(DataRateE dataRate, bool dutSscEnabled, bool protocolLayerLoopbackEnabled)
    {
      double sscSlope = 0;
      // The SSC slope is 0.5 with DUT spread-spectrum clocking and 0 without it, and is passed to
      // both clock recovery calls.
      if (dutSscEnabled)
        sscSlope = 0.5;
      double cdrPeaking = m_FrameGenerator.CdrPeakingEnumToDouble(JBertCdrPeakingE.VeryLow);
      // The first call applies VeryLow peaking with a Narrowband loop; the second keeps every
      // other argument and applies the configured peaking and loop selection.
      m_FrameGenerator.SetClockRecovery(true, true, m_CdrBandwidth[dataRate].Value, cdrPeaking, M8000CdrLoopSelectionE.Narrowband, m_CdrTransitionDensity[dataRate].Value, true, true, sscSlope, 0.0, M8000CdrLoopOrderE.Second);
      cdrPeaking = m_FrameGenerator.CdrPeakingEnumToDouble(m_CdrPeaking[dataRate].Value);
      m_FrameGenerator.SetClockRecovery(true, true, m_CdrBandwidth[dataRate].Value, cdrPeaking, m_CdrLoopSelection[dataRate].Value, m_CdrTransitionDensity[dataRate].Value, true, true, sscSlope, 0.0, M8000CdrLoopOrderE.Second);
      if (m_FrameGenerator.GeneratorIsM8040A)
        m_FrameGenerator.AdaptAnalyzerClock(false, m_CdrSymbolRate[dataRate].Value);
      if (protocolLayerLoopbackEnabled)
      {
        m_M8000.UpdateCurrentSequencesCodingConfiguration(JBertSymbolFramePresetE.Framing99b);
      }
      else
      {
        m_M8000.UpdateCurrentSequencesCodingConfiguration(JBertSymbolFramePresetE._64b66bTransitionDetection);
      }
    }
    #endregion
    protected override void OnCdrBandwidthValueChanged(object sender, EventArgs e, DataRateE datarate)
    {
      m_CdrLoopSelection[datarate].SetVisibleEnumValues(GetAvailableCdrLoopSelectionValues(m_CdrBandwidth[datarate].Value));
    }

    private List<M8000CdrLoopSelectionE> GetAvailableCdrLoopSelectionValues(double loopBandWidth)
    {
      List<M8000CdrLoopSelectionE> availableCdrLoopSelectionValues = new List<M8000CdrLoopSelectionE> { M8000CdrLoopSelectionE.Narrowband };
      // The thresholds are inclusive: 2 MHz offers only Narrowband, 4 MHz adds Type2, and 8 MHz
      // offers all four choices.
      if (loopBandWidth >= 3000000)
        availableCdrLoopSelectionValues.Add(M8000CdrLoopSelectionE.Type2);
      if (loopBandWidth >= 5000000)
        availableCdrLoopSelectionValues.Add(M8000CdrLoopSelectionE.Type3);
      if (loopBandWidth >= 8000000)
        availableCdrLoopSelectionValues.Add(M8000CdrLoopSelectionE.Unloop);
      return availableCdrLoopSelectionValues;
    }
  }
}
