using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// The money held on a customer card or an electronic purse.
	/// </summary>
	[Serializable()]
	public class CardValue
	{
		public decimal Current
		{
			get
			{
				return current;
			}
		}

		public CardValue(decimal current)
		{
			this.current = current;
		}

		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("Current=\"");
			sb.Append(Current.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		private decimal current;
	}
}
