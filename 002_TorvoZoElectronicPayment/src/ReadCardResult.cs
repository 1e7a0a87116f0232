using System;
using System.Text;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores information about a card validation or read action.
    /// </summary>
    [Serializable()]
    public class ReadCardResult : ValidationResult
	{
        /// <summary>
        /// The private constructor is used only for this shared NoResult instance, and its card is
        /// Card.NoCard.
        /// </summary>
        private static ReadCardResult none = new ReadCardResult();
        /// <summary>
        /// Represents the default <see cref="ReadCardResult"/> value.
        /// </summary>
        /// <include file='Documentation/DefaultValues.xml' path='DefaultValues/DefaultValue[@id="EmptyValidationResult"]'/>
		public static readonly ReadCardResult NoResult = none;

        // The card
        private Card card;
            
        /// <summary>
        /// The card that was validated.
        /// </summary>
        /// <value>The card that was validated.</value>
        /// <exception cref="ArgumentNullException">If <see langword="null"/>
        /// is assigned to this property's value.</exception>
        public Card Card {
            get {
                return card;
            }
            set {
                // Null is refused so that ToExtendedString can always call Card.ToExtendedString.
                if( value == null )
                    throw new ArgumentNullException( "Card", "may not be null" );
                card = value;
            }
        }

        /// <summary>
        /// Represents the default constructor.
        /// </summary>
        private ReadCardResult()
            : base() {
                // This statement runs after the base constructor has set the display texts to
                // empty.
                card = Card.NoCard;
            }

        /// <summary>
        /// Represents a constructor of an <see cref="ReadCardResult"/> instance.
        /// </summary>
        /// <param name="rejectionCode">The rejection code of the transaction.</param>
        public ReadCardResult( int rejectionCode ) : this( rejectionCode, Card.NoCard ) { }

        /// <summary>
        /// Represents a constructor of an <see cref="ReadCardResult"/> instance.
        /// </summary>
        /// <param name="rejectionCode">The rejection code of the transaction.</param>
        /// <param name="card">The card that was validated.</param>
        public ReadCardResult( int rejectionCode, Card card ) : base( rejectionCode ) {
            // This constructor bypasses the setter's null check. Passing null here makes
            // ToExtendedString throw.
            this.card = card;
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            data.Append( "Card=\"" );
            data.Append( this.Card.ToExtendedString() );
            data.Append( "\"\r\n" );
            return data.ToString();
        }

	}
}
