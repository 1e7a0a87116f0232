using System;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores transaction data to be given to a refund transaction.
    /// </summary>
    [Serializable()]
    public class AuthorizedTransactionData : TransactionData
    {
        // the authorizationNumber number for the refund
        private string authorizationNumber;

        /// <summary>
        /// Gets or sets the authorization number for the refund.
        /// </summary>
        public string AuthorizationNumber {
            get {
                // The amount constructor may store null; readers always get an empty string
                // instead.
                if( authorizationNumber == null )
                    return string.Empty;

                return authorizationNumber;
            }
            set {
                authorizationNumber = value;
            }
        }

        /// <summary>
        /// Represents the default constructor.
        /// </summary>
        public AuthorizedTransactionData() 
            : base() {
            authorizationNumber = string.Empty;
        }

        /// <summary>
        /// Represents the constructor for using outside of this class library. Needed for some component models.
        /// </summary>
        public AuthorizedTransactionData( decimal amount, string authorizationNumber ) : base( amount ) {
            this.authorizationNumber = authorizationNumber;
        }
        
        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            // The label reads "Refund", not "AuthorizationNumber", so anything parsing the dump
            // must look for "Refund=".
            data.Append( "Refund=\"" );
            data.Append( AuthorizationNumber.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );

            return data.ToString();
        }

    }
}
