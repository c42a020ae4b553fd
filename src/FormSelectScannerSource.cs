/*
 * Asks which scanner source to use. Each of the two buttons stores its choice in
 * SelectedScanSource and sets DialogResult to OK. Remember mirrors the checkbox.
 * SelectedScanSource stays Unknown unless a button is clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PeldeRen
{
	public class FormSelectScannerSource : Form
	{
		// Available scan source
		public enum ScanSources
		{
			Unknown = 0,
			Flatbed,
			AutomaticDocumentFeeder,
		}

		// Selected source and remember selection
		public ScanSources SelectedScanSource;
		public bool Remember;

		// Controls
		private IContainer components;
		private Button buttonFlatBed;
		private Button buttonADF;
		private Label label1;
		private CheckBox checkBoxRemember;

		// Constructor
		public FormSelectScannerSource()
		{
			InitializeComponent();
			// A preset result other than OK, in effect until a button is clicked.
			DialogResult = DialogResult.Abort;
		}

		// Flatbed chosen
		private void buttonFlatBed_Click( object sender, EventArgs e )
		{
			SelectedScanSource = ScanSources.Flatbed;
			// Setting DialogResult on a modal form closes it, so Close is not called.
			this.DialogResult = DialogResult.OK;
		}

		// ADF chosen
		private void buttonADF_Click( object sender, EventArgs e )
		{
			SelectedScanSource = ScanSources.AutomaticDocumentFeeder;
			this.DialogResult = DialogResult.OK;
		}

		private void checkBoxRemember_CheckedChanged( object sender, EventArgs e )
		{
			// Updated on every change, so Remember holds the box's last state even if no source is
			// picked.
			Remember = this.checkBoxRemember.Checked;
		}

		// Clean up any resources being used
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		// Build the dialog layout
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager( typeof( FormSelectScannerSource ) );
			this.buttonFlatBed = new Button();
			this.buttonADF = new Button();
			this.label1 = new Label();
			this.checkBoxRemember = new CheckBox();
			this.SuspendLayout();
			// 
			// buttonFlatBed
			// 
			this.buttonFlatBed.Font = new Font( "Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ( byte ) 0 );
			this.buttonFlatBed.Location = new Point( 12, 51 );
			this.buttonFlatBed.Name = "buttonFlatBed";
			this.buttonFlatBed.Size = new Size( 474, 49 );
			this.buttonFlatBed.TabIndex = 0;
			this.buttonFlatBed.Text = "Flatbed scanner";
			this.buttonFlatBed.UseVisualStyleBackColor = true;
			this.buttonFlatBed.Click += new EventHandler( this.buttonFlatBed_Click );
			// 
			// buttonADF
			// 
			this.buttonADF.Font = new Font( "Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ( byte ) 0 );
			this.buttonADF.Location = new Point( 12, 106 );
			this.buttonADF.Name = "buttonADF";
			this.buttonADF.Size = new Size( 474, 49 );
			this.buttonADF.TabIndex = 1;
			this.buttonADF.Text = "Automatisch document invoer (ADF)";
			this.buttonADF.UseVisualStyleBackColor = true;
			this.buttonADF.Click += new EventHandler( this.buttonADF_Click );
			// 
			// label1
			// 
			this.label1.Location = new Point( 12, 13 );
			this.label1.Name = "label1";
			this.label1.Size = new Size( 481, 23 );
			this.label1.TabIndex = 2;
			this.label1.Text = "Deze scanner heeft meerdere invoer mogelijkheden, selecteer de scanbron";
			this.label1.TextAlign = ContentAlignment.TopCenter;
			// 
			// checkBoxRemember
			// 
			this.checkBoxRemember.AutoSize = true;
			this.checkBoxRemember.Location = new Point( 15, 161 );
			this.checkBoxRemember.Name = "checkBoxRemember";
			this.checkBoxRemember.Size = new Size( 463, 17 );
			this.checkBoxRemember.TabIndex = 3;
			this.checkBoxRemember.Text = "Onthoud deze keuze voor deze sessie (Gebruik de shift-key om een andere keuze te maken)";
			this.checkBoxRemember.UseVisualStyleBackColor = true;
			this.checkBoxRemember.CheckedChanged += new EventHandler( this.checkBoxRemember_CheckedChanged );
			// 
			// FormSelectScannerSource
			// 
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size( 498, 193 );
			this.Controls.Add( this.checkBoxRemember );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.buttonADF );
			this.Controls.Add( this.buttonFlatBed );
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Icon = ( Icon ) resources.GetObject( "$this.Icon" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSelectScannerSource";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Scanner";
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}
