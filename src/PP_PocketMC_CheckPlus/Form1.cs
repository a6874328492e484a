/*
 * Main window of a mail preview program. It keeps one of ten numbered accounts (0 to 9) loaded
 * from the registry and drives a MailQ object to list, inspect and delete server messages, showing
 * them in a checkbox tree with four status labels. Toolbar clicks start work by setting
 * JobInProgress and m_queryEMailsInProgress. MailQ's results arrive through OnQueryNOEResults and
 * OnQueryEResults, whose status tags fill the list and clear those flags. After a list or delete
 * request, a 250 ms timer polls m_queryEMailsInProgress and, once it drops, selects the first
 * message and asks MailQ for its details.
 */
namespace PPCMCheck
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
	using OpenNETCF.Win32;
	using System.Timers;
    using System.Threading;
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Terminator at the end of a MessageText: reply; its length (3) is cut from the body in
		/// OnQueryEResults.
		/// </summary>
		private const string m_endSequence=".\r\n";
		/// <summary>
		/// Chooses which numbered registry values LoadSettings and SaveSettings use; the account
		/// buttons keep it in 0..9, and each list node is tagged with it.
		/// </summary>
		public int m_curracctnum=0;
		public string m_server="";
		public string m_username="";
		public string m_password="";
		public string m_title="";
		public int m_wordwrap=0;
		/// <summary>
		/// Body of the last MessageText: reply, without its first line and terminator; set back to
		/// null when the view dialog closes.
		/// </summary>
		public string m_qmsg=null;
		private System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.Label StatusLabel;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel Panel2;
		private System.Windows.Forms.Label SizeLabel;
		private System.Windows.Forms.Label DateTimeLabel;
		private System.Windows.Forms.Label SubjectLabel;
		/// <summary>
		/// Index of the node last selected, used to restore the selection after dialogs and refused
		/// actions.
		/// </summary>
		private int m_currIndex=0;
		/// <summary>
		/// True from a list or delete request until an All:, DONEQE: or EXCEPT: result arrives;
		/// OnTempTimer polls it.
		/// </summary>
		public bool m_queryEMailsInProgress=false;
		private System.Windows.Forms.Timer m_tempTimer;
        /// <summary>
        /// Blocks the list, view, delete and exit buttons, and makes AfterSelect only restore the
        /// selection instead of querying; QueryAll: clears it too.
        /// </summary>
        private bool JobInProgress=false;
		public MailQ m_mailQ=null;
        public System.Windows.Forms.TreeView MsgSubjectListBox;
        /// <summary>
        /// Status text saved when the message view dialog is opened.
        /// </summary>
        public string origMailStatus=null;
		public MsgViewForm m_msgViewForm=null;
		private System.Windows.Forms.ToolBar MToolBar;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolBarButton ListEMButton;
		private System.Windows.Forms.ToolBarButton ViewEMButton;
		private System.Windows.Forms.ToolBarButton SettingsButton;
		private System.Windows.Forms.ToolBarButton AcctUpButton;
		private System.Windows.Forms.ToolBarButton AcctDownButton;
		private System.Windows.Forms.ToolBarButton DeleteEMButton;

		/// <summary>
		/// Constructor
		/// </summary>
		public Form1()
		{
			InitializeComponent();
			JobInProgress=false;
            m_mailQ=new MailQ(this);
            m_queryEMailsInProgress=false;
            m_server="";
            m_username="";
            m_password="";
            m_title="";
            m_wordwrap=0;
			// Image indices follow the order the images are added in InitializeComponent, not the
			// button order: Exit is the fifth button but uses image 3, and Settings uses image 4.
			MToolBar.ImageList=this.imageList1;
			ListEMButton.ImageIndex=0;
			ViewEMButton.ImageIndex=1;
			DeleteEMButton.ImageIndex=2;
			SettingsButton.ImageIndex=4;
			ExitButton.ImageIndex=3;
			AcctUpButton.ImageIndex=5;
			AcctDownButton.ImageIndex=6;
		}
		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.panel1 = new System.Windows.Forms.Panel();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.Panel2 = new System.Windows.Forms.Panel();
			this.SubjectLabel = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.DateTimeLabel = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.SizeLabel = new System.Windows.Forms.Label();
			this.MsgSubjectListBox = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.MToolBar = new System.Windows.Forms.ToolBar();
			this.ListEMButton = new System.Windows.Forms.ToolBarButton();
			this.ViewEMButton = new System.Windows.Forms.ToolBarButton();
			this.DeleteEMButton = new System.Windows.Forms.ToolBarButton();
			this.SettingsButton = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.AcctUpButton = new System.Windows.Forms.ToolBarButton();
			this.AcctDownButton = new System.Windows.Forms.ToolBarButton();
			// 
			// panel1
			// 
			this.panel1.BackColor = Color.Black;
			this.panel1.Controls.Add(this.StatusLabel);
			this.panel1.Location = new System.Drawing.Point(2, 2);
			this.panel1.Size = new System.Drawing.Size(236, 20);
			// 
			// StatusLabel
			// 
			this.StatusLabel.Font = new Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.StatusLabel.ForeColor = SystemColors.HighlightText;
			this.StatusLabel.Location = new System.Drawing.Point(6, 2);
			this.StatusLabel.Size = new System.Drawing.Size(224, 16);
			this.StatusLabel.Text = "PPCMCheck mail preview program";
			this.StatusLabel.TextAlign = ContentAlignment.TopCenter;
			// 
			// Panel2
			// 
			this.Panel2.BackColor = Color.Black;
			this.Panel2.Controls.Add(this.SubjectLabel);
			this.Panel2.Location = new System.Drawing.Point(2, 226);
			this.Panel2.Size = new System.Drawing.Size(236, 20);
			// 
			// SubjectLabel
			// 
			this.SubjectLabel.Font = new Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.SubjectLabel.ForeColor = SystemColors.HighlightText;
			this.SubjectLabel.Location = new System.Drawing.Point(6, 2);
			this.SubjectLabel.Size = new System.Drawing.Size(224, 16);
			this.SubjectLabel.Text = "PPCMCheck";
			this.SubjectLabel.TextAlign = ContentAlignment.TopCenter;
			// 
			// panel3
			// 
			this.panel3.BackColor = Color.Black;
			this.panel3.Controls.Add(this.DateTimeLabel);
			this.panel3.Location = new System.Drawing.Point(2, 240);
			this.panel3.Size = new System.Drawing.Size(236, 20);
			// 
			// DateTimeLabel
			// 
			this.DateTimeLabel.Font = new Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.DateTimeLabel.ForeColor = SystemColors.HighlightText;
			this.DateTimeLabel.Location = new System.Drawing.Point(6, 0);
			this.DateTimeLabel.Size = new System.Drawing.Size(224, 16);
			this.DateTimeLabel.Text = "Version 1.11";
			this.DateTimeLabel.TextAlign = ContentAlignment.TopCenter;
			// 
			// panel4
			// 
			this.panel4.BackColor = Color.Black;
			this.panel4.Controls.Add(this.SizeLabel);
			this.panel4.Location = new System.Drawing.Point(2, 252);
			this.panel4.Size = new System.Drawing.Size(236, 16);
			// 
			// SizeLabel
			// 
			this.SizeLabel.Font = new Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.SizeLabel.ForeColor = SystemColors.HighlightText;
			this.SizeLabel.Location = new System.Drawing.Point(6, 0);
			this.SizeLabel.Size = new System.Drawing.Size(224, 16);
			this.SizeLabel.Text = "(c) Copyright 2003-2004 by Jane Q. Sample";
			this.SizeLabel.TextAlign = ContentAlignment.TopCenter;
			// 
			// MsgSubjectListBox
			// 
			this.MsgSubjectListBox.CheckBoxes = true;
			this.MsgSubjectListBox.ImageIndex = (-1);
			this.MsgSubjectListBox.Location = new System.Drawing.Point(2, 20);
			this.MsgSubjectListBox.SelectedImageIndex = (-1);
			this.MsgSubjectListBox.ShowLines = false;
			this.MsgSubjectListBox.ShowPlusMinus = false;
			this.MsgSubjectListBox.ShowRootLines = false;
			this.MsgSubjectListBox.Size = new System.Drawing.Size(236, 208);
			this.MsgSubjectListBox.AfterSelect += new TreeViewEventHandler(this.MsgSubjectListBox_AfterSelect);
			// 
			// imageList1
			// 
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// MToolBar
			// 
			this.MToolBar.Buttons.Add(this.ListEMButton);
			this.MToolBar.Buttons.Add(this.ViewEMButton);
			this.MToolBar.Buttons.Add(this.DeleteEMButton);
			this.MToolBar.Buttons.Add(this.SettingsButton);
			this.MToolBar.Buttons.Add(this.ExitButton);
			this.MToolBar.Buttons.Add(this.AcctUpButton);
			this.MToolBar.Buttons.Add(this.AcctDownButton);
			this.MToolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.MToolBar_ButtonClick);
			this.MToolBar.Dock = DockStyle.Bottom;
			// 
			// Form1
			// 
			this.BackColor = Color.DarkBlue;
			this.ClientSize = new System.Drawing.Size(240, 296);
			this.Controls.Add(this.MsgSubjectListBox);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.Panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.MToolBar);
			this.Icon =((Icon)(resources.GetObject("$this.Icon")));
			this.Text = "PPCMCheck";
			this.Closing += new CancelEventHandler(this.Form1_Closing);
			this.Load += new EventHandler(this.Form1_Load);
			this.KeyUp += new KeyEventHandler(this.Form1_KeyUp);
		}
		#endregion

		#region Entry point
		/// <summary>
		/// Entry point
		/// </summary>
		static void Main() 
		{
			Application.Run(new Form1());
		}
		#endregion

		#region Events
		/// <summary>
		/// Load event
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			DateTimeLabel.Text="Version 1.26";
			// The account number is read first because LoadSettings builds its value names from
			// it.
			this.m_curracctnum=GetDefaultAcctOnLoad();
			this.LoadSettings(this.m_curracctnum);
			// Caption shows the account number, e.g. account 3 gives "[3] PPCMC".
			this.Text="["+this.m_curracctnum+"] "+"PPCMC";
            if(this.m_title!=null && this.m_title.Length > 0)
            {
                StatusLabel.Text=this.m_title;
            }
			else
			{
			   StatusLabel.Text="PPCMCheck mail preview program";
			}
			MToolBar.Show();
		}

		/// <summary>
		/// Closing event
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

        /// <summary>
        /// Reads DefaultAcct under HKLM\Software\PPCMCheck as a string and converts it. A missing
        /// key, or text that is not a number, lands in the catch and gives 0. A missing value
        /// converts from null to 0. The number is not range-checked, so a stored "12" returns 12.
        /// </summary>
        public int GetDefaultAcctOnLoad()
        {
			string myVal="";
			string myName="DefaultAcct";
			string myKey=@"Software\PPCMCheck";
			int curracctnum=0;
			try
			{
				// Open the HKEY_LOCAL_MACHINE\Software key)
				RegistryKey rk = Registry.LocalMachine;
				// Open a sub key
				rk=rk.OpenSubKey(myKey);
				// Get the value of "DefaultAcct"
				myVal= (string)rk.GetValue(myName);
				// convert to int
				curracctnum=System.Convert.ToInt32(myVal);
				// Close the key
				rk.Close();
			}
			catch(Exception e2)
			{
				return 0;
			}
			return curracctnum;
        }

        /// <summary>
        /// Reads ServerN, UsernameN, PasswordN and TitleN for account N (snum 3 reads Server3),
        /// plus one Wordwrap value shared by all accounts. Fields are assigned one at a time, so an
        /// exception partway, such as non-numeric Wordwrap text, keeps the values already read and
        /// returns silently. Missing values leave the fields null.
        /// </summary>
        public void LoadSettings(int snum)
        {
			string myKey=@"Software\PPCMCheck";
			string myServer="Server"+snum.ToString();
			string myUserName="Username"+snum.ToString();
			string myPassword="Password"+snum.ToString();
			string myTitle="Title"+snum.ToString();
			string myWordwrap="Wordwrap";

			string wordwrap="";
			
			try
			{
				// Open the HKEY_LOCAL_MACHINE\Software key)
				RegistryKey rk = Registry.LocalMachine;
				// Open a sub key
				rk=rk.OpenSubKey(myKey);
				// Get the value of entries
				m_server= (string)rk.GetValue(myServer);
				m_username= (string)rk.GetValue(myUserName);
				m_password= (string)rk.GetValue(myPassword);
				m_title= (string)rk.GetValue(myTitle);

				wordwrap= (string)rk.GetValue(myWordwrap);
				m_wordwrap=System.Convert.ToInt32(wordwrap);

				// Close the key
				rk.Close();
			}
			catch(Exception e2)
			{
                return;
			}
        }

        /// <summary>
        /// Opens Software for writing and creates or opens PPCMCheck. It first writes
        /// DefaultAcct=snum, so the next start reloads this account, then this account's values.
        /// Any exception is swallowed, so a failed save goes unnoticed.
        /// </summary>
        public void SaveSettings(int snum)
        {
			string mySw="Software";
			string myKey="PPCMCheck";
			string myServer="Server"+snum.ToString();
			string myUserName="Username"+snum.ToString();
			string myPassword="Password"+snum.ToString();
			string myTitle="Title"+snum.ToString();
			string myWordwrap="Wordwrap";
			string myCoreAcctNum="DefaultAcct";
			try
			{
				// Open the HKEY_LOCAL_MACHINE\Software key)
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(mySw,true);
				// Create a new sub key
				RegistryKey rk2 =rk.CreateSubKey(myKey);
				// Save the values
				rk2.SetValue(myCoreAcctNum,snum.ToString());

				rk2.SetValue(myServer,m_server);
				rk2.SetValue(myUserName,m_username);
				rk2.SetValue(myPassword,m_password);
				rk2.SetValue(myTitle,m_title);
				rk2.SetValue(myWordwrap,m_wordwrap.ToString());
                // Close the key
				rk2.Close();
				// Close the software key
				rk.Close();
			}
			catch(Exception e2)
			{
                return;
			}
        }

        private void Error(string error)
        {
        }

        private void Status(int MsgNumber, int MsgSize, int RetrMsgSize)
        {
        }

        private void Complete()
        {
        }

		/// <summary>
		/// A reply starting with "+OK " shows the text between that prefix and its last space. For
		/// "+OK 5 12345", Substring(4) is "5 12345", whose last space is at 1, so Substring(4,1) is
		/// "5", shown as "5 msg(s)". Any other reply is shown as it is.
		/// </summary>
		public void OnQueryNOEResults(string qresult)
		{
			if(qresult.Substring(0,4).Equals("+OK "))
			{
				if(this.m_title!=null)
				{
				   this.StatusLabel.Text=this.m_title+"  "+qresult.Substring(4,qresult.Substring(4).LastIndexOf(" "))+" msg(s)";
				}
                else
				{
				   this.StatusLabel.Text=qresult.Substring(4,qresult.Substring(4).LastIndexOf(" "))+" msg(s)";
				}
			}
			else
			{
			   this.StatusLabel.Text = qresult;
			}
		}


        /// <summary>
        /// Dispatches on the status tag. Each test is separate, so a known tag runs its one branch
        /// and an unknown tag changes nothing.
        /// </summary>
        public void OnQueryEResults(string status,string subject, string from,string datetime, string size, bool attachm)
        {
			if(status.Equals("Clear:"))
			{
				this.MsgSubjectListBox.Nodes.Clear();
			}

			if(status.Equals("From:"))
			{
                // One node per sender, tagged with the account current at that moment; View and
                // Delete compare this tag to reject a list left from another account.
                System.Windows.Forms.TreeNode tn=this.MsgSubjectListBox.Nodes.Add(from);
				tn.Tag=this.m_curracctnum;
				this.MsgSubjectListBox.Update();
			}

			// Ends a listing: the list is re-enabled, the first node is selected, and both busy
			// flags are cleared.
			if(status.Equals("All:"))
			{
				this.MsgSubjectListBox.Enabled=true;
				if(this.MsgSubjectListBox.Nodes.Count > 0)
				{
			       this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[0];
				}
				this.MsgSubjectListBox.Focus();
				JobInProgress=false;
				m_queryEMailsInProgress=false;
			}
			// Details of one message; this clears only JobInProgress, not the query flag.
			if(status.Equals("QueryAll:"))
			{
               this.SubjectLabel.Text=subject;
			   this.DateTimeLabel.Text=datetime;
			   this.SizeLabel.Text=size+" bytes";

			   this.MsgSubjectListBox.Enabled=true;
			   JobInProgress=false;
			}
			// A failure resets both flags, blanks every label and empties the list.
			if(status.Equals("EXCEPT:"))
			{
			   JobInProgress=false;
			   m_queryEMailsInProgress=false;
			   this.StatusLabel.Text="";
			   this.SubjectLabel.Text="";
			   this.DateTimeLabel.Text="";
			   this.SizeLabel.Text="";
			   this.MsgSubjectListBox.Nodes.Clear();
			}
			if(status.Equals("DONEQE:"))
			{
			   JobInProgress=false;
			   m_queryEMailsInProgress=false;
			}
			if(status.Equals("MessageText:"))
			{
			   // Drops everything through the first CRLF and the trailing ".\r\n". For
			   // "+OK\r\nHi\r\n.\r\n", IndexOf gives 3, the substring from 5 is "Hi\r\n.\r\n" (7
			   // chars), and cutting 3 leaves "Hi\r\n".
			   string temp=subject.Substring(subject.IndexOf("\r\n")+2);
               this.m_qmsg=temp.Substring(0,temp.Length-m_endSequence.Length);
			}
			
		}
		#endregion

		#region Other
		/// <summary>
		/// Records the index. While a job runs it only reselects that node; otherwise it asks MailQ
		/// for the details of the 0-based node index.
		/// </summary>
		private void MsgSubjectListBox_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.m_currIndex=e.Node.Index;
			if(JobInProgress==true)
			{
			   this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[this.m_currIndex];
			   MsgSubjectListBox.Focus();
			}
			else
			{
				this.m_mailQ.QuerySelectedItemInfo(e.Node.Index);
			}
		}


		private void MToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Listing needs a non-empty server, user name and password. The 250 ms polling timer
			// is started before QueryEMails, and the list stays disabled until OnTempTimer or an
			// All: result re-enables it.
			if(e.Button==this.ListEMButton && JobInProgress==false)
			{
				if(m_server!=null && m_server.Length > 0  && m_username!=null && m_username.Length > 0 && m_password!=null && m_password.Length > 0)
				{
				  m_queryEMailsInProgress=true;
				  JobInProgress=true;
                  this.MsgSubjectListBox.Nodes.Clear();
				  MsgSubjectListBox.Enabled=false;
				  StatusLabel.Text="Querying .....";
				  SubjectLabel.Text="";
				  DateTimeLabel.Text="";
				  SizeLabel.Text="";
				  Update();
				  m_tempTimer=new System.Windows.Forms.Timer();
				  m_tempTimer.Tick+=new EventHandler(OnTempTimer);
				  m_tempTimer.Interval=250;
				  m_tempTimer.Enabled=true;
				  m_mailQ.QueryEMails(m_server,m_username,m_password);
   
				}
				else
				{
				   MessageBox.Show("You must enter proper mail account settings.","Attention!");
				   if(this.MsgSubjectListBox.Nodes.Count > 0)
				   {
				      this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[this.m_currIndex];
				   }
			       this.MsgSubjectListBox.Focus();
				}
			}
			if(e.Button==this.ViewEMButton && JobInProgress==false && this.MsgSubjectListBox.Nodes.Count > 0)
			{
				// The tag holds the account that produced the list; a mismatch means the account
				// was switched after listing.
				if((int)(this.MsgSubjectListBox.SelectedNode.Tag)==this.m_curracctnum)
				{
				  JobInProgress=true;
				  this.origMailStatus=this.StatusLabel.Text;
                  this.StatusLabel.Text="Querying .....";

				  MsgSubjectListBox.Enabled=false;
				  // ShowDialog blocks until the view closes; the dialog gets this form, the
				  // message index and the wrap setting, and is disposed right after.
				  this.m_msgViewForm=new MsgViewForm();
				  this.m_msgViewForm.m_index=this.m_currIndex;
			      this.m_msgViewForm.m_poppa=this;
			      this.m_msgViewForm.m_wordwrap=this.m_wordwrap;
                  this.m_msgViewForm.ShowDialog();
				  this.m_msgViewForm.Dispose();
				  this.m_qmsg=null;
				  MsgSubjectListBox.Enabled=true;
			      this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[this.m_currIndex];
				  this.MsgSubjectListBox.Focus();
			      JobInProgress=false;
			    }
				else
				{
				   MessageBox.Show("Please select correct account to view message","Attention! Wrong account selected.");
				   this.MsgSubjectListBox.Focus();
				}
			}

			if(e.Button==this.DeleteEMButton && JobInProgress==false)
			{
				// The inner count test repeats this one, so it always passes here.
				if(this.MsgSubjectListBox.Nodes.Count > 0 && (int)(this.MsgSubjectListBox.SelectedNode.Tag)==this.m_curracctnum)
				{
			       if(this.MsgSubjectListBox.Nodes.Count > 0)
			       {
			          IList emailsToDelete = new ArrayList();
				      DialogResult drslt;
				      for(int i=0;i<this.MsgSubjectListBox.Nodes.Count;i++)
				      {
					     if(this.MsgSubjectListBox.Nodes[i].Checked)
					     {
					        // Server message numbers are taken as 1-based, so node i maps to i+1;
					        // checked nodes 0 and 2 send [1,3].
					        emailsToDelete.Add(i+1);
					     }
				      }
				      if(emailsToDelete.Count > 0)
				      {
				         // Cancel is the default button, so a stray confirm does not delete.
				         drslt=MessageBox.Show("Press OK to delete the file(s) or Cancel to abort the operation.","Are you sure ... ?",MessageBoxButtons.OKCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
				         if(drslt==DialogResult.OK)
				         {
					        JobInProgress=true;
					        StatusLabel.Text="Querying .....";
					        SubjectLabel.Text="";
					        DateTimeLabel.Text="";
					        SizeLabel.Text="";
						    this.MsgSubjectListBox.Nodes.Clear();
							Update();
				            MsgSubjectListBox.Enabled=false;
					        m_queryEMailsInProgress=true;
					        m_tempTimer=new System.Windows.Forms.Timer();
					        m_tempTimer.Tick+=new EventHandler(OnTempTimer);
				            m_tempTimer.Interval=250;
					        m_tempTimer.Enabled=true;
                            m_mailQ.DeleteMsgs(m_server,m_username,m_password,emailsToDelete);
				         }
				         else
				         {
				            if(this.MsgSubjectListBox.Nodes.Count > 0)
				            {
				               this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[this.m_currIndex];
				            }
				            this.MsgSubjectListBox.Focus();
				         }
			          }
				      else
				      {
				         MessageBox.Show("No email(s) are checked for deletion!","Attention!");
				         if(this.MsgSubjectListBox.Nodes.Count > 0)
				         {
				            this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[this.m_currIndex];
				         }
				         this.MsgSubjectListBox.Focus();
				      }
			      }
				}
				else
				{
				   MessageBox.Show("Please select correct account to delete message","Attention! Wrong account selected.");
				   this.MsgSubjectListBox.Focus();
				}
			}
			if(e.Button==this.ExitButton && JobInProgress==false)
			{
				DialogResult drslt=MessageBox.Show("Press OK to close the application or Cancel to abort the operation.","Are you sure ... ?",MessageBoxButtons.OKCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
                if(drslt==DialogResult.OK)
                {
				   Close();
                }
			}
			// Settings is not blocked by JobInProgress. Nothing is read back from settingsDlg
			// after it closes; the caption, status text and saved values all come from this form's
			// own fields.
			if(e.Button==this.SettingsButton)
			{
				// Stays -1 when the list is empty, so no selection is restored afterward.
				int i=-1;
				if(this.MsgSubjectListBox.Nodes.Count > 0)
				{
					i=this.MsgSubjectListBox.SelectedNode.Index;
				}
			   	SettingsDlg settingsDlg=new SettingsDlg(this);
				settingsDlg.m_server=this.m_server;
				settingsDlg.m_username=this.m_username;
				settingsDlg.m_password=this.m_password;
				settingsDlg.m_title=this.m_title;
				settingsDlg.m_wordwrap=this.m_wordwrap;
				settingsDlg.m_curracctnum=this.m_curracctnum;

				settingsDlg.ShowDialog();
				settingsDlg.Dispose();
    		    this.Text="["+this.m_curracctnum+"] "+"PPCMC";
				if(this.m_title!=null && this.m_title.Length > 0)
				{
				   StatusLabel.Text=this.m_title;
				}
			    else
			    {
			      StatusLabel.Text="";
			    }
                // Save the current settings
				this.SaveSettings(this.m_curracctnum);

				if(i >=0)
				{
				   this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[i];
				   this.MsgSubjectListBox.Focus();
				}
			}
			if(e.Button==this.AcctUpButton)
			{
				// The cap of 9 allows ten accounts, 0..9. Switching loads that account, then saves
				// it, which also records it as DefaultAcct.
				if(this.m_curracctnum < 9)
				{
					this.m_curracctnum++;
					this.LoadSettings(this.m_curracctnum);
					this.Text="["+this.m_curracctnum+"] "+"PPCMC";
					if(this.m_title!=null && this.m_title.Length > 0)
					{
						StatusLabel.Text=this.m_title;
					}
					else
					{
						StatusLabel.Text="";
					}
				    this.SaveSettings(this.m_curracctnum);
				}
			}
			if(e.Button==this.AcctDownButton)
			{
				// The floor of 0 is the lowest account; the steps then mirror the up button.
				if(this.m_curracctnum > 0)
				{
					this.m_curracctnum--;
					this.LoadSettings(this.m_curracctnum);
					this.Text="["+this.m_curracctnum+"] "+"PPCMC";
					if(this.m_title!=null && this.m_title.Length > 0)
					{
						StatusLabel.Text=this.m_title;
					}
					else
					{
						StatusLabel.Text="";
					}
				    this.SaveSettings(this.m_curracctnum);
				}
			}
		}
		#endregion

		private void Form1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Runs every 250 ms. Once the query flag is false, a non-empty list is enabled, node 0 is
		/// selected and MailQ is asked for its details. The timer is disposed whether or not any
		/// messages arrived, and exceptions are swallowed so a failed tick leaves the timer
		/// running.
		/// </summary>
		private void OnTempTimer(object sender, EventArgs e)
		{
	      try
	      {
		      if(!m_queryEMailsInProgress)
		      {
					if(this.MsgSubjectListBox.Nodes.Count > 0)
					{
				      this.MsgSubjectListBox.Enabled=true;
                      this.MsgSubjectListBox.SelectedNode=this.MsgSubjectListBox.Nodes[0];
				      this.MsgSubjectListBox.Focus();
                      m_mailQ.QuerySelectedItemInfo(0);
					}
                    m_tempTimer.Dispose();
			  }   
		  }
	      catch(Exception ex)
	      {
		  }
		}
	}
}
