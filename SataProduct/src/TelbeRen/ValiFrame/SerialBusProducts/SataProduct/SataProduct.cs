/*
 * Defines the SATA product for the test framework. It holds the device and test settings as
 * framework value objects, registers them with the product and its procedure subsets, and builds
 * the tree of calibration and receiver procedures. That tree depends on the chosen generation,
 * interface, spec version and station instruments. OnCreate builds the instrument wrappers (BERT,
 * oscilloscope, error detector, power switch) from the station and hooks the setting-change
 * handlers. Configure then checks the license, applies the device settings to the frame generator
 * and rebuilds the procedure sets. OnCreate must run before Configure, because Configure uses the
 * feature manager, de-emphasis manager, BERT and error detector that OnCreate creates.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily;
using TelbeRen.ValiFrame.Stations;

using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using Services = TelbeRen.ValiFrame.Base.Services;

#endregion

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// Overrides the VFProduct creation, pre-init, init, cleanup and configure hooks. Each override
	/// calls the base hook first and returns false at once if the base fails, so the
	/// product-specific steps run only after the base steps succeed.
	/// </summary>
	public class SataProduct : VFProduct
	{
		#region Fields

		/// <summary>
		/// Created in OnCreate with this product as its owner, so it is null before then. Configure
		/// updates its limits for the maximum data rate of the chosen generation.
		/// </summary>
		DeEmphasisManager m_DeEmphasisManager;
		/// <summary>
		/// Chosen in OnCreate from the station's error detector type: M8020A and M8040A both get an
		/// ErrorDetectorM8000, and CustomBer gets an ErrorDetectorCustom. The public ErrorDetector
		/// setter can replace it later.
		/// </summary>
		IErrorDetector m_ErrorDetector;
		/// <summary>
		/// Copied from the station in OnCreate. It is used by PowerCycle, PowerOff and PowerOn only
		/// when power switch automation is on and its feature is licensed.
		/// </summary>
		IVFPowerSwitch m_PowerSwitch;
		/// <summary>
		/// Set to the feature manager singleton in OnCreate. Configure asks it for the SATA
		/// feature, and the power methods ask it for the power switch automation feature.
		/// </summary>
		VFFeatureManager m_Protection;

		// *** Test Settings ***

		VFString m_UutType = new VFString("SATA Type", "Device");

		/// <summary>
		/// Stores the GenerationE name as a string. The Generation property parses it on every
		/// read. CheckCompatibility resets it to its default when Gen1 is chosen without an M8020A
		/// generator.
		/// </summary>
		VFString m_Generation        = new VFString("SATA Generation",       GenerationE.Gen3.ToString());
		/// <summary>
		/// Stores the InterfaceE name as a string. The Interface property parses it with
		/// Enum.Parse, which throws for a name that is not a member.
		/// </summary>
		VFString m_Interface         = new VFString("SATA Interface",        InterfaceE.TxSATA_RxSAS.ToString());
		/// <summary>
		/// Kept as text. It is converted by Conversion.UtdRevisionStringToEnum for SpecVersion and
		/// also used verbatim in FullyQualifiedUutType and in the procedure set name.
		/// </summary>
		VFString m_SpecVersion       = new VFString("SATA Spec Version", "UTD 1.6");

		/// <summary>
		/// Not a user setting. AddRxProperties sets it back to NewLBP on every Configure.
		/// </summary>
		private FramedCompVersion m_FramedCompVersion = FramedCompVersion.NewLBP;

		/// <summary>
		/// Registered as a product property in OnCreate and exposed through IgnoreVoltageLimits.
		/// </summary>
		VFBoolean m_IgnoreVoltageLimits          = new VFBoolean("Ignore Voltage Limits", false);
		/// <summary>
		/// Changes are forwarded to the error detector through UpdateCdrSymbolRate, by the handler
		/// that OnCreate subscribes.
		/// </summary>
		VFBoolean m_DutSscEnabled      = new VFBoolean("DUT SSC Enabled",  false);

		/// <summary>
		/// Registered as a product property in OnCreate and exposed through
		/// ProtocolLayerLoopbackEnabled.
		/// </summary>
		VFBoolean m_ProtocolLayerLoopbackEnabled = new VFBoolean("Protocol Layer Loopback Enabled", false);

		/// <summary>
		/// Defaults to 1 s, with limits from 0 to 15 s. AddRxProperties makes it editable and shows
		/// it in the receiver subset.
		/// </summary>
		VFValue m_RecoveryTime            = new VFValue("Recovery Time", 1d, 0, 15, UnitType.Second);

		// * BIST Tests *
		VFBoolean m_UseFullAutoAlign      = new VFBoolean("Use full AutoAlign",      true);

		/// <summary>
		/// Configure clears this with a warning when the BERT does not support de-emphasis. The
		/// final value decides whether CalibrationDeEmphasis procedures are added and whether the
		/// calibration table path gets a de-emphasis subfolder.
		/// </summary>
		VFBoolean m_UseDeEmphasis         = new VFBoolean("Use De-Emphasis Box",     false);
		/// <summary>
		/// De-emphasis in dB, from -12 to 0, default 0. OnCreate makes it read-only and visible in
		/// reports. Its string form names the calibration table subfolder when de-emphasis is on.
		/// </summary>
		VFValue m_DeEmphasis = new VFValue("De-Emphasis", 0, -12, 0, UnitType.DeEmphasisInDb);

		/// <summary>
		/// Legacy limits the FramedCOMP align count to 2 or 4 in AddRxProperties. With automated
		/// BIST control, Custom adds the folder property and Legacy adds the legacy setting.
		/// </summary>
		VFEnum<BistActivationSequenceE> m_BistActivationSequence = new VFEnum<BistActivationSequenceE>("BIST Activation Sequence", BistActivationSequenceE.Automatic);
		/// <summary>
		/// Its value and default are set in OnCreate to a "BistActivationSequence" folder under the
		/// SATA settings directory.
		/// </summary>
		VFString m_CustomBistActivationSequenceFolder = new VFString("Custom BIST Activation Sequence Folder", "");
		/// <summary>
		/// Exposed as JBertBistActivationSetting and shown only when the Legacy activation sequence
		/// is chosen.
		/// </summary>
		VFString m_LegacyBistActivationSetting = new VFString("BIST Activation Setting", "");
		bool m_UseDefaultJBertActivationSetting = true; // Local flag to steer one-time replacing of old settings with new procedures.

		VFBoolean m_ForceRetraining = new VFBoolean("Force Retraining", false);
		/// <summary>
		/// Default OnlyOnRetry. Its meaning for each mode is given in the description that
		/// AddRxProperties attaches.
		/// </summary>
		VFEnum<PowerCycleModeE> m_RxPowerCycleMode = new VFEnum<PowerCycleModeE>("Power Cycle Mode", PowerCycleModeE.OnlyOnRetry);
		VFBoolean m_TxPowerCycle      = new VFBoolean("Power Cycle Before BIST Training",  true);
		/// <summary>
		/// Defaults to 1. AddRxProperties adds it to the receiver subset with an empty description.
		/// </summary>
		VFInteger m_LoopbackTrainingMaxRetries = new VFInteger("Loopback Training Max Retries",  1);

		/// <summary>
		/// Registered as a product property in OnCreate and exposed through UseSwitch.
		/// </summary>
		VFBoolean m_UseSwitch = new VFBoolean("Use Switch", false);

		/// <summary>
		/// Exposed as UseBistTrigger and registered as a product property in OnCreate.
		/// </summary>
		VFBoolean m_UseTrigger = new VFBoolean("Use trigger for BIST training", false);

		VFBoolean m_PauseBeforeAutoAlign = new VFBoolean("Pause Before Auto Align", false);

		/// <summary>
		/// The initializer default is overridden in OnCreate: it becomes true when the station
		/// reports a power switch and false with hidden related settings when it does not.
		/// </summary>
		VFBoolean m_UsePowerSwitchAutomation = new VFBoolean("Use Power Switch Automation", true);
		/// <summary>
		/// Its limits are set in OnCreate to 1 through the switch's channel count, and only when a
		/// power switch is available.
		/// </summary>
		VFInteger m_PowerSwitchChannelNumber = new VFInteger("Power Switch Channel Number", 1);
		/// <summary>
		/// Seconds between switching off and on, from 1 to 37500. The power methods multiply by
		/// 1000 and cast to int milliseconds, so the default 3.0 gives Thread.Sleep(3000), and
		/// 37500 s gives 37,500,000 ms, which still fits in an int.
		/// </summary>
		VFValue m_PowerCycleDelay     = new VFValue("Power Cycle Off-On Delay",        3.0, 1.0, 37500.0, UnitType.Second);
		/// <summary>
		/// Seconds to wait after power returns. The default 10.0 becomes a 10000 ms sleep at the
		/// end of PowerCycle and PowerOn.
		/// </summary>
		VFValue m_PowerCycleSettlingTime      = new VFValue("Power Cycle Settling Time",        10.0, 1.0, 37500.0, UnitType.Second);

		/// <summary>
		/// Default _2. AddRxProperties clamps it to _4 when the Legacy activation sequence is
		/// chosen.
		/// </summary>
		VFEnum<FramedCompNumAligns> m_FramedCompNumAligns = new VFEnum<FramedCompNumAligns>("Number of aligns in FramedCOMP pattern", FramedCompNumAligns._2);

		// ISI
		VFBoolean m_SataEmulateIsi = new VFBoolean("Sata ISI Channel Emulation", false);

		/// <summary>
		/// The three ISI channel arrays are indexed by (int)DataRateE, and the loops walk every
		/// DataRateE value. Each value must therefore cast to 0, 1 or 2. Custom slots left null are
		/// filled from the calibrated ones by DefineIsiChannels.
		/// </summary>
		M8000IsiChannel[] m_SataCustomChannels    = new M8000IsiChannel[3] { null, null, null };
		/// <summary>
		/// Starts as the same channel objects as the calibrated slots, assigned in
		/// LoadSataChannelsFromCal.
		/// </summary>
		M8000IsiChannel[] m_SataUserChannels      = new M8000IsiChannel[3] { null, null, null };
		/// <summary>
		/// Filled from the frame generator's calibration data only when the generator is an M8020A
		/// with ISI available. Otherwise every slot stays null.
		/// </summary>
		M8000IsiChannel[] m_SataCalibratedChannels = new M8000IsiChannel[3] { null, null, null };

		/// <summary>
		/// Exposed as UseSataCIC.
		/// </summary>
		VFBoolean m_UseSataCIC = new VFBoolean("Use SATA CIC", true);

		/// <summary>
		/// Exposed as PauseBetweenTest.
		/// </summary>
		VFBoolean m_PauseBetweenTest = new VFBoolean("Pause Between Test", false);

		VFBoolean m_PatternCheck = new VFBoolean("Pattern Check", true); // Check the pattern during SATA BIST tests.

		static double[,] M8048InsertionLosses = new double[8, 2] { { 0, -0.04 },
																  { 0, -4.4 },
																  { 0, -6 },
																  { -1.9, -6.7 },
																  { -2.3, -7.1 },
																  { -2.7, -8.1 },
																  { -3, -9 },
																  { -4.5, -13.8 }
                                                                };

		// Customer specific ISI channel.
		VFBoolean m_EmbedCustomChannel                        = new VFBoolean("Embed Custom Channel", false);
		/// <summary>
		/// Each of these three paths has a change handler that rewrites it through
		/// ToRootedTf4FilePath. Their visibility is switched by OnEmbedCustomChannelChanged.
		/// </summary>
		VFString m_CustomChannelTransferFunctionFile          = new VFString("Custom Channel Transfer Function File",          @"C:\Filters\SATA_CustomChannel.tf4");
		VFString m_CustomChannelPlusCicTransferFunctionFile   = new VFString("Custom Channel + CIC Transfer Function File",      @"C:\Filters\SATA_CustomChannel_and_CIC.tf4");
		VFString m_CicTransferFunctionFile                    = new VFString("CIC Transfer Function File",                     @"C:\Filters\SATA_CIC.tf4");

		// *** Internal Parameters ***
		DataRateE m_CurrentDataRate = DataRateE.DataRate3G;

		/// <summary>
		/// Set back to true by Init on the first run. It can be cleared through the public setter.
		/// </summary>
		bool m_ShowCalibrationTableWarning = true;
		/// <summary>
		/// Added to the product properties only when the station uses a custom BER reader. Init
		/// passes its value to the reader's Connect.
		/// </summary>
		VFString m_CustomBerReaderAddress = new VFString("Custom BER Reader Address", "");
		/// <summary>
		/// Editable only in expert mode. Configure otherwise hides it and resets it to its default.
		/// </summary>
		VFBoolean m_SkipInstrumentReset = new VFBoolean("Skip Instrument Reset", false, "When set to true ValiFrame will skip resetting instruments at the beginning of each run.");

		#endregion

		#region Constructors

		/// <summary>
		/// Does nothing. All setup that needs the station is done in OnCreate.
		/// </summary>
		public SataProduct()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Read from ProductInfo. It decides whether the extra receiver procedures are added and
		/// whether SkipInstrumentReset is visible.
		/// </summary>
		public bool ExpertMode
		{
			get
			{
				return ProductInfo.ExpertMode;
			}
		}

		/// <summary>
		/// Parsed from the stored string on every read through VFUtilities.ParseEnum.
		/// </summary>
		public UutTypeE UutType
		{
			get
			{
				return VFUtilities.ParseEnum<UutTypeE>(m_UutType.Value);
			}
		}

		public GenerationE Generation
		{
			get
			{
				return VFUtilities.ParseEnum<GenerationE>(m_Generation.Value);
			}
		}

		/// <summary>
		/// A plain cast, so each GenerationE member must have the same number as the DataRateE
		/// member for its rate.
		/// </summary>
		public DataRateE MaxDataRate
		{
			get
			{
				return (DataRateE)Generation;
			}
		}

		public InterfaceE Interface
		{
			get
			{
				// Enum.Parse throws an ArgumentException when the stored text is not an InterfaceE
				// name.
				return (InterfaceE) Enum.Parse(typeof(InterfaceE), m_Interface.Value);
			}
		}

		public UtdRevisionE SpecVersion
		{
			get
			{
				return Conversion.UtdRevisionStringToEnum(m_SpecVersion.Value);
			}
		}

		public string SpecVersionString
		{
			get
			{
				return m_SpecVersion.Value;
			}
		}

		/// <summary>
		/// With the initializer values this gives "UTD 1.6 TxSATA_RxSAS Device": the spec version
		/// text, the interface name and the UUT type, joined by single spaces.
		/// </summary>
		public string FullyQualifiedUutType
		{
			get
			{
				return SpecVersionString + " " +
					   Interface.ToString() + " " +
					   UutType.ToString();
			}
		}

		public FramedCompVersion FramedCompVersion
		{
			get { return m_FramedCompVersion; }
		}
		public FramedCompNumAligns FramedCompNumAligns
		{
			get { return m_FramedCompNumAligns.Value; }
		}

		/// <summary>
		/// Like most getters here, it returns the setting object itself rather than its value, so
		/// callers can read Value, change it or subscribe to ValueChanged.
		/// </summary>
		public VFBoolean DutSscEnabled
		{
			get
			{
				return m_DutSscEnabled;
			}
		}

		public VFBoolean UseSwitch
		{
			get
			{
				return m_UseSwitch;
			}
		}

		public VFBoolean IgnoreVoltageLimits
		{
			get
			{
				return m_IgnoreVoltageLimits;
			}
		}

		public VFBoolean ProtocolLayerLoopbackEnabled
		{
			get
			{
				return m_ProtocolLayerLoopbackEnabled;
			}
		}

		public VFValue RecoveryTime
		{
			get
			{
				return m_RecoveryTime;
			}
		}

		public VFBoolean UseFullAutoAlign
		{
			get
			{
				return m_UseFullAutoAlign;
			}
		}

		public VFBoolean UseBistTrigger
		{
			get
			{
				return m_UseTrigger;
			}
		}

		public VFBoolean UseDeEmphasis
		{
			get
			{
				return m_UseDeEmphasis;
			}
		}

		public VFValue DeEmphasis
		{
			get
			{
				return m_DeEmphasis;
			}
		}

		/// <summary>
		/// Null until OnCreate has run.
		/// </summary>
		public DeEmphasisManager DeEmphasisManager
		{
			get
			{
				return m_DeEmphasisManager;
			}
		}

		public VFBoolean UsePowerSwitchAutomation
		{
			get
			{
				return m_UsePowerSwitchAutomation;
			}
		}

		public VFInteger PowerSwitchChannelNumber
		{
			get
			{
				return m_PowerSwitchChannelNumber;
			}
		}
		public VFValue PowerCycleDelay
		{
			get
			{
				return m_PowerCycleDelay;
			}
		}
		public VFValue PowerCycleSettlingTime
		{
			get
			{
				return m_PowerCycleSettlingTime;
			}
		}

		public VFBoolean ForceRetraining
		{
			get
			{
				return m_ForceRetraining;
			}
		}

		public VFBoolean PauseBeforeAutoAlign
		{
			get
			{
				return m_PauseBeforeAutoAlign;
			}
		}

		public PowerCycleModeE RxPowerCycleMode
		{
			get
			{
				return m_RxPowerCycleMode.Value;
			}
		}

		/// <summary>
		/// Unlike the neighbouring properties, this returns the current boolean value, not the
		/// setting object.
		/// </summary>
		public bool TxPowerCycle
		{
			get
			{
				return m_TxPowerCycle.Value;
			}
		}

		public VFInteger LoopbackTrainingMaxRetries
		{
			get
			{
				return m_LoopbackTrainingMaxRetries;
			}
		}

		public VFEnum<BistActivationSequenceE> BistActivationSequence
		{
			get
			{
				return m_BistActivationSequence;
			}
		}

		public VFString CustomBistActivationSequenceFolder
		{
			get
			{
				return m_CustomBistActivationSequenceFolder;
			}
		}

		public VFString JBertBistActivationSetting
		{
			get
			{
				return m_LegacyBistActivationSetting;
			}
		}

		/// <summary>
		/// A plain flag with no setting object behind it, so it is not added to any property list
		/// by this class.
		/// </summary>
		public bool UseDefaultJBertActivationSetting
		{
			get
			{
				return m_UseDefaultJBertActivationSetting;
			}
			set
			{
				m_UseDefaultJBertActivationSetting = value;
			}
		}

		/// <summary>
		/// Returns the current value rather than the setting object.
		/// </summary>
		public bool UseSataCIC
		{
			get
			{
				return m_UseSataCIC.Value;
			}
		}

		public bool PauseBetweenTest
		{
			get
			{
				return m_PauseBetweenTest.Value;
			}
		}

		public bool PatternCheck
		{
			get
			{
				return m_PatternCheck.Value;
			}
		}

		public VFBoolean EmbedCustomChannel
		{
			get
			{
				return m_EmbedCustomChannel;
			}
		}

		public VFString CustomChannelTransferFunctionFile
		{
			get
			{
				return m_CustomChannelTransferFunctionFile;
			}
		}

		public VFString CustomChannelPlusCicTransferFunctionFile
		{
			get
			{
				return m_CustomChannelPlusCicTransferFunctionFile;
			}
		}

		public VFString CicTransferFunctionFile
		{
			get { return m_CicTransferFunctionFile; }
		}

		public bool SkipInstrumentReset
		{
			get { return m_SkipInstrumentReset.Value; }
		}

		/// <summary>
		/// Null until OnCreate assigns the singleton.
		/// </summary>
		public VFFeatureManager Protection
		{
			get
			{
				return m_Protection;
			}
		}

		/// <summary>
		/// Hides the base Station. The "as" cast yields null when the base station is not a
		/// SataStation.
		/// </summary>
		new public SataStation Station
		{
			get
			{
				return base.Station as SataStation;
			}
		}

		/// <summary>
		/// Starts at 3 Gbit/s. It is changed only through this setter.
		/// </summary>
		public DataRateE CurrentDataRateEnum
		{
			get
			{
				return m_CurrentDataRate;
			}
			set
			{
				m_CurrentDataRate = value;
			}
		}

		/// <summary>
		/// Converts the current enum rate to a number on every read with
		/// Conversion.DataRateEnumToDouble.
		/// </summary>
		public double CurrentDataRate
		{
			get
			{
				return Conversion.DataRateEnumToDouble(m_CurrentDataRate);
			}
		}

		public bool ShowCalibrationTableWarning
		{
			get
			{
				return m_ShowCalibrationTableWarning;
			}
			set
			{
				m_ShowCalibrationTableWarning = value;
			}
		}

		public IErrorDetector ErrorDetector
		{
			get
			{
				return m_ErrorDetector;
			}
			set
			{
				m_ErrorDetector = value;
			}
		}

		public VFBoolean SataEmulateIsi
		{
			get { return m_SataEmulateIsi; }
		}

		/// <summary>
		/// Returns the array itself, so writes through it change this product's slots.
		/// </summary>
		public M8000IsiChannel[] SataCalibratedChannels
		{
			get
			{
				return m_SataCalibratedChannels;
			}
		}

		public M8000IsiChannel[] SataUserChannels
		{
			get
			{
				return m_SataUserChannels;
			}
		}

		/// <summary>
		/// The setter replaces the whole array. The next DefineIsiChannels call fills any null
		/// slots of the new array from calibration, so the array must have at least three slots.
		/// </summary>
		public M8000IsiChannel[] SataCustomChannels
		{
			get
			{
				return m_SataCustomChannels;
			}
			set
			{
				m_SataCustomChannels = value;
			}
		}

		/// <summary>
		/// Built in OnCreate. It is told whether generator and error detector are the same M8000
		/// model.
		/// </summary>
		public SataBert Bert
		{
			get; private set;
		}

		public Oscilloscope Oscilloscope
		{
			get; private set;
		}

		/// <summary>
		/// Built in OnCreate from a delegate that reads the sequencer's abort flag each time it is
		/// asked.
		/// </summary>
		public ITimeService TimeService
		{
			get; private set;
		}
		#endregion

		#region Events

		/// <summary>
		/// Raised only through FireRjCalChanged.
		/// </summary>
		public event EventHandler RjCalChanged;

		#endregion

		#region Methods

		/// <summary>
		/// Raises RjCalChanged with empty event arguments. It does nothing when no handler is
		/// attached.
		/// </summary>
		internal void FireRjCalChanged()
		{
			if (RjCalChanged != null)
				RjCalChanged(this, new EventArgs());
		}

		/// <summary>
		/// The order matters: the feature manager, calibration tables, de-emphasis manager and
		/// properties are set up before the BERT, ISI channels, error detector and power switch.
		/// Handlers are subscribed last. It returns false only when the base fails, and it throws
		/// for an unsupported error detector type.
		/// </summary>
		public override bool OnCreate()
		{
			if (!base.OnCreate())
				return false;

			m_Protection = VFFeatureManager.Instance;

			// Called with the same subdirectory with and without the de-emphasis subfolder. While
			// de-emphasis is off both arguments are identical, because GetCalTableSubDirectory
			// adds the subfolder only when the flag is set.
			Station.InitCalTables(GetCalTableSubDirectoryWithStandard(false), GetCalTableSubDirectoryWithStandard(true));

			m_DeEmphasis.Description      = "The De-Emphasis for the non-transition bits";
			m_DeEmphasis.Category         = SataProcedure.CategoryDataGenerator;
			// Read-only here. AddRxProperties adds it to the receiver subset when de-emphasis is
			// used.
			m_DeEmphasis.AccessRights.SetValues(VFAccessRights.ReadOnlyVisibleInReport);

			// Built after the de-emphasis setting's rights are set and before Configure calls
			// UpdateLimits on it.
			m_DeEmphasisManager = new DeEmphasisManager(this);

			// Sets both value and default, so resetting the setting lands on this settings folder.
			m_CustomBistActivationSequenceFolder.SetValueAndDefault(Path.Combine(VFDirectories.Settings("Sata"), "BistActivationSequence"));

			ProductInfo.ProductProperties.Add(m_UutType.Name, m_UutType);

			ProductInfo.ProductProperties.Add(m_Generation.Name,     m_Generation);
			ProductInfo.ProductProperties.Add(m_Interface.Name,      m_Interface);
			ProductInfo.ProductProperties.Add(m_SpecVersion.Name,    m_SpecVersion);
			ProductInfo.ProductProperties.Add(m_DutSscEnabled.Name,             m_DutSscEnabled);
			ProductInfo.ProductProperties.Add(m_IgnoreVoltageLimits.Name, m_IgnoreVoltageLimits);
			ProductInfo.ProductProperties.Add(m_BistActivationSequence.Name, m_BistActivationSequence);
			ProductInfo.ProductProperties.Add(m_CustomBistActivationSequenceFolder.Name, m_CustomBistActivationSequenceFolder);
			ProductInfo.ProductProperties.Add(m_ProtocolLayerLoopbackEnabled.Name, m_ProtocolLayerLoopbackEnabled);
			ProductInfo.ProductProperties.Add(m_UseFullAutoAlign.Name, m_UseFullAutoAlign);
			ProductInfo.ProductProperties.Add(m_UseDeEmphasis.Name, m_UseDeEmphasis);
			ProductInfo.ProductProperties.Add(m_DeEmphasis.Name, m_DeEmphasis);

			ProductInfo.ProductProperties.Add(m_UseSwitch.Name, m_UseSwitch);
			ProductInfo.ProductProperties.Add(m_UseTrigger.Name, m_UseTrigger);

			// The address setting is offered only when the station reports a custom BER reader,
			// which is the same condition Init checks before connecting.
			if (Station.UseCustomBerReader)
			{
				Properties.Add(m_CustomBerReaderAddress);
			}

			Properties.Add(m_SkipInstrumentReset);

			// The lambda reads Sequencer.AbortInProgress at each call, so waits done through
			// TimeService see an abort started later.
			TimeService = RealTimeService.GetAbortable(() => VFSequenceTarget.Sequencer.AbortInProgress);

			// The last argument groups as (M8020A and M8020A) or (M8040A and M8040A), because &&
			// binds tighter than ||. It is true only when generator and error detector are both
			// M8020A or both M8040A.
			Bert = new SataBert(Station.FrameGenerator, TimeService, this, Station.DataGeneratorType == DataGeneratorE.M8020A && Station.ErrorDetectorType == ErrorDetectorE.M8020A || Station.DataGeneratorType == DataGeneratorE.M8040A && Station.ErrorDetectorType == ErrorDetectorE.M8040A);

			Oscilloscope = new Oscilloscope(Station.DSO);

			// The casts run only after the M8020A check succeeds, because && short-circuits. On
			// other generators the ISI channels are not loaded and the calibrated slots stay null.
			if (Station.DataGeneratorType == DataGeneratorE.M8020A
				&& ((IM8000IsiOutChannel)((VFAgM8000)Station.DataGenerator).GetDataOutChannel(0)).IsIsiAvailable())
			{
				LoadSataChannelsFromCal();
			}

			// The M8020A and M8040A cases build the same detector type. Any other error detector
			// type throws ArgumentOutOfRangeException, so OnCreate does not complete.
			switch (Station.ErrorDetectorType)
			{
				case ErrorDetectorE.M8020A:
					m_ErrorDetector = new ErrorDetectorM8000(Station.FrameGenerator, (VFAgM8000) Station.DataGenerator, m_UseFullAutoAlign);
					break;
				case ErrorDetectorE.M8040A:
					m_ErrorDetector = new ErrorDetectorM8000(Station.FrameGenerator, (VFAgM8000) Station.DataGenerator, m_UseFullAutoAlign);
					break;
				case ErrorDetectorE.CustomBer:
					m_ErrorDetector = new ErrorDetectorCustom(Station.CustomBerReader);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			m_PowerSwitch = Station.PowerSwitch;
			// With a switch, automation defaults to on and its settings become editable. Without
			// one, automation defaults to off and all four settings are hidden.
			if (Station.PowerSwitchAvailable)
			{
				m_UsePowerSwitchAutomation.SetValueAndDefault(true);
				m_UsePowerSwitchAutomation.AccessRights.SetValues(VFAccessRights.Editable);
				m_PowerSwitchChannelNumber.AccessRights.SetValues(VFAccessRights.Editable);
				m_PowerCycleDelay.AccessRights.SetValues(VFAccessRights.Editable);
				m_PowerCycleSettlingTime.AccessRights.SetValues(VFAccessRights.Editable);

				m_PowerSwitchChannelNumber.MinLimit = 1;
				// For a switch with, say, 8 channels, the channel setting is limited to 1 through
				// 8.
				m_PowerSwitchChannelNumber.MaxLimit = Station.PowerSwitch.GetNumberOfChannels();
			}
			else
			{
				m_UsePowerSwitchAutomation.SetValueAndDefault(false);
				m_UsePowerSwitchAutomation.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_PowerSwitchChannelNumber.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_PowerCycleDelay.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_PowerCycleSettlingTime.AccessRights.SetValues(VFAccessRights.NotVisible);
			}
			// From here on, OnUsePowerSwitchAutomationChanged keeps the three dependent settings
			// visible or hidden to match the flag.
			m_UsePowerSwitchAutomation.ValueChanged += OnUsePowerSwitchAutomationChanged;

			m_EmbedCustomChannel.ValueChanged += OnEmbedCustomChannelChanged;
			// Called once directly so the transfer-function file settings get visibility matching
			// the current flag. The handler ignores both arguments, so null is accepted.
			OnEmbedCustomChannelChanged(this, null);

			// Each handler rewrites its path into a rooted .tf4 path whenever the value changes.
			m_CustomChannelTransferFunctionFile.ValueChanged += OnCustomChannelTransferFunctionFileChanged;
			m_CustomChannelPlusCicTransferFunctionFile.ValueChanged += OnCustomChannelPlusCicTransferFunctionFileChanged;
			m_CicTransferFunctionFile.ValueChanged += OnCicTransferFunctionFileChanged;

            // Forwards every SSC change to the error detector that the switch above assigned. The
            // handler uses ErrorDetector, so a replaced detector gets later updates.
            DutSscEnabled.ValueChanged += OnDutSscEnabledValueChanged;

            // Fills the null custom channel slots from the calibrated channels loaded above.
            DefineIsiChannels();

			return true;
		}

        /// <summary>
        /// Passes the new SSC state to the current error detector's UpdateCdrSymbolRate.
        /// </summary>
        private void OnDutSscEnabledValueChanged(object sender, EventArgs e)
        {
            ErrorDetector.UpdateCdrSymbolRate(DutSscEnabled.Value);

        }
        #region State Control

        /// <summary>
        /// Builds the specification list before a run. Configure builds it again after the
        /// interface may have changed.
        /// </summary>
        public override bool PreInit()
		{
			if (!base.PreInit())
				return false;

			DefineSpecs();

			return true;
		}

		/// <summary>
		/// Only the first run resets the two warning flags, resets the BERT's init state and
		/// configures the oscilloscope. Later runs skip these. With a custom BER reader, a missing
		/// reader makes Init fail with a critical log; otherwise the stored address is passed to
		/// Connect.
		/// </summary>
		protected override bool Init()
		{
			if (!base.Init())
				return false;

			if (IsFirstRun)
			{
				ShowCalibrationTableWarning = true;
				DeEmphasisManager.ShowWarningBeforeProcedureStart = true;

				Bert.ResetInitState();
				Oscilloscope.Configure();
			}

			if (Station.UseCustomBerReader)
			{
				if (Station.CustomBerReader == null)
				{
					Log.Critical("Custom BerReader not available.");
					return false;
				}

				Log.Info("Passing address string to custom BerReader.");
				Station.CustomBerReader.Connect(m_CustomBerReaderAddress.Value);
				Log.Info("Passed address string to custom BerReader.");
			}

			return true;
		}

		/// <summary>
		/// Disconnects the custom BER reader only when the station uses one and it exists, so a
		/// reader that was never found is not touched.
		/// </summary>
		protected override bool CleanUp(bool sequenceComplete)
		{
			if (!base.CleanUp(sequenceComplete))
				return false;

			if (Station.UseCustomBerReader && Station.CustomBerReader != null)
				Station.CustomBerReader.Disconnect();

			return true;
		}

		/// <summary>
		/// The license check comes first and returns false without changing anything.
		/// CheckCompatibility can throw before any procedure is built. The procedure tree is
		/// cleared and rebuilt on every call, so its contents always reflect the current
		/// generation, interface, spec version, instruments and expert mode.
		/// </summary>
		public override bool Configure()
		{
			if (!m_Protection.FeatureAvailable(VFFeatureE.SerialBus_SATA))
			{
				Log.Critical("No license for SATA available");
				return false;
			}

			CheckCompatibility();
			// Limits are updated from the maximum data rate of the chosen generation.
			m_DeEmphasisManager.UpdateLimits(Conversion.DataRateEnumToString(MaxDataRate));

			if (ShowConfigDialog)
				ConfigDialog = new ConfigureDialog(this);
			else
				ConfigDialog = null;

			// The active connection is set to "No Connection" before the base Configure runs.
			Station.SetActiveConnection("No Connection");
			if (!base.Configure())
				return false;

			// Runs after base.Configure, so the BERT reports its de-emphasis support here, and the
			// flag is cleared before the calibration tables and procedures depend on it.
			if (UseDeEmphasis.Value && !Bert.SupportsDeEmphasis)
			{
				Log.Warning("De-emphasis is not available with the current hardware setup.");
				UseDeEmphasis.Value = false;
			}

			// Initialised again here because the de-emphasis flag may have just been cleared,
			// which changes the second subdirectory.
			Station.InitCalTables(GetCalTableSubDirectoryWithStandard(false), GetCalTableSubDirectoryWithStandard(true));

			if (!Bert.Configure())
				return false;

			// Called before the UTD revision and interface are set on the frame generator below.
			Station.FrameGenerator.ReconfigureDut(UutType, MaxDataRate, DataRateE.DataRate3G);

			// Reading SpecVersion and setting the revision both happen inside the try, so a
			// failure in either falls back to UTD 1.6 with a warning instead of stopping
			// Configure.
			try
			{
				Station.FrameGenerator.UtdRevision = SpecVersion;

				// UTD 1.5 is still applied to the frame generator. Only a warning is logged.
				if (SpecVersion == UtdRevisionE.UTD_1_5)
				{
					Log.Warning("UTD version 1.5 no longer supported, please recheck the parameters in Configure DUT");
				}
			}
			catch (Exception)
			{
				Log.Warning("Loaded a configuration for an unsupported UTD version, please recheck the parameters in Configure DUT");

				Station.FrameGenerator.UtdRevision = UtdRevisionE.UTD_1_6;
			}

			Station.FrameGenerator.Interface = Interface;

			// Outside expert mode the setting is hidden and set back to its default, so a value
			// saved in expert mode does not carry over.
			if (ExpertMode)
			{
				m_SkipInstrumentReset.AccessRights.SetValues(VFAccessRights.Editable);
			}
			else
			{
				m_SkipInstrumentReset.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_SkipInstrumentReset.SetToDefault();
			}

			ClearProcedureSets();

			// The set name joins the maximum rate text, spec version text, interface and UUT type
			// with spaces. The calibration and receiver subsets below hang under it.
			VFProcedureSubset procedureSet = AddProcedureSet(Conversion.DataRateEnumToString(MaxDataRate) + " " + SpecVersionString + " " + Interface.ToString() + " " + UutType.ToString());

			DefineSpecs();

			// The tests may run at a lower generation than the one chosen, when the error detector
			// cannot handle 6 Gbit/s.
			GenerationE maxGenerationForTests = Generation;

			// Only Gen3 is capped, and only to Gen2. The later comparisons with >= depend on
			// GenerationE being ordered Gen1 < Gen2 < Gen3.
			if (Generation == GenerationE.Gen3 && !ErrorDetector.SupportsDataRate(DataRateE.DataRate6G))
			{
				Log.Warning("6 Gbit/s receiver tests are not possible with the currently selected error detector.");
				maxGenerationForTests = GenerationE.Gen2;
			}

			VFProcedureSubset calProcSubset = procedureSet.AddProcedureSubset("Calibration");

			AddCalProperties(calProcSubset);

			// For RxSAS only the Gen3 subsets can be added. For example, RxSAS at Gen3 with a
			// 6G-capable detector gives just the 6.0 GBit/s calibration and receiver subsets, and
			// capped at Gen2 it gives neither.
			if (Interface != InterfaceE.RxSAS)
			{
				// Gen1 subsets are never added on an M8040A generator.
				if (Station.DataGeneratorType != DataGeneratorE.M8040A)
				{
					if (!AddCalGen1Procedures(calProcSubset))
						return false;
				}

				if (maxGenerationForTests >= GenerationE.Gen2 && !AddCalGen2Procedures(calProcSubset))
					return false;
			}

			if (maxGenerationForTests >= GenerationE.Gen3 && !AddCalGen3Procedures(calProcSubset))
				return false;

			VFProcedureSubset rxProcSubset = procedureSet.AddProcedureSubset("Receiver");
			AddRxProperties(rxProcSubset);

			// Uses the same rules as for calibration, so every rate subset under "Receiver" has a
			// matching one under "Calibration".
			if (Interface != InterfaceE.RxSAS)
			{
				if (Station.DataGeneratorType != DataGeneratorE.M8040A)
				{
					if (!AddRxGen1(rxProcSubset))
						return false;
				}

				if (maxGenerationForTests >= GenerationE.Gen2 && !AddRxGen2(rxProcSubset))
					return false;
			}

			if (maxGenerationForTests >= GenerationE.Gen3 && !AddRxGen3(rxProcSubset))
				return false;

			// Called again so that any custom slot still null, for example after the
			// SataCustomChannels setter replaced the array, is filled from calibration.
			DefineIsiChannels();

			return true;
		}

		#endregion

		/// <summary>
		/// Gen1 is allowed only with an M8020A generator. Otherwise the user is told, the
		/// generation and spec version go back to their defaults, and a plain Exception is thrown
		/// out of Configure.
		/// </summary>
		void CheckCompatibility()
		{
			if (Generation == GenerationE.Gen1 && Station.DataGeneratorType != DataGeneratorE.M8020A)
			{
				Log.Warning("Gen1 is only supported by M8020A.");
				Services.UserInteraction.ShowMessage("Dear User,\n" +
													 "you are trying to load a Version of SATA which is not supported by our solution anymore." + "\n" +
													 "Check the log for more details or please feel free to contact us for help.", "Warning");
				m_Generation.Value   = m_Generation.Default;
				m_SpecVersion.Value = m_SpecVersion.Default;
				throw new Exception();
			}
		}

		/// <summary>
		/// Prefixes the station-dependent subdirectory with ProgramInformation.Standard through
		/// Path.Combine.
		/// </summary>
		public string GetCalTableSubDirectoryWithStandard(bool useDeEmphasisSubDirectory)
		{
			var subdir = GetCalTableSubDirectory(useDeEmphasisSubDirectory);

			return Path.Combine(ProgramInformation.Standard, subdir);
		}

		/// <summary>
		/// Starts from the data generator type name, for example "M8020A". When asked for the
		/// de-emphasis variant and de-emphasis is on, it adds the de-emphasis setting's string form
		/// as a subfolder; otherwise it returns the type name alone.
		/// </summary>
		public string GetCalTableSubDirectory(bool useDeEmphasisSubDirectory)
		{
			var subdir = Station.DataGeneratorType.ToString();

			if (useDeEmphasisSubDirectory && UseDeEmphasis.Value)
			{
				subdir = Path.Combine(subdir, DeEmphasis.ToString());
			}

			return subdir;
		}

		/// <summary>
		/// Adds the 1.5 GBit/s calibration subset in this order: random jitter, sinusoidal jitter,
		/// optional de-emphasis, differential voltage, optional variable ISI and static ISI. The
		/// first AddProcedure that returns false stops it with false; the procedures added before
		/// that one stay in the subset.
		/// </summary>
		bool AddCalGen1Procedures(VFProcedureSubset calibrationSubset)
		{
			VFProcedureSubset calGen1Subset = new VFProcedureSubset("1.5 GBit/s");
			calibrationSubset.AddProcedureSubset(calGen1Subset);

			if (!calGen1Subset.AddProcedure(new CalibrationRandomJitter(3010002, DataRateE.DataRate1_5G)))
				return false;

			if (!calGen1Subset.AddProcedure(new CalibrationSinusoidalJitter(3010003, DataRateE.DataRate1_5G)))
				return false;

			// Added only when de-emphasis is still on after Configure's hardware check.
			if (UseDeEmphasis.Value && !calGen1Subset.AddProcedure(new CalibrationDeEmphasis(3010019, DataRateE.DataRate1_5G, this.Interface, this.UutType)))
					return false;

			if (!calGen1Subset.AddProcedure(new CalibrationDifferentialVoltage(3010004, DataRateE.DataRate1_5G, this.UutType)))
				return false;
			// The variable ISI calibration is added only on stations that use a variable ISI
			// channel.
			if (Station.UseVariableIsiChannel && !calGen1Subset.AddProcedure(new CalibrationVariableInterSymbolInterference(3010022, DataRateE.DataRate1_5G)))
				return false;
			if (!calGen1Subset.AddProcedure(new CalibrationStaticInterSymbolInterference(3010005, DataRateE.DataRate1_5G)))
				return false;

			// AddInsertionLossProperties calls ToString on the channel, so the custom slot for
			// this rate must be non-null when ISI emulation is on.
			if (m_SataEmulateIsi.Value)
				AddInsertionLossProperties(calGen1Subset, m_SataCustomChannels[(int)DataRateE.DataRate1_5G]);

			return true;
		}

		/// <summary>
		/// Uses the same sequence and rules as AddCalGen1Procedures for 3 GBit/s, with its own
		/// procedure numbers.
		/// </summary>
		bool AddCalGen2Procedures(VFProcedureSubset calSubset)
		{
			VFProcedureSubset calGen2Subset = new VFProcedureSubset("3.0 GBit/s");
			calSubset.AddProcedureSubset(calGen2Subset);

			if (!calGen2Subset.AddProcedure(new CalibrationRandomJitter(3010006, DataRateE.DataRate3G)))
				return false;

			if (!calGen2Subset.AddProcedure(new CalibrationSinusoidalJitter(3010007, DataRateE.DataRate3G)))
				return false;

			if (UseDeEmphasis.Value && !calGen2Subset.AddProcedure(new CalibrationDeEmphasis(3010020, DataRateE.DataRate3G, this.Interface, this.UutType)))
					return false;

			if (!calGen2Subset.AddProcedure(new CalibrationDifferentialVoltage(3010008, DataRateE.DataRate3G, this.UutType)))
				return false;
			if (Station.UseVariableIsiChannel && !calGen2Subset.AddProcedure(new CalibrationVariableInterSymbolInterference(3010023, DataRateE.DataRate3G)))
				return false;
			if (!calGen2Subset.AddProcedure(new CalibrationStaticInterSymbolInterference(3010009, DataRateE.DataRate3G)))
				return false;

			if (m_SataEmulateIsi.Value)
				AddInsertionLossProperties(calGen2Subset, m_SataCustomChannels[(int)DataRateE.DataRate3G]);

			return true;
		}

		/// <summary>
		/// Uses the same sequence and rules as AddCalGen1Procedures for 6 GBit/s, with its own
		/// procedure numbers.
		/// </summary>
		bool AddCalGen3Procedures(VFProcedureSubset calSubset)
		{
			VFProcedureSubset calGen3Subset = new VFProcedureSubset("6.0 GBit/s");
			calSubset.AddProcedureSubset(calGen3Subset);

			if (!calGen3Subset.AddProcedure(new CalibrationRandomJitter(3010010, DataRateE.DataRate6G)))
				return false;

			if (!calGen3Subset.AddProcedure(new CalibrationSinusoidalJitter(3010011, DataRateE.DataRate6G)))
				return false;

			if (UseDeEmphasis.Value && !calGen3Subset.AddProcedure(new CalibrationDeEmphasis(3010021, DataRateE.DataRate6G, this.Interface, this.UutType)))
					return false;

			if (!calGen3Subset.AddProcedure(new CalibrationDifferentialVoltage(3010012, DataRateE.DataRate6G, this.UutType)))
				return false;
			if (Station.UseVariableIsiChannel && !calGen3Subset.AddProcedure(new CalibrationVariableInterSymbolInterference(3010024, DataRateE.DataRate6G)))
				return false;
			if (!calGen3Subset.AddProcedure(new CalibrationStaticInterSymbolInterference(3010013, DataRateE.DataRate6G)))
				return false;

			if (m_SataEmulateIsi.Value)
				AddInsertionLossProperties(calGen3Subset, m_SataCustomChannels[(int)DataRateE.DataRate6G]);

			return true;
		}

		/// <summary>
		/// The subset's rate-dependent error detector properties are added before its procedures.
		/// The logo test and data rate test are always added, and six more tests only in expert
		/// mode. The first failed AddProcedure returns false.
		/// </summary>
		bool AddRxGen1(VFProcedureSubset rxSubset)
		{
			VFProcedureSubset rxGen1Subset = new VFProcedureSubset("1.5 GBit/s");
			rxSubset.AddProcedureSubset(rxGen1Subset);
			AddRxDataRateDependentProperties(rxGen1Subset, DataRateE.DataRate1_5G);

			if (!rxGen1Subset.AddProcedure(new ReceiverLogoTest(3000001, DataRateE.DataRate1_5G)))
				return false;

			if (!rxGen1Subset.AddProcedure(new ReceiverDataRateTest(3000005, DataRateE.DataRate1_5G)))
				return false;

			if (ExpertMode)
			{
				if (!rxGen1Subset.AddProcedure(new ReceiverDataRateSscTest(3000006, DataRateE.DataRate1_5G)))
					return false;

				if (!rxGen1Subset.AddProcedure(new ReceiverConstantParameterStressTest(3000020, DataRateE.DataRate1_5G)))
					return false;

				if (!rxGen1Subset.AddProcedure(new ReceiverJitterTolerance(3000021, DataRateE.DataRate1_5G)))
					return false;

				if (!rxGen1Subset.AddProcedure(new ReceiverDifferentialVoltage(3000022, DataRateE.DataRate1_5G)))
					return false;

				if (!rxGen1Subset.AddProcedure(new ReceiverDataRateDeviationTolerance(3000023, DataRateE.DataRate1_5G)))
					return false;

				if (!rxGen1Subset.AddProcedure(new ReceiverSscTolerance(3000024, DataRateE.DataRate1_5G)))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Here the data rate test and the SSC data rate test are added only on an M8040A
		/// generator. In expert mode the other four tests are added on any generator.
		/// </summary>
		bool AddRxGen2(VFProcedureSubset rxSubset)
		{
			VFProcedureSubset rxGen2Subset = new VFProcedureSubset("3.0 GBit/s");
			rxSubset.AddProcedureSubset(rxGen2Subset);
			AddRxDataRateDependentProperties(rxGen2Subset, DataRateE.DataRate3G);

			if (!rxGen2Subset.AddProcedure(new ReceiverLogoTest(3000002, DataRateE.DataRate3G)))
				return false;

			if (Station.DataGeneratorType == DataGeneratorE.M8040A && !rxGen2Subset.AddProcedure(new ReceiverDataRateTest(3000007, DataRateE.DataRate3G)))
				return false;

			if (ExpertMode)
			{
				if (Station.DataGeneratorType == DataGeneratorE.M8040A && !rxGen2Subset.AddProcedure(new ReceiverDataRateSscTest(3000008, DataRateE.DataRate3G)))
					return false;

				if (!rxGen2Subset.AddProcedure(new ReceiverConstantParameterStressTest(3000030, DataRateE.DataRate3G)))
					return false;

				if (!rxGen2Subset.AddProcedure(new ReceiverJitterTolerance(3000031, DataRateE.DataRate3G)))
					return false;

				if (!rxGen2Subset.AddProcedure(new ReceiverDifferentialVoltage(3000032, DataRateE.DataRate3G)))
					return false;

				if (!rxGen2Subset.AddProcedure(new ReceiverDataRateDeviationTolerance(3000033, DataRateE.DataRate3G)))
					return false;

				if (!rxGen2Subset.AddProcedure(new ReceiverSscTolerance(3000034, DataRateE.DataRate3G)))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Only the logo test is added outside expert mode. Expert mode adds five more; there is no
		/// data rate or SSC data rate test at 6 GBit/s.
		/// </summary>
		bool AddRxGen3(VFProcedureSubset rxSubset)
		{
			VFProcedureSubset rxGen3Subset = new VFProcedureSubset("6.0 GBit/s");
			rxSubset.AddProcedureSubset(rxGen3Subset);
			
			AddRxDataRateDependentProperties(rxGen3Subset, DataRateE.DataRate6G);

			if (!rxGen3Subset.AddProcedure(new ReceiverLogoTest(3000003, DataRateE.DataRate6G)))
				return false;

			if (ExpertMode)
			{
				if (!rxGen3Subset.AddProcedure(new ReceiverConstantParameterStressTest(3000040, DataRateE.DataRate6G)))
					return false;

				if (!rxGen3Subset.AddProcedure(new ReceiverJitterTolerance(3000041, DataRateE.DataRate6G)))
					return false;

				if (!rxGen3Subset.AddProcedure(new ReceiverDifferentialVoltage(3000042, DataRateE.DataRate6G)))
					return false;

				if (!rxGen3Subset.AddProcedure(new ReceiverDataRateDeviationTolerance(3000043, DataRateE.DataRate6G)))
					return false;
				
				if (!rxGen3Subset.AddProcedure(new ReceiverSscTolerance(3000044, DataRateE.DataRate6G)))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Clears and refills m_Specs, so calling it again never duplicates entries. Each spec is
		/// given a name, a lower limit, an upper limit and two zero values. Only the Gen1/Gen2
		/// voltage specs depend on the interface; every other spec is always added.
		/// </summary>
		void DefineSpecs()
		{
			m_Specs.Clear();
			VFSpecification specificationElement;
			
			// RxSATA gets a 240 mV minimum at both Gen1 and Gen2. Any interface other than the two
			// named here, such as RxSAS, gets no Gen1/Gen2 voltage specs at all.
			if (Interface == InterfaceE.RxSATA)
			{
				specificationElement = new VFSpecification("Rx Differential Voltage Gen1",			new VFValue(0.240, UnitType.Voltage), new VFValue(0.600, UnitType.Voltage), new VFValue(0), new VFValue(0));
				specificationElement.Description = "The device under test shall properly receive data with differential input voltage >= 240mV";
				m_Specs.Add(specificationElement);
				specificationElement = new VFSpecification("Rx Differential Voltage Gen2", new VFValue(0.240, UnitType.Voltage), new VFValue(0.750, UnitType.Voltage), new VFValue(0), new VFValue(0));
				specificationElement.Description = "The device under test shall properly receive data with differential input voltage >= 240mV";
				m_Specs.Add(specificationElement);
			}
			else if (Interface == InterfaceE.TxSATA_RxSAS)
			{
				// TxSATA_RxSAS gets higher minimums: 325 mV at Gen1 and 275 mV at Gen2.
				specificationElement = new VFSpecification("Rx Differential Voltage Gen1",			new VFValue(0.325, UnitType.Voltage), new VFValue(0.600, UnitType.Voltage), new VFValue(0), new VFValue(0));
				specificationElement.Description = "The device under test shall properly receive data with differential input voltage >= 325mV";
				m_Specs.Add(specificationElement);
				specificationElement = new VFSpecification("Rx Differential Voltage Gen2", new VFValue(0.275, UnitType.Voltage), new VFValue(0.750, UnitType.Voltage), new VFValue(0), new VFValue(0));
				specificationElement.Description = "The device under test shall properly receive data with differential input voltage >= 275mV";
				m_Specs.Add(specificationElement);
			}

			// The Gen3 voltage specs are split by host and device rather than by interface.
			specificationElement = new VFSpecification("Rx Differential Voltage Gen3 Host",	new VFValue(0.240, UnitType.Voltage), new VFValue(1.000, UnitType.Voltage), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall properly receive data with differential input voltage >= 240mV";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx Differential Voltage Gen3 Device", new VFValue(0.200, UnitType.Voltage), new VFValue(1.000, UnitType.Voltage), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall properly receive data with differential input voltage >= 200mV";
			m_Specs.Add(specificationElement);

			// The sinusoidal jitter specs use the same value for the lower and upper limits.
			specificationElement = new VFSpecification("Rx Sinusoidal Jitter Gen1",		new VFValue(0.270, UnitType.UnitInterval), new VFValue(0.270, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 270 mUI of sinusoidal jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx Sinusoidal Jitter Gen2", new VFValue(0.270, UnitType.UnitInterval), new VFValue(0.270, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 270 mUI of sinusoidal jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx Sinusoidal Jitter Gen3",		new VFValue(0.192, UnitType.UnitInterval), new VFValue(0.192, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 192 mUI of sinusoidal jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);

			// Unlike the sinusoidal jitter specs, the total jitter specs give a range, for example
			// 0.552 to 0.588 UI at Gen2.
			specificationElement = new VFSpecification("Rx Total Jitter Gen1", new VFValue(0.501, UnitType.UnitInterval), new VFValue(0.519, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 510 mUI of total jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx Total Jitter Gen2", new VFValue(0.552, UnitType.UnitInterval), new VFValue(0.588, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 570 mUI of total jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx Total Jitter Gen3", new VFValue(0.498, UnitType.UnitInterval), new VFValue(0.570, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 534 mUI of total jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx Total Jitter Gen3 uHost", new VFValue(0.372, UnitType.UnitInterval), new VFValue(0.372, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 372 mUI of total jitter at 5, 10, 33 and 62.5 MHz";
			m_Specs.Add(specificationElement);

			specificationElement = new VFSpecification("Rx Random Jitter", new VFValue(0.180, UnitType.UnitInterval), new VFValue(0.180, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate up to 180 mUI of random jitter";
			m_Specs.Add(specificationElement);

			specificationElement = new VFSpecification("Rx Data Rate Deviation", new VFValue(-350, UnitType.PartPerMillion), new VFValue(350, UnitType.PartPerMillion), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate data rate deviations from -350 to +350 ppm";
			m_Specs.Add(specificationElement);

			// The SSC deviation range starts at 0, and the SSC frequency range runs from 30000 to
			// 33000 Hz.
			specificationElement = new VFSpecification("Rx SSC Deviation", new VFValue(0, UnitType.PartPerMillion), new VFValue(5000, UnitType.PartPerMillion), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate downspread SSC deviation up to 5000 ppm";
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx SSC Frequency", new VFValue(30000, UnitType.Hertz), new VFValue(33000, UnitType.Hertz), new VFValue(0), new VFValue(0));
			specificationElement.Description = "The device under test shall tolerate SSC modulation frequencies from 30 to 33 kHz";
			m_Specs.Add(specificationElement);

			// The ISI specs are added without a description.
			specificationElement = new VFSpecification("Rx ISI Gen1", new VFValue(0.051, UnitType.UnitInterval), new VFValue(0.069, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx ISI Gen2", new VFValue(0.102, UnitType.UnitInterval), new VFValue(0.138, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			m_Specs.Add(specificationElement);
			specificationElement = new VFSpecification("Rx ISI Gen3", new VFValue(0.126, UnitType.UnitInterval), new VFValue(0.198, UnitType.UnitInterval), new VFValue(0), new VFValue(0));
			m_Specs.Add(specificationElement);

		}

		/// <summary>
		/// Always adds all four custom-channel settings. Their visibility depends on the access
		/// rights that OnEmbedCustomChannelChanged sets.
		/// </summary>
		void AddCalProperties(VFProcedureSubset calProcSubset)
		{
			calProcSubset.Properties.Add(m_EmbedCustomChannel);
			calProcSubset.Properties.Add(m_CustomChannelTransferFunctionFile);
			calProcSubset.Properties.Add(m_CustomChannelPlusCicTransferFunctionFile);
			calProcSubset.Properties.Add(m_CicTransferFunctionFile);	
		}

		/// <summary>
		/// Groups the receiver settings by category: FramedCOMP and de-emphasis, then error
		/// detector, BIST training and power switch automation. It also resets the FramedCOMP
		/// version and restricts the align count to match the activation sequence.
		/// </summary>
		void AddRxProperties(VFProcedureSubset rxProcSubset)
		{
			// Framed COMP.
			m_FramedCompVersion = FramedCompVersion.NewLBP;
			m_FramedCompNumAligns.Category = SataProcedure.CategoryDataGenerator;
			m_FramedCompNumAligns.AccessRights.SetValues(VFAccessRights.Editable);
			// For Legacy, only _2 and _4 are offered, and a larger stored value is lowered to _4.
			// The > test depends on the enum's order.
			if (BistActivationSequence.Value == BistActivationSequenceE.Legacy)
			{
				m_FramedCompNumAligns.SetVisibleEnumValues(new List<FramedCompNumAligns> { FramedCompNumAligns._2, FramedCompNumAligns._4 });
				if (m_FramedCompNumAligns.Value > FramedCompNumAligns._4)
				{
					m_FramedCompNumAligns.Value = FramedCompNumAligns._4;
				}
			}
			else
			{
				// For other sequences, an empty invisible list makes every align count selectable
				// again, reversing an earlier Legacy restriction.
				m_FramedCompNumAligns.SetInvisibleEnumValues(new List<FramedCompNumAligns>());
			}
			rxProcSubset.Properties.Add(m_FramedCompNumAligns, "Number of ALIGN primitives in each ALIGN block in the test pattern used for receiver tests. " +
															   "This setting also applies to the at-speed protocol parts of the training sequence before the looped test pattern.");

			// De-Emphasis
			if (UseDeEmphasis.Value)
			{
				// The same setting object that OnCreate made read-only, so it appears here for
				// reporting rather than editing.
				rxProcSubset.Properties.Add(m_DeEmphasis);
			}

			// Error Detector
			m_RecoveryTime.Category = SataProcedure.CategoryErrorDetector;
			m_RecoveryTime.AccessRights.SetValues(VFAccessRights.Editable);
			rxProcSubset.Properties.Add(m_RecoveryTime, "Wait time before starting a measurement when stress parameters (jitter, SSC, data rate deviation) changed.");

			// Whatever generic properties the current error detector supplies are added unchanged.
			foreach (var parameter in m_ErrorDetector.GetGenericProperties())
			{
				rxProcSubset.Properties.Add(parameter);
			}

			// BIST Training
			m_ForceRetraining.Category = SataProcedure.CategoryBistTraining;
			m_ForceRetraining.AccessRights.SetValues(VFAccessRights.Editable);
			rxProcSubset.Properties.Add(m_ForceRetraining, "Force retraining before every test step instead of trying to reuse previously established loopback first.");

			m_PauseBeforeAutoAlign.Category = SataProcedure.CategoryBistTraining;
			m_PauseBeforeAutoAlign.AccessRights.SetValues(VFAccessRights.Editable);
			rxProcSubset.Properties.Add(m_PauseBeforeAutoAlign, "The execution is paused to let the user do manual optimization of the loopback parameters");

			m_RxPowerCycleMode.Category = SataProcedure.CategoryBistTraining;
			m_RxPowerCycleMode.AccessRights.SetValues(VFAccessRights.Editable);
			rxProcSubset.Properties.Add(m_RxPowerCycleMode, "Controls when a power cycle is performed or requested from the user. " +
															"'Always' means before every attempt to train a DUT into loopback. " +
															"'OnlyOnRetry' means first try loopback training without it and only power cycle if that did not work. " +
															"'Never' means no power cycles will be performed or requested.");

			m_LoopbackTrainingMaxRetries.Category = SataProcedure.CategoryBistTraining;
			m_LoopbackTrainingMaxRetries.AccessRights.SetValues(VFAccessRights.Editable);
			rxProcSubset.Properties.Add(m_LoopbackTrainingMaxRetries, "");

			// The activation sequence properties are added only when the station uses automated
			// BIST control.
			if (Station.BistControl == RxTestBistControlE.Automated)
			{
				AddAutomatedBistTrainingProperties(rxProcSubset);
			}

			// Power switch automation
			AddPowerSwitchAutomationProperties(rxProcSubset);

		}

		/// <summary>
		/// Adds the error detector's properties for one data rate to that rate's receiver subset.
		/// </summary>
		void AddRxDataRateDependentProperties(VFProcedureSubset rxProcDataRateSubset, DataRateE dataRate)
		{
			// Error Detector
			foreach (var parameter in m_ErrorDetector.GetDataRateDependentProperties(dataRate))
			{
				rxProcDataRateSubset.Properties.Add(parameter);
			}
		}

		/// <summary>
		/// All settings added here are read-only. The folder or legacy setting follows the chosen
		/// sequence, and the Automatic sequence adds nothing more.
		/// </summary>
		private void AddAutomatedBistTrainingProperties(VFProcedureSubset procSubset)
		{
			BistActivationSequence.Category = SataProcedure.CategoryBistTraining;
			BistActivationSequence.AccessRights.SetValues(VFAccessRights.ReadOnly);
			procSubset.Properties.Add(BistActivationSequence);

			if (BistActivationSequence.Value == BistActivationSequenceE.Custom)
			{
				m_CustomBistActivationSequenceFolder.Category = SataProcedure.CategoryBistTraining;
				m_CustomBistActivationSequenceFolder.AccessRights.SetValues(VFAccessRights.ReadOnly);
				procSubset.Properties.Add(m_CustomBistActivationSequenceFolder);
			}
			else if (BistActivationSequence.Value == BistActivationSequenceE.Legacy)
			{
				m_LegacyBistActivationSetting.Category = SataProcedure.CategoryBistTraining;
				m_LegacyBistActivationSetting.AccessRights.SetValues(VFAccessRights.ReadOnly);
				procSubset.Properties.Add(m_LegacyBistActivationSetting);
			}
		}

		/// <summary>
		/// Always adds the four settings, even without a power switch. Whether they show depends on
		/// the access rights set in OnCreate and OnUsePowerSwitchAutomationChanged.
		/// </summary>
		private void AddPowerSwitchAutomationProperties(VFProcedureSubset procSubset)
		{
			m_UsePowerSwitchAutomation.Category = SataProcedure.CategoryPowerSwitchAutomation;
			procSubset.Properties.Add(m_UsePowerSwitchAutomation, "");
			
			m_PowerSwitchChannelNumber.Category = SataProcedure.CategoryPowerSwitchAutomation;
			procSubset.Properties.Add(m_PowerSwitchChannelNumber, "");
			
			m_PowerCycleDelay.Category = SataProcedure.CategoryPowerSwitchAutomation;
			procSubset.Properties.Add(m_PowerCycleDelay, "");
			
			m_PowerCycleSettlingTime.Category = SataProcedure.CategoryPowerSwitchAutomation;
			procSubset.Properties.Add(m_PowerCycleSettlingTime, "");
		}

		/// <summary>
		/// With automation on and licensed, it switches the channel off, sleeps for the off-on
		/// delay and switches it back on. Otherwise it asks the user to power cycle and waits for
		/// OK. Both paths then sleep for the settling time, so the defaults give about 13 s of
		/// sleeping when automated. Thread.Sleep blocks the calling thread and does not watch the
		/// sequencer's abort flag.
		/// </summary>
		public void PowerCycle()
		{
			if (UsePowerSwitchAutomation.Value && m_Protection.FeatureAvailable(VFFeatureE.SerialBus_SATA_PowerSwitchAutomation))
			{
				m_PowerSwitch.SetState(PowerSwitchChannelNumber.Value, false);
				Thread.Sleep((int)(PowerCycleDelay.Value * 1000));
				m_PowerSwitch.SetState(PowerSwitchChannelNumber.Value, true);
			}
			else
			{
				string title = "BIST Activation";
				string message = "Please power cycle the " + UutType.ToString() + " now, then press OK.";
				Log.Internal("Showing message box; title: '" + title + "'; message: '" + message + "'");
				Services.UserInteraction.ShowMessage(message, title, UserInteraction.OptionsE.OK);
			}
			Thread.Sleep((int)(PowerCycleSettlingTime.Value * 1000));
        }

		/// <summary>
		/// The automated path waits for the off-on delay after switching off. Neither path waits
		/// for the settling time, which PowerOn adds.
		/// </summary>
		public void PowerOff()
		{
			if (UsePowerSwitchAutomation.Value && m_Protection.FeatureAvailable(VFFeatureE.SerialBus_SATA_PowerSwitchAutomation))
			{
				m_PowerSwitch.SetState(PowerSwitchChannelNumber.Value, false);
				Thread.Sleep((int)(PowerCycleDelay.Value * 1000));
			}
			else
			{
				string title = "BIST Activation";
				string message = "Please turn the power for the " + UutType.ToString() + " OFF now, then press OK.";
				Log.Internal("Showing message box; title: '" + title + "'; message: '" + message + "'");
                Services.UserInteraction.ShowMessage(message, title, UserInteraction.OptionsE.OK);
            }
		}

		/// <summary>
		/// Only switches on or prompts. The settling sleep after it runs in both cases.
		/// </summary>
		public void PowerOn()
		{
			if (UsePowerSwitchAutomation.Value && m_Protection.FeatureAvailable(VFFeatureE.SerialBus_SATA_PowerSwitchAutomation))
			{
				m_PowerSwitch.SetState(PowerSwitchChannelNumber.Value, true);
			}
			else
			{
				string title = "BIST Activation";
				string message = "Please turn the power for the " + UutType.ToString() + " ON now, then press OK.";
				Log.Internal("Showing message box; title: '" + title + "'; message: '" + message + "'");
                Services.UserInteraction.ShowMessage(message, title, UserInteraction.OptionsE.OK);
            }
			Thread.Sleep((int)(PowerCycleSettlingTime.Value * 1000));
		}

        /// <summary>
        /// Automation cannot stay on without a power switch, so the flag is forced back to false
        /// before the three dependent settings are shown or hidden.
        /// </summary>
        private void OnUsePowerSwitchAutomationChanged(object src, EventArgs args)
		{
			if (UsePowerSwitchAutomation.Value && !Station.PowerSwitchAvailable)
			{
				UsePowerSwitchAutomation.Value = false;
			}
			
			if (UsePowerSwitchAutomation.Value)
			{
				m_PowerSwitchChannelNumber.AccessRights.SetValues(VFAccessRights.Editable);
				m_PowerCycleDelay.AccessRights.SetValues(VFAccessRights.Editable);
				m_PowerCycleSettlingTime.AccessRights.SetValues(VFAccessRights.Editable);
			}
			else
			{
				m_PowerSwitchChannelNumber.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_PowerCycleDelay.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_PowerCycleSettlingTime.AccessRights.SetValues(VFAccessRights.NotVisible);
			}
		}

		/// <summary>
		/// Embedding a custom channel makes its two transfer-function files editable and hides the
		/// CIC file. Not embedding hides those two and shows the CIC file read-only.
		/// </summary>
		void OnEmbedCustomChannelChanged(object src, EventArgs args)
		{
			if (m_EmbedCustomChannel.Value)
			{
				m_CustomChannelTransferFunctionFile.AccessRights.SetValues(VFAccessRights.Editable);
				m_CustomChannelPlusCicTransferFunctionFile.AccessRights.SetValues(VFAccessRights.Editable);
				m_CicTransferFunctionFile.AccessRights.SetValues(VFAccessRights.NotVisible);
			}
			else
			{
				m_CustomChannelTransferFunctionFile.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_CustomChannelPlusCicTransferFunctionFile.AccessRights.SetValues(VFAccessRights.NotVisible);
				m_CicTransferFunctionFile.AccessRights.SetValues(VFAccessRights.ReadOnly);
			}
		}

		/// <summary>
		/// Writes back only when normalizing changed the path. If that write raises ValueChanged
		/// again, the second pass finds the path already normalized and stops.
		/// </summary>
		void OnCustomChannelTransferFunctionFileChanged(object src, EventArgs args)
		{
			var rootedFile = ToRootedTf4FilePath(m_CustomChannelTransferFunctionFile.Value);

			if (m_CustomChannelTransferFunctionFile.Value != rootedFile)
			{
				m_CustomChannelTransferFunctionFile.Value = rootedFile;
			}
			
		}

		/// <summary>
		/// Normalizes the custom channel plus CIC path in the same way.
		/// </summary>
		void OnCustomChannelPlusCicTransferFunctionFileChanged(object src, EventArgs args)
		{
			var rootedFile = ToRootedTf4FilePath(m_CustomChannelPlusCicTransferFunctionFile.Value);
			
			if (m_CustomChannelPlusCicTransferFunctionFile.Value != rootedFile)
			{
				m_CustomChannelPlusCicTransferFunctionFile.Value = rootedFile;
			}
		}

		/// <summary>
		/// Normalizes the CIC path in the same way.
		/// </summary>
		void OnCicTransferFunctionFileChanged(object src, EventArgs args)
		{
			var rootedFile = ToRootedTf4FilePath(m_CicTransferFunctionFile.Value);

			if (m_CicTransferFunctionFile.Value != rootedFile)
			{
				m_CicTransferFunctionFile.Value = rootedFile;
			}
		}

		/// <summary>
		/// Loads one calibrated channel per data rate from the frame generator. The user slot gets
		/// the same object, not a copy.
		/// </summary>
		void LoadSataChannelsFromCal()
		{
			foreach (DataRateE dataRate in Enum.GetValues(typeof (DataRateE)))
			{
				m_SataCalibratedChannels[(int) dataRate] = Station.FrameGenerator.LoadIsiChannelFromCal(dataRate);
				m_SataUserChannels[(int) dataRate] = m_SataCalibratedChannels[(int) dataRate];
			}
		}

		/// <summary>
		/// Only null custom slots are filled, so custom channels already set survive later
		/// Configure calls.
		/// </summary>
		void DefineIsiChannels()
		{
			foreach (DataRateE dataRate in Enum.GetValues(typeof (DataRateE)))
			{
				if (m_SataCustomChannels[(int) dataRate] == null)
				{
					m_SataCustomChannels[(int) dataRate] = m_SataCalibratedChannels[(int) dataRate];
				}
			}
		}

		/// <summary>
		/// Each call builds a new read-only "ISI Channel" string property that shows in reports,
		/// from the channel's ToString.
		/// </summary>
		void AddInsertionLossProperties(VFProcedureSubset subset, M8000IsiChannel channel)
		{
			VFString isiChannelProperty = new VFString("ISI Channel", channel.ToString());
			isiChannelProperty.AccessRights.SetValues(VFAccessRights.ReadOnlyVisibleInReport);
			subset.Properties.Add(isiChannelProperty);
		}

		/// <summary>
		/// Normalizes a path to a rooted path with a .tf4 extension. For example, "filters\sata.tf"
		/// becomes @"c:\filters\sata.tf4" on Windows, and @"C:\Filters\a:b.tf4" becomes
		/// @"C:\Filters\ab.tf4", because every colon except the root's is removed.
		/// </summary>
		internal string ToRootedTf4FilePath(string filePath)
		{
			// Null or empty input is returned as it is, so the handlers leave an empty setting
			// empty.
			if (string.IsNullOrEmpty(filePath))
			{
				return filePath;
			}

            // Characters that are invalid in paths, plus '*' and '?', are removed by splitting on
            // them and joining the pieces, so "a?b" becomes "ab".
            if (filePath.IndexOfAny((new List<char>(System.IO.Path.GetInvalidPathChars()) { '*', '?' }).ToArray()) != -1)
            {
                filePath = string.Join("", filePath.Split((new List<char>(System.IO.Path.GetInvalidPathChars()) { '*', '?' }).ToArray()));
            }

			// Strips every leading colon.
			while (filePath.StartsWith(":"))
			{
				filePath = filePath.TrimStart(':');
			}

			// Collapses any run of colons to one, so ":::" becomes ":".
			while (filePath.Contains("::"))
			{
				filePath = filePath.Replace("::", ":");
			}
			
			// A colon right after a backslash is dropped, so @"c:\:x" becomes @"c:\x".
			while (filePath.Contains(@"\:"))
			{
				filePath = filePath.Replace(@"\:", @"\");
			}

			// Collapses runs of backslashes to one. A leading @"\\" therefore becomes a single
			// backslash.
			while (filePath.Contains(@"\\"))
			{
				filePath = filePath.Replace(@"\\", @"\");
			}

			// A path still unrooted after the colon cleanup is placed under "c:\", so "filters\x"
			// becomes "c:\filters\x" (under "/" where paths have no drive, as on Mono under
			// Linux, so that the result is rooted there too); the result is always rooted.
			if (!Path.IsPathRooted(filePath))
			{
				// Add any root.
				filePath = Path.Combine(Path.DirectorySeparatorChar == '\\' ? @"c:\" : "/", filePath);
			}

			// Remove each colon, except the one of the root.
			string filePath_root = Path.GetPathRoot(filePath);
			// The rest of the directory after the root loses its colons, while the root keeps its
			// own colon because the folder is rebuilt from the root.
			string filePath_rest = Path.GetDirectoryName(filePath).Substring(filePath_root.Length);
			filePath_rest = filePath_rest.Replace(":", "");
			string filePath_folder = Path.Combine(filePath_root, filePath_rest);
			// Colons are removed from the whole path only so the file name taken from it has none.
			// The folder comes from the cleaned parts above.
			filePath = filePath.Replace(":", "");
			string filePath_filename = Path.GetFileName(filePath);
			filePath = Path.Combine(filePath_folder, filePath_filename);

			// Replaces any existing extension with "tf4", or adds ".tf4" when there is none.
			filePath = Path.ChangeExtension(filePath, "tf4");

			return filePath;
		}
		#endregion
	}
}
