/*
 * Parses the begin-install reply: MoveToContent skips any declaration and whitespace, the root
 * must be the begin-install element or an Exception is thrown, and that element's content is read
 * as a bool.
 */
using System;
using System.IO;
using System.Xml;

namespace Solrotia.TorvozoTerminal
{
    public class BeginInstallResponse : XmlMessageHandler
    {
        public static bool fromXml(string response)
        {
            XmlReader reader = new XmlTextReader(new StringReader(response));
            reader.MoveToContent();

            if (reader.NodeType != XmlNodeType.Element || reader.Name != TAG_BEGININSTALL)
                throw new Exception("Unexpected response tag");

            return readElementAsBool(reader);
        }
    }
}
