namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// City cards are a special kind of card issuers. They indicate
    /// the organization that generated the card ("issuer"), plus
    /// a city code that indicates the city in which the card
    /// is valid.
    /// </summary>
    [Serializable]
    public class CityCardIssuer : CardIssuer
    {
        private int cityCode;

        public int CityCode
        {
            get
            {
                return cityCode;
            }

            set
            {
                cityCode = value;
            }
        }

        /// <summary>
        /// The abbreviation passes the base setter checks; the city code is stored without any
        /// range check.
        /// </summary>
        public CityCardIssuer(string abbreviation, int cityCode) : base(abbreviation)
        {
            this.cityCode = cityCode;
        }

        public override string ToString()
        {
            // Appends the code with no separator, using invariant digits; e.g. "ZB" and 42 give
            // "ZB42", and a negative code adds a minus sign.
            return base.ToString() + CityCode.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The base lines come first, and the CityCode line follows them.
        /// </summary>
        public override string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(base.ToExtendedString());
            result.Append("CityCode=\"");
            result.Append(CityCode);
            result.Append("\"\r\n");

            return result.ToString();
        }
    }
}
