// Stand-in for the ValiFrame framework: the user interaction of a program with windows.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;

namespace ValiFrame.GUI
{
	/// <summary>
	/// Asks in message boxes, and shows a connection as its diagram in a dialog.
	/// </summary>
	public class VisualUserInteraction : IUserInteraction
	{
		public UserInteraction.ResultE ShowMessage(string message, string title, UserInteraction.OptionsE options, UserInteraction.IconE icon, UserInteraction.DefaultOptionE defaultOption)
		{
			// Options, icons and answers carry the names of the message box's buttons, icons and
			// results.
			UserInteraction.ResultE[] answers = UserInteraction.Answers(options);
			int defaultAnswer = defaultOption == UserInteraction.DefaultOptionE.RecommendedButton ? answers.Length - 1 : Math.Min((int)defaultOption, answers.Length - 1);
			DialogResult result = MessageBox.Show(message, title,
				(MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), options.ToString()),
				(MessageBoxIcon)Enum.Parse(typeof(MessageBoxIcon), icon.ToString()),
				defaultAnswer == 0 ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2);
			return (UserInteraction.ResultE)Enum.Parse(typeof(UserInteraction.ResultE), result.ToString());
		}

		public UserInteraction.ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title, string message, string helpText, bool showCancel)
		{
			using (Form dialog = new Form { Text = title, ClientSize = new Size(640, 480), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, ShowInTaskbar = false })
			{
				PictureBox diagram = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
				if (connection.ImageFile != null && File.Exists(connection.ImageFile))
					diagram.Image = Image.FromFile(connection.ImageFile);
				FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
				Button okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK };
				buttons.Controls.Add(okButton);
				dialog.AcceptButton = okButton;
				if (showCancel)
				{
					Button cancelButton = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };
					buttons.Controls.Add(cancelButton);
					dialog.CancelButton = cancelButton;
				}
				// The diagram goes in first, so it fills what the text and the buttons leave.
				dialog.Controls.Add(diagram);
				dialog.Controls.Add(new Label { Dock = DockStyle.Top, Height = 64, Text = connection.Name + Environment.NewLine + message + Environment.NewLine + helpText });
				dialog.Controls.Add(buttons);
				DialogResult result = dialog.ShowDialog(owner);
				if (diagram.Image != null)
					diagram.Image.Dispose();
				return result == DialogResult.OK ? UserInteraction.ResultE.OK : UserInteraction.ResultE.Cancel;
			}
		}
	}
}
