/*
 * Component factory whose CreateInstance returns a new SataStation on every call.
 */
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Stations
{
    public class VFInstanceCreator : VFComponent
    {
        public override IVFComponentClass CreateInstance()
        { return new SataStation(); }
    }
}
