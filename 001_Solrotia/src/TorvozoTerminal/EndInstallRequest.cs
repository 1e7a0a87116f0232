/*
 * Returns the end-install request as a fixed self-closing element, without an XML writer.
 */
namespace Solrotia.TorvozoTerminal
{
    public class EndInstallRequest : XmlMessageHandler
    {
        public static string toXml()
        {
            return "<EInst/>";
        }
    }
}
