/*
 * Calibrates the variable ISI channel by sweeping the set ISI percentage upward and recording the
 * measured ISI in UI into VariableIsiCalTable, one point per sequence step. OnCreate fixes the
 * stop level and step size and restores any stored table. Init measures the clock-pattern eye
 * width with the dual pattern, switches to pattern A, clears the table and starts two steps in.
 * When the sweep ends, the table must be monotonic and hold more than one point before it is
 * copied to its initial data and saved.
 */
using System;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.Data;
using System.Threading;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
  internal class CalibrationVariableInterSymbolInterference : CalibrationInterSymbolInterference
  {
    /// <summary>
    /// Upper bound in percent for the sweep, and the X-axis maximum of a fresh graph.
    /// </summary>
    private const double m_MaxSetIsi = 100;
    private double m_SetIsi;
    private double m_StopMeasuredIsi;
    private double m_StepSizeSetIsi;

    public CalibrationVariableInterSymbolInterference(int procedureID, DataRateE sataDataRate) : base(procedureID, sataDataRate) 
    { }
    public override bool OnCreate()
    {
      if (!base.OnCreate()) return false;

      m_StopMeasuredIsi = 0.9;
      // The step shrinks as the rate grows: 10 % at 1.5 Gb/s, 5 % at 3 Gb/s, 2.5 % at 6 Gb/s.
      m_StepSizeSetIsi = 10 / (DataRate / 1.5e9);
      OnCreateHandleCalTable(FrameGenerator.VariableIsiCalTable); 
      return true;
    }
    protected override bool Init()
    {
      if (!base.Init()) return false;
      if (Abort) return true;

      SetInterSymbolInterference(0, false);
      Product.Bert.SetupSequence(SequenceE.Main, PatternE.Dual, m_DataRate);
      Product.Oscilloscope.InitIsiCal(m_DataRate, InitDiffVoltage);
      // Measured with the dual pattern and ISI at zero, before switching to PatternA for the
      // sweep.
      m_ClockPatternEyeWidthSeconds = MeasureEyeWidthSeconds();
      Product.Bert.SetupSequence(SequenceE.Main, PatternE.PatternA, m_DataRate);
      FrameGenerator.VariableIsiCalTable.Clear();
      // The sweep starts two steps in, for example at 20 % for 1.5 Gb/s.
      m_SetIsi = 2 * m_StepSizeSetIsi;
      InitGraphTable(false);
      StepMessage = "Set ISI = " + m_SetIsi.ToString() + " %";

      return true;
    }
    protected override bool Step(VFSequenceStepInfo stepInfo)
    {
      if (!base.Step(stepInfo)) return false;
      if (Abort) return true;

      SetInterSymbolInterference(m_SetIsi, false);
      Thread.Sleep(500);
      double measuredIsi = MeasureInterSymbolInterferenceUI();
      // A NaN measurement stops the sequence with a critical log and records no point.
      if (double.IsNaN(measuredIsi))
      {
        Log.Critical("Can not measure inter symbol interference. Please check the connections!");
        return false;
      }
      measuredIsi = VFMath.Round(measuredIsi, 4, MidpointRounding.AwayFromZero);
      SetX(TableName, new VFValue("Set ISI", m_SetIsi, UnitType.Percentage));
      AddY(TableName, "Measured ISI", new VFValue(measuredIsi, UnitType.UnitInterval));
      FrameGenerator.VariableIsiCalTable.Append(m_SetIsi, measuredIsi);

      // The value is advanced before the check, so the loop tests the next setting. At 1.5 Gb/s
      // the last point is 100 %, after which 110 % ends the sweep.
      m_SetIsi += m_StepSizeSetIsi;

      // The sweep continues while the next setting is within 100 % and the last measurement is
      // below 0.9 UI. Either limit ends it and triggers validation.
      if (m_SetIsi <= m_MaxSetIsi && measuredIsi < m_StopMeasuredIsi)
      {
        StepMessage = "Set ISI = " + m_SetIsi.ToString() + " %";
        FireNextStepRequest();
      }
      else if (!FrameGenerator.VariableIsiCalTable.CheckMonotony())
      {
        Result.Value = ProcedureResultType.Failed;
        Log.Critical("Measured ISI values are not monotonic rising. Please check measurement data!");
      }
      else if (FrameGenerator.VariableIsiCalTable.Count <= 1)
      {
        Result.Value = ProcedureResultType.Failed;
        Log.Critical("Could not measure enough ISI data points. Please check connections and re-run calibration!");
      }
      else
      {
        // Copied to the initial data before saving, so a later OnCreateHandleCalTable finds
        // ContainsInitialData true.
        FrameGenerator.VariableIsiCalTable.CopyToInitialCalTable();
        SaveCalTable(FrameGenerator.VariableIsiCalTable);
        Result.Value = ProcedureResultType.Passed;
      }
      return true;
    }
    protected override bool InitGraphTable(bool fromCaldata)
    {
      m_GraphTable = new VFGraphTable(m_TableName);
      m_GraphTable.Caption = m_TableName;
      m_GraphTable.Title = m_GraphTable.Caption;
      m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;
      if (fromCaldata) LoadCalParamToGraphTable(FrameGenerator.VariableIsiCalTable, m_GraphTable);
      else
      {
        m_GraphTable.AddParameter("Test Pattern", "FCOMP", true);
        m_GraphTable.AddParameter("Data Generator", VFCalTable.InstrumentToParameter(Product.Bert.Instrument), true);
        m_GraphTable.AddParameter("ISI Channel", VFCalTable.InstrumentToParameter(m_VariableIsiChannel), true);
      }
      double maxIsi;
      double maxMeasuredIsi;
      if (fromCaldata)
      {
        double lastIsi; 
        double lastMeasuredIsi;
        FrameGenerator.VariableIsiCalTable.GetInitial(FrameGenerator.VariableIsiCalTable.CountInitial - 1, out lastIsi, out lastMeasuredIsi);
        // Axes get 10 % headroom over the last stored point, rounded up. For example, 60 % gives
        // ceil(13.2)·5 = 70, and 0.83 UI gives ceil(45.65)·0.02 = 0.92.
        maxIsi = Math.Ceiling(lastIsi * 1.1 / 5) * 5;
        maxMeasuredIsi = Math.Ceiling(lastMeasuredIsi * 1.1 / 0.02) * 0.02;
      }
      else
      {
        maxIsi = m_MaxSetIsi;
        // A fresh run has no data yet, so the Y axis covers the stop level plus 0.05, that is 0.95
        // UI.
        maxMeasuredIsi = m_StopMeasuredIsi + 0.05;
      }
      m_GraphTable.DefineXAxis("Set ISI", 0, maxIsi, UnitType.Percentage, 0);
      m_GraphTable.DefineY1Axis("Measured ISI", 0, maxMeasuredIsi, UnitType.UnitInterval, -3);
      m_GraphTable.AddXColumn("Set ISI", 1, 8);
      m_GraphTable.AddY1Plot("Measured ISI", 1, 8);

      if (!InitTableData(m_GraphTable))
      {
        Log.Critical("Could not initialize graph table \"" + m_GraphTable.Name + "\"");
        return false;
      }
      if (!fromCaldata)
      {
        // Only a fresh run copies the graph parameters into the cal table and attaches the viewer.
        LoadGraphTableParamToCalParam(m_GraphTable, FrameGenerator.VariableIsiCalTable);
        AttachViewer(false);
      }
      return true;
    }
    protected override double GetOfflineMeasurementResult()
    {
      // Synthetic offline curve scaled by rate. For example, m_SetIsi = 20 at 1.5 Gb/s gives 0.07
      // − 0.0575 + 0.2/√30 ≈ 0.049 UI.
      return (m_SetIsi * 0.0035 - 0.0575 + 0.2 / Math.Pow(m_SetIsi + 10, 0.5)) * DataRate / 1.5e9;
    }
  }
}
