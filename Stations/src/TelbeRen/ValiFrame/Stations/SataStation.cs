/*
 * Sets up and drives a SATA test station. The user's choices of data generator, error detector,
 * BIST activation mode, power switch type and variable ISI channel are kept as station properties,
 * and changing most of them rebuilds the instrument-in-use list. UpdateInstrumentInUseList first
 * replaces deprecated choices, then adds the chosen M8000-family generator, the DSO, an optional
 * power switch and an optional ISI channel. OnCreate runs against those instruments: it fetches
 * the feature manager, builds the connections and the frame generator, loads an external BER
 * reader if one is needed, and hands the generator to the frame generator. InitCalTables depends
 * on the frame generator that OnCreate creates.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.SerialBusProducts;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.SerialBus;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataGeneratorE = TelbeRen.ValiFrame.SerialBusProducts.SataProduct.DataGeneratorE;
using ErrorDetectorE = TelbeRen.ValiFrame.SerialBusProducts.SataProduct.ErrorDetectorE;

namespace TelbeRen.ValiFrame.Stations
{
    public class SataStation : SerialBusStation
    {
        
        /// <summary>
        /// Null until OnCreate assigns the shared feature manager. Both PowerSwitchAvailable and
        /// LoadCustomBerReader read it through Protection.
        /// </summary>
        private VFFeatureManager m_Protection;
        
        /// <summary>
        /// Defaults to DataGeneratorE.M8020A. This wrapper and the other property wrappers are
        /// registered with the base station's Properties in the constructor.
        /// </summary>
        private VFEnum<DataGeneratorE> m_DataGeneratorType = new VFEnum<DataGeneratorE>("Data Generator Type", DataGeneratorE.M8020A);
        
        private VFEnum<ErrorDetectorE> m_ErrorDetectorType = new VFEnum<ErrorDetectorE>("Error Detector Type", ErrorDetectorE.M8020A);
        
        private VFEnum<RxTestBistControlE> m_BistControl = new VFEnum<RxTestBistControlE>("BIST-L Activation Type", RxTestBistControlE.Automated);
        
        /// <summary>
        /// Created in OnCreate and null before that, so FrameGenerator and InitCalTables need
        /// OnCreate to have run.
        /// </summary>
        private SataFrameGenerator m_FrameGenerator;
        
        /// <summary>
        /// Set by UpdateInstrumentInUseList. OnCreate reads its channel count when it builds the
        /// connections.
        /// </summary>
        private VFAgDso m_Dso;
        
        /// <summary>
        /// Null whenever PowerSwitchType is "Manual".
        /// </summary>
        private IVFPowerSwitch m_PowerSwitch;
        
        private VFString m_PowerSwitchType = new VFString("Power Switch Type", "Manual");
        
        /// <summary>
        /// Holds the M8020A or M8040A instance that UpdateInstrumentInUseList picks. It is exposed
        /// as DataGenerator.
        /// </summary>
        private VFAgM8000 m_M8000;
        
        /// <summary>
        /// Assigned only when UseVariableIsiChannel is true during UpdateInstrumentInUseList.
        /// </summary>
        private VFArtekVariableIsi m_VariableIsiChannel;
        
        private VFBoolean m_UseVariableIsiChannel = new VFBoolean("Use variable ISI channel", false);
        
        /// <summary>
        /// Set only by a LoadCustomBerReader call that gets through every check.
        /// </summary>
        private IBerReader m_CustomBerReader;
        
        public DataGeneratorE DataGeneratorType
        {
            get
            {
                return m_DataGeneratorType.Value;
            }
            set
            {
                m_DataGeneratorType.Value = value;
                // The setter rebuilds the instrument list so the held instruments match the new
                // choice. The true/false result of the rebuild is not checked here.
                UpdateInstrumentInUseList();
            }
        }
        
        public ErrorDetectorE ErrorDetectorType
        {
            get
            {
                return m_ErrorDetectorType.Value;
            }
            set
            {
                m_ErrorDetectorType.Value = value;
                UpdateInstrumentInUseList();
            }
        }
        
        public RxTestBistControlE BistControl
        {
            get
            {
                return m_BistControl.Value;
            }
            set
            {
                m_BistControl.Value = value;
                UpdateInstrumentInUseList();
            }
        }
        
        public bool UseAutomatedBistTraining
        {
            get
            {
                return BistControl == RxTestBistControlE.Automated;
            }
        }

        /// <summary>
        /// True when the detector is the custom BER type or BIST is not automated. For example,
        /// detector M8020A with BIST NoAutomatedBist still needs the custom reader, and OnCreate
        /// then throws if the reader cannot be loaded.
        /// </summary>
        public bool UseCustomBerReader
        {
            get
            {
                return ErrorDetectorType == ErrorDetectorE.CustomBer || BistControl == RxTestBistControlE.NoAutomatedBist;
            }
        }

        public bool UseVariableIsiChannel
        {
            get
            {
                return m_UseVariableIsiChannel.Value;
            }
            set
            {
                m_UseVariableIsiChannel.Value = value;
                UpdateInstrumentInUseList();
            }
        }

        public SataStation() 
            :
                base("SATA Station")
        {
            // Registers each configurable value with the base station's property list.
            Properties.Add(m_DataGeneratorType);
            Properties.Add(m_ErrorDetectorType);
            Properties.Add(m_BistControl);
            Properties.Add(m_PowerSwitchType);
            Properties.Add(m_UseVariableIsiChannel);
            StationID = 4;
        }
        
        public SataFrameGenerator FrameGenerator
        {
            get
            {
                return m_FrameGenerator;
            }
        }
        
        public VFAgDso DSO
        {
            get
            {
                return m_Dso;
            }
        }
        
        public IVFPowerSwitch PowerSwitch
        {
            get
            {
                return m_PowerSwitch;
            }
        }
        
        /// <summary>
        /// Requires both a selected switch instrument and the SepPs feature. The null check comes
        /// first, so a "Manual" setup never reads Protection.
        /// </summary>
        public bool PowerSwitchAvailable
        {
            get
            {
                return PowerSwitch != null && Protection.FeatureAvailable(VFFeatureE.SepPs);
            }
        }
        
        public IVFInstrument DataGenerator
        {
            get
            {
                return m_M8000;
            }
        }
        
        public VFArtekVariableIsi VariableIsiChannel
        {
            get
            {
                return m_VariableIsiChannel;
            }
        }

        public IBerReader CustomBerReader
        {
            get
            {
                return m_CustomBerReader;
            }
        }

        public VFFeatureManager Protection
        {
            get
            {
                return m_Protection;
            }
        }
        
        public bool IsProductGroupK1()
        {
            // Compares the program-wide product group, not any per-station state.
            return ProductGroup == ProductGroupE.K1;
        }
        
        public static ProductGroupE ProductGroup
        {
            get
            {
                return ProgramInformation.ProductGroup;
            }
        }
        
        public string PowerSwitchType
        {
            get
            {
                return m_PowerSwitchType.Value;
            }
            set
            {
                // Unlike the other setters, assigning the current value again does not rebuild the
                // instrument list.
                if (m_PowerSwitchType.Value != value)
                {
                    m_PowerSwitchType.Value = value;
                    UpdateInstrumentInUseList();
                }
            }
        }
        
        public IEnumerable<string> PowerSwitchTypes
        {
            get
            {
                // UpdateInstrumentInUseList uses PowerSwitchType as one of these names unless its
                // value is "Manual".
                return InstrumentManager.GetNames<IVFPowerSwitch>();
            }
        }
        
        /// <summary>
        /// Picks the embedded test plan for the product group. For example, K1 gives
        /// "TelbeRen.ValiFrame.Stations.SataTestAutomationK1.json".
        /// </summary>
        protected override string GetProductConfigurationString(ProductGroupE productGroup)
        {
            string resultName = "TelbeRen.ValiFrame.Stations.SataTestAutomation";
            switch (productGroup)
            {
                case ProductGroupE.K0:
                    resultName = resultName + "K0";
                    break;
                case ProductGroupE.K1:
                    resultName = resultName + "K1";
                    break;
                default:
                    // Product groups other than K0 and K1 have no embedded plan, so they raise an
                    // exception.
                    throw new Exception("Unknown \'ProductGroupE\' value \'productGroup\' in \'SataStation.GetProductConfigurationString\'");
            }

            resultName = resultName + ".json";
            // The resource is looked up against the runtime type of this object.
            return VFUtilities.GetStringFromEmbeddedResource(GetType(), resultName);
        }

        public override bool OnCreate()
        {
            // Assigned before base.OnCreate, so Protection is set from here on even when the base
            // call returns false.
            m_Protection = VFFeatureManager.Instance;
            // The connections are built only after the base setup succeeds. That step reads
            // m_Dso.NumberOfChannels, so UpdateInstrumentInUseList must already have assigned the
            // DSO.
            if (!base.OnCreate())
            {
                return false;
            }

            //initialize connections
            new SataConnectionGenerator(VFDirectories.Images(ProgramInformation.Standard)).InitConnections(DataGeneratorType, ErrorDetectorType, BistControl, ref m_Connections, m_Dso.NumberOfChannels);
            // The frame generator must exist before SetFrameGeneratorInstruments, which configures
            // it at the end of this method.
            m_FrameGenerator = new SataFrameGenerator();
            // The load is attempted only when UseCustomBerReader is true. A failed load ends
            // creation with an exception rather than a false return, and the reason is in the log
            // entries LoadCustomBerReader wrote.
            if (UseCustomBerReader && !LoadCustomBerReader())
            {
                throw new Exception("Could not find Custom BER Reader dll. Please check the log for details.");
            }
            SetFrameGeneratorInstruments();
            return true;
        }
        /// <summary>
        /// Starts a GenericSystem from the empty default connection info, then sets the BERT
        /// configuration and the generator's address for the chosen model. It fixes one channel on
        /// analyzer channel 0, sets the calibration folder and passes the system to the frame
        /// generator.
        /// </summary>
        private void SetFrameGeneratorInstruments()
        {
            GenericSystem genericSystem = new GenericSystem(GenericSystemConfigE.None);
            GenericSystemConnectionInfo connectionInfo = GetDefaultConnectionInfo();
            genericSystem.Connected = true;
            switch (DataGeneratorType)
            {
                case DataGeneratorE.M8020A:
                    // DataGenerator returns m_M8000, which is already a VFAgM8000, so the cast
                    // only restores the static type.
                    genericSystem.M8000A = (VFAgM8000)DataGenerator;
                    connectionInfo.BertConfig = GenericSystemConfigE.M8020A;
                    connectionInfo.M8000System = DataGenerator.Address;
                    break;
                case DataGeneratorE.M8040A:
                    genericSystem.M8000A = (VFAgM8000)DataGenerator;
                    connectionInfo.BertConfig = GenericSystemConfigE.M8040A;
                    connectionInfo.M8000System = DataGenerator.Address;
                    break;
                default:
                    // The NotSupportedException covers every generator type except M8020A and
                    // M8040A.
                    throw new NotSupportedException();
            }
            // These are the same values as the defaults, written again here explicitly.
            connectionInfo.Channels = 1;
            connectionInfo.jBertAnalyzerChannel = 0;
            connectionInfo.CalibrationFolder = CalData.CalTablesSubDirectory;
            genericSystem.ConnectionInfo = connectionInfo;
            m_FrameGenerator.SetInstruments(genericSystem);
        }

        /// <summary>
        /// Every string is empty and every option is off, with the M8020A configuration on a single
        /// channel. Callers overwrite only what they need.
        /// </summary>
        private static GenericSystemConnectionInfo GetDefaultConnectionInfo()
        {
            return new GenericSystemConnectionInfo
            {
                BertConfig = GenericSystemConfigE.M8020A,
                M8000System = "",
                jBertAnalyzerChannel = 0,
                Channels = 1,
                useJBertDeEmphasisBox = false,
                useJBertAuxDeEmphasisBox = false,
                AnalyserRefSystem = "",
                ArbAvailable = false,
                ArbGenerator = "",
                CalibrationFolder = "",
                DataSameAsRef = false,
                DataSignalGenerator = "",
                DataSignalGeneratorAvailable = false,
                HsDataBertSystem = "",
                ParBertHost = "",
                RefSignalGenerator = "",
                RefSignalGeneratorAvailable = false
            };
        }

        /// <summary>
        /// Returns false with a critical log entry at the first step that fails: the DyncalProc
        /// feature is missing, SataCustomBerReader.dll is not next to the executing assembly, the
        /// component does not load, or an exception occurs while creating the instance. It returns
        /// true only after m_CustomBerReader is set.
        /// </summary>
        private bool LoadCustomBerReader()
        {
            if (!Protection.FeatureAvailable(VFFeatureE.DyncalProc))
            {
                Log.Critical("No License for custom dll integration available");
                return false;
            }

            string dllName = "SataCustomBerReader.dll";
            // The DLL is searched for only in the folder of the executing assembly.
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!File.Exists(Path.Combine(dllPath, dllName)))
            {
                Log.Critical("Did not find '" + dllName + "' in '" + dllPath + "'.");
                return false;
            }

            try
            {
                VFComponentLoader contextLoader = new VFComponentLoader();
                VFComponent vfComponent = null;
                // Load receives the bare file name, while the existence check above used the full
                // path.
                if (!contextLoader.Load(dllName, ref vfComponent))
                {
                    Log.Critical("Found '" + dllName + "' but could not load it as a ValiFrame component.");
                    return false;
                }

                var vfComponentClass = vfComponent.CreateInstance();
                // A component class that does not implement IBerReader makes this cast throw
                // InvalidCastException, which the catch below turns into false.
                m_CustomBerReader = (IBerReader)vfComponentClass;
                if (m_CustomBerReader == null)
                    throw new InvalidCastException("Could not cast the component returned from " + dllName + " to IBerReader.");
            }
            catch (Exception ex)
            {
                Log.Critical(ex);
                Log.Critical("Could not load custom BerReader.");
                return false;
            }
            Log.Progress("Custom BerReader loaded.");
            return true;
        }

        public override void Show()
        {
            // A connection named "No Connection" is treated the same as having no connection.
            if (m_ActiveConnection == null || (m_ActiveConnection.Name == "No Connection"))
            {
                Base.Services.UserInteraction.ShowMessage("No active connection!");
            }
            else
            {
                Base.Services.UserInteraction.ShowConnection(m_ActiveConnection, null, "Connection Setup for the last run test in SATA Station", null, null, false);
            }
        }
        
        /// <summary>
        /// Needs OnCreate to have created m_FrameGenerator. It builds the frame generator's table
        /// list for the current generator type and refreshes the folder names. It then loads each
        /// table whose file exists, choosing the folder by whether the table name contains
        /// "DeEmphasis".
        /// </summary>
        public void InitCalTables(string baseSubDir, string subDirWithDeEmphasis)
        {
            m_FrameGenerator.InitCalTables(DataGeneratorType, InstrumentManager, CalData.SkipCalTableParameterChecks);
            m_FrameGenerator.UpdateCalibrationDataFolderNames();
            foreach (VFCalTable vfCalTable in m_FrameGenerator.CalData.CalTables)
            {
                if (vfCalTable.Name.Contains("DeEmphasis"))
                {
                    CalData.LoadCalTableIfExists(vfCalTable, baseSubDir, true);
                }
                else
                {
                    CalData.LoadCalTableIfExists(vfCalTable, subDirWithDeEmphasis, true);
                }
            }
        }
        
        /// <summary>
        /// Defines each instrument the station can use, with a default resource string, a
        /// description and a timeout. Defining an instrument does not put it in use;
        /// UpdateInstrumentInUseList decides that.
        /// </summary>
        public override void SetupSupportedInstruments()
        {
            var vfAgN4903 = InstrumentManager.DefineInstrument<VFAgN4903>("TCPIP0::192.168.0.101::inst0::INSTR");
            vfAgN4903.Description = "N4903B J-BERT with integrated jitter sources for FER tests";
            vfAgN4903.TimeOut = TimeSpan.FromSeconds(120);

            var m8020A = InstrumentManager.DefineInstrument<M8020A>("TCPIP0::192.168.0.101::hislip0::INSTR");
            m8020A.Description = "M8020A J-BERT with integrated jitter sources for FER tests";
            m8020A.TimeOut = TimeSpan.FromMinutes(3);

            var m8040A = InstrumentManager.DefineInstrument<M8040A>("TCPIP0::192.168.0.102::hislip0::INSTR");
            m8040A.Description = "M8040 with integrated jitter sources for FER tests";
            m8040A.TimeOut = TimeSpan.FromMinutes(3);

            var vfAgN5411A = InstrumentManager.DefineInstrument<VFAgN5411A>("192.168.0.102");
            vfAgN5411A.Description = "SATA Tx application running on realtime-scope";
            vfAgN5411A.TimeOut = TimeSpan.FromSeconds(60);

            var vfAgDso = InstrumentManager.DefineInstrument<VFAgDso>("TCPIP0::192.168.0.102::inst0::INSTR");
            vfAgDso.Description = "Digital Storage Oscilloscope for data analysis";
            vfAgDso.TimeOut = TimeSpan.FromSeconds(60);

            // The three switch models use a resource string of host, user and password fields
            // separated by semicolons. Each also gets an explicit name.
            IVFInstrument vfNetIo230B = InstrumentManager.DefineInstrument<VFNetIo230B>("192.168.0.103;username;password");
            vfNetIo230B.Name = "NetIo230B";
            vfNetIo230B.Description = "Main power switch";
            vfNetIo230B.TimeOut = TimeSpan.FromSeconds(60);

            IVFInstrument vfALL4076 = InstrumentManager.DefineInstrument<VFAll4076>("192.168.0.103;username;password");
            vfALL4076.Name = "ALL4076";
            vfALL4076.Description = "Main power switch";
            vfALL4076.TimeOut = TimeSpan.FromSeconds(60);

            IVFInstrument vfSynaccessNP = InstrumentManager.DefineInstrument<VFSynaccessNP>("192.168.0.103;username;password");
            vfSynaccessNP.Name = "SynaccessNP";
            vfSynaccessNP.Description = "Main power switch";
            vfSynaccessNP.TimeOut = TimeSpan.FromSeconds(60);

            // Also defines power-switch instruments from files that match the pattern, all with
            // the same description.
            InstrumentManager.DefineInstruments<IVFPowerSwitch>("*PowerSwitch.dll", "Main power switch");

            // The ISI channel is given "autodetect" instead of an address.
            var vfArtekVariableIsi = InstrumentManager.DefineInstrument<VFArtekVariableIsi>("autodetect");
            vfArtekVariableIsi.Description = "Variable ISI channel";
        }
        
        /// <summary>
        /// Clears the in-use list first, so each call rebuilds it fully from the current choices.
        /// Any exception, including an unsupported generator type, becomes a warning and a false
        /// return, and the instruments added before the throw stay in the list.
        /// </summary>
        public override bool UpdateInstrumentInUseList()
        {
            try
            {
                InstrumentManager.ClearInstrumentInUseList();

                // check deprecated stuff
                UpdateConfigValues();

                // frame generator instruments
                switch (DataGeneratorType)
                {
                    case DataGeneratorE.M8020A:
                        // The chosen generator model becomes m_M8000, and the DSO below is added
                        // in every successful pass.
                        m_M8000 = InstrumentManager.AddInstrumentInUse<M8020A>();
                        break;
                    case DataGeneratorE.M8040A:
                        m_M8000 = InstrumentManager.AddInstrumentInUse<M8040A>();
                        break;
                    default:
                        // Any generator type other than M8020A or M8040A ends up here. The catch
                        // below turns it into a logged warning and a false return.
                        throw new ArgumentOutOfRangeException();
                }

                // other instruments
                m_Dso = InstrumentManager.AddInstrumentInUse<VFAgDso>();

                // "Manual" means no switch instrument is added, and none is kept from an earlier
                // setting. It must match the default value of m_PowerSwitchType.
                if (PowerSwitchType != "Manual")
                {
                    m_PowerSwitch = InstrumentManager.AddInstrumentInUse<IVFPowerSwitch>(PowerSwitchType);
                }
                else
                {
                    m_PowerSwitch = null;
                }

                if (UseVariableIsiChannel)
                {
                    m_VariableIsiChannel = InstrumentManager.AddInstrumentInUse<VFArtekVariableIsi>();
                }

            }
            catch (Exception exception)
            {
                Log.Warning("Could not update station configuration, " + exception.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a new configuration panel for this station on each call.
        /// </summary>
        public override void CreateConfigPanel()
        {
            m_ConfigurationPanel = new ConfigurationPanel(this);
        }

        /// <summary>
        /// Replaces outdated choices through the backing fields, not the public setters, so it does
        /// not re-enter UpdateInstrumentInUseList. The silent replacements run first and the logged
        /// ones after. For example, error detector TekBERT logs a warning and becomes N4803, and
        /// BIST BistU becomes Manual.
        /// </summary>
        private void UpdateConfigValues()
        {
            //deprecation workaround
            if (DataGeneratorType == DataGeneratorE.BR2A)
            {
                // This replacement is made without a log entry.
                m_DataGeneratorType.Value = DataGeneratorE.JDDMultiCh;
            }
            if (ErrorDetectorType == ErrorDetectorE.U80001A_H12 || ErrorDetectorType == ErrorDetectorE.U80001A_H34)
            {
                m_ErrorDetectorType.Value = ErrorDetectorE.N4803;
            }
            if (BistControl == RxTestBistControlE.BertScript)
            {
                m_BistControl.Value = RxTestBistControlE.Automated;
            }

            //deprecation list
            if (DataGeneratorType == DataGeneratorE.U4815_DataGenerator || DataGeneratorType == DataGeneratorE.U4815_MultiChannelDataGenerator)
            {
                LogDeprecated("data generator", DataGeneratorType.ToString(), "JBERT N4903B");
                m_DataGeneratorType.Value = DataGeneratorE.JDDMultiCh;
            }
            if (ErrorDetectorType == ErrorDetectorE.TekBERT || ErrorDetectorType == ErrorDetectorE.N4888A || ErrorDetectorType == ErrorDetectorE.C4946A || ErrorDetectorType == ErrorDetectorE.U4815_ErrorDetector)
            {
                LogDeprecated("error detector", ErrorDetectorType.ToString(), "JBERT N4903B");
                m_ErrorDetectorType.Value = ErrorDetectorE.N4803;
            }
            if (BistControl == RxTestBistControlE.Script)
            {
                LogDeprecated("BIST initialization method", BistControl.ToString(), RxTestBistControlE.Automated.ToString());
                m_BistControl.Value = RxTestBistControlE.Automated;
            }
            else if (BistControl == RxTestBistControlE.BistL || BistControl == RxTestBistControlE.BistU)
            {
                LogDeprecated("BIST initialization method", BistControl.ToString(), RxTestBistControlE.Manual.ToString());
                m_BistControl.Value = RxTestBistControlE.Manual;
            }
        }
        /// <summary>
        /// Writes a warning naming the kind of setting, the old value and the replacement. The
        /// message says the replacement holds only for the current run and asks the user to create
        /// a new configuration.
        /// </summary>
        private void LogDeprecated(string instrumentType, string oldValue, string newValue)
        {
            Log.Warning("The " + instrumentType + " '" + oldValue + "' is no longer supported, using '" + newValue + "' for the current run instead.\n Please close ValiFrame and use the Station Configurator to create a valid configuration!\n If you need to use one of the deprecated instruments go to http://telberen.example/download to download the legacy support version of ValiFrame SATA.\n");
        }
    }
}
