/*
 * Checks the LAN300 message bodies for cards and results. Cards are written with CardRequest.toXml
 * and read back with CardResponse.fromXml; transaction and read-card responses are parsed from
 * literal XML. The clss element picks the concrete card or result type, and unknown elements
 * placed just before a field must not hide it. Amounts are written and read with a point under a
 * comma culture. A missing class, a missing purse number or a short expiry throws
 * XmlMessageHandler.Exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Solrotia.TorvozoTerminal;
using TorvoZo.ElectronicPayment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The LAN300 message bodies: cards and transaction results.
    /// </summary>
    public class MessageTests
    {
        /// <summary>
        /// CardRequest.toXml writes only the card's contents, so the helper wraps them in a Cd
        /// element itself.
        /// </summary>
        private static string write(Card card)
        {
            var text = new StringWriter();
            var writer = new XmlTextWriter(text);
            writer.WriteStartElement("Cd");
            CardRequest.toXml(writer, card);
            writer.WriteEndElement();
            return text.ToString();
        }

        private static Card read(string xml)
        {
            return CardResponse.fromXml(new XmlTextReader(new StringReader(xml)));
        }

        [Fact]
        public void CreditCardWithTracksIsReadBackAsWritten()
        {
            // All three tracks are written, but only Track2 is checked after the round trip.
            var card = new CreditCard(new MagneticTracks("B4111^X", "4111=4912", "3"))
            {
                Number = "4111",
                ExpiryDate = "12/49",
                Issuer = new CardIssuer("VISA"),
                HashId = "H1"
            };

            var back = Assert.IsType<CreditCard>(read(write(card)));

            Assert.Equal("4111", back.Number);
            Assert.Equal("12/49", back.ExpiryDate);
            Assert.Equal("VISA", back.Issuer.Abbreviation);
            Assert.Equal("H1", back.HashId);
            var tracks = Assert.IsType<MagneticTracks>(back.ElectronicData);
            Assert.Equal("4111=4912", tracks.Track2);
            // NoCard reads back as the same shared instance, not as an equal copy.
            Assert.Same(Card.NoCard, read(write(Card.NoCard)));
        }

        [Fact]
        public void PurseAndCustomerCardsAreReadBackAndAPurseNeedsItsNumber()
        {
            // The purse's value and partial-payment flag survive the round trip; for the customer
            // card only the flag is checked.
            var purse = new ElectronicPurseCard("77", "01/30", CardIssuer.Unknown) { Value = new CardValue(5m), AllowsPartialPayment = true };
            var back = Assert.IsType<ElectronicPurseCard>(read(write(purse)));
            Assert.Equal("77", back.Number);
            Assert.Equal(5m, back.Value.Current);
            Assert.True(back.AllowsPartialPayment);
            var customer = new CustomerCard(ElectronicData.None) { Number = "9", AllowsPartialPayment = true };
            Assert.True(Assert.IsType<CustomerCard>(read(write(customer))).AllowsPartialPayment);

            // A purse with no number can be written, but reading it back throws with the message
            // checked below.
            var noNumber = new ElectronicPurseCard(null, "01/30", CardIssuer.Unknown);
            var error = Assert.Throws<XmlMessageHandler.Exception>(() => read(write(noNumber)));
            Assert.Equal("EPurse Card number is missing", error.Message);
            // A card with no clss is refused, and so is a credit card whose ExpDate has only three
            // digits.
            Assert.Throws<XmlMessageHandler.Exception>(() => read("<Cd><Num>1</Num></Cd>"));
            Assert.Throws<XmlMessageHandler.Exception>(() => read("<Cd><clss>CrdtCd</clss><ExpDate>149</ExpDate></Cd>"));
        }

        [Fact]
        public void DoneResultIsReadWithCardAndReceipts()
        {
            // The 14-digit Tmstmp is read as year, month, day, hour, minute and second.
            var result = TransactionResponse.fromXml(
                "<Dbt><TrnRslt><clss>TrnDoneRslt</clss><TrnT>Dbt</TrnT><Amt>12</Amt><AthNum>A7</AthNum>" +
                "<Cd><clss>CrdtCd</clss><Num>4111</Num></Cd><TrnNum>T9</TrnNum><Tmstmp>20260102030405</Tmstmp>" +
                "<Rcpts><CRcpt><Body>paid</Body><SptPrnt>1</SptPrnt></CRcpt></Rcpts></TrnRslt></Dbt>");

            var done = Assert.IsType<TransactionDoneResult>(result);
            Assert.Equal(TransactionType.Debit, done.Type);
            Assert.Equal(12m, done.Amount);
            Assert.Equal("A7", done.AuthorizationNumber);
            Assert.Equal("4111", done.Card.Number);
            Assert.Equal("T9", done.TransactionNumber);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), done.Timestamp);
            Assert.Equal("paid", done.Receipts.CustomerReceipt.Body);
            Assert.True(done.Receipts.CustomerReceipt.SeparatePrintout);
            // Only a customer receipt is sent, so the extended text mentions no DealerReceipt.
            Assert.DoesNotContain("DealerReceipt", done.ToExtendedString());
        }

        [Fact]
        public void UnknownElementRightBeforeAFieldDoesNotHideIt()
        {
            // An unknown X element sits just before a field at every level: the result, the card,
            // its electronic data, the issuer, the receipts and the receipt; the read-card result
            // below gets the same treatment.
            var done = Assert.IsType<TransactionDoneResult>(TransactionResponse.fromXml(
                "<Dbt><TrnRslt><clss>TrnDoneRslt</clss><X/><Amt>12</Amt><Cd><clss>CrdtCd</clss><X>1</X><Num>4111</Num>" +
                "<EData><clss>MagTrks</clss><X/><Trk2>4111=4912</Trk2></EData><Issr><X/><Abbr>VISA</Abbr></Issr></Cd>" +
                "<Rcpts><X/><CRcpt><X/><Body>paid</Body></CRcpt></Rcpts></TrnRslt></Dbt>"));

            Assert.Equal(12m, done.Amount);
            Assert.Equal("4111", done.Card.Number);
            Assert.Equal("4111=4912", ((MagneticTracks)done.Card.ElectronicData).Track2);
            Assert.Equal("VISA", done.Card.Issuer.Abbreviation);
            Assert.Equal("paid", done.Receipts.CustomerReceipt.Body);
            Assert.Equal("A1", ReadCardResponse.fromXml("<RdCd><RdCdRslt><X/><AthNum>A1</AthNum></RdCdRslt></RdCd>").AuthorizationNumber);
        }

        [Fact]
        public void AmountsKeepAPointUnderACommaCulture()
        {
            // The culture is saved and restored in finally, so de-DE, which uses a decimal comma,
            // does not leak into other code on this thread.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The request writes 12.50m as "12.50" even though the culture would write
                // "12,50".
                Assert.Contains("<Amt>12.50</Amt>", TransactionRequest.toXml(TransactionType.Debit, new TransactionData(12.50m), null));
                var done = Assert.IsType<TransactionDoneResult>(TransactionResponse.fromXml(
                    "<Dbt><TrnRslt><clss>TrnDoneRslt</clss><Amt>12.50</Amt><FCrrcyAmt>3.25</FCrrcyAmt></TrnRslt></Dbt>"));
                Assert.Equal(12.50m, done.Amount);
                Assert.Equal(3.25m, done.ForeignCurrencyAmount);
                var purse = new ElectronicPurseCard("77", "01/30", CardIssuer.Unknown) { Value = new CardValue(5.5m) };
                // A purse value of 5.5m also round-trips unchanged under de-DE.
                Assert.Equal(5.5m, ((ElectronicPurseCard)read(write(purse))).Value.Current);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FailedResultIsReadAndAClasslessResultRefused()
        {
            // Crdt maps to TransactionType.Credit, and the rejection code and customer text are
            // copied over.
            var result = TransactionResponse.fromXml(
                "<Crdt><TrnRslt><clss>TrnFailRslt</clss><TrnT>Crdt</TrnT><RjctCode>51</RjctCode><CDspTxt>Declined</CDspTxt></TrnRslt></Crdt>");

            var failed = Assert.IsType<TransactionFailedResult>(result);
            Assert.Equal(TransactionType.Credit, failed.Type);
            Assert.Equal(51, failed.RejectionCode);
            Assert.Equal("Declined", failed.CustomerDisplayText);
            // A TrnRslt without clss is refused, and so is an empty Dbt element.
            Assert.Throws<XmlMessageHandler.Exception>(() => TransactionResponse.fromXml("<Dbt><TrnRslt><Amt>1</Amt></TrnRslt></Dbt>"));
            Assert.Throws<XmlMessageHandler.Exception>(() => TransactionResponse.fromXml("<Dbt/>"));
        }
    }
}
