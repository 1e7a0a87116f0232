/*
 * Wraps one IPv4 TCP socket with an asynchronous receive loop and a send path that runs one send
 * at a time. Connect opens the socket synchronously and starts the first receive. Each completed
 * receive is handed to OnReceive, and a new receive is posted after that handler returns, so
 * receive callbacks for one socket run one after another. Send starts at most one BeginSend and
 * queues the rest, and SendCallback drains the queue in order. Failures in either loop go to
 * OnError, except those that come from Close, which only reach the debug log.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Solrotia
{
	public class ConnectionError : Exception
	{
		public ConnectionError( string what ) : base( what )
		{}
	}
	
	public class ClientConnection
	{
		private Socket socket_;
		/// <summary>
		/// Every receive reuses this array, and the OnReceive handler gets the array itself; it
		/// must finish with the bytes before returning, because the next receive is posted right
		/// after it and overwrites them.
		/// </summary>
		private byte[] buffer_ = new byte[4096];
		private Queue sendQueue_ = new Queue();
		/// <summary>
		/// True while a BeginSend is outstanding; Send and SendCallback read and write it under the
		/// lock on sendQueue_.
		/// </summary>
		private bool sending_ = false;
		// Set by Close, so a read or send that ends because of it is not reported as an error.
		private volatile bool closed_ = false;
		
		public delegate void OnReceiveHandler( byte[] data, int dataSize );
		public event OnReceiveHandler OnReceive;
		public delegate void OnErrorHandler( string descr );
		public event OnErrorHandler OnError;
		
		public bool IsConnected
		{
			get
			{
				return ( socket_ != null ) && socket_.Connected;
			}
		}
		
		public void Connect( IPEndPoint remoteEP )
		{
			// Without this, a flag left true by the previous socket would make every Send only
			// queue its data.
			sending_ = false;
			sendQueue_.Clear();
			closed_ = false;
			
			socket_ = new Socket( AddressFamily.InterNetwork,
			                      SocketType.Stream, ProtocolType.Tcp );
			// Blocks until connected and throws on failure, so no receive is started for a socket
			// that never connected.
			socket_.Connect(remoteEP );
			Receive();
		}
		
		public void Close( bool gracefully )
		{
			try
			{
				if ( socket_ == null ) return;
				closed_ = true;
				if ( gracefully ) socket_.Shutdown( SocketShutdown.Both );
				socket_.Close();
			}
			catch ( Exception e )
			{
				Debug.WriteLine( "[TorvozoTerminal] Exception while closing socket: " + e.ToString() );
				// ignore
			}
		}		

		private void Receive()
		{
			socket_.BeginReceive( buffer_, 0, buffer_.Length, SocketFlags.None,
            	                 new AsyncCallback( ReceiveCallback), this );
		}
      	
		private static void ReceiveCallback( IAsyncResult ar )
      	{
			ClientConnection cc = (ClientConnection) ar.AsyncState;

         	try
         	{
	            int bytesRead = cc.socket_.EndReceive( ar );
            	// Zero bytes means the remote side closed the stream, and no further receive is
            	// posted.
            	if ( bytesRead > 0 )
            	{
            		cc.OnReceive( cc.buffer_, bytesRead );
            		cc.socket_.BeginReceive( cc.buffer_, 0,
            		                         cc.buffer_.Length, SocketFlags.None,
            		                         new AsyncCallback( ReceiveCallback ), cc );
            	}
            	else if ( !cc.closed_ )
					cc.OnError ("ClientConnection closed by remote host");
         	}
         	catch ( Exception e ) when ( e is ObjectDisposedException || cc.closed_ )
         	{
         		Debug.WriteLine( "ReceiveCallback : socket disposed" );
         	}
         	catch ( Exception e )
         	{
				cc.OnError ("ClientConnection.ReceiveCallback failed: " + e.Message);
         	}
		}

      	public void Send( byte[] data )
		{
         	if ( !IsConnected )
         		throw new ConnectionError( "Not connected" );
         		
         	lock ( sendQueue_ )
         	{
	         	// Later buffers wait in order behind the one in flight, so bytes from separate
	         	// Send calls never interleave on the stream.
	         	if ( sending_ )
	         	{
	         		sendQueue_.Enqueue( data );
	         		return;
	         	}
	         	
	         	sending_ = true;
         	
	         	socket_.BeginSend( data, 0, data.Length, SocketFlags.None,
	         	       new AsyncCallback( SendCallback ), this );
         	}
		}
      	
		private static void SendCallback( IAsyncResult ar )
      	{
			ClientConnection cc = (ClientConnection) ar.AsyncState;
         	
	         try
         	{
				cc.socket_.EndSend( ar );
	         	lock ( cc.sendQueue_ )
	         	{
	         		// The next buffer is started under the same lock, so Send cannot start a
	         		// competing send between this check and the BeginSend.
	         		if ( cc.sendQueue_.Count > 0 )
	         		{
	         			Debug.WriteLine( "[TorvozoTerminal] SendCallback. qsize = " + cc.sendQueue_.Count );
	         			byte[] data = cc.sendQueue_.Dequeue() as byte[];
						cc.socket_.BeginSend( data, 0, data.Length, SocketFlags.None,
						                  new AsyncCallback( SendCallback ), cc );
	         		}
	         		else
	         			cc.sending_ = false;
	         	}
         	}
			catch ( Exception e ) when ( e is ObjectDisposedException || cc.closed_ )
         	{
				Debug.WriteLine( "[TorvozoTerminal] SendCallback : socket disposed" );
				// ignore
         	}
			catch ( Exception e )
         	{
				cc.OnError ("ClientConnection.SendCallback failed: " + e.Message);
         	}
		}
      	
	}
}
