/*
 * Carries the outcome of a finished payment transaction: a timestamp fixed at construction and an
 * optional receipt text, plus a key="value" text dump of both.
 */
using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// Returns the results of a payment transaction
	/// </summary>
	[Serializable()]
	public class FinalizeResult
	{

		public DateTime Timestamp
		{
			get
			{
				return timestamp;
			}
		}

		public String AdditionalReceiptText
		{
			get
			{
				return additionalReceiptText ?? String.Empty;
			}
			set
			{
				additionalReceiptText = value;
			}
		}

		public FinalizeResult(DateTime timestamp)
		{
			this.timestamp = timestamp;
		}

		/// <summary>
		/// Without an argument, the timestamp is the local DateTime.Now at creation.
		/// </summary>
		public FinalizeResult()
			: this(System.DateTime.Now)
		{ }

		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("Timestamp=\"");
			// The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no zone or offset.
			sb.Append(Timestamp.ToString("s", CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("AdditionalReceiptText=\"");
			// A null field appends nothing, so it prints the same as empty text.
			sb.Append(additionalReceiptText);
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		private DateTime timestamp;

		private String additionalReceiptText = String.Empty;

	}
}
