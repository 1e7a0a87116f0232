/*
 * Wraps a SettlementType value that can be changed after construction and printed in key="value"
 * text form.
 */
using System;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class SettlementInput
	{
		public SettlementType SettlementType
		{
			get
			{
				return settlementType;
			}
			set
			{
				settlementType = value;
			}
		}

		/// <summary>
		/// This is the only constructor, so a settlement type must be given at creation.
		/// </summary>
		public SettlementInput(SettlementType settlementType)
		{
			this.settlementType = settlementType;
		}

		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("SettlementType=\"");
			sb.Append(this.SettlementType.ToString());
			sb.Append("\"\r\n");
			return sb.ToString();
		}

	
		private SettlementType settlementType;
	}
}
