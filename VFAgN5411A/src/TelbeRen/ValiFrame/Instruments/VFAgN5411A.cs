using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
    public class VFAgN5411A : VFDvdFramework
    {
        public VFAgN5411A() : base("N5411B")
        {
            m_model.Value = "N5411B";
            m_company.Value = "Agilent Technologies";
            SetSupportedRevisions(RevisionE.LastTested);
        }

        enum RevisionE
        {
            /// <summary>
            /// Only this application revision is declared through SetSupportedRevisions.
            /// </summary>
            [RevisionAttribute("1.86.0.0")]
            LastTested
        }

        protected override string ApplicationNameForStartCommand
        {
            get { return "N5411B SATA6G Test App"; }
        }

        protected override string ApplicationNameExpectedRemoteResponse
        {
            // Differs from the start name above: the start command and the expected remote
            // response are separate strings, so changing one does not change the other.
            get { return "SATA6G Test"; } 
        }
    }

    public class VFInstanceCreator : VFComponent
    {
        public override IVFComponentClass CreateInstance()
        {
            return new VFAgN5411A();
        }
    }
}
