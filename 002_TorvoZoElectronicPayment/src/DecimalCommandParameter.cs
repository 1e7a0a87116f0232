/*
 * Describes a named decimal parameter with an inclusive-looking range whose bounds default to the
 * full decimal range.
 */
namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Text;
    using System.Globalization;

    public class DecimalCommandParameter : CommandParameter
    {
        private decimal minValue = System.Decimal.MinValue;
        private decimal maxValue = System.Decimal.MaxValue;

        public decimal MinValue
        {
            get
            {
                return minValue;
            }
        }

        public decimal MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        /// <summary>
        /// Both other constructors chain here, so the field initializers are always overwritten
        /// with the values passed in.
        /// </summary>
        public DecimalCommandParameter(string name, decimal minValue, decimal maxValue)
            : base(name)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// Only the upper bound is set: ("Amount", 100m) gives MinValue = Decimal.MinValue and
        /// MaxValue = 100.
        /// </summary>
        public DecimalCommandParameter(string name, decimal maxValue)
            : this(name, System.Decimal.MinValue, maxValue)
        {
        }

        public DecimalCommandParameter(string name)
            : this(name, System.Decimal.MinValue, System.Decimal.MaxValue)
        {
        }

        public override string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(base.ToExtendedString());
            result.Append("MinValue=\"");
            // Invariant culture keeps the decimal separator a dot, so 12.5 always prints as "12.5"
            // whatever the thread culture.
            result.Append(MinValue.ToString(CultureInfo.InvariantCulture));
            result.Append("\"\r\n");
            result.Append("MaxValue=\"");
            result.Append(MaxValue.ToString(CultureInfo.InvariantCulture));
            result.Append("\"\r\n");

            return result.ToString();
        }
    }
}
