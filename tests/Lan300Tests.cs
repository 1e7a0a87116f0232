using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceSimulator;
using TorvoZo.ElectronicPayment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The LAN300 jobs, through Terminal as the station uses it, against the LAN300 stand-in.
    /// </summary>
    public sealed class Lan300Tests : IDisposable
    {
        /// <summary>
        /// Chosen once per test instance, so a device started again by startDevice listens where
        /// the Terminal was already installed.
        /// </summary>
        private readonly int port_ = Station.FreePort();
        /// <summary>
        /// Not readonly: LostDeviceIsACommErrorUntilItComesBack disposes this device and stores a
        /// new one.
        /// </summary>
        private Lan300Simulator device_;
        /// <summary>
        /// Filled from the device's Print event on its threads; every read and write locks on the
        /// list itself.
        /// </summary>
        private readonly List<string> printed_ = new List<string>();
        private readonly Station station_ = new Station();

        public Lan300Tests()
        {
            device_ = startDevice();
        }

        private Lan300Simulator startDevice()
        {
            // The card number given here is the one the device reports when no card is passed in,
            // as the Debit and ReadCard tests check. CancelEndsARunningDebit raises
            // CustomerMomentMs to 5000 so that a debit is still running when Cancel is sent.
            var device = new Lan300Simulator(port_, "5500000000000004") { CustomerMomentMs = 100 };
            // Print is raised on the device's threads while the test thread may be reading
            // printed_, hence the lock.
            device.Print += line => { lock (printed_) printed_.Add(line); };
            device.Start();
            return device;
        }

        /// <summary>
        /// Returns a copy taken under the lock, using an ordinal prefix match; for example,
        /// "REQUEST &lt;IsTrmRdy" matches any request line that starts that way.
        /// </summary>
        private List<string> printed(string prefix)
        {
            lock (printed_)
                return printed_.Where(l => l.StartsWith(prefix, StringComparison.Ordinal)).ToList();
        }

        /// <summary>
        /// The pairs go to Station.Install, which sets them as Terminal parameters before
        /// BeginInstall; the test stops at once if BeginInstall returns false.
        /// </summary>
        private void install(params string[] keysAndValues)
        {
            Assert.True(station_.Install("127.0.0.1:" + port_ + "|LAN300", keysAndValues));
        }

        /// <summary>
        /// The Station, and so the Terminal, is disposed before the device it talks to.
        /// </summary>
        public void Dispose()
        {
            station_.Dispose();
            device_.Dispose();
        }

        [Fact]
        public void InstallSendsParametersAndReadsCapabilities()
        {
            install("Language", "EN");

            Assert.Equal("LAN300", station_.Terminal.TerminalTypeName);
            // Single fails unless the device received exactly one parameter, so only the
            // "Language" value was passed on.
            Assert.Equal("EN", device_.Parameters.Single().Value);
            Settings settings = station_.Terminal.Settings;
            Assert.True(settings.AllowsCancel && settings.AllowsCredit && settings.HasCardReader);
            Assert.False(settings.AllowsVoid || settings.IsContactless);
            // ReadyChanged is raised some time after install returns, so it is waited for rather
            // than checked at once.
            Assert.True(station_.WaitFor("ReadyChanged"));
            Assert.Empty(station_.Events("Error"));
        }

        [Fact]
        public void DebitWithoutCardChargesTheDevicesCardWithTheChosenAccount()
        {
            install();

            // With no card given, the device charges its own card; the account comes from the
            // Station's Choice handler.
            var result = Assert.IsType<TransactionDoneResult>(station_.Terminal.Debit(new TransactionData(12.50m)));

            Assert.Equal(12.50m, result.Amount);
            Assert.Equal("5500000000000004", result.Card.Number);
            Assert.Equal("MC", result.Card.Issuer.Abbreviation);
            Assert.StartsWith("A", result.AuthorizationNumber);
            // The handler records every entry and answers with the last one, which is why the
            // receipt below shows "ACCOUNT Credit".
            Assert.Equal(new[] { "Cheque", "Savings", "Credit" }, station_.Choices);
            Assert.Contains("ACCOUNT Credit", result.Receipts.CustomerReceipt.Body);
            // The amount shows in the action message with two decimals, as 12.50.
            Assert.True(station_.WaitFor("Action DisplayCustomerMessage Amount 12.50"));
        }

        [Fact]
        public void DebitWithCardChargesThatCard()
        {
            install();
            // A card passed in wins over the device's own card, so both the number and the expiry
            // come back from this object.
            var card = new CreditCard(new MagneticTracks("", "4000001234567899=3012", "")) { Number = "4000001234567899", ExpiryDate = "12/30" };

            var result = Assert.IsType<TransactionDoneResult>(station_.Terminal.Debit(new TransactionData(3m), card));

            Assert.Equal("4000001234567899", result.Card.Number);
            Assert.Equal("12/30", result.Card.ExpiryDate);
        }

        [Fact]
        public void DebitOverTheLimitIsDeclined()
        {
            install();

            // One over the device's LIMIT is refused, and the failed result keeps the device's
            // rejection code and the Debit type.
            var result = Assert.IsType<TransactionFailedResult>(station_.Terminal.Debit(new TransactionData(Lan300Simulator.LIMIT + 1)));

            Assert.Equal(51, result.RejectionCode);
            Assert.Equal(TransactionType.Debit, result.Type);
        }

        [Fact]
        public void CreditIsDoneWhenConfirmedAndFailsWhenRefused()
        {
            install();

            // The credit raises a Confirmation that the Station answers with its Confirmation
            // field, which starts as Confirmed.
            var done = Assert.IsType<TransactionDoneResult>(station_.Terminal.Credit(new TransactionData(4m)));
            Assert.Equal(TransactionType.Credit, done.Type);
            // The prompt shows the amount 4m as "4", not "4.00".
            Assert.True(station_.WaitFor("Confirmation WaitForYesNo Refund 4?"));

            // With the answer switched to NotConfirmed, the next credit fails with rejection code
            // 1; here Card.NoCard is passed explicitly.
            station_.Confirmation = ConfirmationResult.NotConfirmed;
            var refused = Assert.IsType<TransactionFailedResult>(station_.Terminal.Credit(new TransactionData(4m), Card.NoCard));
            Assert.Equal(1, refused.RejectionCode);
        }

        [Fact]
        public void ReadCardGivesTheInsertedCard()
        {
            install();

            ReadCardResult result = station_.Terminal.ReadCard();

            Assert.Equal("5500000000000004", result.Card.Number);
            // Track 2 starts with the card number followed by '=', and reading a card raises both
            // the insert event and the remove event.
            Assert.StartsWith("5500000000000004=", ((MagneticTracks)result.Card.ElectronicData).Track2);
            Assert.True(station_.WaitFor("CardInserted") && station_.WaitFor("CardRemoved"));
        }

        [Fact]
        public void IsTerminalReadyAsksTheDevice()
        {
            install();

            Assert.True(station_.Terminal.IsTerminalReady());
            // Exactly one IsTrmRdy request reaches the device, so the answer comes from the device
            // rather than from state kept by the Terminal.
            Assert.Single(printed("REQUEST <IsTrmRdy"));
        }

        [Fact]
        public async Task CancelEndsARunningDebit()
        {
            install();
            // Set after install, so only the debit below is slowed down.
            device_.CustomerMomentMs = 5000;

            // Debit blocks, so it runs on a pool thread; waiting for the Choice event makes Cancel
            // arrive while the debit is in progress.
            Task<TransactionResult> debit = Task.Run(() => station_.Terminal.Debit(new TransactionData(1m)));
            Assert.True(station_.WaitFor("Choice"));
            station_.Terminal.Cancel();

            var result = Assert.IsType<TransactionFailedResult>(await debit);
            // The cancelled debit ends as a failed result whose customer text is "Cancelled".
            Assert.Equal("Cancelled", result.CustomerDisplayText);
        }

        [Fact]
        public void ActivateDeactivateAndReleaseCardReachTheDevice()
        {
            install();

            station_.Terminal.Activate(7.5m);
            station_.Terminal.Deactivate();
            station_.Terminal.ReleaseCard();

            // The amount 7.5m is sent as "7.5", without padding to two decimals.
            Assert.Single(printed("REQUEST <Actvte><Amt>7.5</Amt></Actvte>"));
            Assert.Single(printed("REQUEST <Deactvte"));
            Assert.Single(printed("REQUEST <RelCd"));
        }

        [Fact]
        public void FinalizeIsTracedAndKeepsTheGateShut()
        {
            install();
            var payments = new PaymentCollection(new Payment[] { new CashPayment(2m) });

            FinalizeResult result = station_.Terminal.FinalizeTransaction(new FinalizeTransactionData(payments, true));

            Assert.NotNull(result);
            // After FinalizeTransaction, neither release-card flag is set.
            Assert.False(station_.Terminal.ReleaseCardAfterPayment || station_.Terminal.ReleaseCardAfterFinalize);
            Assert.Single(station_.Events("Trace Info Solrotia.Lan300Terminal : FinalizeTransaction"));
        }

        [Fact]
        public void DeviceEventsReachTheStation()
        {
            install();
            // The install's own ReadyChanged is awaited first, so the count of 2 below must
            // include the one from TrmRdyChg.
            Assert.True(station_.WaitFor("ReadyChanged"));

            // Each SendEvent pushes an unsolicited event to the Terminal, and each one maps to a
            // single Station line checked below.
            device_.SendEvent("<CdInsrt/>");
            device_.SendEvent("<CdRm/>");
            device_.SendEvent("<CnclPrss/>");
            device_.SendEvent("<Actn><ActnType>DpOMsg</ActnType><Msg>Paper low</Msg></Actn>");
            device_.SendEvent("<Err><SkiErr>4</SkiErr><TrmErr>12</TrmErr><ErrMsg>Jam</ErrMsg></Err>");
            device_.SendEvent("<ErrClr><SkiErr>4</SkiErr><TrmErr>12</TrmErr></ErrClr>");
            device_.SendEvent("<Trace><Lvl>Wrning</Lvl><Msg>Hot {0}</Msg></Trace>");
            device_.SendEvent("<TrmRdyChg>0</TrmRdyChg>");

            // TrmRdyChg is sent last, and the single-occurrence checks that follow rely on the
            // earlier events having been handled by then.
            Assert.True(station_.WaitFor("ReadyChanged", 2));
            Assert.Single(station_.Events("CardInserted"));
            Assert.Single(station_.Events("CardRemoved"));
            Assert.Single(station_.Events("CancelPressed"));
            Assert.Single(station_.Events("Action DisplayOperatorMessage Paper low"));
            // The error line keeps TrmErr 12 as the terminal error number and the ErrMsg text; the
            // matching ErrClr clears the same number.
            Assert.Single(station_.Events("Error TerminalError 12 Jam"));
            Assert.Single(station_.Events("Cleared TerminalError 12"));
            // "Wrning" becomes Warning and "{0}" comes through literally, so the device's message
            // is not used as a format string.
            Assert.Single(station_.Events("Trace Warning Hot {0}"));
        }

        [Fact]
        public void StationTracesAreLoggedOnTheDevice()
        {
            install();

            station_.Terminal.ReleaseCard();

            // Terminal traces reach the device as LOG lines at level Vbose that carry the request
            // XML; they arrive after the call, so they are polled.
            Assert.True(Station.Until(() => printed("LOG <Lvl>Vbose</Lvl>").Any(l => l.Contains("<RelCd/>"))));
        }

        [Fact]
        public void EndInstallTellsTheDeviceAndLeavesNoError()
        {
            install();

            station_.Terminal.EndInstall();

            Assert.True(Station.Until(() => printed("REQUEST <EInst").Count == 1));
            // The pause gives a late error time to show up before the check that no Error line was
            // recorded.
            Thread.Sleep(300);
            Assert.Empty(station_.Events("Error"));
        }

        [Fact]
        public void BadOrEmptyChannelIsAConfigErrorReportedOnce()
        {
            // A channel with no "|LAN300" part is refused, and so is one with an empty address;
            // each refusal raises one ConfigError.
            Assert.False(station_.Install("127.0.0.1"));
            Assert.Single(station_.Events("Error ConfigError"));

            Assert.False(station_.Install("|LAN300"));
            Assert.Equal(2, station_.Events("Error ConfigError").Count);
            // The second attempt clears the first ConfigError once before raising its own.
            Assert.Single(station_.Events("Cleared ConfigError"));
        }

        [Fact]
        public void LostDeviceIsACommErrorUntilItComesBack()
        {
            install();
            // Disposing the device drops the link, and the Terminal reports CommErrorTerminal.
            device_.Dispose();

            Assert.True(station_.WaitFor("Error CommErrorTerminal"));
            // While disconnected, Debit gives a failed result whose operator text starts with
            // "Debit failed", and ReadCard gives the shared NoResult.
            var failed = Assert.IsType<TransactionFailedResult>(station_.Terminal.Debit(new TransactionData(1m)));
            Assert.StartsWith("Debit failed", failed.OperatorDisplayText);
            Assert.Same(ReadCardResult.NoResult, station_.Terminal.ReadCard());

            device_ = startDevice();
            // The Terminal reconnects to the new device on the same port by itself; 15000 ms
            // allows for its retry delay.
            Assert.True(station_.WaitFor("Cleared CommErrorTerminal", 1, 15000));
            Assert.Single(station_.Events("Error CommErrorTerminal"));
            // Two BInst requests are expected: one from the first install and one sent again after
            // the reconnect; the error itself was raised only once.
            Assert.Equal(2, printed("REQUEST <BInst").Count);
        }

        [Fact]
        public void FailedReinstallLeavesNoDriverAndNoRetry()
        {
            // Nothing listens on this port, yet Install still returns true and the failure shows
            // up later as CommErrorTerminal.
            int absent = Station.FreePort();
            Assert.True(station_.Install("127.0.0.1:" + absent + "|LAN300"));
            Assert.True(station_.WaitFor("Error CommErrorTerminal"));

            // A reinstall with an empty address fails and leaves no driver, so Debit then returns
            // null.
            Assert.False(station_.Install("|LAN300"));

            Assert.Null(station_.Terminal.Debit(new TransactionData(1m)));
            var connected = new List<string>();
            // A device now listening on the formerly absent port must print nothing for 6000 ms,
            // that is, no connection attempt reaches it.
            using (var late = new Lan300Simulator(absent, "5500000000000004"))
            {
                late.Print += line => { lock (connected) connected.Add(line); };
                late.Start();
                // the failed connect armed a retry in 5 seconds; the disposed driver must not make it
                Assert.False(Station.Until(() => { lock (connected) return connected.Count > 0; }, 6000));
            }
        }

        [Fact]
        public void CallsBeforeBeginInstallReportOneTerminalError()
        {
            // Before BeginInstall, calls return null or false, and all of them together raise a
            // single TerminalError.
            Assert.Null(station_.Terminal.Debit(new TransactionData(1m)));
            Assert.Null(station_.Terminal.Credit(new TransactionData(1m), Card.NoCard));
            Assert.Null(station_.Terminal.ReadCard());
            Assert.False(station_.Terminal.IsTerminalReady());
            station_.Terminal.Cancel();
            station_.Terminal.Activate(1m);

            Assert.Single(station_.Events("Error TerminalError"));
        }
    }
}
