/*
 * Describes a named integer parameter with lower and upper bounds that default to the full Int32
 * range.
 */
namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Text;
    using System.Globalization;

    public class IntegerCommandParameter : CommandParameter
    {
        public int MinValue
        {
            get { return minValue; }
        }

        public int MaxValue
        {
            get { return maxValue; }
        }

        private int minValue = Int32.MinValue;

        private int maxValue = Int32.MaxValue;

        /// <summary>
        /// All constructors end here; the bounds are stored exactly as given.
        /// </summary>
        public IntegerCommandParameter(string name, int minValue, int maxValue)
            : base(name)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// With ("Count", 10) the result is MinValue = -2147483648 and MaxValue = 10.
        /// </summary>
        public IntegerCommandParameter(string name, int maxValue)
            : this(name, Int32.MinValue, maxValue)
        {
        }

        public IntegerCommandParameter(string name)
            : this(name, Int32.MinValue, Int32.MaxValue)
        {
        }

        public override string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(base.ToExtendedString());
            result.Append("MinValue=\"");
            // Invariant culture stops culture-specific formatting, so the bounds read the same on
            // any machine.
            result.Append(MinValue.ToString(CultureInfo.InvariantCulture));
            result.Append("\"\r\n");
            result.Append("MaxValue=\"");
            result.Append(MaxValue.ToString(CultureInfo.InvariantCulture));
            result.Append("\"\r\n");

            return result.ToString();
        }

    }
}
