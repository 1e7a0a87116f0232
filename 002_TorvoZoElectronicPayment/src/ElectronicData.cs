namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Text;

	/// <summary>
	/// Serves as a base class for (maybe) future extensions of
	/// magnetic tracks or chip cards.
	/// </summary>
	[Serializable]
	public class ElectronicData
	{
		/// <summary>
		/// The class holds no fields, so one instance serves for "no electronic data".
		/// </summary>
		private static ElectronicData none = new ElectronicData();
		public static readonly ElectronicData None = none;

		/// <summary>
		/// Writes only the type header; subclasses append their lines after it.
		/// </summary>
		public virtual string ToExtendedString()
		{
			StringBuilder result = new StringBuilder();

			result.Append (GetType().ToString());
			result.Append (":\r\n");
			
			return result.ToString();
		}
	}
}
