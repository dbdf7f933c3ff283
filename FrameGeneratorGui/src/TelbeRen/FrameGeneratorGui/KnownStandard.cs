namespace TelbeRen.FrameGeneratorGui
{
    /// <summary>
    /// One entry of KnownStandards.
    /// </summary>
    internal struct KnownStandard
    {
        internal string CommandLineSwitch { get; set; }

        internal string Name { get; set; }

        internal string DllFileName { get; set; }
    }
}
