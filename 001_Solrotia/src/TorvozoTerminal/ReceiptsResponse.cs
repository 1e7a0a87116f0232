using System.Xml;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
	/// <summary>
	/// The response can contain one or two receipts.
	/// </summary>
	public class ReceiptsResponse: XmlMessageHandler
	{
		/// <summary>
		/// from xml
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public static Receipts fromXml(XmlReader reader) 
		{
			// Both receipts start null; a message holding neither tag yields null rather than an
			// empty Receipts.
			Receipt customerReceipt = null;
			Receipt dealerReceipt   = null;
			reader.MoveToContent();
			while (reader.Read()) {
				if (reader.NodeType==XmlNodeType.Element) {
					switch (reader.Name) {
						case TAG_CUSTOMERRECEIPT: 
							// ReadSubtree hands the child parser only this element, so its reads
							// cannot run past the closing tag.
							customerReceipt=ReceiptResponse.fromXml(reader.ReadSubtree());
							break;
						case TAG_DEALERRECEIPT:
							dealerReceipt=ReceiptResponse.fromXml(reader.ReadSubtree());
							break;
						default:
							reader.ReadSubtree().Close();
							break;
					}
				}
			}

			// One receipt is enough; the other is the empty receipt, which the dump leaves out.
			if (null != customerReceipt || null != dealerReceipt) {
				return new Receipts(customerReceipt ?? Receipt.EmptyReceipt, dealerReceipt ?? Receipt.EmptyReceipt);
			} else {
				return null;
			}
		}
	}
}
