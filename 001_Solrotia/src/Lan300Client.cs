/*
 * Runs a framed request, response and event protocol over ClientConnection. Outgoing text is
 * wrapped in an XML element named by its message type, with a four-digit sequence number. It is
 * then prefixed with two numeric fields and colons, and framed between STX and ETX plus two
 * trailing bytes. Incoming bytes pass through PackageParser, TransportDecoder and MessageDecoder,
 * and each result is routed by type to RequestReceived, EventReceived or a caller blocked in
 * request. A failed connect, a connection error or a request timeout closes the link, fails
 * pending requests and arms a one-shot timer that calls Start again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Solrotia
{
	public class Lan300Client : IDisposable
	{
		/// <summary>
		/// Splits a byte stream into frames made of STX, body, ETX and two more bytes, keeping
		/// partial frames between calls; only the body is decoded and passed to onMessage.
		/// </summary>
		public class PackageParser
		{
			public delegate void MessageHandler( string message );
			public event MessageHandler onMessage;
			
			private const byte STX = (byte)0x02;
			private const byte ETX = (byte)0x03;
			
			List<byte> inputBuffer_ = new List<byte>();
			int posSTX_ = -1;
			int posETX_ = -1;
			/// <summary>
			/// Index where the next search starts; posSTX_ and posETX_ hold the frame bounds found
			/// so far, or -1 when none has been found yet.
			/// </summary>
			int posCurr_ = 0;
			
			enum ParserState { AwaitingSTX, AwaitingETX, AwaitingCRC };
			ParserState parserState_;
			
			public void Reset()
			{
				inputBuffer_.Clear();
				posCurr_ = 0;
				posSTX_ = -1;
				posETX_ = -1;
				parserState_ = ParserState.AwaitingSTX;
			}
			
			public void onReceive( byte[] data, int dataSize)
			{
				// Bytes are appended before parsing, so a frame split over several receives is
				// completed on a later call.
				for ( int i = 0; i < dataSize; i++ )
					inputBuffer_.Add( data[i] );
				
				while ( posCurr_ < inputBuffer_.Count )
				{
					switch ( parserState_ )
					{
						case ParserState.AwaitingSTX:
							posSTX_ = inputBuffer_.FindIndex( posCurr_, delegate( byte b ) { return b == STX; } );
							if ( posSTX_ != -1 )
							{
								parserState_ = ParserState.AwaitingETX;
								posCurr_ = posSTX_;
							}
							else
							{
								// No STX remains in the buffer, so every byte it holds is outside
								// a frame and is dropped.
								inputBuffer_.Clear();
								posCurr_ = 0;
							}
							break;

						case ParserState.AwaitingETX:
							posETX_ = inputBuffer_.FindIndex( posCurr_, delegate( byte b ) { return b == ETX; } );
							if ( posETX_ != -1 )
							{
								parserState_ = ParserState.AwaitingCRC;
								posCurr_ = posETX_;
							}
							else
							{
								// No ETX yet: the loop ends, and the next call resumes the search
								// where this scan stopped instead of rescanning.
								posCurr_ = inputBuffer_.Count;
							}
							break;

						case ParserState.AwaitingCRC:
							// Two bytes must follow ETX before the frame is complete. Example:
							// with STX at 0 and ETX at 5, the count must be at least 8; then the
							// body is bytes 1 to 4 and RemoveRange drops bytes 0 to 7, including
							// any bytes before STX.
							if ( posETX_ > inputBuffer_.Count - 3)
							{
								posCurr_ = inputBuffer_.Count;
							}
							else
							{
								List<byte> packBody = inputBuffer_.GetRange( posSTX_ + 1, posETX_ - posSTX_ - 1 );
								string msg = Encoding.ASCII.GetString( packBody.ToArray());
								// The remaining bytes now start at index 0 and the loop continues,
								// so several frames arriving in one receive each raise onMessage.
								parserState_ = ParserState.AwaitingSTX;
								inputBuffer_.RemoveRange( 0, posETX_ + 3 );
								posCurr_ = 0;
								posSTX_ = -1;
								posETX_ = -1;
								
								onMessage( msg );
							}
							break;
					}
				}
			}
			
			public static byte[] encode( string message )
			{
				byte[] bytes = Encoding.ASCII.GetBytes( message );
				// The output is STX, the ASCII bytes of message, ETX and two zero bytes, which the
				// parser skips without reading them.
				byte[] crc16 = { ETX, 0, 0 };
				
				byte[] buff = new byte[4 + message.Length];
				
				buff[0] = STX;
				bytes.CopyTo( buff, 1 );
				crc16.CopyTo( buff, 1 + bytes.Length );
				
				return buff;
			}
			
		}
		
		public class TransportDecoder
		{
			private const int ID_LAN300 = 12;
			private const int ID_DLL = 13;
			
			/// <summary>
			/// Example: "&lt;a/&gt;" becomes "12:13:&lt;a/&gt;".
			/// </summary>
			public static string encode( string message )
			{
				return String.Format( "{0}:{1}:", ID_LAN300, ID_DLL ) + message;
			}
			
			/// <summary>
			/// Returns everything after the second colon without checking the two leading fields,
			/// so "12:13:&lt;a/&gt;" yields "&lt;a/&gt;"; a string with no colon, one colon, or
			/// whose first colon is its last character throws.
			/// </summary>
			public static string decode( string message )
			{
				int firstColon = message.IndexOf( ':' );
				if ( (firstColon == -1) || ( firstColon == message.Length - 1))
					throw new Exception( "Invalid message format" );

				int secondColon = message.IndexOf( ':', firstColon + 1 );
				if ( secondColon == -1 )
					throw new Exception( "Invalid message format" );
				
				return message.Substring( secondColon + 1 );
			}
		}

		public class MessageDecoder
		{
			public static string encode( int id, string type, string message )
			{
				StringBuilder buff = new StringBuilder();
				// Example: id 42, type SKIReq and payload <X/> give
				// <SKIReq><Seq>0042</Seq><X/></SKIReq>.
				buff.AppendFormat( "<{0}><Seq>{1:D4}</Seq>{2}</{0}>", type, id, message );
				return buff.ToString();
			}

			/// <summary>
			/// The root element's name becomes messageType, its first child must be a Seq element
			/// holding an integer id, and the next element is returned whole as the payload;
			/// anything after that element is not read.
			/// </summary>
			public static string decode( string message, out int id, out string messageType )
			{
				XmlTextReader rdr = new XmlTextReader( new StringReader( message) );
				// DTD processing is prohibited, so input containing a DTD makes the reader throw,
				// and no resolver is used.
				rdr.DtdProcessing = DtdProcessing.Prohibit;
				rdr.XmlResolver = null;
				rdr.MoveToContent();
				
				if ( rdr.NodeType != XmlNodeType.Element)
					throw new Exception( "Invalid message XML format" );
				
				messageType = rdr.Name;
				
				if ( !rdr.Read() || ( (rdr.NodeType != XmlNodeType.Element) || ( rdr.Name != "Seq" ) ) )
					throw new Exception( "Invalid message XML format" );
				
				rdr.ReadStartElement(); // Empty, throws if not element start
				string seqStr = rdr.ReadString();
				rdr.ReadEndElement();
				id = Int32.Parse( seqStr );
				
				if ( rdr.MoveToContent() != XmlNodeType.Element )
					throw new Exception( "Invalid message XML format" );
				
				return rdr.ReadOuterXml();
			}
			
			/// <summary>
			/// Turns &amp;lt; and &amp;gt; back into angle brackets; log calls this before sending,
			/// so escaped markup in a log text is sent as raw markup inside the SKILog element.
			/// </summary>
			public static string ReplaceXmlEscape( string message)
			{
				string rightAngleUnescaped = ">";
				string leftAngleUnescaped = "<";
				string leftAngleEscaped = "&lt;";
				string rightAngleEscaped = "&gt;";
				
				message = message.Replace( leftAngleEscaped, leftAngleUnescaped);
				message = message.Replace( rightAngleEscaped, rightAngleUnescaped);
				
				return message;
			}
		}
		
		public delegate void TraceHandler( TraceLevel level, string format, params object[] args );
		public event TraceHandler DoTrace;
		
		public delegate void ConnectionEventHandler();
		public delegate void RequestHandler( int id, string request );
		public event RequestHandler EventReceived;
		public event RequestHandler RequestReceived;
		public event ConnectionEventHandler OnConnected;
		public event ConnectionEventHandler OnConnectionLost;
		
		private ClientConnection _connection = new ClientConnection();
		private PackageParser _packageParser = new PackageParser();
		private IPEndPoint _remoteEP;
		/// <summary>
		/// Requests waiting for a response, keyed by sequence id; where a RequestResult lock is
		/// also taken, the lock on this dictionary is taken first.
		/// </summary>
		private Dictionary<int, RequestResult> _pendingRequests = new Dictionary<int, RequestResult>();
		private class RequestResult
		{
			public string response = null;
			public Exception error = null;
		}
		
		
		private Timer _reconnectTimer = null;
		
		private const string MESSAGE_TYPE_REQUEST = "SKIReq";
		private const string MESSAGE_TYPE_RESPONSE = "SKIRsp";
		private const string MESSAGE_TYPE_EVENT = "SKIEvt";
		private const string MESSAGE_TYPE_LOG_TO_LAN300 = "SKILog";
		
		public Lan300Client( IPEndPoint endpoint )
		{
			_remoteEP = endpoint;
			_connection.OnReceive += new ClientConnection.OnReceiveHandler( onReceive );
			_connection.OnError += new ClientConnection.OnErrorHandler( onConnectionError );
			_packageParser.onMessage += new PackageParser.MessageHandler( onMessage );
			// Created disarmed; armReconnectTimer sets a single due time, and the callback casts
			// its state back to this client.
			_reconnectTimer = new Timer( o => ((Lan300Client) o).onReconnectTimer(), this, Timeout.Infinite, Timeout.Infinite );
		}
		
		public bool IsConnected
		{
			get { return ( _connection != null ) && _connection.IsConnected; }
		}
		
		public string request( string request, int timeoutSec )
		{
			int id = getNextId();
			try
			{
				var res = new RequestResult();
				lock ( _pendingRequests )
				{
					// Sending and registering under one lock means onResponse, which takes the
					// same lock, cannot look up this id before it is added, even if the reply
					// arrives at once.
					send( id, MESSAGE_TYPE_REQUEST, request );
					_pendingRequests.Add( id, res);
				}
				
				lock ( res )
				{
					// An answer that came before this lock was taken has already been pulsed, so
					// it is not waited for.
					if ( res.response != null || res.error != null || Monitor.Wait( res, TimeSpan.FromSeconds( timeoutSec ) ) )
					{
						if ( res.error != null )
							throw res.error;
						return res.response;
					}
				}
				
				// A timeout is treated as a dead link: it drops the connection, fails the other
				// pending requests and arms a reconnect. This runs outside the lock on res, since
				// Close takes the lock on the pending requests before the one on each request.
				onConnectionError( "Request timed out" );
				throw new TimeoutException( "Request timed out" );
			}
			finally
			{
				// Removing an absent key does nothing, so this is harmless when onResponse or
				// Close has already taken the entry out.
				lock ( _pendingRequests )
				{
					_pendingRequests.Remove( id );
				}
			}
		}
		
		public void response( int id, string response )
		{
			send( id, MESSAGE_TYPE_RESPONSE, response );
		}
		
		public void log( string message )
		{
			int id = getNextLogId();
			message = MessageDecoder.ReplaceXmlEscape( message);
			send( id, MESSAGE_TYPE_LOG_TO_LAN300, message);
		}
		
		private void onResponse( int id, string response )
		{
			try
			{ 
				RequestResult res;
				lock ( _pendingRequests )
				{
					// An id that is not pending, such as a reply that arrives after its request
					// timed out and was removed, makes the indexer throw KeyNotFoundException,
					// which is only traced.
					res = _pendingRequests[id];
					_pendingRequests.Remove( id );
				}
				// Setting the result and pulsing under this lock pairs with the checks in request,
				// so the reply is seen whether it lands before or during the wait.
				lock ( res )
				{
					res.response = response;
					Monitor.Pulse( res );
				}
			}
			catch ( KeyNotFoundException )
			{
				DoTrace( TraceLevel.Error, "Solrotia.Lan300Client [{0}] : Unexpected response #{1}", Thread.CurrentThread.ManagedThreadId, id );
			}
		}
		
		private static int _nextId = 0;
		private static int _nextLogId = 0;
		private static object _nextIdSync = new object();
		private static object _nextLogIdSync = new object();
		
		/// <summary>
		/// Static, so all instances share one sequence; ids cycle within 1 to 9999 to fit the
		/// four-digit Seq field, and 1 is returned when the counter wraps to 0.
		/// </summary>
		private static int getNextId()
		{
			lock ( _nextIdSync )
			{
				_nextId = (_nextId + 1) % 10000;
				return _nextId > 0 ? _nextId : 1;
			}
		}
		
		/// <summary>
		/// A separate counter, so log messages do not use up request ids.
		/// </summary>
		private static int getNextLogId()
		{
			lock ( _nextLogIdSync )
			{
				_nextLogId = (_nextLogId + 1) % 10000;
				return _nextLogId > 0 ? _nextLogId : 1;
			}
		}
		
		/// <summary>
		/// Each call re-arms the timer, and Change replaces a due time that has not fired yet, so
		/// several errors in a row still lead to one Start five seconds after the last one.
		/// </summary>
		private void onConnectionError( string descr )
		{
			DoTrace( TraceLevel.Error, "Solrotia.Lan300Client [{0}] : Connection failed: {1}", Thread.CurrentThread.ManagedThreadId, descr );
			OnConnectionLost();
			Close( true );
			armReconnectTimer();
		} 
		
		private void onXmlMessage( string message )
		{
			DoTrace( TraceLevel.Verbose, "Solrotia.Lan300Client [{0}] : onXmlMessage() '{1}'", Thread.CurrentThread.ManagedThreadId, message );
			int id;
			string type;
			// Decode errors propagate to onMessage, which traces them and drops the message.
			string xmlMessage = MessageDecoder.decode( message, out id, out type );
			DoTrace( TraceLevel.Verbose, "Solrotia.Lan300Client [{0}] : onXmlMessage() type={1}, {2} -> '{3}'", Thread.CurrentThread.ManagedThreadId, type, id, xmlMessage );
			// Root element names other than the three checked below are ignored without a trace.
			if ( type == MESSAGE_TYPE_REQUEST )
			{
                if(RequestReceived != null)
				    RequestReceived( id, xmlMessage );
			}
			else if ( type == MESSAGE_TYPE_RESPONSE )
			{
				onResponse( id, xmlMessage);
			}
			else if ( type == MESSAGE_TYPE_EVENT )
			{
                if(EventReceived!=null)
				    EventReceived( id, xmlMessage );
			}
		}
		
		private void onMessage( string message )
		{
			try 
			{
				DoTrace( TraceLevel.Verbose, "Solrotia.Lan300Client [{0}] : onMessage() '{1}'", Thread.CurrentThread.ManagedThreadId, message );
				onXmlMessage( TransportDecoder.decode( message ) );
			}
			catch ( Exception e )
			{
				DoTrace( TraceLevel.Error, "Solrotia.Lan300Client [{0}] : onMessage() Failed: {1}", Thread.CurrentThread.ManagedThreadId, e.Message );
			}
		}
		
		private void onReceive( byte[] data, int dataSize)
		{
			DoTrace( TraceLevel.Verbose, "Solrotia.Lan300Client [{0}] : onReceive() TX({1})", Thread.CurrentThread.ManagedThreadId, dataSize );
			_packageParser.onReceive( data, dataSize );
		}
		
		protected void Close( bool gracefully )
		{
			_connection.Close( gracefully );
			
			// Every waiting request is woken with an error, so request throws "Request
			// interrupted" instead of waiting out its timeout.
			lock ( _pendingRequests )
			{
				foreach ( var r in _pendingRequests.Values )
				{
					lock ( r )
					{
						r.error = new Exception( "Request interrupted" );
						Monitor.Pulse( r );
					}
				}
				_pendingRequests.Clear();
			}
		}
		
		public bool Start()
		{
			try
			{
				// Bytes of a frame cut off on the previous connection are discarded, so they
				// cannot join the new stream.
				_packageParser.Reset();
				_connection.Connect( _remoteEP );
			}
			catch ( Exception e )
			{
				DoTrace( TraceLevel.Error, "Solrotia.Lan300Client [{0}] : Start() Failed: {1}", Thread.CurrentThread.ManagedThreadId, e.Message );
				// A failed connect schedules another Start, so retries repeat every five seconds
				// until one succeeds; OnConnected is raised only on success.
				armReconnectTimer();
				return false;
			}
			OnConnected();
			
			return true;
		}

		private bool Restart()
		{
			Close( true );
			return ( Start() );
		}
		
		private void send( int id, string type, string payload )
		{
			if(!type.Equals( MESSAGE_TYPE_LOG_TO_LAN300))
			{
				DoTrace( TraceLevel.Verbose, "Solrotia.Lan300Client [{0}] : send() {1} -> '{2}'", Thread.CurrentThread.ManagedThreadId, id, payload );
			}
            
			// Encoding runs in the reverse order of decoding: XML envelope, then the numeric
			// prefix, then the STX and ETX frame.
			string message = MessageDecoder.encode( id, type, payload );
			string transportMessage = TransportDecoder.encode( message );
			byte[] raw_data = PackageParser.encode( transportMessage );
			// Throws ConnectionError when not connected; in request this happens before the id is
			// registered, and the exception reaches the caller.
			_connection.Send( raw_data );
		}
		
		public void Dispose()
		{
			// A retry armed before disposal must not reconnect the disposed client.
			_reconnectTimer.Change( Timeout.Infinite, Timeout.Infinite );
			Close( true );
		}
		
		private void armReconnectTimer()
		{
			DoTrace( TraceLevel.Info, "Solrotia.Lan300Client [{0}] : Reconnect in 5 seconds", Thread.CurrentThread.ManagedThreadId );
			// One-shot: the period is infinite, and calling Change again replaces a pending due
			// time.
			_reconnectTimer.Change( 5000, Timeout.Infinite );
		}
		
		private void onReconnectTimer()
		{
			DoTrace( TraceLevel.Info, "Solrotia.Lan300Client [{0}] : onReconnectTimer", Thread.CurrentThread.ManagedThreadId );
			Start();
		}
	}
}
