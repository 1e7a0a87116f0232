// Stand-in for a UPT payment terminal: not the device, only what the driver needs to run against
// one. It speaks the UPT link (plain <Message type id> XML, ids as SolrotiaEftXClient makes them)
// on 127.0.0.1 and answers every request from what it was sent.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Solrotia.SolrotiaEftX.Messages;

namespace DeviceSimulator
{
    /// <summary>
    /// A UPT on 127.0.0.1:port: one driver connection at a time, each request handled on its own
    /// task, so a GetStatus or a Cancel is answered while a Transaction runs.
    /// </summary>
    public class UptSimulator : StandIn
    {
        /// <summary>
        /// Amounts above this, in cents, are declined with response code 51.
        /// </summary>
        public const long LIMIT_CENTS = 100000;
        public const int WIDTH = 25;
        public const int TOKEN_LENGTH = 18;

        private readonly string cardNumber_;
        private int nextId_ = 900000;
        private int nextAuth_ = 500;
        private volatile bool busy_;
        private string lastCard_;
        private readonly ConcurrentDictionary<string, string> tokens_ = new ConcurrentDictionary<string, string>();
        private string[] lastTransaction_ = new string[0];
        private string lastReceipt_ = String.Empty;

        /// <summary>
        /// How many of the next ReadCard requests answer Timeout.
        /// </summary>
        public int TimeoutReads;

        /// <summary>
        /// When set, the next Transaction reply is not sent (the transaction is still kept).
        /// </summary>
        public bool DropNextTransactionReply;

        public UptSimulator(int port, string cardNumber) : base(port)
        {
            cardNumber_ = cardNumber;
        }

        protected override void readLoop(Socket socket)
        {
            const string END = "</Message>";
            StringBuilder received = new StringBuilder();
            byte[] buffer = new byte[4096];
            try
            {
                int read;
                while ((read = socket.Receive(buffer)) > 0)
                {
                    received.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    string text = received.ToString();
                    int end;
                    while ((end = text.IndexOf(END, StringComparison.Ordinal)) >= 0)
                    {
                        string message = text.Substring(0, end + END.Length);
                        text = text.Substring(end + END.Length);
                        Task.Run(() => onRequest(message));
                    }
                    received.Clear().Append(text);
                }
            }
            catch (Exception)
            {
                // the connection was closed
            }
        }

