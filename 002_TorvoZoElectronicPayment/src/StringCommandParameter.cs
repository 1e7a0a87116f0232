/*
 * Describes a named string parameter by its allowed length range, 0 to Int32.MaxValue unless
 * narrowed.
 */
namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Text;
	using System.Globalization;

	public class StringCommandParameter : CommandParameter
	{
		private int minLength;
		public int MinLength
		{
			get { return minLength; }
		}

		private int maxLength = Int32.MaxValue;
		public int MaxLength
		{
			get { return maxLength; }
		}

		/// <summary>
		/// Lengths are stored exactly as given; both shorter constructors chain here.
		/// </summary>
		public StringCommandParameter(string name,int minLength,int maxLength) : base(name)
		{
			this.minLength = minLength;
			this.maxLength = maxLength;
		}

		/// <summary>
		/// Only a maximum is given, so MinLength becomes 0: ("Pin", 6) allows lengths 0 through 6.
		/// </summary>
		public StringCommandParameter(string name,int maxLength) : this(name,0,maxLength)
		{
		}

		public StringCommandParameter(string name) : this(name, 0,Int32.MaxValue)
		{
		}

		public override string ToExtendedString()
		{
			StringBuilder result = new StringBuilder();

			result.Append (base.ToExtendedString());
			result.Append ("MinLength=\"");
			// Invariant culture gives culture-independent digits, for example "6".
			result.Append (MinLength.ToString (CultureInfo.InvariantCulture));
			result.Append ("\"\r\n");
			result.Append ("MaxLength=\"");
			result.Append (MaxLength.ToString (CultureInfo.InvariantCulture));
			result.Append ("\"\r\n");

			return result.ToString();
		}

	}
}
