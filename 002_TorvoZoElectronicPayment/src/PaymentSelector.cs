namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Text;

    [Serializable]
    public class PaymentSelector
    {
        /// <summary>
        /// Both names stay null unless the constructor sets them; the getters map null to empty, so
        /// callers never see null.
        /// </summary>
        private string shortName = null;

        /// <summary>
        /// Gets the short name of the payment selector.
        /// </summary>
        /// <value>The short name.</value>
        public string ShortName
        {
            get
            {
                return shortName ?? string.Empty;
            }
        }

        private string longName = null;

        /// <summary>
        /// Gets the long name of the payment selector.
        /// </summary>
        /// <value>The long name.</value>
        public string LongName
        {
            get
            {
                return longName ?? string.Empty;
            }
        }

        /// <summary>
        /// The long name comes first here, before the short name.
        /// </summary>
        public PaymentSelector(string longName, string shortName)
        {
            this.longName = longName;
            this.shortName = shortName;
        }

        /// <summary>
        /// Virtual, so subclasses can append their own lines after these two.
        /// </summary>
        public virtual string ToExtendedString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(GetType().ToString());
            sb.Append(":\r\n");
            sb.Append("LongName=\"");
            sb.Append(LongName);
            sb.Append("\"\r\n");
            sb.Append("ShortName=\"");
            sb.Append(ShortName);
            sb.Append("\"\r\n");

            return sb.ToString();
        }
    }
}
