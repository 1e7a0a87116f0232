/*
 * Returns the terminal-ready query as a fixed self-closing element string.
 */
namespace Solrotia.TorvozoTerminal
{
    public class IsTerminalReadyRequest : XmlMessageHandler
    {
        public static string toXml()
        {
			return "<IsTrmRdy/>";
        }
    }
}
