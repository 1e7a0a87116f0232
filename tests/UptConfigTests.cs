/*
 * Checks the UPT driver's helpers. UPTConfig parameters are parsed with ranges and fallbacks, can
 * be loaded from an XML file found by device id or by name, and have escaped line breaks in
 * prompts turned into real ones. ReceiptProcessing trims, masks and copies receipts laid out in
 * fixed 25-column lines. SolrotiaMagneticTracks overrides the expiry in track 2 unless that part
 * is masked.
 */
using System;
using System.IO;
using System.Linq;
using Solrotia.TorvozoTerminal;
using TorvoZo.ElectronicPayment;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The UPT driver's configuration, receipts and tracks.
    /// </summary>
    public class UptConfigTests
    {
        /// <summary>
        /// Each call builds a fresh UPTConfig with a no-op trace handler and applies the pairs in
        /// order through SetParameter.
        /// </summary>
        private static UPTConfig config(params string[] keysAndValues)
        {
            var config = new UPTConfig();
            config.DoTrace += (level, format, args) => { };
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                config.SetParameter(new Parameter(keysAndValues[i], keysAndValues[i + 1]));
            }
            return config;
        }

        [Fact]
        public void FlagsAreReadFromIntegersOnly()
        {
            // Any non-zero integer counts as true, and 0 as false; "false" is not an integer and
            // leaves DoRepeatTimedOutCardRead true, while an empty string leaves
            // SkipCardReadIfTicket false.
            Assert.True(config("MaskCardBIN", "2").MaskCardBIN);
            Assert.False(config("DoRepeatTimedOutCardRead", "0").DoRepeatTimedOutCardRead);
            Assert.True(config("DoRepeatTimedOutCardRead", "false").DoRepeatTimedOutCardRead);
            Assert.False(config("SkipCardReadIfTicket", "").SkipCardReadIfTicket);
        }

        [Fact]
        public void TokenLengthOutOfRangeFallsBackTo18AndTurnsTokensOn()
        {
            Assert.False(config().GenerateCardToken);
            // 14 and "x" fall back to 18 and 68 is kept; 69 still turns GenerateCardToken on.
            Assert.Equal(18, config("CardTokenLength", "14").CardTokenLength);
            Assert.Equal(18, config("CardTokenLength", "x").CardTokenLength);
            Assert.Equal(68, config("CardTokenLength", "68").CardTokenLength);
            Assert.True(config("CardTokenLength", "69").GenerateCardToken);
            Assert.True(config("EntryExitServerEndpoint", "127.0.0.1").GenerateCardToken);
            // An endpoint given without a port gets EES_PORT_DEFAULT, and setting it also turns
            // tokens on.
            Assert.Equal(UPTConfig.EES_PORT_DEFAULT, config("EntryExitServerEndpoint", "127.0.0.1").EESEndpoint.Port);
        }

        [Fact]
        public void CommsPeriodOutsideItsRangeIsIgnored()
        {
            // 0 and 2147484 are ignored and leave 15; 2147483 is the largest whole number of
            // seconds whose millisecond count, 2147483000, still fits in an int.
            Assert.Equal(15, config("CheckCommsPeriodSec", "0").CheckCommsPeriodSec);
            Assert.Equal(15, config("CheckCommsPeriodSec", "2147484").CheckCommsPeriodSec);
            Assert.Equal(2147483, config("CheckCommsPeriodSec", "2147483").CheckCommsPeriodSec);
        }

        [Fact]
        public void PromptsTurnEscapedLineBreaksIntoRealOnes()
        {
            // The C# literals hold a backslash followed by r or n, and the config turns each pair
            // into a real CR or LF.
            var c = config("RemoveCardPrompt", "Remove card,\\rthank you\\n", "AmountToPayPrompt", "Pay\\r\\n{0}");
            Assert.Equal("Remove card,\rthank you\n", c.RemoveCardPrompt);
            Assert.Equal("Pay\r\n{0}", c.AmountToPayPrompt);
        }

        [Fact]
        public void ParametersAreLoadedFromTheDevicesFileOrTheNamesFile()
        {
            // The file goes next to the assembly; the device id "Load/Test" finds
            // LoadTest_cfg.xml, so the slash is dropped from the id.
            string dir = Path.GetDirectoryName(typeof(UPTConfig).Assembly.Location);
            string file = Path.Combine(dir, "LoadTest_cfg.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><!-- test device --><Cfg><XmlRespTimeoutSec>7</XmlRespTimeoutSec><Locale>us</Locale>" +
                "<UPTEndpoint>127.0.0.1:6300</UPTEndpoint></Cfg>");
            try
            {
                var byId = config();
                byId.LoadParameters("Load/Test", "unused");
                Assert.Equal(7, byId.XmlRespTimeoutSec);
                // Locale "us" is stored upper-cased as "US".
                Assert.Equal("US", byId.Locale);
                Assert.Equal(6300, byId.UPTEndpoint.Port);

                var byName = config();
                // When no file matches the device id, the name "LoadTest" is used to find the same
                // file.
                byName.LoadParameters("NoSuchDevice", "LoadTest");
                Assert.Equal(7, byName.XmlRespTimeoutSec);

                var byDefault = config("CheckCommsPeriodSec", "99");
                // With a null id and an empty name, loading puts the period back to 15 over the 99
                // set before; when neither the id nor the name finds a file, it throws
                // FileNotFoundException.
                byDefault.LoadParameters(null, "");
                Assert.Equal(15, byDefault.CheckCommsPeriodSec);
                Assert.Throws<FileNotFoundException>(() => config().LoadParameters("NoSuchDevice", "NoSuchName"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string lines(params string[] lines)
        {
            // Each line is padded to the 25-column receipt width and joined without separators,
            // which is how the receipt text arrives.
            return string.Concat(lines.Select(l => l.PadRight(25)));
        }

        private static string body(ReceiptProcessing processing, string text, bool authorized)
        {
            // Passes width 25 and returns only the customer body.
            return processing.createReceipts(text, 25, authorized).CustomerReceipt.Body;
        }

        [Fact]
        public void FullTrimKeepsTheEntriesOfInterest()
        {
            // TrimSolrotiaReceipt keeps only CARD, PURCHASE and APPROVED, each padded to 25 and
            // ended by CRLF. APPROVED is re-centred with 8 leading spaces, since (25 - 8) / 2
            // rounds down to 8.
            var processing = new ReceiptProcessing { Config = config("TrimSolrotiaReceipt", "1") };
            string receipt = lines("SHOP", "CARD      4111", "PURCHASE AUD    12.50", "TOTAL AUD  12.50", "APPROVED", "THANK YOU");

            string trimmed = body(processing, receipt, true);

            Assert.Equal("CARD      4111".PadRight(25) + "\r\n" + "PURCHASE AUD    12.50".PadRight(25) + "\r\n" +
                "APPROVED".PadLeft(16).PadRight(25) + "\r\n", trimmed.Replace(Environment.NewLine, "\r\n"));
            // TOTAL is dropped above but kept when a SURCHARGE line comes first.
            Assert.Contains("TOTAL", body(processing, lines("SURCHARGE 0.50", "TOTAL AUD  13.00"), true));
        }

        [Fact]
        public void DeclinedReceiptLosesItsBlankHeader()
        {
            var processing = new ReceiptProcessing { Config = config() };
            string receipt = lines("", "", "", "DECLINED", "CARD 4111");

            // A declined receipt loses its three blank leading lines; an authorised one comes back
            // unchanged.
            Assert.Equal(lines("DECLINED", "CARD 4111"), body(processing, receipt, false));
            Assert.Equal(receipt, body(processing, receipt, true));
        }

        [Fact]
        public void CardBinIsMaskedAndTheDealerGetsACopy()
        {
            var processing = new ReceiptProcessing { Config = config("MaskCardBIN", "1", "DealerReceipt", "1") };

            Receipts receipts = processing.createReceipts(lines("CARD  411111******1111"), 25, true);

            // MaskCardBIN turns the six visible leading digits into asterisks, giving twelve in a
            // row.
            Assert.Equal(lines("CARD  ************1111"), receipts.CustomerReceipt.Body);
            Assert.False(receipts.CustomerReceipt.SeparatePrintout);
            // The dealer copy has the same body but prints separately; without DealerReceipt, the
            // shared EmptyReceipt is used instead.
            Assert.Equal(receipts.CustomerReceipt.Body, receipts.DealerReceipt.Body);
            Assert.True(receipts.DealerReceipt.SeparatePrintout);
            Assert.Same(Receipt.EmptyReceipt, new ReceiptProcessing { Config = config() }.createReceipts("x", 25, true).DealerReceipt);
        }

        [Fact]
        public void TrackTwoExpiryIsOverriddenUnlessMasked()
        {
            Assert.Equal("1249", SolrotiaMagneticTracks.ExpDateOverrideAsMMYY);
            // The four digits after '=' (or 'D', below) are replaced with "1249": 2512 becomes
            // 4912, whether the fourth argument is "EK" or empty.
            Assert.Equal(";4111=4912101?", new SolrotiaMagneticTracks("", ";4111=2512101?", "", "EK").Track2);
            Assert.Equal("4111D4912", new SolrotiaMagneticTracks("", "4111D2601", "", "").Track2);
            // Masked digits after the number are left as they are.
            Assert.Equal("4111****", new SolrotiaMagneticTracks("", "4111****", "", "").Track2);
        }
    }
}
