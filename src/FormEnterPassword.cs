/*
 * Collects a password, typed twice, and leaves a Base64 string in Result, in one of two modes set
 * by the constructor. In master mode, button1_Click derives a key as SHA256(salt + "|" +
 * SHA256(password)) and encrypts Value with it. In storable mode, an encryption key comes either
 * from the current user's registry under the Key GUID or from textBoxKey. That key is accepted
 * only if encrypting the test value with it reproduces Check. The password is then encrypted with
 * that key, and the key may be saved to the registry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static PeldeRen.Cryptography;
using Microsoft.Win32;


namespace PeldeRen
{
	public class FormEnterPassword : Form
	{
		// Properties
		private string Salt;
		private string Value;
		public string Result;
		/// <summary>
		/// True only with the two-argument constructor; turns on the 8 character minimum and the
		/// branch that encrypts Value.
		/// </summary>
		private bool MasterPassword;
		/// <summary>
		/// Stays null until a key has matched Check. Once set, button1_Click skips the check
		/// against textBoxKey.
		/// </summary>
		private string EncryptionKey;
		private bool Storable;
		private string Check;
		/// <summary>
		/// Its "N" format, 32 hex digits with no hyphens, is the value name used in the registry.
		/// </summary>
		private Guid? Key;

		// Controls
		private IContainer components;
		private Label label1;
		private Label label2;
		private TextBox textBoxPassword1;
		private TextBox textBoxPassword2;
		private Button button1;
		private Label labelHeader;
		private TextBox textBoxKey;
		private Label labelKey;
		private CheckBox checkBoxStore;

		/// <summary>
		/// Create dialog for master password
		/// </summary>
		/// <param name="salt"></param>
		/// <param name="value"></param>
		public FormEnterPassword( string salt, string value ) {
			InitializeComponent( );

			// Set properties
			Salt = salt;
			Value = value;
			MasterPassword = true;

			// Only master password
			this.labelKey.Visible = false;
			this.textBoxKey.Visible = false;
		}

		/// <summary>
		/// Create dialog for storable password
		/// </summary>
		/// <param name="key"></param>
		/// <param name="salt"></param>
		/// <param name="test"></param>
		/// <param name="check"></param>
		public FormEnterPassword( string title, string key, string salt, string test, string check ) {
			InitializeComponent( );

			// Set properties
			Key = new Guid( key );
			Salt = salt;
			Check = check;
			Value = test;

			// Storable
			this.checkBoxStore.Visible = true;
			Storable = true;

			// Check if key is in registry
			bool success = false;
			// OpenSubKey opens read-only and returns null when the subkey is absent, so nothing is
			// created here.
			using ( RegistryKey store = Registry.CurrentUser.OpenSubKey( @"Software\PeldeRen\Keys" ) ) {
				if ( store != null ) {
					var value = store.GetValue( Key.Value.ToString( "N" ) ) as String;
					if ( !String.IsNullOrEmpty( value ) ) {
						// A stored key is used only if it reproduces Check. A wrong or stale key
						// leaves success false, so the key field stays visible.
						var encryptedValue = Security.encrypt( Value.ToString( ), value );
						Result = Convert.toBase64( encryptedValue );
						if ( Result == Check ) {
							success = true;
							EncryptionKey = value;
						}
					}
				}
			}

			// Check secret key
			if ( success ) {
				// Unchecking keeps button1_Click from writing the registry again for a key that
				// was already stored.
				this.checkBoxStore.Checked = false;
				this.checkBoxStore.Visible = false;
				this.textBoxKey.Visible = false;
				this.labelKey.Visible = false;
			} else {
				this.labelHeader.Text = String.Format( "Geef het wachtwoord en de encryptiesleutel '{0}' in", title );
			}
		}

		/// <summary>
		/// Compute the results
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void button1_Click( object sender, EventArgs e ) {
			// Check for master password
			if ( MasterPassword && this.textBoxPassword1.Text.Length < 8 ) {
				// Only master passwords need at least 8 characters; storable passwords may be
				// shorter, even empty.
				MessageBox.Show( "Wachtwoord moet uit minimaal 8 karakters bestaan", "Onveilig wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			// Check equal
			if ( this.textBoxPassword1.Text != this.textBoxPassword2.Text ) {
				MessageBox.Show( "Wachtwoorden zijn niet hetzelfde", "Onjuist wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			// Process storable
			if ( Storable ) {
				// Null here means no stored key matched, so the key typed in textBoxKey must be
				// verified.
				if ( EncryptionKey == null ) {
					// Check the encryption key
					//          SHA256( salt + "|" + SHA256( encryptionkey ) )
					var key = SHA256.GetHashString( Salt + "|" + SHA256.GetHashString( this.textBoxKey.Text ) );

					// Check encrypted data against check
					var test = Security.encrypt( Value, key );
					// Result briefly holds the check value; it is replaced further down if
					// verification succeeds.
					Result = Convert.toBase64( test );

					// Check result
					if ( Result != Check ) {
						MessageBox.Show( "Encryptiewachtwoord is onjuist", "Ongeldig wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Warning );
						return;
					}

					// Set encryption key
					EncryptionKey = key;
				}

				// Store encryption key is user wants it
				if ( this.checkBoxStore.Checked ) {
					// CreateSubKey opens the subkey or creates it, so the first save succeeds. The
					// value overwrites any key saved earlier for this GUID.
					using ( RegistryKey store = Registry.CurrentUser.CreateSubKey( @"Software\PeldeRen\Keys" ) ) {
						store.SetValue( Key.Value.ToString( "N" ), EncryptionKey );
					}
				}

				// Encrypt the password with the encryption key
				var result = Security.encrypt( this.textBoxPassword1.Text, EncryptionKey );
				// Result becomes the encrypted password, not the check value.
				Result = Convert.toBase64( result );
			}

			// Process master password
			if ( MasterPassword ) {
				// Process the master password
				//          SHA256( salt + "|" + SHA256( password ) )
				var key = SHA256.GetHashString( Salt + "|" + SHA256.GetHashString( this.textBoxPassword1.Text ) );

				// Return encrypted
				var result = Security.encrypt( Value.ToString( ), key.ToString( ) );
				// In master mode Result is the encrypted Value, not the password itself.
				Result = Convert.toBase64( result );
			}

			// Ready
			DialogResult = DialogResult.OK;
			// Reached only when every check passes. Each failure returns earlier and leaves the
			// dialog open.
			Close( );
		}

		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing ) {
			if ( disposing && components != null ) {
				components.Dispose( );
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Build the dialog layout
		/// </summary>
		private void InitializeComponent( ) {
			ComponentResourceManager resources = new ComponentResourceManager( typeof( FormEnterPassword ) );
			this.label1 = new Label( );
			this.label2 = new Label( );
			this.textBoxPassword1 = new TextBox( );
			this.textBoxPassword2 = new TextBox( );
			this.button1 = new Button( );
			this.labelHeader = new Label( );
			this.textBoxKey = new TextBox( );
			this.labelKey = new Label( );
			this.checkBoxStore = new CheckBox( );
			this.SuspendLayout( );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point( 12, 71 );
			this.label1.Name = "label1";
			this.label1.Size = new Size( 68, 13 );
			this.label1.TabIndex = 0;
			this.label1.Text = "Wachtwoord";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point( 12, 92 );
			this.label2.Name = "label2";
			this.label2.Size = new Size( 105, 13 );
			this.label2.TabIndex = 1;
			this.label2.Text = "Herhaal wachtwoord";
			// 
			// textBoxPassword1
			// 
			this.textBoxPassword1.Location = new Point( 122, 68 );
			this.textBoxPassword1.Name = "textBoxPassword1";
			this.textBoxPassword1.Size = new Size( 183, 20 );
			this.textBoxPassword1.TabIndex = 2;
			this.textBoxPassword1.UseSystemPasswordChar = true;
			// 
			// textBoxPassword2
			// 
			this.textBoxPassword2.Location = new Point( 122, 89 );
			this.textBoxPassword2.Name = "textBoxPassword2";
			this.textBoxPassword2.Size = new Size( 183, 20 );
			this.textBoxPassword2.TabIndex = 3;
			this.textBoxPassword2.UseSystemPasswordChar = true;
			// 
			// button1
			// 
			this.button1.Location = new Point( 234, 144 );
			this.button1.Name = "button1";
			this.button1.Size = new Size( 75, 23 );
			this.button1.TabIndex = 4;
			this.button1.Text = "Bevestig";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler( this.button1_Click );
			// 
			// labelHeader
			// 
			this.labelHeader.ForeColor = Color.DarkOrange;
			this.labelHeader.Location = new Point( 12, 9 );
			this.labelHeader.Name = "labelHeader";
			this.labelHeader.Size = new Size( 293, 35 );
			this.labelHeader.TabIndex = 5;
			this.labelHeader.Text = "Geef het wachtwoord in";
			// 
			// textBoxKey
			// 
			this.textBoxKey.Location = new Point( 122, 47 );
			this.textBoxKey.Name = "textBoxKey";
			this.textBoxKey.Size = new Size( 183, 20 );
			this.textBoxKey.TabIndex = 7;
			this.textBoxKey.UseSystemPasswordChar = true;
			// 
			// labelKey
			// 
			this.labelKey.AutoSize = true;
			this.labelKey.Location = new Point( 12, 50 );
			this.labelKey.Name = "labelKey";
			this.labelKey.Size = new Size( 81, 13 );
			this.labelKey.TabIndex = 6;
			this.labelKey.Text = "Encryptiesleutel";
			// 
			// checkBoxStore
			// 
			this.checkBoxStore.AutoSize = true;
			this.checkBoxStore.Location = new Point( 12, 121 );
			this.checkBoxStore.Name = "checkBoxStore";
			this.checkBoxStore.Size = new Size( 171, 17 );
			this.checkBoxStore.TabIndex = 8;
			this.checkBoxStore.Text = "Encryptie wachtwoord opslaan";
			this.checkBoxStore.UseVisualStyleBackColor = true;
			this.checkBoxStore.Visible = false;
			// 
			// FormEnterPassword
			// 
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size( 321, 180 );
			this.Controls.Add( this.labelKey );
			this.Controls.Add( this.textBoxKey );
			this.Controls.Add( this.labelHeader );
			this.Controls.Add( this.textBoxPassword1 );
			this.Controls.Add( this.textBoxPassword2 );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.checkBoxStore );
			this.Controls.Add( this.button1 );
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ( Icon ) resources.GetObject( "$this.Icon" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormEnterPassword";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Wachtwoord";
			this.ResumeLayout( false );
			this.PerformLayout( );
		}
	}

}
