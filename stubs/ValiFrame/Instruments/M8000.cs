// Stand-ins for the M8000 J-BERT family (M8020A, M8040A) as devices: they keep what the code sets.
// The signal they generate is the bench's (SimulatedBench).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelbeRen.ValiFrame.Instruments
{
	public enum M8000OutTrigModeE
	{
		SampleClock,
		Pattern
	}

	public enum JBertSymbolFramePresetE
	{
		Framing99b,
		_64b66bTransitionDetection
	}

	public enum JBertCdrPeakingE
	{
		VeryLow,
		Low,
		Peak50MHz,
		High
	}

	public enum M8000CdrLoopSelectionE
	{
		LowFrequency,
		Narrowband,
		Type2,
		Type3,
		Unloop
	}

	public enum M8000CdrLoopOrderE
	{
		First,
		Second
	}

	public enum SignalPolarityType
	{
		NonInverted,
		Inverted
	}

	public interface IM8000IsiOutChannel
	{
		bool IsIsiAvailable();
	}

	/// <summary>
	/// An output of the generator: amplitude, offset and on/off.
	/// </summary>
	public class M8000OutChannel
	{
		public double Amplitude { get; private set; }

		public double Offset { get; private set; }

		public bool Output { get; private set; }

		public M8000OutTrigModeE TriggerMode { get; private set; }

		public void SetAmplitude(double amplitude) { Amplitude = amplitude; }

		public void SetOffset(double offset) { Offset = offset; }

		public void SetOutput(bool on) { Output = on; }

		public void SetOutputTriggerMode(M8000OutTrigModeE mode) { TriggerMode = mode; }
	}

	public class M8000DataOutChannel : M8000OutChannel, IM8000IsiOutChannel
	{
		readonly bool m_IsiOption;

		public M8000DataOutChannel(bool isiOption)
		{
			m_IsiOption = isiOption;
		}

		/// <summary>
		/// Whether the generator has the option that emulates ISI channels.
		/// </summary>
		public bool IsIsiAvailable()
		{
			return m_IsiOption;
		}
	}

	public abstract class VFAgM8000 : VFInstrument
	{
		readonly M8000DataOutChannel m_DataOut;
		readonly M8000OutChannel m_ClkOut = new M8000OutChannel();
		readonly M8000OutChannel m_TrigOut = new M8000OutChannel();

		protected VFAgM8000(string name, bool isiOption)
			: base(name)
		{
			m_model.Value = name;
			m_company.Value = "Keysight Technologies";
			m_DataOut = new M8000DataOutChannel(isiOption);
		}

		public JBertSymbolFramePresetE CodingConfiguration { get; private set; }

		public M8000DataOutChannel GetDataOutChannel(int index)
		{
			return m_DataOut;
		}

		public M8000OutChannel GetClkOutChannel()
		{
			return m_ClkOut;
		}

		public M8000OutChannel GetTrigOutChannel()
		{
			return m_TrigOut;
		}

		public void UpdateCurrentSequencesCodingConfiguration(JBertSymbolFramePresetE preset)
		{
			CodingConfiguration = preset;
		}
	}

	public class M8020A : VFAgM8000
	{
		public M8020A() : base("M8020A", true) { }
	}

	public class M8040A : VFAgM8000
	{
		public M8040A() : base("M8040A", false) { }
	}

	/// <summary>
	/// One point of an emulated ISI channel: the insertion loss at a frequency.
	/// </summary>
	public class M8000IsiPoint
	{
		public M8000IsiPoint(double frequency, double insertionLoss)
		{
			Frequency = frequency;
			InsertionLoss = insertionLoss;
		}

		public double Frequency { get; private set; }

		public double InsertionLoss { get; private set; }
	}

	public static class M8000IsiPointFactory
	{
		/// <summary>
		/// Throws ArgumentOutOfRangeException for a point the generator cannot emulate: a
		/// frequency outside 1 to 16 GHz or a loss outside -30 to 0 dB.
		/// </summary>
		public static M8000IsiPoint Create(double frequency, double insertionLoss)
		{
			if (frequency < 1e9 || frequency > 16e9)
				throw new ArgumentOutOfRangeException("frequency", frequency, "The frequency must be between 1 and 16 GHz.");
			if (insertionLoss < -30 || insertionLoss > 0)
				throw new ArgumentOutOfRangeException("insertionLoss", insertionLoss, "The insertion loss must be between -30 and 0 dB.");
			return new M8000IsiPoint(frequency, insertionLoss);
		}
	}

	/// <summary>
	/// An ISI channel the generator emulates, given by insertion loss points. Channels with the
	/// same points are equal.
	/// </summary>
	public class M8000IsiChannel
	{
		readonly List<M8000IsiPoint> m_Points;

		public M8000IsiChannel(IEnumerable<M8000IsiPoint> points)
		{
			m_Points = points.ToList();
		}

		/// <summary>
		/// A channel of one point answers every index with that point.
		/// </summary>
		M8000IsiPoint Point(int index)
		{
			return m_Points[Math.Min(index, m_Points.Count - 1)];
		}

		public double GetFrequency(int index)
		{
			return Point(index).Frequency;
		}

		public double GetInsertionLoss(int index)
		{
			return Point(index).InsertionLoss;
		}

		/// <summary>
		/// The largest loss of the channel.
		/// </summary>
		public double MaxInsertionLoss
		{
			get { return m_Points.Min(p => p.InsertionLoss); }
		}

		public override bool Equals(object obj)
		{
			M8000IsiChannel other = obj as M8000IsiChannel;
			return other != null && ToString() == other.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		/// <summary>
		/// "3 GHz: -6 dB", points separated by ';'.
		/// </summary>
		public override string ToString()
		{
			return string.Join("; ", m_Points.Select(p => (p.Frequency / 1e9).ToString("0.###", CultureInfo.InvariantCulture) + " GHz: " + p.InsertionLoss.ToString("0.##", CultureInfo.InvariantCulture) + " dB"));
		}

		/// <summary>
		/// Reads the text ToString gives; null when the text is no channel.
		/// </summary>
		public static M8000IsiChannel Parse(string text)
		{
			try
			{
				return new M8000IsiChannel(text.Split(';').Select(p =>
				{
					string[] parts = p.Split(':');
					return M8000IsiPointFactory.Create(double.Parse(parts[0].Replace("GHz", ""), CultureInfo.InvariantCulture) * 1e9, double.Parse(parts[1].Replace("dB", ""), CultureInfo.InvariantCulture));
				}));
			}
			catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is ArgumentOutOfRangeException)
			{
				return null;
			}
		}
	}

	public class OnePointM8000IsiChannel : M8000IsiChannel
	{
		public OnePointM8000IsiChannel(M8000IsiPoint point)
			: base(new[] { point })
		{
		}
	}

	/// <summary>
	/// The standard SATA channels, one per data rate: the loss at the rate's frequency.
	/// </summary>
	public static class SataCustomChannel
	{
		static readonly double[] Frequencies = { 1.5e9, 3.0e9, 6.0e9 };
		static readonly double[] Losses = { -4.0, -6.0, -9.0 };

		/// <summary>
		/// dataRate is the SATA data rate, 0 to 2 from 1.5 to 6 Gbit/s.
		/// </summary>
		public static M8000IsiChannel GetSataCustomChannel(Enum dataRate)
		{
			int index = Convert.ToInt32(dataRate);
			return new OnePointM8000IsiChannel(M8000IsiPointFactory.Create(Frequencies[index], Losses[index]));
		}
	}
}
