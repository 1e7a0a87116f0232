namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Text;

    /// <summary>
    /// Some commands (like Log in, Log out) open an input dialog.
    /// The ChoiceResult class stores such an choice.
    /// </summary>
    [Serializable]
    public class ChoiceResult
    {
        /// <summary>
        /// Holds the result until replaced; the setters allow both values to change after
        /// construction.
        /// </summary>
        private ConfirmationResult confirmationResult;
        private string selectedEntry;

        /// <summary>
        /// Gets or sets the confirmation result.
        /// </summary>
        /// <value>The confirmation result.</value>
        public ConfirmationResult ConfirmationResult
        {
            get
            {
                return this.confirmationResult;
            }

            set
            {
                this.confirmationResult = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the selected entry.
        /// </summary>
        /// <value>The name of the selected entry.</value>
        public string SelectedEntry
        {
            get
            {
                return this.selectedEntry ?? string.Empty;
            }

            set
            {
                this.selectedEntry = value;
            }
        }

        /// <summary>
        /// The selected entry may be null; the getter then reports it as empty.
        /// </summary>
        public ChoiceResult(ConfirmationResult confirmationResult, string selectedEntry)
        {
            this.confirmationResult = confirmationResult;
            this.selectedEntry = selectedEntry;
        }

        /// <summary>
        /// Leaves the selected entry empty, so SelectedEntry reads as "".
        /// </summary>
        public ChoiceResult(ConfirmationResult confirmationResult) : this(confirmationResult, string.Empty)
        {
        }

        /// <summary>
        /// Unlike the other types, each value follows its own header line, and no CRLF ends the
        /// last value, so the text has no trailing line break.
        /// </summary>
        public virtual string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(this.GetType().ToString());
            result.Append(":\r\n");
            result.Append("ConfirmationResult:\r\n");
            result.Append(this.ConfirmationResult.ToString());
            result.Append("SelectedEntry:\r\n");
            result.Append(this.SelectedEntry);

            return result.ToString();
        }
    }
}
