namespace TorvoZo.ElectronicPayment
{
    using System.Text;

    /// <summary>
    /// The Cashier class can store information about a cashier.
    /// You can use this class e.g. when you set up synchronized shifts with
    /// past-end-payment between an ePayment terminal and an ePayment Handler Software.
    /// </summary>
    public class Cashier
    {
        private string _name;
        private string _id;
        private string _shiftId;

        /// <summary>
        /// Gets the name of the Cashier (may be empty).
        /// </summary>
        /// <value>The name of the cashier.</value>
        public string Name
        {
            get
            {
                return _name ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the ID of the Cashier (may be empty).
        /// </summary>
        /// <value>The id of the Cashier.</value>
        public string Id
        {
            get
            {
                return _id ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the shift id.
        /// </summary>
        /// <value>The shift id.</value>
        public string ShiftId
        {
            get
            {
                return _shiftId;
            }
        }

        /// <summary>
        /// Creates a new Cashier instance.
        /// </summary>
        /// <param name="name">Name of the cashier.</param>
        /// <param name="id">Id of the cashier.</param>
        /// <param name="shiftId">Shift id.</param>
        public Cashier(string name, string id, string shiftId)
        {
            _name = name;
            _id = id;
            _shiftId = shiftId;
        }

        /// <summary>
        /// Builds a log text with one "Key='value'" line per field, each ended by CRLF. Id and Name
        /// print as empty when null; ShiftId prints as it stands.
        /// </summary>
        public string ToExtendedString()
        {
            StringBuilder result = new StringBuilder(GetType().ToString());

            result.Append(":\r\n");
            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Id='{0}'", Id);
            result.Append("\r\n");
            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Name='{0}'", Name);
            result.Append("\r\n");
            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "ShiftId='{0}'", ShiftId);
            result.Append("\r\n");

            return result.ToString();
        }

        /// <summary>
        /// Compares the three values rather than references. Two nulls are equal, and exactly one
        /// null is unequal.
        /// </summary>
        public static bool operator ==(Cashier Cashier1,Cashier Cashier2)
        {
            // Casting to object makes these reference null checks; comparing two Cashier operands
            // directly would recurse into this operator.
            if (null == (object) Cashier1 && null == (object) Cashier2)
                return true;

            if (null == (object) Cashier1 || null == (object) Cashier2)
                return false;

            // Id and Name read as empty when null, so null and "" compare equal there; ShiftId is
            // compared raw.
            return Cashier1.Id == Cashier2.Id &&
                Cashier1.Name == Cashier2.Name &&
                Cashier1.ShiftId == Cashier2.ShiftId;
        }


        public static bool operator !=(Cashier Cashier1,Cashier Cashier2)
        {
            return !(Cashier1 == Cashier2);
        }

        public override bool Equals(object obj)
        {
            Cashier other = obj as Cashier;

            // The "as" cast gives null for other types, and the overloaded != then handles that
            // null.
            return other != null && this == other;
        }

        public override int GetHashCode()
        {
            // Equal instances concatenate to the same string and so hash alike; e.g. Id "1", Name
            // "A", ShiftId "7" hash "1A7".
            return (Id + Name + ShiftId).GetHashCode();
        }
    }
}
