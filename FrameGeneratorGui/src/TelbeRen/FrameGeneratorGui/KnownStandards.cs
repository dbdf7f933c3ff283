/*
 * Holds the fixed table of supported frame-generator standards, each pairing a command-line
 * switch, a display name and a DLL file name. The lookups and the Names list all read the shared
 * All list at call time, so they follow its order and any change made to it. Standards can be
 * picked either from command-line arguments or from a display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelbeRen.FrameGeneratorGui
{
    internal static class KnownStandards
    {
        /// <summary>
        /// Yields display names in the same order as All, so an index into Names matches an index
        /// into All.
        /// </summary>
        internal static IEnumerable<string> Names => All.Select(_knownStandard => _knownStandard.Name);

        internal static KnownStandard? GetFromCommandLineSwitches(IEnumerable<string> args)
        {
            // Arguments are lowercased because each switch in All is written in lowercase, so
            // "-PCIe" still matches "-pcie".
            var lowercaseArgs = args.Select(_arg => _arg.ToLowerInvariant());
            // Each standard is counted once, however often its switch appears, so "-sas -SAS"
            // selects only SAS.
            var standards = All.Where(_knownStandard => lowercaseArgs.Contains(_knownStandard.CommandLineSwitch));
            // Two different switches, such as "-sata -usb3", match two standards and throw.
            if (standards.Count() > 1)
            {
                throw new Exception("Only one standard can be selected at a time.");
            }
            if (standards.Count() == 0)
            {
                // Null means no argument named any switch.
                return null;
            }
            return standards.First();
        }

        internal static KnownStandard GetFromName(string name)
        {
            // The comparison is exact and case-sensitive, and Single throws when the name is
            // absent.
            return All.Single(_knownStandard => _knownStandard.Name == name);
        }

        internal static List<KnownStandard> All = new List<KnownStandard>
        {
            new KnownStandard
            {
                CommandLineSwitch = "-test",
                Name = "Frame Generator Test Environment",
                DllFileName = "TestFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-ccix",
                Name = "Cache Coherent Interconnect for Accelerators",
                DllFileName = "CCIXFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-i3c",
                Name = "I3C",
                DllFileName = "I3cFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-mphy",
                Name = "MIPI M-Phy",
                DllFileName = "MPhyFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-pcie",
                Name = "PCI Express",
                DllFileName = "PCIeFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-sas",
                Name = "SAS",
                DllFileName = "SasFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-sata",
                Name = "SATA",
                DllFileName = "SataFrameGenerator.dll"
            },
            new KnownStandard
            {
                CommandLineSwitch = "-usb3",
                Name = "USB3",
                DllFileName = "UsbFrameGenerator.dll"
            }
        };
    }
}
