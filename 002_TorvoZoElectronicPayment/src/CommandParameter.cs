/*
 * Base for named command parameters; subclasses append their own limits to the text that
 * ToExtendedString produces here.
 */
namespace TorvoZo.ElectronicPayment
{
    using System;
    using System.Text;

    public abstract class CommandParameter
    {
        private string name = null;

        public string Name
        {
            get
            {
                return name ?? string.Empty;
            }
        }
            
        protected CommandParameter(string name)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            // An empty name is rejected with the same exception type as a null one, so every
            // instance holds a name of at least one character.
            if (name.Length == 0)
            {
                throw new System.ArgumentNullException("name", "Must not be empty.");
            }

            this.name = name;
        }

        public virtual string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(GetType().ToString());
            result.Append(":\r\n");
            result.Append("Name=\"");
            result.Append(Name);
            result.Append("\"\r\n");

            return result.ToString();
        }
    }
}
