/*
 * Holds receipt text and a flag telling whether it is printed separately. The three constructors
 * differ in that flag's default: the parameterless one gives false, while the body-only one and
 * the shared EmptyReceipt give true.
 */
namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Text;

	/// <summary>
	/// A receipt consists of a text body and a flag that tells
	/// whether it is to be printed separately.
	/// </summary>
	[Serializable]
    public class Receipt
    {
        private string body = null;
        private bool separatePrintout;

        public string Body
        {
            get
            {
                // A null body, which the constructor and setter both accept, is read back as an
                // empty string.
                return body ?? string.Empty;
            }

            set
            {
                body = value;
            }
        }

        public bool SeparatePrintout
        {
            get
            {
                return separatePrintout;
            }

            set
            {
                separatePrintout = value;
            }
        }

        /// <summary>
        /// Creates a new Receipt instance.
        /// </summary>
        public Receipt(string body, bool separatePrintout)
        {
            this.body = body;
            this.separatePrintout = separatePrintout;
        }

        public Receipt() : this(string.Empty, false)
        {
        }

        /// <summary>
        /// Supplying only a body sets SeparatePrintout to true, unlike the parameterless
        /// constructor, which sets it to false.
        /// </summary>
        public Receipt(string body) : this(body,true)
        {
        }


        public virtual string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().ToString());
            result.Append(":\r\n");
            result.Append("SeparatePrintout=\"");
            // Boolean ToString writes "True" or "False".
            result.Append(SeparatePrintout.ToString());
            result.Append("\"\r\n");
            result.Append("Body=\"");
            result.Append(Body);
            result.Append("\"\r\n");

            return result.ToString();
        }

        public virtual string ToFormattedString()
        {
            StringBuilder result = new StringBuilder();

            // Returns only the body text, without the flag or type name; it is an empty string,
            // not null, when no body was set.
            result.Append(Body);
            
            return result.ToString();
        }

        /// <summary>
        /// EmptyReceipt is one instance shared by every caller, and its properties have public
        /// setters, so a change made through it is seen by all who read it.
        /// </summary>
        private static Receipt none = new Receipt(String.Empty, true);
        public static readonly Receipt EmptyReceipt = none;
    }
}
