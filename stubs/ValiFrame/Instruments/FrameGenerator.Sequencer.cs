// Stand-in for the ValiFrame frame generator layer: the sequencer and analyzer members of a
// frame generator. A generator without them says so.
using System;

namespace TelbeRen.ValiFrame.Instruments
{
	public enum AnalyzerState
	{
		Locked,
		Unlocked
	}

	public abstract partial class FrameGenerator
	{
		/// <summary>
		/// Whether the analyzer is synchronized to the data it receives.
		/// </summary>
		public virtual AnalyzerState GetAnalyzerState()
		{
			throw new NotSupportedException(GetType().Name + " has no analyzer.");
		}

		/// <summary>
		/// The sequencer block being played.
		/// </summary>
		public virtual int GetSequencerState()
		{
			throw new NotSupportedException(GetType().Name + " has no sequencer.");
		}

		public virtual void RestartSequencer()
		{
			throw new NotSupportedException(GetType().Name + " has no sequencer.");
		}

		public virtual void BreakSequencerLoop()
		{
			throw new NotSupportedException(GetType().Name + " has no sequencer.");
		}
	}
}
