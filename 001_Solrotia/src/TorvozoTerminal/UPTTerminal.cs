/*
 * Drives a UPT payment device over a SolrotiaEftXClient link for the payment station behind
 * IBaseTerminal. BeginInstall builds the link and starts a one-shot timer whose checkComms polls
 * the UPT state and re-arms itself after each run. Payments and card reads are blocking
 * request/reply calls through call(). Messages the UPT sends on its own arrive in onMessage:
 * receipts are parked in _receipt for transaction(), and display, card and state changes are
 * queued in order onto the thread pool. Dispose, also reached through EndInstall, stops the timer
 * under _commsSync and closes the link.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Solrotia.SolrotiaEftX;
using Solrotia.SolrotiaEftX.Messages;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    /// <summary>
    /// Driver of a UPT: every call is a request over the SolrotiaEftXClient link; the UPT reads
    /// the card itself, and its displays, card and state messages reach the station through the
    /// base terminal.
    /// </summary>
    public class UPTTerminal : ISolrotiaTerminal
    {
        /// <summary>
        /// Static, so every UPTTerminal instance in the process writes DeviceLog.txt under the same
        /// lock.
        /// </summary>
        private static readonly object _logSync = new object();
        private static readonly string _logPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DeviceLog.txt");

        /// <summary>
        /// Receives all traces, errors, ready states and display actions this driver produces.
        /// </summary>
        private readonly IBaseTerminal _terminal;
        private readonly UPTConfig _config = new UPTConfig();
        private readonly ReceiptProcessing _receiptProcessing = new ReceiptProcessing();
        /// <summary>
        /// Null until BeginInstall runs; call() and Cancel() check for that and do nothing.
        /// </summary>
        private SolrotiaEftXClient _client;
        /// <summary>
        /// Guards _commsTimer between the timer thread in checkComms and Dispose, so a check that
        /// ends after Dispose does not re-arm a disposed timer.
        /// </summary>
        private readonly object _commsSync = new object();
        /// <summary>
        /// One-shot timer (period Infinite), so two status checks never overlap.
        /// </summary>
        private Timer _commsTimer;
        /// <summary>
        /// Volatile because Cancel sets it from another thread while ReadCard loops on it.
        /// </summary>
        private volatile bool _cancelled;
        /// <summary>
        /// The Receipt message of the running transaction, which comes before its reply.
        /// </summary>
        private volatile SolrotiaEftposResponseReceipt _receipt;

        /// <summary>
        /// What the UPT sends by itself is handed to the station in order, off the link's receive
        /// thread, so a station that calls back into the driver does not wait for that same thread.
        /// </summary>
        private readonly object _notifySync = new object();
        /// <summary>
        /// Tail of the notification chain; each notify continues from the previous task, so actions
        /// run one at a time in arrival order.
        /// </summary>
        private Task _notifications = Task.CompletedTask;

        /// <summary>
        /// Routes the traces of the configuration and receipt builder to the station's trace.
        /// </summary>
        public UPTTerminal(IBaseTerminal terminal)
        {
            _terminal = terminal;
            _config.DoTrace += terminal.OnTrace;
            _receiptProcessing.Config = _config;
            _receiptProcessing.DoTrace += terminal.OnTrace;
        }

        public string NameOfTerminalType
        {
            get { return "Solrotia UPT"; }
        }

        public void SetParameter(Parameter parameter)
        {
            _config.SetParameter(parameter);
        }

        /// <summary>
        /// Reads the configuration file, connects to the UPT and starts the comms check.
        /// </summary>
        public void BeginInstall(TerminalConfiguration cfg)
        {
            _config.DeviceType = cfg.DeviceType;
            try
            {
                // Only a missing file is tolerated and leaves the UPTConfig defaults; any other
                // exception leaves BeginInstall.
                _config.LoadParameters(cfg.DeviceId, cfg.DeviceName);
            }
            catch (FileNotFoundException e)
            {
                _terminal.OnTrace(TraceLevel.Warning, "Solrotia.UPTTerminal : no configuration file, defaults used: {0}", e.Message);
            }

            // The entry/exit server wins when configured, then UPTEndpoint; otherwise the part of
            // CommunicationChannel before the first '|' is parsed with UPT_PORT_DEFAULT, e.g.
            // "host|extra" uses "host".
            IPEndPoint endpoint = _config.UseEntryExitServer ? _config.EESEndpoint
                : _config.UPTEndpoint ?? ConfigBase.parseEndPoint(cfg.CommunicationChannel.Split('|')[0], UPTConfig.UPT_PORT_DEFAULT);

            // The station's own Settings object is changed in place.
            Settings settings = _terminal.Settings;
            settings.HasCardReader = true;
            settings.AllowsCancel = true;
            settings.AllowsCredit = true;
            settings.IsContactless = _config.SupportsContactless;

            _client = new SolrotiaEftXClient(endpoint, _config.XmlRespTimeoutSec);
            _client.DoTrace += _terminal.OnTrace;
            // Subscribed before Start so messages sent right after connecting are not lost.
            _client.EventMessageReceived += onMessage;
            // A failed connect only reports the error; install goes on and the comms timer below
            // is still started.
            if (!_client.Start())
            {
                _terminal.ReportError("Can't connect to the UPT at " + endpoint, TorvozoErrorType.CommErrorTerminal);
            }
            // Due time 0 runs the first check at once on a pool thread; checkComms sets every
            // later run.
            _commsTimer = new Timer(o => checkComms(), null, 0, Timeout.Infinite);
        }

        /// <summary>
        /// Asks the UPT for its state: an answer clears CommErrorTerminal and sets the ready state,
        /// no answer reports the error. Runs again CheckCommsPeriodSec after it ends.
        /// </summary>
        private void checkComms()
        {
            // Dispose nulls the timer, so a run that fires after it stops here.
            lock (_commsSync)
            {
                if (_commsTimer == null)
                    return;
            }
            // Blocks this timer thread until call() returns.
            SolrotiaEftposResponseStatus status = call(new SolrotiaEftposRequest("GetStatus")) as SolrotiaEftposResponseStatus;
            if (status != null)
            {
                _terminal.ClearError(TorvozoErrorType.CommErrorTerminal);
                _terminal.SetReady(status.State == SolrotiaEftposResponseStatus.STATE_READY);
            }
            else
            {
                _terminal.ReportError("The UPT doesn't answer", TorvozoErrorType.CommErrorTerminal);
                _terminal.SetReady(false);
            }
            lock (_commsSync)
            {
                // Re-armed only after the call ended, so the period counts from the end of the
                // check: CheckCommsPeriodSec 30 gives 30000 ms of quiet between checks.
                if (_commsTimer != null)
                    _commsTimer.Change(_config.CheckCommsPeriodSec * 1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Handles what the UPT sends; replies to requests are taken by their calls.
        /// </summary>
        private void onMessage(SolrotiaEftXClient sender, SolrotiaEftposResponse message)
        {
            // Exact type check: only a plain Receipt is stored for transaction(), and nothing is
            // sent to the station for it.
            if (message.GetType() == typeof(SolrotiaEftposResponseReceipt))
            {
                _receipt = (SolrotiaEftposResponseReceipt)message;
            }
            else if (message is SolrotiaEftposResponseCardIn)
            {
                notify(_terminal.NotifyCardInserted);
            }
            else if (message is SolrotiaEftposResponseCardOut)
            {
                notify(_terminal.NotifyCardRemoved);
            }
            else if (message is SolrotiaEftposResponseStatus)
            {
                // The state is read here on the receive thread and captured, so the queued action
                // uses the value of this message.
                bool ready = ((SolrotiaEftposResponseStatus)message).State == SolrotiaEftposResponseStatus.STATE_READY;
                notify(() => _terminal.SetReady(ready));
            }
            else if (message is SolrotiaEftposResponseDisplay)
            {
                string text = ((SolrotiaEftposResponseDisplay)message).Text;
                notify(() => display(text));
            }
            else if (message is SolrotiaEftposResponseClearDisplay)
            {
                notify(() => display(String.Empty));
            }
            else if (message is SolrotiaEftposResponseCutOver)
            {
                // Traced at once; message types not listed here are ignored.
                _terminal.OnTrace(TraceLevel.Info, "Solrotia.UPTTerminal : cut over, result {0}", ((SolrotiaEftposResponseCutOver)message).Result);
            }
        }

        private void notify(Action action)
        {
            lock (_notifySync)
            {
                // A continuation runs once the previous task ends, even if that one threw, so one
                // failing station handler does not stop later notifications.
                _notifications = _notifications.ContinueWith(t => action(), TaskScheduler.Default);
            }
        }

        private void display(string text)
        {
            // Empty text clears the customer display, as ClearDisplay and Deactivate use it.
            _terminal.OnAction(new ActionEventArgs(ActionType.DisplayCustomerMessage, text));
        }

        /// <summary>
        /// Sends the request and waits for its reply.
        /// </summary>
        /// <returns>The reply, or null when none came.</returns>
        private SolrotiaEftposResponse call(SolrotiaEftposRequest request)
        {
            // Local copy so a change of _client between the check and the use does not matter.
            SolrotiaEftXClient client = _client;
            if (client == null)
                return null;
            EftposCall call = new EftposCall(request);
            SolrotiaEftXClient.CallResult result = client.doCall(call);
            // No Response is traced with the client's CallResult and gives null, which every
            // caller treats as no answer.
            if (call.Response == null)
            {
                _terminal.OnTrace(TraceLevel.Error, "Solrotia.UPTTerminal : {0} got no reply: {1}", request.Type, result);
            }
            return call.Response;
        }

        /// <summary>
        /// The card number rules: MaskCardBIN puts '*' on the first four digits, AppendZeroToCardNumber
        /// puts '0' in front.
        /// </summary>
        private string cardNumber(string number)
        {
            // Masks the first four digits, skipping non-digits: "4111 1111" becomes "**** 1111".
            // The '0' is added after masking, so with both rules it gives "0**** 1111".
            char[] chars = (number ?? String.Empty).ToCharArray();
            for (int i = 0, masked = 0; _config.MaskCardBIN && i < chars.Length && masked < 4; i++)
            {
                if (Char.IsDigit(chars[i]))
                {
                    chars[i] = '*';
                    masked++;
                }
            }
            return (_config.AppendZeroToCardNumber ? "0" : String.Empty) + new string(chars);
        }

        /// <summary>
        /// MMYY as MM/YY; anything else gives no date.
        /// </summary>
        private static string expiryDate(string mmyy)
        {
            // "1225" gives "12/25"; null or any other length gives null, which Card.ExpiryDate
            // reads back as empty.
            return mmyy != null && mmyy.Length == 4 ? mmyy.Substring(0, 2) + "/" + mmyy.Substring(2) : null;
        }

        private TransactionResult transaction(TransactionType type, string txnType, TransactionData data, Card card)
        {
            // Reset per transaction; only ReadCard reads the flag.
            _cancelled = false;
            display(String.Format(_config.AmountToPayPrompt, data.Amount));

            SolrotiaEftposRequest request = new SolrotiaEftposRequest("Transaction")
                .Add("TxnType", txnType)
                .Add("Amount", ((long)Math.Round(data.Amount * 100)).ToString(CultureInfo.InvariantCulture))
                .Add("Reference", data.ReferenceId);
            CreditCard creditCard = card as CreditCard;
            // CreditCard.ReferenceId never returns null, so the length test is enough; the token
            // is sent only for a CreditCard carrying a reference id.
            if (_config.SkipCardReadIfTicket && creditCard != null && creditCard.ReferenceId.Length > 0)
            {
                request.Add("Token", creditCard.ReferenceId);
            }

            // Cleared first so a receipt of an earlier transaction is not taken; onMessage fills
            // it while call() waits, and it is read once the reply is in.
            _receipt = null;
            SolrotiaEftposResponseTransaction reply = call(request) as SolrotiaEftposResponseTransaction;
            SolrotiaEftposResponseReceipt receipt = _receipt;
            if (reply == null)
            {
                // the reply may be lost while the transaction went through: the UPT keeps it
                reply = call(new SolrotiaEftposRequest("LastTransaction")) as SolrotiaEftposResponseTransaction;
                // The kept transaction counts only if its Reference equals this ReferenceId;
                // otherwise it belongs to an earlier payment and this one fails.
                if (reply == null || String.IsNullOrEmpty(reply.Reference) || reply.Reference != data.ReferenceId)
                {
                    _terminal.ReportError("The UPT didn't answer the transaction", TorvozoErrorType.CommErrorTerminal);
                    return new TransactionFailedResult(type) { OperatorDisplayText = "The UPT didn't answer the transaction" };
                }
                // The receipt is then asked for, as its message was not seen with the lost reply.
                receipt = call(new SolrotiaEftposRequest("LastReceipt")) as SolrotiaEftposResponseReceipt;
            }

            // Any result other than RESULT_APPROVED, including declines and errors, builds a
            // failed result.
            bool approved = reply.Result == SolrotiaEftposResponseTransaction.RESULT_APPROVED;
            TransactionResult result;
            if (approved)
            {
                // The paying card keeps no track data, only the number, expiry and issuer from the
                // reply.
                CreditCard paidBy = new CreditCard(ElectronicData.None);
                paidBy.Number = cardNumber(reply.Pan);
                paidBy.ExpiryDate = expiryDate(reply.Expiry);
                paidBy.Issuer = new CardIssuer(reply.CardType ?? String.Empty);
                result = new TransactionDoneResult(type)
                {
                    Amount = reply.Amount * 0.01m,
                    AuthorizationNumber = reply.AuthCode,
                    Card = paidBy
                };
            }
            else
            {
                int rejectionCode;
                // An empty or non-numeric code leaves rejectionCode 0; "05" gives 5.
                Int32.TryParse(reply.ResponseCode, out rejectionCode);
                result = new TransactionFailedResult(type)
                {
                    RejectionCode = rejectionCode,
                    CustomerDisplayText = reply.Result
                };
            }
            // Without a receipt the builder gets null text and width 0.
            result.Receipts = _receiptProcessing.createReceipts(receipt == null ? null : receipt.Text,
                receipt == null ? 0 : receipt.Width, approved);

            if (!String.IsNullOrEmpty(_config.RemoveCardPrompt))
            {
                display(_config.RemoveCardPrompt);
            }
            return result;
        }

        public TransactionResult Debit(TransactionData transactionData)
        {
            // Debit runs a "Purchase", Credit a "Refund"; the card only matters for its token.
            return transaction(TransactionType.Debit, "Purchase", transactionData, null);
        }

        public TransactionResult Debit(TransactionData data, Card card)
        {
            return transaction(TransactionType.Debit, "Purchase", data, card);
        }

        public TransactionResult Credit(TransactionData transactionData)
        {
            return transaction(TransactionType.Credit, "Refund", transactionData, null);
        }

        public TransactionResult Credit(TransactionData creditData, Card card)
        {
            return transaction(TransactionType.Credit, "Refund", creditData, card);
        }

        /// <summary>
        /// Reads a card, again after a Timeout or Inactive answer when the configuration says so,
        /// but never after Cancel.
        /// </summary>
        public ReadCardResult ReadCard()
        {
            _cancelled = false;
            SolrotiaEftposResponseReadCard reply;
            // Retries on Timeout or Inactive only as configured; a missing reply or a Cancel ends
            // the loop.
            do
            {
                reply = call(new SolrotiaEftposRequest("ReadCard")) as SolrotiaEftposResponseReadCard;
            }
            while (reply != null && !_cancelled &&
                   ((reply.Result == SolrotiaEftposResponseReadCard.RESULT_TIMEOUT && _config.DoRepeatTimedOutCardRead) ||
                    (reply.Result == SolrotiaEftposResponseReadCard.RESULT_INACTIVE && _config.DoRepeatCardReadWhenInactive)));
            // Cancel, errors, a retry the configuration refuses, or no reply all give NoResult.
            if (reply == null || reply.Result != SolrotiaEftposResponseReadCard.RESULT_OK)
            {
                return ReadCardResult.NoResult;
            }

            // the card number is made of the digits before the separator
            string track2 = reply.Track2 ?? String.Empty;
            // '=' is looked for first, then 'D'; with neither, every digit of the track is taken.
            int separator = track2.IndexOf('=');
            if (separator == -1)
            {
                separator = track2.IndexOf('D');
            }
            // Non-digits are dropped, so "4111111111111111=2512" gives "4111111111111111".
            string number = new string(Array.FindAll((separator == -1 ? track2 : track2.Substring(0, separator)).ToCharArray(), Char.IsDigit));

            CreditCard card = new CreditCard(new SolrotiaMagneticTracks(reply.Track1, reply.Track2, reply.Track3, reply.EkTrack2));
            card.Number = cardNumber(number);
            // The expiry comes from the static ExpDateOverrideAsMMYY of SolrotiaMagneticTracks,
            // put through expiryDate.
            card.ExpiryDate = expiryDate(SolrotiaMagneticTracks.ExpDateOverrideAsMMYY);
            if (_config.GenerateCardToken)
            {
                SolrotiaEftposResponseGenCardToken token = call(new SolrotiaEftposRequest("CardToken")) as SolrotiaEftposResponseGenCardToken;
                if (token != null && token.Result == SolrotiaEftposResponseReadCard.RESULT_OK && !String.IsNullOrEmpty(token.Token))
                {
                    // A positive CardTokenLength cuts longer tokens: length 16 keeps the first 16
                    // characters of a 32-character token; 0 or less keeps it whole.
                    card.ReferenceId = _config.CardTokenLength > 0 && token.Token.Length > _config.CardTokenLength
                        ? token.Token.Substring(0, _config.CardTokenLength) : token.Token;
                }
            }
            return new ReadCardResult(0, card);
        }

        public bool? IsTerminalReady()
        {
            SolrotiaEftposResponseStatus status = call(new SolrotiaEftposRequest("GetStatus")) as SolrotiaEftposResponseStatus;
            // Null means the UPT did not answer, as opposed to false for not ready.
            return status == null ? (bool?)null : status.State == SolrotiaEftposResponseStatus.STATE_READY;
        }

        /// <summary>
        /// Marks the cancel and asks the UPT to end what it runs, without waiting.
        /// </summary>
        public void Cancel()
        {
            // Set before sending so a ReadCard loop sees it as soon as its current read returns.
            _cancelled = true;
            SolrotiaEftXClient client = _client;
            if (client != null)
            {
                // Send does not wait for a reply.
                client.Send(new SolrotiaEftposRequest("Cancel"));
            }
        }

        public void Activate(decimal amount)
        {
            if (_config.DisplayAmountAtExit)
            {
                // The same prompt format as transaction() uses.
                display(String.Format(_config.AmountToPayPrompt, amount));
            }
        }

        public void Deactivate()
        {
            display(String.Empty);
        }

        public void ReleaseCard()
        {
            // Only traced: the card stays with the UPT.
            _terminal.OnTrace(TraceLevel.Info, "Solrotia.UPTTerminal : ReleaseCard - a UPT has no gate");
        }

        /// <summary>
        /// The UPT has no finalize message: the data is only traced.
        /// </summary>
        public FinalizeResult FinalizeTransaction(FinalizeTransactionData finalizeTransactionData)
        {
            _terminal.OnTrace(TraceLevel.Info, "Solrotia.UPTTerminal : FinalizeTransaction {0}", finalizeTransactionData.ToExtendedString());
            // An empty result is returned for every call.
            return new FinalizeResult();
        }

        /// <summary>
        /// A UPT never holds the card for the station to release.
        /// </summary>
        public bool ReleaseCardAfterPayment
        {
            get { return false; }
        }

        public bool ReleaseCardAfterFinalize
        {
            get { return false; }
        }

        /// <summary>
        /// Appends the line to DeviceLog.txt beside the driver's DLL; never throws.
        /// </summary>
        public void Log(TraceLevel level, string message)
        {
            try
            {
                // File writes from all instances are serialized by the static lock.
                lock (_logSync)
                {
                    // Invariant culture keeps the millisecond timestamp the same whatever the
                    // machine's locale.
                    File.AppendAllText(_logPath, String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}",
                        DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch (System.Exception)
            {
                // a log line that can't be written is dropped
            }
        }

        public void EndInstall()
        {
            // Install end closes the link and stops the comms check.
            Dispose();
        }

        /// <summary>
        /// Stops the comms check and closes the link.
        /// </summary>
        public void Dispose()
        {
            lock (_commsSync)
            {
                if (_commsTimer != null)
                {
                    // Nulled inside the lock, so a running checkComms sees it and does not re-arm.
                    _commsTimer.Dispose();
                    _commsTimer = null;
                }
            }
            if (_client != null)
            {
                _client.Dispose();
            }
        }
    }
}
