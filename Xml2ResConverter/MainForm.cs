/*
 * Collects three paths (global.res, the XML source and the output .res file) from command-line
 * arguments, typed text or file dialogs, and hands them to one Converter on each Convert click.
 * The conversion runs under a wait cursor. A true result opens a report dialog fed with the
 * converter's two log file names, and false shows a message box. Closing the form ends
 * Application.Run and so the program.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xml2ResConverter
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label labelXML;
		private System.Windows.Forms.TextBox textBoxXML;
		private System.Windows.Forms.Button buttonXML;
		private System.Windows.Forms.Label labelRes;
		private System.Windows.Forms.TextBox textBoxRes;
		private System.Windows.Forms.Button buttonRes;
		private System.Windows.Forms.Button buttonConvert;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonGlobalRes;
		private System.Windows.Forms.Label labelGlobalRes;
		private System.Windows.Forms.TextBox textBoxGlobalRes;
		private System.Windows.Forms.OpenFileDialog openFileDialogRes;
		private System.Windows.Forms.SaveFileDialog saveFileDialogRes;
		private System.Windows.Forms.OpenFileDialog openFileDialogXML;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Kept for the form's lifetime, so each click reuses it, and its log file names are
		/// overwritten by every Convert that gets as far as opening the log.
		/// </summary>
		private Converter converter = new Converter();

		/// <summary>
		/// Command-line arguments fill the path boxes in order: global.res, XML file, output
		/// resource file. Any that are missing leave their box empty.
		/// </summary>
		public MainForm(string [] sArgs)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if (sArgs.Length > 0)
				textBoxGlobalRes.Text = sArgs[0];
			if (sArgs.Length > 1)
				textBoxXML.Text = sArgs[1];
			if (sArgs.Length > 2)
				textBoxRes.Text = sArgs[2];
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.buttonRes = new System.Windows.Forms.Button();
      this.labelRes = new System.Windows.Forms.Label();
      this.textBoxRes = new System.Windows.Forms.TextBox();
      this.buttonXML = new System.Windows.Forms.Button();
      this.labelXML = new System.Windows.Forms.Label();
      this.textBoxXML = new System.Windows.Forms.TextBox();
      this.buttonConvert = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.openFileDialogRes = new System.Windows.Forms.OpenFileDialog();
      this.saveFileDialogRes = new System.Windows.Forms.SaveFileDialog();
      this.buttonGlobalRes = new System.Windows.Forms.Button();
      this.labelGlobalRes = new System.Windows.Forms.Label();
      this.textBoxGlobalRes = new System.Windows.Forms.TextBox();
      this.openFileDialogXML = new System.Windows.Forms.OpenFileDialog();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.buttonGlobalRes);
      this.groupBox1.Controls.Add(this.labelGlobalRes);
      this.groupBox1.Controls.Add(this.textBoxGlobalRes);
      this.groupBox1.Controls.Add(this.buttonRes);
      this.groupBox1.Controls.Add(this.labelRes);
      this.groupBox1.Controls.Add(this.textBoxRes);
      this.groupBox1.Controls.Add(this.buttonXML);
      this.groupBox1.Controls.Add(this.labelXML);
      this.groupBox1.Controls.Add(this.textBoxXML);
      this.groupBox1.Location = new System.Drawing.Point(8, 8);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(472, 176);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      // 
      // buttonRes
      // 
      this.buttonRes.Location = new System.Drawing.Point(424, 144);
      this.buttonRes.Name = "buttonRes";
      this.buttonRes.Size = new System.Drawing.Size(32, 20);
      this.buttonRes.TabIndex = 8;
      this.buttonRes.Text = "...";
      this.buttonRes.Click += new System.EventHandler(this.buttonRes_Click);
      // 
      // labelRes
      // 
      this.labelRes.Location = new System.Drawing.Point(16, 128);
      this.labelRes.Name = "labelRes";
      this.labelRes.Size = new System.Drawing.Size(400, 16);
      this.labelRes.TabIndex = 6;
      this.labelRes.Text = "Resource file:";
      // 
      // textBoxRes
      // 
      this.textBoxRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.textBoxRes.Location = new System.Drawing.Point(16, 144);
      this.textBoxRes.Name = "textBoxRes";
      this.textBoxRes.Size = new System.Drawing.Size(400, 22);
      this.textBoxRes.TabIndex = 7;
      this.textBoxRes.Text = "";
      // 
      // buttonXML
      // 
      this.buttonXML.Location = new System.Drawing.Point(424, 88);
      this.buttonXML.Name = "buttonXML";
      this.buttonXML.Size = new System.Drawing.Size(32, 20);
      this.buttonXML.TabIndex = 5;
      this.buttonXML.Text = "...";
      this.buttonXML.Click += new System.EventHandler(this.buttonXML_Click);
      // 
      // labelXML
      // 
      this.labelXML.Location = new System.Drawing.Point(16, 72);
      this.labelXML.Name = "labelXML";
      this.labelXML.Size = new System.Drawing.Size(400, 16);
      this.labelXML.TabIndex = 3;
      this.labelXML.Text = "XML file:";
      // 
      // textBoxXML
      // 
      this.textBoxXML.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.textBoxXML.Location = new System.Drawing.Point(16, 88);
      this.textBoxXML.Name = "textBoxXML";
      this.textBoxXML.Size = new System.Drawing.Size(400, 22);
      this.textBoxXML.TabIndex = 4;
      this.textBoxXML.Text = "";
      // 
      // buttonConvert
      // 
      this.buttonConvert.Location = new System.Drawing.Point(16, 200);
      this.buttonConvert.Name = "buttonConvert";
      this.buttonConvert.Size = new System.Drawing.Size(120, 32);
      this.buttonConvert.TabIndex = 1;
      this.buttonConvert.Text = "Convert";
      this.buttonConvert.Click += new System.EventHandler(this.buttonConvert_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(352, 200);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(120, 32);
      this.buttonCancel.TabIndex = 2;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // openFileDialogRes
      // 
      this.openFileDialogRes.DefaultExt = "xml";
      this.openFileDialogRes.Filter = "global.res|global.res";
      // 
      // saveFileDialogRes
      // 
      this.saveFileDialogRes.DefaultExt = "res";
      this.saveFileDialogRes.Filter = "Resource files (*.res)|*.res";
      // 
      // buttonGlobalRes
      // 
      this.buttonGlobalRes.Location = new System.Drawing.Point(424, 32);
      this.buttonGlobalRes.Name = "buttonGlobalRes";
      this.buttonGlobalRes.Size = new System.Drawing.Size(32, 20);
      this.buttonGlobalRes.TabIndex = 2;
      this.buttonGlobalRes.Text = "...";
      this.buttonGlobalRes.Click += new System.EventHandler(this.buttonGlobalRes_Click);
      // 
      // labelGlobalRes
      // 
      this.labelGlobalRes.Location = new System.Drawing.Point(16, 16);
      this.labelGlobalRes.Name = "labelGlobalRes";
      this.labelGlobalRes.Size = new System.Drawing.Size(400, 16);
      this.labelGlobalRes.TabIndex = 0;
      this.labelGlobalRes.Text = "global.res:";
      // 
      // textBoxGlobalRes
      // 
      this.textBoxGlobalRes.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.textBoxGlobalRes.Location = new System.Drawing.Point(16, 32);
      this.textBoxGlobalRes.Name = "textBoxGlobalRes";
      this.textBoxGlobalRes.Size = new System.Drawing.Size(400, 22);
      this.textBoxGlobalRes.TabIndex = 1;
      this.textBoxGlobalRes.Text = "";
      // 
      // openFileDialogXML
      // 
      this.openFileDialogXML.DefaultExt = "xml";
      this.openFileDialogXML.Filter = "XML files (*.xml)|*.xml";
      // 
      // MainForm
      // 
      this.AcceptButton = this.buttonConvert;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(488, 248);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonConvert);
      this.Controls.Add(this.groupBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "XML −> Resource Converter";
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string [] sArgs) 
		{
			// Application.Run shows the form and runs its message loop until the form closes.
			Application.Run(new MainForm(sArgs));
		}

		/// <summary>
		/// The filter only accepts a file named exactly global.res.
		/// </summary>
		private void buttonGlobalRes_Click(object sender, System.EventArgs e)
		{
			if (openFileDialogRes.ShowDialog() == DialogResult.OK)
				textBoxGlobalRes.Text = openFileDialogRes.FileName;
		}

		private void buttonXML_Click(object sender, System.EventArgs e)
		{
			if (openFileDialogXML.ShowDialog() == DialogResult.OK)
				textBoxXML.Text = openFileDialogXML.FileName;		
		}

		/// <summary>
		/// A save dialog is used so that a new output name can be chosen, and DefaultExt appends
		/// .res when the typed name has no extension.
		/// </summary>
		private void buttonRes_Click(object sender, System.EventArgs e)
		{
			if (saveFileDialogRes.ShowDialog() == DialogResult.OK)
				textBoxRes.Text = saveFileDialogRes.FileName;		
		}

		private void buttonConvert_Click(object sender, System.EventArgs e)
		{
			bool bOK;
			string sResIn, sXML, sResOut;
			
			// The wait cursor is restored when the using block ends, even if Convert throws.
			using (new Utilities.WaitCursor())
			{
				// Box texts go to Convert untrimmed. An empty global.res box makes Convert skip
				// the global.res check, so rows are no longer filtered against it.
				sResIn = textBoxGlobalRes.Text;
				sXML = textBoxXML.Text;
				sResOut = textBoxRes.Text;
		
				bOK = converter.Convert(sResIn, sXML, sResOut);
			}
			
			// Invalid IDs and hash conflicts do not make Convert return false, so they show up in
			// this report rather than in the failure box.
			if (bOK)
			{
				// Show report
				Lokatool.Controls.ReportDlg dlg = new Lokatool.Controls.ReportDlg();
				// The report is built from the two log files written by the last Convert call.
				string sUrl = "";
				dlg.ShowReport( sUrl, converter.TextLogfile, converter.HTMLLogfile);
				dlg.ShowDialog();
			}
			else
			{
				// Convert returns false when the XML file or the given global.res cannot be read,
				// or the .res file cannot be created.
				MessageBox.Show("Conversion failed!", Text);
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Escape also reaches this handler because the button is the form's CancelButton.
			// Closing the main form returns from Application.Run in Main.
			Close();
		}

	}
}
