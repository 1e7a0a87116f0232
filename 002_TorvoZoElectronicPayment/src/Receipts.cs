using System;
using System.Text;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores receipt data for the printer.
    /// </summary>
    [Serializable()]
    public class Receipts
    {
        // the receipt for the customer
        private Receipt customerReceipt;
        // the internal receipt for the dealer
        private Receipt dealerReceipt;

        /// <summary>
        /// Gets or sets the <see cref="CustomerReceipt"/> for this instance.
        /// </summary>
        /// <value>The receipt for the customer.</value>
        /// <exception cref="ArgumentNullException">If the value assigned is <see langword="null"/>.</exception>
        public Receipt CustomerReceipt {
            get {
                return customerReceipt;
            }
            set {
                // Null is refused so that ToExtendedString can always call
                // CustomerReceipt.ToExtendedString. An absent receipt is shown by
                // Receipt.EmptyReceipt instead.
                if( value == null )
                    throw new ArgumentNullException( "CustomerReceipt" );
                customerReceipt = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DealerReceipt"/> for this instance.
        /// </summary>
        /// <value>The receipt for the dealer/operator.</value>
        /// <exception cref="ArgumentNullException">If the value assigned is <see langword="null"/>.</exception>
        public Receipt DealerReceipt {
            get {
                return dealerReceipt;
            }
            set  {
                if( value == null )
                    throw new ArgumentNullException( "DealerReceipt" );
                dealerReceipt = value;
            }
        }

        /// <summary>
        /// Represents the constructor of a <see cref="Receipts"/> instance.
        /// </summary>
        /// <param name="customerReceipt">The receipt for the customer.</param>
        /// <param name="dealerReceipt">The receipt for the operator/dealer.</param>
        public Receipts( Receipt customerReceipt, Receipt dealerReceipt ) {
            // The constructor skips the null check the setter makes, so passing null here leaves a
            // null receipt. ToExtendedString then throws on it.
            this.customerReceipt = customerReceipt;
            this.dealerReceipt = dealerReceipt;
        }

        /// <summary>
        /// Represents the constructor of a <see cref="Receipts"/> instance.
        /// </summary>
        /// <param name="customerReceipt">The receipt for the customer.</param>
        public Receipts( Receipt customerReceipt ) 
            : this( customerReceipt, Receipt.EmptyReceipt ) {
        }

        /// <summary>
        /// Represents the constructor of a <see cref="Receipts"/> instance.
        /// </summary>
        public Receipts()
            : this( Receipt.EmptyReceipt, Receipt.EmptyReceipt ) {
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public virtual string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( this.GetType().ToString() );
            data.Append( "\r\n" );
            // This is a reference comparison against the shared EmptyReceipt instance. A
            // separately created receipt with no content is still dumped.
            if( this.CustomerReceipt != Receipt.EmptyReceipt ) {
                data.Append( "CustomerReceipt:\r\n" );
                data.Append( this.CustomerReceipt.ToExtendedString() );
            }
            // The dealer receipt is left out of the dump for the same reason: only the
            // EmptyReceipt instance itself counts as absent.
            if( this.DealerReceipt != Receipt.EmptyReceipt ) {
                data.Append( "DealerReceipt:\r\n" );
                data.Append( this.DealerReceipt.ToExtendedString() );
            }
            return data.ToString();
        }

    }
}
