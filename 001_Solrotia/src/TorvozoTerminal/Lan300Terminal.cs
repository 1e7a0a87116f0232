/*
 * Drives a LAN300 over a network link on which most station calls become an XML request answered
 * by an XML reply. BeginInstall parses the endpoint, wires the link's callbacks and starts the
 * link; on each connection, onConnected installs the terminal, copies its capabilities into the
 * station's Settings and resends every kept parameter. Events and questions the LAN300 sends
 * unprompted are queued through notify, so they reach the station one at a time and in order; each
 * question's answer goes back under its request id. Debit, Credit, ReadCard, IsTerminalReady and
 * the send-based calls trace failures and return a failure value instead of throwing. EndInstall
 * must come last, because it disposes the link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    /// <summary>
    /// Driver of a LAN300: every call is a request over the Lan300Client link, and what the LAN300
    /// sends by itself reaches the station through the base terminal.
    /// </summary>
    public class Lan300Terminal : XmlMessageHandler, ISolrotiaTerminal
    {
        /// <summary>
        /// A request that times out drops the link, so the calls that wait for the customer get
        /// more time than the others.
        /// </summary>
        private const int REQUEST_TIMEOUT_SEC = 30;
        /// <summary>
        /// Used only by Debit, Credit and ReadCard; every other request, installation included,
        /// waits REQUEST_TIMEOUT_SEC.
        /// </summary>
        private const int CUSTOMER_TIMEOUT_SEC = 300;

        private readonly IBaseTerminal _terminal;
        /// <summary>
        /// Guarded by a lock because onConnected reads the list on the link's threads while the
        /// station may still be adding to it; a parameter set twice is kept twice and sent twice,
        /// in the order it was set.
        /// </summary>
        private readonly List<Parameter> _parameters = new List<Parameter>();
        /// <summary>
        /// Kept so that onConnected can send the same installation request again after every
        /// reconnection.
        /// </summary>
        private TerminalConfiguration _cfg;
        /// <summary>
        /// Null until BeginInstall; request, failed and Log check for null so that calls made
        /// before installation fail or do nothing instead of throwing a null reference.
        /// </summary>
        private Lan300Client _client;

        /// <summary>
        /// What the LAN300 sends is handed to the station in order, off the link's receive thread,
        /// so a station that calls back into the driver does not wait for that same thread.
        /// </summary>
        private readonly object _notifySync = new object();
        /// <summary>
        /// Tail of the chain of queued station callbacks; it starts completed, so the first queued
        /// action runs at once.
        /// </summary>
        private Task _notifications = Task.CompletedTask;

        public Lan300Terminal(IBaseTerminal terminal)
        {
            _terminal = terminal;
        }

        public string NameOfTerminalType
        {
            get { return "LAN300"; }
        }

        /// <summary>
        /// Keeps the parameter; the parameters are sent on every connection.
        /// </summary>
        public void SetParameter(Parameter parameter)
        {
            lock (_parameters)
            {
                _parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Connects to the endpoint of the channel; the link retries by itself every 5 seconds.
        /// </summary>
        public void BeginInstall(TerminalConfiguration cfg)
        {
            _cfg = cfg;
            IPEndPoint endpoint = ConfigBase.parseEndPoint(cfg.CommunicationChannel.Split('|')[0], -1);
            _client = new Lan300Client(endpoint);
            // All handlers are attached before Start, so a connection made inside Start already
            // reaches onConnected.
            _client.DoTrace += _terminal.OnTrace;
            _client.OnConnected += onConnected;
            _client.OnConnectionLost += onConnectionLost;
            // The id of an event is dropped, while a request keeps its id, because its answer must
            // be sent back under that id.
            _client.EventReceived += (id, body) => notify(() => onEvent(body));
            _client.RequestReceived += (id, body) => notify(() => onRequest(id, body));
            if (!_client.Start())
            {
                // onConnected clears this error once a later retry connects and installs.
                _terminal.ReportError("Can't connect to the LAN300 at " + endpoint, TorvozoErrorType.CommErrorTerminal);
            }
        }

        /// <summary>
        /// Installs the LAN300, reads its capabilities and sends it the parameters. Runs inside
        /// Start and on the retry timer, so it catches its own exceptions.
        /// </summary>
        private void onConnected()
        {
            try
            {
                // A refusal is reported but installation goes on: the settings are still read, the
                // parameters still sent and the communication error still cleared.
                if (!BeginInstallResponse.fromXml(_client.request(BeginInstallRequest.toXml(_cfg), REQUEST_TIMEOUT_SEC)))
                {
                    _terminal.ReportError("The LAN300 refused the installation", TorvozoErrorType.TerminalError);
                }
                readSettings(_client.request("<" + TAG_GETS + "><" + TAG_NAME + ">" + TAG_SETTINGS + "</" + TAG_NAME + "></" + TAG_GETS + ">", REQUEST_TIMEOUT_SEC));
                // Replies are ignored; holding the lock for all the sends makes a concurrent
                // SetParameter wait until the whole list has gone out.
                lock (_parameters)
                {
                    foreach (Parameter parameter in _parameters)
                    {
                        _client.request(SetParameterRequest.toXml(parameter), REQUEST_TIMEOUT_SEC);
                    }
                }
                // Reached only when every request above returned; an exception skips it, so an
                // earlier CommErrorTerminal stays reported.
                _terminal.ClearError(TorvozoErrorType.CommErrorTerminal);
            }
            catch (System.Exception e)
            {
                // Failures are only traced here; nothing propagates into Start or the retry timer.
                _terminal.OnTrace(TraceLevel.Error, "Solrotia.Lan300Terminal : installation failed: {0}", e.Message);
            }
        }

        private void onConnectionLost()
        {
            // Queued behind whatever is already in the chain, so an event received before the loss
            // still reaches the station before SetReady(false).
            notify(() =>
            {
                _terminal.ReportError("Connection to the LAN300 lost", TorvozoErrorType.CommErrorTerminal);
                _terminal.SetReady(false);
            });
        }

        /// <summary>
        /// Sets each capability the answer names; the others keep their value.
        /// </summary>
        private void readSettings(string response)
        {
            XmlReader reader = new XmlTextReader(new StringReader(response));
            // The station's own Settings object is changed in place; every element at any depth is
            // checked by name, and names not listed are ignored.
            Settings settings = _terminal.Settings;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case TAG_ALLOWSCANCEL: settings.AllowsCancel = readElementAsBool(reader); break;
                    case TAG_ALLOWSCREDIT: settings.AllowsCredit = readElementAsBool(reader); break;
                    case TAG_ALLOWSREPEATRECEIPT: settings.AllowsRepeatReceipt = readElementAsBool(reader); break;
                    case TAG_ALLOWSVALIDATECARD: settings.AllowsValidateCard = readElementAsBool(reader); break;
                    case TAG_ALLOWSVOID: settings.AllowsVoid = readElementAsBool(reader); break;
                    case TAG_CANSETCARDDATA: settings.CanSetCardData = readElementAsBool(reader); break;
                    case TAG_HASCARDREADER: settings.HasCardReader = readElementAsBool(reader); break;
                    case TAG_ISCONTACTLESS: settings.IsContactless = readElementAsBool(reader); break;
                    case TAG_MAAYPRINTRECEIPTONREJECTION: settings.MayPrintReceiptOnRejection = readElementAsBool(reader); break;
                    case TAG_NEEDTORVOZOCHIPREADER: settings.NeedsTorvozoChipReader = readElementAsBool(reader); break;
                    case TAG_REQUIRERECEIPTPRINTER: settings.RequireReceiptPrinter = readElementAsBool(reader); break;
                }
            }
        }

        /// <summary>
        /// Reads the child elements of the element the reader is on by name; the entries of a
        /// choice go to the list.
        /// </summary>
        private static Dictionary<string, string> readFields(XmlReader reader, List<string> entries)
        {
            // Reads every element after the current one, flattened by name: a later element with
            // the same name overwrites an earlier one, and an empty element gives an empty string.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            while (reader.Read())
            {
                // The choices wrapper is skipped so that its entries are read one by one; e.g. a
                // message "Pick" and entries A and B give fields {message → "Pick"} and entries
                // [A, B].
                if (reader.NodeType != XmlNodeType.Element || reader.Name == TAG_CHOICES)
                    continue;
                string name = reader.Name;
                string value = reader.IsEmptyElement ? String.Empty : readElementAsString(reader);
                // With a null list, entries are stored as an ordinary field, so only the last one
                // survives.
                if (name == TAG_ENTRY && entries != null)
                    entries.Add(value);
                else
                    fields[name] = value;
            }
            return fields;
        }

        private static string field(Dictionary<string, string> fields, string name)
        {
            string value;
            // A missing field gives an empty string, never null, so the event argument
            // constructors always receive text.
            return fields.TryGetValue(name, out value) ? value : String.Empty;
        }

        private static int intField(Dictionary<string, string> fields, string name)
        {
            int value;
            // A missing, empty or non-numeric field gives 0; e.g. a timeout of "abc" becomes 0.
            return Int32.TryParse(field(fields, name), out value) ? value : 0;
        }

        /// <summary>
        /// Hands an event of the LAN300 to the station.
        /// </summary>
        private void onEvent(string body)
        {
            try
            {
                XmlReader reader = new XmlTextReader(new StringReader(body));
                // Skips any declaration and whitespace so that the name read next is the root
                // element, which selects the event.
                reader.MoveToContent();
                string name = reader.Name;
                switch (name)
                {
                    // These four events carry no fields, so they return before readFields; a ready
                    // change carries its flag as the root's own text.
                    case TAG_CARDINSERTED:
                        _terminal.NotifyCardInserted();
                        return;
                    case TAG_CARDREMOVED:
                        _terminal.NotifyCardRemoved();
                        return;
                    case TAG_CANCELPRESSED:
                        _terminal.NotifyCancelPressed();
                        return;
                    case TAG_TERMINALREADYCHANGED:
                        _terminal.SetReady(readElementAsBool(reader));
                        return;
                }

                // Starts from the root element, so all of its children become fields.
                Dictionary<string, string> fields = readFields(reader, null);
                switch (name)
                {
                    case TAG_ACTION:
                        _terminal.OnAction(new ActionEventArgs(actionType(field(fields, TAG_ACTIONTYPE)), field(fields, TAG_MESSAGE)));
                        break;
                    case TAG_ERROROCCURRED:
                        _terminal.OnErrorOccurred(new ErrorOccurredEventArgs(field(fields, TAG_ERRORMESSAGE),
                            intField(fields, TAG_TORVOZOERRORNUMBER), intField(fields, TAG_TERMINALERRORNUMBER)));
                        break;
                    case TAG_ERRORCLEARED:
                        _terminal.OnErrorCleared(new ErrorClearedEventArgs(intField(fields, TAG_TORVOZOERRORNUMBER), intField(fields, TAG_TERMINALERRORNUMBER)));
                        break;
                    case TAG_TRACE:
                        _terminal.OnTrace(traceLevel(field(fields, TAG_LEVEL)), "{0}", field(fields, TAG_MESSAGE));
                        break;
                    default:
                        // An unknown event is traced with its whole body and otherwise ignored.
                        _terminal.OnTrace(TraceLevel.Warning, "Solrotia.Lan300Terminal : unknown event '{0}'", body);
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Parse errors stop here, so one bad event neither fails the queued task nor
                // affects the events after it.
                _terminal.OnTrace(TraceLevel.Error, "Solrotia.Lan300Terminal : bad event '{0}': {1}", body, e.Message);
            }
        }

        /// <summary>
        /// Puts a question or a choice of the LAN300 to the station and sends back the answer.
        /// </summary>
        private void onRequest(int id, string body)
        {
            try
            {
                XmlReader reader = new XmlTextReader(new StringReader(body));
                reader.MoveToContent();
                string name = reader.Name;
                // Only a choice fills this list; for a confirmation it stays empty.
                List<string> entries = new List<string>();
                Dictionary<string, string> fields = readFields(reader, entries);

                StringWriter strWriter = new StringWriter();
                XmlWriter xmlWriter = new XmlTextWriter(strWriter);
                if (name == TAG_CONFIRMATION)
                {
                    ConfirmationEventArgs args = new ConfirmationEventArgs(confirmationType(field(fields, TAG_CONFIRMATIONTYPE)),
                        field(fields, TAG_MESSAGE), intField(fields, TAG_TIMEOUT));
                    _terminal.OnConfirmation(args);
                    // The answer is read from args after OnConfirmation returns, so the station
                    // has to fill in Result before returning.
                    writeElement(xmlWriter, TAG_CONFIRMATIONRESULT, confirmationResultTag(args.Result));
                }
                else if (name == TAG_CHOICE)
                {
                    ChoiceEventArgs args = new ChoiceEventArgs(field(fields, TAG_MESSAGE), entries.ToArray(), intField(fields, TAG_TIMEOUT));
                    _terminal.OnChoice(args);
                    // The result and the selected entry go back wrapped in one choice-result
                    // element.
                    xmlWriter.WriteStartElement(TAG_CHOICERESULT);
                    writeElement(xmlWriter, TAG_CONFIRMATIONRESULT, confirmationResultTag(args.Result.ConfirmationResult));
                    writeElement(xmlWriter, TAG_SELECTEDENTRY, args.Result.SelectedEntry);
                    xmlWriter.WriteEndElement();
                }
                else
                {
                    _terminal.OnTrace(TraceLevel.Warning, "Solrotia.Lan300Terminal : unknown request '{0}'", body);
                    // An unknown request gets no response at all.
                    return;
                }
                xmlWriter.Flush();
                // Sent under the request's id so that the link can pair the answer with the
                // question.
                _client.response(id, strWriter.ToString());
            }
            catch (System.Exception e)
            {
                _terminal.OnTrace(TraceLevel.Error, "Solrotia.Lan300Terminal : request '{0}' failed: {1}", body, e.Message);
            }
        }

        private static ActionType actionType(string tag)
        {
            switch (tag)
            {
                case ACTIONTYPE_DISPLAYOPERATORMESSAGE: return ActionType.DisplayOperatorMessage;
                case ACTIONTYPE_PRINTRECEIPT: return ActionType.PrintReceipt;
                // An unknown or missing action type is shown to the customer.
                default: return ActionType.DisplayCustomerMessage;
            }
        }

        private static TraceLevel traceLevel(string tag)
        {
            switch (tag)
            {
                case TRACELEVEL_OFF: return TraceLevel.Off;
                case TRACELEVEL_ERROR: return TraceLevel.Error;
                case TRACELEVEL_WARNING: return TraceLevel.Warning;
                case TRACELEVEL_INFO: return TraceLevel.Info;
                // An unknown or missing level is traced as Verbose.
                default: return TraceLevel.Verbose;
            }
        }

        private static ConfirmationType confirmationType(string tag)
        {
            switch (tag)
            {
                case CONFIRMATIONTYPE_WAITFOROK: return ConfirmationType.WaitForOk;
                case CONFIRMATIONTYPE_WAITFOROKCANCEL: return ConfirmationType.WaitForOkCancel;
                case CONFIRMATIONTYPE_WAITFORYESNO: return ConfirmationType.WaitForYesNo;
                // An unknown or missing type becomes None.
                default: return ConfirmationType.None;
            }
        }

        private static string confirmationResultTag(ConfirmationResult result)
        {
            switch (result)
            {
                case ConfirmationResult.Confirmed: return CONFIRMATIONRESULT_CONFIRMED;
                case ConfirmationResult.NotConfirmed: return CONFIRMATIONRESULT_NOTCONFIRMED;
                case ConfirmationResult.TimeoutOccurred: return CONFIRMATIONRESULT_TIMEOUTOCCURRED;
                // Any other result, including one the station left unset, is answered as not
                // supported.
                default: return CONFIRMATIONRESULT_NOTSUPPORTED;
            }
        }

        private void notify(Action action)
        {
            lock (_notifySync)
            {
                // The lock makes reading and replacing the tail one step, so two threads never
                // chain onto the same tail; the continuation runs on the thread pool whether or
                // not the previous action threw.
                _notifications = _notifications.ContinueWith(t => action(), TaskScheduler.Default);
            }
        }

        private string request(string body, int timeoutSec)
        {
            if (_client == null)
                throw new ConnectionError("Not installed");
            return _client.request(body, timeoutSec);
        }

        /// <summary>
        /// Traces a failed request; when the link is down, CommErrorTerminal is reported too.
        /// </summary>
        private void failed(string what, System.Exception e)
        {
            _terminal.OnTrace(TraceLevel.Error, "Solrotia.Lan300Terminal : {0} failed: {1}", what, e.Message);
            // When the link is still connected, e.g. when only a reply failed to parse, the
            // failure is traced but no error is reported.
            if (_client == null || !_client.IsConnected)
            {
                _terminal.ReportError("LAN300 not reachable: " + e.Message, TorvozoErrorType.CommErrorTerminal);
            }
        }

        /// <summary>
        /// Sends a request whose answer carries nothing.
        /// </summary>
        private void send(string what, string body)
        {
            try
            {
                request(body, REQUEST_TIMEOUT_SEC);
            }
            catch (System.Exception e)
            {
                failed(what, e);
            }
        }

        private TransactionResult transaction(TransactionType type, TransactionData data, Card card)
        {
            try
            {
                // Uses the customer timeout because the reply only comes after the customer has
                // finished at the terminal.
                return TransactionResponse.fromXml(request(TransactionRequest.toXml(type, data, card), CUSTOMER_TIMEOUT_SEC));
            }
            catch (System.Exception e)
            {
                failed(type.ToString(), e);
                // The caller gets a failed result with the reason for the operator instead of an
                // exception.
                return new TransactionFailedResult(type) { OperatorDisplayText = type + " failed: " + e.Message };
            }
        }

        public TransactionResult Debit(TransactionData transactionData)
        {
            return transaction(TransactionType.Debit, transactionData, null);
        }

        public TransactionResult Debit(TransactionData data, Card card)
        {
            return transaction(TransactionType.Debit, data, card);
        }

        public TransactionResult Credit(TransactionData transactionData)
        {
            return transaction(TransactionType.Credit, transactionData, null);
        }

        public TransactionResult Credit(TransactionData creditData, Card card)
        {
            return transaction(TransactionType.Credit, creditData, card);
        }

        public ReadCardResult ReadCard()
        {
            try
            {
                return ReadCardResponse.fromXml(request(ReadCardRequest.toXml(), CUSTOMER_TIMEOUT_SEC));
            }
            catch (System.Exception e)
            {
                failed("ReadCard", e);
                // Any failure, including a timeout, is returned as NoResult.
                return ReadCardResult.NoResult;
            }
        }

        public bool? IsTerminalReady()
        {
            try
            {
                return IsTerminalReadyResponse.fromXml(request(IsTerminalReadyRequest.toXml(), REQUEST_TIMEOUT_SEC));
            }
            catch (System.Exception e)
            {
                failed("IsTerminalReady", e);
                // Null also stands for a failed request, the same as "no answer".
                return null;
            }
        }

        public void Activate(decimal amount)
        {
            StringWriter strWriter = new StringWriter();
            XmlWriter xmlWriter = new XmlTextWriter(strWriter);
            xmlWriter.WriteStartElement(TAG_ACTIVATE);
            writeElement(xmlWriter, TAG_AMOUNT, amount);
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            send("Activate", strWriter.ToString());
        }

        public void Deactivate()
        {
            send("Deactivate", "<" + TAG_DEACTIVATE + "/>");
        }

        public void ReleaseCard()
        {
            send("ReleaseCard", "<" + TAG_RELEASECARD + "/>");
        }

        public void Cancel()
        {
            send("Cancel", "<" + TAG_CANCEL + "/>");
        }

        /// <summary>
        /// The LAN300 has no finalize message: the data is only traced.
        /// </summary>
        public FinalizeResult FinalizeTransaction(FinalizeTransactionData finalizeTransactionData)
        {
            // Nothing is sent to the LAN300; an empty FinalizeResult is always returned.
            _terminal.OnTrace(TraceLevel.Info, "Solrotia.Lan300Terminal : FinalizeTransaction {0}", finalizeTransactionData.ToExtendedString());
            return new FinalizeResult();
        }

        public bool ReleaseCardAfterPayment
        {
            get { return false; }
        }

        public bool ReleaseCardAfterFinalize
        {
            get { return false; }
        }

        /// <summary>
        /// Sends the line to the LAN300 when connected; never throws and never traces.
        /// </summary>
        public void Log(TraceLevel level, string message)
        {
            try
            {
                // Copied once so the null check and the call see the same client.
                Lan300Client client = _client;
                if (client != null && client.IsConnected)
                {
                    // TickCount is a signed count that turns negative after about 24.9 days; the
                    // cast makes it wrap like an unsigned counter instead, e.g. -1 becomes
                    // 4294967295 and the next tick 0.
                    client.log(LogMessage.toXml(level, (uint)Environment.TickCount, message));
                }
            }
            catch (System.Exception)
            {
                // a log line that can't be sent is dropped
            }
        }

        public void EndInstall()
        {
            // send catches its own failures, so the link is disposed even when EndInstall gets no
            // answer.
            send("EndInstall", EndInstallRequest.toXml());
            Dispose();
        }

        public void Dispose()
        {
            // Before BeginInstall there is no link, and Dispose does nothing.
            if (_client != null)
            {
                _client.Dispose();
            }
        }
    }
}
