/*
 * Holds the size of one station display as two integers with plain get and set, accepting any
 * value including zero or negatives, and dumps them for logs as the type name followed by quoted
 * Key="value" lines.
 */
using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// The size of a display of the payment station.
	/// </summary>
	[Serializable()]
	public class DisplayConfiguration
	{
		public int CharactersPerLine
		{
			get
			{
				return charactersPerLine;
			}
			set
			{
				charactersPerLine = value;
			}
		}

		public int NumberOfLines
		{
			get
			{
				return numberOfLines;
			}
			set
			{
				numberOfLines = value;
			}
		}

		public String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("CharactersPerLine=\"");
			// The invariant culture keeps the dump the same on every machine; 40 characters by 4
			// lines gives CharactersPerLine="40" then NumberOfLines="4", each line ending in CRLF.
			sb.Append(CharactersPerLine.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("NumberOfLines=\"");
			sb.Append(NumberOfLines.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		private int charactersPerLine;

		private int numberOfLines;
	}
}
