using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// Represents the class that stores the command definitions for the terminal.
    /// </summary>
    public class CommandDefinition
    {
        // The id of the command
        private int id;
        // The display name of the command
        private string name = string.Empty;
        // A parameter spec for an optional parameter
        private CommandParameter parameter;
        // Path to the graphic file of the command
        private string graphicFilename = string.Empty;

        /// <summary>
        /// Gets the id of the command.
        /// </summary>
        public int Id {
            get {
                return id;
            }
        }

        /// <summary>
        /// Gets the display name of the command.
        /// </summary>
        public string Name {
            // The constructor rejects a null name, but this guard still keeps Name non-null for
            // readers.
            get {
                if( name == null )
                    return string.Empty;

                return name;
            }
        }

        /// <summary>
        /// Gets the <see cref="CommandParameter"/> for this instance.
        /// </summary>
        public CommandParameter Parameter {
            get {
                return parameter;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="GraphicFilename"/> for this instance.
        /// </summary>
        /// <value>The filename of the graphic file.</value>
        public string GraphicFilename {
            get {
                if( graphicFilename == null )
                    return string.Empty;
                
                return graphicFilename;
            }
            // Null may be assigned here; the getter maps it back to an empty string.
            set {
                graphicFilename = value;
            }
        }

        /// <summary>
        /// Represents the constructor of a <see cref="CommandDefinition"/> with parameter.
        /// </summary>
        /// <param name="id">The id of the command.</param>
        /// <param name="name">The name of the command.</param>
        /// <param name="parameter">The parameter definition of the command.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is <see langword="null"/> or has zero length.</exception>
        public CommandDefinition( int id, string name, CommandParameter parameter ) {
            // Both a null name and an empty name throw ArgumentNullException; an empty name
            // carries the message "Must not be empty." instead.
            if( name == null )
                throw new ArgumentNullException( "name" );
            if( name.Length == 0 )
                throw new ArgumentNullException( "name", "Must not be empty." );

            this.id = id;
            this.name = name;
            // Null is allowed and means the command takes no parameter. ToExtendedString checks
            // for it before use.
            this.parameter = parameter;
        }

        /// <summary>
        /// Represents the constructor of a <see cref="CommandDefinition"/> without parameter.
        /// </summary>
        /// <param name="id">The id of the command.</param>
        /// <param name="name">The name of the command.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is <see langword="null"/> or has zero length.</exception>
        public CommandDefinition( int id, string name ) 
            : this( id, name, null ) {
        }

        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public virtual string ToExtendedString() {
            StringBuilder data = new StringBuilder();
            data.Append( this.GetType().ToString() );
            data.Append( ":\r\n" );
            data.Append( "Id=\"" );
            data.Append( this.Id.ToString( CultureInfo.InvariantCulture ) );
            data.Append( "\"\r\n" );
            data.Append( "Name=\"" );
            data.Append( this.Name );
            data.Append( "\"\r\n" );
            data.Append( "GraphicFilename=\"" );
            data.Append( this.GraphicFilename );
            data.Append( "\"\r\n" );
            // Only the runtime type of the parameter is written, not its contents, and the line is
            // left out when there is no parameter.
            if( this.Parameter != null ) {
                data.Append( "CommandParameter=\"" );
                data.Append( this.Parameter.GetType().ToString() );
                data.Append( "\"\r\n" );
            }
            return data.ToString();
        }

    }
}
