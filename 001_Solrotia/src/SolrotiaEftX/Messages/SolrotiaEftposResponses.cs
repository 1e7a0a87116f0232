namespace Solrotia.SolrotiaEftX.Messages
{
	/// <summary>
	/// Status: the reply to GetStatus, also sent by the UPT when its state changes.
	/// </summary>
	public class SolrotiaEftposResponseStatus : SolrotiaEftposResponse
	{
		public const string STATE_READY = "Ready";

		public SolrotiaEftposResponseStatus( string id ) : base( id ) {}

		/// <summary>
		/// Ready, Busy or Inactive.
		/// </summary>
		public string State
		{
			get { return getValue( "State" ); }
		}
	}

	/// <summary>
	/// ClearDisplay: the UPT's display is to be cleared.
	/// </summary>
	public class SolrotiaEftposResponseClearDisplay : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseClearDisplay( string id ) : base( id ) {}
	}

	/// <summary>
	/// Display: a text the UPT shows the customer.
	/// </summary>
	public class SolrotiaEftposResponseDisplay : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseDisplay( string id ) : base( id ) {}

		public string Text
		{
			get { return getValue( "Text" ); }
		}
	}

	/// <summary>
	/// Receipt: the receipt of a transaction, sent before its reply, as fixed-width lines with no
	/// line breaks.
	/// </summary>
	public class SolrotiaEftposResponseReceipt : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseReceipt( string id ) : base( id ) {}

		/// <summary>
		/// The width of a line; 25 when not given.
		/// </summary>
		public int Width
		{
			get { return (int)getNumber( "Width", 25 ); }
		}

		public string Text
		{
			get { return getValue( "Text" ); }
		}
	}

	/// <summary>
	/// LastReceipt: the reply to LastReceipt, the receipt of the last transaction.
	/// </summary>
	public class SolrotiaEftposResponseLastReceipt : SolrotiaEftposResponseReceipt
	{
		public SolrotiaEftposResponseLastReceipt( string id ) : base( id ) {}
	}

	/// <summary>
	/// Transaction: the reply to a Transaction request.
	/// </summary>
	public class SolrotiaEftposResponseTransaction : SolrotiaEftposResponse
	{
		public const string RESULT_APPROVED = "Approved";

		public SolrotiaEftposResponseTransaction( string id ) : base( id ) {}

		/// <summary>
		/// Approved, Declined or Cancelled.
		/// </summary>
		public string Result
		{
			get { return getValue( "Result" ); }
		}

		public string ResponseCode
		{
			get { return getValue( "ResponseCode" ); }
		}

		/// <summary>
		/// The amount in cents.
		/// </summary>
		public long Amount
		{
			get { return getNumber( "Amount", 0 ); }
		}

		public string AuthCode
		{
			get { return getValue( "AuthCode" ); }
		}

		/// <summary>
		/// The masked card number.
		/// </summary>
		public string Pan
		{
			get { return getValue( "Pan" ); }
		}

		/// <summary>
		/// The expiry date as MMYY.
		/// </summary>
		public string Expiry
		{
			get { return getValue( "Expiry" ); }
		}

		public string CardType
		{
			get { return getValue( "CardType" ); }
		}

		/// <summary>
		/// The reference the request gave.
		/// </summary>
		public string Reference
		{
			get { return getValue( "Reference" ); }
		}
	}

	/// <summary>
	/// LastTransaction: the reply to LastTransaction, the last transaction's reply once more.
	/// </summary>
	public class SolrotiaEftposResponseLastTransaction : SolrotiaEftposResponseTransaction
	{
		public SolrotiaEftposResponseLastTransaction( string id ) : base( id ) {}
	}

	/// <summary>
	/// CutOver: the UPT closed its settlement period.
	/// </summary>
	public class SolrotiaEftposResponseCutOver : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseCutOver( string id ) : base( id ) {}

		public string Result
		{
			get { return getValue( "Result" ); }
		}
	}

	/// <summary>
	/// ReadCard: the reply to ReadCard, with the tracks of the card read.
	/// </summary>
	public class SolrotiaEftposResponseReadCard : SolrotiaEftposResponse
	{
		public const string RESULT_OK = "OK";
		public const string RESULT_TIMEOUT = "Timeout";
		public const string RESULT_INACTIVE = "Inactive";

		public SolrotiaEftposResponseReadCard( string id ) : base( id ) {}

		/// <summary>
		/// OK, Timeout, Inactive or Cancelled.
		/// </summary>
		public string Result
		{
			get { return getValue( "Result" ); }
		}

		public string Track1
		{
			get { return getValue( "Track1" ); }
		}

		public string Track2
		{
			get { return getValue( "Track2" ); }
		}

		public string Track3
		{
			get { return getValue( "Track3" ); }
		}

		public string EkTrack2
		{
			get { return getValue( "EkTrack2" ); }
		}
	}

	/// <summary>
	/// CardToken: the reply to CardToken, a token for the card read last.
	/// </summary>
	public class SolrotiaEftposResponseGenCardToken : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseGenCardToken( string id ) : base( id ) {}

		/// <summary>
		/// OK or Failed.
		/// </summary>
		public string Result
		{
			get { return getValue( "Result" ); }
		}

		public string Token
		{
			get { return getValue( "Token" ); }
		}
	}

	/// <summary>
	/// CardIn: a card was inserted.
	/// </summary>
	public class SolrotiaEftposResponseCardIn : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseCardIn( string id ) : base( id ) {}
	}

	/// <summary>
	/// CardOut: the card was taken out.
	/// </summary>
	public class SolrotiaEftposResponseCardOut : SolrotiaEftposResponse
	{
		public SolrotiaEftposResponseCardOut( string id ) : base( id ) {}
	}
}
