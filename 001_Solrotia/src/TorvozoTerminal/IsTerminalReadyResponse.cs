/*
 * Parses the terminal-ready reply: after MoveToContent the root must be the terminal-ready
 * element, or an Exception is thrown, and its content is returned as a bool.
 */
using System;
using System.IO;
using System.Xml;

namespace Solrotia.TorvozoTerminal
{
    public class IsTerminalReadyResponse : XmlMessageHandler
    {
        public static bool fromXml(string response)
        {
            XmlReader reader = new XmlTextReader(new StringReader(response));
            reader.MoveToContent();

			if (reader.NodeType != XmlNodeType.Element || reader.Name != TAG_ISTERMINALREADY)
                throw new Exception("Unexpected response tag");

            return readElementAsBool(reader);
        }
    }
}
