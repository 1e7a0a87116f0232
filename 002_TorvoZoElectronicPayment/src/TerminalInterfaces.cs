namespace TorvoZo.ElectronicPayment
{
    using System;

    /// <summary>
    /// A terminal that the station switches on for a payment and off after it.
    /// </summary>
    public interface ICardHandling
    {
        /// <summary>
        /// Readies the terminal for a payment of the given amount.
        /// </summary>
        void Activate(decimal amount);

        /// <summary>
        /// Ends the readiness begun by <see cref="Activate"/>.
        /// </summary>
        void Deactivate();
    }

    /// <summary>
    /// A terminal with a card slot behind a gate, which tells the station what the card does.
    /// </summary>
    public interface ICardHandling2
    {
        /// <summary>
        /// Opens the gate to give the card back.
        /// </summary>
        void ReleaseCard();

        event EventHandler CardInserted;

        event EventHandler CardRemoved;

        event EventHandler CancelPressed;
    }

    /// <summary>
    /// A terminal that reads a card without charging it.
    /// </summary>
    public interface IReadCard
    {
        ReadCardResult ReadCard();
    }

    /// <summary>
    /// A terminal that confirms a payment after the station has finished it.
    /// </summary>
    public interface IFinalize
    {
        /// <summary>
        /// Gets whether the gate opens after the payment.
        /// </summary>
        bool ReleaseCardAfterPayment { get; }

        /// <summary>
        /// Gets whether the gate opens after the finalization.
        /// </summary>
        bool ReleaseCardAfterFinalize { get; }

        FinalizeResult FinalizeTransaction(FinalizeTransactionData finalizeTransactionData);
    }

    /// <summary>
    /// A terminal that keeps the errors it reported until they are cleared.
    /// </summary>
    public interface IErrorHandling
    {
        void ReportError(string message, TorvozoErrorType errorCode);

        void ClearError(TorvozoErrorType errorCode);

        void ClearAllErrors();
    }
}
