using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Solrotia.SolrotiaEftX.Messages
{
	/// <summary>
	/// A message to the UPT: its type, its id and name/value children, written as
	/// &lt;Message type="T" id="N"&gt;&lt;Name&gt;value&lt;/Name&gt;&lt;/Message&gt;.
	/// </summary>
	public class SolrotiaEftposRequest
	{
		private string type_;
		private string id_;
		private List<KeyValuePair<string, string>> children_ = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// A request with the next id of the client.
		/// </summary>
		public SolrotiaEftposRequest( string type ) : this( type, SolrotiaEftXClient.getNextId() )
		{
		}

		public SolrotiaEftposRequest( string type, string id )
		{
			type_ = type;
			id_ = id;
		}

		public string Type
		{
			get { return type_; }
		}

		/// <summary>
		/// The reply to this request carries the same id.
		/// </summary>
		public string Id
		{
			get { return id_; }
		}

		/// <summary>
		/// Adds a child element; children are written in the order they are added.
		/// </summary>
		public SolrotiaEftposRequest Add( string name, string value )
		{
			children_.Add( new KeyValuePair<string, string>( name, value ) );
			return this;
		}

		public string toXml()
		{
			StringWriter strWriter = new StringWriter();
			XmlWriter xmlWriter = new XmlTextWriter( strWriter );

			xmlWriter.WriteStartElement( "Message" );
			xmlWriter.WriteAttributeString( "type", type_ );
			xmlWriter.WriteAttributeString( "id", id_ );
			foreach ( var child in children_ )
			{
				xmlWriter.WriteElementString( child.Key, child.Value );
			}
			// always a closing tag: the link finds the end of a message by it
			xmlWriter.WriteFullEndElement();
			xmlWriter.Flush();

			return strWriter.ToString();
		}
	}
}
