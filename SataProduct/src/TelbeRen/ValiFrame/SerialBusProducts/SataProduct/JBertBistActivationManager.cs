/*
 * Keeps an on-disk library of BIST activation settings under a shared settings root. Each setting
 * is a folder holding flags.txt and one subfolder per data rate, and each rate folder holds .ptrn
 * pattern files and a BistLActivation.seq sequence. ImportSetting reads the current sequence and
 * patterns from the connected instrument, swaps pattern paths for placeholders and stores the
 * result. GetPatternPaths and GetSequencePath read those files back by setting name and data rate.
 * Default names, built by GetDefaultSettingName and recognized by IsDefaultSetting, are never
 * imported or removed. IsPreMuxed interprets the flags.txt that import writes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using System.Text.RegularExpressions;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public class JBertBistActivationManager
    {
        /// <summary>
        /// Static, so every instance reads and writes the same library folder.
        /// </summary>
        static readonly String m_SataBistSettingsRoot = Path.Combine(VFDirectories.Settings("Sata"), "JBertBist");
        public String SataBistSettingsRoot { get { return m_SataBistSettingsRoot; } }


        private SataProduct m_Product;
        private VFAgN4903 m_JBert;

        #region Constructors
        public JBertBistActivationManager(SataProduct product, VFAgN4903 jBert)
        {
            m_Product = product;
            m_JBert = jBert;
        }
        #endregion Constructors


        /// <summary>
        /// Returns false and touches no files when the name is a default, the instrument is
        /// offline, or its aux data mode is UserDefined; otherwise it writes the setting and
        /// returns true, and file I/O exceptions propagate to the caller.
        /// </summary>
        public bool ImportSetting(String settingName, String dataRate)
        {
            // No need to do anything for the standard patterns.
            if (this.IsDefaultSetting(settingName)) return false;
            if (m_JBert.DoNotConnect) return false;
            if (m_JBert.GetAuxDataMode() == JBertAuxDataModeE.UserDefined) return false;
            String settingFolder = Path.Combine(SataBistSettingsRoot, settingName);
            if (!this.SettingExists(settingName)) Directory.CreateDirectory(settingFolder);


            // IsPreMuxed reads this line back, and a value containing True makes the setting count
            // as not pre-muxed; a null UseDeEmphasis writes nothing after the equals sign.
            File.WriteAllText(Path.Combine(settingFolder, "flags.txt"), "SingleChannel = " + m_Product.UseDeEmphasis?.ToString());

            // This setting is not in the library yet => import it.
            String settingRateFolder = Path.Combine(settingFolder, DataRateStringToFolderName(dataRate));
            if (!Directory.Exists(settingRateFolder)) Directory.CreateDirectory(settingRateFolder);

            // Query the sequence and replace pattern paths with placeholders
            String s = m_JBert.GetSequence();
            // A newline goes after each semicolon so the stored sequence has one statement per
            // line; since the regex excludes whitespace, the newline also ends a pattern match.
            s = s.Replace(";", ";\n");
            // Each match is a run of characters other than '=', ',' or whitespace that ends in
            // .ptrn, so "File=C:\p\a.ptrn," yields "C:\p\a.ptrn".
            MatchCollection dataPatterns = Regex.Matches(s, @"[^=,\s]+?\.ptrn");
            List<String> savedPatterns = new List<string>();
            // Duplicates are dropped but first-appearance order is kept, so the last list entry is
            // the last distinct pattern in the sequence.
            foreach (Match dataPattern in dataPatterns)
            {
                string dp = dataPattern.Value;
                if (!savedPatterns.Contains(dp))
                    savedPatterns.Add(dp);
            }

            // Save all data patterns but the last one in the database at the data rate.
            // Replace the path by a placeholder on the way.
            for (int i = 0; i < savedPatterns.Count - 1; ++i)
            {
                // Patterns are fetched in RZ format and stored under their bare file names; the
                // last pattern is treated as the data pattern and is not saved.
                string patternStr = m_JBert.GetPattern(savedPatterns[i], PatternFormatE.Rz); // Put Nrz in here if it's ever needed again.
                File.WriteAllText(Path.Combine(settingRateFolder, Path.GetFileName(savedPatterns[i])), patternStr);
            }

            // Replace the path with placeholders in the sequence.
            foreach (String patternPath in savedPatterns)
            {
                String patternDir = Path.GetDirectoryName(patternPath);
                // These are plain global string replacements, so every occurrence changes;
                // "C:\p\a.ptrn" becomes "[DefaultPatternFolder]VF_a.ptrn".
                s = s.Replace(patternDir + Path.DirectorySeparatorChar, @"[DefaultPatternFolder]");
                String patternFileName = Path.GetFileName(patternPath);
                s = s.Replace(patternFileName, "VF_" + patternFileName);
            }
            // Replace the data pattern with a placeholder; a sequence of built-in patterns only has none.
            if (savedPatterns.Count > 0)
            {
                String dataPatternFileName = Path.GetFileName(savedPatterns[savedPatterns.Count - 1]);
                // This runs after the VF_ prefixing, so a data pattern "C:\p\d.ptrn" ends up as
                // "[DefaultPatternFolder]VF_[Pattern]".
                s = s.Replace(dataPatternFileName, @"[Pattern]");
            }

            // Write resulting sequence file to file.
            File.WriteAllText(Path.Combine(settingRateFolder, @"BistLActivation.seq"), s);
            return true;
        }

        /// <summary>
        /// Returns false for default names and for any exception thrown during deletion, which is
        /// swallowed.
        /// </summary>
        public bool RemoveSetting(String settingName)
        {
            if (this.IsDefaultSetting(settingName)) return false;

            String settingFolder = Path.Combine(SataBistSettingsRoot, settingName);
            try
            {
                VFFileSystem.DeleteDirectory(settingFolder);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Host names add "NoTrigger" when no trigger is used, then the generation: Host, Gen2 and
        /// no trigger gives "GenericHostNoTriggerGen2". Device ignores both generation and trigger.
        /// </summary>
        public String GetDefaultSettingName(UutTypeE productType, GenerationE generation, bool useTrigger)
        {
            // String mapping for the default JBert settings.
            String settingName = "Generic" + productType.ToString();
            switch (productType)
            {
                case UutTypeE.Device:
                    break;
                case UutTypeE.Host:
                    if (!useTrigger)
                    {
                        settingName += "NoTrigger";
                    }

                    settingName += generation.ToString();
                    break;

            }
            return settingName;
        }

        public bool IsDefaultSetting(string settingName)
        {
            // Exact, case-sensitive comparison against the fixed list of built-in names.
            return settingName == "GenericDevice" ||
                      settingName == "GenericHostGen1" ||
                      settingName == "GenericHostGen2" ||
                      settingName == "GenericHostGen3" ||
                      settingName == "GenericHostNoTriggerGen1" ||
                      settingName == "GenericHostNoTriggerGen2" ||
                      settingName == "GenericHostNoTriggerGen3";
        }
        public bool SettingExists(string settingName)
        {
            return System.IO.Directory.Exists(Path.Combine(SataBistSettingsRoot, settingName));
        }
        /// <summary>
        /// Returns true when flags.txt is missing or has no line containing both "SingleChannel"
        /// and "True"; both checks are case-sensitive substring tests.
        /// </summary>
        public bool IsPreMuxed(string settingName)
        {
            string flagsFile = Path.Combine(Path.Combine(SataBistSettingsRoot, settingName), "flags.txt");
            if (System.IO.File.Exists(flagsFile))
            {
                string[] lines = File.ReadAllLines(flagsFile);
                foreach (string line in lines)
                {
                    if (line.Contains("SingleChannel"))
                    {
                        if (line.Contains("True"))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        public IEnumerable<String> GetPatternPaths(String settingName, String dataRate)
        {
            String settingRateFolder = Path.Combine(settingName, DataRateStringToFolderName(dataRate));
            // Files are read from root/setting/rateFolder; Directory.GetFiles throws if that
            // folder does not exist.
            return new List<string>(Directory.GetFiles(Path.Combine(SataBistSettingsRoot, settingRateFolder), "*.ptrn"));
        }
        public String GetSequencePath(String settingName, String dataRate)
        {
            String settingRateFolder = Path.Combine(settingName, DataRateStringToFolderName(dataRate));
            // Returns the first .seq file found, or an empty string when there is none;
            // ImportSetting writes only one per rate folder.
            String[] files = Directory.GetFiles(Path.Combine(SataBistSettingsRoot, settingRateFolder), "*.seq");
            if (files.Length == 0) return "";
            return files[0];
        }
        public String DataRateStringToFolderName(String dataRate)
        {
            // The string goes through the data rate enum, and leading underscores are stripped
            // from the member name to form the folder name.
            return Conversion.DataRateStringToEnum(dataRate).ToString().TrimStart(new char[] { '_' });
        }
    }
}
