/*
 * Lets the user choose the SATA station's data generator, error detector, BIST control mode and
 * power switch, and writes each choice straight into the station passed to the constructor. The
 * constructor fills the drop-down lists, and UpdatePanel later shows the station's current values
 * and instrument photos. Each SelectionChangeCommitted handler turns the chosen text back into a
 * value, stores it on the station and calls UpdatePanel. The generator and detector handlers also
 * adjust the other setting so the pair stays matched. The station is the only state, so whatever
 * the handlers store is what the panel shows next.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Sequence;
using SataProduct = TelbeRen.ValiFrame.SerialBusProducts.SataProduct;

namespace TelbeRen.ValiFrame.Stations
{
    public partial class ConfigurationPanel : IConfigurationPanel
    {
        readonly SataStation m_Station;

        public ConfigurationPanel(VFStation station)
        {
            // The `as` cast gives null for a station that is not a SataStation, and the first use
            // of m_Station a few lines below would then throw.
            m_Station = station as SataStation;

            // Must run before the lists are filled, because it creates the combo boxes.
            InitializeComponent();
            SetVisibleGeneratorTypes();
            SetVisibleErrorDetectorTypes();

            // Items show enum names with underscores turned into spaces. The handler uses
            // SpaceToUnderscore to turn the chosen text back into a name that ParseEnum accepts.
            BistControlComboBox.Items.Add(UnderscoreToSpace(SataProduct.RxTestBistControlE.Automated));
            BistControlComboBox.Items.Add(UnderscoreToSpace(SataProduct.RxTestBistControlE.NoAutomatedBist));
            BistControlComboBox.Items.Add(UnderscoreToSpace(SataProduct.RxTestBistControlE.Manual));

            InitializePowerSwitchList();
            // Without the Synaccess feature the list holds only "Manual", so the stored type is
            // forced to match it.
            if (!VFFeatureManager.Instance.FeatureAvailable(VFFeatureE.Synaccess))
            {
                m_Station.PowerSwitchType = "Manual"; // Fall Back to Manual if we don't have the feature
            }
        }

        private void SetVisibleGeneratorTypes()
        {
            // M8020A is always offered, and M8040A is added only for product group K1.
            DataGeneratorComboBox.Items.Add(UnderscoreToSpace(SataProduct.DataGeneratorE.M8020A));
            if (m_Station.IsProductGroupK1())
            {
                DataGeneratorComboBox.Items.Add(UnderscoreToSpace(SataProduct.DataGeneratorE.M8040A));
            }
        }

        private void SetVisibleErrorDetectorTypes()
        {
            ErrorDetectorComboBox.Items.Add(UnderscoreToSpace(SataProduct.ErrorDetectorE.M8020A));
            if (m_Station.IsProductGroupK1())
            {
                ErrorDetectorComboBox.Items.Add(UnderscoreToSpace(SataProduct.ErrorDetectorE.M8040A));
            }
            // No scope is offered as detector: the product has no error detector for one, and its
            // OnCreate refuses it.
        }

        private void InitializePowerSwitchList()
        {
            // "Manual" always comes first. The station's own switch names are added as they are,
            // without underscore conversion, and the handler stores them back as plain text.
            PowerSwitchComboBox.Items.Add("Manual");
            if (VFFeatureManager.Instance.FeatureAvailable(VFFeatureE.Synaccess))
            {
                PowerSwitchComboBox.Items.AddRange(m_Station.PowerSwitchTypes.ToArray());
            }
        }

        /// <summary>
        /// Example: the box is 213x103 at Y=121 and the image is 1000x500. The ratio is 0.5, the
        /// new height is Round(106.5)=107, and the new Y is 121+103-107=117, so the bottom edge
        /// stays at 224 while the width stays 213. Any generator type other than the two cases
        /// throws NotSupportedException.
        /// </summary>
        public override void UpdatePanel()
        {
            ////// Resize images and fit correctly into picture boxes
            // 1. Remember dimensions and location of generator picturebox.
            int dataGeneratorWidthOld = DataGeneratorPictureBox.Size.Width;
            int dataGeneratorHeightOld = DataGeneratorPictureBox.Size.Height;
            int dataGeneratorLocationX = DataGeneratorPictureBox.Location.X;
            int dataGeneratorLocationYOld = DataGeneratorPictureBox.Location.Y;
            // 2. Update the image to get new dimensions
            switch (m_Station.DataGeneratorType)
            {
                case SataProduct.DataGeneratorE.M8020A:
                    DataGeneratorPictureBox.Image = GetImage(Path.Combine("Instruments", "Photographic", "M8000.png"));
                    break;
                case SataProduct.DataGeneratorE.M8040A:
                    DataGeneratorPictureBox.Image = GetImage(Path.Combine("Instruments", "Photographic", "M8040A.png"));
                    break;
                default:
                    throw new NotSupportedException();
            }
            // 3. Calculate new height
            double aspectRatioGenerator = ((double)DataGeneratorPictureBox.Image.Height / (double)DataGeneratorPictureBox.Image.Width);
            // AwayFromZero rounds an exact .5 upward, where the default banker's rounding could
            // round it down.
            int dataGeneratorHeightNew = (int)Math.Round(dataGeneratorWidthOld * aspectRatioGenerator, MidpointRounding.AwayFromZero);
            // 4. Resize generator picturebox
            DataGeneratorPictureBox.Size = new System.Drawing.Size(dataGeneratorWidthOld, dataGeneratorHeightNew);
            // 5. Calculate generator vertical location for new height
            int dataGeneratorLocationYNew = dataGeneratorLocationYOld + dataGeneratorHeightOld - dataGeneratorHeightNew;
            // 6. Relocate generator picturebox
            DataGeneratorPictureBox.Location = new System.Drawing.Point(dataGeneratorLocationX, dataGeneratorLocationYNew);
            // 7. Size and location of scope picturebox is fixed. Update only image. 
            ScopePictureBox.Image = GetImage(Path.Combine("Instruments", "Photographic", "UXR0134A.png"));

            // These lines run after the picture update, so the lists show the station's values,
            // including any pairing a handler has just corrected.
            DataGeneratorComboBox.Text = UnderscoreToSpace(m_Station.DataGeneratorType);
            ErrorDetectorComboBox.Text = UnderscoreToSpace(m_Station.ErrorDetectorType);
            BistControlComboBox.Text = UnderscoreToSpace(m_Station.BistControl);
            PowerSwitchComboBox.Text = m_Station.PowerSwitchType;
        }

        private Bitmap GetImage(string imageName)
        {
            // The image name is resolved under the images directory for
            // ProgramInformation.Standard.
            string picturePath = Path.Combine(VFDirectories.Images(ProgramInformation.Standard), imageName);

            return TryGetImage(picturePath);
        }

        private void DataGeneratorComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SpaceToUnderscore undoes the conversion that was applied when the items were added,
            // so the text parses back to its enum member.
            m_Station.DataGeneratorType = VFUtilities.ParseEnum<SataProduct.DataGeneratorE>(SpaceToUnderscore(DataGeneratorComboBox.Text));
            // The generator and the error detector must be the same M8000 or M8040 family. An
            // Oscilloscope detector pairs with either generator, so it is left unchanged.
            if (m_Station.DataGeneratorType == SataProduct.DataGeneratorE.M8020A &&
                m_Station.ErrorDetectorType == SataProduct.ErrorDetectorE.M8040A)
            {
                m_Station.ErrorDetectorType = SataProduct.ErrorDetectorE.M8020A;
            }
            else if (m_Station.DataGeneratorType == SataProduct.DataGeneratorE.M8040A &&
                     m_Station.ErrorDetectorType == SataProduct.ErrorDetectorE.M8020A)
            {
                m_Station.ErrorDetectorType = SataProduct.ErrorDetectorE.M8040A;
            }
            UpdatePanel();
        }

        private void ErrorDetectorComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // If the chosen detector is M8020A or M8040A, the generator is switched to match it.
            // Oscilloscope leaves the generator as it is, and any other value throws.
            m_Station.ErrorDetectorType = VFUtilities.ParseEnum<SataProduct.ErrorDetectorE>(SpaceToUnderscore(ErrorDetectorComboBox.Text));
            switch (m_Station.ErrorDetectorType)
            {
                case SataProduct.ErrorDetectorE.M8020A:
                    m_Station.DataGeneratorType = SataProduct.DataGeneratorE.M8020A;
                    break;
                case SataProduct.ErrorDetectorE.M8040A:
                    m_Station.DataGeneratorType = SataProduct.DataGeneratorE.M8040A;
                    break;
                case SataProduct.ErrorDetectorE.Oscilloscope:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            UpdatePanel();
        }

        private void RxBistControlComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Only the BIST setting changes here, and no other station value depends on it.
            m_Station.BistControl = VFUtilities.ParseEnum<SataProduct.RxTestBistControlE>(SpaceToUnderscore(BistControlComboBox.Text));
            UpdatePanel();
        }

        private void PowerSwitchComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Stored as plain text, since the power switch names are not enum values.
            m_Station.PowerSwitchType = PowerSwitchComboBox.Text;
            UpdatePanel();
        }

        private string UnderscoreToSpace(Enum value)
        {
            return UnderscoreToSpace(value.ToString());
        }

        private string UnderscoreToSpace(string value)
        {
            // Replaces every underscore, not only the first one.
            return value.Replace('_', ' ');
        }

        private string SpaceToUnderscore(string value)
        {
            return value.Replace(' ', '_');
        }
    }
}
