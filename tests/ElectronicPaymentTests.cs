/*
 * Checks the payment interface's data objects through what they show from outside: the
 * ToExtendedString log dumps of a finished transaction and of a payment collection, the length and
 * null checks on constructors and setters, Cashier equality, and when BasicTerminal raises
 * TerminalReadyChanged. Each test builds its own objects and compares exact text, so any change to
 * dump layout, CRLF line ends or number formatting fails here. The last test drives BasicTerminal
 * through a private subclass whose one added public member reaches the protected setReady.
 */
using System;
using TorvoZo.ElectronicPayment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data objects of the payment interface and their log dumps.
    /// </summary>
    public class ElectronicPaymentTests
    {
        [Fact]
        public void TransactionDoneResultDumpHoldsCardAndReceiptsAndHidesTracks()
        {
            // The tracks hold the digits 4912 while the expiry reads 12/49, so the DoesNotContain
            // check below proves that no track text reaches the dump; the masked tracks keep their
            // lengths, five stars for "B4111" and nine for "4111=4912".
            var card = new CreditCard(new MagneticTracks("B4111", "4111=4912", ""))
            {
                Number = "4111",
                ExpiryDate = "12/49",
                Issuer = new CardIssuer("VISA")
            };
            var result = new TransactionDoneResult(TransactionType.Debit, new DateTime(2026, 1, 2, 3, 4, 5))
            {
                Card = card,
                Amount = 12.50m,
                AuthorizationNumber = "A1",
                Receipts = new Receipts(new Receipt("customer copy", false))
            };

            string dump = result.ToExtendedString();

            // The dump opens with the full type name and then gives one Name="value" line per
            // property, each ended by CRLF; the timestamp is expected in ISO form without
            // fractions of a second.
            Assert.StartsWith("TorvoZo.ElectronicPayment.TransactionDoneResult:\r\nType=\"Debit\"\r\nTimestamp=\"2026-01-02T03:04:05\"\r\n", dump);
            Assert.Contains("Number=\"4111\"\r\nExpiryDate=\"12/49\"\r\n", dump);
            Assert.Contains("Abbreviation=\"VISA\"", dump);
            Assert.Contains("Track1=\"*****\"\r\nTrack2=\"*********\"\r\nTrack3=\"\"", dump);
            Assert.DoesNotContain("4912", dump);
            // Only a customer receipt was given, so no DealerReceipt section is expected; the
            // nested receipt follows its property name unquoted, with its own type header.
            Assert.Contains("CustomerReceipt:\r\nTorvoZo.ElectronicPayment.Receipt:\r\nSeparatePrintout=\"False\"\r\nBody=\"customer copy\"", dump);
            Assert.DoesNotContain("DealerReceipt", dump);
            Assert.Contains("AuthorizationNumber=\"A1\"\r\n", dump);
            // Amount keeps the two decimals of 12.50m, and the foreign-currency fields close the
            // dump with a zero written as 0, unlike the payments in the next test, whose zero
            // reads 0.0.
            Assert.EndsWith("Amount=\"12.50\"\r\nForeignCurrencyAmount=\"0\"\r\nForeignCurrencyAbbreviation=\"\"\r\n", dump);
        }

        [Fact]
        public void PaymentCollectionDumpHoldsEachKindOfPayment()
        {
            var payments = new PaymentCollection();
            payments.Add(new CashPayment(5m));
            payments.Add(new CardPayment(Card.NoCard, 7.25m) { AuthorizationNumber = "X9" });

            string dump = payments.ToExtendedString();

            // Here nested objects appear inside quotes, and the closing quote comes after their
            // own trailing CRLF; Card.NoCard dumps an empty number, expiry and issuer and an empty
            // ElectronicData, and 5m prints as 5 while 7.25m prints as 7.25, so no fixed number of
            // decimals applies.
            Assert.Equal(
                "TorvoZo.ElectronicPayment.PaymentCollection:\r\n" +
                "TorvoZo.ElectronicPayment.CashPayment:\r\nAmount=\"5\"\r\nForeignCurrencyAmount=\"0.0\"\r\nForeignCurrencyAbbreviation=\"\"\r\n" +
                "TorvoZo.ElectronicPayment.CardPayment:\r\nAmount=\"7.25\"\r\nForeignCurrencyAmount=\"0.0\"\r\nForeignCurrencyAbbreviation=\"\"\r\n" +
                "Card=\"TorvoZo.ElectronicPayment.Card:\r\nNumber=\"\"\r\nExpiryDate=\"\"\r\nIssuer=\"TorvoZo.ElectronicPayment.CardIssuer:\r\nAbbreviation=\"\"\r\n\"\r\n" +
                "ElectronicData=\"TorvoZo.ElectronicPayment.ElectronicData:\r\n\"\r\n\"\r\n" +
                "AuthorizationNumber=\"X9\"\r\nTransactionNumber=\"\"\r\nServiceCode=\"\"\r\n",
                dump);
        }

        [Fact]
        public void CardIssuerAbbreviationIsFiveCharactersAtMost()
        {
            Assert.Equal("MASTR", new CardIssuer("MASTR").Abbreviation);
            // MASTER has six characters, one over the limit, and is refused rather than cut short.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CardIssuer("MASTER"));
            Assert.Throws<ArgumentNullException>(() => new CardIssuer(null));
        }

        [Fact]
        public void CashierEqualityTreatsNullNameAndIdAsEmpty()
        {
            // A null name and id count as empty, but the third argument gets no such treatment:
            // null and an empty string differ there, as the third assertion shows.
            Assert.True(new Cashier(null, null, "S1") == new Cashier("", "", "S1"));
            Assert.True(new Cashier("Ann", "1", null).Equals(new Cashier("Ann", "1", null)));
            Assert.False(new Cashier("Ann", "1", null) == new Cashier("Ann", "1", ""));
            Assert.False(new Cashier("Ann", "1", "S1") == null);
            // Two null operands compare equal, and Equals with an object of another type gives
            // false instead of throwing.
            Assert.True((Cashier)null == (Cashier)null);
            Assert.False(new Cashier("Ann", "1", "S1").Equals("Ann"));
        }

        [Fact]
        public void NullIsRefusedWhereTheDumpNeedsAValue()
        {
            var receipts = new Receipts();
            Assert.Throws<ArgumentNullException>(() => receipts.CustomerReceipt = null);
            Assert.Throws<ArgumentNullException>(() => receipts.DealerReceipt = null);
            var payment = new CardPayment(Card.NoCard, 1m);
            Assert.Throws<ArgumentNullException>(() => payment.Card = null);
            Assert.Throws<ArgumentNullException>(() => new Parameter(null, "v"));
            // Parameter refuses a null key but turns a null value into an empty string.
            Assert.Equal("", new Parameter("k", null).Value);
        }

        [Fact]
        public void TerminalReadyChangedIsRaisedOncePerChange()
        {
            var terminal = new ReadyTerminal();
            int raised = 0;
            terminal.TerminalReadyChanged += (s, e) => raised++;

            // The second call with the same value must raise nothing, since the event is expected
            // only on a change.
            terminal.MakeReady(true);
            terminal.MakeReady(true);
            Assert.Equal(1, raised);
            Assert.True(terminal.IsTerminalReady());

            // EndInstall is expected to leave the terminal not ready, raising once for the change
            // from ready and not again on the repeated call.
            terminal.EndInstall();
            terminal.EndInstall();
            Assert.Equal(2, raised);
            Assert.False(terminal.IsTerminalReady());
        }

        /// <summary>
        /// The abstract operations get empty bodies so that the ready state can be tested on its
        /// own.
        /// </summary>
        private class ReadyTerminal : BasicTerminal
        {
            public void MakeReady(bool ready) { setReady(ready); }
            public override TransactionResult Debit(TransactionData transactionData) { return null; }
            public override TransactionResult Debit(TransactionData data, Card card) { return null; }
            public override TransactionResult Credit(TransactionData transactionData) { return null; }
            public override TransactionResult Credit(TransactionData creditData, Card card) { return null; }
            public override void Cancel() { }
        }
    }
}
