/*
 * Reads one receipt's body text and separate-printout flag into a new Receipt, skipping other
 * elements.
 */
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class ReceiptResponse : XmlMessageHandler
    {
        public static ElectronicPayment.Receipt fromXml(XmlReader reader)
        {
            ElectronicPayment.Receipt resp = new ElectronicPayment.Receipt();

			reader.MoveToContent();

			// Read runs until the reader ends, so the reader passed in must be limited to one
			// receipt element, as a ReadSubtree reader is.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case TAG_BODY:
                            resp.Body = readElementAsString(reader);
							break;

						case TAG_SEPARATEPRINTOUT:
                            resp.SeparatePrintout = readElementAsBool(reader);
							break;

						default:
							reader.ReadSubtree().Close();
							continue;
					}
				}
			}

            return resp;
        }
    }
}
