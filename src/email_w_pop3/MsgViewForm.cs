/*
 * Displays the text of one mail message chosen in the parent form. On load it applies the parent's
 * wrap setting and asks the parent's mail queue for the message at m_index. It then polls every
 * 100 ms until the parent's m_qmsg field holds text, shows that text, and titles the window with
 * the parent's selected node. Closing restores the parent's status label and calls KillNow on the
 * queue.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;



namespace PPCMCheck
{
	/// <summary>
	/// Summary description for MsgViewForm.
	/// </summary>
	public class MsgViewForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox MsgViewTextBox;
		private System.Windows.Forms.CheckBox WordWrapCheckBox;
		/// <summary>
		/// Parent form; must be set before the form loads, since Load, OnTimer and Closing all read
		/// its fields.
		/// </summary>
		public Form1 m_poppa ;
		/// <summary>
		/// Index of the message passed to GetMessageText.
		/// </summary>
		public int m_index;
		/// <summary>
		/// Only the value 1 turns wrapping on at load; any other value, including the default 0,
		/// leaves it off.
		/// </summary>
		public int m_wordwrap;
		private System.Windows.Forms.Button SaveToFileButton;
		private System.Windows.Forms.SaveFileDialog SaveFileDlg;
		/// <summary>
		/// Created in Load, so Closing relies on Load having run first.
		/// </summary>
		private System.Windows.Forms.Timer m_timer;

		public MsgViewForm()	{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.MsgViewTextBox = new System.Windows.Forms.TextBox();
			this.SaveToFileButton = new System.Windows.Forms.Button();
			this.WordWrapCheckBox = new System.Windows.Forms.CheckBox();
			this.SaveFileDlg = new System.Windows.Forms.SaveFileDialog();
			// 
			// MsgViewTextBox
			// 
			this.MsgViewTextBox.Location = new System.Drawing.Point(2, 2);
			this.MsgViewTextBox.Multiline = true;
			this.MsgViewTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.MsgViewTextBox.Size = new System.Drawing.Size(236, 264);
			this.MsgViewTextBox.Text = "";
			this.MsgViewTextBox.WordWrap = false;
			this.MsgViewTextBox.Validated += new System.EventHandler(this.MsgViewTextBox_Validated);
			// 
			// SaveToFileButton
			// 
			this.SaveToFileButton.Location = new System.Drawing.Point(4, 270);
			this.SaveToFileButton.Size = new System.Drawing.Size(92, 20);
			this.SaveToFileButton.Text = "Save to file...";
			this.SaveToFileButton.Click += new System.EventHandler(this.SaveToFileButton_Click);
			// 
			// WordWrapCheckBox
			// 
			this.WordWrapCheckBox.Location = new System.Drawing.Point(148, 272);
			this.WordWrapCheckBox.Size = new System.Drawing.Size(110, 20);
			this.WordWrapCheckBox.Text = "WordWrap";
			this.WordWrapCheckBox.CheckStateChanged += new System.EventHandler(this.WordWrapCheckBox_CheckStateChanged);
			// 
			// SaveFileDlg
			// 
			this.SaveFileDlg.FileName = "doc1";
			// 
			// MsgViewForm
			// 
			this.ClientSize = new System.Drawing.Size(240, 293);
			this.Controls.Add(this.WordWrapCheckBox);
			this.Controls.Add(this.SaveToFileButton);
			this.Controls.Add(this.MsgViewTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Message";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MsgViewForm_Closing);
			this.Load += new System.EventHandler(this.MsgViewForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MsgViewForm_Paint);

		}
		#endregion
		public void SetMsgText(string text)
		{
			this.MsgViewTextBox.Text = text;
		}
		private void MsgViewForm_Load(object sender, System.EventArgs e)
		{

			if(m_wordwrap ==1)
			{
				this.WordWrapCheckBox.Checked = true;
				this.MsgViewTextBox.WordWrap = true;

			}
			else
			{
				this.WordWrapCheckBox.Checked = false;
				this.MsgViewTextBox.WordWrap = false;
			}
			this.Text = "Querying .....";
			// No text comes back from this call; OnTimer reads the result from the parent's m_qmsg
			// field.
			m_poppa.m_mailQ.GetMessageText(m_poppa.m_server, m_poppa.m_username, m_poppa.m_password, m_index);
			m_timer = new Timer();
			m_timer.Interval = 100;
			m_timer.Tick += new System.EventHandler( this.OnTimer );
			m_timer.Enabled = true;					
		}

		private void OnTimer(Object sender, EventArgs e)
		{
			// While this is null, the timer keeps ticking every 100 ms; disposing it first stops
			// further ticks once text arrives.
			if(m_poppa.m_qmsg != null)
			{
				m_timer.Dispose();
				SetMsgText(m_poppa.m_qmsg);

				
				
				this.Text = m_poppa.MsgSubjectListBox.SelectedNode.Text;
			}
			
		}
		private void MsgViewTextBox_Validated(object sender, System.EventArgs e)
		{
		}

		private void MsgViewForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

		private void MsgViewForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_timer.Dispose();
			m_poppa.StatusLabel.Text = m_poppa.origMailStatus;
			m_poppa.m_mailQ.KillNow();
			
			
		}

		private void WordWrapCheckBox_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(WordWrapCheckBox.Checked)
			{
				this.MsgViewTextBox.WordWrap = true;
			}
			else
			{
				
				this.MsgViewTextBox.WordWrap = false;
			}
		}

		private void SaveToFileButton_Click(object sender, System.EventArgs e)
		{
			SaveFileDlg.FileName ="Email1.txt";
			SaveFileDlg.InitialDirectory = "\\My Documents";
			SaveFileDlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
			SaveFileDlg.FilterIndex = 1;
			if(SaveFileDlg.ShowDialog() ==DialogResult.OK)
			{
				string path = SaveFileDlg.FileName;
				// Creates the file or overwrites an existing one at the chosen path.
				StreamWriter s = new StreamWriter(path);
				s.Write(MsgViewTextBox.Text);
				s.Close();

			}
		}
	}
}
