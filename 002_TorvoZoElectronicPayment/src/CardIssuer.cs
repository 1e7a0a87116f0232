namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Text;

	/// <summary>
	/// Usually a credit card is issued by a credit card company
	/// like American Express or MasterCard.
	/// In some countries however, credit cards may be issued by
	/// some organization with a value that is only valid
	/// within a specific area (e.g. a town or a skiing area).
	/// In such cases it may be desired to indicate this issuing
	/// organization when printing a receipt or displaying information.
	/// This class provides means to expess such organization information.
	/// </summary>
	[Serializable]
    public class CardIssuer
    {
        private string abbreviation = null;

        public string Abbreviation
        {
            get
            {
                return abbreviation ?? string.Empty;
            }

            // Null is rejected and at most 5 characters are allowed. An empty string is accepted
            // and is what Unknown holds.
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Abbreviation");
                }

                if (value.Length > 5)
                {
                    throw new System.ArgumentOutOfRangeException(
                        "Abbreviation",
                        "Length exceeded (maximum length is 5 characters)");
                }

                abbreviation = value;
            }
        }

        public CardIssuer(string abbreviation)
        {
            // Goes through the setter, so construction enforces the same null and length rules.
            this.Abbreviation = abbreviation;
        }

        /// <summary>
        /// Returns the bare abbreviation without the type header; subclasses build on this value.
        /// </summary>
        public override string ToString()
        {
            return abbreviation;
        }

        public virtual string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().ToString());
            result.Append(":\r\n");
            result.Append("Abbreviation=\"");
            result.Append(Abbreviation);
            result.Append("\"\r\n");

            return result.ToString();
        }

        /// <summary>
        /// Provides a provider independent abbreviation for all cards
        /// whose issuer cannot be determined.
        /// An empty string is generally used to indicate such a value.
        /// </summary>
        private static CardIssuer none = new CardIssuer("");
        /// <summary>
        /// Every caller shares this one instance, so a value set through its public Abbreviation
        /// setter is seen by all of them.
        /// </summary>
        public static readonly CardIssuer Unknown = none;
    }
}
