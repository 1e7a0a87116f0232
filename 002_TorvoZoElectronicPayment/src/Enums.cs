namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// The kind of a transaction.
    /// </summary>
    public enum TransactionType
    {
        None,
        Debit,
        Credit,
        Void
    }

    /// <summary>
    /// How a settlement is closed.
    /// </summary>
    public enum SettlementType
    {
        Automatic,
        Manual
    }

    /// <summary>
    /// How the user answered a confirmation or a choice.
    /// </summary>
    public enum ConfirmationResult
    {
        Confirmed,
        NotConfirmed,
        TimeoutOccurred,
        NotSupported
    }

    /// <summary>
    /// Which answers a confirmation prompt offers.
    /// </summary>
    public enum ConfirmationType
    {
        None,
        WaitForOk,
        WaitForOkCancel,
        WaitForYesNo
    }

    /// <summary>
    /// The kind of payment station the terminal is installed in.
    /// </summary>
    public enum DeviceType
    {
        PayStation,
        AutomaticPaymentMachine,
        Checkpoint,
        PaymentCheckpoint
    }

    /// <summary>
    /// What the station shall do with the message of an action event.
    /// </summary>
    public enum ActionType
    {
        DisplayCustomerMessage,
        DisplayOperatorMessage,
        PrintReceipt
    }

    /// <summary>
    /// The error numbers the station knows; the terminal's own number travels beside them.
    /// </summary>
    public enum TorvozoErrorType
    {
        ConfigError = 1,
        CommErrorTerminal,
        CommErrorServer,
        TerminalError,
        ServerError
    }
}
