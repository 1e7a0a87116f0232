using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    // Torvozo class for getting configuration file params
    // All parameters are optional - even the UPT Endpoint and Cradlepoint ID so that the driver can
    // derive these from the data passed to it in BeginInstall() if available
    public class UPTConfig : ConfigBase
    {
        /// <summary>
        /// Default port for direct connection to Cradlepoint, if port isn't specified in EP parameter
        /// </summary>
        public const int UPT_PORT_DEFAULT = 63;
        /// <summary>
        /// Default port for gateway to Entry Exit Server, if port isn't specified in EP parameter
        /// </summary>
        public const int EES_PORT_DEFAULT = 2017;
        /// <summary>
        /// Log/Trace delegate to allow this object to include logging/tracing in existing trace 
        /// file possibly with offset into shared log folder
        /// </summary>
        /// <param name="level"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public delegate void TraceHandler(TraceLevel level, string format, params object[] args);
        /// <summary>
        /// Log/Trace Event to allow this object to include logging/tracing in existing trace
        /// file possibly with offset into shared log folder
        /// </summary>
        public event TraceHandler DoTrace;

        // UPT parameters
        private DeviceType _deviceType;
        private int _xmlRespTimeoutSec = 60;
        private bool _doRepeatTimedOutCardRead = true;
        private bool _doRepeatCardReadWhenInactive = true;
        private string _amountToPayPrompt = "Amount to pay:\r\n{0}";
        private bool _preserveCardSuffix = true;
        private IPEndPoint _eesEndpoint;
        private IPEndPoint _uptEndpoint;
        private bool _displayAmountAtExit = false;
        private string _removeCardPrompt;
        private bool _fullTrimReceipt = false;
        private bool _dealerReceipt = false;
        private bool _maskCardBIN = false;
        private bool _alwaysChargeLastCard = true;
        private bool _appendZeroToCardNumber = false;
        private bool _supportsContactless = false;
        private string _locale = "AU";
        private int _checkCommsPeriodSec = 15;
        /// <summary>
        /// -1 means no token length is set; only values from 15 to 68 are stored by SetParameter.
        /// </summary>
        private int _cardTokenLength = -1;
        private bool _decimalCardToken = false;
        private bool _skipCardReadIfTicket = false;
        private int _skipCardReadIfTicketDelaySec = 300;



        /// <summary>
        /// Constructor
        /// </summary>
        public UPTConfig()
        {
        }

        /// <summary>
        /// Sets the flag at Boot Up if we are connecting directly or using Entry/Exit server
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
            }
        }

        /// <summary>
        /// Get method determines if EES endpoint is defined
        /// </summary>
        public bool UseEntryExitServer
        {
            get
            {
                // True exactly when an EntryExitServerEndpoint has been set; no separate flag is
                // kept.
                return (_eesEndpoint != null);
            }
        }

        /// <summary>
        /// endpoint for EntryExitServer - used as alternative if DevicePort is -1
        /// </summary>
        public IPEndPoint EESEndpoint
        {
            get
            {
                return _eesEndpoint;
            }
            set
            {
                _eesEndpoint = value;
            }
        }
        /// <summary>
        /// endpoint for UPT device
        /// </summary>
        public IPEndPoint UPTEndpoint
        {
            get
            {
                return _uptEndpoint;
            }
            set
            {
                _uptEndpoint = value;
            }
        }
        /// <summary>
        /// Timeout in seconds for response to commands for UPT device - Don't make it too small - 60s is default
        /// </summary>
        public int XmlRespTimeoutSec
        {
            get
            {
                return _xmlRespTimeoutSec;
            }
            set
            {
                _xmlRespTimeoutSec = value;
            }
        }
        /// <summary>
        /// Does a repeated card read if a timedout response is received.
        /// </summary>
        public bool DoRepeatTimedOutCardRead
        {
            get
            {
                return _doRepeatTimedOutCardRead;
            }
            set
            {
                _doRepeatTimedOutCardRead = value;
            }
        }
        /// <summary>
        /// Does a repeated card read if terminal goes to inactive.
        /// </summary>
        public bool DoRepeatCardReadWhenInactive
        {
            get
            {
                return _doRepeatCardReadWhenInactive;
            }
            set
            {
                _doRepeatCardReadWhenInactive = value;
            }
        }
        /// <summary>
        /// Displays the amount on exit at cashtransaction. For tickettransaction this parameter has no effect.
        /// It must be active/true in order to display amounts on terminal like I and II (UPT). The total amount will be displayed if the left amount is equal to zero. 
        /// </summary>
        public bool DisplayAmountAtExit
        {
            get
            {
                return _displayAmountAtExit;
            }
            set
            {
                _displayAmountAtExit = value;
            }
        }
        /// <summary>
        /// The amount to pay prompt to display for card transaction
        /// </summary>
        public string AmountToPayPrompt
        {
            get
            {
                return _amountToPayPrompt;
            }
            set
            {
                _amountToPayPrompt = value;
            }
        }
        /// <summary>
        /// The "remove card" prompt to display when finishing a card transaction, or blank if you don't want to display one.
        /// To add a new line to the text use \r or \n, e.g.
        /// "Remove card,\rthank you"
        /// Display line feeds in your config file as "\r\n" e.g. <finalizeAppendReceiptText>VAT Number: 0123456789&#xd;&#xa;Go well</finalizeAppendReceiptText>
        /// </summary>
        public string RemoveCardPrompt
        {
            get
            {
                return _removeCardPrompt;
            }
            set
            {
                _removeCardPrompt = value;
            }
        }

        /// <summary>
        /// Preserve the last 0-4 digits of the card number. Default is true.
        /// Useful for Torvozo-based CRSs that don't accept all 16 digits in a card number when using PAY/USE_CARD.
        /// </summary>
        public bool PreserveCardSuffix
        {
            get
            {
                return _preserveCardSuffix;
            }
            set
            {
                _preserveCardSuffix = value;
            }
        }

        /// <summary>
        /// Some sites don't allow the Amount field in receipts. UPT sends a huge Amount field anyway, and this overflows.
        /// Set to true to strip the amount from all Amount fields. Not recommended - this can break ParkingStatus functionality. 
        /// </summary>
        public bool FullTrimReceipt
        {
            get
            {
                return _fullTrimReceipt;
            }
            set
            {
                _fullTrimReceipt = value;
            }
        }

        /// <summary>
        /// Torvozo EPS transaction slips include a "Card Issuer"  field - but it is expected to be empty and is set
        /// to "unknown" on merchant copies..prepending a "unknown" to this field breaks reporting
        /// With this setting, a "Subscriber Copy" "Merchant Copy" or "Customer Copy" is prepended to the recepit
        /// depending on whether the receipt is the first, second, and 3rd and subsequent receipts
        /// </summary>
        public bool DealerReceipt
        {
            get
            {
                return _dealerReceipt;
            }
            set
            {
                _dealerReceipt = value;
            }
        }

        /// <summary>
        /// Torvozo IHC parking transactions expect first four digits of the card number to be masked with * if value is true
        /// But this functionality is not otherwise supported for all other card types either because:
        /// they do not have 16 digit card numbers - e.g. fuel and fleet cards
        /// the BIN (first 4 digits) uniquely identifies the card type for proper receipting for example UnionPay, MasterpassCash
        /// because these is no central Issuer ID for contactless cards including Mastercard/Visa/Amex
        /// So default is to turn masking off
        /// </summary>
        public bool MaskCardBIN
        {
            get
            {
                return _maskCardBIN;
            }
            set
            {
                _maskCardBIN = value;
            }
        }

        /// <summary>
        /// For ACI EMV token transactions don't send BSS Payment messages back to the back office if already received for same card
        /// Needs to work with AppendZeroToCardNumber
        /// </summary>
        public bool AlwaysChargeLastCard
        {
            get
            {
                return _alwaysChargeLastCard;
            }
            set
            {
                _alwaysChargeLastCard = value;
            }
        }


        /// <summary>
        /// Prepend a '0' to the card number for processing in the central server - needed for some merchant gateways to work
        /// It's the DIU utility program that strips 16th digit for ACI transactions
        /// </summary>
        public bool AppendZeroToCardNumber
        {
            get
            {
                return _appendZeroToCardNumber;
            }
            set
            {
                _appendZeroToCardNumber = value;
            }
        }

        /// <summary>
        /// Enables Three Reader Configuration that is capable of Contactless and Chip cards.
        /// For now might need this to enable Green-Light UI changes
        /// especially that it greys out a card for UPT.
        /// </summary>
        public bool SupportsContactless
        {
            get
            {
                return _supportsContactless;
            }
            set
            {
                _supportsContactless = value;
            }
        }

        /// <summary>
        /// allow users to set Locale for Receipt Language - check SupportedUPTLocales to be sure.
        /// </summary>
        public string Locale
        {
            get { return _locale; }
            set { _locale = value; }
        }

        /// <summary>
        /// Configuration setting to use to check poll Cradlepoint to check comms are OK
        /// </summary>
        public int CheckCommsPeriodSec
        {
            get
            {
                return _checkCommsPeriodSec;
            }
            set
            {
                _checkCommsPeriodSec = value;
            }
        }

        /// <summary>
        /// Length of card token/tokenamount XML tags for duration of available ACI EMV Token data
        /// </summary>
        public int CardTokenLength
        {
            get
            {
                return _cardTokenLength;
            }
            set
            {
                _cardTokenLength = value;
            }
        }

        /// <summary>
        /// Returns true if we should request an ACI EMV token
        /// </summary>
        public bool GenerateCardToken
        {
            get
            {
                // A token is requested when a valid length is set, or whenever the Entry/Exit
                // Server endpoint is configured, whatever the length.
                return (_cardTokenLength > 0) || UseEntryExitServer;
            }
        }
        /// <summary>
        /// Setting the card cardtoken to units of 0.01 to better integrate with the CRS
        /// </summary>
        public bool DecimalCardToken
        {
            get
            {
                return _decimalCardToken;
            }
            set
            {
                _decimalCardToken = value;
            }
        }

        /// <summary>
        /// If a card read has already been done, e.g. when Entry ticket was issued, don't require a new card read during exit
        /// Instead look for valid card token field (ACI EMV ).
        /// But do a card read if no card token exists
        /// Logically we would do a card read no matter what for non-EMV cards unless there have been no ticket issues
        /// </summary>
        public bool SkipCardReadIfTicket
        {
            get
            {
                return _skipCardReadIfTicket;
            }
        }

        /// <summary>
        /// Limit cardtoken ticket time in seconds as found in 4911 templates. 
        /// </summary>
        public int SkipCardReadIfTicketDelaySec
        {
            get
            {
                return _skipCardReadIfTicketDelaySec;
            }
        }



        /// <summary>
        /// Open, read and interpret SOLROTIA API configuration file.
        /// </summary>
        /// <param name="deviceId">current name of Ch32ExtUPT device (as in Windows org: BCG_DeviceId, or Torvozo: ProxyId)</param>
        /// <param name="deviceName">current name of CH32ExtUPT device (as in Windows org: BCG_DeviceType, or Torvozo: APITerminalId)</param>
        public override void LoadParameters(string deviceId, string deviceName)
        {
            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.LoadParameters({0})",deviceName);
            // Dll directory
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Start with config file ProxyId off deviceId (=Windows ProxyID), but fall back on deviceName (=BCH_DeviceType),
            // which is what we're given at l startup and seen in the LCP transactions
            string fileName = buildConfigFileName(deviceId);
            string filePath = Path.Combine(dir, fileName);
            // If no file is found for deviceId, the deviceName file is tried without checking that
            // it exists, so Load throws when neither file is present.
            if (!File.Exists(filePath))
            {
                DoTrace(TraceLevel.Warning, "TorvozoTerminal:Config.LoadParameters(): Can't find '{0}' configuration file", filePath);
                fileName = buildConfigFileName(deviceName);
                filePath = Path.Combine(dir, fileName);
                DoTrace(TraceLevel.Warning, "TorvozoTerminal:Config.LoadParameters(): Falling back to '{0}' configuration file", filePath);
            }
            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.LoadParameters(): loading '{0}'", filePath);

            XmlDocument xDoc = new XmlDocument();
            // A missing file or badly formed XML throws out of LoadParameters; nothing here
            // catches it.
            xDoc.Load(filePath);

            // first child always root
            XmlNode nParam = xDoc.FirstChild;
            // Skips the leading non-element nodes, such as an XML declaration and comments, so
            // that nParam is the root element.
            while (nParam != null && nParam.NodeType != XmlNodeType.Element)
            {
                nParam = nParam.NextSibling;
            }

            // next child has the actual parameters
            if (nParam != null) nParam = nParam.FirstChild;
            // Each child element of the root becomes a parameter named after its tag, with its
            // text as the value; comment or text nodes among them are passed on too and end
            // up in the unknown-parameter branch.
            while (nParam != null)
            {
                DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.LoadParameters(): '{0}' = '{1}'", nParam.Name, escapeString(nParam.InnerXml));
                SetParameter(new Parameter(nParam.Name, nParam.InnerText));
                nParam = nParam.NextSibling;
            }
        }
        /// <summary>
        /// Sets the parameter for the terminal.
        /// </summary>
        /// <param name="parameter">is parameter to set.</param>
        public override void SetParameter(Parameter parameter)
        {
            switch (parameter.Key)
            {
                // settings from Appliation XML          
                case "EntryExitServerEndpoint":
                    // Without a port in the value, 2017 is used. Setting this key makes
                    // UseEntryExitServer true, which also turns GenerateCardToken on.
                    _eesEndpoint = parseEndPoint(parameter.Value, EES_PORT_DEFAULT);
                    DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter EntryExitServerEndpoint to {0}", _eesEndpoint);
                    break;
                case "UPTEndpoint":
                    _uptEndpoint = parseEndPoint(parameter.Value, UPT_PORT_DEFAULT);
                    DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter UPTEndpoint to {0}", _uptEndpoint);
                    break;
                case "XmlRespTimeoutSec":
                    // Empty or non-numeric values leave the current timeout as it was, and any
                    // integer is accepted, including zero or negative.
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int timeout = _xmlRespTimeoutSec;
                        if (Int32.TryParse(parameter.Value, out timeout))
                        {
                            _xmlRespTimeoutSec = timeout;
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter XmlRespTimeoutSec to {0}", _xmlRespTimeoutSec);
                        }
                    }
                    break;
                case "DoRepeatTimedOutCardRead":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int repeat = 0;
                        if (Int32.TryParse(parameter.Value, out repeat))
                        {
                            // Flags are read as integers, so "1" or any non-zero number sets true
                            // and "0" sets false; "true" or "false" fails to parse and leaves the
                            // default unchanged.
                            _doRepeatTimedOutCardRead = (repeat != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter DoRepeatTimedOutCardRead to {0}", _doRepeatTimedOutCardRead);
                        }
                    }
                    break;
                case "DoRepeatCardReadWhenInactive":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int repeat = 0;
                        if (Int32.TryParse(parameter.Value, out repeat))
                        {
                            _doRepeatCardReadWhenInactive = (repeat != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter DoRepeatCardReadWhenInactive to {0}", _doRepeatCardReadWhenInactive);
                        }
                    }
                    break;
                case "PreserveCardSuffix":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int preserve = 0;
                        if (Int32.TryParse(parameter.Value, out preserve))
                        {
                            _preserveCardSuffix = (preserve != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter PreserveCardSuffix to {0}", _preserveCardSuffix);
                        }
                    }
                    break;
                case "TrimSolrotiaReceipt":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int trim = 0;
                        if (Int32.TryParse(parameter.Value, out trim))
                        {
                            _fullTrimReceipt = (trim != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter TrimSolrotiaReceipt to {0}", _fullTrimReceipt);
                        }
                    }
                    break;
                case "DealerReceipt":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int dealer = 0;
                        if (Int32.TryParse(parameter.Value, out dealer))
                        {
                            _dealerReceipt = (dealer != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter DealerReceipt to {0}", _dealerReceipt);
                        }
                    }
                    break;
                case "MaskCardBIN":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int mask = 0;
                        if (Int32.TryParse(parameter.Value, out mask))
                        {
                            _maskCardBIN = (mask != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter MaskCardBIN to {0}", _maskCardBIN);
                        }
                    }
                    break;
                case "DisplayAmountAtExit":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int display = 0;
                        if (Int32.TryParse(parameter.Value, out display))
                        {
                            _displayAmountAtExit = (display != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter DisplayAmountAtExit to {0}", _displayAmountAtExit);
                        }
                    }
                    break;
                case "RemoveCardPrompt":
                    // Turns the literal two-character sequences \r and \n in the config text into
                    // real control characters. A null value throws here, because these prompt keys
                    // have no empty check.
                    _removeCardPrompt = parameter.Value.Replace("\\r", "\r").Replace("\\n", "\n");
                    DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter RemoveCardPrompt to {0}", escapeString(_removeCardPrompt));
                    break;
                case "AmountToPayPrompt":
                    _amountToPayPrompt = parameter.Value.Replace("\\r", "\r").Replace("\\n", "\n");
                    DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter AmountToPayPrompt to {0}", escapeString(_amountToPayPrompt));
                    break;
                case "AlwaysChargeLastCard":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int charge = 0;
                        if (Int32.TryParse(parameter.Value, out charge))
                        {
                            _alwaysChargeLastCard = (charge != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter AlwaysChargeLastCard to {0}", _alwaysChargeLastCard);
                        }
                    }
                    break;
                case "AppendZeroToCardNumber":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int append = 0;
                        if (Int32.TryParse(parameter.Value, out append))
                        {
                            _appendZeroToCardNumber = (append != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter AppendZeroToCardNumber to {0}", _appendZeroToCardNumber);
                        }
                    }
                    break;
                case "SupportsContactless":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int support = 0;
                        if (Int32.TryParse(parameter.Value, out support))
                        {
                            _supportsContactless = (support != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter SupportsContactless to {0}", _supportsContactless);
                        }
                    }
                    break;
                case "Locale":
                    // The locale is stored in upper case, so "au" and "AU" are the same; a null
                    // value throws.
                    _locale = parameter.Value.ToUpper();
                    DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter Locale to {0}", _locale);
                    break;
                case "CheckCommsPeriodSec":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int period = _checkCommsPeriodSec;
                        if (Int32.TryParse(parameter.Value, out period))
                        {
                            // Periods outside 1 to 2147483 seconds are ignored. The upper bound is
                            // int.MaxValue divided by 1000, so the value still fits an int once
                            // converted to milliseconds: 2147483 * 1000 = 2147483000, which is at
                            // most 2147483647.
                            if (period >= 1 && period <= 2147483 )
                            {
                                _checkCommsPeriodSec = period;
                                DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter CheckCommsPeriodSec to {0}", _checkCommsPeriodSec);
                            }
                        }
                    }
                    break;
                case "CardTokenLength":
                    int length = _cardTokenLength;
                    // An invalid or out-of-range value does not keep the old length; it falls back
                    // to 18. Because any length this sets is positive, setting this key always
                    // turns GenerateCardToken on.
                    if (!Int32.TryParse(parameter.Value, out length) || length < 15 || length > 68)  // Should match length of string in 4911 template plus 1 space for XML tag
                    {
                        DoTrace(TraceLevel.Warning, "TorvozoTerminal:Config.SetParameter CardTokenLenght should be within [15 - 68] range, defaulting to 18");
                        length = 18;
                    }
                    _cardTokenLength = length;
                    DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter CardTokenLenght to {0}", _cardTokenLength);
                    break;
                case "DecimalCardToken":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int decimalToken = 0;
                        if (Int32.TryParse(parameter.Value, out decimalToken))
                        {
                            _decimalCardToken = (decimalToken != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter DecimalCardToken to {0}", _decimalCardToken);
                        }
                    }
                    break;
                case "SkipCardReadIfTicket":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int skipRead = 0;
                        if (Int32.TryParse(parameter.Value, out skipRead))
                        {
                            _skipCardReadIfTicket = (skipRead != 0);
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter SkipCardReadIfTicket to {0}", _skipCardReadIfTicket);
                        }
                    }
                    break;
                case "SkipCardReadIfTicketDelaySec":
                    if (!String.IsNullOrEmpty(parameter.Value))
                    {
                        int skipDelay = 0;
                        if (Int32.TryParse(parameter.Value, out skipDelay))
                        {
                            // Any integer is accepted, including zero or negative, with no range
                            // check.
                            _skipCardReadIfTicketDelaySec = skipDelay;
                            DoTrace(TraceLevel.Verbose, "TorvozoTerminal:Config.SetParameter SkipCardReadIfTicketDelaySec to {0}", _skipCardReadIfTicketDelaySec);
                        }
                    }
                    break;
                default:
                    // Unknown keys are logged and ignored, so a misspelled key silently leaves its
                    // default in place.
                    DoTrace(TraceLevel.Warning, "TorvozoTerminal:Config.SetParameter - Ignoring Unknown Parameter: Key: '{0}', Value: '{1}'", parameter.Key, parameter.Value);
                    break;
            }
        }

        /// <summary>
        /// Generate correct Solrotia config file name from GateConfig deviceId || deviceName:
        /// 1. Strip all unsafe chars from the device name
        /// 2. Add "_cfg.xml" to the name.
        /// 3. Fallback to default "default_cfg.xml" if FileName result is empty
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns>File name in format fit for Solrotia config file in stand alone Torvozo UPT Terminal</returns>
        private string buildConfigFileName(string deviceName)
        {
            string defaultConfigFile = "default_cfg.xml";

            // fallback on default if empty
            if (string.IsNullOrEmpty(deviceName))
            {
                return defaultConfigFile;
            }

            // strip
            StringBuilder strippedDeviceName = new StringBuilder();
            foreach (char ch in deviceName)
            {
                // Only letters, digits, '_' and '-' are kept, so path separators and dots cannot
                // escape the DLL folder. For example, "Gate 1/A" becomes "Gate1A_cfg.xml".
                if ((char.IsLetterOrDigit(ch)) || (ch == '_') || (ch == '-'))
                {
                    strippedDeviceName.Append(ch);
                }
            }
            // fallback on default if empty
            if (strippedDeviceName.Length == 0)
            {
                // A name made only of stripped characters falls back to default_cfg.xml, the same
                // as a null or empty name.
                return defaultConfigFile;
            }

            // add & return escaped filename in format [deviceName]_cfg.xml
            strippedDeviceName.Append("_cfg.xml");
            return strippedDeviceName.ToString();
        }
    }
}
