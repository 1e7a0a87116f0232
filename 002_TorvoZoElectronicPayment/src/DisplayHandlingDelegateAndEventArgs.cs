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

    #region ActionEventArgs

    /// <summary>
    /// Represents the data of an action event: a message to display or a receipt to print.
    /// </summary>
    public class ActionEventArgs : System.EventArgs
    {
        private ActionType actionType;
        private string message;

        /// <summary>
        /// Gets what shall be done with the message.
        /// </summary>
        public ActionType ActionType
        {
            get
            {
                return actionType;
            }
        }

        /// <summary>
        /// Gets the message (may be empty).
        /// </summary>
        public string Message
        {
            get
            {
                return message ?? string.Empty;
            }
        }

        /// <summary>
        /// Creates the data of an action event.
        /// </summary>
        /// <param name="actionType">What shall be done with the message.</param>
        /// <param name="message">The message to display or the receipt to print.</param>
        public ActionEventArgs(ActionType actionType, string message)
        {
            this.actionType = actionType;
            this.message = message;
        }
    }

    #endregion // ActionEventArgs
}
