// Stand-in for the ValiFrame framework: helpers for enums, resources and numbers.
using System;
using System.IO;
using System.Reflection;
using TelbeRen.ValiFrame.Base.Helpers;

namespace TelbeRen.ValiFrame.Base.Helpers
{
	public enum RoundingDirectionE
	{
		Up,
		Down
	}
}

namespace TelbeRen.ValiFrame.Base
{
	public enum SignalTypeE
	{
		Voltage,
		Power
	}

	public enum ScaleType
	{
		Linear,
		Logarithmic
	}

	/// <summary>
	/// Decimal rounds the sweep points to a number of decimals; Normal to significant digits.
	/// </summary>
	public enum RoundingTypeE
	{
		Decimal,
		Normal
	}

	public static class VFUtilities
	{
		/// <summary>
		/// Throws ArgumentException for text that names no value of T.
		/// </summary>
		public static T ParseEnum<T>(string text) where T : struct
		{
			return (T)Enum.Parse(typeof(T), text);
		}

		/// <summary>
		/// Reads a text resource embedded in the assembly of the given type.
		/// </summary>
		public static string GetStringFromEmbeddedResource(Type type, string resourceName)
		{
			using (Stream stream = type.Assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					throw new FileNotFoundException("Embedded resource '" + resourceName + "' not found in " + type.Assembly.GetName().Name + ".");
				using (StreamReader reader = new StreamReader(stream))
					return reader.ReadToEnd();
			}
		}
	}

	public static class VFFileSystem
	{
		/// <summary>
		/// Deletes the folder with everything in it.
		/// </summary>
		public static void DeleteDirectory(string path)
		{
			Directory.Delete(path, true);
		}
	}

	public static class VFMath
	{
		public static double Round(double value, int digits)
		{
			return Math.Round(value, digits);
		}

		public static double Round(double value, int digits, MidpointRounding mode)
		{
			return Math.Round(value, digits, mode);
		}

		/// <summary>
		/// Rounds up or down to the given number of decimals; -11.9874 up to 3 gives -11.987.
		/// </summary>
		public static double Round(double value, int digits, RoundingDirectionE direction)
		{
			double factor = Math.Pow(10, digits);
			double scaled = Math.Round(value * factor, 9);
			return (direction == RoundingDirectionE.Up ? Math.Ceiling(scaled) : Math.Floor(scaled)) / factor;
		}

		public static double FactorToDecibel(double factor, SignalTypeE signalType)
		{
			return (signalType == SignalTypeE.Voltage ? 20 : 10) * Math.Log10(factor);
		}

		public static double DecibelToFactor(double decibel, SignalTypeE signalType)
		{
			return Math.Pow(10, decibel / (signalType == SignalTypeE.Voltage ? 20 : 10));
		}
	}
}
