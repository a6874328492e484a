using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PPCMCheck;
using Xunit;

namespace PPCMCheck.Tests
{
	// Starts the project's Dovecot on 127.0.0.1:110 and gives Mono's registry a folder of its own.
	public class Pop3Server : IDisposable
	{
		public readonly string m_dir = Path.Combine(Path.GetTempPath(), "ppcmcheck-tests-" + Guid.NewGuid().ToString("N"));

		public Pop3Server()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_dir, "registry"));
		}

		// lays the seeded messages anew, and starts Dovecot the first time
		public void Seed()
		{
			Run("sh", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dovecot", "start.sh") + " " + m_dir);
		}

		public void Dispose()
		{
			Run("dovecot", "-c " + Path.Combine(m_dir, "dovecot.conf") + " stop");
		}

		private static void Run(string file, string args)
		{
			Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
		}
	}

	public class JobTests : IClassFixture<Pop3Server>
	{
		private const string Server = "127.0.0.1";
		private readonly Pop3Server m_pop3;
		private readonly Form1 m_form = new Form1();

		public JobTests(Pop3Server pop3)
		{
			m_pop3 = pop3;
			m_pop3.Seed();
			m_form.m_title = "Home";
			m_form.m_server = Server;
			m_form.m_username = "alice";
			m_form.m_password = "secret";
		}

		private string[] Senders()
		{
			return m_form.MsgSubjectListBox.Nodes.Cast<TreeNode>().Select(n => n.Text.Trim()).ToArray();
		}

		private void WaitForStatus()
		{
			string before = m_form.StatusLabel.Text;
			for (int i = 0; i < 100 && m_form.StatusLabel.Text == before; i++)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
		}

		[Fact]
		public void ListShowsEachSenderInOrderAndTheCount()
		{
			m_form.m_mailQ.QueryEMails(Server, "alice", "secret");
			Assert.Equal(new[] { "Bob Smith <bob@example.com>", "Carol <carol@example.com>", "Dave <dave@example.com>" }, Senders());
			Assert.Equal("Home  3 msg(s)", m_form.StatusLabel.Text);
		}

		[Fact]
		public void SelectShowsSubjectDateAndSize()
		{
			m_form.Show();
			m_form.m_mailQ.QueryEMails(Server, "alice", "secret");
			m_form.MsgSubjectListBox.SelectedNode = m_form.MsgSubjectListBox.Nodes[1];
			string[] panels = m_form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Label>()).Select(l => l.Text.Trim()).ToArray();
			Assert.Contains("Report", panels);
			Assert.Contains("Tue, 8 Dec 2026 16:40:00 +0000", panels);
			Assert.Contains("135 bytes", panels);
		}

		[Fact]
		public void ViewFetchesTheMessageWithoutStatusLineAndEnd()
		{
			m_form.m_mailQ.QueryEMails(Server, "alice", "secret");
			MsgViewForm view = new MsgViewForm();
			view.m_poppa = m_form;
			view.m_index = 1;
			view.Show();
			string expected = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dovecot", "mail", "2.eml")).Replace("\n", "\r\n");
			Assert.Equal(expected, m_form.m_qmsg);
			view.Close();
		}

		[Fact]
		public void DeleteRemovesTheCheckedMessagesOnlyAfterLogin()
		{
			Func<int> held = () => Directory.GetFiles(Path.Combine(m_pop3.m_dir, "Maildir"), "*.ppcmcheck*", SearchOption.AllDirectories).Length;
			m_form.m_mailQ.DeleteMsgs(Server, "alice", "wrong", new ArrayList { 1 });
			Assert.Equal(3, held());

			m_form.m_mailQ.DeleteMsgs(Server, "alice", "secret", new ArrayList { 1, 3 });
			Assert.Equal(new[] { "Carol <carol@example.com>" }, Senders());
			Assert.Equal(1, held());
		}

		[Fact]
		public void AccountsAreSavedAndTheLastSavedIsTheDefault()
		{
			m_form.SaveSettings(2);
			m_form.m_title = "Work";
			m_form.m_server = "pop.example.org";
			m_form.m_wordwrap = 1;
			m_form.SaveSettings(5);

			Form1 next = new Form1();
			Assert.Equal(5, next.GetDefaultAcctOnLoad());
			next.LoadSettings(2);
			Assert.Equal(new[] { "Home", Server, "alice", "secret" }, new[] { next.m_title, next.m_server, next.m_username, next.m_password });
			next.LoadSettings(5);
			Assert.Equal(new[] { "Work", "pop.example.org" }, new[] { next.m_title, next.m_server });
			Assert.Equal(1, next.m_wordwrap);
		}

		[Fact]
		public void QueryNumberOfEMailsShowsTheCountOrTheRefusal()
		{
			m_form.m_mailQ.QueryNumberOfEMails(Server, "alice", "secret");
			WaitForStatus();
			Assert.Equal("Home  3 msg(s)", m_form.StatusLabel.Text);

			m_form.m_mailQ.QueryNumberOfEMails(Server, "alice", "wrong");
			WaitForStatus();
			Assert.Contains("Authentication failed", m_form.StatusLabel.Text);
		}
	}
}
