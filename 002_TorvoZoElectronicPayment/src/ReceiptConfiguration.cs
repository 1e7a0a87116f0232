/*
 * Holds the receipt line width in characters, defaulting to 24, and can print it as text.
 */
using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class ReceiptConfiguration
	{
		public int CharactersPerLine
		{
			get
			{
				return charactersPerLine;
			}
			set
			{
				// There is no range check; zero or negative widths are stored as given.
				charactersPerLine = value;
			}
		}

		public ReceiptConfiguration(int charactersPerLine)
		{
			this.charactersPerLine = charactersPerLine;
		}

		public ReceiptConfiguration()
			: this(24)
		{ }

		public String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("CharactersPerLine=\"");
			// The invariant culture keeps the number free of locale-specific formatting.
			sb.Append(CharactersPerLine.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			return sb.ToString();
		}

	
		private int charactersPerLine;
	}
}
