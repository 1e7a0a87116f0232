/*
 * Each test writes a driver config file beside the driver assembly, starts a UPT simulator on a
 * free local port and installs a Terminal through a Station pointed at it. The test then drives
 * payment calls and checks three things: the returned results, the events the station recorded,
 * and the request lines the simulator printed. xUnit builds a new instance for every test, so the
 * constructor and Dispose bracket each one. Device settings such as TimeoutReads or
 * CustomerMomentMs are set before the install or call they are meant to affect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceSimulator;
using Solrotia.TorvozoTerminal;
using TorvoZo.ElectronicPayment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The UPT jobs, through Terminal as the station uses it, against the UPT stand-in.
    /// </summary>
    public sealed class UptTests : IDisposable
    {
        /// <summary>
        /// Card number given to the simulator; the expected masked numbers, tracks and digests
        /// below are all derived from it.
        /// </summary>
        private const string CARD = "5555555555554444";
        private static readonly string driverDir = Path.GetDirectoryName(typeof(UPTTerminal).Assembly.Location);
        /// <summary>
        /// Every test writes and deletes this same path, and the install test expects the load
        /// trace to name it.
        /// </summary>
        private static readonly string configFile = Path.Combine(driverDir, "UptTests_cfg.xml");

        /// <summary>
        /// Each instance takes its own free port, so each test's simulator listens separately.
        /// </summary>
        private readonly int port_ = Station.FreePort();
        private readonly UptSimulator device_;
        /// <summary>
        /// The simulator's Print handler fills this list, possibly from another thread, so every
        /// read and write takes the lock.
        /// </summary>
        private readonly List<string> printed_ = new List<string>();
        private readonly Station station_ = new Station { DeviceId = "UptTests" };

        public UptTests()
        {
            // Responses time out after 3 seconds and the comms check runs every second; the 2500
            // ms sleep in EndInstallStopsTheCommsCheck is sized to span more than two check
            // periods.
            File.WriteAllText(configFile, "<UPTConfig><XmlRespTimeoutSec>3</XmlRespTimeoutSec><CheckCommsPeriodSec>1</CheckCommsPeriodSec>" +
                "<RemoveCardPrompt>Remove card</RemoveCardPrompt></UPTConfig>");
            // A 100 ms customer step keeps transactions short; tests that need a transaction still
            // running raise it.
            device_ = new UptSimulator(port_, CARD) { CustomerMomentMs = 100 };
            // The handler is attached before Start so no printed line is lost.
            device_.Print += line => { lock (printed_) printed_.Add(line); };
            device_.Start();
        }

        public void Dispose()
        {
            // The station is disposed before the simulator it talks to, and the config file is
            // removed last.
            station_.Dispose();
            device_.Dispose();
            File.Delete(configFile);
        }

        /// <summary>
        /// Counts printed request lines whose message type equals the given name; the closing quote
        /// in the prefix makes the match exact, so "GetStatus" cannot match a longer type name.
        /// </summary>
        private int requests(string type)
        {
            lock (printed_)
                return printed_.Count(l => l.StartsWith("REQUEST <Message type=\"" + type + "\"", StringComparison.Ordinal));
        }

        private void install(params string[] keysAndValues)
        {
            Assert.True(station_.Install("127.0.0.1:63", new[] { "UPTEndpoint", "127.0.0.1:" + port_ }.Concat(keysAndValues).ToArray()));
        }

        [Fact]
        public void InstallTakesParametersAndTheDevicesFile()
        {
            install("SupportsContactless", "1");

            Assert.Equal("Solrotia UPT", station_.Terminal.TerminalTypeName);
            Settings settings = station_.Terminal.Settings;
            Assert.True(settings.HasCardReader && settings.AllowsCancel && settings.AllowsCredit && settings.IsContactless);
            // Exactly one load trace must name this config file.
            Assert.Single(station_.Events("Trace Verbose TorvozoTerminal:Config.LoadParameters(): loading '" + configFile));
            Assert.True(station_.WaitFor("ReadyChanged"));
            Assert.Empty(station_.Events("Error"));
        }

        [Fact]
        public void DebitAndCreditCarryTheirReceiptsAndAskForTheCard()
        {
            install("TrimSolrotiaReceipt", "1");

            var debit = Assert.IsType<TransactionDoneResult>(station_.Terminal.Debit(new TransactionData(12.50m) { ReferenceId = "R1" }));
            Assert.Equal(12.50m, debit.Amount);
            // The masked number keeps the first six and last four digits of CARD.
            Assert.Equal("555555******4444", debit.Card.Number);
            Assert.Equal("12/34", debit.Card.ExpiryDate);
            Assert.Equal("MC", debit.Card.Issuer.Abbreviation);
            Assert.Equal(6, debit.AuthorizationNumber.Length);
            string receipt = debit.Receipts.CustomerReceipt.Body;
            Assert.Contains("PURCHASE", receipt);
            // With TrimSolrotiaReceipt set, the approval line is expected as 8 spaces, APPROVED
            // and 9 spaces, and there is no TOTAL line.
            Assert.Contains("APPROVED".PadLeft(16).PadRight(25), receipt);
            Assert.DoesNotContain("TOTAL", receipt);
            Assert.Single(station_.Events("Action DisplayCustomerMessage Amount to pay:\r\n12.50"));
            Assert.Single(station_.Events("Action DisplayCustomerMessage Remove card"));

            var credit = Assert.IsType<TransactionDoneResult>(station_.Terminal.Credit(new TransactionData(4m)));
            Assert.Equal(TransactionType.Credit, credit.Type);
            Assert.Contains("AUTH               " + credit.AuthorizationNumber, credit.Receipts.CustomerReceipt.Body);
            // Each transaction ends with one remove-card prompt, so two are expected after the
            // debit and the credit.
            Assert.Equal(2, station_.Events("Action DisplayCustomerMessage Remove card").Count);
        }

        [Fact]
        public void DebitOverTheLimitIsDeclinedWithTheHeaderTrimmed()
        {
            install();

            // 1000.01 is expected to be declined, with rejection code 51 and a receipt whose
            // header lines are gone, so the body begins with CARD.
            var result = Assert.IsType<TransactionFailedResult>(station_.Terminal.Debit(new TransactionData(1000.01m)));

            Assert.Equal(51, result.RejectionCode);
            Assert.Equal("Declined", result.CustomerDisplayText);
            Assert.StartsWith("CARD", result.Receipts.CustomerReceipt.Body);
            Assert.Contains("DECLINED", result.Receipts.CustomerReceipt.Body);
        }

        [Fact]
        public void DebitByTokenChargesTheCardReadBefore()
        {
            install("CardTokenLength", "20", "SkipCardReadIfTicket", "1");
            // The card read here carries the token that the following Debit charges.
            var card = (CreditCard)station_.Terminal.ReadCard().Card;

            var paid = Assert.IsType<TransactionDoneResult>(station_.Terminal.Debit(new TransactionData(3m), card));
            Assert.Equal("555555******4444", paid.Card.Number);
            Assert.True(station_.WaitFor("CardInserted"));
            // The pause lets any second CardInserted event arrive before Single checks there is
            // only one.
            Thread.Sleep(200);
            Assert.Single(station_.Events("CardInserted"));

            // A token the simulator does not know is expected to fail with rejection code 14.
            var unknown = Assert.IsType<TransactionFailedResult>(station_.Terminal.Debit(new TransactionData(3m), new CreditCard("NOSUCHTOKEN")));
            Assert.Equal(14, unknown.RejectionCode);
        }

        [Fact]
        public void ReadCardIsRepeatedAfterTimeoutAndGivesTokenAndOverriddenExpiry()
        {
            // The simulator times out the first two reads, so the terminal must repeat; the third
            // read succeeds, which gives three ReadCard requests.
            device_.TimeoutReads = 2;
            install("CardTokenLength", "16", "MaskCardBIN", "1", "AppendZeroToCardNumber", "1");

            ReadCardResult result = station_.Terminal.ReadCard();

            var card = Assert.IsType<CreditCard>(result.Card);
            // A zero is prepended and the first four digits are masked: "0" + "****" +
            // "555555554444".
            Assert.Equal("0****555555554444", card.Number);
            // The expiry comes from the 4912 after the track's separator, read as year 49, month
            // 12; it is not the 12/34 returned in the debit test.
            Assert.Equal("12/49", card.ExpiryDate);
            // CardTokenLength 16 keeps the first 16 characters of the digest of "token:" plus the
            // card number.
            Assert.Equal(OwnCard.Digest("token:" + CARD).Substring(0, 16), card.ReferenceId);
            var tracks = Assert.IsType<SolrotiaMagneticTracks>(card.ElectronicData);
            Assert.Equal(CARD + "=4912101", tracks.Track2);
            Assert.Equal(OwnCard.Digest(OwnCard.Track2(CARD)), tracks.EkTrack2);
            Assert.Equal(3, requests("ReadCard"));
        }

        [Fact]
        public async Task ReadyStateFollowsTheDeviceAndTheCommsCheck()
        {
            install();
            Assert.True(station_.WaitFor("ReadyChanged"));
            Assert.True(station_.Terminal.IsTerminalReady());
            // A two-second customer step keeps the debit running long enough to see the terminal
            // report not ready.
            device_.CustomerMomentMs = 2000;

            Task<TransactionResult> debit = Task.Run(() => station_.Terminal.Debit(new TransactionData(1m)));
            Assert.True(station_.WaitFor("CardInserted"));
            Assert.False(station_.Terminal.IsTerminalReady());
            Assert.True(station_.WaitFor("ReadyChanged", 2));

            Assert.IsType<TransactionDoneResult>(await debit);
            Assert.True(station_.WaitFor("ReadyChanged", 3));
        }

        [Fact]
        public async Task CancelEndsARunningDebit()
        {
            install();
            // A five-second customer step makes sure Cancel arrives while the debit is still
            // waiting on the customer.
            device_.CustomerMomentMs = 5000;

            Task<TransactionResult> debit = Task.Run(() => station_.Terminal.Debit(new TransactionData(1m)));
            Assert.True(station_.WaitFor("CardInserted"));
            station_.Terminal.Cancel();

            var result = Assert.IsType<TransactionFailedResult>(await debit);
            Assert.Equal("Cancelled", result.CustomerDisplayText);
        }

        [Fact]
        public void ActivateShowsTheAmountAndDeactivateClearsIt()
        {
            install("DisplayAmountAtExit", "1", "AmountToPayPrompt", "Pay {0}");

            // "Pay {0}" with 7.5 gives "Pay 7.5". Deactivate then shows an empty message, and
            // ReleaseCard adds no Action event, so exactly two are expected.
            station_.Terminal.Activate(7.5m);
            station_.Terminal.Deactivate();
            station_.Terminal.ReleaseCard();

            Assert.Equal(new[] { "Action DisplayCustomerMessage Pay 7.5", "Action DisplayCustomerMessage " }, station_.Events("Action"));
        }

        [Fact]
        public void DeviceMessagesReachTheStation()
        {
            station_.DeviceId = null;
            install();
            Assert.True(station_.WaitFor("ReadyChanged"));

            // Display and ClearDisplay produce the two Action events in order, and CardIn and
            // CardOut give one insert and one remove event. Status Inactive is expected to cause
            // the ReadyChanged awaited below, and CutOver only traces its result.
            device_.Send("CardIn");
            device_.Send("CardOut");
            device_.Send("Display Insert card");
            device_.Send("ClearDisplay");
            device_.Send("CutOver OK");
            device_.Send("Status Inactive");

            Assert.True(station_.WaitFor("ReadyChanged", 2));
            Assert.Equal(new[] { "Action DisplayCustomerMessage Insert card", "Action DisplayCustomerMessage " }, station_.Events("Action"));
            Assert.Single(station_.Events("CardInserted"));
            Assert.Single(station_.Events("CardRemoved"));
            Assert.Single(station_.Events("Trace Info Solrotia.UPTTerminal : cut over, result OK"));
        }

        [Fact]
        public void MessageSplitAcrossReadsAndTwoInOneReadAreRead()
        {
            station_.DeviceId = null;
            install();
            Assert.True(station_.WaitFor("ReadyChanged"));

            // This first send leaves the message unclosed, and the pause puts the rest into a
            // separate read. The second send completes it and carries a whole second message, so
            // the reader has to keep partial data and split two messages out of one read.
            device_.Send("<Message type=\"CardIn\" id=\"900100\"><Ignored>");
            Thread.Sleep(200);
            device_.Send("</Ignored></Message><Message type=\"Display\" id=\"900101\"><Text>Hi</Text></Message>");

            Assert.True(station_.WaitFor("CardInserted"));
            Assert.True(station_.WaitFor("Action DisplayCustomerMessage Hi"));
        }

        [Fact]
        public void LostTransactionReplyIsRecoveredOnlyWhenTheReferenceIsOurs()
        {
            install();
            // The simulator drops its reply to the next transaction. With reference R7, the debit
            // is recovered as approved and no error is raised.
            device_.DropNextTransactionReply = true;

            var recovered = Assert.IsType<TransactionDoneResult>(station_.Terminal.Debit(new TransactionData(2m) { ReferenceId = "R7" }));
            Assert.Equal(2m, recovered.Amount);
            Assert.Contains("APPROVED", recovered.Receipts.CustomerReceipt.Body);
            Assert.Empty(station_.Events("Error"));

            device_.DropNextTransactionReply = true;
            // Without a reference, the same lost reply ends in failure and a single
            // CommErrorTerminal error.
            var lost = Assert.IsType<TransactionFailedResult>(station_.Terminal.Debit(new TransactionData(2m)));
            Assert.Equal("The UPT didn't answer the transaction", lost.OperatorDisplayText);
            Assert.Single(station_.Events("Error CommErrorTerminal"));
        }

        [Fact]
        public void TracesAndFinalizeAreWrittenToTheDeviceLog()
        {
            install();

            // A single cash payment of 9.25 is finalized; its trace and amount are expected in the
            // device log.
            FinalizeResult result = station_.Terminal.FinalizeTransaction(
                new FinalizeTransactionData(new PaymentCollection(new Payment[] { new CashPayment(9.25m) }), true));

            Assert.NotNull(result);
            Assert.False(station_.Terminal.ReleaseCardAfterPayment || station_.Terminal.ReleaseCardAfterFinalize);
            // The device log is read from the driver's directory.
            string log = File.ReadAllText(Path.Combine(driverDir, "DeviceLog.txt"));
            Assert.Contains(" Info Solrotia.UPTTerminal : FinalizeTransaction", log);
            Assert.Contains("Amount=\"9.25\"", log);
        }

        [Fact]
        public void EndInstallStopsTheCommsCheck()
        {
            install();
            Assert.True(station_.WaitFor("ReadyChanged"));

            station_.Terminal.EndInstall();
            // The count is taken after EndInstall; an unchanged count after 2.5 seconds shows that
            // no further GetStatus was sent.
            int asked = requests("GetStatus");
            Thread.Sleep(2500);

            Assert.Equal(asked, requests("GetStatus"));
            Assert.True(station_.WaitFor("ReadyChanged", 2));
        }

        [Fact]
        public void MissingUptIsACommErrorUntilItAnswers()
        {
            // Nothing listens on this port yet, so the install helper, which targets port_, is not
            // used.
            int port = Station.FreePort();
            Assert.True(station_.Install("127.0.0.1:63", "UPTEndpoint", "127.0.0.1:" + port));
            Assert.True(station_.WaitFor("Error CommErrorTerminal"));
            // While in comm error, ReadCard returns the shared NoResult instance.
            Assert.Same(ReadCardResult.NoResult, station_.Terminal.ReadCard());

            // A simulator started late on the same port should clear the error and bring the
            // terminal to ready, with only the one error raised overall.
            using (var late = new UptSimulator(port, CARD))
            {
                late.Start();
                Assert.True(station_.WaitFor("Cleared CommErrorTerminal"));
                Assert.True(station_.WaitFor("ReadyChanged"));
            }
            Assert.Single(station_.Events("Error CommErrorTerminal"));
        }
    }
}
