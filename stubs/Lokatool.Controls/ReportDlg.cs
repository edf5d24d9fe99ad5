// Stand-in for the Lokatool.Controls library, the control library of another program, which no
// registry serves: the report window that Xml2ResConverter opens after a conversion. It shows
// the text log and names the HTML log; it has no web view.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Lokatool.Controls
{
	public class ReportDlg : Form
	{
		private TextBox textBoxReport = new TextBox();
		private Label labelHtml = new Label();
		private Button buttonClose = new Button();

		public ReportDlg()
		{
			Text = "Report";
			ClientSize = new Size(480, 320);

			textBoxReport.Multiline = true;
			textBoxReport.ReadOnly = true;
			textBoxReport.ScrollBars = ScrollBars.Both;
			textBoxReport.Bounds = new Rectangle(8, 8, 464, 240);

			labelHtml.Bounds = new Rectangle(8, 256, 464, 16);

			buttonClose.Text = "Close";
			buttonClose.DialogResult = DialogResult.OK;
			buttonClose.Bounds = new Rectangle(352, 280, 120, 32);

			Controls.Add(textBoxReport);
			Controls.Add(labelHtml);
			Controls.Add(buttonClose);
			AcceptButton = buttonClose;
			CancelButton = buttonClose;
		}

		public void ShowReport(string url, string textLogFile, string htmlLogFile)
		{
			textBoxReport.Text = File.ReadAllText(textLogFile);
			labelHtml.Text = "HTML report: " + htmlLogFile;
		}
	}
}
