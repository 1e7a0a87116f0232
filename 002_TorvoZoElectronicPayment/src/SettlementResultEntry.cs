/*
 * Records one read-only settlement line: an issuer with its transaction count, total amount,
 * timestamp, transferred flag and comment, all fixed in the constructor, since only getters are
 * exposed. The shorter constructors chain to the full one; they fill transferred with false and
 * comment with empty text, and the shortest one also sets the timestamp to the local current time.
 * ToExtendedString prints the issuer's own text followed by the count, amount, time and flag.
 */
using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class SettlementResultEntry
	{
		public String Comment
		{
			get
			{
				return comment ?? String.Empty;
			}
		}

		public CardIssuer Issuer
		{
			get
			{
				return issuer;
			}
		}

		public int NumberOfTransactions
		{
			get
			{
				return numberOfTransactions;
			}
		}

		public decimal TotalAmount
		{
			get
			{
				return totalAmount;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				return timestamp;
			}
		}

		public bool Transferred
		{
			get
			{
				return transferred;
			}
		}

		/// <summary>
		/// No argument is checked; a null issuer is stored as is, and a null comment reads back as
		/// empty.
		/// </summary>
		public SettlementResultEntry(CardIssuer issuer, int numberOfTransactions, decimal totalAmount, 
			DateTime timestamp, bool transferred, String comment)
		{
			this.issuer = issuer;
			this.numberOfTransactions = numberOfTransactions;
			this.totalAmount = totalAmount;
			this.timestamp = timestamp;
			this.transferred = transferred;
			this.comment = comment;
		}

		public SettlementResultEntry(CardIssuer issuer, int numberOfTransactions, decimal totalAmount,
			DateTime timestamp, bool transferred)
			: this(issuer, numberOfTransactions, totalAmount, timestamp, transferred, String.Empty)
		{ }

		public SettlementResultEntry(CardIssuer issuer, int numberOfTransactions, decimal totalAmount,
			DateTime timestamp)
			: this(issuer, numberOfTransactions, totalAmount, timestamp, false, String.Empty)
		{ }
		
		public SettlementResultEntry(CardIssuer issuer, int numberOfTransactions, decimal totalAmount)
			: this(issuer, numberOfTransactions, totalAmount, DateTime.Now, false, String.Empty)
		{ }

		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("Issuer=\"");
			// Requires a non-null Issuer, because its ToExtendedString is called directly.
			sb.Append(Issuer.ToExtendedString());
			sb.Append("\"\r\n");
			sb.Append("NumberOfTransactions=\"");
			sb.Append(NumberOfTransactions.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("TotalAmount=\"");
			sb.Append(TotalAmount.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("Timestamp=\"");
			// The "u" pattern prints yyyy-MM-dd HH:mm:ssZ from the stored value without converting
			// it to UTC.
			sb.Append(Timestamp.ToString("u", CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("Transferred=\"");
			// Prints True or False.
			sb.Append(Transferred.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			return sb.ToString();
		}


		private String comment = null;

		private CardIssuer issuer = null;

		private int numberOfTransactions = 0;

		private decimal totalAmount = 0.0M;

		private DateTime timestamp;

		private bool transferred = false;

	}
}
