using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the information for a done transaction.
    /// </summary>
    [Serializable()]
    public class TransactionDoneResult : TransactionResult
    {
        // The authorization number stored for this purchase
        private string authorizationNumber = string.Empty;
        // The transaction number stored for this purchase
        private string transactionNumber = string.Empty;
        // The service code stored for this purchase
        private string serviceCode = string.Empty;
        // The card for this transaction
        private Card card;
        // The amount payed.
        private decimal amount;
        // The converted amount.
        private decimal foreignCurrencyAmount;
        // The abbreviation of the foreign currency.
        private string foreignCurrencyAbbreviation = string.Empty;

        /// <summary>
        /// Gets or sets the card of the transaction.
        /// </summary>
        /// <value>The card of the transaction.</value>
        /// <exception cref="ArgumentNullException">If the value assigned is <see langword="null"/>.</exception>
        public Card Card {
            // The constructors set this to Card.NoCard and the setter refuses null, so the getter
            // does not return null.
            get {
                return card;
            }
            set {
                if( value == null )
                    throw new ArgumentNullException( "Card" );
                card = value;
            }
        }

        /// <summary>
        /// Gets or sets the authorization number the for this purchase.
        /// </summary>
        /// <value>The authorization number for this purchase.</value>
        public string AuthorizationNumber {
            get {
                if( authorizationNumber == null )
                    return string.Empty;

                return authorizationNumber;
            }
            set {
                authorizationNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the transaction number the for this purchase.
        /// </summary>
        /// <value>The transaction number for this purchase.</value>
        public string TransactionNumber {
            get {
                if( transactionNumber == null )
                    return string.Empty;

                return transactionNumber;
            }
            set {
                transactionNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the service code for this purchase
        /// </summary>
        /// <value>The service code for this purchase</value>
        public string ServiceCode {
            get {
                if( serviceCode == null )
                    return string.Empty;

                return serviceCode;
            }
            set {
                serviceCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the amount of this purchase.
        /// </summary>
        /// <value>The amount for this purchase.</value>
        public decimal Amount {
            get {
                return amount;
            }
            set {
                amount = value;
            }
        }

        /// <summary>
        /// Gets or sets the converted amount of this purchase.
        /// Only relevant for dynamic currency conversion transaction.
        /// </summary>
        /// <value>The converted amount for this purchase.</value>
        public decimal ForeignCurrencyAmount {
            get {
                return foreignCurrencyAmount;
            }
            set {
                foreignCurrencyAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the abbreviation of the foreign currency.
        /// Only relevant for dynamic currency conversion transaction.
        /// </summary>
        /// <value>The abbreviation of the foreign currency.</value>
        public string ForeignCurrencyAbbreviation {
            get {
                if( foreignCurrencyAbbreviation == null )
                    return string.Empty;

                return foreignCurrencyAbbreviation;
            }
            set {
                foreignCurrencyAbbreviation = value;
            }
        }


        /// <summary>
        /// Represents the constructor of a transaction done result.
        /// </summary>
        /// <param name="type">The type of the transaction.</param>
        /// <param name="timestamp">The time of the event.</param>
        public TransactionDoneResult( TransactionType type, DateTime timestamp ) 
            : base( type, timestamp ) {
            // Card.NoCard stands in for "no card", so ToExtendedString can call
            // Card.ToExtendedString without a null check.
            this.card = Card.NoCard;
        }

        /// <summary>
        /// Represents the constructor of a transaction done result.
        /// </summary>
        /// <param name="type">The type of the transaction.</param>
        public TransactionDoneResult( TransactionType type ) 
            : base( type ) {
            // This constructor needs the same NoCard default as the one above.
            this.card = Card.NoCard;
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            data.Append( "Card=\"" );
            // The card's dump goes inside the quotes, so the value can span several lines.
            data.Append( this.Card.ToExtendedString() );
            data.Append( "\"\r\n" );
            data.Append( "AuthorizationNumber=\"" );
            data.Append( this.AuthorizationNumber );
            data.Append( "\"\r\n" );
            data.Append( "TransactionNumber=\"" );
            data.Append( this.TransactionNumber );
            data.Append( "\"\r\n" );
            data.Append( "ServiceCode=\"" );
            data.Append( this.ServiceCode );
            data.Append( "\"\r\n" );
            data.Append( "Amount=\"" );
            // InvariantCulture always writes a dot as the decimal separator: 12.50m is written as
            // "12.50" in every locale.
            data.Append( this.Amount.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "ForeignCurrencyAmount=\"" );
            // This stays 0 unless it is set, which happens only for dynamic currency conversion.
            data.Append( this.ForeignCurrencyAmount.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "ForeignCurrencyAbbreviation=\"" );
            data.Append( this.ForeignCurrencyAbbreviation );
            data.Append( "\"\r\n" );
            return data.ToString();
        }

    }
}
