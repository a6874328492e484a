using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections;

namespace PPCMCheck
{
	/// <summary>
	/// POP3 mail queries for the main form.
	/// </summary>
	public class MailQ
	{
		// POP3 commands
		private const string termn = "\r\n";
		private const string eoline = "\r\0xa";
		private const string eomsg = "\r\0xa\0x46\r\0xa";
		private const string apopcomm = "APOP ";
		private const string usercomm = "USER ";
		private const string passcomm = "PASS ";
		private const string statcomm = "STAT";
		private const string topcomm = "TOP ";
		private const string retrcomm = "RETR ";
		private const string delecomm = "DELE ";
		private const string listcomm = "LIST ";
		private const string quitcomm = "QUIT";
		private const string rsetcomm = "RSET";
		// Message Line Indicators
		private const string indate = "Date: ";
		private const string infrom = "From: ";
		private const string insubject = "Subject: ";
		// Message info
		private Hashtable m_htFrom;
		private Hashtable m_htSubject;
		private Hashtable m_htDateTime;
		private Hashtable m_htMsgSize;
		// delete list
		private IList m_deleteList;
		// TcpClient object
		private TcpClient m_tcpcli;
		// parent holder form
		private System.Windows.Forms.Form m_poppa;
		// login info
		private string m_server;
		private string m_uname;
		private string m_pword;
		private int m_msgNum;
		// message box
		private System.Windows.Forms.TreeView MSListBox;
		// Queries threads
		private Thread m_QueryNOE = null;
		private Thread m_QueryE = null;
		private Thread m_QueryMT = null;
		// delete thread
		private Thread m_DeleteEM = null;
		
		public MailQ( System.Windows.Forms.Form poppa )
		{
			m_poppa = poppa;
			m_htFrom = new Hashtable();
			m_htSubject = new Hashtable();
			m_htDateTime = new Hashtable();
			m_htMsgSize = new Hashtable();
		}		// constructor

		/// <summary>
		/// KillNow
		/// Kills sockets.
		/// </summary>
		public void KillNow() // fast shutdown of sockets
		{
			// Only the client opened by QueryMessageText is stored here; the other queries use
			// local clients, so this cannot interrupt them. QueryMessageText must have run at
			// least once, or m_tcpcli is null.
			m_tcpcli.Close();
		}

		/// <summary>
		/// The search for '\r' starts one past index, so the character at index is always kept. If
		/// no '\r' follows, or anything throws, dst keeps the value the caller passed in. Example:
		/// "From: Bob\r\n" with index 6 gives endpos 9, numchar 3, dst "Bob".
		/// </summary>
		private void ReadLine( int index, string src, ref string dst )
		{
			// Reads data, starting at index and ending before the next \r
			//    INPUT:  index ... the starting position for this read
			//              src ... the source to read from
			//    OUTPUT: dst ... the returned data
			try
			{
				int endpos = src.IndexOf( "\r", index + 1 );
				if ( endpos > 0 )
				{
				int numchar = endpos - index;
					dst = src.Substring( index, numchar );
				}
			}
			catch ( Exception e )
			{
				e.ToString();
			}
		}	//ReadLine (m_index,m_src,m_dst)

		/// <summary>
		/// Takes the first match anywhere in src, not only at a line start, and returns "" when the
		/// header is absent. Text after the match is kept as is. With "From:" and the line From:
		/// "Ann" &lt;a@b&gt;, the result is " Ann &lt;a@b&gt;", leading space included.
		/// </summary>
		private string ParseData( string constData, string src )
		{
			// Parses data, starting in the header and finding, in the data, the matching data for each part.
			//   INPUT:  constData ... the data triplicates to compare against 
			//              src ... the original string to work from
			//   OUTPUT: the indexed data or error
			string theData = "";
			// find the position of matching data
			int pos = src.IndexOf( constData );
			if ( pos < 0 ) return theData; // no such header
			// add the constant length to the position to get the 'start of read' position (after the matching string)
			pos += constData.Length;
			// read the matching data line and table it
			ReadLine( pos, src, ref theData );
			// strip out the quotes
			theData = theData.Replace( "\"", "" );
			return theData;
		}
		
