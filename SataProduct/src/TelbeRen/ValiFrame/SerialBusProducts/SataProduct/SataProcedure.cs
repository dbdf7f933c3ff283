/*
 * Drives a SATA receiver test on a bit error rate tester. The frame generator is set to stress the
 * signal (amplitude, de-emphasis, sinusoidal and random jitter, ISI, data rate deviation, SSC),
 * with per-quantity flags deciding whether calibration tables are applied. m_DataRate is the
 * shared state: it picks the SATA generation, the bit rate, the custom ISI channel and the names
 * of the specifications that are fetched. OnCreate must run first; it resolves the instruments and
 * specifications. Init then syncs the product's data rate, checks calibration tables and
 * de-emphasis limits, and shows the connection diagram before the test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelbeRen.ValiFrame;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using static TelbeRen.ValiFrame.Base.Services.UserInteraction;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// Base procedure for SATA receiver tests; the Product, Station and FrameGenerator accessors at
    /// the end cast the base references to their SATA-specific types.
    /// </summary>
    public class SataProcedure : VFProcedure
    {
        #region Fields

        protected VFAgDso m_Dso;                                            // Oscilloscope
        protected IVFEzjitPlus m_Ezjit;                                     // EZJIT+ measurement provider
        protected IBerReader m_CustomBerReader;
        protected VFArtekVariableIsi m_VariableIsiChannel;                  // Variable ISI Channel
        protected IErrorDetector m_ErrorDetector;
        protected const int m_FramedCompLength = 92160;
        protected bool m_UseSwitch;
        protected bool m_IgnoreVoltageLimits;
        protected bool m_TestPassed;

        /// <summary>
        /// Each of these flags is passed into the matching Bert or FrameGenerator call to choose
        /// whether calibration data is applied; sinusoidal jitter calls also receive the RJ flag.
        /// </summary>
        protected bool m_UseDiffVoltageCalTable = true;                     // mainly for debug purposes
        protected bool m_UseSJCalTable = true;                              // mainly for debug purposes
        protected bool m_UseRJCalTable = true;                              // mainly for debug purposes
        protected bool m_UseDeEmphasisCalTable = true;                      // mainly for debug purposes
        /// <summary>
        /// Read only in Init: when true, a failed CheckCalTables makes Init return false; it starts
        /// as false here.
        /// </summary>
        protected bool m_CalTablesRequired;
        /// <summary>
        /// Rebuilt by SetupRequiredCalTables in both OnCreate and Init and then checked by
        /// CheckCalTables.
        /// </summary>
        protected ICollection<VFCalTable> m_RequiredCalTables = new List<VFCalTable>();

        /// <summary>
        /// These specifications stay null until OnCreate looks them up by name; MaxDiffVoltage
        /// reads m_DiffVoltageSpec, so it needs OnCreate to have succeeded.
        /// </summary>
        protected VFSpecification m_DiffVoltageSpec;
        protected VFSpecification m_TotalJitterSpec;
        protected VFSpecification m_SinusoidalJitterSpec;
        protected VFSpecification m_RandomJitterSpec;
        protected VFSpecification m_DataRateDeviationSpec;
        protected VFSpecification m_SscDeviationSpec;
        protected VFSpecification m_SscFrequencySpec;
        protected VFSpecification m_InterSymbolInterferenceSpec;

        /// <summary>
        /// Defaults to 6G; drives SataGeneration, DataRate, the custom ISI channel index and the
        /// spec names.
        /// </summary>
        protected DataRateE m_DataRate = DataRateE.DataRate6G;
        /// <summary>
        /// Passed to ShowConnectionDiagram at the end of Init; it stays "undefined" unless changed.
        /// </summary>
        protected string m_Connection = "undefined";
        protected bool m_UseSsc = true;

        #endregion

        #region Constructors

        public SataProcedure(int procedureID) : base(procedureID)
        {
        }

        /// <summary>
        /// Chains to the ID-only constructor and then overrides the default 6G data rate.
        /// </summary>
        public SataProcedure(int procedureID, DataRateE sataDataRate) : this(procedureID)
        {
            m_DataRate = sataDataRate;
        }

        #endregion

        #region Categories

        /// <summary>
        /// Invisible category that is used to display procedure name in property grid.
        /// </summary>
        internal static string CategoryPrefixSpecificTest
        {
            // Made only of five zero-width spaces, so this category header shows no visible text.
            get { return new string('\x200b', 5); }
        }

        /// <summary>
        /// Invisible category that is used to display settings of frame generator (data generator) in property grid.
        /// </summary>
        internal static string CategoryDataGenerator
        {
            // The zero-width prefixes run from four down to one across these categories, which
            // keeps each category string distinct while adding nothing visible.
            get { return new string('\x200b', 4) + "Data Generator"; }
        }

        /// <summary>
        /// Invisible category that is used to display settings of error detector in property grid.
        /// </summary>
        internal static string CategoryErrorDetector
        {
            get { return new string('\x200b', 3) + "Error Detector"; }
        }

        /// <summary>
        /// Invisible category that is used to display BIST settings in property grid.
        /// </summary>
        internal static string CategoryBistTraining
        {
            get { return new string('\x200b', 2) + "BIST Training"; }
        }

        /// <summary>
        /// Invisible category that is used to display power switch settings in property grid.
        /// </summary>
        internal static string CategoryPowerSwitchAutomation
        {
            get { return new string('\x200b', 1) + "Power Switch Automation"; }
        }

        #endregion

        #region Measurement Functions

        /// <summary>
        /// Does nothing when SetActiveConnection returns null. Otherwise the generator outputs are
        /// off while the user rewires. They are switched back on even after a cancel, which logs
        /// and raises an abort request rather than throwing.
        /// </summary>
        protected void ShowConnectionDiagram(string name, string connection)
        {
            VFConnectionSetup connectionSetup = Station.SetActiveConnection(connection);
            if (connectionSetup != null)
            {
                FrameGenerator.EnableOutputs(false);
                ResultE result = UserInteraction.ShowConnection(connectionSetup, null, name);
                if (result == ResultE.Cancel)
                {
                    Log.Critical("Procedure aborted by user.");
                    FireAbortRequest();
                }
                FrameGenerator.EnableOutputs(true);
            }
        }

        /// <summary>
        /// Same dialog and cancel handling as ShowConnectionDiagram, but the generator outputs are
        /// left untouched.
        /// </summary>
        protected void ShowCustomConnectionDiagram(string name, string connection)
        {
            VFConnectionSetup connectionSetup = Station.SetActiveConnection(connection);
            if (connectionSetup != null)
            {
                ResultE result = UserInteraction.ShowConnection(connectionSetup, null, name);

                if (result == ResultE.Cancel)
                {
                    Log.Critical("Procedure aborted by user.");
                    FireAbortRequest();
                }
            }
        }

        /// <summary>
        /// Forwards to the Bert, adding the differential voltage calibration flag.
        /// </summary>
        protected void SetDifferentialAmplitude(double differentialVoltage)
        {
            Product.Bert.SetDifferentialAmplitude(differentialVoltage, m_UseDiffVoltageCalTable);
        }

        /// <summary>
        /// Forwards to the Bert, adding the de-emphasis calibration flag.
        /// </summary>
        protected void SetDeEmphasisDB(double deEmphasisDB)
        {
            Product.Bert.SetDeEmphasisDB(deEmphasisDB, m_UseDeEmphasisCalTable);
        }

        /// <summary>
        /// Set Sinusoidal Jitter in UI
        /// </summary>
        /// <param name="amplitudePkPkUI">must be greater or equal to 0.0.</param>
        /// <param name="frequency">must be greater than 0.0.</param>
        public void SetSinusoidalJitter(double amplitudePkPkUI, double frequency)
        {
            Product.Bert.SetSinusoidalJitter(amplitudePkPkUI, frequency, m_UseSJCalTable, m_UseRJCalTable);
        }

        /// <summary>
        /// Set Random Jitter in UI
        /// </summary>
        /// <param name="amplitudePkPkUI">must be greater or equal to 0.0.</param>
        public void SetRandomJitter(double amplitudePkPkUI)
        {
            Product.Bert.SetRandomJitter(amplitudePkPkUI, m_UseRJCalTable);
        }

        /// <summary>
        /// When useCalTable is false the argument is used directly as a percent setting; when true
        /// it is treated as an ISI amount and converted to a percent.
        /// </summary>
        protected void SetInterSymbolInterference(double amplitudePercentOrUI, bool useCalTable)
        {
            double isi = amplitudePercentOrUI;
            VFCalTable1dim dgIsiCalTable = FrameGenerator.VariableIsiCalTable;

            if (useCalTable)
            {
                // Reverse lookup: asks the generator's ISI table for the setting whose calibrated
                // output matches the request; a null table, an empty table or a failed lookup
                // falls through to the linear estimate.
                if (dgIsiCalTable != null && dgIsiCalTable.CountInitial > 0 && dgIsiCalTable.GetInitialX(amplitudePercentOrUI, out double xValue))
                {
                    isi = xValue;
                }
                else
                {
                    // Linear estimate from the channel's maximum ISI. Example: if MaxIsiSeconds
                    // were 100 ps at 6 Gbit/s, maxIsiUi = 0.6 UI, and a request of 0.162 UI gives
                    // 27 percent.
                    double maxIsiUi = m_VariableIsiChannel.MaxIsiSeconds * DataRate;
                    isi = amplitudePercentOrUI / maxIsiUi * 100;
                }
            }

            // Clamps to the 0 to 100 range, so out-of-range requests or table results are silently
            // limited rather than rejected.
            if (isi < 0.0)
            {
                isi = 0.0;
            }
            if (isi > 100.0)
            {
                isi = 100.0;
            }

            m_VariableIsiChannel.SetIsi(isi);
        }

        protected void SetDataRateDeviation(double deviationPpm)
        {
            Product.Bert.SetDataRateDeviation(deviationPpm);
        }

        protected void SetSsc(double deviationPpm, double frequency)
        {
            Product.Bert.SetSsc(deviationPpm, frequency);
        }

        protected void SetSwitch(SwitchPositionE position)
        {
            Product.Bert.SetSwitch(position);
        }

        /// <summary>
        /// Returns the minimum Random Jitter that can be set taking into account the calibration data.
        /// </summary>
        public double GetMinRJ()
        {
            // Delegates to the frame generator, passing whether RJ calibration data is to be
            // considered.
            return FrameGenerator.GetMinRJ(m_UseRJCalTable);
        }

        /// <summary>
        /// Returns the maximum Sinusoidal Jitter that can be set taking into account the calibration data and the value of Random Jitter.
        /// </summary>
        public double GetMaxSJ(double sjFrequency, double randomJitter)
        {
            // Unlike GetMaxSetSJ below, this also passes the SJ calibration flag.
            return FrameGenerator.GetMaxSJ(sjFrequency, randomJitter, m_UseSJCalTable, m_UseRJCalTable);
        }

        protected double GetMaxSetSJ(double sjFrequency, double randomJitter)
        {
            return FrameGenerator.GetMaxSetSJ(sjFrequency, randomJitter, m_UseRJCalTable);
        }

        #endregion

        #region Calibration Table Functions

        private void SetupRequiredCalTables()
        {
            // Cleared first so repeated calls from OnCreate and Init do not add duplicates.
            m_RequiredCalTables.Clear();
            // RJ, SJ and differential voltage tables are always required; the de-emphasis table
            // only when the product uses de-emphasis.
            m_RequiredCalTables.Add(FrameGenerator.RjCalTable);
            m_RequiredCalTables.Add(FrameGenerator.SjCalTable);
            m_RequiredCalTables.Add(FrameGenerator.DiffVoltageCalTable);
            if (Product.UseDeEmphasis.Value)
            {
                m_RequiredCalTables.Add(FrameGenerator.DeEmphasisCalTable);
            }
        }

        /// <summary>
        /// Returns true when every required table passes, or when problems exist but the warning
        /// dialog is suppressed. Otherwise the user's Yes or No decides.
        /// </summary>
        private bool CheckCalTables()
        {
            List<string> emptyCalTables = new List<string>();
            List<string> corruptedCalTables = new List<string>();
            List<string> offlineCalTables = new List<string>();

            // Each table lands in at most one list because the checks are exclusive and tried in
            // order: empty, then offline, then invalid.
            foreach (VFCalTable calTable in m_RequiredCalTables)
            {
                if (!calTable.ContainsInitialData())
                {
                    emptyCalTables.Add(calTable.Name);
                }
                else if (calTable.IsOffline() && !Offline)
                {
                    offlineCalTables.Add(calTable.Name);
                }
                else if (!calTable.IsValid(false, true))
                {
                    corruptedCalTables.Add(calTable.Name);
                }
            }

            if (emptyCalTables.Count > 0 || offlineCalTables.Count > 0 || corruptedCalTables.Count > 0)
            {
                StringBuilder msg = new StringBuilder();
                if (emptyCalTables.Count > 0)
                {
                    msg.AppendLine("The following calibration tables are empty:");
                    foreach (string tableName in emptyCalTables)
                    {
                        msg.AppendLine(" - " + tableName);
                    }
                    msg.AppendLine("");
                }

                if (offlineCalTables.Count > 0)
                {
                    msg.AppendLine("The following calibration tables are offline:");
                    foreach (string tableName in offlineCalTables)
                    {
                        msg.AppendLine(" - " + tableName);
                    }
                    msg.AppendLine("");
                }

                if (corruptedCalTables.Count > 0)
                {
                    msg.AppendLine("The following calibration tables are invalid:");
                    foreach (string tableName in corruptedCalTables)
                    {
                        msg.AppendLine(" - " + tableName);
                    }
                    msg.AppendLine("They either contain internally inconsistent data or were created with different instruments than currently connected.");
                }

                // Logged before the dialog-only lines are appended, so the log holds just the list
                // of problem tables.
                Log.Critical(msg.ToString());
                if (Product.ShowCalibrationTableWarning)
                {
                    msg.AppendLine("It is strongly recommended to run the corresponding calibration procedures first.");
                    msg.AppendLine("Start procedure anyway?");

                    // The second button, No, is the default, so simply confirming the dialog
                    // aborts the procedure.
                    ResultE result = UserInteraction.ShowMessage(msg.ToString(), Name + ": Missing calibration data", OptionsE.YesNo, IconE.Warning, DefaultOptionE.Button2);
                    // Cleared after the first dialog, so later checks only log and then return
                    // true without asking again.
                    Product.ShowCalibrationTableWarning = false;
                    return result == ResultE.Yes;
                }
            }
            return true;
        }

      
        #endregion

        #region Protected Members

        /// <summary>
        /// Get the maximum frequency of the Sinusoidal Jitter to guarantee the maximum amplitude.
        /// </summary>
        public double MaxSJFrequency
        {
            get { return FrameGenerator.GetMaxSjFrequency(); }
        }
    
       

        

        /// <summary>
        /// Maps the data rate to index 0, 1 or 2 of the product's custom channels and compares it
        /// with the channel stored in the calibration table; other rates throw
        /// NotSupportedException. Also sets Result.Value as a side effect.
        /// </summary>
        protected virtual bool CheckSataIsiChannel(VFCalTable calTable)
        {
            bool result = false;
            M8000IsiChannel isiChannel;
            switch (m_DataRate)
            {
                case DataRateE.DataRate1_5G:
                    isiChannel = Product.SataCustomChannels[0];
                    break;
                case DataRateE.DataRate3G:
                    isiChannel = Product.SataCustomChannels[1];
                    break;
                case DataRateE.DataRate6G:
                    isiChannel = Product.SataCustomChannels[2];
                    break;
                default:
                    throw new NotSupportedException();
            }

            M8000IsiChannel tableChannel = Instruments.SataFrameGenerator.GetChannelFromCalTable(calTable);

            bool emulateIsi = Product.SataEmulateIsi.Value;

            if (emulateIsi && isiChannel.Equals(tableChannel))
            {
                // current ISI channel will only be emulated with the enabled internal ISI
                Result.Value = ProcedureResultType.Passed;
                result = true;
            }
            else if (emulateIsi == false && tableChannel == null)
            {
                // external ISI channel in format compatible mode will use arbitrary signal
                Result.Value = ProcedureResultType.Passed;
                result = true;
            }
            else
            {
                Result.Value = ProcedureResultType.Failed;
                result = false;
                Log.Warning(Name + ": The current ISI channel is not calibrated");
            }

            return result;
        }

        /// <summary>
        /// Uses the same data rate to channel mapping as CheckSataIsiChannel. The custom channel is
        /// set before internal ISI is enabled, so it is active from the start.
        /// </summary>
        protected virtual void SetInternalIsi()
        {
            bool emulateIsi = Product.SataEmulateIsi.Value;
            M8000IsiChannel isiChannel;
            switch (m_DataRate)
            {
                case DataRateE.DataRate1_5G:
                    isiChannel = Product.SataCustomChannels[0];
                    break;
                case DataRateE.DataRate3G:
                    isiChannel = Product.SataCustomChannels[1];
                    break;
                case DataRateE.DataRate6G:
                    isiChannel = Product.SataCustomChannels[2];
                    break;
                default:
                    throw new NotSupportedException();
            }
            if (emulateIsi)
            {
                FrameGenerator.SetInternalIsiCustomChannel(isiChannel);
                FrameGenerator.SetInternalIsi(true);
            }
            else
            {
                FrameGenerator.SetInternalIsi(false);
            }
        }
        #endregion

        #region Status Functions

        protected bool IsGen3UHost
        {
            // True only for 6 Gbit/s with an electrical host interface and a uSSD unit under test;
            // it adds the " uHost" suffix to the total jitter spec name and makes IsiLevelUI zero.
            get { return m_DataRate == DataRateE.DataRate6G && Product.Interface == InterfaceE.ElectricalHost && Product.UutType == UutTypeE.uSSD; }
        }

        #endregion

        #region Procedure Base Functions

        public override bool OnCreate()
        {
            if (!base.OnCreate())
            {
                return false;
            }

            // Instrument references are captured once here; the oscilloscope object also serves as
            // the EZJIT provider.
            FrameGenerator.TargetDataRate = DataRateEnum;
            m_Dso = Station.DSO;
            m_Ezjit = m_Dso;
            m_CustomBerReader = Station.CustomBerReader;
            m_VariableIsiChannel = Station.VariableIsiChannel;
            m_ErrorDetector = Product.ErrorDetector;

            // Built here and rebuilt in Init, because UseDeEmphasis can change between creation
            // and run.
            SetupRequiredCalTables();

            m_UseSwitch = Product.UseSwitch.Value;
            m_IgnoreVoltageLimits = Product.IgnoreVoltageLimits.Value;

            try
            {
                // Example: at 6 Gbit/s with a uSSD unit this asks for "Rx Differential Voltage
                // Gen3 uSSD"; Gen1 and Gen2 have no UUT suffix.
                string specName = "Rx Differential Voltage " + SataGeneration.ToString();
                if (SataGeneration == GenerationE.Gen3)
                {
                    specName += " " + Product.UutType.ToString();
                }
                m_DiffVoltageSpec = Product.GetSpec(specName);
                m_SinusoidalJitterSpec = Product.GetSpec("Rx Sinusoidal Jitter " + SataGeneration.ToString());
                m_RandomJitterSpec = Product.GetSpec("Rx Random Jitter");
                m_TotalJitterSpec = Product.GetSpec("Rx Total Jitter " + SataGeneration.ToString() + (IsGen3UHost ? " uHost" : ""));
                m_DataRateDeviationSpec = Product.GetSpec("Rx Data Rate Deviation");
                m_SscDeviationSpec = Product.GetSpec("Rx SSC Deviation");
                m_SscFrequencySpec = Product.GetSpec("Rx SSC Frequency");
                m_InterSymbolInterferenceSpec = Product.GetSpec("Rx ISI " + SataGeneration.ToString());
            }
            catch (ApplicationException)
            {
                Log.Info("Could not get specification for \"Receiver Tests\"");
                return false;
            }

            return true;
        }

        protected override bool Init()
        {
            FrameGenerator.TargetDataRate = DataRateEnum;
            // Switching the product to this procedure's rate also resets the active connection to
            // "No Connection" before base.Init runs.
            if (m_DataRate != Product.CurrentDataRateEnum)
            {
                Product.CurrentDataRateEnum = m_DataRate;
                Station.SetActiveConnection("No Connection");
            }

            if (!base.Init())
            {
                return false;
            }

            SetupRequiredCalTables();
            if (m_CalTablesRequired && !CheckCalTables())
            {
                return false;
            }
            // The de-emphasis limit check is skipped for procedures whose name contains
            // "De-Emphasis Calibration".
            if (Product.UseDeEmphasis.Value && !Name.Contains("De-Emphasis Calibration") && !Product.DeEmphasisManager.CheckLimitsBeforeProcedureStart(DataRateEnum))
            {
                return false;
            }

            // Shown last; a user cancel here raises an abort request, but Init still returns true.
            ShowConnectionDiagram("Connection Setup for " + Name, m_Connection);

            return true;
        }
       
        
        #endregion

        #region Public Members for Displaying

        public GenerationE SataGeneration
        {
            get
            {
                // Unknown data rates fall back to Gen1 here, unlike CheckSataIsiChannel and
                // SetInternalIsi, which throw.
                switch (m_DataRate)
                {
                    case DataRateE.DataRate1_5G:
                        return GenerationE.Gen1;
                    case DataRateE.DataRate3G:
                        return GenerationE.Gen2;
                    case DataRateE.DataRate6G:
                        return GenerationE.Gen3;
                    default:
                        return GenerationE.Gen1;
                }
            }
        }
        public IErrorDetector ErrorDetector
        {
            get { return m_ErrorDetector; }
        }
        public VFSpecification TotalJitterSpec
        {
            get { return m_TotalJitterSpec; }
        }
        /// <summary>
        /// Bit rate in bits per second, also used as UI per second when converting seconds to UI;
        /// unknown rates fall back to 1.5e9.
        /// </summary>
        public double DataRate
        {
            get
            {
                switch (m_DataRate)
                {
                    case DataRateE.DataRate1_5G:
                        return 1.5e9;
                    case DataRateE.DataRate3G:
                        return 3.0e9;
                    case DataRateE.DataRate6G:
                        return 6.0e9;
                    default:
                        return 1.5e9;
                }
            }
        }

        protected DataRateE DataRateEnum
        {
            get { return m_DataRate; }
        }

        /// <summary>
        /// Goes through SataGeneration, so unknown rates show the Gen1 text.
        /// </summary>
        public string DataRateString
        {
            get
            {
                switch (SataGeneration)
                {
                    case GenerationE.Gen1:
                        return "1.5 GBit/s";
                    case GenerationE.Gen2:
                        return "3.0 GBit/s";
                    case GenerationE.Gen3:
                        return "6.0 GBit/s";
                    default:
                        return "1.5 GBit/s";
                }
            }
        }

        public string DataRateStringWithoutSpecialChar
        {
            get
            {
                switch (SataGeneration)
                {
                    case GenerationE.Gen1:
                        return "1_5G";
                    case GenerationE.Gen2:
                        return "3G";
                    case GenerationE.Gen3:
                        return "6G";
                    default:
                        return "1_5G";
                }
            }

        }

        public double MinDeEmphasisUncalibrated => Product.DeEmphasisManager.MinDeEmphasisUncalibrated;

        public double MaxDeEmphasisUncalibrated => Product.DeEmphasisManager.MaxDeEmphasisUncalibrated;

        protected double MaxDiffVoltageHardwareLimit => FrameGenerator.GetMaxDiffVoltageHardwareLimit(m_UseDiffVoltageCalTable);

        /// <summary>
        /// Example: a hardware limit of 1.2 V and a spec maximum of 0.8 V give 0.8 V, unless
        /// voltage limits are ignored, in which case the hardware limit alone applies.
        /// </summary>
        protected double MaxDiffVoltage => m_IgnoreVoltageLimits ? MaxDiffVoltageHardwareLimit : Math.Min(MaxDiffVoltageHardwareLimit, m_DiffVoltageSpec.MaxAbsolute.Value);
        protected double InitDiffVoltage => 0.4;

        public double DiffVoltage => FrameGenerator.DiffVoltage;

        public double SJLevel => FrameGenerator.SJLevel;

        public double SJFreq => FrameGenerator.SJFreq;

        public double RJLevel => FrameGenerator.RJLevel;

        /// <summary>
        /// A fixed ISI time converted to UI: 27 ps at 6 Gbit/s gives 0.162 UI, 40 ps at 3 Gbit/s
        /// gives 0.12 UI, and 40 ps at 1.5 Gbit/s gives 0.06 UI; zero for the Gen3 uHost case.
        /// </summary>
        public double IsiLevelUI => IsGen3UHost ? 0 : DataRateEnum == DataRateE.DataRate6G ? 27e-12 * DataRate : 40e-12 * DataRate;

        #endregion

        #region Reference Helper

        /// <summary>
        /// These casts throw InvalidCastException if the base references are not the SATA types;
        /// FrameGenerator goes through Station on each access.
        /// </summary>
        public SataProduct Product => (SataProduct) base.Product;
        protected TelbeRen.ValiFrame.Stations.SataStation Station => (TelbeRen.ValiFrame.Stations.SataStation)base.Station;
        protected TelbeRen.ValiFrame.Instruments.SataFrameGenerator FrameGenerator => Station.FrameGenerator;

        #endregion
    }
}
