namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Text;

    /// <summary>
    /// This class defines what the provider is capable to do regarding settlements.
    /// It does however not define which capabilities are available for a specific command,
    /// as this may change depending on the situation.
    /// </summary>
    [Serializable]
    public class SettlementSettings
    {
        /// <summary>
        /// Defaults to false, so no manual settlement is assumed until a provider sets it.
        /// </summary>
        private bool supportsManualSettlement;

        /// <summary>
        /// If set to <c>true</c>, the provider allows to manually close a settlement, e.g.
        /// using the 'Shift' command. If set to <c>false</c>, the provider closes a settlement either
        /// automatically or only after querying a certain number of shift IDs.
        /// </summary>
        /// <value>
        /// <c>true</c> if provider supports manual shift; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsManualSettlement
        {
            get
            {
                return this.supportsManualSettlement;
            }

            set
            {
                this.supportsManualSettlement = value;
            }
        }

        /// <summary>
        /// Not virtual, unlike most ToExtendedString methods here. bool.ToString writes "True" or
        /// "False" regardless of culture.
        /// </summary>
        public string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(this.GetType().ToString());
            result.Append(":\r\n");
            result.Append("SupportsManualSettlement=\"");
            result.Append(SupportsManualSettlement.ToString());
            result.Append("\"\r\n");

            return result.ToString();
        }
    }
}
