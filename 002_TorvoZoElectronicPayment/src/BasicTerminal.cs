using System;
using System.Diagnostics;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// The base of every terminal the payment station drives: it holds the terminal's settings and
    /// ready state and raises the events the station listens to.
    /// </summary>
    public abstract class BasicTerminal : IDisposable
    {
        /// <summary>
        /// Raised for each line the terminal writes to the station's log.
        /// </summary>
        public event EventHandler<TraceEventArgs> Trace;
        /// <summary>
        /// Raised when a message is to be shown or a receipt printed.
        /// </summary>
        public event ActionEventHandler Action;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;
        public event EventHandler<ErrorClearedEventArgs> ErrorCleared;
        public event EventHandler<IrregularityDetectedEventArgs> IrregularityDetected;
        /// <summary>
        /// Raised when the ready state changes; <see cref="IsTerminalReady"/> gives the new state.
        /// </summary>
        public event EventHandler TerminalReadyChanged;
        /// <summary>
        /// Raised when the terminal asks the user a question; the handler sets the answer.
        /// </summary>
        public event EventHandler<ConfirmationEventArgs> Confirmation;
        /// <summary>
        /// Raised when the terminal asks the user to choose; the handler sets the answer.
        /// </summary>
        public event EventHandler<ChoiceEventArgs> Choice;

        /// <summary>
        /// The capabilities of the terminal; the driver fills them in.
        /// </summary>
        protected Settings settings = new Settings();

        private bool ready;

        /// <summary>
        /// Gives the transaction terminal type name.
        /// </summary>
        public virtual string TerminalTypeName
        {
            get
            {
                return GetType().FullName;
            }
        }

        public abstract TransactionResult Debit(TransactionData transactionData);

        public abstract TransactionResult Debit(TransactionData data, Card card);

        public abstract TransactionResult Credit(TransactionData transactionData);

        public abstract TransactionResult Credit(TransactionData creditData, Card card);

        public abstract void Cancel();

        /// <summary>
        /// Sets a terminal specific parameter; the base only traces it.
        /// </summary>
        public virtual void SetParameter(Parameter parameter)
        {
            OnTrace(TraceLevel.Verbose, "SetParameter {0}", parameter.ToExtendedString());
        }

        /// <summary>
        /// Executed at the startup of the program. The base accepts any configuration, null
        /// included: the caller checks it.
        /// </summary>
        public virtual bool BeginInstall(TerminalConfiguration cfg)
        {
            return true;
        }

        /// <summary>
        /// Executed at the end of the program; the terminal is no longer ready.
        /// </summary>
        public virtual void EndInstall()
        {
            setReady(false);
        }

        /// <summary>
        /// Checks if the terminal is ready for a transaction.
        /// </summary>
        public virtual bool IsTerminalReady()
        {
            return ready;
        }

        /// <summary>
        /// Stores the ready state; TerminalReadyChanged is raised only when it changes.
        /// </summary>
        protected void setReady(bool ready)
        {
            if (this.ready != ready)
            {
                this.ready = ready;
                OnTerminalReadyChanged();
            }
        }

        /// <summary>
        /// Raises Trace with the formatted line.
        /// </summary>
        protected void OnTrace(TraceLevel level, string format, params object[] args)
        {
            EventHandler<TraceEventArgs> handler = Trace;
            if (handler != null)
            {
                handler(this, new TraceEventArgs(level, String.Format(format, args)));
            }
        }

        protected void OnAction(ActionEventArgs args)
        {
            ActionEventHandler handler = Action;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void OnErrorOccurred(ErrorOccurredEventArgs args)
        {
            EventHandler<ErrorOccurredEventArgs> handler = ErrorOccurred;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void OnErrorCleared(ErrorClearedEventArgs args)
        {
            EventHandler<ErrorClearedEventArgs> handler = ErrorCleared;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void OnIrregularityDetected(IrregularityDetectedEventArgs args)
        {
            EventHandler<IrregularityDetectedEventArgs> handler = IrregularityDetected;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void OnTerminalReadyChanged()
        {
            EventHandler handler = TerminalReadyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void OnConfirmation(ConfirmationEventArgs args)
        {
            EventHandler<ConfirmationEventArgs> handler = Confirmation;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void OnChoice(ChoiceEventArgs args)
        {
            EventHandler<ChoiceEventArgs> handler = Choice;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public void Dispose()
        {
            OnDispose(true);
        }

        /// <summary>
        /// Releases what the terminal holds; derived terminals dispose their drivers here.
        /// </summary>
        protected virtual void OnDispose(bool disposing)
        {
        }
    }
}
