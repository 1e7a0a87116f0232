using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the data to be given to a <see cref="PaymentCommand"/> when a 
    /// post processing shall be confirmed.
    /// </summary>
    [Serializable()]
    public class FinalizeTransactionData
    {
        // Contains information if the transaction should be considered as completed or not after
        // successfully completing it on the electronic payment system.
        private bool transactionCompleted;
        // Contains the payment collection sent to the electronic payment system.
        private PaymentCollection paymentCollection;

        /// <summary>
        /// Gets or sets the <see cref="PaymentCollection"/> for this instance.
        /// </summary>
        public PaymentCollection PaymentCollection {
            get {
                return paymentCollection;
            }
            set {
                paymentCollection = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="TransactionCompleted"/> for this instance.
        /// </summary>
        /// <value>
        /// <list type="bullet">
        ///		<item><see langword="true"/> if the transaction is to be considered as completed,</item>
        ///		<item><see langword="false"/> if it is to be considered as not completed.</item>
        /// </list>
        /// </value>
        public bool TransactionCompleted {
            get {
                return transactionCompleted;
            }
            set {
                transactionCompleted = value;
            }
        }

        /// <summary>
        /// Represents the constructor of a <see cref="FinalizeTransactionData"/> object.
        /// </summary>
        /// <param name="paymentCollection">The payment collection that contains the payment to be finalized.</param>
        /// <param name="transactionCompleted">True if the transaction has been completed on the terminal side.</param>
        public FinalizeTransactionData( PaymentCollection paymentCollection, bool transactionCompleted ) {
            // The collection is kept by reference and may be null. ToExtendedString needs it to be
            // non-null.
            this.paymentCollection = paymentCollection;
            this.transactionCompleted = transactionCompleted;
		}

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( this.GetType().ToString() );
            data.Append( ":\r\n" );
            data.Append( "TransactionCompleted=\"" );
            // Boolean output is "True" or "False", whatever the culture.
            data.Append( this.TransactionCompleted.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "PaymentCollection:" );
            // This throws NullReferenceException if PaymentCollection is null.
            data.Append( this.PaymentCollection.ToExtendedString() );
            data.Append( "\r\n" );
            return data.ToString();
        }

    }
}
