/*
 * Serializes a terminal configuration into the begin-install request XML string. toXml writes one
 * root element holding a configuration element whose children always come in the same order, and
 * writeDispalyConfiguration fills the customer and operator display slots with the same nested
 * layout. The nested display and receipt objects may be null, but their wrapper elements are
 * written anyway.
 */
using System.IO;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class BeginInstallRequest : XmlMessageHandler
    {
        public static string toXml(ElectronicPayment.TerminalConfiguration cfg)
        {
            // No XML declaration is written, since WriteStartDocument is never called, so the
            // returned string begins with the root element.
            StringWriter strWriter = new StringWriter();
            XmlWriter xmlWriter = new XmlTextWriter(strWriter);

			xmlWriter.WriteStartElement(TAG_BEGININSTALL);
			xmlWriter.WriteStartElement(TAG_TERMINALCONFIGURATION);

				// cfg itself must not be null; only the display and receipt sub-objects are
				// checked for null.
				writeElement(xmlWriter, TAG_CURRENCY, cfg.Currency);
				xmlWriter.WriteStartElement(TAG_CUSTOMERDISPLAY);
					writeDispalyConfiguration(xmlWriter, cfg.CustomerDisplay);
				xmlWriter.WriteEndElement();
				writeElement(xmlWriter, TAG_DEVICEID, cfg.DeviceId);
				writeElement(xmlWriter, TAG_DEVICENAME, cfg.DeviceName);
				writeElement(xmlWriter, TAG_DEVICETYPE, cfg.DeviceType);
				writeElement(xmlWriter, TAG_HASHINGMETHOD, cfg.HashingMethod);
				xmlWriter.WriteStartElement(TAG_OPERATORDISPLAY);
					writeDispalyConfiguration(xmlWriter, cfg.OperatorDisplay);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(TAG_RECEIPTCONFIGURATION);
                    // The receipt element is written even when ReceiptConfiguration is null, and
                    // is then empty.
                    if(cfg.ReceiptConfiguration != null)
                    {
                        writeElement(xmlWriter, TAG_CHARACTERSPERLINE, cfg.ReceiptConfiguration.CharactersPerLine);
                    }
				xmlWriter.WriteEndElement();

				writeElement(xmlWriter, TAG_SALT, cfg.Salt);
				writeElement(xmlWriter, TAG_SMALLESTACCEPTEDDENOMINATION, cfg.SmallestAcceptedDenomination);
				writeElement(xmlWriter, TAG_TERMINALID, cfg.TerminalId);

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			return strWriter.ToString();
        }

		/// <summary>
		/// Writes a display configuration element inside the wrapper the caller opened; a null cfg
		/// still yields an empty display configuration element, so each wrapper always has exactly
		/// one child.
		/// </summary>
		private static void writeDispalyConfiguration(XmlWriter xmlWriter, ElectronicPayment.DisplayConfiguration cfg)
		{
			xmlWriter.WriteStartElement(TAG_DISPLAYCONFIGURATION);
                if(cfg != null)
                {
				writeElement(xmlWriter, TAG_CHARACTERSPERLINE, cfg.CharactersPerLine);
				writeElement(xmlWriter, TAG_NUMBEROFLINES, cfg.NumberOfLines);
                }
			xmlWriter.WriteEndElement();
		}
    }
}
