using System;
using System.Text;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents a transaction result for a transaction that processes two or more cards.
    /// </summary>
    [Serializable()]
    public class TransactionDoneWithMultiplePayments : TransactionResult
    {
        /// <summary>
        /// No default value is set. Null can come in through a constructor or the setter.
        /// </summary>
        private CardPaymentCollection paymentCollection;

        /// <summary>
        /// Gets or sets the payment collection.
        /// </summary>
        public CardPaymentCollection PaymentCollection {
            get {
                return paymentCollection;
            }
            // Null is accepted here, but ToExtendedString then throws NullReferenceException.
            set {
                paymentCollection = value;
            }
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="type">The type of this transaction result.</param>
        /// <param name="timestamp">The time of the transaction.</param>
        /// <param name="paymentCollection">The results of each individual transaction.</param>
        public TransactionDoneWithMultiplePayments( TransactionType type, DateTime timestamp, CardPaymentCollection paymentCollection ) : base( type, timestamp ) {
            // The collection is stored by reference, not copied.
            this.paymentCollection = paymentCollection;
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="type">The type of this transaction result.</param>
        /// <param name="paymentCollection">The results of each individual transaction.</param>
        public TransactionDoneWithMultiplePayments( TransactionType type, CardPaymentCollection paymentCollection ) : base( type ) {
            this.paymentCollection = paymentCollection;
        }
        
        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            data.Append( "PaymentCollection:" );
            // No null check is made here, and no line break follows the label, so the collection
            // dump begins on the same line as "PaymentCollection:".
            data.Append( this.PaymentCollection.ToExtendedString() );
            data.Append( "\r\n" );
            return data.ToString();
        }

    }
}
