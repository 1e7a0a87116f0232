/*
 * Holds the collection of settlement entries returned by a settlement, with an empty collection
 * when none is given.
 */
using System;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class SettlementResult
	{
		public SettlementResultEntryCollection ResultEntries
		{
			get
			{
				// When null was passed in, each read returns a fresh empty collection, so items
				// added to it are not kept.
				return resultEntries ?? new SettlementResultEntryCollection();
			}
		}

		public SettlementResult(SettlementResultEntryCollection resultEntries)
		{
			this.resultEntries = resultEntries;
		}

		public SettlementResult()
		{
			this.resultEntries = new SettlementResultEntryCollection();
		}

		public virtual String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("ResultEntries=\"");
			sb.Append(ResultEntries.ToExtendedString());
			sb.Append("\"\r\n");
			return sb.ToString();
		}

	
		private SettlementResultEntryCollection resultEntries = null;
	}
}
