using System;
using System.Linq;
using System.Windows.Forms;

using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    /// <summary>
    /// The "Configure DUT" dialog: the SATA type, generation, interface and spec version of the
    /// DUT, and the way to its parameters. OK writes the four values to the product; Cancel leaves
    /// them as they were.
    /// </summary>
    public partial class ConfigureDialog : Form
    {
        private readonly SataProduct m_Product;

        public ConfigureDialog(SataProduct product)
        {
            InitializeComponent();
            m_Product = product;

            SataTypeComboBox.Items.AddRange(Enum.GetNames(typeof(UutTypeE)));
            GenerationComboBox.Items.AddRange(Enum.GetNames(typeof(GenerationE)));
            InterfaceComboBox.Items.AddRange(Enum.GetNames(typeof(InterfaceE)));
            // The spec version is stored as text, "UTD 1.6" for UtdRevisionE.UTD_1_6.
            SpecVersionComboBox.Items.AddRange(Enum.GetNames(typeof(UtdRevisionE)).Select(name => name.Replace("UTD_", "UTD ").Replace('_', '.')).ToArray());

            SataTypeComboBox.Text = GetSetting("SATA Type").Value;
            GenerationComboBox.Text = GetSetting("SATA Generation").Value;
            InterfaceComboBox.Text = GetSetting("SATA Interface").Value;
            SpecVersionComboBox.Text = GetSetting("SATA Spec Version").Value;
        }

        /// <summary>
        /// The SATA type chosen in the dialog, which the parameters dialog shows its settings for
        /// before it is written to the product.
        /// </summary>
        public UutTypeE ProductType
        {
            get { return VFUtilities.ParseEnum<UutTypeE>(SataTypeComboBox.Text); }
        }

        private VFString GetSetting(string name)
        {
            return (VFString)m_Product.ProductInfo.ProductProperties[name];
        }

        private void ParametersButton_Click(object sender, EventArgs e)
        {
            using (ParametersDialog parametersDialog = new ParametersDialog(this, m_Product))
            {
                parametersDialog.ShowDialog(this);
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            GetSetting("SATA Type").Value = SataTypeComboBox.Text;
            GetSetting("SATA Generation").Value = GenerationComboBox.Text;
            GetSetting("SATA Interface").Value = InterfaceComboBox.Text;
            GetSetting("SATA Spec Version").Value = SpecVersionComboBox.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