		/// <summary>
		/// Returns "" if writing or flushing throws, without reading a reply. Replies starting with
		/// "+OK" come back whole, CRLF line ends included.
		/// </summary>
		private string SendMsg( StreamWriter sw, StreamReader sr, string comm )
		{
			// this sends a command to the server
			//   INPUT: sw - the stream writer to send the command on
			//          sr - the stream reader to retrieve the responding message on
			//          comm - the command to be written
			//   OUTPUT: the recieved server response
			string retStr = "";
			bool sendOk = true;
			try
			{
				// send the command to server w/HEADER TERM
				sw.Write( comm + termn );
				// flush the stream writer buffer to set sail
				sw.Flush();
			}
			catch
			{
				sendOk = false;
			}
			// test that the publish was A-OK
			if (sendOk == true ) // okay
			{
				// Only commands starting with "TOP " are read as multi-line. "TOP  1 1", with two
				// spaces, still matches.
				retStr = ReceiveMsg( sr, comm.StartsWith( topcomm ) );
				if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
				{
					return retStr; // return verbatim if this is a header message
				}
				else if ( retStr.Substring( 0, 5 ).Equals( "+OK" + termn ) )
				{
					return retStr; // return verbatim if this is a header message
				}
				else
				{
					return ( retStr.Substring( 3 ) ); // returns with the first three characters stripped off the front
				}
			}
			return retStr;
		}	// end SendMsg

		/// <summary>
		/// Reads while the reader reports more characters. For a multi-line "+OK" reply, it keeps
		/// reading until a line that is exactly "." arrives, and that line stays in the result.
		/// Every line is re-ended with CRLF. Any read failure returns the literal "Error".
		/// </summary>
		private string ReceiveMsg( StreamReader sr, bool multiLine )
		{
			// this is the generic receipt function
			//   multiLine - an +OK reply runs on to its end of message line "."
			string retStr = "";
			string recStr = "";
			try
			{
				// this loop gets the header and following text (multi-line), up to the end of message marker
				do
				{
		 			recStr = sr.ReadLine();
					if ( recStr != null )
					{
						retStr = retStr + recStr + termn;
					}
				} while ( sr.Peek() != -1 || ( multiLine && recStr != null && recStr != "." && retStr.StartsWith( "+OK" ) ) );
			}
			catch
			{
				return "Error";
			}
			return retStr;
		}	// end ReceiveMsg

		/// <summary>
		/// msgnum is the zero-based list index and POP3 numbers start at 1, so msgnum 0 sends "TOP
		/// 1 10000". This runs on the caller's thread.
		/// </summary>
		public void GetMessageText( string mserver, string uname, string pword, int msgnum )
		{
			// login info
			m_server = mserver;
			m_uname = uname;
			m_pword = pword;
			m_msgNum = msgnum + 1; // offset for message in list
			// Query all server messages
			QueryMessageText();
		} // end GetMessageText
		
