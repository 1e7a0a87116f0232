// The payment station's part, and no more: it loads the driver, prints what the driver raises
// and runs one payment through it.
// dotnet run --project example -- CHANNEL AMOUNT [Key=Value ...]
using System;
using System.Globalization;
using Solrotia.TorvozoTerminal;
using TorvoZo.ElectronicPayment;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            decimal amount;
            // Fewer than two arguments or an amount that does not parse gives exit code 2; the
            // invariant culture means "12.50" parses the same on any locale, and
            // NumberStyles.Number also accepts thousands separators and a sign.
            if (args.Length < 2 || !Decimal.TryParse(args[1], NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
            {
                Console.Error.WriteLine("usage: Example CHANNEL AMOUNT [Key=Value ...]");
                return 2;
            }

            Terminal terminal = new Terminal();
            terminal.Trace += (s, e) => Console.WriteLine("Trace {0}: {1}", e.Level, e.Message);
            terminal.Action += (s, e) => Console.WriteLine("Action {0}: {1}", e.ActionType, e.Message);
            terminal.ErrorOccurred += (s, e) => Console.WriteLine("ErrorOccurred {0} ({1}): {2}", (TorvozoErrorType)e.TorvozoErrorNumber, e.TerminalErrorNumber, e.Message);
            terminal.ErrorCleared += (s, e) => Console.WriteLine("ErrorCleared {0} ({1})", (TorvozoErrorType)e.TorvozoErrorNumber, e.TerminalErrorNumber);
            terminal.TerminalReadyChanged += (s, e) => Console.WriteLine("TerminalReadyChanged");
            terminal.CardInserted += (s, e) => Console.WriteLine("CardInserted");
            terminal.CardRemoved += (s, e) => Console.WriteLine("CardRemoved");
            terminal.CancelPressed += (s, e) => Console.WriteLine("CancelPressed");
            // The handler sets the answer before printing it, so the line shows the answer the
            // driver receives; every question is confirmed.
            terminal.Confirmation += (s, e) =>
            {
                e.Result = ConfirmationResult.Confirmed;
                Console.WriteLine("Confirmation {0} '{1}': {2}", e.Type, e.Message, e.Result);
            };
            terminal.Choice += (s, e) =>
            {
                // The last entry is chosen, so Cheque, Savings, Credit gives Credit; an empty list
                // gives a null selection, still marked Confirmed.
                e.Result = new ChoiceResult(ConfirmationResult.Confirmed, e.Entries.Length > 0 ? e.Entries[e.Entries.Length - 1] : null);
                Console.WriteLine("Choice '{0}' of {1}: {2}", e.Message, String.Join(", ", e.Entries), e.Result.SelectedEntry);
            };

            for (int i = 2; i < args.Length; i++)
            {
                // Only the first '=' splits, so A=b=c sets key A to "b=c"; an argument starting
                // with '=' or without one is skipped.
                int equals = args[i].IndexOf('=');
                if (equals > 0)
                    terminal.SetParameter(new Parameter(args[i].Substring(0, equals), args[i].Substring(equals + 1)));
            }

            // Only the channel and a receipt configuration are set; the other string properties
            // read back as empty.
            TerminalConfiguration cfg = new TerminalConfiguration
            {
                CommunicationChannel = args[0],
                ReceiptConfiguration = new ReceiptConfiguration(25)
            };
            bool installed = terminal.BeginInstall(cfg);
            Console.WriteLine("BeginInstall: {0}", installed);
            // A failed install ends the run with exit code 1 before any transaction.
            if (!installed)
                return 1;

            Console.WriteLine("IsTerminalReady: {0}", terminal.IsTerminalReady());

            ReadCardResult read = terminal.ReadCard();
            Console.WriteLine("ReadCard: {0}", read.ToExtendedString());

            TransactionResult debit = terminal.Debit(new TransactionData(amount) { ReferenceId = "EX1" }, read.Card);
            Console.WriteLine("Debit: {0}", debit.ToExtendedString());

            // The card comes from the debit result when the debit succeeded, otherwise from the
            // earlier read; the flag passed along is whether the debit gave a
            // TransactionDoneResult.
            Card paidBy = debit is TransactionDoneResult ? ((TransactionDoneResult)debit).Card : read.Card;
            PaymentCollection payments = new PaymentCollection(new Payment[] { new CardPayment(paidBy, amount) });
            FinalizeResult finalized = terminal.FinalizeTransaction(new FinalizeTransactionData(payments, debit is TransactionDoneResult));
            Console.WriteLine("FinalizeTransaction: {0}", finalized.ToExtendedString());

            // The credit runs whatever the debit and finalization returned, and without a card.
            TransactionResult credit = terminal.Credit(new TransactionData(amount) { ReferenceId = "EX2" });
            Console.WriteLine("Credit: {0}", credit.ToExtendedString());

            terminal.EndInstall();
            Console.WriteLine("EndInstall: done");
            // Exit code 0 means only that every step returned, not that the debit or credit was
            // approved.
            return 0;
        }
    }
}
