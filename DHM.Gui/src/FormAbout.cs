/*
 * A fixed-size About dialog whose label gives the program's name, its assembly version and the
 * height-model formats it converts, with an OK button that closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DHM
{
	/// <summary>
	/// Names the program and its version.
	/// </summary>
	public class FormAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAbout;
		private System.Windows.Forms.Button comClose;

		public FormAbout()
		{
			InitializeComponent();
			// The version comes from the metadata of the assembly that holds this form, so it
			// changes with each build of that assembly.
			lblAbout.Text = "DHM convertor\nVersion " + Assembly.GetExecutingAssembly().GetName().Version +
				"\n\nConverts height models between XYZ, GML, SHAPE, ESRI ASCII GRID and TIFF.";
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblAbout = new System.Windows.Forms.Label();
			this.comClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAbout
			// 
			this.lblAbout.Location = new System.Drawing.Point(8, 8);
			this.lblAbout.Name = "lblAbout";
			this.lblAbout.Size = new System.Drawing.Size(336, 80);
			this.lblAbout.TabIndex = 0;
			// 
			// comClose
			// 
			this.comClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.comClose.Location = new System.Drawing.Point(256, 96);
			this.comClose.Name = "comClose";
			this.comClose.Size = new System.Drawing.Size(88, 32);
			this.comClose.TabIndex = 1;
			this.comClose.Text = "OK";
			this.comClose.Click += new System.EventHandler(this.comClose_Click);
			// 
			// FormAbout
			// 
			this.AcceptButton = this.comClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 136);
			this.Controls.Add(this.comClose);
			this.Controls.Add(this.lblAbout);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormAbout";
			this.Text = "About";
			this.ResumeLayout(false);
		}
		#endregion

		private void comClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
