/*
 * Builds a log message as three sibling elements (level, time in milliseconds and text) with no
 * enclosing element, so the string is an XML fragment; getTraceLevelString maps the TraceLevel to
 * its wire form.
 */
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Solrotia.TorvozoTerminal
{
    public class LogMessage : XmlMessageHandler
    {
        public static string toXml(TraceLevel level, uint timeInMilliseconds, string message)
        {
            StringWriter strWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);

            writeElement(xmlWriter, TAG_LEVEL, getTraceLevelString(level));
            writeElement(xmlWriter, TAG_MILLISECONDTIME, timeInMilliseconds);
            writeElement(xmlWriter, TAG_MESSAGE, message);
            
            return strWriter.ToString();
        }
        
        /// <summary>
        /// Error uses an inline literal rather than a constant; values outside the enum fall back
        /// to the verbose level.
        /// </summary>
        private static string getTraceLevelString(TraceLevel level)
        {
            switch(level)
            {
                case TraceLevel.Off: return TRACELEVEL_OFF;
                case TraceLevel.Error: return "Err";
                case TraceLevel.Warning: return TRACELEVEL_WARNING;
                case TraceLevel.Info: return TRACELEVEL_INFO;
                case TraceLevel.Verbose: return TRACELEVEL_VERBOSE;
                default: return TRACELEVEL_VERBOSE;
            }
        }
    }
}
