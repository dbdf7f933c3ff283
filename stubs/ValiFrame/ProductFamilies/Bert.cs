// Stand-in for the ValiFrame serial bus family: the BERT base of a product's generator side and
// the time service it waits with.
using System;
using System.Diagnostics;
using System.Threading;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily
{
	public interface ITimeService
	{
		/// <summary>
		/// Waits for the duration; false when an abort ended the wait early.
		/// </summary>
		bool Sleep(TimeSpan duration);
	}

	public class RealTimeService : ITimeService
	{
		readonly Func<bool> m_AbortRequested;

		RealTimeService(Func<bool> abortRequested)
		{
			m_AbortRequested = abortRequested;
		}

		/// <summary>
		/// A time service whose waits end when abortRequested turns true.
		/// </summary>
		public static ITimeService GetAbortable(Func<bool> abortRequested)
		{
			return new RealTimeService(abortRequested);
		}

		public bool Sleep(TimeSpan duration)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.Elapsed < duration)
			{
				if (m_AbortRequested())
					return false;
				Thread.Sleep(TimeSpan.FromMilliseconds(Math.Min(50, Math.Max(0, (duration - watch.Elapsed).TotalMilliseconds))));
			}
			return true;
		}
	}

	/// <summary>
	/// The generator a product stresses the DUT with.
	/// </summary>
	public class Bert
	{
		protected readonly FrameGenerator m_BaseFrameGenerator;

		protected readonly ITimeService m_TimeService;

		public Bert(FrameGenerator frameGenerator, ITimeService timeService)
		{
			m_BaseFrameGenerator = frameGenerator;
			m_TimeService = timeService;
		}
	}
}