        private void sendText(string text)
        {
            send(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Sends a message with the given children, given as name, value, name, value...
        /// </summary>
        private void send(string type, string id, params string[] children)
        {
            SolrotiaEftposRequest message = new SolrotiaEftposRequest(type, id);
            for (int i = 0; i + 1 < children.Length; i += 2)
                message.Add(children[i], children[i + 1]);
            sendText(message.toXml());
        }

        /// <summary>
        /// Sends a message of the device's own, with an id of its own.
        /// </summary>
        private void sendOwn(string type, params string[] children)
        {
            send(type, Interlocked.Increment(ref nextId_).ToString(CultureInfo.InvariantCulture), children);
        }

        /// <summary>
        /// Sends a line as a message of the device's own: "Display text", "Status Busy",
        /// "CutOver OK", "CardIn", "ClearDisplay"...; a line that starts with '&lt;' goes as it is.
        /// </summary>
        public void Send(string line)
        {
            if (line.StartsWith("<", StringComparison.Ordinal))
            {
                sendText(line);
                return;
            }
            int space = line.IndexOf(' ');
            string type = space < 0 ? line : line.Substring(0, space);
            string child;
            switch (type)
            {
                case "Display": child = "Text"; break;
                case "Status": child = "State"; break;
                case "CutOver": child = "Result"; break;
                default: child = null; break;
            }
            if (child == null || space < 0)
                sendOwn(type);
            else
                sendOwn(type, child, line.Substring(space + 1));
        }

        private void onRequest(string text)
        {
            try
            {
                XmlDocument message = new XmlDocument();
                message.LoadXml(text);
                print("REQUEST {0}", text);
                answer(message.DocumentElement);
            }
            catch (Exception e)
            {
                print("FAILED {0}: {1}", text, e.Message);
            }
        }

        private static string child(XmlElement message, string name)
        {
            XmlElement element = message[name];
            return element == null ? null : element.InnerText;
        }

        private void answer(XmlElement message)
        {
            string id = message.GetAttribute("id");
            switch (message.GetAttribute("type"))
            {
                case "GetStatus":
                    send("Status", id, "State", busy_ ? "Busy" : "Ready");
                    break;
                case "ReadCard":
                    readCard(id);
                    break;
                case "CardToken":
                    string card = lastCard_;
                    if (card == null)
                    {
                        send("CardToken", id, "Result", "Failed");
                        break;
                    }
                    string token = OwnCard.Digest("token:" + card).Substring(0, TOKEN_LENGTH);
                    tokens_[token] = card;
                    send("CardToken", id, "Result", "OK", "Token", token);
                    break;
                case "Transaction":
                    transaction(message, id);
                    break;
                case "LastTransaction":
                    send("LastTransaction", id, lastTransaction_);
                    break;
                case "LastReceipt":
                    send("LastReceipt", id, "Width", WIDTH.ToString(CultureInfo.InvariantCulture), "Text", lastReceipt_);
                    break;
                case "Cancel":
                    cancelled_ = true;
                    break;
            }
        }

        private void readCard(string id)
        {
            cancelled_ = false;
            if (TimeoutReads > 0)
            {
                TimeoutReads--;
                send("ReadCard", id, "Result", "Timeout");
                return;
            }
            if (!customerMoment())
            {
                send("ReadCard", id, "Result", "Cancelled");
                return;
            }
            sendOwn("CardIn");
            lastCard_ = cardNumber_;
            send("ReadCard", id, "Result", "OK", "Track1", OwnCard.Track1(cardNumber_), "Track2", OwnCard.Track2(cardNumber_),
                "Track3", cardNumber_ + "=0000", "EkTrack2", OwnCard.Digest(OwnCard.Track2(cardNumber_)));
            sendOwn("CardOut");
        }

        private static string line(string label, string value)
        {
            return label + value.PadLeft(WIDTH - label.Length);
        }

        /// <summary>
        /// Charges the card the token stands for, or the card inserted; the receipt comes before
        /// the reply, and both are kept for LastTransaction and LastReceipt.
        /// </summary>
        private void transaction(XmlElement message, string id)
        {
            busy_ = true;
            cancelled_ = false;
            string token = child(message, "Token");
            string number = null;
            bool inserted = token == null;
            if (inserted)
            {
                sendOwn("CardIn");
                number = cardNumber_;
            }
            else
            {
                tokens_.TryGetValue(token, out number);
            }

            long cents = Int64.Parse(child(message, "Amount"), CultureInfo.InvariantCulture);
            string amount = "AUD" + (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            sendOwn("Display", "Text", "Amount " + amount);

            string result;
            string code;
            if (number == null)
            {
                result = "Declined";
                code = "14";
            }
            else if (!customerMoment())
            {
                result = "Cancelled";
                code = "17";
            }
            else if (cents > LIMIT_CENTS)
            {
                result = "Declined";
                code = "51";
            }
            else
            {
                result = "Approved";
                code = "00";
            }

            bool approved = result == "Approved";
            string auth = approved ? Interlocked.Increment(ref nextAuth_).ToString("000000", CultureInfo.InvariantCulture) : String.Empty;
            string pan = number == null ? String.Empty : OwnCard.Masked(number);
            string yymm = number == null ? "0000" : OwnCard.ExpiryYYMM(number);
            string[] reply = {
                "Result", result, "ResponseCode", code, "Amount", cents.ToString(CultureInfo.InvariantCulture), "AuthCode", auth,
                "Pan", pan, "Expiry", yymm.Substring(2) + yymm.Substring(0, 2), "CardType", number == null ? String.Empty : OwnCard.Issuer(number),
                "Reference", child(message, "Reference") ?? String.Empty };
            if (result != "Cancelled")
            {
                string receipt = (approved ? String.Empty : new string(' ', 3 * WIDTH)) +
                    line("CARD", pan) + line(child(message, "TxnType") == "Refund" ? "REFUND" : "PURCHASE", amount) +
                    line("AUTH", auth) + (approved ? "APPROVED" : "DECLINED").PadRight(WIDTH) + line("TOTAL", amount);
                sendOwn("Receipt", "Width", WIDTH.ToString(CultureInfo.InvariantCulture), "Text", receipt);
                lastReceipt_ = receipt;
            }
            lastTransaction_ = reply;
            if (DropNextTransactionReply)
                DropNextTransactionReply = false;
            else
                send("Transaction", id, reply);
            if (inserted)
                sendOwn("CardOut");
            busy_ = false;
        }
    }
}
