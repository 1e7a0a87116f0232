using System;
using System.Globalization;

namespace TorvoZo.ElectronicPayment
{
	/// <summary>
	/// What the payment station tells the terminal when it installs it.
	/// </summary>
	[Serializable()]
	public class TerminalConfiguration
	{
		/// <summary>
		/// The channel to the terminal, e.g. "host:port|options". Null reads back as empty.
		/// </summary>
		public String CommunicationChannel
		{
			get
			{
				return communicationChannel ?? String.Empty;
			}
			set
			{
				communicationChannel = value;
			}
		}

		/// <summary>
		/// The currency of the payment station, e.g. "EUR". Null reads back as empty.
		/// </summary>
		public String Currency
		{
			get
			{
				return currency ?? String.Empty;
			}
			set
			{
				currency = value;
			}
		}

		/// <summary>
		/// The display the customer sees, or null.
		/// </summary>
		public DisplayConfiguration CustomerDisplay
		{
			get
			{
				return customerDisplay;
			}
			set
			{
				customerDisplay = value;
			}
		}

		/// <summary>
		/// The display the operator sees, or null.
		/// </summary>
		public DisplayConfiguration OperatorDisplay
		{
			get
			{
				return operatorDisplay;
			}
			set
			{
				operatorDisplay = value;
			}
		}

		/// <summary>
		/// The id of the payment station. Null reads back as empty.
		/// </summary>
		public String DeviceId
		{
			get
			{
				return deviceId ?? String.Empty;
			}
			set
			{
				deviceId = value;
			}
		}

		/// <summary>
		/// The name of the payment station. Null reads back as empty.
		/// </summary>
		public String DeviceName
		{
			get
			{
				return deviceName ?? String.Empty;
			}
			set
			{
				deviceName = value;
			}
		}

		/// <summary>
		/// The kind of payment station.
		/// </summary>
		public DeviceType DeviceType
		{
			get
			{
				return deviceType;
			}
			set
			{
				deviceType = value;
			}
		}

		/// <summary>
		/// The method used to hash card numbers. Null reads back as empty.
		/// </summary>
		public String HashingMethod
		{
			get
			{
				return hashingMethod ?? String.Empty;
			}
			set
			{
				hashingMethod = value;
			}
		}

		/// <summary>
		/// The receipt printer's layout, or null.
		/// </summary>
		public ReceiptConfiguration ReceiptConfiguration
		{
			get
			{
				return receiptConfiguration;
			}
			set
			{
				receiptConfiguration = value;
			}
		}

		/// <summary>
		/// The salt used to hash card numbers. Null reads back as empty.
		/// </summary>
		public String Salt
		{
			get
			{
				return salt ?? String.Empty;
			}
			set
			{
				salt = value;
			}
		}

		/// <summary>
		/// The smallest amount the station accepts.
		/// </summary>
		public decimal SmallestAcceptedDenomination
		{
			get
			{
				return smallestAcceptedDenomination;
			}
			set
			{
				smallestAcceptedDenomination = value;
			}
		}

		/// <summary>
		/// The id of the terminal. Null reads back as empty.
		/// </summary>
		public String TerminalId
		{
			get
			{
				return terminalId ?? String.Empty;
			}
			set
			{
				terminalId = value;
			}
		}

		/// <summary>
		/// The displays and the receipt configuration are dumped only when they are set.
		/// </summary>
		public String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			sb.Append("CommunicationChannel=\"");
			sb.Append(CommunicationChannel);
			sb.Append("\"\r\n");
			sb.Append("Currency=\"");
			sb.Append(Currency);
			sb.Append("\"\r\n");
			if (CustomerDisplay != null)
			{
				sb.Append("CustomerDisplay=\"");
				sb.Append(CustomerDisplay.ToExtendedString());
				sb.Append("\"\r\n");
			}
			if (OperatorDisplay != null)
			{
				sb.Append("OperatorDisplay=\"");
				sb.Append(OperatorDisplay.ToExtendedString());
				sb.Append("\"\r\n");
			}
			sb.Append("DeviceId=\"");
			sb.Append(DeviceId);
			sb.Append("\"\r\n");
			sb.Append("DeviceName=\"");
			sb.Append(DeviceName);
			sb.Append("\"\r\n");
			sb.Append("DeviceType=\"");
			sb.Append(DeviceType.ToString());
			sb.Append("\"\r\n");
			sb.Append("HashingMethod=\"");
			sb.Append(HashingMethod);
			sb.Append("\"\r\n");
			if (ReceiptConfiguration != null)
			{
				sb.Append("ReceiptConfiguration=\"");
				sb.Append(ReceiptConfiguration.ToExtendedString());
				sb.Append("\"\r\n");
			}
			sb.Append("Salt=\"");
			sb.Append(Salt);
			sb.Append("\"\r\n");
			sb.Append("SmallestAcceptedDenomination=\"");
			sb.Append(SmallestAcceptedDenomination.ToString(CultureInfo.InvariantCulture));
			sb.Append("\"\r\n");
			sb.Append("TerminalId=\"");
			sb.Append(TerminalId);
			sb.Append("\"\r\n");
			return sb.ToString();
		}

		private String communicationChannel;

		private String currency;

		private DisplayConfiguration customerDisplay;

		private DisplayConfiguration operatorDisplay;

		private String deviceId;

		private String deviceName;

		private DeviceType deviceType;

		private String hashingMethod;

		private ReceiptConfiguration receiptConfiguration;

		private String salt;

		private decimal smallestAcceptedDenomination;

		private String terminalId;
	}
}
