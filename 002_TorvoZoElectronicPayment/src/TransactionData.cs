using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores the data given to a debit or credit transaction.
    /// </summary>
    [Serializable()]
    public class TransactionData
    {
        // The amount of the transaction
        private decimal amount;
        // The id of the client that started the transaction
        private string clientId = string.Empty;
        // The reference of the transaction in the payment station
        private string referenceId = string.Empty;

        /// <summary>
        /// Gets or sets the amount of the transaction.
        /// </summary>
        public decimal Amount {
            get {
                return amount;
            }
            set {
                amount = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the client that started the transaction.
        /// </summary>
        public string ClientId {
            get {
                if( clientId == null )
                    return string.Empty;

                return clientId;
            }
            set {
                clientId = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference of the transaction in the payment station.
        /// </summary>
        public string ReferenceId {
            get {
                if( referenceId == null )
                    return string.Empty;

                return referenceId;
            }
            set {
                referenceId = value;
            }
        }

        /// <summary>
        /// Represents the default constructor.
        /// </summary>
        public TransactionData() {
        }

        /// <summary>
        /// Represents the constructor of a transaction data instance.
        /// </summary>
        /// <param name="amount">The amount of the transaction.</param>
        public TransactionData( decimal amount ) {
            this.amount = amount;
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public virtual string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( this.GetType().ToString() );
            data.Append( ":\r\n" );
            data.Append( "Amount=\"" );
            data.Append( this.Amount.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "ClientId=\"" );
            data.Append( this.ClientId );
            data.Append( "\"\r\n" );
            data.Append( "ReferenceId=\"" );
            data.Append( this.ReferenceId );
            data.Append( "\"\r\n" );
            return data.ToString();
        }

    }
}
