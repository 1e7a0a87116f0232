// We are using the ElectronicPayment namespace because this file contains events of
// the ElectronicPayment namespace.
namespace TorvoZo.ElectronicPayment
{
    #region ActionEventHandler delegate

    /// <summary>
    /// Represents the delegate for action events.
    /// </summary>
    public delegate void ActionEventHandler(object sender, ActionEventArgs e);
    
    #endregion // ActionEventHandler delegate
}
