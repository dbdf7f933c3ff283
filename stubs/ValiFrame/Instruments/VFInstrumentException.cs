// Stand-in for the ValiFrame instrument layer: the exception drivers raise for instrument faults.
using System;

namespace TelbeRen.ValiFrame.Instruments
{
	public class VFInstrumentException : Exception
	{
		public VFInstrumentException(string message)
			: base(message)
		{
		}

		public VFInstrumentException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
