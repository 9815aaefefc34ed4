/*
 * Provides the main window of a converter that reads an elevation model from an XYZ or GML file
 * into a DEM object and writes it out as XYZ, GML, shape, ESRI ASCII grid or TIFF. Each combo box
 * item holds two things: a type code, which is its text before the first space, and a file
 * pattern, which is its text in parentheses. These feed the type lookups and the file dialog
 * filters. The Info and Convert handlers share one DEM instance and read into it only when it is
 * not loaded yet or inFileChanged is set. checkEnableConvertInfo sets that flag and enables the
 * buttons only for an existing input path, and Convert only when an output path is also given.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.IO;

namespace DHM
{
	public class FormMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button comConvert;
		private System.Windows.Forms.TextBox txtFileIn;
		private System.Windows.Forms.Label lblFileIn;
		private System.Windows.Forms.Button btnSelectFileIn;
		private System.Windows.Forms.Label lblFileOut;
		private System.Windows.Forms.TextBox txtFileOut;
		private System.Windows.Forms.Button btnSelectFileOut;
		private System.Windows.Forms.Button comCancel;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Button comInfo;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ComboBox comboBoxDataTypeIn;
		private System.Windows.Forms.ComboBox comboBoxDataTypeOut;
		private System.Windows.Forms.Label labelDataTypeIn;
		private System.Windows.Forms.Label labelDataTypeOut;
		/// <summary>
		/// Set by every checkEnableConvertInfo call and cleared only after a successful read, so a
		/// changed path or a failed read makes the next Info or Convert read the input again.
		/// </summary>
		private bool inFileChanged; 
		/// <summary>
		/// Name of the input type used in warning messages; "???" when the selected item maps to no
		/// known type.
		/// </summary>
		private string inDataTypeName;
		private DEM.demOutputDataTypes	outDataType;
		private DEM.demInputDataTypes	inDataType;
		/// <summary>
		/// Single model shared by Info and Convert; once read it is reused until inFileChanged is
		/// set, and the no-data settings a TIFF conversion puts on it are kept between conversions.
		/// </summary>
		private DEM						inDem	= new DEM();
		private System.Windows.Forms.Label labConstantValue;
		private System.Windows.Forms.Label labelMeter;
		private System.Windows.Forms.CheckBox checkBoxReplaceNoData;
		private System.Windows.Forms.ComboBox comboNodataReplaceMethods;
		private System.Windows.Forms.NumericUpDown numUpDownReplaceValue;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button buttonAbout;
		private System.Windows.Forms.Label labReplaceWith;

		public FormMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs before the combo boxes are filled; both text boxes are still empty, so both
			// action buttons start disabled.
			checkEnableConvertInfo();

			comboBoxDataTypeIn.Items.Add("XYZ (*.txt;*.xyz;*.dat;*.pnt)");
			comboBoxDataTypeIn.Items.Add("GML (*.gml)");
			comboBoxDataTypeOut.Items.Add("XYZ (*.xyz)");
			comboBoxDataTypeOut.Items.Add("GML (*.gml)");
			comboBoxDataTypeOut.Items.Add("SHAPE (*.shp)");
			comboBoxDataTypeOut.Items.Add("ESRIASCIIGRID (*.asc)");
			comboBoxDataTypeOut.Items.Add("TIFF (*.tif)");
			comboNodataReplaceMethods.Items.Add("File Mean");
			comboNodataReplaceMethods.Items.Add("Constant Value");

			// Setting SelectedIndex raises the SelectedIndexChanged handlers, which fill
			// inDataType, inDataTypeName and outDataType; index 1 selects GML input and index 0
			// XYZ output, so the type fields are set before any button can be used.
			comboBoxDataTypeIn.SelectedIndex	= 1;
			comboBoxDataTypeOut.SelectedIndex	= 0;
			comboNodataReplaceMethods.SelectedIndex	= 0;

			inFileChanged = true;
			// XYZ is the selected output, so the no-data replacement controls, which only apply to
			// TIFF, start hidden.
			hideShowReplaceControle(true);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.comConvert = new System.Windows.Forms.Button();
			this.txtFileIn = new System.Windows.Forms.TextBox();
			this.lblFileIn = new System.Windows.Forms.Label();
			this.btnSelectFileIn = new System.Windows.Forms.Button();
			this.lblFileOut = new System.Windows.Forms.Label();
			this.txtFileOut = new System.Windows.Forms.TextBox();
			this.btnSelectFileOut = new System.Windows.Forms.Button();
			this.comCancel = new System.Windows.Forms.Button();
			this.lblStatus = new System.Windows.Forms.Label();
			this.comInfo = new System.Windows.Forms.Button();
			this.comboBoxDataTypeIn = new System.Windows.Forms.ComboBox();
			this.comboBoxDataTypeOut = new System.Windows.Forms.ComboBox();
			this.labelDataTypeIn = new System.Windows.Forms.Label();
			this.labelDataTypeOut = new System.Windows.Forms.Label();
			this.checkBoxReplaceNoData = new System.Windows.Forms.CheckBox();
			this.comboNodataReplaceMethods = new System.Windows.Forms.ComboBox();
			this.labReplaceWith = new System.Windows.Forms.Label();
			this.labConstantValue = new System.Windows.Forms.Label();
			this.numUpDownReplaceValue = new System.Windows.Forms.NumericUpDown();
			this.labelMeter = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.buttonAbout = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numUpDownReplaceValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// comConvert
			// 
			this.comConvert.Enabled = false;
			this.comConvert.Location = new System.Drawing.Point(256, 128);
			this.comConvert.Name = "comConvert";
			this.comConvert.Size = new System.Drawing.Size(104, 32);
			this.comConvert.TabIndex = 0;
			this.comConvert.Text = "Convert DHM";
			this.comConvert.Click += new System.EventHandler(this.comConvert_Click);
			// 
			// txtFileIn
			// 
			this.txtFileIn.Location = new System.Drawing.Point(8, 40);
			this.txtFileIn.Name = "txtFileIn";
			this.txtFileIn.Size = new System.Drawing.Size(168, 20);
			this.txtFileIn.TabIndex = 1;
			this.txtFileIn.TextChanged += new System.EventHandler(this.txtFileIn_TextChanged);
			// 
			// lblFileIn
			// 
			this.lblFileIn.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFileIn.Location = new System.Drawing.Point(8, 16);
			this.lblFileIn.Name = "lblFileIn";
			this.lblFileIn.Size = new System.Drawing.Size(168, 16);
			this.lblFileIn.TabIndex = 2;
			this.lblFileIn.Text = "Input File:";
			// 
			// btnSelectFileIn
			// 
			this.btnSelectFileIn.Location = new System.Drawing.Point(184, 40);
			this.btnSelectFileIn.Name = "btnSelectFileIn";
			this.btnSelectFileIn.Size = new System.Drawing.Size(64, 20);
			this.btnSelectFileIn.TabIndex = 3;
			this.btnSelectFileIn.Text = "Browse...";
			this.btnSelectFileIn.Click += new System.EventHandler(this.btnSelectFileIn_Click);
			// 
			// lblFileOut
			// 
			this.lblFileOut.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFileOut.Location = new System.Drawing.Point(256, 16);
			this.lblFileOut.Name = "lblFileOut";
			this.lblFileOut.Size = new System.Drawing.Size(160, 24);
			this.lblFileOut.TabIndex = 4;
			this.lblFileOut.Text = "Output File:";
			// 
			// txtFileOut
			// 
			this.txtFileOut.Location = new System.Drawing.Point(256, 40);
			this.txtFileOut.Name = "txtFileOut";
			this.txtFileOut.Size = new System.Drawing.Size(168, 20);
			this.txtFileOut.TabIndex = 5;
			this.txtFileOut.TextChanged += new System.EventHandler(this.txtFileOut_TextChanged);
			// 
			// btnSelectFileOut
			// 
			this.btnSelectFileOut.Location = new System.Drawing.Point(432, 40);
			this.btnSelectFileOut.Name = "btnSelectFileOut";
			this.btnSelectFileOut.Size = new System.Drawing.Size(64, 20);
			this.btnSelectFileOut.TabIndex = 6;
			this.btnSelectFileOut.Text = "Browse...";
			this.btnSelectFileOut.Click += new System.EventHandler(this.btnSelectFileOut_Click);
			// 
			// comCancel
			// 
			this.comCancel.Location = new System.Drawing.Point(376, 128);
			this.comCancel.Name = "comCancel";
			this.comCancel.Size = new System.Drawing.Size(96, 32);
			this.comCancel.TabIndex = 7;
			this.comCancel.Text = "Exit";
			this.comCancel.Click += new System.EventHandler(this.comCancel_Click);
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(16, 168);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(440, 16);
			this.lblStatus.TabIndex = 8;
			// 
			// comInfo
			// 
			this.comInfo.Location = new System.Drawing.Point(120, 128);
			this.comInfo.Name = "comInfo";
			this.comInfo.Size = new System.Drawing.Size(96, 32);
			this.comInfo.TabIndex = 9;
			this.comInfo.Text = "DHM Info";
			this.comInfo.Click += new System.EventHandler(this.comInfo_Click);
			// 
			// comboBoxDataTypeIn
			// 
			this.comboBoxDataTypeIn.Location = new System.Drawing.Point(8, 80);
			this.comboBoxDataTypeIn.Name = "comboBoxDataTypeIn";
			this.comboBoxDataTypeIn.Size = new System.Drawing.Size(168, 21);
			this.comboBoxDataTypeIn.TabIndex = 10;
			this.comboBoxDataTypeIn.SelectedIndexChanged += new System.EventHandler(this.comboBoxDataTypeIn_SelectedIndexChanged);
			// 
			// comboBoxDataTypeOut
			// 
			this.comboBoxDataTypeOut.Location = new System.Drawing.Point(256, 80);
			this.comboBoxDataTypeOut.Name = "comboBoxDataTypeOut";
			this.comboBoxDataTypeOut.Size = new System.Drawing.Size(168, 21);
			this.comboBoxDataTypeOut.TabIndex = 11;
			this.comboBoxDataTypeOut.SelectedIndexChanged += new System.EventHandler(this.comboBoxDataTypeOut_SelectedIndexChanged);
			// 
			// labelDataTypeIn
			// 
			this.labelDataTypeIn.Location = new System.Drawing.Point(8, 64);
			this.labelDataTypeIn.Name = "labelDataTypeIn";
			this.labelDataTypeIn.Size = new System.Drawing.Size(144, 16);
			this.labelDataTypeIn.TabIndex = 12;
			this.labelDataTypeIn.Text = "Data Type:";
			// 
			// labelDataTypeOut
			// 
			this.labelDataTypeOut.Location = new System.Drawing.Point(256, 64);
			this.labelDataTypeOut.Name = "labelDataTypeOut";
			this.labelDataTypeOut.Size = new System.Drawing.Size(144, 16);
			this.labelDataTypeOut.TabIndex = 13;
			this.labelDataTypeOut.Text = "Data Type:";
			// 
			// checkBoxReplaceNoData
			// 
			this.checkBoxReplaceNoData.Location = new System.Drawing.Point(504, 112);
			this.checkBoxReplaceNoData.Name = "checkBoxReplaceNoData";
			this.checkBoxReplaceNoData.Size = new System.Drawing.Size(120, 16);
			this.checkBoxReplaceNoData.TabIndex = 14;
			this.checkBoxReplaceNoData.Text = "Replace NODATA";
			this.checkBoxReplaceNoData.CheckedChanged += new System.EventHandler(this.checkBoxReplaceNoData_CheckedChanged);
			// 
			// comboNodataReplaceMethods
			// 
			this.comboNodataReplaceMethods.Location = new System.Drawing.Point(520, 136);
			this.comboNodataReplaceMethods.Name = "comboNodataReplaceMethods";
			this.comboNodataReplaceMethods.Size = new System.Drawing.Size(96, 21);
			this.comboNodataReplaceMethods.TabIndex = 15;
			this.comboNodataReplaceMethods.SelectedIndexChanged += new System.EventHandler(this.comboNodataReplaceMethods_SelectedIndexChanged);
			// 
			// labReplaceWith
			// 
			this.labReplaceWith.Location = new System.Drawing.Point(480, 138);
			this.labReplaceWith.Name = "labReplaceWith";
			this.labReplaceWith.Size = new System.Drawing.Size(40, 16);
			this.labReplaceWith.TabIndex = 16;
			this.labReplaceWith.Text = "With:";
			// 
			// labConstantValue
			// 
			this.labConstantValue.Location = new System.Drawing.Point(480, 162);
			this.labConstantValue.Name = "labConstantValue";
			this.labConstantValue.Size = new System.Drawing.Size(40, 16);
			this.labConstantValue.TabIndex = 17;
			this.labConstantValue.Text = "Value: ";
			// 
			// numUpDownReplaceValue
			// 
			this.numUpDownReplaceValue.DecimalPlaces = 2;
			this.numUpDownReplaceValue.Increment = new System.Decimal(new int[] {
																					1,
																					0,
																					0,
																					131072});
			this.numUpDownReplaceValue.Location = new System.Drawing.Point(520, 160);
			this.numUpDownReplaceValue.Maximum = new System.Decimal(new int[] {
																				  1000000,
																				  0,
																				  0,
																				  0});
			this.numUpDownReplaceValue.Minimum = new System.Decimal(new int[] {
																				  1000000,
																				  0,
																				  0,
																				  -2147483648});
			this.numUpDownReplaceValue.Name = "numUpDownReplaceValue";
			this.numUpDownReplaceValue.Size = new System.Drawing.Size(72, 20);
			this.numUpDownReplaceValue.TabIndex = 18;
			// 
			// labelMeter
			// 
			this.labelMeter.Location = new System.Drawing.Point(592, 162);
			this.labelMeter.Name = "labelMeter";
			this.labelMeter.Size = new System.Drawing.Size(40, 16);
			this.labelMeter.TabIndex = 19;
			this.labelMeter.Text = "meter";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(504, 16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(120, 72);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 20;
			this.pictureBox1.TabStop = false;
			// 
			// buttonAbout
			// 
			this.buttonAbout.Location = new System.Drawing.Point(8, 128);
			this.buttonAbout.Name = "buttonAbout";
			this.buttonAbout.Size = new System.Drawing.Size(96, 32);
			this.buttonAbout.TabIndex = 21;
			this.buttonAbout.Text = "About...";
			this.buttonAbout.Click += new System.EventHandler(this.buttonAbout_Click);
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(630, 188);
			this.Controls.Add(this.buttonAbout);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.labelMeter);
			this.Controls.Add(this.numUpDownReplaceValue);
			this.Controls.Add(this.labConstantValue);
			this.Controls.Add(this.labReplaceWith);
			this.Controls.Add(this.comboNodataReplaceMethods);
			this.Controls.Add(this.checkBoxReplaceNoData);
			this.Controls.Add(this.labelDataTypeOut);
			this.Controls.Add(this.labelDataTypeIn);
			this.Controls.Add(this.comboBoxDataTypeOut);
			this.Controls.Add(this.comboBoxDataTypeIn);
			this.Controls.Add(this.comInfo);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.comCancel);
			this.Controls.Add(this.btnSelectFileOut);
			this.Controls.Add(this.txtFileOut);
			this.Controls.Add(this.lblFileOut);
			this.Controls.Add(this.btnSelectFileIn);
			this.Controls.Add(this.lblFileIn);
			this.Controls.Add(this.txtFileIn);
			this.Controls.Add(this.comConvert);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormMain";
			this.Text = "VELTENOR DHM convertor";
			((System.ComponentModel.ISupportInitialize)(this.numUpDownReplaceValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop until this form closes, which ends the program.
			Application.Run(new FormMain());
		}

		private void btnSelectFileIn_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDlg	= new OpenFileDialog();
			
			fileDlg.Title			= "Select input DHM file";
			// The filter is built from the currently selected input type, so the dialog offers
			// that type's extensions.
			fileDlg.Filter			= makeFileFilter(comboBoxDataTypeIn.SelectedItem.ToString());
			// Index 1 is the first filter pair, the type's own extensions, rather than All Files.
			fileDlg.FilterIndex		= 1;
			fileDlg.Multiselect		= false;
			fileDlg.CheckFileExists	= true;
			fileDlg.RestoreDirectory = false;
			if ( fileDlg.ShowDialog() == DialogResult.OK )
			{
				txtFileIn.Text		= fileDlg.FileName;
				inFileChanged		= true;
			}
			// Runs even when the dialog is cancelled, re-checking whatever path is already in the
			// box.
			checkEnableConvertInfo();
		}

		private void btnSelectFileOut_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog fileDlg	= new SaveFileDialog();
			
			fileDlg.Title			= "Select output DHM file";
			fileDlg.Filter			= makeFileFilter(comboBoxDataTypeOut.SelectedItem.ToString());
			fileDlg.FilterIndex		= 1;
			fileDlg.OverwritePrompt	= true;
			fileDlg.RestoreDirectory = false;
			if ( fileDlg.ShowDialog() == DialogResult.OK )
			{
				txtFileOut.Text		= fileDlg.FileName;
			}
			checkEnableConvertInfo();
		}

		// construct file dialog file filter
		private string makeFileFilter(string dataType){
			// For "XYZ (*.txt;*.xyz;*.dat;*.pnt)" startPos is 5 and ext becomes
			// "*.txt;*.xyz;*.dat;*.pnt", giving "DHM Datafiles
			// (*.txt;*.xyz;*.dat;*.pnt)|*.txt;*.xyz;*.dat;*.pnt|All Files (*.*)|*.*". Text without
			// both parentheses gives Substring a negative length, and it throws.
			int	startPos	= dataType.IndexOf('(')+1;
			int len			= dataType.IndexOf(')') - startPos;
			string ext		= dataType.Substring(startPos,len);
			return "DHM Datafiles (" + ext + ")|" + ext + "|All Files (*.*)|*.*";
		}


		// get DEM output data type from out dataset selector
		private DEM.demOutputDataTypes getOutDataType(string dataTypeString) {
			// The code is the trimmed text before the first space, so "ESRIASCIIGRID (*.asc)"
			// gives "ESRIASCIIGRID"; text with no space makes IndexOf return -1 and Substring
			// throw. ToUpper makes the match case-insensitive.
			string dataTypeCode		= dataTypeString.Trim();
			dataTypeCode			= dataTypeCode.Substring(0,dataTypeCode.IndexOf(' '));
			switch (dataTypeCode.ToUpper()) {
			case "ESRIASCIIGRID":
				return DEM.demOutputDataTypes.ESRIASCIIGRID;
			case "GML":
				return DEM.demOutputDataTypes.GML;
			case "SHAPE":
				return DEM.demOutputDataTypes.SHAPE;
			case "TIFF":
				return DEM.demOutputDataTypes.TIFF;
			case "XYZ":
				return DEM.demOutputDataTypes.XYZ;
			// Unmatched codes are mapped to DEMODTundefined, which comConvert_Click rejects
			// before it reads anything.
			default:
				return DEM.demOutputDataTypes.DEMODTundefined;
			}
		}

		// get DEM input data type from input dataset selector
		private DEM.demInputDataTypes getInDataType(string dataTypeString) {
			// Parses the item text the same way as getOutDataType; only XYZ and GML are recognised
			// for input.
			string dataTypeCode		= dataTypeString.Trim();
			dataTypeCode			= dataTypeCode.Substring(0,dataTypeCode.IndexOf(' '));
			if ( dataTypeCode.ToUpper() == "XYZ" ) {
				return DEM.demInputDataTypes.XYZ;
			}  else if ( dataTypeCode.ToUpper() == "GML"){
				return DEM.demInputDataTypes.GML;
			} else return DEM.demInputDataTypes.DEMIDTundefined;
		}

		private void comCancel_Click(object sender, System.EventArgs e)
		{
			// Closing the main form ends Application.Run and with it the program.
			Close();	
		}


		private void txtFileOut_TextChanged(object sender, System.EventArgs e)
		{
			checkEnableConvertInfo();
		}

		private void txtFileIn_TextChanged(object sender, System.EventArgs e)
		{
			checkEnableConvertInfo();
		}

		private void checkEnableConvertInfo() 	{
			// Every call marks the input as changed, so an edit to either path, even the output
			// one, makes the next Info or Convert read the input again.
			inFileChanged			= true;
			if ( txtFileIn.Text == "")
			{
				comInfo.Enabled		= false;
				comConvert.Enabled	= false;
			}
			else if ( File.Exists(txtFileIn.Text))
			{
				comInfo.Enabled		= true;
				comConvert.Enabled	= true;
			}
			else
			{
				// A path that does not exist is cleared once the input box no longer has the
				// focus, so a path can be typed. Clearing it raises TextChanged again, which lands
				// in the empty-text branch above and disables both buttons.
				if ( !txtFileIn.Focused )
				{
					MessageBox.Show("Input file " + txtFileIn.Text + " does not exist!");
					txtFileIn.Text		= "";
				}
				comInfo.Enabled		= false;
				comConvert.Enabled	= false;
			}
			// Info needs only the input; Convert also needs a non-empty output path, whose
			// existence is not checked since it is a file to be written.
			if ( txtFileOut.Text == "" )
			{
				comConvert.Enabled			= false;
			}
		}

		private void comConvert_Click(object sender, System.EventArgs e)
		{
			// Disabling the whole form blocks further clicks while the conversion runs on the UI
			// thread; each early return re-enables it, and the finally block also covers
			// exceptions.
			Enabled						= false;
			// The type fields come from the combo box handlers; an item that parsed to no known
			// type stops here before any file is touched.
			if ( (inDataType == DEM.demInputDataTypes.DEMIDTundefined) ||
				(outDataType == DEM.demOutputDataTypes.DEMODTundefined) )
			{
				MessageBox.Show("Unknown datatype","Error",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Warning);
				Enabled				= true;
				return;
			}
			try 
			{
				int				result;
				// The model is read only when it is not loaded yet or a path changed since the
				// last successful read; otherwise the already loaded data is written again.
				if ((!inDem.isLoaded) || inFileChanged) 
				{
					// A non-zero result from checkInputData or the read and write methods means
					// failure; lblStatus is passed by reference so the DEM methods can update the
					// status label.
					if ( inDem.checkInputData(txtFileIn.Text, inDataType) != 0 )
					{
						MessageBox.Show("Input file seems to be an invalid " + 
							inDataTypeName + " file!", "Invalid Dataset", 
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
						Enabled		= true;
						return;
					}
					if (inDataType == DEM.demInputDataTypes.XYZ) {
						result	= inDem.readFromXYZ(txtFileIn.Text, ref lblStatus);
					} else if (inDataType == DEM.demInputDataTypes.GML) {
						result	= inDem.readFromGML(txtFileIn.Text, ref lblStatus);
					} else {
						MessageBox.Show("Input datatype " + inDataTypeName +
							" not supported yet!", "Wrong Datatype", 
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
						Enabled		= true;
						return;
					}
					if (result != 0)
					{
						MessageBox.Show("Failed to read input dataset", 
							"Input Read Failed",  MessageBoxButtons.OK,
							MessageBoxIcon.Warning);
						Enabled		= true;
						return;
					}
					inFileChanged	= false;
				}
				// GML, ESRI ASCII grid and TIFF output need a gridded model; XYZ and shape output
				// also accept scattered points.
				if (outDataType == DEM.demOutputDataTypes.GML)
				{
					if (!inDem.isGridded)
					{
						MessageBox.Show("Cannot convert non gridded DEM to GML!",
							"Wrong DHM type", MessageBoxButtons.OK, 
							MessageBoxIcon.Warning);
						Enabled	= true;
						return;
					}
					result	= inDem.writeToGML(txtFileOut.Text,ref lblStatus);
				} 
				else if (outDataType == DEM.demOutputDataTypes.XYZ)
				{
					result	= inDem.writeToXYZ(txtFileOut.Text,ref lblStatus);
				} 
				else if (outDataType == DEM.demOutputDataTypes.SHAPE)
				{
					result	= inDem.writeToSHAPE(txtFileOut.Text,ref lblStatus);
				} 
				else if ( outDataType == DEM.demOutputDataTypes.ESRIASCIIGRID)
				{
					if ( ! inDem.isGridded)
					{
						MessageBox.Show("Cannot convert non gridded DEM to ESRI ASCII Grid!",
							"Wrong DHM type", MessageBoxButtons.OK, 
							MessageBoxIcon.Warning);
						Enabled	= true;
						return;
					}
					result	= inDem.writeToESRIASCIIGRID(txtFileOut.Text,ref lblStatus);
				}
				else if ( outDataType == DEM.demOutputDataTypes.TIFF)
				{
					if ( ! inDem.isGridded)
					{
						MessageBox.Show("Cannot convert non gridded DEM to TIFF Format!",
							"Wrong DHM type", MessageBoxButtons.OK, 
							MessageBoxIcon.Warning);
						Enabled	= true;
						return;
					}
					// Replacement is set on inDem only for TIFF output. SelectedIndex 0 is File
					// Mean and 1 is Constant Value. The constant comes from the up-down control,
					// which ranges from -1000000 to 1000000 with two decimals.
					if (checkBoxReplaceNoData.Checked)
					{
						if (comboNodataReplaceMethods.SelectedIndex == 0)
						{
							inDem.noDataReplaceMethod	= DEM.nodataReplaceMethod.MEAN;
						} 
						else if (comboNodataReplaceMethods.SelectedIndex == 1)
						{
							inDem.noDataReplaceMethod	= DEM.nodataReplaceMethod.VALUE;
							inDem.noDataReplaceValue	= (double)numUpDownReplaceValue.Value;
						}
					} 
					else
					{
						inDem.noDataReplaceMethod	= DEM.nodataReplaceMethod.NONE;
					}
					result	= inDem.writeToTIFF(txtFileOut.Text,ref lblStatus);
				}
				else
				{
					MessageBox.Show("Output datatype "+ outDataType + " not supported (yet)!",
						"Wrong Datatype", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					Enabled				= true;
					return;
				}
				if (result != 0)
				{
					MessageBox.Show("Failed to write output dataset " + 
						txtFileOut.Text, "Conversion Failed",  MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					Enabled				= true;
					return;
				}
				// Shows the output name without folder or extension plus the type, so an output
				// path ending in dem.tif appears as "dem (TIFF)".
				MessageBox.Show(txtFileIn.Text + " converted to " + Path.GetFileNameWithoutExtension(txtFileOut.Text) + " ("
					+ outDataType + ")!","Conversion done...",
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Information );
			} 
			catch (System.OutOfMemoryException) 
			{
				// OutOfMemoryException has to be caught before the general Exception clause; both
				// clear any status text the read or write left behind.
				MessageBox.Show("Insufficient memory available for this conversion",
					"Conversion failed!", System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Warning);
				lblStatus.Text			= "";
				return;
			}
			catch (Exception ee)
			{
				MessageBox.Show("Encountered problem while converting file" + System.Environment.NewLine +
					ee.Message, "Conversion failed!",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Warning);
				lblStatus.Text			= "";
				return;
			}
			finally
			{
				Enabled	= true;
			}
		}

		private void comInfo_Click(object sender, System.EventArgs e)
		{
			int						result;
			// A new info window is created on each click and shown modeless, so several can be
			// open at once.
			FormInfo				frmDHMinfo	= new FormInfo();
			NumberFormatInfo		nfi			= new NumberFormatInfo();

			// A decimal point is forced so numbers read the same under any culture; with "F2" a
			// value of 1234.5 shows as 1234.50.
			nfi.NumberDecimalSeparator			= ".";
			// Same load sequence as comConvert_Click, but the form stays enabled while reading.
			if ((!inDem.isLoaded) || inFileChanged) 
			{
				if ( inDem.checkInputData(txtFileIn.Text, inDataType) != 0 )
				{
					MessageBox.Show("Input file seems to be an invalid " + 
						inDataTypeName + " file!", "Invalid Dataset", 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				if (inDataType == DEM.demInputDataTypes.XYZ) {
					result	= inDem.readFromXYZ(txtFileIn.Text, ref lblStatus);
				} else if (inDataType == DEM.demInputDataTypes.GML) {
					result	= inDem.readFromGML(txtFileIn.Text, ref lblStatus);
				} else {
					MessageBox.Show("Input datatype " + inDataTypeName +
						" not supported yet!", "Wrong Datatype", 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				if (result != 0)
				{
					MessageBox.Show("Failed to read input dataset", 
						"Input Read Failed",  MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					return;
				}
				inFileChanged	= false;
			}
			frmDHMinfo.lblFileName.Text				=	"File: " + txtFileIn.Text;
			frmDHMinfo.lblDHMinfoExtHeader.Text		=	"Summary of DHM specifications - data extent:";
			frmDHMinfo.lblDHMinfoExt.Text			=	"Xmin = " + inDem.xMin.ToString("F2",nfi) + 
														" Xmax = " + inDem.xMax.ToString("F2",nfi) + "\n";
			frmDHMinfo.lblDHMinfoExt.Text			+=	"Ymin = " + inDem.yMin.ToString("F2",nfi) + 
														" Ymax = " + inDem.yMax.ToString("F2",nfi) + "\n";
			frmDHMinfo.lblDHMinfoExt.Text			+=	"Zmin = " + inDem.zMin.ToString("F2",nfi) + 
														" Zmax = " + inDem.zMax.ToString("F2",nfi) + 
														" Zmean = " + inDem.zMean.ToString("F2",nfi) + "\n";
			if ( inDem.isGridded )
			{
				frmDHMinfo.lblDHMinfoCelHeader.Text	+=	"Gridded DHM:";
				frmDHMinfo.lblDHMinfoCel.Text			=	"Rows = " + inDem.nRows.ToString() + 
														" Columns = " + inDem.nColumns.ToString() + "\n";
				// Cell sizes use the general format, so they are shown without a fixed number of
				// decimals.
				frmDHMinfo.lblDHMinfoCel.Text			+=	"Celsize X = " + inDem.celSizeX.ToString(nfi) + 
														" Celsize Y = " + inDem.celSizeY.ToString(nfi) + "\n";
			}
			else
			{
				frmDHMinfo.lblDHMinfoCelHeader.Text	=	"Non gridded DHM:";
				frmDHMinfo.lblDHMinfoCel.Text			=	"Number of points = " + inDem.nPoints.ToString() + "\n";
			}
			// The NODATA line is added for gridded and non-gridded models alike.
			frmDHMinfo.lblDHMinfoCel.Text			+=	"NODATA value: " + inDem.NODATA.ToString("F2",nfi);
			frmDHMinfo.Show();
		}

		private void comboBoxDataTypeIn_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The type is parsed from the item text, so the strings added in the constructor must
			// keep the "CODE (patterns)" form.
			inDataType				=	getInDataType(comboBoxDataTypeIn.SelectedItem.ToString());
			if ( inDataType == DEM.demInputDataTypes.XYZ ) 
			{
				inDataTypeName		=	"XYZ";
			} 
			else if ( inDataType == DEM.demInputDataTypes.GML ) 
			{
				inDataTypeName		=	"GML";
			}
			else
			{
				inDataTypeName		=	"???";
			}
			// The path is cleared because a file chosen with the old filter may not match the new
			// type. checkEnableConvertInfo then disables the buttons and marks the input changed.
			txtFileIn.TextChanged	-=	new EventHandler(this.txtFileIn_TextChanged);
			txtFileIn.Text			=	"";
			txtFileIn.TextChanged	+=	new EventHandler(this.txtFileIn_TextChanged);
			checkEnableConvertInfo();
		}

		private void comboBoxDataTypeOut_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// TIFF is the only output that shows the no-data replacement controls;
			// hideShowReplaceControle takes true to hide them.
			outDataType				=	getOutDataType(comboBoxDataTypeOut.SelectedItem.ToString());
			if ( outDataType == DEM.demOutputDataTypes.TIFF ) {
				hideShowReplaceControle(false);
			} else {
				hideShowReplaceControle(true);
			}

			// Cleared with TextChanged detached, as for the input box, and checked once below; the
			// empty output path then disables Convert.
			txtFileOut.TextChanged	-=	new EventHandler(this.txtFileOut_TextChanged);
			txtFileOut.Text			=	"";
			txtFileOut.TextChanged	+=	new EventHandler(this.txtFileOut_TextChanged);
			checkEnableConvertInfo();

		}

		/// <summary>
		/// Passing true hides all six replacement controls; false shows the check box, then only
		/// the controls that its state and the selected method call for.
		/// </summary>
		private void hideShowReplaceControle(bool hide){
			if (hide) {
				labConstantValue.Hide();
				labelMeter.Hide();
				checkBoxReplaceNoData.Hide();
				comboNodataReplaceMethods.Hide();
				numUpDownReplaceValue.Hide();
				labReplaceWith.Hide();
			} else {
				checkBoxReplaceNoData.Show();
				if (checkBoxReplaceNoData.Checked) {
					comboNodataReplaceMethods.Show();
					labReplaceWith.Show();
					if (comboNodataReplaceMethods.SelectedIndex == 1) {
						labConstantValue.Show();
						numUpDownReplaceValue.Show();
						labelMeter.Show();
					} else {
						labConstantValue.Hide();
						numUpDownReplaceValue.Hide();
						labelMeter.Hide();
					}
				}
			}
		}

		private void comboNodataReplaceMethods_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 1 is Constant Value, the only method that needs a number, so only it shows the
			// value field and its unit label.
			if (comboNodataReplaceMethods.SelectedIndex == 1) {
				labConstantValue.Show();
				numUpDownReplaceValue.Show();
				labelMeter.Show();
			} else {
				labConstantValue.Hide();
				numUpDownReplaceValue.Hide();
				labelMeter.Hide();
			}
		}

		private void checkBoxReplaceNoData_CheckedChanged(object sender, System.EventArgs e)
		{
			// Unchecking hides every dependent control; checking restores them according to the
			// selected method, as hideShowReplaceControle does.
			if (checkBoxReplaceNoData.Checked) { 
				comboNodataReplaceMethods.Show();
				labReplaceWith.Show();
				if (comboNodataReplaceMethods.SelectedIndex == 1) {
					labConstantValue.Show();
					numUpDownReplaceValue.Show();
					labelMeter.Show();
				} else {
					labConstantValue.Hide();
					numUpDownReplaceValue.Hide();
					labelMeter.Hide();
				}
			} else {
				comboNodataReplaceMethods.Hide();
				labReplaceWith.Hide();
				labConstantValue.Hide();
				numUpDownReplaceValue.Hide();
				labelMeter.Hide();
			}
		}

		private void buttonAbout_Click(object sender, System.EventArgs e)
		{
			// Opens a new modeless About window on each click.
			FormAbout frmAbout	=	new FormAbout();
			frmAbout.Show();
		}
	}
}
