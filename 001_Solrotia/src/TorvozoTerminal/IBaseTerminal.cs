using System.Diagnostics;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    /// <summary>
    /// What a driver calls back on: the station's terminal, whose events reach the station.
    /// </summary>
    public interface IBaseTerminal : IErrorHandling
    {
        /// <summary>
        /// Gets the capabilities of the terminal, which the driver fills in.
        /// </summary>
        Settings Settings { get; }

        void OnTrace(TraceLevel level, string format, params object[] args);

        void OnAction(ActionEventArgs args);

        void OnErrorOccurred(ErrorOccurredEventArgs args);

        void OnErrorCleared(ErrorClearedEventArgs args);

        void OnConfirmation(ConfirmationEventArgs args);

        void OnChoice(ChoiceEventArgs args);

        void SetReady(bool ready);

        void NotifyCardInserted();

        void NotifyCardRemoved();

        void NotifyCancelPressed();
    }
}
