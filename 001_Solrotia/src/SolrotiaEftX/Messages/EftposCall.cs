namespace Solrotia.SolrotiaEftX.Messages
{
	/// <summary>
	/// A request waiting for its reply: SolrotiaEftXClient.doCall sends it and hands it every
	/// message received until the reply, the message with the request's id, has come.
	/// </summary>
	public class EftposCall
	{
		private SolrotiaEftposRequest request_;
		private SolrotiaEftposResponse response_;

		public EftposCall( SolrotiaEftposRequest request )
		{
			request_ = request;
		}

		public SolrotiaEftposRequest Request
		{
			get { return request_; }
		}

		/// <summary>
		/// The reply, or null while none has come.
		/// </summary>
		public SolrotiaEftposResponse Response
		{
			get { return response_; }
		}

		public bool Finished
		{
			get { return response_ != null; }
		}

		public string getRequestXml()
		{
			return request_.toXml();
		}

		/// <summary>
		/// Keeps the first message whose id is the request's; any other message is left alone.
		/// </summary>
		public void processMessage( SolrotiaEftposResponse response )
		{
			if ( response_ == null && response.Id == request_.Id )
			{
				response_ = response;
			}
		}
	}
}
