/*
 * Sweeps the generator's de-emphasis setting in 2 dB steps, measures the de-emphasis that actually
 * appears on the oscilloscope, and stores set-versus-measured pairs in a one-dimensional
 * calibration table. Init prepares the instruments, clears the table and applies the start value.
 * Each Step call then sets one value, normalises the amplitude, measures, and either requests the
 * next step or evaluates the whole table. The measured value is the dB ratio of the eye opening
 * with non-transition bits folded to the unfolded eye opening, both read from scope histograms.
 * The table is the FrameGenerator's own instance, so the results land in that shared object.
 */
using System;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using System.Linq;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
  class CalibrationDeEmphasis : CalibrationProcedure
  {
    public CalibrationDeEmphasis(int procedureID, DataRateE sataDataRate, InterfaceE sataInterface, UutTypeE dutType) :
      base(procedureID, sataDataRate)
    {
      // True only for a TX interface on a host; OnCreate uses it to switch the ISI trace off in
      // that case.
      m_IsUHost = (sataInterface == InterfaceE.TX) && (dutType == UutTypeE.Host);

      Name = DataRateString + " De-Emphasis Calibration";
      Description = "Calibrates De-Emphasis for " + DataRateString + ".";
      TableName = DataRateStringWithoutSpecialChar + " DeEmphasis Cal";
    }

    public override bool OnCreate()
    {
      if (!base.OnCreate())
      {
        return false;
      }

      m_StartSetDeEmphasis = new VFValue("Start De-Emphasis", MinDeEmphasisUncalibrated, MinDeEmphasisUncalibrated, -4.0, UnitType.DeEmphasisInDb);
      // Being editable, the start point can be changed by the user; every run of Init restarts the
      // sweep from it.
      m_StartSetDeEmphasis.AccessRights.SetValues(VFAccessRights.Editable);
      Properties.Add(m_StartSetDeEmphasis, "The de-emphasis value set initially for this calibration. Will be increased by " + m_StepSize.ToString() + " dB each step.");

      // This holds a reference to the FrameGenerator's table, so the Clear in Init and the Append
      // in Step act on that shared table.
      m_CalTable = FrameGenerator.DeEmphasisCalTable;
      OnCreateHandleCalTable(m_CalTable);

      m_UseIsiTrace = !m_IsUHost;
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

      Product.Bert.SetupSequence(SequenceE.OFF, PatternE.PRBS7, m_DataRate);
      Product.Oscilloscope.InitDeEmphasisCal(m_DataRate);
      SetupEmbedding();

      m_SetDeEmphasis = m_StartSetDeEmphasis.Value;
      StepMessage = "Set De-Emphasis = " + string.Format("{0:F1} dB", m_SetDeEmphasis);

      // Clearing drops the points of any earlier run, so the monotony and count checks only see
      // this sweep.
      m_CalTable.Clear();

      InitGraphTable(false);
      SetDeEmphasisDB(m_SetDeEmphasis);

      // This starting amplitude is twice the spec minimum; Step rescales it for every point before
      // measuring.
      SetDifferentialAmplitude(m_DiffVoltageSpec.MinAbsolute.Value * 2.0);
      return true;
    }

    protected override bool Step(VFSequenceStepInfo sequenceStepInfo)
    {
      if (!base.Step(sequenceStepInfo))
      {
        return false;
      }
      if (Abort)
      {
        return true;
      }

      SetDeEmphasisDB(m_SetDeEmphasis);

      // 2. Measurement normalisieren auf MinDiffV
      double mW = MeasureEyeOpening(MaskFoldingTypeE.NotFolded);
      // Scales the amplitude so the unfolded eye opening lands on the spec minimum, e.g. minimum
      // 0.4 V, current 0.8 V, measured 0.6 V gives 0.4 × 0.8 / 0.6 ≈ 0.533 V.
      SetDifferentialAmplitude(m_DiffVoltageSpec.MinAbsolute.Value * FrameGenerator.DiffVoltage / mW);

      mW = MeasureEyeOpening(MaskFoldingTypeE.NotFolded);
      double mW0 = MeasureEyeOpening(MaskFoldingTypeE.NonTransitionsFolded);

      // Offline, the two simulated openings differ by exactly the set factor, so y1 equals
      // m_SetDeEmphasis.
      double y1 = VFMath.FactorToDecibel(((mW0 / mW)), SignalTypeE.Voltage);

      // A NaN point is not recorded and ends the sweep, so evaluation then runs on the points
      // gathered so far.
      if (!double.IsNaN(y1))
      {
        SetX(TableName, m_SetDeEmphasis);
        AddY(TableName, "Measured De-Emphasis", y1);

        m_CalTable.Append(m_SetDeEmphasis, y1);

        // Schleifenabbruch bzw. die nächsten Resultate berechnen
        if (VFMath.Round(m_SetDeEmphasis + m_StepSize, 5) < m_StopSetDeEmphasis)
        {
          // The rounding to 5 decimals keeps float drift from adding or skipping a step. For
          // example, from -3.0 the next value -1.0 is used only if it is below
          // m_StopSetDeEmphasis.
          m_SetDeEmphasis = m_SetDeEmphasis + m_StepSize;
          StepMessage = "Set De-Emphasis = " + string.Format("{0:F1} dB", m_SetDeEmphasis);
          FireNextStepRequest();
          return true;
        }
      }

      // Auswertung
      if (!m_CalTable.CheckMonotony())
      {
        // A usable table must rise monotonically and hold at least two points; either failure ends
        // the run without saving.
        Result.Value = ProcedureResultType.Failed;
        Log.Critical("Measured De-Emphasis is not monotonic rising. Please check measurement data.");
        return true;
      }
      if (m_CalTable.Count <= 1)
      {
        Result.Value = ProcedureResultType.Failed;
        Log.Critical("Could not measure enough De-Emphasis data points. Please check connections and re-run calibration!");
        return true;
      }

      Result.Value = ProcedureResultType.Passed;
      m_CalTable.CopyToInitialCalTable();
      SaveCalTable(m_CalTable, false);

      // The result is already Passed and the table saved at this point; a limit failure only stops
      // the following calibration procedures.
      if (!Product.DeEmphasisManager.CheckLimitsAfterCalibration(DataRateEnum))
      {
        FireAbortRequest(); // do not step any further in the cal procedures, so that the data is not saved
      }

      return true;
    }

    protected override bool InitGraphTable(bool fromCaldata)
    {
      m_GraphTable = new VFGraphTable(m_TableName);
      m_GraphTable.Title = m_GraphTable.Caption = m_TableName;
      m_GraphTable.SubTitle = "for " + Product.FullyQualifiedUutType;

      // Achsen und Plots
      double xMin = m_StartSetDeEmphasis.Value, yMin = m_StartSetDeEmphasis.Value - 3.0, xMax = 0.0, yMax = 5.0;
      // The defaults span the start value up to 0 dB. From cal data, the axes span the first to
      // last initial points, with y rounded outward to 0.5 dB, e.g. -7.3 becomes -7.5 and 3.2
      // becomes 3.5.
      if (fromCaldata)
      {
        m_CalTable.GetInitial(0, out xMin, out yMin);
        yMin = Math.Floor(yMin * 2.0) / 2.0;

        m_CalTable.GetInitial(m_CalTable.CountInitial - 1, out xMax, out yMax);
        yMax = Math.Ceiling(yMax * 2.0) / 2.0;
      }

      m_GraphTable.DefineXAxis("Set De-Emphasis", xMin, xMax);
      m_GraphTable.DefineY1Axis("Measured De-Emphasis", yMin, yMax);

      m_GraphTable.AddXColumn("Set De-Emphasis");
      m_GraphTable.AddY1Plot("Measured De-Emphasis", 3, 12, false);

      if (fromCaldata)
      {
        LoadCalParamToGraphTable(m_CalTable, m_GraphTable);
      }
      else
      {
        m_GraphTable.AddParameter("Test Pattern", Product.Bert.GetFramedCompPatternName(), true);
        m_GraphTable.AddParameter("Data Generator", VFCalTable.InstrumentToParameter(Product.Bert.Instrument), true);
        if (!string.IsNullOrEmpty(Product.Bert.DeEmphasisBoxIdn))
        {
          m_GraphTable.AddParameter("DeEmphasis Box", Product.Bert.DeEmphasisBoxIdn);
        }
      }

      if (!InitTableData(m_GraphTable))
      {
        Log.Critical("Could not initialize graph table \"" + m_GraphTable.Name + "\"");
        return false;
      }
      // Only a live run copies the new graph parameters into the cal table and attaches a viewer.
      if (!fromCaldata)
      {
        LoadGraphTableParamToCalParam(m_GraphTable, m_CalTable);
        AttachViewer();
      }

      return true;
    }

    private double MeasureEyeOpening(MaskFoldingTypeE maskFoldingType)
    {
      // Offline, the unfolded opening is InitDiffVoltage and the folded one is shrunk by the set
      // de-emphasis.
      if (Offline)
      {
        if (maskFoldingType == MaskFoldingTypeE.NotFolded)
        {
          return InitDiffVoltage;
        }
        else
        {
          return InitDiffVoltage * VFMath.DecibelToFactor(m_SetDeEmphasis, SignalTypeE.Voltage);

        }
      }

      // Measure
      m_Dso.SetMaskEyeFolding(false);
      // Folding and colour grade are turned off for a plain overview acquisition at 500 ns/div
      // before the eye view is set up.
      m_Dso.SetColorGrade(false);
      m_Dso.ClearDisplay();

      m_Dso.SetTimeBaseScale(500E-9);
      Product.Oscilloscope.AutoScaleSource(InitDiffVoltage);

      m_Dso.DisplaySource(ScopeSourceE.EQUALIZED, true, EqualizerSourceE.BypassChannel);
      m_Dso.AcquireOnce();
      // This scale shows 1.5 UI across the ten horizontal divisions.
      m_Dso.SetTimeBaseScale(1.0 / DataRate / 10.0 * 1.5);
      m_Dso.SetMaskFoldingBit(maskFoldingType, ScopeSourceE.EQUALIZED);

      m_Dso.SetColorGrade(true);
      m_Dso.SetMaskEyeFolding(true);

      // set histogram to horizontal view
      m_Dso.SetHistogramAxis(HistogramAxisE.Horizontal);

      // Each histogram slice is 1 mUI wide. The folded measurement only takes a slice at the eye
      // centre.
      double width = 0.001 / DataRate;
      if (maskFoldingType == MaskFoldingTypeE.NonTransitionsFolded)
      {
        return MeasureEyeOpeningAtOffset(0.0, width);
      }

      double left = -0.4 / DataRate, right = 0.4 / DataRate;
      // Searches ±0.4 UI for the offset with the widest opening. Each pass probes the midpoint of
      // the left half and then of the right half. A better probe becomes the new centre and the
      // window shrinks to its two neighbours; a worse one moves that edge inward.
      double mid = 0.0, midMeasure = MeasureEyeOpeningAtOffset(mid, width);
      do
      {
        // left
        double val = (left + mid) / 2.0;
        double measure = MeasureEyeOpeningAtOffset(val, width);
        if (measure > midMeasure)
        {
          right = mid;
          mid = val;
          midMeasure = measure;
          continue;
        }
        else
        {
          left = val;
        }
        // right
        val = (mid + right) / 2.0;
        measure = MeasureEyeOpeningAtOffset(val, width);
        if (measure > midMeasure)
        {
          left = mid;
          mid = val;
          midMeasure = measure;
          continue;
        }
        else
        {
          right = val;
        }
      }
      while (right - left > 20.0 * width);

      // The loop stops once the window is 20 mUI or narrower; this assumes a single peak in the
      // opening.
      return midMeasure;
    }

    private double MeasureEyeOpeningAtOffset(double offset, double width)
    {
      // The upper histogram's minimum is the lowest high-level sample, and the lower histogram's
      // maximum is the highest low-level sample.
      m_Dso.SetHistogramHorizontalLimits(offset - width / 2.0, offset + width / 2.0);

      // histogram needs one vertical limit at null
      m_Dso.SetHistogramVerticalLimits(InitDiffVoltage * 5.0, 0.0);
      m_Dso.SetHistogramDisplay(true);
      double bottom = m_Dso.GetHistogramMin();
      m_Dso.SetHistogramDisplay(false);

      // but 2 diferent limits have to be checked for "no data"
      m_Dso.SetHistogramVerticalLimits(0.0, -InitDiffVoltage * 5.0);
      m_Dso.SetHistogramDisplay(true);
      double top = m_Dso.GetHistogramMax();
      m_Dso.SetHistogramDisplay(false);

      // For example, a bottom of 0.25 V and a top of -0.23 V give 0.48 V.
      double openingVoltage = bottom - top;

      Log.Internal("offset: " + (offset * DataRate * 1000.0).ToString() + " mUI, eye opening: " + (openingVoltage * 1000.0).ToString() + " mV");
      return openingVoltage;
    }

    /// <summary>
    /// Filled one point per Step. After a pass it is copied to the initial table and saved.
    /// </summary>
    private VFCalTable1dim m_CalTable;

    bool m_IsUHost;

    VFValue m_StartSetDeEmphasis;
    /// <summary>
    /// The sweep stops when the next rounded set value would no longer be below this.
    /// </summary>
    double m_StopSetDeEmphasis;
    /// <summary>
    /// m_SetDeEmphasis is the value for the current Step; m_StepSize is the fixed 2 dB increment.
    /// </summary>
    double m_SetDeEmphasis, m_StepSize = 2.0;
  }
}
