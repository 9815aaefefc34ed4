/*
 * A fixed-size dialog with five public labels, for a file name and for an extent and a cell
 * heading each with text, plus a Close button. The form leaves every label empty, so the caller
 * must set the texts before showing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DHM
{
	/// <summary>
	/// Shows the summary of a DHM that FormMain fills in: file, extent and grid or point count.
	/// </summary>
	public class FormInfo : System.Windows.Forms.Form
	{
		/// <summary>
		/// Public so that the caller can set each label's Text directly.
		/// </summary>
		public System.Windows.Forms.Label lblFileName;
		public System.Windows.Forms.Label lblDHMinfoExtHeader;
		public System.Windows.Forms.Label lblDHMinfoExt;
		public System.Windows.Forms.Label lblDHMinfoCelHeader;
		public System.Windows.Forms.Label lblDHMinfoCel;
		private System.Windows.Forms.Button comClose;

		public FormInfo()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblFileName = new System.Windows.Forms.Label();
			this.lblDHMinfoExtHeader = new System.Windows.Forms.Label();
			this.lblDHMinfoExt = new System.Windows.Forms.Label();
			this.lblDHMinfoCelHeader = new System.Windows.Forms.Label();
			this.lblDHMinfoCel = new System.Windows.Forms.Label();
			this.comClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFileName
			// 
			this.lblFileName.Location = new System.Drawing.Point(8, 8);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(464, 32);
			this.lblFileName.TabIndex = 0;
			// 
			// lblDHMinfoExtHeader
			// 
			this.lblDHMinfoExtHeader.Location = new System.Drawing.Point(8, 48);
			this.lblDHMinfoExtHeader.Name = "lblDHMinfoExtHeader";
			this.lblDHMinfoExtHeader.Size = new System.Drawing.Size(464, 16);
			this.lblDHMinfoExtHeader.TabIndex = 1;
			// 
			// lblDHMinfoExt
			// 
			this.lblDHMinfoExt.Location = new System.Drawing.Point(24, 68);
			this.lblDHMinfoExt.Name = "lblDHMinfoExt";
			this.lblDHMinfoExt.Size = new System.Drawing.Size(448, 48);
			this.lblDHMinfoExt.TabIndex = 2;
			// 
			// lblDHMinfoCelHeader
			// 
			this.lblDHMinfoCelHeader.Location = new System.Drawing.Point(8, 124);
			this.lblDHMinfoCelHeader.Name = "lblDHMinfoCelHeader";
			this.lblDHMinfoCelHeader.Size = new System.Drawing.Size(464, 16);
			this.lblDHMinfoCelHeader.TabIndex = 3;
			// 
			// lblDHMinfoCel
			// 
			this.lblDHMinfoCel.Location = new System.Drawing.Point(24, 144);
			this.lblDHMinfoCel.Name = "lblDHMinfoCel";
			this.lblDHMinfoCel.Size = new System.Drawing.Size(448, 48);
			this.lblDHMinfoCel.TabIndex = 4;
			// 
			// comClose
			// 
			this.comClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.comClose.Location = new System.Drawing.Point(384, 200);
			this.comClose.Name = "comClose";
			this.comClose.Size = new System.Drawing.Size(88, 32);
			this.comClose.TabIndex = 5;
			this.comClose.Text = "Close";
			this.comClose.Click += new System.EventHandler(this.comClose_Click);
			// 
			// FormInfo
			// 
			this.AcceptButton = this.comClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 240);
			this.Controls.Add(this.comClose);
			this.Controls.Add(this.lblDHMinfoCel);
			this.Controls.Add(this.lblDHMinfoCelHeader);
			this.Controls.Add(this.lblDHMinfoExt);
			this.Controls.Add(this.lblDHMinfoExtHeader);
			this.Controls.Add(this.lblFileName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormInfo";
			this.Text = "DHM Info";
			this.ResumeLayout(false);
		}
		#endregion

		private void comClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
