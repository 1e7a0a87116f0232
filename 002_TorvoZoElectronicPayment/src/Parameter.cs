/*
 * A key/value pair whose reads never return null: the key setter rejects null, while the value
 * setter accepts it. The shared Empty instance holds two empty strings.
 */
using System;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class Parameter
	{
		/// <summary>
		/// Empty is this single instance, so setting Key or Value on it changes it for every
		/// holder.
		/// </summary>
		private static Parameter none = new Parameter("", "");

		public static readonly Parameter Empty = none;

		private String key;

		private String value;

		public String Key
		{
			get
			{
				return key ?? String.Empty;
			}
			set
			{
				if (value == null) throw new System.ArgumentNullException("Key");
				key = value;
			}
		}

		public String Value
		{
			get
			{
				return value ?? String.Empty;
			}
			set
			{
				this.value = value;
			}
		}

		public Parameter(String key, String value)
		{
			// Going through the setter means a null key throws ArgumentNullException from the
			// constructor.
			Key = key;
			Value = value;
		}

		public virtual String ToFormattedString()
		{
			return ToExtendedString();
		}

		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("Key=\"");
			sb.Append(Key);
			sb.Append("\"\r\n");
			sb.Append("Value=\"");
			sb.Append(Value);
			sb.Append("\"\r\n");
			return sb.ToString();
		}
	}
}
