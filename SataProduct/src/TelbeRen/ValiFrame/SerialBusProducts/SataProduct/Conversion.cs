using System;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	/// <summary>
	/// Conversions between the SATA enums and the texts and numbers the product stores and shows.
	/// </summary>
	public static class Conversion
	{
		/// <summary>
		/// The de-emphasis calibration table of each data rate, in DataRateE order; the names are the
		/// table names.
		/// </summary>
		public enum CalTableForDataRateMapping
		{
			Sata1_DeEmphasis,
			Sata2_DeEmphasis,
			Sata3_DeEmphasis
		}

		static readonly string[] DataRateStrings = { "1.5 GBit/s", "3.0 GBit/s", "6.0 GBit/s" };

		static readonly double[] DataRates = { 1.5e9, 3.0e9, 6.0e9 };

		public static double DataRateEnumToDouble(DataRateE dataRate)
		{
			return DataRates[(int)dataRate];
		}

		/// <summary>
		/// DataRate3G gives "3.0 GBit/s", the text the procedure subsets are named with.
		/// </summary>
		public static string DataRateEnumToString(DataRateE dataRate)
		{
			return DataRateStrings[(int)dataRate];
		}

		public static DataRateE DataRateStringToEnum(string dataRate)
		{
			int index = Array.IndexOf(DataRateStrings, dataRate);
			if (index < 0)
				throw new ArgumentException("Unknown data rate '" + dataRate + "'.");
			return (DataRateE)index;
		}

		/// <summary>
		/// "UTD 1.6" gives UtdRevisionE.UTD_1_6.
		/// </summary>
		public static UtdRevisionE UtdRevisionStringToEnum(string utdRevision)
		{
			return (UtdRevisionE)Enum.Parse(typeof(UtdRevisionE), utdRevision.Replace(' ', '_').Replace('.', '_'));
		}
	}
}
