/*
 * Returns the read-card request as a fixed self-closing element string.
 */
namespace Solrotia.TorvozoTerminal
{
    public class ReadCardRequest : XmlMessageHandler
    {
        public static string toXml()
        {
			return "<RdCd/>";
        }
    }
}
