using System;
using System.Text;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores transaction data to be given to a refund transaction.
    /// </summary>
    [Serializable()]
    public class TransactionDataWithRefund : TransactionData
    {
        // refunds that shall be processed in this transaction
        private RefundCollection refunds;

        /// <summary>
        /// Gets the refunds.
        /// </summary>
        public RefundCollection Refunds {
            get {
                // A null field only comes from the amount constructor being given null. A fresh
                // empty collection is returned then, so items added to it are lost.
                if( refunds == null )
                    return new RefundCollection();

                return refunds;
            }
        }

        /// <summary>
        /// Represents the default constructor.
        /// </summary>
        public TransactionDataWithRefund() 
            : base() {
            refunds = new RefundCollection();
        }

        /// <summary>
        /// Represents the constructor for using outside of this class library. Needed for some component models.
        /// </summary>
        /// <param name="amount">The amount of the transaction.</param>
        /// <param name="refunds">The refunds to be processed in this transaction.</param>
        public TransactionDataWithRefund( decimal amount, RefundCollection refunds ) : base( amount ) {
            // The collection is stored by reference, so later changes made by the caller are seen
            // by this transaction.
            this.refunds = refunds;
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            data.Append( "Refunds:\r\n" );
            // The Refunds property is used rather than the field, so a null collection is dumped
            // as empty instead of throwing.
            data.Append( Refunds.ToExtendedString() );
            data.Append( "\r\n" );
            
            return data.ToString();
        }

    }
}
