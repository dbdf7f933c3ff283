// Stand-in for the ValiFrame instrument layer: one output channel of a frame generator.
namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// A channel sends with its own levels, or with the levels of its LS (low-speed) generator.
	/// </summary>
	public class FrameGeneratorChannel
	{
		public FrameGeneratorChannel(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public OutputLevels OutputLevels { get; } = new OutputLevels();

		public OutputLevels LsGenOutputLevels { get; } = new OutputLevels();

		public override string ToString()
		{
			return Name;
		}
	}
}
