using System;
using System.Diagnostics;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    /// <summary>
    /// A driver for one kind of terminal; <see cref="Terminal"/> hands every call to one.
    /// </summary>
    public interface ISolrotiaTerminal : IDisposable
    {
        /// <summary>
        /// Gets the name of the kind of terminal.
        /// </summary>
        string NameOfTerminalType { get; }

        TransactionResult Debit(TransactionData transactionData);

        TransactionResult Debit(TransactionData data, Card card);

        TransactionResult Credit(TransactionData transactionData);

        TransactionResult Credit(TransactionData creditData, Card card);

        void Cancel();

        void SetParameter(Parameter parameter);

        /// <summary>
        /// Connects to the terminal; failures are reported through the base terminal's errors.
        /// </summary>
        void BeginInstall(TerminalConfiguration cfg);

        void EndInstall();

        /// <summary>
        /// Asks the terminal whether it is ready; null means it gives no answer.
        /// </summary>
        bool? IsTerminalReady();

        void Activate(decimal amount);

        void Deactivate();

        void ReleaseCard();

        ReadCardResult ReadCard();

        bool ReleaseCardAfterPayment { get; }

        bool ReleaseCardAfterFinalize { get; }

        FinalizeResult FinalizeTransaction(FinalizeTransactionData finalizeTransactionData);

        /// <summary>
        /// Writes a line to the terminal's own log; never throws.
        /// </summary>
        void Log(TraceLevel level, string message);
    }
}
