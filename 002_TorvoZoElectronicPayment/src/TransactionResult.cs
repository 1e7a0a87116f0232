using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the base of all results of a debit or credit transaction.
    /// </summary>
    [Serializable()]
    public abstract class TransactionResult
    {
        // The type of the transaction
        private TransactionType type;
        // The time of the transaction
        private DateTime timestamp;
        // Stores the display text to be shown on the terminal
        private string customerDisplayText = string.Empty;
        // Stores the display text to be shown on the operator application
        private string operatorDisplayText = string.Empty;
        // Stores the path to the graphic file shown on the operator application
        private string graphicFilename = string.Empty;
        // True if the receipt has to be printed
        private bool receiptPrintoutMandatory;
        // The receipts of the transaction
        private Receipts receipts;

        /// <summary>
        /// Gets the type of the transaction.
        /// </summary>
        public TransactionType Type {
            get {
                return type;
            }
        }

        /// <summary>
        /// Gets the time of the transaction.
        /// </summary>
        public DateTime Timestamp {
            get {
                return timestamp;
            }
        }

        /// <summary>
        /// Gets or sets the text which shall be displayed on the terminal.
        /// </summary>
        public string CustomerDisplayText {
            get {
                if( customerDisplayText == null )
                    return string.Empty;

                return customerDisplayText;
            }
            set {
                customerDisplayText = value;
            }
        }

        /// <summary>
        /// Gets or sets the text which shall be displayed on the operator application.
        /// </summary>
        public string OperatorDisplayText {
            get {
                if( operatorDisplayText == null )
                    return string.Empty;

                return operatorDisplayText;
            }
            set {
                operatorDisplayText = value;
            }
        }

        /// <summary>
        /// Gets or sets the relative path to the graphic file which shall be displayed on the
        /// operator application.
        /// </summary>
        public string GraphicFilename {
            get {
                if( graphicFilename == null )
                    return string.Empty;

                return graphicFilename;
            }
            set {
                graphicFilename = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the receipt has to be printed.
        /// </summary>
        public bool ReceiptPrintoutMandatory {
            get {
                return receiptPrintoutMandatory;
            }
            set {
                receiptPrintoutMandatory = value;
            }
        }

        /// <summary>
        /// Gets or sets the receipts of the transaction.
        /// </summary>
        /// <value>The receipts; a transaction without receipts reads back as empty receipts.</value>
        public Receipts Receipts {
            get {
                if( receipts == null )
                    return new Receipts();

                return receipts;
            }
            set {
                receipts = value;
            }
        }

        /// <summary>
        /// Represents the constructor of a transaction result stamped with the current time.
        /// </summary>
        /// <param name="type">The type of the transaction.</param>
        protected TransactionResult( TransactionType type )
            : this( type, DateTime.Now ) {
        }

        /// <summary>
        /// Represents the constructor of a transaction result.
        /// </summary>
        /// <param name="type">The type of the transaction.</param>
        /// <param name="timestamp">The time of the transaction.</param>
        protected TransactionResult( TransactionType type, DateTime timestamp ) {
            this.type = type;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public virtual string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( this.GetType().ToString() );
            data.Append( ":\r\n" );
            data.Append( "Type=\"" );
            data.Append( this.Type.ToString() );
            data.Append( "\"\r\n" );
            data.Append( "Timestamp=\"" );
            data.Append( this.Timestamp.ToString( "s", CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "CustomerDisplayText=\"" );
            data.Append( this.CustomerDisplayText );
            data.Append( "\"\r\n" );
            data.Append( "OperatorDisplayText=\"" );
            data.Append( this.OperatorDisplayText );
            data.Append( "\"\r\n" );
            data.Append( "GraphicFilename=\"" );
            data.Append( this.GraphicFilename );
            data.Append( "\"\r\n" );
            data.Append( "ReceiptPrintoutMandatory=\"" );
            data.Append( this.ReceiptPrintoutMandatory.ToString() );
            data.Append( "\"\r\n" );
            data.Append( "Receipts:" );
            data.Append( this.Receipts.ToExtendedString() );
            return data.ToString();
        }

    }
}
