/*
 * Entry point that hands the command-line arguments to Program.Start for product group K1.
 */
using System;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.FrameGeneratorGui
{
	static class Launcher
	{
		[STAThread]
		static void Main(string[] args)
		{
			Program.Start(ProductGroupE.K1, args);
		}
	}
}
