using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Solrotia.SolrotiaEftX.Messages
{
	/// <summary>
	/// A message from the UPT: a reply, which carries the id of its request, or a message the UPT
	/// sends by itself. Its children are kept by name; the subclasses name them.
	/// </summary>
	public abstract class SolrotiaEftposResponse
	{
		private string id_;
		private Dictionary<string, string> values_ = new Dictionary<string, string>();

		protected SolrotiaEftposResponse( string id )
		{
			id_ = id;
		}

		public string Id
		{
			get { return id_; }
		}

		/// <summary>
		/// Reads the children of the Message element the reader is on; each child is one text
		/// value, kept as it is, spaces included.
		/// </summary>
		/// <returns>false when the reader is not on a Message element.</returns>
		public bool fromXml( XmlReader reader )
		{
			if ( reader.NodeType != XmlNodeType.Element || reader.Name != "Message" )
				return false;
			if ( reader.IsEmptyElement )
				return true;

			reader.ReadStartElement();
			while ( reader.MoveToContent() == XmlNodeType.Element )
			{
				string name = reader.Name;
				values_[name] = reader.ReadElementContentAsString();
			}
			return true;
		}

		/// <summary>
		/// The text of a child, or null when the message has no such child.
		/// </summary>
		protected string getValue( string name )
		{
			string value;
			return values_.TryGetValue( name, out value ) ? value : null;
		}

		/// <summary>
		/// The number in a child, or defVal when it is missing or not a number.
		/// </summary>
		protected long getNumber( string name, long defVal )
		{
			long value;
			return Int64.TryParse( getValue( name ), NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : defVal;
		}
	}
}
