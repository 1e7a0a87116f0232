/*
 * Parses a read-card reply into a ReadCardResult. The root must be the read-card element. The
 * result element is then located anywhere beneath it, and its children are read through a subtree
 * reader, with the card handed to CardResponse and unknown elements skipped.
 */
using System;
using System.IO;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class ReadCardResponse : XmlMessageHandler
    {
        public static ElectronicPayment.ReadCardResult fromXml(string response)
        {
            XmlReader reader = new XmlTextReader(new StringReader(response));
            reader.MoveToContent();
            
			if (reader.NodeType != XmlNodeType.Element || reader.Name != TAG_READCARD)
                throw new Exception("Unexpected response tag");

            if(!reader.ReadToDescendant(TAG_READCARDRESULT))
                throw new Exception("Can't find 'RdCdRslt' tag");

            // A self-closing result element returns NoResult before any subtree is opened.
            if (reader.IsEmptyElement)
				return ElectronicPayment.ReadCardResult.NoResult;

			reader = reader.ReadSubtree();
			reader.MoveToContent();

            // Fields whose elements are absent keep the values the constructor gives them.
            ElectronicPayment.ReadCardResult result = new ElectronicPayment.ReadCardResult(0);

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case TAG_AUTHORIZATIONNUMBER:
							result.AuthorizationNumber = readElementAsString(reader);
							break;
						case TAG_CARD:
							result.Card = CardResponse.fromXml(reader.ReadSubtree());
							break;
						// The display element and the display-text element fill the same property,
						// so if both occur the later one wins.
						case TAG_CUSTOMERDISPLAY:
						case TAG_CUSTOMERDISPLAYTEXT:
							result.CustomerDisplayText = readElementAsString(reader);
							break;
						case TAG_GRAPHICFILENAME:
							result.GraphicFilename = readElementAsString(reader);
							break;
						case TAG_OPERATORDISPLAY:
						case TAG_OPERATORDISPLAYTEXT:
							result.OperatorDisplayText = readElementAsString(reader);
							break;
						case TAG_REJECTIONCODE:
							result.RejectionCode = readElementAsInt(reader);
							break;
						default:
							reader.ReadSubtree().Close();
							continue;
					}
				}
			}

            return result;
        }
    }
}
