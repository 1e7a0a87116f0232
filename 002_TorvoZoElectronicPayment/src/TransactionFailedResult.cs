using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the information for a failed transaction.
    /// </summary>
    [Serializable()]
    public class TransactionFailedResult : TransactionResult
    {
        // The rejection code
        private int rejectionCode;
        // The transaction token for PayPal transactions or null
        private string transactionToken;

        /// <summary>
        /// Gets or sets the rejection code from the electronic payment system.
        /// </summary>
        public int RejectionCode {
            get {
                return rejectionCode;
            }
            set {
                rejectionCode = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the transaction token.
        /// </summary>
        /// <value>The transaction token string in a PayPal transaction
        /// or <see langword="null"/>.</value>
        public string TransactionToken {
            // The value is returned as stored, without mapping null to empty. Null means there is
            // no token.
            get {
                return transactionToken;
            }
            set {
                transactionToken = value;
            }
        }

        /// <summary>
        /// Represents the constructor of a transaction failed result.
        /// </summary>
        /// <param name="type">The type of the transaction.</param>
        public TransactionFailedResult( TransactionType type )
            : base( type ) {
        }

        /// <summary>
        /// Represents the constructor of a transaction failed result.
        /// </summary>
        /// <param name="type">The type of the transaction.</param>
        /// <param name="timestamp">The timestamp of the transaction.</param>
        public TransactionFailedResult( TransactionType type, DateTime timestamp ) 
            : base( type, timestamp ) {
        }
        
        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            data.Append( "RejectionCode=\"" );
            data.Append( this.RejectionCode.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "TransactionToken=\"" );
            // Appending null adds nothing, so a missing token is dumped as an empty quoted value.
            data.Append( this.TransactionToken );
            data.Append( "\"\r\n" );
            return data.ToString();
        }

    }
}
