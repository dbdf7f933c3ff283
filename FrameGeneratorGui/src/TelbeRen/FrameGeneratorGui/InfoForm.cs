using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.FrameGeneratorGui
{
    public partial class InfoForm : Form
    {
        XmlDocument m_InfoDocument;
        IApplicationControl m_ApplicationControl;

        public InfoForm(IApplicationControl applicationControl)
        {
            InitializeComponent();
            m_ApplicationControl = applicationControl;
            try
            {
                m_InfoDocument = new XmlDocument();
                // With no resolver, DTDs or entities that the file refers to are not fetched.
                m_InfoDocument.XmlResolver = null;
                // The pages lie in the standard's program folder, in a file named after the standard.
                string path = Path.Combine(VFDirectories.ProgramFiles(ProgramInformation.Standard), ProgramInformation.Standard + "_Infodialog.xml");
                // A load failure leaves the document empty, so the later XPath lookups return null
                // instead of throwing.
                m_InfoDocument.Load(path);
            }
            catch
            { /* ignore load errors */ }
        }

        void SetLinkLabelContent(LinkLabel linkLabel, string content)
        {
            List<int> linkIndices = new List<int>();
            List<int> linkLengths = new List<int>();
            List<string> linkData = new List<string>();

            VFVersion v = ProgramInformation.Version;
            // Major 3 and Minor 5 give 3.05. A non-release build appends its build type name, and
            // any comment is appended directly after it.
            string versionString = v.Major.ToString("0") + "." + v.Minor.ToString("0#");
            if (v.BuildType != BuildTypeE.Release)
                versionString += v.BuildType.ToString();
            if (!string.IsNullOrEmpty(v.Comment))
                versionString += v.Comment;
            string copyrightString = m_ApplicationControl.GetApplicationInfo().Copyright;

            content = Regex.Replace(content, @"\$\$version\$\$", versionString, RegexOptions.Multiline);
            content = Regex.Replace(content, @"\$\$date\$\$", v.BuildDateTime.ToString("yyyy-MM-dd"), RegexOptions.Multiline);
            content = Regex.Replace(content, @"\$\$copyright\$\$", copyrightString, RegexOptions.Multiline);


            // Matches $text$target$, where group 1 is the text shown and group 2 is the page name
            // kept as link data. The search restarts from the beginning after each replacement,
            // and this ends because each replacement removes that match's dollar signs.
            Regex linkDataRegex = new Regex(@"\$([a-zA-Z0-9_]+)\$([a-zA-Z0-9_]+)\$", RegexOptions.Multiline);
            Match match = linkDataRegex.Match(content);
            while ((match != null) && match.Success)
            {
                if (match.Success && (match.Groups.Count >= 3))
                {
                    linkIndices.Add(match.Index);
                    linkLengths.Add(match.Groups[1].Value.Length);
                    linkData.Add(match.Groups[2].Value);
                    // Do the actual replace in the string
                    content = content.Remove(match.Index, match.Length).Insert(match.Index, match.Groups[1].Value);
                }
                match = linkDataRegex.Match(content);
            }
            // The text is set before the links are added, since each link is a character range of
            // the final text.
            linkLabel.Text = content;
            linkLabel.Links.Clear();
            for (int i = 0; i < linkIndices.Count; i++)
                linkLabel.Links.Add(linkIndices[i], linkLengths[i], linkData[i]);
        }

        private void InfoForm_Load(object sender, EventArgs e)
        {
            this.TitleLabel.Text = ProgramInformation.Name;
            // Caps the auto-sized label's width at the panel width minus a scroll bar so the text
            // wraps. The unbounded height lets the panel scroll vertically.
            InfoLabel.MaximumSize = new Size(InfoLabelPanel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth, Int32.MaxValue);

            string startItemName = "default";
            // Takes the name of the first item that has a default child element; without one, a
            // page named default is looked up.
            XmlNode Node = m_InfoDocument.SelectSingleNode("/infodialog/item[default]/name");
            if (Node != null)
                startItemName = Node.InnerText;

            InfoLabel_LinkClicked(sender, new LinkLabelLinkClickedEventArgs(new LinkLabel.Link(0, 0, startItemName)));
        }

        private void InfoLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Resets the scroll position so each new page starts at its top left.
            InfoLabelPanel.HorizontalScroll.Value = 0;
            InfoLabelPanel.VerticalScroll.Value = 0;

            if (e.Link.LinkData is string)
            {
                string sLinkData = e.Link.LinkData as string;
                XmlNode Node = m_InfoDocument.SelectSingleNode("/infodialog/item[name=\"" + sLinkData + "\"]/contents");
                string contents = "Information file corrupted or missing";
                if (Node != null)
                    contents = Node.InnerText;

                // Tricky bit
                // Look for "$...$" anchors in the anchor/text and replace
                // Support $$<tag>$$ to insert version, date and copyright

                SetLinkLabelContent(InfoLabel, contents);
            }
        }
    }
}
