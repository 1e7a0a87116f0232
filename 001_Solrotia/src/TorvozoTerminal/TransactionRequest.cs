/*
 * Serializes a transaction request: the root element is named after the transaction type via
 * getTxnTag, and holds a transaction data element with amount, client id and reference id, then an
 * optional card element.
 */
using System.IO;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class TransactionRequest : TransactionMessge
    {
        public static string toXml(ElectronicPayment.TransactionType txnType, ElectronicPayment.TransactionData data, ElectronicPayment.Card card)
        {
            StringWriter strWriter = new StringWriter();
            XmlWriter xmlWriter = new XmlTextWriter(strWriter);

            xmlWriter.WriteStartElement(getTxnTag(txnType));
				xmlWriter.WriteStartElement(TAG_TRANSACTIONDATA);
					writeElement(xmlWriter, TAG_AMOUNT, data.Amount);
					writeElement(xmlWriter, TAG_CLIENTID, data.ClientId);
					writeElement(xmlWriter, TAG_REFERENCEID, data.ReferenceId);
				xmlWriter.WriteEndElement();

				// A null card omits the card element entirely, while Card.NoCard still writes an
				// empty card element because CardRequest writes no children for it.
				if(card != null)
				{
					xmlWriter.WriteStartElement(TAG_CARD);
					CardRequest.toXml(xmlWriter, card);
					xmlWriter.WriteEndElement();
				}

			xmlWriter.WriteEndElement();

			return strWriter.ToString();
        }
    }
}
