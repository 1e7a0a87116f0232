// Stand-in for a LAN300 payment terminal: not the device, only what the driver needs to run
// against one. It speaks the LAN300 link (framing, transport header and Seq of Lan300Client) on
// 127.0.0.1 and answers every request from what it was sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Solrotia;
using Solrotia.TorvozoTerminal;
using TorvoZo.ElectronicPayment;

namespace DeviceSimulator
{
    /// <summary>
    /// A LAN300 on 127.0.0.1:port: one driver connection at a time, requests handled each on its
    /// own task, so a Cncl reaches a running Dbt.
    /// </summary>
    public class Lan300Simulator : StandIn
    {
        /// <summary>
        /// Amounts above this are declined with rejection code 51.
        /// </summary>
        public const decimal LIMIT = 1000m;

        private readonly string cardNumber_;
        private int nextSeq_ = 5000;
        private int nextNumber_ = 100;
        private readonly ConcurrentDictionary<int, TaskCompletionSource<string>> pending_ = new ConcurrentDictionary<int, TaskCompletionSource<string>>();

        /// <summary>
        /// The parameters the driver set, in order.
        /// </summary>
        public readonly List<Parameter> Parameters = new List<Parameter>();

        public Lan300Simulator(int port, string cardNumber) : base(port)
        {
            cardNumber_ = cardNumber;
        }

        protected override void readLoop(Socket socket)
        {
            Lan300Client.PackageParser parser = new Lan300Client.PackageParser();
            parser.Reset();
            parser.onMessage += onFrame;
            byte[] buffer = new byte[4096];
            try
            {
                int read;
                while ((read = socket.Receive(buffer)) > 0)
                    parser.onReceive(buffer, read);
            }
            catch (Exception)
            {
                // the connection was closed
            }
        }

        private void send(int seq, string type, string body)
        {
            send(Lan300Client.PackageParser.encode(
                Lan300Client.TransportDecoder.encode(Lan300Client.MessageDecoder.encode(seq, type, body))));
        }

        /// <summary>
        /// Sends an event (SKIEvt) with the given body, e.g. &lt;CdInsrt/&gt;.
        /// </summary>
        public void SendEvent(string body)
        {
            send(Interlocked.Increment(ref nextSeq_) % 10000, "SKIEvt", body);
        }

        /// <summary>
        /// Puts a request (SKIReq) to the driver and waits for its answer.
        /// </summary>
        private string ask(string body)
        {
            int seq = Interlocked.Increment(ref nextSeq_) % 10000;
            TaskCompletionSource<string> answer = new TaskCompletionSource<string>();
            pending_[seq] = answer;
            send(seq, "SKIReq", body);
            return answer.Task.Wait(TimeSpan.FromSeconds(60)) ? answer.Task.Result : String.Empty;
        }

        private void onFrame(string frame)
        {
            int seq;
            string type;
            string body = Lan300Client.MessageDecoder.decode(Lan300Client.TransportDecoder.decode(frame), out seq, out type);
            TaskCompletionSource<string> answer;
            if (type == "SKIRsp" && pending_.TryRemove(seq, out answer))
                answer.SetResult(body);
            else if (type == "SKILog")
                print("LOG {0}", frame.Substring(frame.IndexOf("</Seq>") + 6).Replace("</SKILog>", String.Empty));
            else if (type == "SKIReq")
                Task.Run(() => onRequest(seq, body));
        }

        private void onRequest(int seq, string body)
        {
            try
            {
                answer(seq, body);
            }
            catch (Exception e)
            {
                print("FAILED {0}: {1}", body, e.Message);
            }
        }

        private void answer(int seq, string body)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(body);
            string name = request.DocumentElement.Name;
            print("REQUEST {0}", body);
            switch (name)
            {
                case "BInst":
                    send(seq, "SKIRsp", "<BInst>1</BInst>");
                    SendEvent("<TrmRdyChg>1</TrmRdyChg>");
                    break;
                case "Gets":
                    send(seq, "SKIRsp", "<Gets><Settings><AllwCncl>1</AllwCncl><AllwCrdt>1</AllwCrdt><AllwRptRcpt>0</AllwRptRcpt>" +
                        "<AllwVldtCard>0</AllwVldtCard><AllwVoid>0</AllwVoid><CanSetCdDt>0</CanSetCdDt><HasCdrdr>1</HasCdrdr>" +
                        "<IsCless>0</IsCless><MayPrtRcptRjct>0</MayPrtRcptRjct><NeedSkiChprdr>0</NeedSkiChprdr>" +
                        "<ReqRcptPrntr>0</ReqRcptPrntr></Settings></Gets>");
                    break;
                case "SetParam":
                    Parameter parameter = new Parameter(text(request, "Key"), text(request, "Value"));
                    lock (Parameters)
                        Parameters.Add(parameter);
                    print("PARAMETER {0}={1}", parameter.Key, parameter.Value);
                    send(seq, "SKIRsp", "<SetParam>1</SetParam>");
                    break;
                case "RdCd":
                    SendEvent("<CdInsrt/>");
                    send(seq, "SKIRsp", "<RdCd><RdCdRslt>" + cardXml(ownCard()) + "</RdCdRslt></RdCd>");
                    SendEvent("<CdRm/>");
                    break;
                case "IsTrmRdy":
                    send(seq, "SKIRsp", "<IsTrmRdy>1</IsTrmRdy>");
                    break;
                case "Dbt":
                case "Crdt":
                    send(seq, "SKIRsp", transaction(request));
                    break;
                case "Cncl":
                    cancelled_ = true;
                    send(seq, "SKIRsp", "<Cncl/>");
                    break;
                default:
                    // Actvte, Deactvte, RelCd, EInst: printed and answered
                    send(seq, "SKIRsp", "<" + name + "/>");
                    break;
            }
        }

