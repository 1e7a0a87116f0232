using System;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// Typed wrapper over CollectionBase for SettlementResultEntry items; nulls and duplicates are
	/// stored unchanged.
	/// </summary>
	[Serializable()]
	public class SettlementResultEntryCollection : System.Collections.CollectionBase
	{
		public SettlementResultEntryCollection()
		{ }

		public SettlementResultEntry this[int index]
		{
			get 
			{
				return ((SettlementResultEntry)(this.List[index]));
			}
			set 
			{
				this.List[index] = value;
			}
		}
		
		public int Add(SettlementResultEntry value)
		{
			return this.List.Add(value);
		}

		/// <summary>
		/// A null entry throws NullReferenceException when rendered.
		/// </summary>
		public String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			foreach (SettlementResultEntry entry in this)
			{
				sb.Append(entry.ToExtendedString());
			}
			return sb.ToString();
		}
	}
}
