using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// This base class will encapsulate all information on a payment.
	/// </summary>
	public abstract class Payment
    {
        /// <summary>
        /// Gets or sets the amount of the payment.
        /// </summary>
		public decimal Amount
		{
			get
			{
				return amount;
			}
			set
			{
				amount = value;
			}
		}

        /// <summary>
        /// Gets or sets the amount that corresponds to the payment amount in a foreign currency, 
        /// if required.
        /// </summary>
		public decimal ForeignCurrencyAmount
		{
			get
			{
				return foreignCurrencyAmount;
			}
			set
			{
				foreignCurrencyAmount = value;
			}
		}

        /// <summary>
        /// Gets or sets the abbreviation (e.g EUR) of the foreign currency, if required.
        /// </summary>
		public String ForeignCurrencyAbbreviation
		{
			get
			{
				return foreignCurrencyAbbreviation ?? String.Empty;
			}
			set
			{
				foreignCurrencyAbbreviation = value;
			}
		}

		/// <summary>
		/// Only the amount is set here; the foreign currency fields start at zero and empty until
		/// assigned.
		/// </summary>
		public Payment(decimal amount)
		{
			this.amount = amount;
		}

		/// <summary>
		/// Uses the invariant culture so amounts always log with a dot as decimal separator, for
		/// example 12.50 rather than 12,50.
		/// </summary>
		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("Amount=\"");
			sb.Append(Amount.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("ForeignCurrencyAmount=\"");
			sb.Append(ForeignCurrencyAmount.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("ForeignCurrencyAbbreviation=\"");
			sb.Append(ForeignCurrencyAbbreviation);
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// Amount has no range check, so zero and negative values are accepted.
		/// </summary>
		private decimal amount = 0.0M;

		private decimal foreignCurrencyAmount = 0.0M;

		private String foreignCurrencyAbbreviation = String.Empty;
	}

    /// <summary>
    /// An instance of this class can be passed to the <see cref="IElectronicPayment"/> interface.
    /// </summary>	
	public class CashPayment : Payment
	{
        /// <summary>
        /// Initializes a new instance of the CashPayment class.
        /// </summary>
        /// <param name="amount">The total amount of the payment.</param>
		public CashPayment(decimal amount)
			: base(amount)
		{ }
	}

    /// <summary>
    /// An instance of this class can be passed to the <see cref="IElectronicPayment"/> interface.
    /// </summary>	
	public class ChequePayment : Payment
	{
        /// <summary>
        /// Initializes a new instance of the ChequePayment class.
        /// </summary>
        /// <param name="amount">The total amount of the payment.</param>
		public ChequePayment(decimal amount)
			: base(amount)
		{ }
	}

    /// <summary>
    /// An instance of this class can be passed to the <see cref="IElectronicPayment"/> interface.
    /// </summary>	
	public class NonCashPayment : Payment
	{
        /// <summary>
        /// Gets or sets the subtype of the payment.
        /// </summary>
		public String SubType
		{
			// Never returns null; a null subtype reads back as an empty string.
			get
			{
				return subType ?? String.Empty;
			}
			set
			{
				subType = value;
			}
   		}

        /// <summary>
        /// Initializes a new instance of the NonCashPayment class.
        /// </summary>
        /// <param name="amount">The total amount of the payment.</param>
        /// <param name="subType">The subType of the payment. This can be a special identifier.</param>
		public NonCashPayment(decimal amount, String subType)
			: base(amount)
		{
			// Stored without a check; a null subtype is allowed and reads back empty.
			this.subType = subType;
        }

        /// <summary>
        /// Returns a string with all of the class members and 
        /// their values.
        /// </summary>
		public override String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(base.ToExtendedString());
			sb.Append("SubType=\"");
			sb.Append(SubType);
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		private String subType = String.Empty;
	}

    /// <summary>
    /// An instance of this class can be passed to the <see cref="IElectronicPayment"/> interface.
    /// </summary>	
	public class VoucherPayment : Payment
	{
        /// <summary>
        /// Gets or sets the subtype of the payment.
        /// </summary>
		public String SubType
		{
			get
			{
				return subType ?? String.Empty;
			}
			set
			{
				subType = value;
			}
   		}

        /// <summary>
        /// Initializes a new instance of the VoucherPayment class.
        /// </summary>
        /// <param name="amount">The total amount of the payment.</param>
        /// <param name="subType">The subType of the payment. This can be a special identifier.</param>
		public VoucherPayment(decimal amount, String subType)
			: base(amount)
		{
			// Stored without a check; a null subtype is allowed and reads back empty.
			this.subType = subType;
        }

        /// <summary>
        /// Returns a string with all of the class members and 
        /// their values.
        /// </summary>
		public override String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(base.ToExtendedString());
			sb.Append("SubType=\"");
			sb.Append(SubType);
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		private String subType = String.Empty;
	}

    /// <summary>
    /// An instance of this class can be passed to the <see cref="IElectronicPayment"/> interface.
    /// </summary>	
	public class CardPayment : Payment
	{
        /// <summary>
        /// Gets or sets the card.
        /// </summary>
		public Card Card
		{
			get
			{
				return card;
			}
			set
			{
				// The setter rejects null, but the constructor assigns the field directly, so a
				// null card can still get in that way.
				if (value == null) throw new ArgumentNullException("Card", "may not be null");
				card = value;
			}
		}

        /// <summary>
        /// Gets or sets the authorization number that 
        /// was issued by the card issuer and sent to the 
        /// turnstile by the <see cref="IElectronicPayment"/> implementation.
        /// </summary>
		public String AuthorizationNumber
		{
			// Never returns null; unset or null values read back as an empty string.
			get
			{
				return authorizationNumber ?? String.Empty;
			}
			set
			{
				authorizationNumber = value;
			}
		}	

		public String TransactionNumber
		{
			get
			{
				return transactionNumber ?? String.Empty;
			}
			set
			{
				transactionNumber = value;
			}
		}

        public String ServiceCode
		{
			get
			{
				return serviceCode ?? String.Empty;
			}
			set
			{
				serviceCode = value;
			}
        }

        /// <summary>
        /// Initializes a new instance of the CardPayment class.
        /// </summary>
        /// <param name="card">The Card object with the appropriate ID and issuer.</param>
        /// <param name="amount">The total amount of the payment.</param>
        public CardPayment(Card card, decimal amount)
			: base(amount)
		{
			// Bypasses the Card setter, so no null check happens at construction.
			this.card = card;
		}

        /// <summary>
        /// Returns a string with all of the class members and 
        /// their values.
        /// </summary>
		public override String ToExtendedString()
		{
			// Needs a non-null Card; a card payment built with null throws NullReferenceException
			// here.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(base.ToExtendedString());
			sb.Append("Card=\"");
			sb.Append(this.Card.ToExtendedString());
			sb.Append("\"\r\n");
			sb.Append("AuthorizationNumber=\"");
			sb.Append(AuthorizationNumber);
			sb.Append("\"\r\n");
			sb.Append("TransactionNumber=\"");
			sb.Append(TransactionNumber);
			sb.Append("\"\r\n");
			sb.Append("ServiceCode=\"");
			sb.Append(ServiceCode);
			sb.Append("\"\r\n");
			return sb.ToString();
		}
		
		private Card card = null;
		
		private String authorizationNumber = String.Empty;
		
		private String transactionNumber = String.Empty;
		
        private String serviceCode = String.Empty;
    }

    /// <summary>
    /// An amount to be refunded, the item of a <see cref="RefundCollection"/>.
    /// </summary>	
	public class Refund : Payment
	{
        /// <summary>
        /// Initializes a new instance of the Refund class.
        /// </summary>
        /// <param name="amount">The amount to refund.</param>
		public Refund(decimal amount)
			: base(amount)
		{ }
	}
}
