using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores information about a validation action.
    /// </summary>
    [Serializable()]
    public class ValidationResult
    {
        /// <summary>
        /// This shared default instance is built during type initialization. Its fields are still
        /// writable through the setters, so changing NoResult changes it for every user.
        /// </summary>
        private static ValidationResult none = new ValidationResult();
        /// <summary>
        /// Represents the default <see cref="ValidationResult"/> value.
        /// </summary>
        /// <include file='Documentation/DefaultValues.xml' path='DefaultValues/DefaultValue[@id="EmptyValidationResult"]'/>
        public static readonly ValidationResult NoResult = none;

        // The rejection code
        private int rejectionCode;
        // The authorization number stored for this lift pass
        private string authorizationNumber = string.Empty;
        // Stores the display text to be shown on the terminal
        private string customerDisplayText;
        // Stores the display text to be shown on the operator application
        private string operatorDisplayText;
        // Stores the path to the graphic file shown on the operator application
        private string graphicFilename = string.Empty;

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
        /// Gets or sets the authorization number for this transaction.
        /// </summary>
        public string AuthorizationNumber {
            get {
                // The string properties map null to empty, so readers never need a null check.
                if( authorizationNumber == null )
                    return string.Empty;

                return authorizationNumber;
            }
            set {
                authorizationNumber = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the the text which shall be displayed on the terminal 
        /// if the transaction was denied.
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
        /// Gets or sets the the text which shall be displayed on the operator application 
        /// if the transaction was denied.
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
        /// Gets or sets the the relativ path to the graphic file which 
        /// shall be displayed on the operator application.
        /// </summary>
        /// <value>The filename of the file</value>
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
        /// Represents the default constructor.
        /// </summary>
        public ValidationResult() {
            // Both display texts start empty so that the dump and readers get text, not null.
            operatorDisplayText = string.Empty;
            customerDisplayText = string.Empty;
        }

        /// <summary>
        /// Represents a constructor of an <see cref="ValidationResult"/> instance.
        /// </summary>
        /// <param name="rejectionCode">The rejection code of the transaction.</param>
        public ValidationResult( int rejectionCode ) : this() {
            // Chaining to this() runs the display-text defaults before the rejection code is
            // stored.
            this.rejectionCode = rejectionCode;
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public virtual string ToExtendedString() {
            // AuthorizationNumber is not part of this dump.
            StringBuilder data = new StringBuilder();
            data.Append( this.GetType().ToString() );
            data.Append( ":\r\n" );
            data.Append( "RejectionCode=\"" );
            data.Append( this.RejectionCode.ToString( CultureInfo.InvariantCulture ) );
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
            return data.ToString();
        }

   }
}
