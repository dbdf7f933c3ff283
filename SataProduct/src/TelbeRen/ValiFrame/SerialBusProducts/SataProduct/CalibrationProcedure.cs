/*
 * Shared base for SATA calibration procedures. It marks the procedure as a calibration, clears the
 * cal-table and SSC flags at creation, and requires the BERT, the oscilloscope and, when the
 * station has one, the variable ISI channel. Init prepares the BERT for calibration and applies
 * ISI through the variable channel or the M8020A internal emulation, depending on m_UseIsiTrace.
 * Derived classes call OnCreateHandleCalTable to restore a stored result and graph, SetupEmbedding
 * to load a transfer function on the scope, and SaveCalTable to store new data. CleanUp sets the
 * generator amplitudes to minimum before the base cleanup.
 */
using System;
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using Services = TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using System.IO;
using System.Windows.Forms;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
  internal abstract class CalibrationProcedure : SataProcedure
  {
    /// <summary>
    /// When true, Init applies ISI (IsiLevelUI on the variable channel, or the internal custom
    /// channel), CheckSataIsiChannel runs the base check, and the connection name includes it.
    /// </summary>
    protected bool m_UseIsiTrace = false;
    protected bool m_UseTrigger = false;

    protected abstract bool InitGraphTable(bool fromCaldata);

    public override bool IsCalibration
    {
      get { return true; }
    }
    public CalibrationProcedure(int procedureID, DataRateE sataDataRate) : base(procedureID, sataDataRate) 
    { }

    public override bool OnCreate()
    {
      //Call base.OnCreate() first.
      if (!base.OnCreate()) return false;
      // The de-emphasis property is added to every calibration except the de-emphasis calibration
      // itself, and only when the product uses de-emphasis.
      if (Product.UseDeEmphasis.Value && !Name.Contains("De-Emphasis Calibration")) Properties.Add(Product.DeEmphasis);
      m_UseRJCalTable = false;
      m_UseSJCalTable = false;
      m_UseDeEmphasisCalTable = false;
      m_UseDiffVoltageCalTable = false;
      m_UseSsc = false;
      SetRequiredInstruments();
      return true; 
    }
    protected override bool Init()
    {
      if (!base.Init()) return false;

      Product.Bert.InitCalibration(DataRateEnum, 0, InitDiffVoltage, m_UseDiffVoltageCalTable, m_UseDeEmphasisCalTable);
      // Without an ISI trace the variable channel is still set explicitly to 0 and disabled.
      if (Station.UseVariableIsiChannel)
      {
        if (m_UseIsiTrace) SetInterSymbolInterference(IsiLevelUI, true);
        else SetInterSymbolInterference(0, false);
      }
      if (Station.DataGeneratorType == DataGeneratorE.M8020A) SetInternalIsi();
      return true;
    }

    protected void OnCreateHandleCalTable(VFCalTable calTable)
    {
      // Tables without initial data leave the result, date and graph untouched.
      if (calTable.ContainsInitialData())
      {
        m_LastCalibrationDate.Value = calTable.TimeStamp;
        InitResultFromCalTable(new VFCalTable[] { calTable });
        if (calTable.IsValid(false, true)) Result.Value = ProcedureResultType.Passed;
        else Result.Value = ProcedureResultType.Failed;

        CheckSataIsiChannel(calTable);
        // The graph is built from the stored cal parameters first, so LoadCaldataToGraphTable has
        // a table to fill.
        InitGraphTable(true);
        LoadCaldataToGraphTable(calTable, m_GraphTable);
      }
    }
    public virtual void SetRequiredInstruments()
    {
      List<IVFInstrument> requiredInstruments = new List<IVFInstrument>();
      requiredInstruments.Add(Product.Bert.Instrument);
      requiredInstruments.Add(m_Dso);
      if (Station.UseVariableIsiChannel) requiredInstruments.Add(m_VariableIsiChannel);
      SetRequiredInstruments(requiredInstruments.ToArray());
    }

    /// <summary>
    /// The list is cleared, then filled with fixed points strictly below max. Points above 62 MHz
    /// also need MaxSJFrequency. For example, max = 50e6 gives 5e6, 10e6 and 33e6, plus 50e6 only
    /// if MaxSJFrequency &gt;= 50e6.
    /// </summary>
    protected void InitFrequencyList(List<double> frequencyList, double max)
    {
      frequencyList.Clear();
      if (max > 5e6) frequencyList.Add(5e6);
      if (max > 10e6) frequencyList.Add(10e6);
      if (max > 33e6) frequencyList.Add(33e6);
      if (max > 62e6) frequencyList.Add(62e6);
      if (MaxSJFrequency >= 90e6 && max > 90e6) frequencyList.Add(90e6);
      if (MaxSJFrequency >= 120e6 && max > 120e6) frequencyList.Add(120e6);
      if (MaxSJFrequency >= 180e6 && max > 180e6) frequencyList.Add(180e6);
      if (MaxSJFrequency >= max) frequencyList.Add(max);
    }
    protected override bool CleanUp(bool sequenceComplete)
    {
      Station.FrameGenerator.SetOutputAmplitudesToMinimum();
      return base.CleanUp(sequenceComplete);
    }
    protected void SetupEmbedding()
    {
      string filePath = null;
      // Priority: custom+CIC file for a Gen3U host with a custom channel, then custom only, then
      // CIC only. With none of these, no embedding is set up.
      if (Product.EmbedCustomChannel.Value && IsGen3UHost) filePath = Product.CustomChannelPlusCicTransferFunctionFile.Value;
      else if (Product.EmbedCustomChannel.Value) filePath = Product.CustomChannelTransferFunctionFile.Value;
      else if (IsGen3UHost) filePath = Product.CicTransferFunctionFile.Value;
      if (filePath == null) return;

      string localName = Path.GetFileName(filePath);
      IVFAgDsoChannel channel = m_Dso.GetChannel(ScopeSourceE.Wav);
      channel.InfSimSetState(InfSimEmbeddingStateE.On);
      // Repeats until the scope reports the requested file. Retry loops again, and any other
      // answer throws, ending the procedure.
      while (!TryLoadTransferFunctionFile(channel, filePath))
      {
        string message = "Could not load the required transfer function file ('" + filePath + "') on the oscilloscope." + Environment.NewLine
          + "Please make sure the transfer function file is stored in that location on the oscilloscope!" + Environment.NewLine;
        // The installed-file hint is shown only when the default CIC file, not a custom channel,
        // was requested.
        if (IsGen3UHost && !Product.EmbedCustomChannel.Value)
        {
          message += Environment.NewLine + "This is the default SATA CIC transfer function file, which is installed with ValiFrame." + Environment.NewLine
            + "On the PC ValiFrame is installed on you will find it here:" + Environment.NewLine
            + "   '" + Path.Combine(VFDirectories.Settings("SATA"), localName) + "'";
        }
        if (Services.UserInteraction.ShowMessage(message, "Transfer Function File Missing", UserInteraction.OptionsE.RetryCancel) != UserInteraction.ResultE.Retry)
        {
          throw new Exception("Could not load transfer function file.");
        }
      }
    }
    private bool TryLoadTransferFunctionFile(IVFAgDsoChannel channel, string filePath)
    {
      // Without a scope connection this counts as loaded, so the retry loop ends at once.
      if (m_Dso.DoNotConnect) return true;
      channel.InfSimApplyTransferFunction(filePath);
      // The scope returns the path in quotes. After trimming them it must equal the requested path
      // exactly.
      return channel.InfSimGetTransferFunction().Trim('"') == filePath;
    }

    public override string GetConnectionName()
    {
      return SataConnectionGenerator.GetCalConnectionName(DataRateEnum, Station.DataGeneratorType, Product.UseDeEmphasis.Value, m_UseSwitch,
        m_UseIsiTrace, m_UseTrigger);
    }
    protected void SaveCalTable(VFCalTable calTable, bool useDeEmphasisSubDirectory = true)
    {
      Station.CalData.SaveCalTable(calTable, Product.GetCalTableSubDirectoryWithStandard(useDeEmphasisSubDirectory), Offline);
    }
    protected override bool CheckSataIsiChannel(VFCalTable calTable)
    {
      if (!m_UseIsiTrace) return true;
      return base.CheckSataIsiChannel(calTable);
    }
    protected override void SetInternalIsi()
    {
      bool emulateIsi = Product.SataEmulateIsi.Value;
      M8000IsiChannel customChannel;
      // Each supported rate maps to index 0, 1 or 2. Any other rate throws, even when ISI would
      // only be switched off.
      switch (m_DataRate)
      {
        case DataRateE.DataRate1_5G: customChannel = Product.SataCustomChannels[0]; break;
        case DataRateE.DataRate3G: customChannel = Product.SataCustomChannels[1]; break;
        case DataRateE.DataRate6G: customChannel = Product.SataCustomChannels[2]; break;
        default: throw new NotSupportedException();
      }
      // Internal ISI is enabled only when emulation is on and the procedure uses the ISI trace;
      // otherwise it is disabled.
      if (emulateIsi && m_UseIsiTrace)
      {
        FrameGenerator.SetInternalIsiCustomChannel(customChannel);
        FrameGenerator.SetInternalIsi(true);
      }
      else
      {
        FrameGenerator.SetInternalIsi(false);
      }
    }
  }
}
