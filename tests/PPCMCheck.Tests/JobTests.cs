/*
 * Tests drive PPCMCheck's Form1 and its mail queue against a Dovecot POP3 server on loopback, plus
 * one hand-made server on another loopback address, checking the sender list, status line, detail
 * panels, message view, deletion and saved accounts. xUnit builds one Pop3Server per test class
 * before any JobTests instance, so the registry folder is set before any Form1 exists. Each test
 * gets a fresh JobTests and Form1, and the constructor reseeds the mailbox to three messages so
 * one test's deletions or additions do not reach another.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PPCMCheck;
using Xunit;

namespace PPCMCheck.Tests
{
	// Starts the project's Dovecot on 127.0.0.1:110 and gives Mono's registry a folder of its own.
	public class Pop3Server : IDisposable
	{
		/// <summary>
		/// A new Guid per fixture keeps each run's maildir, Dovecot config and registry apart;
		/// tests read it to count stored files.
		/// </summary>
		public readonly string m_dir = Path.Combine(Path.GetTempPath(), "ppcmcheck-tests-" + Guid.NewGuid().ToString("N"));

		public Pop3Server()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_dir, "registry"));
		}

		// lays the seeded messages anew, and starts Dovecot the first time
		public void Seed()
		{
			// Run asserts exit code 0, so a failed start fails the fixture.
			Run("sh", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dovecot", "start.sh") + " " + m_dir);
		}

		// adds a message as number n to the seeded ones
		public void Add(int n, string text)
		{
			// The .ppcmcheck suffix is what held() in the delete test searches for.
			File.WriteAllText(Path.Combine(m_dir, "Maildir", "new", n + ".ppcmcheck"), text);
		}

		public void Dispose()
		{
			// Uses the config start.sh wrote under m_dir; xUnit calls this once after the class's
			// last test.
			Run("dovecot", "-c " + Path.Combine(m_dir, "dovecot.conf") + " stop");
		}

		/// <summary>
		/// Waits for the process to finish, so later steps see its full effect.
		/// </summary>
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

		/// <summary>
		/// Polls up to 100 times at 100 ms (about 10 s), pumping the message loop so status updates
		/// posted to the UI thread get applied; on timeout it returns quietly and the caller's
		/// assert reports the failure.
		/// </summary>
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
			Func<string[]> panels = () => m_form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Label>()).Select(l => l.Text).ToArray();
			Assert.Contains("Report", panels().Select(t => t.Trim()));
			Assert.Contains("Tue, 8 Dec 2026 16:40:00 +0000", panels().Select(t => t.Trim()));
			// Compared untrimmed, so the label text must match exactly.
			Assert.Contains("135 bytes", panels());

			// the tenth message, whose number has two digits
			for (int n = 4; n <= 10; n++)
			{
				// Messages 4 to 9 fill the gap so the tenth exists; its 73 characters plus a CR
				// for each of its four lines give the 77 bytes checked below.
				m_pop3.Add(n, "From: Ten <ten@example.com>\nDate: Fri, 11 Dec 2026 09:00:00 +0000\n\nTenth\n");
			}
			m_form.m_mailQ.QueryEMails(Server, "alice", "secret");
			m_form.MsgSubjectListBox.SelectedNode = m_form.MsgSubjectListBox.Nodes[9];
			Assert.Contains("77 bytes", panels());
			// and has no subject
			Assert.Contains("", panels());
		}

		[Fact]
		public void ViewFetchesTheMessageWithoutStatusLineAndEnd()
		{
			m_form.m_mailQ.QueryEMails(Server, "alice", "secret");
			MsgViewForm view = new MsgViewForm();
			view.m_poppa = m_form;
			view.m_index = 1;
			view.Show();
			// The seeded file uses LF endings while POP3 sends CRLF, so the expected text is
			// converted.
			string expected = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dovecot", "mail", "2.eml")).Replace("\n", "\r\n");
			Assert.Equal(expected, m_form.m_qmsg);
			view.Close();

			// a reply that arrives in two pieces, from a server on another loopback address
			TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 110);
			listener.Start();
			Task server = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream ns = client.GetStream();
					StreamReader sr = new StreamReader(ns);
					Action<string> send = t => { byte[] b = Encoding.ASCII.GetBytes(t); ns.Write(b, 0, b.Length); };
					send("+OK\r\n");
					// Answers three command lines; the third reply already carries the first
					// message line.
					foreach (string reply in new[] { "+OK\r\n", "+OK\r\n", "+OK\r\nSubject: Two\r\n" })
					{
						sr.ReadLine();
						send(reply);
					}
					// The pause makes the client's first read likely to end before the rest
					// arrives, so the message must be joined across reads.
					Thread.Sleep(500);
					send("\r\nPieces\r\n.\r\n");
				}
			});
			m_form.m_server = "127.0.0.2";
			m_form.m_qmsg = null;
			view = new MsgViewForm();
			view.m_poppa = m_form;
			view.Show();
			// Wait rethrows any exception raised inside the fake server.
			server.Wait();
			listener.Stop();
			Assert.Equal("Subject: Two\r\n\r\nPieces\r\n", m_form.m_qmsg);
			view.Close();
		}

		[Fact]
		public void DeleteRemovesTheCheckedMessagesOnlyAfterLogin()
		{
			// The trailing * also counts names that gained a suffix after .ppcmcheck.
			Func<int> held = () => Directory.GetFiles(Path.Combine(m_pop3.m_dir, "Maildir"), "*.ppcmcheck*", SearchOption.AllDirectories).Length;
			m_form.m_mailQ.DeleteMsgs(Server, "alice", "wrong", new ArrayList { 1 });
			Assert.Equal(3, held());

			// Messages 1 and 3 go, leaving Carol, message 2.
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
			// Slot 5 was saved last, so it is the default for a fresh form.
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
			// The count arrives later, so the status is polled instead of read at once.
			WaitForStatus();
			Assert.Equal("Home  3 msg(s)", m_form.StatusLabel.Text);

			m_form.m_mailQ.QueryNumberOfEMails(Server, "alice", "wrong");
			WaitForStatus();
			Assert.Contains("Authentication failed", m_form.StatusLabel.Text);
		}
	}
}
