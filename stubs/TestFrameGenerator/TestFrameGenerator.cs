// Stand-in for TestFrameGenerator.dll, the plug-in library of the Frame Generator Test
// Environment ("-test"): a plain frame generator with four channels that keeps what it is set to.
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments.TestEnvironment
{
	public class TestFrameGenerator : FrameGenerator
	{
		public TestFrameGenerator()
		{
			for (int i = 1; i <= 4; i++)
			{
				FrameGeneratorChannel channel = new FrameGeneratorChannel("Channel " + i);
				channel.OutputLevels.SetLevels(0.4, 0.0);
				channel.LsGenOutputLevels.SetLevels(0.4, 0.0);
				Channels.Add(channel);
			}
		}
	}

	public class VFInstanceCreator : VFComponent
	{
		public override IVFComponentClass CreateInstance()
		{
			return new TestFrameGenerator();
		}
	}
}
