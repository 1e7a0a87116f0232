/*
 * Serializes one key/value parameter as a parameter element inside the set-parameter root and
 * returns the XML string, with no XML declaration; parameter must not be null.
 */
using System.IO;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class SetParameterRequest : XmlMessageHandler
    {
		public static string toXml(ElectronicPayment.Parameter parameter)
		{
			StringWriter strWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);

			xmlWriter.WriteStartElement(TAG_SETPARAMETER);
			xmlWriter.WriteStartElement(TAG_PARAMETER);
			    writeElement(xmlWriter, TAG_KEY, parameter.Key);
			    writeElement(xmlWriter, TAG_VALUE, parameter.Value);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			return strWriter.ToString();
		}
    }
}
