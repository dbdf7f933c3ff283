/*
 * Builds the SATA station's list of connection setups, each a name paired with a diagram path
 * under the images folder's Connections subfolder. InitConnections runs over every data rate and,
 * within it, every UUT type, adding the BIST-L step diagrams and the receiver-test option
 * combinations; it then adds the calibration combinations for that rate. The name builders are
 * public and static, so a setup's name can be formed without an instance and must match what
 * InitConnections stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// Names the SATA station's connection setups and builds the list of them, each with the
	/// diagram picture of its kind from the images folder.
	/// </summary>
	public class SataConnectionGenerator
	{
		/// <summary>
		/// The steps of a manual BIST-L training that each get a diagram.
		/// </summary>
		public enum BistMessageE
		{
			HiZLoopActivation,
			FreqSync,
			Activation
		}

		private readonly string m_ImagesFolder;

		public SataConnectionGenerator(string imagesFolder)
		{
			m_ImagesFolder = imagesFolder;
		}

		/// <summary>
		/// Replaces the list with "No Connection" and every receiver test, BIST-L and calibration
		/// connection of the station's generator and error detector.
		/// </summary>
		public void InitConnections(DataGeneratorE dataGenerator, ErrorDetectorE errorDetector, RxTestBistControlE bistControl, ref List<VFConnectionSetup> connections, int numberOfScopeChannels)
		{
			// The caller's list is replaced, not appended to. Per data rate it gains 3 UUT types ×
			// (3 BIST steps + 16 Rx combinations) + 16 calibration combinations = 73 entries, so
			// the total is 1 + 73 × the number of data rates.
			connections = new List<VFConnectionSetup> { new VFConnectionSetup("No Connection", null) };
			// Four nested loops over these two values give 2 × 2 × 2 × 2 = 16 option combinations.
			bool[] flags = { false, true };
			foreach (DataRateE dataRate in Enum.GetValues(typeof(DataRateE)))
			{
				// Enum.GetNames yields the member names, so the UUT type goes into the setup name
				// as text such as "uSSD".
				foreach (string uutType in Enum.GetNames(typeof(UutTypeE)))
				{
					foreach (BistMessageE message in Enum.GetValues(typeof(BistMessageE)))
						connections.Add(new VFConnectionSetup(GetBistConnectionName(dataRate, uutType, message), GetImage("Bist" + message)));
					// The "RxTestSwitch" diagram is used only when BIST control is Automated and
					// the switch option is on. Every other combination, including Manual control
					// with a switch, uses "RxTest".
					foreach (bool useDeEmphasis in flags)
						foreach (bool useSwitch in flags)
							foreach (bool useGen3DutLane in flags)
								foreach (bool useBistTrigger in flags)
									connections.Add(new VFConnectionSetup(GetRxTestConnectionName(dataRate, uutType, dataGenerator, errorDetector, useDeEmphasis, useSwitch, useGen3DutLane, useBistTrigger),
										GetImage(bistControl == RxTestBistControlE.Automated && useSwitch ? "RxTestSwitch" : "RxTest")));
				}
				// Calibration setups do not depend on the UUT type or the error detector. Their
				// diagram depends only on the scope channel count, so 4 channels gives
				// "Calibration4Channels.png".
				foreach (bool useDeEmphasis in flags)
					foreach (bool useSwitch in flags)
						foreach (bool useIsiTrace in flags)
							foreach (bool useTrigger in flags)
								connections.Add(new VFConnectionSetup(GetCalConnectionName(dataRate, dataGenerator, useDeEmphasis, useSwitch, useIsiTrace, useTrigger),
									GetImage("Calibration" + numberOfScopeChannels + "Channels")));
			}
		}

		private string GetImage(string kind)
		{
			// For example, the kind "BistFreqSync" gives <images
			// folder>\Connections\BistFreqSync.png.
			return Path.Combine(m_ImagesFolder, "Connections", kind + ".png");
		}

		private static string GetOptions(bool useDeEmphasis, bool useSwitch, bool useTrigger)
		{
			// Options are appended in a fixed order: de-emphasis, then switch, then trigger, each
			// preceded by ", ". The result is "" when all three are off.
			return (useDeEmphasis ? ", De-Emphasis" : "") + (useSwitch ? ", Switch" : "") + (useTrigger ? ", Trigger" : "");
		}

		public static string GetRxTestConnectionName(DataRateE dataRate, string uutType, DataGeneratorE dataGenerator, ErrorDetectorE errorDetector, bool useDeEmphasis, bool useSwitch, bool useGen3DutLane, bool useBistTrigger)
		{
			// The ", uHost" suffix is added when the Gen3 DUT lane is not used, and it always
			// comes after the options. For example, a setup with only the switch on and no Gen3
			// lane ends in "…/<detector>, Switch, uHost".
			return "Rx Test " + Conversion.DataRateEnumToString(dataRate) + " " + uutType + " " + dataGenerator + "/" + errorDetector
				+ GetOptions(useDeEmphasis, useSwitch, useBistTrigger) + (useGen3DutLane ? "" : ", uHost");
		}

		public static string GetBistConnectionName(DataRateE dataRate, string uutType, BistMessageE message)
		{
			// The step appears by its enum name, for example "BIST-L FreqSync <rate> Device".
			return "BIST-L " + message + " " + Conversion.DataRateEnumToString(dataRate) + " " + uutType;
		}

		public static string GetCalConnectionName(DataRateE dataRate, DataGeneratorE dataGenerator, bool useDeEmphasis, bool useSwitch, bool useIsiTrace, bool useTrigger)
		{
			// ", ISI Trace" always follows the other options, so with de-emphasis and ISI trace on
			// the name ends in ", De-Emphasis, ISI Trace".
			return "Calibration " + Conversion.DataRateEnumToString(dataRate) + " " + dataGenerator
				+ GetOptions(useDeEmphasis, useSwitch, useTrigger) + (useIsiTrace ? ", ISI Trace" : "");
		}
	}
}
