/*
 * Edits one numbered POP3 account (0 to 9 on the up-down control) for the owning Form1. On Load,
 * the dialog copies its public fields into the text boxes and check box, so values placed in those
 * fields before loading are what appear. Save and Delete copy the fields into Form1 and then call
 * Form1.SaveSettings with the selected account number. Changing the number asks Form1.LoadSettings
 * for that account and reads Form1's fields back. Each text box shows the soft input panel while
 * it has focus and hides it again when focus leaves.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Runtime.InteropServices;
namespace PPCMCheck
{
	public class SettingsDlg : System.Windows.Forms.Form
	{
		private Form1 m_papa;
		public string m_server = "";
		public string m_username = "";
		public string m_password = "";
		public string m_title = "";
		public int m_wordwrap = 0;
		public int m_curracctnum = 0;
		/// <summary>
		/// Set true by Save and false by Close; nothing else in this dialog resets it, so after a
		/// Save it stays true until Close is pressed.
		/// </summary>
		public bool M_SAVED = false;
		// for SIP state
		[DllImport ( "coredll.dll" )]
		static extern bool SipShowIM ( int dwFlag );
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox WordWrapCheckBox;
		private System.Windows.Forms.Button SaveSettingsButton;
		private System.Windows.Forms.TextBox ServerTextBox;
		private System.Windows.Forms.TextBox UsernameTextBox;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown AcctUpDown;
		private System.Windows.Forms.Button DeleteAcctButton;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox TitleTextBox;
		private System.Windows.Forms.Button CancelButton;

		// Constructor
		public SettingsDlg (  Form1 papa )
		{
			InitializeComponent();
			m_papa = papa;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		// Initialize
		private void InitializeComponent()
		{
			this.ServerTextBox = new System.Windows.Forms.TextBox();
			this.UsernameTextBox = new System.Windows.Forms.TextBox();
			this.PasswordTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.WordWrapCheckBox = new System.Windows.Forms.CheckBox();
			this.SaveSettingsButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.AcctUpDown = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.DeleteAcctButton = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.TitleTextBox = new System.Windows.Forms.TextBox();
			// 
			// ServerTextBox
			// 
			this.ServerTextBox.Location = new System.Drawing.Point(8, 36);
			this.ServerTextBox.Size = new System.Drawing.Size(136, 22);
			this.ServerTextBox.Text = "";
			this.ServerTextBox.LostFocus += new System.EventHandler(this.ServerTextBox_LostFocus);
			this.ServerTextBox.GotFocus += new System.EventHandler(this.ServerTextBox_GotFocus);
			this.ServerTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ServerTextBox_KeyUp);
			// 
			// UsernameTextBox
			// 
			this.UsernameTextBox.Location = new System.Drawing.Point(8, 66);
			this.UsernameTextBox.Size = new System.Drawing.Size(136, 22);
			this.UsernameTextBox.Text = "";
			this.UsernameTextBox.LostFocus += new System.EventHandler(this.UsernameTextBox_LostFocus);
			this.UsernameTextBox.GotFocus += new System.EventHandler(this.UsernameTextBox_GotFocus);
			// 
			// PasswordTextBox
			// 
			this.PasswordTextBox.Location = new System.Drawing.Point(8, 96);
			this.PasswordTextBox.PasswordChar = '*';
			this.PasswordTextBox.Size = new System.Drawing.Size(136, 22);
			this.PasswordTextBox.Text = "";
			this.PasswordTextBox.LostFocus += new System.EventHandler(this.PasswordTextBox_LostFocus);
			this.PasswordTextBox.GotFocus += new System.EventHandler(this.PasswordTextBox_GotFocus);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(150, 44);
			this.label1.Size = new System.Drawing.Size(82, 14);
			this.label1.Text = "POP3 server";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(150, 74);
			this.label2.Size = new System.Drawing.Size(82, 14);
			this.label2.Text = "Username";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(150, 104);
			this.label3.Size = new System.Drawing.Size(82, 14);
			this.label3.Text = "Password";
			// 
			// WordWrapCheckBox
			// 
			this.WordWrapCheckBox.Location = new System.Drawing.Point(8, 162);
			this.WordWrapCheckBox.Size = new System.Drawing.Size(224, 20);
			this.WordWrapCheckBox.Text = "Open email with word wrap on";
			// 
			// SaveSettingsButton
			// 
			this.SaveSettingsButton.Location = new System.Drawing.Point(8, 194);
			this.SaveSettingsButton.Text = "Save";
			this.SaveSettingsButton.Click += new System.EventHandler(this.SaveSettingsButton_Click);
			// 
			// CancelButton
			// 
			this.CancelButton.Location = new System.Drawing.Point(160, 194);
			this.CancelButton.Text = "Close";
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// AcctUpDown
			// 
			this.AcctUpDown.Location = new System.Drawing.Point(8, 128);
			this.AcctUpDown.Maximum = new System.Decimal(new int[] {
																	   9,
																	   0,
																	   0,
																	   0});
			this.AcctUpDown.Size = new System.Drawing.Size(54, 20);
			this.AcctUpDown.ValueChanged += new System.EventHandler(this.AcctUpDown_ValueChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(66, 136);
			this.label4.Size = new System.Drawing.Size(95, 16);
			this.label4.Text = "Account number";
			// 
			// DeleteAcctButton
			// 
			this.DeleteAcctButton.Location = new System.Drawing.Point(84, 194);
			this.DeleteAcctButton.Text = "Delete";
			this.DeleteAcctButton.Click += new System.EventHandler(this.DeleteAcctButton_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(150, 16);
			this.label5.Size = new System.Drawing.Size(82, 14);
			this.label5.Text = "Acct. name";
			// 
			// TitleTextBox
			// 
			this.TitleTextBox.Location = new System.Drawing.Point(8, 8);
			this.TitleTextBox.Size = new System.Drawing.Size(136, 22);
			this.TitleTextBox.Text = "";
			this.TitleTextBox.LostFocus += new System.EventHandler(this.TitleTextBox_LostFocus);
			this.TitleTextBox.GotFocus += new System.EventHandler(this.TitleTextBox_GotFocus);
			// 
			// SettingsDlg
			// 
			this.ControlBox = false;
			this.Controls.Add(label5);
			this.Controls.Add(TitleTextBox);
			this.Controls.Add(DeleteAcctButton);
			this.Controls.Add(label4);
			this.Controls.Add(AcctUpDown);
			this.Controls.Add(CancelButton);
			this.Controls.Add(SaveSettingsButton);
			this.Controls.Add(WordWrapCheckBox);
			this.Controls.Add(label3);
			this.Controls.Add(label2);
			this.Controls.Add(label1);
			this.Controls.Add(PasswordTextBox);
			this.Controls.Add(UsernameTextBox);
			this.Controls.Add(ServerTextBox);
			this.Controls.Add(toolBar1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SettingsDlg_Closing);
			this.GotFocus += new System.EventHandler(this.SettingsDlg_GotFocus);
			this.Load += new System.EventHandler(this.SettingsDlg_Load);

		}

		// Event handlers

		private void SaveSettingsButton_Click(object sender, System.EventArgs e)
		{
			// Pressing Save does not close the dialog, so several accounts can be saved in one
			// visit.
			M_SAVED = true;
			m_server = ServerTextBox.Text;
			m_username = UsernameTextBox.Text;
			m_password = PasswordTextBox.Text;
			m_title = TitleTextBox.Text;
			if ( WordWrapCheckBox.Checked == true )
			{
				m_wordwrap = 1;
			}
			else
			{
				m_wordwrap = 0;
			}
			m_curracctnum = (int) AcctUpDown.Value;
			// Form1's fields must be filled before SaveSettings, so that the call writes these
			// values under slot m_curracctnum. The word wrap box is stored as 1 or 0.
			m_papa.m_server = m_server;
			m_papa.m_username = m_username;
			m_papa.m_password = m_password;
			m_papa.m_title = m_title;
			m_papa.m_wordwrap = m_wordwrap;
			m_papa.SaveSettings( m_curracctnum );
			m_papa.m_curracctnum = m_curracctnum;
		}

		private void DeleteAcctButton_Click(object sender, System.EventArgs e)
		{
			// Button2 is Cancel, so pressing Enter does not delete.
			if ( System.Windows.Forms.MessageBox.Show( "Press OK to delete the account or Cancel to abort the operation.", "Are you sure ... ?", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button2 ) == System.Windows.Forms.DialogResult.OK )
			{
				// Deleting saves blank server, username, password and title into the selected
				// slot. Word wrap keeps its current check state.
				ServerTextBox.Text = "";
				UsernameTextBox.Text = "";
				PasswordTextBox.Text = "";
				TitleTextBox.Text = "";
				m_server = ServerTextBox.Text;
				m_username = UsernameTextBox.Text;
				m_password = PasswordTextBox.Text;
				m_title = TitleTextBox.Text;
				if ( WordWrapCheckBox.Checked == true )
				{
					m_wordwrap = 1;
				}
				else
				{
					m_wordwrap = 0;
				}
				m_curracctnum = (int) AcctUpDown.Value;
				m_papa.m_server = m_server;
				m_papa.m_username = m_username;
				m_papa.m_password = m_password;
				m_papa.m_title = m_title;
				m_papa.m_wordwrap = m_wordwrap;
				m_papa.SaveSettings( m_curracctnum );
				m_papa.m_curracctnum = m_curracctnum;
			}
		}
		
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			M_SAVED = false;
			// Close saves nothing, but it still hands the displayed account number to Form1.
			m_curracctnum = (int) AcctUpDown.Value;
			m_papa.m_curracctnum = m_curracctnum;
			this.Close();
		}

		private void SettingsDlg_Load(object sender, System.EventArgs e)
		{
			ServerTextBox.Text = m_server;
			UsernameTextBox.Text = m_username;
			PasswordTextBox.Text = m_password;
			TitleTextBox.Text = m_title;
			if ( m_wordwrap == 1 )
			{
				WordWrapCheckBox.Checked = true;
			}
			else
			{
				WordWrapCheckBox.Checked = false;
			}
			// If m_curracctnum is not 0, this assignment raises ValueChanged, which reloads that
			// account through Form1 and replaces the text box values set just above.
			AcctUpDown.Value = m_curracctnum;
		}

		private void SettingsDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void ServerTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			
		}

		private void ServerTextBox_GotFocus(object sender, System.EventArgs e)
		{
			// 1 shows the soft input panel and 0 hides it; every text box uses this same focus
			// pairing.
			SipShowIM( 1 ); // open
		}
		private void ServerTextBox_LostFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 0 ); // close
		}
		private void UsernameTextBox_GotFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 1 ); // open
		}
		private void UsernameTextBox_LostFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 0 ); // close
		}
		private void PasswordTextBox_GotFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 1 ); // open
		}
		private void PasswordTextBox_LostFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 0 ); // close
		}
		private void SettingsDlg_GotFocus(object sender, System.EventArgs e)
		{
			// When focus returns to the form itself rather than to a text box, the panel is
			// hidden.
			SipShowIM( 0 ); // close
		}

		private void AcctUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			// set empty fields
			ServerTextBox.Text = "";
			UsernameTextBox.Text = "";
			PasswordTextBox.Text = "";
			TitleTextBox.Text = "";
			// Word wrap comes from this dialog's own m_wordwrap, not from the account being
			// loaded, so it does not change with the account number.
			if ( m_wordwrap == 1 )
			{
				WordWrapCheckBox.Checked = true;
			}
			else
			{
				WordWrapCheckBox.Checked = false;
			}
			// get settings
			m_curracctnum = (int) AcctUpDown.Value;
			// LoadSettings is expected to refill Form1's m_server, m_username, m_password and
			// m_title for this slot. Those fields are copied back next; for example, moving from 0
			// to 3 shows whatever Form1 holds after loading slot 3.
			m_papa.LoadSettings( m_curracctnum );
			m_server = m_papa.m_server;
			m_username = m_papa.m_username;
			m_password = m_papa.m_password;
			m_title = m_papa.m_title;
			// set visible fields
			TitleTextBox.Text = m_title;
			ServerTextBox.Text = m_server;
			UsernameTextBox.Text = m_username;
			PasswordTextBox.Text = m_password;
		}
		private void TitleTextBox_GotFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 1 ); // open
		}
		private void TitleTextBox_LostFocus(object sender, System.EventArgs e)
		{
			SipShowIM( 0 ); // close
		}
	}
}
