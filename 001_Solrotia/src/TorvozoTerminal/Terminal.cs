using TorvoZo.ElectronicPayment;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Solrotia.TorvozoTerminal
{
    /// <summary>
    /// Class managing all terminal operations by directing them to an ISolrotiaTerminal class, through a TerminalFactory.
    /// </summary>
    public class Terminal : BasicTerminal, ICardHandling2, ICardHandling, IReadCard, IFinalize, IBaseTerminal, IErrorHandling
    {
        /// <summary>
        /// Event is fired when card is inserted.
        /// </summary>
        public event EventHandler CardInserted;
        /// <summary>
        /// Notifies that the card has been inserted.
        /// </summary>
        public void NotifyCardInserted()
        {
            if (CardInserted != null)
            {
                CardInserted(this, new EventArgs());
            }
        }
        /// <summary>
        /// Event is fired when card is removed.
        /// </summary>
        public event EventHandler CardRemoved;
        /// <summary>
        /// Notifies that the card has been removed.
        /// </summary>
        public void NotifyCardRemoved()
        {
            if (CardRemoved != null)
            {
                CardRemoved(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event is fired when cancel is pressed.
        /// </summary>
        public event EventHandler CancelPressed;
        /// <summary>
        /// Notifies that the cancel button is pressed.
        /// </summary>
        public void NotifyCancelPressed()
        {
            if (CancelPressed != null)
            {
                CancelPressed(this, new EventArgs());
            }
        }

        public Terminal()
        {
            _solrotiaTerminal = null;
            _terminalParameters = new HashSet<Parameter>();
            _currentErrors = new HashSet<TorvozoErrorType>();
        }

        /// <summary>
        /// Gives the transaction terminal type name.
        /// </summary>
        public override string TerminalTypeName
        {
            get
            {
                if (_solrotiaTerminal != null)
                {
                    return _solrotiaTerminal.NameOfTerminalType;
                }
                else
                {
                    return base.TerminalTypeName;
                }
            }
        }

        /// <summary>
        /// Initiates a debit transaction (TransactionData).
        /// </summary>
        /// <param name="transactionData">contains the transaction data.</param>
        /// <returns>TransactionResult contains the result or at least the original transactionData.</returns>
        public override TransactionResult Debit(TransactionData transactionData)
        {
            if (_solrotiaTerminal != null)
            {
                return _solrotiaTerminal.Debit(transactionData);
            }
            else
            {
                // Without a driver from BeginInstall, transaction calls log, raise TerminalError
                // once, and return null, so callers must handle a null result.
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.Debit failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return null;
            }
        }

        /// <summary>
        /// Initiates a debit transaction (TransactionData, Card).
        /// </summary>
        /// <param name="data">is of type TransactionData and contains the transaction details.</param>
        /// <param name="card">is of type Card and contains either the Card number or Card track content.</param>
        /// <returns>TransactionResult and at least the original transaction data.</returns>
        /// <remarks>From EPI1.3</remarks>
        public override TransactionResult Debit(TransactionData data, Card card)
        {
            if (_solrotiaTerminal != null)
            {
                return _solrotiaTerminal.Debit(data, card);
            }
            else
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.Debit failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return null;
            }
        }

        /// <summary>
        /// Initiates a credit transaction.
        /// </summary>
        /// <param name="transactionData">contains the transaction data.</param>
        /// <returns>TransactionResult contains the result or at least the original transactionData.</returns>
        public override TransactionResult Credit(TransactionData transactionData)
        {
            if (_solrotiaTerminal != null)
            {
                return _solrotiaTerminal.Credit(transactionData);
            }
            else
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.Credit failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return null;
            }
        }

        /// <summary>
        /// Initiates a credit transaction (TransactionData, Card).
        /// </summary>
        /// <param name="creditData">Contains the transaction data.</param>
        /// <param name="card">Contains either the Card number or Card track content.</param>
        /// <remarks>From EPI1.3</remarks>
        public override TransactionResult Credit(TransactionData creditData, Card card)
        {
            if (_solrotiaTerminal != null)
            {
                return _solrotiaTerminal.Credit(creditData, card);
            }
            else
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.Credit failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return null;
            }
        }

        /// <summary>
        /// Cancels an ongoing debit or credit transaction.
        /// Has no effect if executed after a debit/credit transaction.
        /// </summary>
        public override void Cancel()
        {
            // With no driver, Cancel, Activate, Deactivate and ReleaseCard do nothing and raise no
            // error.
            if (_solrotiaTerminal != null)
            {
                _solrotiaTerminal.Cancel();
            }
        }

        /// <summary>
        /// Sets a specific terminal specific parameter.
        /// Has to be used after calling beginInstall, it has no effect before this call.
        /// </summary>
        /// <param name="parameter">is parameter to set.</param>
        /// <seealso cref="BeginInstall"/>
        public override void SetParameter(Parameter parameter)
        {
            // Parameters are only collected here; they take effect when BeginInstall passes them
            // on. A null parameter is ignored, and the HashSet drops duplicates that compare
            // equal.
            if (parameter != null)
            {
                // base.setIsParameter() differs for boolean type parameters.
                _terminalParameters.Add(parameter);
            }
        }

        /// <summary>
        /// Sets all the terminal specific parameters.
        /// </summary>
        private void SetAllParameters()
        {
            if (_terminalParameters.Count > 0)
            {
                foreach (Parameter param in _terminalParameters)
                {
                    // Each parameter goes to the base class first and then to the driver, if there
                    // is one.
                    base.SetParameter(param);
                    if (_solrotiaTerminal != null)
                    {
                        _solrotiaTerminal.SetParameter(param);
                    }
                }
            }
        }

        /// <summary>
        /// Executed at the startup of the program
        /// </summary>
        /// <returns>true if executed fine, false is error.</returns>
        public override bool BeginInstall(TerminalConfiguration cfg)
        {
            // Leave no stones unturned when tracing
            var epiVersion = Assembly.GetEntryAssembly().GetName().Version;
            var solrotiaEpiVersion = Assembly.GetExecutingAssembly().GetName().Version;
            OnTrace(TraceLevel.Info, "Solrotia.TorvozoTerminal Assembly Version {0}, EPI Version {1}", solrotiaEpiVersion, epiVersion);
            // Disposes any driver left from an earlier BeginInstall before a new one is created,
            // so a repeated install does not leave the old driver connected alongside the new one.
            OnDispose(true);
            // Clears all errors so each one can be reported again for this install; without this
            // the once-only rule in ReportError would hide errors that persist after a restart.
            ClearAllErrors();

            // call super class method
            if (!base.BeginInstall(cfg))
            {
                return false;
            }

            if (cfg == null)
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.BeginInstall : null config");
                ReportError("No configuration given", TorvozoErrorType.ConfigError);
                return false;
            }

            OnTrace(TraceLevel.Info, "Solrotia.TorvozoTerminal Device type set to {0}", cfg.DeviceType);

            return GetSolrotiaTerminalAndFinishBeginInstall(cfg);
        }

        private bool GetSolrotiaTerminalAndFinishBeginInstall(TerminalConfiguration cfg)
        {
            // Parse out endpoint
            string serverEp = "";
            int cpos = String.IsNullOrEmpty(cfg.CommunicationChannel) ? -1 : cfg.CommunicationChannel.IndexOf("|");
            // A '|' at index 0 gives no usable endpoint, so serverEp stays empty and the config
            // error below is reported.
            if (cpos > 0)
            {
                serverEp = cfg.CommunicationChannel.Substring(0, cpos).Trim();
            }
            else if (!String.IsNullOrEmpty(cfg.CommunicationChannel))
            {
                // With no '|' the whole channel string is the endpoint, untrimmed.
                serverEp = cfg.CommunicationChannel;
            }

            // Check we have an endpoint to connect to
            if (String.IsNullOrEmpty(serverEp))
            {
                // quit and give an error
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.BeginInstall - endpoint isn't configured!");
                ReportError("Address of controller isn't configured", TorvozoErrorType.ConfigError);
                return false;
            }

            // Load appropriate terminal - based on port
            try
            {
                // A default port of -1 is passed, so an endpoint without a port yields a port the
                // factory must deal with; an exception thrown here is turned into a ConfigError by
                // the catch below.
                var terminalEp = ConfigBase.parseEndPoint(serverEp, -1);
                // The factory is built with 63, the same number as UPT_PORT_DEFAULT, and the
                // driver is then chosen from the port of the parsed endpoint.
                TerminalFactory factory = new TerminalFactory(63);
                _solrotiaTerminal = factory.CreateSolrotiaTerminal(terminalEp.Port, this);
                OnTrace(TraceLevel.Info, "Solrotia.TorvozoTerminal.BeginInstall - {0} is initialised!", TerminalTypeName);
                // Parameters are pushed only after the driver exists, because SetParameter only
                // stores them; stored parameters reach both the base class and the driver here,
                // and a parameter set after this point stays unsent until the next BeginInstall.
                SetAllParameters();
                // The driver's BeginInstall runs after its parameters are set, so it starts with
                // the configured values already in place.
                _solrotiaTerminal.BeginInstall(cfg);
            }
            catch (Exception err)
            {
                // Stored parameters are discarded on failure, so a later BeginInstall starts from
                // only the parameters set after this point.
                _terminalParameters?.Clear();
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.BeginInstall - failed to parse endpoint and load the proper terminal: {0}", err.Message);
                ReportError("Invalid endpoint: " + err.Message, TorvozoErrorType.ConfigError);
                return false;
            }

            // OK !
            return true;
        }

        /// <summary>
        /// Executed at the end of the program.
        /// </summary>
        public override void EndInstall()
        {
            base.EndInstall();
            _terminalParameters?.Clear();
            if (_solrotiaTerminal != null)
            {
                _solrotiaTerminal.EndInstall();
            }
        }

        /// <summary>
        /// Checks if the terminal is ready for the transaction.
        /// </summary>
        /// <returns>the terminal ready status.</returns>
        public override bool IsTerminalReady()
        {
            if (_solrotiaTerminal != null)
            {
                // A null from the driver means it has no opinion, and the base class ready state
                // is used instead.
                return _solrotiaTerminal.IsTerminalReady() ?? base.IsTerminalReady();
            }
            else
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.IsTerminalReady failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return false;
            }
        }

        /// <summary>
        /// Registers the terminal from the system, i.e. ready to execute the credit and debit operations.
        /// EPI 1.1 and earlier
        /// </summary>
        public void Activate(decimal amount)
        {
            if (_solrotiaTerminal != null)
            {
                _solrotiaTerminal.Activate(amount);
            }
        }

        /// <summary>
        /// Unregisters the terminal from the system, i.e. no credit or debit operations are allowed.
        /// EPI 1.1 and earlier
        /// </summary>
        public void Deactivate()
        {
            if (_solrotiaTerminal != null)
            {
                _solrotiaTerminal.Deactivate();
            }
        }

        /// <summary>
        /// Opens gate to release card.
        /// </summary>
        /// <remarks>From EPI1.2</remarks>
        public void ReleaseCard()
        {
            if (_solrotiaTerminal != null)
            {
                _solrotiaTerminal.ReleaseCard();
            }
        }

        /// <summary>
        /// Initiates a card read operation.
        /// </summary>
        /// <returns>Is of type ReadCardResult and contains the card read result.</returns>
        /// <remarks>From EPI1.3</remarks>
        public ReadCardResult ReadCard()
        {
            if (_solrotiaTerminal != null)
            {
                return _solrotiaTerminal.ReadCard();
            }
            else
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.ReadCard failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return null;
            }
        }

        /// <summary>
        /// Reports the error message.
        ///    No point to issue same error again.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorCode">any of errors defined in the enum TorvozoErrorType.</param>
        public void ReportError(string message, TorvozoErrorType errorCode)
        {
            // The set records which error codes are currently raised, so each code fires
            // ErrorOccurred once until it is cleared; repeated calls with the same code only do
            // nothing.
            lock (_currentErrors)
            {
                if (!_currentErrors.Contains(errorCode))
                {
                    OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.reportError - error code={0}, message={1}", (int)errorCode, message);
                    var args = new ErrorOccurredEventArgs(message, (int)errorCode, 0);
                    // The code is recorded before the event is raised, so a handler that reports
                    // the same code again does not raise it a second time.
                    _currentErrors.Add(errorCode);
                    OnErrorOccurred(args);
                }
            }
        }

        /// <summary>
        /// Clears the error, so it can be reported again
        /// </summary>
        /// <param name="errorCode">any of errors defined in the enum TorvozoErrorType.</param>
        public void ClearError(TorvozoErrorType errorCode)
        {
            // Only a code that is currently raised fires ErrorCleared; clearing a code that was
            // never reported does nothing.
            lock (_currentErrors)
            {
                if (_currentErrors.Contains(errorCode))
                {
                    OnTrace(TraceLevel.Info, "Solrotia.TorvozoTerminal.clearError - error code={0}", (int)errorCode);
                    var args = new ErrorClearedEventArgs((int)errorCode, 0);
                    _currentErrors.Remove(errorCode);
                    OnErrorCleared(args);
                }
            }
        }

        /// <summary>
        /// Clear all TorvozoErrors from the list.
        /// </summary>
        public void ClearAllErrors()
        {
            // The lock is re-entrant, so the ClearError calls below can take the same lock on this
            // thread.
            lock (_currentErrors)
            {
                OnTrace(TraceLevel.Info, "Solrotia.TorvozoTerminal.clearAllErrors");
                // Each known code is cleared one at a time so listeners get an ErrorCleared event
                // for every raised code; the final Clear drops any other code without an event.
                ClearError(TorvozoErrorType.ConfigError);
                ClearError(TorvozoErrorType.CommErrorTerminal);
                ClearError(TorvozoErrorType.CommErrorServer);
                ClearError(TorvozoErrorType.TerminalError);
                ClearError(TorvozoErrorType.ServerError);
                _currentErrors.Clear();
            }
        }

        #region IFinalize implementation
        /// <summary>
        /// Předává informaci o tom že po dokončení platby se má brána uvolnit kvůli vydání karty nebo verifikačního lístku.
        /// </summary>
        public bool ReleaseCardAfterPayment
        {
            get
            {
                if (_solrotiaTerminal != null)
                {
                    return _solrotiaTerminal.ReleaseCardAfterPayment;
                }
                else
                {
                    OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.ReleaseCardAfterPayment failed: object null reference - mTerminal");
                    ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                    // With no driver, the gate is reported as not to be released.
                    return false;
                }
            }
        }

        /// <summary>
        /// Předává informaci o tom že po finalizaci platby se má brána uvolnit kvůli vydání karty nebo verifikačního lístku.
        /// </summary>
        public bool ReleaseCardAfterFinalize
        {
            get
            {
                if (_solrotiaTerminal != null)
                {
                    return _solrotiaTerminal.ReleaseCardAfterFinalize;
                }
                else
                {
                    OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.ReleaseCardAfterFinalize failed: object null reference - mTerminal");
                    ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                    return false;
                }
            }
        }

        /// <summary>
        /// Finalizuje platební transakci - nachystá brány na uvolnění.
        /// </summary>
        /// <param name="finalizeTransactionData">contains the card and amount of transaction</param>
        public FinalizeResult FinalizeTransaction(FinalizeTransactionData finalizeTransactionData)
        {
            if (_solrotiaTerminal != null)
            {
                return _solrotiaTerminal.FinalizeTransaction(finalizeTransactionData);
            }
            else
            {
                OnTrace(TraceLevel.Error, "Solrotia.TorvozoTerminal.FinalizeTransaction failed: object null reference - mTerminal");
                ReportError("object null reference - mTerminal", TorvozoErrorType.TerminalError);
                return null;
            }
        }
        #endregion

        private HashSet<TorvozoErrorType> _currentErrors;
        
        //=======================================================================

        /// <summary>
        /// Terminal Parameters that have been set
        /// </summary>
        private HashSet<Parameter> _terminalParameters;
        private ISolrotiaTerminal _solrotiaTerminal;
        // life cycle...

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                if (_solrotiaTerminal != null)
                {
                    // The field is cleared with the driver, so calls made after disposal, or after
                    // a repeated BeginInstall that fails, find no driver rather than a disposed one.
                    _solrotiaTerminal.Dispose();
                    _solrotiaTerminal = null;
                }
            }
            base.OnDispose(disposing);
        }

        // expose protected members to be used by delegated terminal
        public Settings Settings
        {
            get { return settings; }
        }

        public void OnTrace(TraceLevel level, string format, params object[] args)
        {
            base.OnTrace(level, format, args);

            // Each trace line is also written to the driver's own log once a driver exists; before
            // that it goes only to the base trace. The field is read once, since a dispose on
            // another thread may clear it.
            ISolrotiaTerminal solrotiaTerminal = _solrotiaTerminal;
            if (solrotiaTerminal != null)
            {
                // mirror to mTerminal's log (DeviceLog.txt)
                solrotiaTerminal.Log(level, string.Format(format, args));
            }
        }

        public void OnAction(ActionEventArgs args)
        {
            base.OnAction(args);
        }

        public void OnErrorOccurred(ErrorOccurredEventArgs args)
        {
            base.OnErrorOccurred(args);
        }

        public void OnErrorCleared(ErrorClearedEventArgs args)
        {
            base.OnErrorCleared(args);
        }

        public void OnIrregularityDetected(IrregularityDetectedEventArgs args)
        {
            base.OnIrregularityDetected(args);
        }

        public void OnTerminalReadyChanged()
        {
            base.OnTerminalReadyChanged();
        }

        public void OnConfirmation(ConfirmationEventArgs args)
        {
            base.OnConfirmation(args);
        }

        public void OnChoice(ChoiceEventArgs args)
        {
            base.OnChoice(args);
        }

        public void SetReady(bool ready)
        {
            // Lets the driver change the ready state through a base member that it cannot reach
            // directly.
            this.setReady(ready);
        }

    }
}
