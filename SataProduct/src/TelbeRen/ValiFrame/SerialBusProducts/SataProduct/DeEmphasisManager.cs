/*
 * Manages a SATA product's de-emphasis setting. It derives the allowed range per data rate from
 * the station's calibration tables and lists the calibration subdirectories whose names parse as
 * de-emphasis values. It parses user input and warns when the selection is out of range at
 * configuration, after calibration and before a procedure starts. UpdateLimits stores the combined
 * range for all rates up to a maximum on Product.DeEmphasis, and CheckLimitsDuringConfiguration
 * reads that range. The other two checks build their own per-rate range. Two flags keep warnings
 * from repeating; SetNewValue re-arms only the configuration flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using Services = TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Base.Helpers;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.Stations;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public class DeEmphasisManager
    {
        private SataProduct m_Product;

        /// <summary>
        /// Directory scanned by GetExistingValues, built from GetCalTableSubDirectory(false); it is
        /// computed once here and never refreshed, unlike the path in SaveSelectedValue, which uses
        /// true.
        /// </summary>
        private string m_SataCalRoot;
        /// <summary>
        /// Cleared after the first configuration warning is shown and set again by SetNewValue, so
        /// each new entry can warn once.
        /// </summary>
        private bool m_ShowWarningDuringConfiguration = true;
        /// <summary>
        /// Cleared once the pre-procedure prompt is shown; nothing in this class sets it back to
        /// true.
        /// </summary>
        private bool m_ShowWarningBeforeProcedureStart = true;

        public DeEmphasisManager(SataProduct product)
        {
            m_Product = product;
            m_SataCalRoot = Path.Combine(VFDirectories.Calibrations("SATA"), Product.GetCalTableSubDirectory(false));
        }

        public SataProduct Product
        {
            get { return m_Product; }
        }

        private SataStation Station
        {
            get { return Product.Station; }
        }
        
        public bool ShowWarningDuringConfiguration
        {
            get { return m_ShowWarningDuringConfiguration; }
            set { m_ShowWarningDuringConfiguration = value; }
        }

        public bool ShowWarningBeforeProcedureStart
        {
            get { return m_ShowWarningBeforeProcedureStart; }
            set { m_ShowWarningBeforeProcedureStart = value; }
        }

        /// <summary>
        /// Fallback lower bound, used both as the lookup key into the calibration table and as the
        /// result when no usable table exists.
        /// </summary>
        public double MinDeEmphasisUncalibrated
        {
            get { return -12; }
        }

        /// <summary>
        /// Looks up the uncalibrated bound in the rate's calibration table and returns the table's
        /// answer if the lookup succeeds, otherwise -12; either way the result is rounded to three
        /// decimals.
        /// </summary>
        public double MinDeEmphasisCalibrated(DataRateE dataRate)
        {
            double minDeEmphasisCalibrated = MinDeEmphasisUncalibrated;
            VFCalTable1dim minTable;
            // 6G reads the Sata3 table, 3G the Sata2 table, and every other rate falls through to
            // the Sata1 table.
            if (dataRate == DataRateE.DataRate6G)
                minTable = (VFCalTable1dim)Station.CalData.GetCalTable(Enum.GetName(typeof(Conversion.CalTableForDataRateMapping), Conversion.CalTableForDataRateMapping.Sata3_DeEmphasis));
            else if (dataRate == DataRateE.DataRate3G)
                minTable = (VFCalTable1dim)Station.CalData.GetCalTable(Enum.GetName(typeof(Conversion.CalTableForDataRateMapping), Conversion.CalTableForDataRateMapping.Sata2_DeEmphasis));
            else
                minTable = (VFCalTable1dim)Station.CalData.GetCalTable(Enum.GetName(typeof(Conversion.CalTableForDataRateMapping), Conversion.CalTableForDataRateMapping.Sata1_DeEmphasis));

            // A missing or empty table leaves the fallback of -12 in place.
            if (minTable != null && minTable.CountInitial > 0)
            {
                double nearestMinDeEmphasisCalibrated = 0.0;
                bool ok = minTable.GetInitialY(minDeEmphasisCalibrated, out nearestMinDeEmphasisCalibrated);
                if (ok)
                    minDeEmphasisCalibrated = nearestMinDeEmphasisCalibrated;
            }
            // Rounded in the Up direction while the maximum is rounded Down, so the two bounds are
            // rounded in opposite directions.
            minDeEmphasisCalibrated = VFMath.Round(minDeEmphasisCalibrated, 3, RoundingDirectionE.Up);
            return minDeEmphasisCalibrated;
        }

        /// <summary>
        /// Collects the calibrated minimum of every rate up to maxDataRate and returns the largest,
        /// the tightest lower bound valid for all of them; minima of -11.5 and -10.2 give -10.2.
        /// </summary>
        public double MinDeEmphasisCalibratedUpToDataRate(DataRateE maxDataRate)
        {
            List<double> minDeEmphasisValues = new List<double>(3);
            foreach (DataRateE dataRate in Enum.GetValues(typeof(DataRateE)))
            {
                // Relies on Enum.GetValues returning rates in ascending value order, so the loop
                // can stop at the first rate above the limit.
                if (dataRate > maxDataRate)
                    break;
                minDeEmphasisValues.Add(MinDeEmphasisCalibrated(dataRate));
            }
            // If no rate is at or below maxDataRate the list is empty and Max throws
            // InvalidOperationException.
            return minDeEmphasisValues.Max();
        }

        public double MaxDeEmphasisUncalibrated
        {
            get { return 0; }
        }

        /// <summary>
        /// Same lookup as MinDeEmphasisCalibrated but keyed on 0, and rounded Down instead of Up.
        /// </summary>
        public double MaxDeEmphasisCalibrated(DataRateE dataRate)
        {
            double maxDeEmphasisCalibrated = MaxDeEmphasisUncalibrated;
            VFCalTable1dim maxTable;
            if (dataRate == DataRateE.DataRate6G)
                maxTable = (VFCalTable1dim)Station.CalData.GetCalTable(Enum.GetName(typeof(Conversion.CalTableForDataRateMapping), Conversion.CalTableForDataRateMapping.Sata3_DeEmphasis));
            else if (dataRate == DataRateE.DataRate3G)
                maxTable = (VFCalTable1dim)Station.CalData.GetCalTable(Enum.GetName(typeof(Conversion.CalTableForDataRateMapping), Conversion.CalTableForDataRateMapping.Sata2_DeEmphasis));
            else
                maxTable = (VFCalTable1dim)Station.CalData.GetCalTable(Enum.GetName(typeof(Conversion.CalTableForDataRateMapping), Conversion.CalTableForDataRateMapping.Sata1_DeEmphasis));

            if (maxTable != null && maxTable.CountInitial > 0)
            {
                double nearestMaxDeEmphasisCalibrated = 0.0;
                bool ok = maxTable.GetInitialY(maxDeEmphasisCalibrated, out nearestMaxDeEmphasisCalibrated);
                if (ok)
                    maxDeEmphasisCalibrated = nearestMaxDeEmphasisCalibrated;
            }
            maxDeEmphasisCalibrated = VFMath.Round(maxDeEmphasisCalibrated, 3, RoundingDirectionE.Down);
            return maxDeEmphasisCalibrated;
        }

        /// <summary>
        /// Returns the smallest calibrated maximum over the rates up to maxDataRate, so the range
        /// fits every one of them; as with the minimum, an empty list makes Min throw.
        /// </summary>
        public double MaxDeEmphasisCalibratedUpToDataRate(DataRateE maxDataRate)
        {
            List<double> maxDeEmphasisValues = new List<double>(3);
            foreach (DataRateE dataRate in Enum.GetValues(typeof(DataRateE)))
            {
                if (dataRate > maxDataRate)
                    break;
                maxDeEmphasisValues.Add(MaxDeEmphasisCalibrated(dataRate));
            }
            return maxDeEmphasisValues.Min();
        }

        /// <summary>
        /// Returns an empty list when the calibration root does not exist; otherwise each
        /// subdirectory whose final name parses as a de-emphasis value contributes one entry, and
        /// others are skipped.
        /// </summary>
        public List<string> GetExistingValues()
        {
            if (!Directory.Exists(m_SataCalRoot))
            {
                return new List<string>();
            }

            List<VFValue> values = new List<VFValue>();
            foreach (string directory in Directory.GetDirectories(m_SataCalRoot))
            {
                VFValue value = new VFValue(0.0, UnitType.DeEmphasisInDb);
                // Takes the text after the last separator, i.e. the directory's own name; two
                // names that parse to the same value both appear.
                if (value.FromString(directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1)))
                {
                    values.Add(value);
                }
            }
            // Sorted as VFValue objects before conversion, not as strings.
            values.Sort();
            return values.ConvertAll(x => x.ToString());
        }

        /// <summary>
        /// Parses the text into Product.DeEmphasis. If parsing fails, a Yes answer resets the field
        /// to its default and returns true, and a No answer returns false.
        /// </summary>
        public bool SetNewValue(string deEmphasisString)
        {
            // Re-arms the configuration warning so that a newly entered value can be reported by
            // CheckLimitsDuringConfiguration.
            ShowWarningDuringConfiguration = true;
            if (!Product.DeEmphasis.FromString(deEmphasisString))
            {
                if (Services.UserInteraction.ShowMessage("The value in the De-Emphasis field is not parsable to a valid de-emphasis value.\nReset De-Emphasis field?", "De-Emphasis Parse Error",
                                UserInteraction.OptionsE.YesNo, UserInteraction.IconE.Question, UserInteraction.DefaultOptionE.Button1) == UserInteraction.ResultE.Yes)
                {
                    Product.DeEmphasis.SetToDefault();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
        public void UpdateLimits(string maxDataRate)
        {
            // Both limits come from the UpDataRate methods, so the stored range is the
            // intersection over all rates up to the given maximum.
            Product.DeEmphasis.MinLimit = MinDeEmphasisCalibratedUpToDataRate(Conversion.DataRateStringToEnum(maxDataRate));
            Product.DeEmphasis.MaxLimit = MaxDeEmphasisCalibratedUpToDataRate(Conversion.DataRateStringToEnum(maxDataRate));
        }

        /// <summary>
        /// Uses the limits stored by UpdateLimits, so that call must come first. It warns at most
        /// once until SetNewValue re-arms the flag.
        /// </summary>
        public void CheckLimitsDuringConfiguration()
        {
            if (!Product.DeEmphasis.CheckLimits() && ShowWarningDuringConfiguration)
            {
                string message = "Based on existing calibration data the selected de-emphasis value is outside of the possible range." +
                                   "\nSelected value: '" + Product.DeEmphasis + "'\nRange: '" + new VFValue(Product.DeEmphasis.MinLimit, Product.DeEmphasis.Unit) + "' to '" + new VFValue(Product.DeEmphasis.MaxLimit, Product.DeEmphasis.Unit) + "'";

                VFValue alternative = new VFValue(Product.DeEmphasis);
                // Offers the opposite sign when that fits. For example, with a range of -12 to 0 a
                // typed 3.5 yields -3.5, which is in range.
                alternative.Value *= -1;
                if (alternative.CheckLimits())
                {
                    message += "\n\n'"+alternative+"' is in range. Use that instead?";
                    if (Services.UserInteraction.ShowMessage(message, "De-Emphasis Value Out Of Range",
                        UserInteraction.OptionsE.YesNo, UserInteraction.IconE.Warning, UserInteraction.DefaultOptionE.Button1) == UserInteraction.ResultE.Yes)
                    {
                        // Only a Yes answer changes the product's value; a No answer keeps the
                        // out-of-range selection.
                        Product.DeEmphasis.Value *= -1;
                    }
                }
                else
                {
                    message += "\n\nIt may be possible to use this value after re-running the de-emphasis calibration.";
                    Services.UserInteraction.ShowMessage(message, "De-Emphasis Value Out Of Range", UserInteraction.OptionsE.OK, UserInteraction.IconE.Warning);
                }
                // Cleared whatever the user chose, so the same value is not reported again during
                // this configuration.
                ShowWarningDuringConfiguration = false;
            }
        }

        /// <summary>
        /// Checks the value against the range of one data rate, not the stored combined range. It
        /// logs a critical message and returns the user's Yes/No answer; there is no suppression
        /// flag, so it asks on every call.
        /// </summary>
        public bool CheckLimitsAfterCalibration(DataRateE dataRate)
        {
            VFValue checker = new VFValue("deEmphasisChecker", Product.DeEmphasis.Value, MinDeEmphasisCalibrated(dataRate), MaxDeEmphasisCalibrated(dataRate), Product.DeEmphasis.Unit);

            if (!checker.CheckLimits())
            {
                string message = "Based on the created calibration data the selected de-emphasis value is outside of the possible range." +
                                   "\nSelected value: '" + checker + "'\nRange: '" + new VFValue(checker.MinLimit, checker.Unit) + "' to '" + new VFValue(checker.MaxLimit, checker.Unit) + "'" +
                                   "\n\nIt is strongly recommended that you go back to Configure DUT and select a different value." +
                                   "\nIgnore and continue run?";
                VFLogger.Instance.Critical(message);
                return Services.UserInteraction.ShowMessage(message, "De-Emphasis Value Out Of Range", UserInteraction.OptionsE.YesNo, UserInteraction.IconE.Warning,UserInteraction.DefaultOptionE.RecommendedButton) == UserInteraction.ResultE.Yes;
            }

            return true;
        }

        /// <summary>
        /// Same per-rate check as after calibration. The critical log entry is written every time,
        /// but the user is asked only once; once the flag is cleared, out-of-range values return
        /// true without a prompt.
        /// </summary>
        public bool CheckLimitsBeforeProcedureStart(DataRateE dataRate)
        {
            VFValue checker = new VFValue("deEmphasisChecker", Product.DeEmphasis.Value, MinDeEmphasisCalibrated(dataRate), MaxDeEmphasisCalibrated(dataRate), Product.DeEmphasis.Unit);

            if (!checker.CheckLimits())
            {
                string message = "The selected de-emphasis value is outside of the possible range." +
                                   "\nSelected value: '" + checker + "'\nRange: '" + new VFValue(checker.MinLimit, checker.Unit) + "' to '" + new VFValue(checker.MaxLimit, checker.Unit) + "'";
                VFLogger.Instance.Critical(message);
                if (ShowWarningBeforeProcedureStart)
                {
                    message += "\n\nIt is strongly recommended that you go back to Configure DUT and select a different value." + 
                               "\nIf you continue de-emphasis will be set to the most extreme value possible." + 
                               "\nStart procedure anyway?";
                    UserInteraction.ResultE result = Services.UserInteraction.ShowMessage(message, "De-Emphasis Value Out Of Range", UserInteraction.OptionsE.YesNo, UserInteraction.IconE.Warning, UserInteraction.DefaultOptionE.RecommendedButton);
                    ShowWarningBeforeProcedureStart = false;
                    return result == UserInteraction.ResultE.Yes;
                }
            }

            return true;
        }

        /// <summary>
        /// Only ensures that the calibration directory for GetCalTableSubDirectory(true) exists;
        /// CreateDirectory also creates any missing parent directories.
        /// </summary>
        public void SaveSelectedValue()
        {
            string calPath = Path.Combine(VFDirectories.Calibrations("SATA"), Product.GetCalTableSubDirectory(true));
            if (!Directory.Exists(calPath))
            {
                Directory.CreateDirectory(calPath);
            }
        }
    }
}
