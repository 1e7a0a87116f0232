using System;
using System.Text;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// Base of all cards a terminal reads or charges: the number, the expiry date, the issuer and
	/// the electronic data read from the card.
	/// </summary>
	[Serializable]
	public class Card
	{
		/// <summary>
		/// Stands for "no card"; callers compare against this instance.
		/// </summary>
		private static Card none = new Card();
		public static readonly Card NoCard = none;

		private string number = null;
		private string expiryDate = null;
		private CardIssuer issuer = CardIssuer.Unknown;
		private ElectronicData electronicData = ElectronicData.None;

		/// <summary>
		/// Gets or sets the card number; null reads back as empty.
		/// </summary>
		public string Number
		{
			get
			{
				return number ?? string.Empty;
			}
			set
			{
				number = value;
			}
		}

		/// <summary>
		/// Gets or sets the expiry date as "MM/YY"; null reads back as empty.
		/// </summary>
		public string ExpiryDate
		{
			get
			{
				return expiryDate ?? string.Empty;
			}
			set
			{
				expiryDate = value;
			}
		}

		/// <summary>
		/// Gets or sets the issuer; null reads back as CardIssuer.Unknown.
		/// </summary>
		public CardIssuer Issuer
		{
			get
			{
				return issuer ?? CardIssuer.Unknown;
			}
			set
			{
				issuer = value;
			}
		}

		/// <summary>
		/// Gets or sets the data read from the card; null reads back as ElectronicData.None.
		/// </summary>
		public ElectronicData ElectronicData
		{
			get
			{
				return electronicData ?? ElectronicData.None;
			}
			set
			{
				electronicData = value;
			}
		}

		/// <summary>
		/// Creates a card with no number, no expiry date, an unknown issuer and no data.
		/// </summary>
		protected Card()
		{
		}

		/// <summary>
		/// Creates a card that carries the given electronic data.
		/// </summary>
		protected Card(ElectronicData electronicData)
		{
			this.electronicData = electronicData;
		}

		public virtual string ToExtendedString()
		{
			StringBuilder result = new StringBuilder();

			result.Append(GetType().ToString());
			result.Append(":\r\n");
			result.Append("Number=\"");
			result.Append(Number);
			result.Append("\"\r\n");
			result.Append("ExpiryDate=\"");
			result.Append(ExpiryDate);
			result.Append("\"\r\n");
			result.Append("Issuer=\"");
			result.Append(Issuer.ToExtendedString());
			result.Append("\"\r\n");
			result.Append("ElectronicData=\"");
			result.Append(ElectronicData.ToExtendedString());
			result.Append("\"\r\n");

			return result.ToString();
		}
	}

	/// <summary>
	/// A credit or debit card of a card company; a card stored earlier is known by its reference id.
	/// </summary>
	[Serializable]
	public class CreditCard : Card
	{
		private string cardVerificationCode = null;
		private string hashId = null;
		private string referenceId = null;

		public string CardVerificationCode
		{
			get
			{
				return cardVerificationCode ?? string.Empty;
			}
			set
			{
				cardVerificationCode = value;
			}
		}

		public string HashId
		{
			get
			{
				return hashId ?? string.Empty;
			}
			set
			{
				hashId = value;
			}
		}

		public string ReferenceId
		{
			get
			{
				return referenceId ?? string.Empty;
			}
			set
			{
				referenceId = value;
			}
		}

		/// <summary>
		/// Creates a card known by the reference id of an earlier read.
		/// </summary>
		public CreditCard(string referenceId)
		{
			this.referenceId = referenceId;
		}

		/// <summary>
		/// Creates a card from the data read from it.
		/// </summary>
		public CreditCard(ElectronicData electronicData) : base(electronicData)
		{
		}

		/// <summary>
		/// The verification code is written as one asterisk per character, like the tracks.
		/// </summary>
		public override string ToExtendedString()
		{
			StringBuilder result = new StringBuilder();

			result.Append(base.ToExtendedString());
			result.Append("CardVerificationCode=\"");
			result.Append('*', CardVerificationCode.Length);
			result.Append("\"\r\n");
			result.Append("HashId=\"");
			result.Append(HashId);
			result.Append("\"\r\n");
			result.Append("ReferenceId=\"");
			result.Append(ReferenceId);
			result.Append("\"\r\n");

			return result.ToString();
		}
	}

	/// <summary>
	/// A card of the operator's own customers, which may carry a value.
	/// </summary>
	[Serializable]
	public class CustomerCard : Card
	{
		private bool allowsPartialPayment;
		private CardValue value = null;

		public bool AllowsPartialPayment
		{
			get
			{
				return allowsPartialPayment;
			}
			set
			{
				allowsPartialPayment = value;
			}
		}

		/// <summary>
		/// Gets or sets the value on the card, or null when the card carries none.
		/// </summary>
		public CardValue Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public CustomerCard(ElectronicData electronicData) : base(electronicData)
		{
		}

		public override string ToExtendedString()
		{
			StringBuilder result = new StringBuilder();

			result.Append(base.ToExtendedString());
			result.Append("AllowsPartialPayment=\"");
			result.Append(AllowsPartialPayment.ToString());
			result.Append("\"\r\n");
			if (Value != null)
			{
				result.Append("Value=\"");
				result.Append(Value.ToExtendedString());
				result.Append("\"\r\n");
			}

			return result.ToString();
		}
	}

	/// <summary>
	/// An electronic purse: a card that holds money of its own.
	/// </summary>
	[Serializable]
	public class ElectronicPurseCard : Card
	{
		private bool allowsPartialPayment;
		private CardValue value = null;

		public bool AllowsPartialPayment
		{
			get
			{
				return allowsPartialPayment;
			}
			set
			{
				allowsPartialPayment = value;
			}
		}

		/// <summary>
		/// Gets or sets the value on the card, or null when it is not known.
		/// </summary>
		public CardValue Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public ElectronicPurseCard(string number, string expiryDate, CardIssuer issuer)
		{
			Number = number;
			ExpiryDate = expiryDate;
			Issuer = issuer;
		}

		public override string ToExtendedString()
		{
			StringBuilder result = new StringBuilder();

			result.Append(base.ToExtendedString());
			result.Append("AllowsPartialPayment=\"");
			result.Append(AllowsPartialPayment.ToString());
			result.Append("\"\r\n");
			if (Value != null)
			{
				result.Append("Value=\"");
				result.Append(Value.ToExtendedString());
				result.Append("\"\r\n");
			}

			return result.ToString();
		}
	}
}