		/// <summary>
		/// Each failure at any step reports "Error!" under the "MessageText:" tag, so the form
		/// always gets exactly one result.
		/// </summary>
		private void QueryMessageText()
		{
			string retStr = "";
			try
			{
	 			m_tcpcli = new TcpClient();
				// 110 is the standard plain-text POP3 port.
				m_tcpcli.Connect( m_server, 110 );
				NetworkStream ns = m_tcpcli.GetStream();
				StreamReader sr  = new StreamReader(ns);
				StreamWriter sw = new StreamWriter(ns);
				// Proceed if the socket is readable
				if ( ns.CanRead ) // reading stream... send
				{
					// recieve server info line
					retStr = ReceiveMsg( sr, false );
		    		// LOGIN steps check for both +OK responses
					if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) ) // +OK!
					{
		 				// send USER and test return - login info
						retStr = SendMsg( sw, sr, usercomm + m_uname ); 
						if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
						{
			 				retStr = SendMsg( sw, sr, passcomm + m_pword );
							if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
							{
				 				// send TOP m# 10000 to get headers plus the top x lines of the message
								//    NOTE: full message header plus x lines 
								retStr = SendMsg( sw, sr, topcomm + m_msgNum.ToString() + " 10000" ); 
								if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
								{
				 					((Form1) m_poppa).OnQueryEResults( "MessageText:", retStr, "", "", "", false );
								}
								else // error ending
								{
									((Form1) m_poppa).OnQueryEResults( "MessageText:", "Error!", "", "", "", false );
								}
							}
							else // error ending
							{
								((Form1) m_poppa).OnQueryEResults( "MessageText:", "Error!", "", "", "", false );
							}
						}
						else // error ending
						{
							((Form1) m_poppa).OnQueryEResults( "MessageText:", "Error!", "", "", "", false );
						}
					}
					else // error ending
					{
						((Form1) m_poppa).OnQueryEResults( "MessageText:", "Error!", "", "", "", false );
					}
				}
				else // error ending
				{
					((Form1) m_poppa).OnQueryEResults( "MessageText:", "Error!", "", "", "", false );
				}
				// --close stream and close socket and send event to UI for exit OK
				ns.Close();
				sr.Close();
				sw.Close();
				m_tcpcli.Close();
			}
			catch ( Exception )
			{
				((Form1) m_poppa).OnQueryEResults( "MessageText:", "Error!", "", "", "", false );
			}   // on external error just exit ... leave display
		} // end QueryMessageText

		/// <summary>
		/// Returns at once. The result reaches Form1 through OnQueryNOEResults, called from the new
		/// thread.
		/// </summary>
		public void QueryNumberOfEMails( string mserver, string uname, string pword )
		{
			// login info
			m_server = mserver;
			m_uname = uname;
			m_pword = pword;
			// Query POP3 server for the number and total size of msgs
			m_QueryNOE = new Thread( new ThreadStart( this.QueryNOE ) );
			m_QueryNOE.Start();
		} // QueryNOE

		/// <summary>
		/// Unlike QueryNumberOfEMails, this runs QueryE on the calling thread.
		/// </summary>
		public void QueryEMails( string mserver, string uname, string pword )
		{
			// login info
			m_server = mserver;
			m_uname = uname;
			m_pword = pword;
			// Query all server messages
			QueryE();
		} // end QueryEMails

		/// <summary>
		/// The tables are cleared first because Hashtable.Add throws on a key already present, and
		/// keys restart at 0 on every run.
		/// </summary>
		private void QueryE()
		{
			string retStr = "";
			int numMsgs = -1;
			// reinit
			m_htFrom.Clear();
			m_htSubject.Clear();
			m_htDateTime.Clear();
			m_htMsgSize.Clear();
			// get 'em
			try
			{
	 			TcpClient client = new TcpClient();
				client.LingerState.Enabled = false;
	 			client.Connect( m_server, 110 );
				NetworkStream ns = client.GetStream();
				StreamReader sr  = new StreamReader(ns);
				StreamWriter sw = new StreamWriter(ns);
				// Proceed if the socket is readable
				if ( ns.CanRead ) // reading stream... send
				{
					// recieve server info line
					retStr = ReceiveMsg( sr, false );
		    		// LOGIN steps check for both +OK responses
					if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) ) // +OK!
					{
		 				// send USER and test return - login info
						retStr = SendMsg( sw, sr, usercomm + m_uname ); 
						if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
						{
			 				retStr = SendMsg( sw, sr, passcomm + m_pword );
							if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
							{
			 					// 3. send STAT and test return
								retStr = SendMsg( sw, sr, statcomm );
								if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
								{
									// get number of messages
									numMsgs = Convert.ToInt32( retStr.Substring( 3, retStr.Substring( 3 ).LastIndexOf(" ") ) );
				 					((Form1) m_poppa).OnQueryNOEResults( retStr.Substring( 0, retStr.Length - 2 ) ); // displays it out
								}
							}
						}
					}
				}
				// 4. continue 
				if ( numMsgs >= 0 ) // we have messages?
				{
					string toppart, headr, size, num;
					// "TOP n 1" returns the headers plus one body line.
					string rev = "1";
					int msgctr;
					// for each message, send a 'TOP x 1' to the server (get header fields only)
					for ( msgctr = 0; msgctr < numMsgs; msgctr++ )
					{
						retStr = "";
						toppart = "";
						headr = "";
						// TOP x 1, where x = msg#+1
						num = ( msgctr + 1 ).ToString();
						size = "LIST  " + num; // get the size too
						retStr = SendMsg( sw, sr, size );
						if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) ) 
						{
							// "+OK 2 512\r\n" loses "+OK 2 " (6 characters), leaving "512\r\n";
							// the next line cuts it to "512".
							retStr = retStr.Substring( ( "+OK " + num + " " ).Length ); // strips off the overhead (+OK, etc.)
							retStr = retStr.Substring( 0, retStr.IndexOf( '\r' ) );	// reads up to the \r
							// A size is stored whenever LIST succeeds. From, subject and date are
							// stored only if TOP also succeeds.
							m_htMsgSize.Add( msgctr, retStr ); // store size for this message
							//
							toppart = "TOP  " + num + " " + rev;
							retStr = SendMsg( sw, sr, toppart );
							if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) ) 
							{
								headr = "From:";
								// These names have no trailing space, so each stored value keeps
								// the space that follows the colon.
								toppart = ParseData( headr, retStr );
								// get header for this message ... lines 2-4? of each
								m_htFrom.Add( msgctr, toppart ); // store from name
								//
								headr = "Subject:";
								m_htSubject.Add( msgctr, ParseData( headr, retStr ) ); // store subject
								//
								headr = "Date:";
								m_htDateTime.Add( msgctr, ParseData( headr, retStr ) ); // store date sent
								//
								((Form1) m_poppa).OnQueryEResults( "From:", "", toppart, "", "", false ); // displays it out
							}
						}
					}
					((Form1) m_poppa).OnQueryEResults( "DONEQE:", "", "", "", "", true ); // displays it out
					// ok... close up this part shop
					if ( ns.CanWrite ) // writing stream... receive
		 			{
						// send QUIT - end the POP3 socket connection normally (no lockup)
		    			retStr = SendMsg( sw, sr, quitcomm ); 
					}
					// close up shop now
					client.Close();
				}
				// --close stream and close socket and send event to UI for exit OK
				ns.Close();
				sr.Close();
				sw.Close();
			}
			catch ( Exception )
			{
				((Form1) m_poppa).OnQueryEResults( "EXCEPT:", "", "", "", "", false );	
				// Shows the last server reply received before the failure.
				System.Windows.Forms.MessageBox.Show( retStr, "Exceptional!" );
			}  
		} // end QueryE

		/// <summary>
		/// Every path ends in exactly one OnQueryNOEResults call. Failed replies are passed on raw,
		/// CRLF included. QUIT is sent whenever the stream is writable, even after a failed login.
		/// </summary>
		private void QueryNOE() 
		{
			// QueryNOE()
			// get the # of possible messages on the server
			string retStr = "";
			try
		 	{
				TcpClient client = new TcpClient();
				client.LingerState.Enabled = false;
				client.Connect( m_server, 110 );
				NetworkStream ns = client.GetStream();
		    	StreamReader sr  = new StreamReader(ns);
		    	StreamWriter sw = new StreamWriter(ns);
				// Proceed if the socket is readable
				if ( ns.CanRead ) // reading stream... send
				{
					// recieve server info line
					retStr = ReceiveMsg( sr, false );
		    		// LOGIN steps check for both +OK responses
					if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) ) // +OK!
					{
		 				// send USER and test return - login info
						retStr = SendMsg( sw, sr, usercomm + m_uname ); 
						if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
						{
			 				retStr = SendMsg( sw, sr, passcomm + m_pword );
							if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
							{
			 					// 4. send STAT and test return
								retStr = SendMsg( sw, sr, statcomm );
								if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
								{
				 					((Form1) m_poppa).OnQueryNOEResults( retStr.Substring( 0, retStr.Length - 2 ) ); // displays it out
								}
								else // able to open session - not to query for # emails
								{
									((Form1) m_poppa).OnQueryNOEResults( retStr ); // displays it out
								}
							}
							else // able to open session - not to log in (wrong uname or pword)
							{
								((Form1) m_poppa).OnQueryNOEResults( retStr ); // displays it out
							}
						}
						else // able to open session - not to log in (wrong uname or pword)
						{
							((Form1) m_poppa).OnQueryNOEResults( retStr ); // displays it out
						}
					}
					else // able to open session - not to log in (wrong uname or pword)
		 			{
		    			((Form1) m_poppa).OnQueryNOEResults( retStr ); // displays it out
					}
				}
				// --close stream and close socket and send event to UI for exit OK
				if ( ns.CanWrite ) // writing stream... receive
		 		{
					// send QUIT - end the POP3 socket connection normally (no lockup)
		    		retStr = SendMsg( sw, sr, quitcomm ); 
				}
				client.Close();
				ns.Close();
				sr.Close();
				sw.Close();
			}
			catch ( Exception ) // on external error just exit ... leave display
			{
		 		((Form1) m_poppa).OnQueryNOEResults( "Socket Error!" );
			}
		} // end QueryNOE

		/// <summary>
		/// Each list item's ToString() is sent verbatim as the argument of DELE.
		/// </summary>
		public void DeleteMsgs( string mserver, string uname, string pword, IList dlist )
		{
			// prepare to delete these messages in the backgnd thread
			// sets up m_deleteList &&
			// QueryE as a callback to reset the displayed info
			// login info
			m_deleteList = dlist;
			m_server = mserver;
			m_uname = uname;
			m_pword = pword;
			DeleteEM();
		} // DeleteEMails

		/// <summary>
		/// Each DELE reply is not acted on. deleOk becomes true once every command is sent without
		/// an exception. On success the list is re-read on this thread; otherwise Form1's
		/// in-progress flag is cleared.
		/// </summary>
		private void DeleteEM()
		{
			string retStr = "";
			bool userOk = false;
			bool deleOk = false;
			// try to log in first ...
			TcpClient client = null;
			NetworkStream ns = null;
  			StreamReader sr  = null;
  			StreamWriter sw = null;
			// Bring X-port to 110
			try
			{
				client = new TcpClient();
				client.LingerState.Enabled = false;
	 			client.Connect( m_server, 110 );
				ns = client.GetStream();
	  			sr  = new StreamReader(ns);
	  			sw = new StreamWriter(ns);
				// Proceed if the socket is readable
				if ( ns.CanRead ) // reading stream... send
				{
					// recieve server info line
					retStr = ReceiveMsg( sr, false );
		    		// LOGIN steps check for both +OK responses
					if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) ) // +OK!
					{
		 				// send USER and test return - login info
						retStr = SendMsg( sw, sr, usercomm + m_uname ); 
						if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
						{
			 				retStr = SendMsg( sw, sr, passcomm + m_pword );
							if ( retStr.Substring( 0, 3 ).Equals( "+OK" ) )
							{
								userOk = true; // login completed OK ...
							}
						}
					}
				}
			}	// try block closure for client.Connect(...)
			catch ( Exception )
			{
			}
			// Delete messages only if we have a valid login session
			if ( userOk == true )
			{
				try 
				{
					// delete list
				 	for ( int i = 0; i < m_deleteList.Count; i++ )
					{
						retStr = SendMsg( sw, sr, delecomm + m_deleteList[ i ].ToString() ); 
						retStr.Substring( 0, 3 ).Equals( "+OK" );
					}
					deleOk = true; // delete operations completed OK ...
				}
				catch ( Exception )
				{
				}
			} // end of if-body userOK == TRUE
			// close up first:
			try 
			{
				// -- quit and close the session (final hour cleanup)
				if ( ns.CanWrite ) // writing stream... receive
				{
					// send QUIT - end the POP3 socket connection normally (no lockup)
					retStr = SendMsg( sw, sr, quitcomm ); 
				}
				client.Close();
				ns.Close();
				sr.Close();
				sw.Close();
			}
			catch ( Exception )
			{
			}
			// if all has gone well, then query 'em ... (otherwise dont mod the display)
			if ( deleOk == true )
			{
				QueryEMails( m_server, m_uname, m_pword );
			}
			else // pass abort flag to UI
			{
				((Form1) m_poppa).m_queryEMailsInProgress = false;
			}
		} // end DeleteEM

		/// <summary>
		/// sel is the zero-based key used by QueryE. All four tables must hold it, since a missing
		/// key yields null and ToString then throws.
		/// </summary>
		public void QuerySelectedItemInfo( int sel )
		{
			((Form1) m_poppa).OnQueryEResults( "QueryAll:", m_htSubject[ sel ].ToString(), m_htFrom[ sel ].ToString(), m_htDateTime[ sel ].ToString(), m_htMsgSize[ sel ].ToString(), true );
		}
		
	}
}
