// Stand-in for the ValiFrame framework: the dialog that reports an error with its details.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelbeRen.ValiFrame.Base.ExceptionHandling
{
	/// <summary>
	/// Shows a message above the exception's details; Ctrl+C copies both to the clipboard.
	/// </summary>
	public class ErrorDialog : Form
	{
		readonly string m_Details;

		ErrorDialog(string title, string message, Exception exception)
		{
			m_Details = message + Environment.NewLine + Environment.NewLine + exception;
			Text = title;
			ClientSize = new Size(560, 320);
			StartPosition = FormStartPosition.CenterParent;
			Button okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			// Added first, so the details take the room the message and the button leave.
			Controls.Add(new TextBox { Text = exception.ToString(), Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill });
			Controls.Add(okButton);
			Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 48, Padding = new Padding(4) });
			AcceptButton = okButton;
			CancelButton = okButton;
			// A focused text box would take Ctrl+C for its own selection.
			ActiveControl = okButton;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.C))
			{
				Clipboard.SetText(m_Details);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		public static void ShowError(IWin32Window owner, string title, string message, Exception exception)
		{
			using (ErrorDialog dialog = new ErrorDialog(title, message, exception))
				dialog.ShowDialog(owner);
		}
	}
}
