using System;
using System.Text;
using System.Collections.Specialized;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents an enumeration command parameter.
    /// </summary>
    public class EnumCommandParameter : CommandParameter
    {
        /// <summary>
        /// The enumeration entries that make up this enumeration parameter.
        /// </summary>
        private StringCollection enumEntries;

        /// <summary>
        /// Gets the enumeration entries of this enumeration parameter.
        /// </summary>
        /// <value>The enumeration entries that make up this enumeration parameter.</value>
        public System.Collections.Specialized.StringCollection EnumEntries {
            // A fresh empty collection is returned when the field is null, so items added to it
            // are lost; that only happens when the StringCollection constructor was given null.
            get {
                if (enumEntries == null)
                    return new StringCollection();

                return enumEntries;
            }
        }

        /// <summary>
        /// Represents the constructor of an <see cref="EnumCommandParameter"/>.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="entries">The complete list of entries that make up this parameter.</param>
        /// <exception cref="ArgumentNullException">If the entries collection parameter is <see langword="null"/>.</exception>
        public EnumCommandParameter( string name, string[] entries ) : base( name ) 
        {
            // A private copy is filled here, so later changes to the caller's array do not reach
            // this parameter. A null array makes AddRange throw ArgumentNullException, as
            // documented.
            enumEntries = new StringCollection();
            enumEntries.AddRange( entries );
        }

        /// <summary>
        /// Represents the constructor of an <see cref="EnumCommandParameter"/>.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="entries">The complete list of entries that make up this parameter.</param>
        public EnumCommandParameter( string name, StringCollection entries ) : base( name ) {
            // The caller's collection is kept by reference, so later edits by the caller show up
            // in EnumEntries.
            enumEntries = entries;
        }
        
        /// <summary>
        /// Represents the constructor of an <see cref="EnumCommandParameter"/>.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        public EnumCommandParameter( string name ) : this( name, new StringCollection() ) { }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public override string ToExtendedString() {
            // Each entry is written on its own line with a four-space indent and a closing quote.
            // The opening quote after "EnumEntries=" is written only once, before the first entry.
            StringBuilder data = new StringBuilder();
            data.Append( base.ToExtendedString() );
            data.Append( "EnumEntries=\"" );
            foreach( string entry in EnumEntries ) {
                data.Append( "    " );
                // ToString on a string returns the same text, and the culture argument has no
                // effect here. A null entry makes this line throw NullReferenceException.
                data.Append( entry.ToString( CultureInfo.InvariantCulture ) );
                data.Append( "\"\r\n" );
            }
            return data.ToString();
        }

    }
}
