namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Text;

	/// <summary>
	/// Describes the capabilities of a payment terminal.
	/// </summary>
	[Serializable]
    public class Settings
    {
        /// <summary>
        /// Binary serialization of [Serializable] types stores private fields by name, so renaming
        /// a field breaks reading data written earlier.
        /// </summary>
        private bool allowsCancel;
        private bool allowsCredit;
        private bool allowsVoid;
        private bool allowsValidateCard;
        private bool canSetCardData;
        private bool hasCardReader;
        private bool needsTorvozoChipReader;
        private bool isContactless;
        private bool requireReceiptPrinter;
        private bool mayPrintReceiptOnRejection;
        private bool allowsRepeatReceipt;
        /// <summary>
        /// All flags default to false, so a new instance claims no capability until the provider
        /// sets each one.
        /// </summary>
        private bool paymentCardMayDifferFromAccessCard;

        /// <summary>
        /// Gets or sets a value indicating whether command 'Cancel' is supported.
        /// </summary>
        /// <value><c>true</c> if command 'Cancel' allowed; otherwise, <c>false</c>.</value>
        public bool AllowsCancel
        {
            get
            {
                return allowsCancel;
            }

            set
            {
                allowsCancel = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether command 'Credit' is supported.
        /// </summary>
        /// <value><c>true</c> if command 'Credit' is allowed; otherwise, <c>false</c>.</value>
        public bool AllowsCredit
        {
            get
            {
                return allowsCredit;
            }

            set
            {
                allowsCredit = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether command 'Void' is supported.
        /// </summary>
        /// <value><c>true</c> if command 'Void' is allowed; otherwise, <c>false</c>.</value>
        public bool AllowsVoid
        {
            get
            {
                return allowsVoid;
            }

            set
            {
                allowsVoid = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether command 'VerifyCardData' is supported.
        /// </summary>
        /// <value><c>true</c> if command 'VerifyCardData' is allowed; otherwise, <c>false</c>.</value>
        public bool AllowsValidateCard
        {
            get
            {
                return allowsValidateCard;
            }

            set
            {
                allowsValidateCard = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether payment terminal allows setting of card data.
        /// </summary>
        /// <value><c>true</c> if payment terminal allows setting of card data; otherwise, <c>false</c>.</value>
        public bool CanSetCardData
        {
            get
            {
                return canSetCardData;
            }

            set
            {
                canSetCardData = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether payment terminal has a card reader.
        /// </summary>
        /// <value><c>true</c> if it has card reader; otherwise, <c>false</c>.</value>
        public bool HasCardReader
        {
            get
            {
                return hasCardReader;
            }

            set
            {
                hasCardReader = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether payment terminal needs the internal chip reader.
        /// </summary>
        /// <value><c>true</c> if it needs chip reader; otherwise, <c>false</c>.</value>
        public bool NeedsTorvozoChipReader
        {
            get
            {
                return needsTorvozoChipReader;
            }

            set
            {
                needsTorvozoChipReader = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether payment terminal is contactless.
        /// </summary>
        /// <value><c>true</c> if it is contactless; otherwise, <c>false</c>.</value>
        public bool IsContactless
        {
            get
            {
                return isContactless;
            }

            set
            {
                isContactless = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether payment terminal has a receipt printer.
        /// </summary>
        /// <value><c>true</c> if it has a receipt printer; otherwise, <c>false</c>.</value>
        public bool RequireReceiptPrinter
        {
            get
            {
                return requireReceiptPrinter;
            }

            set
            {
                requireReceiptPrinter = value;
            }
        }

        /// <summary>
		/// Gets or sets a value indicating whether payment terminal
		/// may print receipt of rejection.
		/// </summary>
        /// <value><c>true</c> if terminal may print receipt on rejection; otherwise, <c>false</c>.</value>
        public bool MayPrintReceiptOnRejection
        {
            get
            {
                return mayPrintReceiptOnRejection;
            }

            set
            {
                mayPrintReceiptOnRejection = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether retrieval of receipt
		/// of last transaction is supported, e.g. with command 'RepeatReceipt'.
        /// </summary>
        /// <value><c>true</c> if transaction receipt may be retrieved; otherwise, <c>false</c>.</value>
        public bool AllowsRepeatReceipt
        {
            get
            {
                return allowsRepeatReceipt;
            }

            set
            {
                allowsRepeatReceipt = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an additional payment
		/// card may differ from the access card.
        /// </summary>
        /// <value>
        ///   <c>true</c> if payment card may differ from access card; otherwise, <c>false</c>.
        /// </value>
        public bool PaymentCardMayDifferFromAccessCard
        {
            get
            {
                return paymentCardMayDifferFromAccessCard;
            }

            set
            {
                paymentCardMayDifferFromAccessCard = value;
            }
        }

        /// <summary>
        /// Leaves every flag false. Providers set the properties afterwards, one at a time.
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// Writes one Name="True" or Name="False" line per flag, in field order. Add a line here
        /// whenever a flag is added, or the log will omit it.
        /// </summary>
        public string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().ToString());
            result.Append(":\r\n");
            result.Append("AllowsCancel=\"");
            result.Append(AllowsCancel.ToString());
            result.Append("\"\r\n");
            result.Append("AllowsCredit=\"");
            result.Append(AllowsCredit.ToString());
            result.Append("\"\r\n");
            result.Append("AllowsVoid=\"");
            result.Append(AllowsVoid.ToString());
            result.Append("\"\r\n");
            result.Append("AllowsValidateCard=\"");
            result.Append(AllowsValidateCard.ToString());
            result.Append("\"\r\n");
            result.Append("CanSetCardData=\"");
            result.Append(CanSetCardData.ToString());
            result.Append("\"\r\n");
            result.Append("HasCardReader=\"");
            result.Append(HasCardReader.ToString());
            result.Append("\"\r\n");
            result.Append("NeedsTorvozoChipReader=\"");
            result.Append(NeedsTorvozoChipReader.ToString());
            result.Append("\"\r\n");
            result.Append("IsContactless=\"");
            result.Append(IsContactless.ToString());
            result.Append("\"\r\n");
            result.Append("RequireReceiptPrinter=\"");
            result.Append(RequireReceiptPrinter.ToString());
            result.Append("\"\r\n");
            result.Append("MayPrintReceiptOnRejection=\"");
            result.Append(MayPrintReceiptOnRejection.ToString());
            result.Append("\"\r\n");
            result.Append("AllowsRepeatReceipt=\"");
            result.Append(AllowsRepeatReceipt.ToString());
            result.Append("\"\r\n");
            result.Append("PaymentCardMayDifferFromAccessCard=\"");
            result.Append(PaymentCardMayDifferFromAccessCard.ToString());
            result.Append("\"\r\n");

            return result.ToString();
        }
    }
}
