/*
 * Exchanges ASCII XML messages, each one a Message element, with an EFTPOS controller over one
 * ClientConnection. Received text builds up in a buffer, is cut at each closing Message tag, and
 * each piece is parsed into a response object chosen by its type attribute. Each parsed response
 * is raised through EventMessageReceived and offered to every call waiting in doCall. Such a call
 * wakes when it reports itself finished, when it times out, or when Close releases it. A
 * connection error closes the link and reconnects at once, and Send connects first when the link
 * is down.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using Solrotia.SolrotiaEftX.Messages;

namespace Solrotia.SolrotiaEftX
{
	public class SolrotiaEftXClient : IDisposable
	{
		private static int nextId = 0;
		private static object sync = new Object();

		public delegate void TraceHandler( TraceLevel level, string format, params object[] args );
		public event TraceHandler DoTrace;
		
		public delegate void SolrotiaEftposResponseHandler( SolrotiaEftXClient sender, SolrotiaEftposResponse response );
		public event SolrotiaEftposResponseHandler EventMessageReceived;
		
		/// <summary>
		/// Six-digit ids shared by all instances, running from 000001 to 899999 and then 000000;
		/// for example 42 gives "000042".
		/// </summary>
		public static string getNextId()
		{
			lock ( sync )
			{
				nextId = (nextId + 1) % 900000;
				return nextId.ToString( "000000" );
			}
		}
		
		protected static void LogToConsole( string format, params object[] args )
		{
		}
		
		ClientConnection connection_ = new ClientConnection();
		private IPEndPoint _remoteEP;

		public enum CallResult { OK, SendFailed, ReceiveFailed }
		
		/// <summary>
		/// Holds received text that has not yet formed a complete message; only OnReceive reads and
		/// changes it.
		/// </summary>
		StringBuilder builder = new StringBuilder();
		/// <summary>
		/// EftposCall objects waiting in doCall; when both locks are held, pendingCallsListLock is
		/// taken before the call's own lock.
		/// </summary>
		IList pendingCallsList = new ArrayList();
		object pendingCallsListLock = new object();
		private TimeSpan _xmlRespTimeout;
		
		public SolrotiaEftXClient( IPEndPoint endpoint, int xmlRespTimeoutSec )
		{
			_remoteEP = endpoint;
			// Default wait for doCall when it is not given a timeout of its own.
			_xmlRespTimeout = new TimeSpan( 0, 0, xmlRespTimeoutSec );
			connection_.OnReceive += new ClientConnection.OnReceiveHandler( OnReceive );
			connection_.OnError += new ClientConnection.OnErrorHandler( OnConnectionError );
		}
		
		private void OnConnectionError( string descr )
		{
			DoTrace( TraceLevel.Error, "Solrotia.TorvozoTerminal [{0}] : Connection to SCR controller failed: {1}", Thread.CurrentThread.ManagedThreadId, descr );
			// Restart closes first, which wakes every waiting call with an unfinished result, and
			// then makes one connect attempt.
			Restart();
		}
		
		protected void onReceiveEftposMessage( SolrotiaEftposResponse eftposResponse )
		{
			// The event and all calls are handled under the list lock, so doCall cannot add or
			// remove calls while a response is being offered to them.
			lock ( pendingCallsListLock ) 
			{
				EventMessageReceived( this, eftposResponse);
				foreach ( EftposCall c in pendingCallsList ) 
				{
					lock ( c )
					{
						// An exception from one call is traced and does not stop the remaining
						// calls from seeing the response.
						try
						{
						    c.processMessage( eftposResponse );
						}
						catch ( Exception e )
						{
						    DoTrace( TraceLevel.Error, "Solrotia.TorvozoTerminal : exception from processMessage : {0}", e.Message );
						}
						// A call that has not finished keeps waiting; only a finished one is
						// pulsed.
						if ( c.Finished ) 
						{
							Monitor.Pulse( c );
						}
					}
				}
			}
		}
		
		protected SolrotiaEftposResponse onReceiveXml( string xml )
		{
			SolrotiaEftposResponse response = null;
			XmlTextReader rdr = new XmlTextReader( new System.IO.StringReader(xml ) );
			rdr.DtdProcessing = DtdProcessing.Prohibit;
			rdr.XmlResolver = null;
			// Only the first node is examined. If it is not an element named Message, or its type
			// is unknown, nothing is dispatched and null is returned. Each pass ends in break, so
			// at most one element is read.
			while ( rdr.Read() )
			{
				if ( rdr.NodeType != XmlNodeType.Element )
					break;

				if ( rdr.Name != "Message" )
				{
					DoTrace( TraceLevel.Error, "Solrotia.TorvozoTerminal : Unexpected XML root node '{0}'", rdr.Name );
					break;
				}

				string messageType = rdr.GetAttribute( "type" );
				string messageId = rdr.GetAttribute( "id" );
				DoTrace( TraceLevel.Info, "Solrotia.TorvozoTerminal Message received: type={0}, id={1}", messageType, messageId );
				
				if ( (messageType == "Status") || (messageType == "GetStatus") )
				{
					response = new SolrotiaEftposResponseStatus( messageId );
				}
				else if ( messageType == "ClearDisplay" )
				{
					response = new SolrotiaEftposResponseClearDisplay( messageId );
				}
				else if ( messageType == "Display" )
				{
					response = new SolrotiaEftposResponseDisplay( messageId );
				}
				else if ( messageType == "Receipt" )
				{
					response = new SolrotiaEftposResponseReceipt( messageId );
				}
				else if ( messageType == "Transaction" )
				{
					response = new SolrotiaEftposResponseTransaction( messageId );
				}
				else if ( messageType == "CutOver" )
				{
					response = new SolrotiaEftposResponseCutOver( messageId );
				}
				else if ( messageType == "LastReceipt" )
				{
					response = new SolrotiaEftposResponseLastReceipt( messageId );
				}
				else if ( messageType == "LastTransaction" )
				{
					response = new SolrotiaEftposResponseLastTransaction( messageId );
				}
				else if ( messageType == "ReadCard" )
				{
					response = new SolrotiaEftposResponseReadCard( messageId );
				}
				else if ( messageType == "CardToken" )
				{
					response = new SolrotiaEftposResponseGenCardToken( messageId );
				}
				else if ( messageType == "CardIn" )
				{
					response = new SolrotiaEftposResponseCardIn( messageId );
				}
				else if ( messageType == "CardOut" )
				{
					response = new SolrotiaEftposResponseCardOut( messageId );
				}
				else
				{
					DoTrace( TraceLevel.Verbose, "Solrotia.TorvozoTerminal : unrecognized message type received: {0}", messageType );
					break;
				}
				
				// A response that fromXml rejects is still returned but is not dispatched.
				if ( !response.fromXml( rdr ) )
					break;
				
				onReceiveEftposMessage( response );
				break;
			}
			return response;
		}
		
		private int flattenPosInXmlStr( string xmlStr, int lineNum, int linePos, string eolDelim )
		{
			string [] lines = xmlStr.Split( new string[] { eolDelim }, StringSplitOptions.None );
			if ( lines.Length == 1 ) return -1;
			
			int pos = 0;
			for ( int i = 0; (i < (lineNum - 1) && (i < lines.Length )); i++ )
			{
				pos += lines[i].Length + eolDelim.Length;
			}
			
			return pos + linePos - 1;
		}
		
		private int flattenPosInXmlStr( string xmlStr, int lineNum, int linePos )
		{
			// CRLF is tried first; splitting such text on a lone CR would leave each LF at the
			// start of the next line and put the index one short.
			if ( lineNum == 1 ) return linePos - 1;
			int res = flattenPosInXmlStr(xmlStr, lineNum, linePos, "\r\n");
			if ( res == -1 )
				res = flattenPosInXmlStr(xmlStr, lineNum, linePos, "\r" );
			if ( res == -1 )
				res = flattenPosInXmlStr(xmlStr, lineNum, linePos, "\n" );
			return res;
		}
		
		private void tryParseXmlStripPrefix( string xmlMessage )
		{
			do
			{
				try 
				{
					onReceiveXml( xmlMessage );
					break;
				}
				catch ( XmlException e )
				{
					int offset = flattenPosInXmlStr(xmlMessage, e.LineNumber, e.LinePosition);
					offset = xmlMessage.IndexOf('<', offset );
					if ( (offset >= xmlMessage.Length) || (offset == -1) ) {
						DoTrace( TraceLevel.Warning, "Solrotia.TorvozoTerminal [{0}] Failed to parse XML message :\r\n'{1}'", 
						         Thread.CurrentThread.ManagedThreadId, xmlMessage );
						break;
					}
					xmlMessage = xmlMessage.Substring( offset );
					DoTrace( TraceLevel.Warning, "Solrotia.TorvozoTerminal [{0}] Failed to parse XML message, retry from pos {1},{2} :\r\n'{3}'", 
					         Thread.CurrentThread.ManagedThreadId, e.LineNumber, e.LinePosition, xmlMessage );
				}
				catch ( Exception e )
				{
					// Any other exception ends the attempt after tracing.
					DoTrace( TraceLevel.Warning, "Solrotia.TorvozoTerminal [{0}] Failed to parse XML message, error \r\n'{1}' :\r\n'{2}'", 
					         Thread.CurrentThread.ManagedThreadId, e.ToString(), xmlMessage );
					break;
				}
			} while ( true );
		}
		
		protected void OnReceive( byte[] data, int dataSize )
		{
			// Each byte decodes to one character on its own, so a receive that splits a message
			// only leaves a partial message in builder, which later receives complete.
			string rcvdData = Encoding.ASCII.GetString( data, 0, dataSize );
			DoTrace( TraceLevel.Verbose, "Solrotia.TorvozoTerminal [{0}] : OnReceive() '{1}'", Thread.CurrentThread.ManagedThreadId, rcvdData );

			builder.Append( rcvdData );
			
			int posEnd;
			string xmlMessage = builder.ToString();
			string xmlMsgToProcess = "";
			
			// Each pass handles the text up to the first closing tag. Example: with "
			// <Message>a</Message><Mes" buffered, posEnd is 11 and posStart 1, the 20 characters
			// "<Message>a</Message>" are parsed, 21 are removed, and "<Mes" stays for the next
			// receive.
			while( (posEnd = xmlMessage.IndexOf( "</Message>" )) > 0 )
			{
				int posStart = 0;
				while ( posStart < xmlMessage.Length ) 
				{
					if ( (xmlMessage[posStart] == '\0') ||
					     (xmlMessage[posStart] == '\r') ||
					     (xmlMessage[posStart] == '\n') ||
					     (xmlMessage[posStart] == ' ') )
					{
						posStart++;
					}
					else
					{
						break;
					}
				}
				
				xmlMsgToProcess = xmlMessage.Substring( posStart, posEnd + "</Message>".Length-posStart );
				tryParseXmlStripPrefix( xmlMsgToProcess );
				while( posEnd < xmlMessage.Length && xmlMessage[posEnd] == '\0' )
				{
					++posEnd;
				}
				builder.Remove( 0, posEnd + "</Message>".Length );
				xmlMessage = builder.ToString();
			}
		}
		
		protected void Close( bool gracefully )
		{
			try
			{
				connection_.Close( gracefully );
			}
			catch ( Exception e )
			{
				LogToConsole( e.ToString() );
				// ignore
			}
			
			// Each waiting call is woken at once instead of running to its timeout.
			lock ( pendingCallsListLock )
			{
				foreach ( EftposCall c in pendingCallsList )
				{
					lock ( c )
					{
						Monitor.Pulse( c );
					}
				}
				pendingCallsList.Clear();
			}
		}

		/// <summary>
		/// A failed connect is only traced here; the next Send tries to connect again.
		/// </summary>
		public bool Start()
		{
			try
			{
				connection_.Connect( _remoteEP );
			}
			catch ( Exception e )
			{
				DoTrace( TraceLevel.Error, "Solrotia.TorvozoTerminal [{0}] : Start() Failed: {1}", Thread.CurrentThread.ManagedThreadId, e.Message );
				return false;
			}

			return true;
		}
		
		private bool Restart()
		{
			Close( true );
			return ( Start() );
		}
		
		public bool Send( SolrotiaEftposRequest rq )
		{
			return Send( rq.toXml() );
		}
		
		private bool Send( EftposCall call )
		{
			return Send( call.getRequestXml() );
		}
		
		private bool Send( string data )
		{
			try
			{
				DoTrace( TraceLevel.Verbose, "Solrotia.TorvozoTerminal [{0}] : Send() '{1}'", Thread.CurrentThread.ManagedThreadId, data );
				// Connects on demand, so a call made while the link is down first makes one Start
				// attempt.
				if ( !connection_.IsConnected && !Start() )
				{
					DoTrace( TraceLevel.Error, "Solrotia.TorvozoTerminal [{0}] : Send() Can't send - not connected!", Thread.CurrentThread.ManagedThreadId );
					return false;
				}
				connection_.Send( Encoding.ASCII.GetBytes( data) );
			}
			catch ( Exception e )
			{
				DoTrace( TraceLevel.Error, "Solrotia.TorvozoTerminal [{0}] : Send() Failed: {1}", Thread.CurrentThread.ManagedThreadId, e.Message );
				return false;
			}
			return true;
		}
		
		public void Dispose()
		{
			LogToConsole( "SolrotiaEftxClient.Dispose" );
			
			onDispose( true );
			Close( true );
		}
		
		protected virtual void onDispose( bool bDispose )
		{
		}
		
		/// <summary>
		/// A positive timeout is in milliseconds; zero or less uses the seconds value given to the
		/// constructor.
		/// </summary>
		public CallResult doCall( EftposCall call, int timeout = 0 )
		{
			if ( call == null ) return CallResult.SendFailed;
			
			lock ( pendingCallsListLock )
			{
				pendingCallsList.Add( call );
			}
				
			CallResult ret;
			// The call's lock is held from before Send until Wait releases it, so
			// onReceiveEftposMessage cannot process and pulse this call before the wait begins,
			// and a quick reply is not missed.
			Monitor.Enter( call );
			if ( Send( call ) )
			{
				Monitor.Wait( call, (timeout > 0 ? new TimeSpan( 0, 0, 0, 0,
				                    timeout) : _xmlRespTimeout ) );
				// Wait's return value is not used and Finished alone decides, so a pulse from
				// Close gives ReceiveFailed.
				ret = call.Finished ? CallResult.OK : CallResult.ReceiveFailed;
			}
			else
			{
				ret = CallResult.SendFailed;
			}
			Monitor.Exit( call );

			lock ( pendingCallsListLock )
			{
				pendingCallsList.Remove( call );
			}

			return ret;
		}
	}
}