        private static string text(XmlDocument document, string name)
        {
            XmlNode node = document.GetElementsByTagName(name).Item(0);
            return node == null ? String.Empty : node.InnerText;
        }

        /// <summary>
        /// The card of the device: expiry, issuer and tracks are made from its number.
        /// </summary>
        private Card ownCard()
        {
            string yymm = OwnCard.ExpiryYYMM(cardNumber_);
            return new CreditCard(new MagneticTracks(OwnCard.Track1(cardNumber_), OwnCard.Track2(cardNumber_), String.Empty))
            {
                Number = cardNumber_,
                ExpiryDate = yymm.Substring(2) + "/" + yymm.Substring(0, 2),
                Issuer = new CardIssuer(OwnCard.Issuer(cardNumber_))
            };
        }

        private static string cardXml(Card card)
        {
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Cd");
            CardRequest.toXml(writer, card);
            writer.WriteEndElement();
            return text.ToString();
        }

        /// <summary>
        /// A Dbt asks for the account, a Crdt for a confirmation; then the customer's moment, in
        /// which a Cncl ends it.
        /// </summary>
        private string transaction(XmlDocument request)
        {
            string name = request.DocumentElement.Name;
            bool debit = name == "Dbt";
            decimal amount = Decimal.Parse(text(request, "Amt"));
            Card card = Card.NoCard;
            XmlNode cardNode = request.GetElementsByTagName("Cd").Item(0);
            if (cardNode != null)
                card = CardResponse.fromXml(new XmlTextReader(new StringReader(cardNode.OuterXml)));
            if (card == Card.NoCard)
                card = ownCard();

            cancelled_ = false;
            string account = String.Empty;
            string rejection = null;
            if (debit)
            {
                SendEvent("<Actn><ActnType>DpCMsg</ActnType><Msg>Amount " + amount + "</Msg></Actn>");
                account = text(load(ask("<Choice><Msg>Account?</Msg><Choices><Entry>Cheque</Entry><Entry>Savings</Entry>" +
                    "<Entry>Credit</Entry></Choices><TO>30</TO></Choice>")), "SelEntry");
            }
            else if (text(load(ask("<Cnfrm><CnfrmT>WtYN</CnfrmT><Msg>Refund " + amount + "?</Msg><TO>30</TO></Cnfrm>")), "CnfrmRslt") != "Cnfrmd")
            {
                rejection = "<RjctCode>1</RjctCode><CDspTxt>Refund not confirmed</CDspTxt>";
            }

            if (!customerMoment())
                rejection = "<RjctCode>2</RjctCode><CDspTxt>Cancelled</CDspTxt>";
            else if (rejection == null && amount > LIMIT)
                rejection = "<RjctCode>51</RjctCode><CDspTxt>Declined</CDspTxt>";

            StringBuilder result = new StringBuilder("<" + name + "><TrnRslt><TrnT>" + name + "</TrnT>");
            if (rejection != null)
            {
                result.Append("<clss>TrnFailRslt</clss>").Append(rejection);
            }
            else
            {
                int number = Interlocked.Increment(ref nextNumber_);
                string authorization = "A" + number.ToString(CultureInfo.InvariantCulture);
                string receipt = String.Join("\r\n", debit ? "PURCHASE" : "REFUND", "AMOUNT " + amount, "CARD " + card.Number,
                    "ACCOUNT " + account, "AUTH " + authorization, "APPROVED");
                result.Append("<clss>TrnDoneRslt</clss><Amt>").Append(amount).Append("</Amt><AthNum>").Append(authorization)
                    .Append("</AthNum><TrnNum>T").Append(number).Append("</TrnNum><Tmstmp>").Append(DateTime.Now.ToString("yyyyMMddHHmmss"))
                    .Append("</Tmstmp>").Append(cardXml(card)).Append("<Rcpts><CRcpt><Body>")
                    .Append(System.Security.SecurityElement.Escape(receipt)).Append("</Body><SptPrnt>0</SptPrnt></CRcpt></Rcpts>");
            }
            return result.Append("</TrnRslt></" + name + ">").ToString();
        }

        private static XmlDocument load(string xml)
        {
            XmlDocument document = new XmlDocument();
            if (xml.Length > 0)
                document.LoadXml(xml);
            return document;
        }
    }
}
