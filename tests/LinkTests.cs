/*
 * Tests the LAN300 link layer by layer on hand-made bytes and strings. PackageParser finds frames
 * in a byte stream, TransportDecoder adds and strips a two-field header, and MessageDecoder wraps
 * a body in a typed element that carries a four-digit sequence. Lan300Client is checked for a
 * request timing out while its loopback peer closes the link. The SolrotiaEftpos request and
 * response classes are checked for building and reading XML, and EftposCall for matching a reply
 * to its request by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Solrotia;
using Solrotia.SolrotiaEftX.Messages;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The framing and message layers of the LAN300 link, and the UPT messages.
    /// </summary>
    public class LinkTests
    {
        [Fact]
        public void PackageParserFindsFramesSplitAndMergedAcrossReadsAfterNoise()
        {
            // Reset is called before use here; the next test leaves it out, so a new parser works
            // either way.
            var parser = new Lan300Client.PackageParser();
            parser.Reset();
            var messages = new List<string>();
            // onMessage is raised once for each complete frame, with the frame's body text.
            parser.onMessage += messages.Add;

            // Bytes before the first frame are skipped.
            var stream = new List<byte>(Encoding.ASCII.GetBytes("noise"));
            stream.AddRange(Lan300Client.PackageParser.encode("first"));
            stream.AddRange(Lan300Client.PackageParser.encode("second"));
            stream.AddRange(Lan300Client.PackageParser.encode("third"));
            byte[] bytes = stream.ToArray();

            // split inside the first frame, inside the second's trailer, and the rest merged
            int[] cuts = { 8, 20, bytes.Length };
            // from marks where the next chunk starts; each chunk is a fresh array passed with its
            // length.
            int from = 0;
            foreach (int cut in cuts)
            {
                byte[] chunk = new byte[cut - from];
                Array.Copy(bytes, from, chunk, 0, chunk.Length);
                parser.onReceive(chunk, chunk.Length);
                from = cut;
            }

            Assert.Equal(new[] { "first", "second", "third" }, messages);
        }

        [Fact]
        public void PackageParserWaitsForBothTrailerBytes()
        {
            var parser = new Lan300Client.PackageParser();
            var messages = new List<string>();
            parser.onMessage += messages.Add;
            byte[] frame = Lan300Client.PackageParser.encode("body");

            // One byte short of a whole frame gives no message, and a lone 0 byte sent afterwards
            // completes it.
            parser.onReceive(frame, frame.Length - 1);
            Assert.Empty(messages);
            parser.onReceive(new byte[] { 0 }, 1);
            Assert.Equal(new[] { "body" }, messages);
        }

        [Fact]
        public void TransportHeaderIsAddedAndStripped()
        {
            // encode prefixes "12:13:"; decode removes everything up to the second colon, so
            // colons inside the body stay.
            Assert.Equal("12:13:<x/>", Lan300Client.TransportDecoder.encode("<x/>"));
            Assert.Equal("<x>a:b</x>", Lan300Client.TransportDecoder.decode("12:13:<x>a:b</x>"));
            // A missing header, or a header without its second colon, throws.
            Assert.Throws<Exception>(() => Lan300Client.TransportDecoder.decode("<x/>"));
            Assert.Throws<Exception>(() => Lan300Client.TransportDecoder.decode("12:"));
            Assert.Throws<Exception>(() => Lan300Client.TransportDecoder.decode("12:13"));
        }

        [Fact]
        public void MessageCarriesTypeSequenceAndBody()
        {
            // The sequence is zero-padded to four digits: 42 becomes "0042".
            string message = Lan300Client.MessageDecoder.encode(42, "SKIReq", "<RdCd/>");
            Assert.Equal("<SKIReq><Seq>0042</Seq><RdCd/></SKIReq>", message);

            int id;
            string type;
            // The body comes back re-serialised as "<RdCd />", so decode writes it out again
            // rather than slicing the input text.
            Assert.Equal("<RdCd />", Lan300Client.MessageDecoder.decode(message, out id, out type));
            Assert.Equal(42, id);
            Assert.Equal("SKIReq", type);

            // A missing Seq throws Exception, a non-numeric Seq throws FormatException, and a Seq
            // with no body after it throws Exception.
            Assert.Throws<Exception>(() => Lan300Client.MessageDecoder.decode("<SKIReq><RdCd/></SKIReq>", out id, out type));
            Assert.Throws<FormatException>(() => Lan300Client.MessageDecoder.decode("<SKIRsp><Seq>x</Seq><RdCd/></SKIRsp>", out id, out type));
            Assert.Throws<Exception>(() => Lan300Client.MessageDecoder.decode("<SKIRsp><Seq>0001</Seq></SKIRsp>", out id, out type));
        }

        [Fact]
        public void RequestThatTimesOutAsTheLinkDropsEnds()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new Lan300Client((IPEndPoint)listener.LocalEndpoint);
            Socket peer = null;
            client.OnConnected += () => { };
            client.OnConnectionLost += () => { };
            // The hook looks at the trace's second argument; sleeping after closing the peer makes
            // the drop overlap the client's timeout handling.
            client.DoTrace += (level, format, args) =>
            {
                // the peer drops the link just as the request gives up waiting
                if (args.Length > 1 && "Request timed out".Equals(args[1]))
                {
                    peer.Close();
                    Thread.Sleep(500);
                }
            };
            try
            {
                Assert.True(client.Start());
                peer = listener.AcceptSocket();

                // The request runs on a pool thread so the test thread can bound its wait to 5000
                // ms.
                Task<string> request = Task.Run(() => client.request("<IsTrmRdy/>", 1));

                // a deadlock would keep the link's locks for good, so the client is disposed only
                // once the request has ended
                Assert.True(((IAsyncResult)request).AsyncWaitHandle.WaitOne(5000));
                // The faulted task carries TimeoutException as its inner exception.
                Assert.IsType<TimeoutException>(request.Exception.InnerException);
                client.Dispose();
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// MoveToContent places the reader on the root element, which is where fromXml expects to
        /// start; fromXml must also return true.
        /// </summary>
        private static T read<T>(T message, string xml) where T : SolrotiaEftposResponse
        {
            XmlReader reader = new XmlTextReader(new StringReader(xml));
            reader.MoveToContent();
            Assert.True(message.fromXml(reader));
            return message;
        }

        [Fact]
        public void UptMessagesAreReadFromXml()
        {
            // Amount is read as the integer 1250, and the masked Pan is kept as written.
            var transaction = read(new SolrotiaEftposResponseLastTransaction("000007"),
                "<Message type=\"LastTransaction\" id=\"000007\"><Result>Approved</Result><ResponseCode>00</ResponseCode>" +
                "<Amount>1250</Amount><AuthCode>A1</AuthCode><Pan>411111******1111</Pan><Expiry>1249</Expiry>" +
                "<CardType>VISA</CardType><Reference>R1</Reference></Message>");
            Assert.Equal("Approved", transaction.Result);
            Assert.Equal(1250, transaction.Amount);
            Assert.Equal("411111******1111", transaction.Pan);
            Assert.Equal("R1", transaction.Reference);
            // An element missing from the message leaves its property null.
            Assert.Null(read(new SolrotiaEftposResponseTransaction("1"), "<Message type=\"Transaction\" id=\"1\"></Message>").AuthCode);

            var receipt = read(new SolrotiaEftposResponseReceipt("900001"),
                "<Message type=\"Receipt\" id=\"900001\"><Width>30</Width><Text>   CARD    </Text></Message>");
            Assert.Equal(30, receipt.Width);
            Assert.Equal("   CARD    ", receipt.Text);
            // Width falls back to 25 when the element is absent; Text keeps its surrounding
            // spaces.
            Assert.Equal(25, read(new SolrotiaEftposResponseReceipt("2"), "<Message type=\"Receipt\" id=\"2\" />").Width);

            var status = new SolrotiaEftposResponseStatus("3");
            XmlReader other = new XmlTextReader(new StringReader("<Other/>"));
            other.MoveToContent();
            // A root other than Message makes fromXml return false instead of throwing.
            Assert.False(status.fromXml(other));
        }

        [Fact]
        public void CallTakesOnlyTheReplyWithItsId()
        {
            // Add chains and escapes values, so "a<b" is written as "a&lt;b"; with no fields, only
            // the open and close tags remain.
            var request = new SolrotiaEftposRequest("Transaction", "000005").Add("TxnType", "Purchase").Add("Reference", "a<b");
            Assert.Equal("<Message type=\"Transaction\" id=\"000005\"><TxnType>Purchase</TxnType><Reference>a&lt;b</Reference></Message>", request.toXml());
            Assert.Equal("<Message type=\"GetStatus\" id=\"1\"></Message>", new SolrotiaEftposRequest("GetStatus", "1").toXml());

            var call = new EftposCall(request);
            // A message with a different id leaves the call unfinished.
            call.processMessage(new SolrotiaEftposResponseCardIn("900002"));
            Assert.False(call.Finished);
            var reply = new SolrotiaEftposResponseTransaction("000005");
            call.processMessage(reply);
            // A second reply with the same id does not replace the first, as Assert.Same below
            // shows.
            call.processMessage(new SolrotiaEftposResponseTransaction("000005"));
            Assert.True(call.Finished);
            Assert.Same(reply, call.Response);
        }
    }
}
