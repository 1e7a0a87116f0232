/*
 * Parses element text of the exact form yyyyMMddHHmmss with the invariant culture; anything else
 * makes ParseExact throw.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Solrotia.TorvozoTerminal
{
    public class Timestamp : XmlMessageHandler
    {
        public static DateTime fromXml(XmlReader reader)
        {
            string str = readElementAsString(reader);
            return DateTime.ParseExact(str, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
