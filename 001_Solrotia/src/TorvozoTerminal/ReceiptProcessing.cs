using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
	public class ReceiptProcessing
	{
		public delegate void TraceHandler(TraceLevel level, String format, params Object[] args);
		public event TraceHandler DoTrace;

		const string _surchargeEntry = "SURCHARGE";
		const string _totalEntry = "TOTAL";

		/// <summary>
		/// All reformatted lines target this width regardless of the width passed in.
		/// </summary>
		const int _tgtReceiptWidth = 25;

		private UPTConfig _config = new UPTConfig();
		public UPTConfig Config
		{
			get {return _config;}
			set {_config = value;}
		}

		/// <summary>
		/// Matched by prefix in list order, so "APPROVED" lines and the like must start with these
		/// words.
		/// </summary>
		private List<string> _entriesOfInterest = new List<string>() {
			"AID", "RID", "CARD", "AUTH", "PURCHASE", "APPROVED", "DECLINED",
			"RID", "PIX"
		};

		/// <summary>
		/// The standard is to create two receipts: one to be presented to customer 
		/// and the other to the dealer. The second receipt is optional. If not provided, the 
		/// first receipt will be used also as a dealer's one.
		/// </summary>
		/// <param name="receiptText"></param>
		/// <param name="width"></param>
		/// <param name="isAuthorized"></param>
		/// <returns></returns>
		public Receipts createReceipts(string receiptText, int width, bool isAuthorized)
		{
			// A null text gives an empty Receipts, not null.
			if (null == receiptText) {
				return new Receipts();
			}

			// trim the full receipt
			if (_config.FullTrimReceipt) {
				// Full trim takes precedence; the declined-header trim never runs when it is on.
				receiptText = trimSolrotiaReceiptFull(receiptText, width);

			} else if (!isAuthorized) {
				// in case of declined, UPT showed many spaces
				// at the beginning; if the whole line is empty,
				// remove it
				receiptText = trimSolrotiaReceiptDeclinedHeader(receiptText);
			}


			// Masking runs after trimming, so it acts on the first "CARD" left in the trimmed
			// text.
			if (_config.MaskCardBIN) {
				receiptText = maskCardBIN(receiptText);
			}

			if (DoTrace != null) {
				DoTrace(TraceLevel.Verbose, "Solrotia.TorvozoTerminal : truncated SOLROTIA receipt to '\r\n{0}'", receiptText);
			}

			// create the receipt
			Receipts receipts = new Receipts();

			// according to TorvoZo, when printing the customer receipt we
			// already print on the dealer receipt printer (so in the out of band mode)
			receipts.CustomerReceipt = new Receipt(receiptText, false /*xml receipt printer only*/);

			// torvozo receipt printer.
			if (_config.DealerReceipt) {
				receipts.DealerReceipt = new Receipt(receiptText, true /*torvozo receipt printer only*/);
			}

			return receipts;
		}

		/// <summary>
		///  Trim SOLROTIA receipt to a more compact size.
		/// </summary>
		/// <param name="src"></param>
		/// <param name="width">page width</param>
		/// <returns></returns>
		string trimSolrotiaReceiptFull(string src, int width)
		{
			if (null == src)
			{
				return src;
			}

			bool utilFindSurchargeEntry = false;

			StringBuilder sb = new StringBuilder();

			// assumption is that the src is divided in lines of fixed length 
			for (int i = 0; i < src.Length; i += width)
			{
				bool useLine = false;
				string foundEntry = "";

				// The last chunk may be shorter than width. Example: length 60, width 25 gives
				// chunks of 25, 25, 10.
				string currLine = (i + width <= src.Length) ? src.Substring(i, width).Trim() : src.Substring(i).Trim();

				// if there is a surcharge, we need to show it
				if (currLine.StartsWith(_surchargeEntry, StringComparison.OrdinalIgnoreCase))
				{
					utilFindSurchargeEntry = true;
					useLine = true;
				}
				else if (currLine.StartsWith(_totalEntry, StringComparison.OrdinalIgnoreCase))
				{
					// the total is the last entry we are interested in
					useLine = utilFindSurchargeEntry;
				}
				else
				{
					// else, look for other entries i'm interested in
					foundEntry = _entriesOfInterest.Find(delegate(string e)
					{
						return currLine.StartsWith(e, StringComparison.OrdinalIgnoreCase);
					});

					if (!String.IsNullOrEmpty(foundEntry))
					{
						useLine = true;
					}
				}

				// if this line is an entry we are interested in, show it
				if (useLine)
				{
					// SURCHARGE and TOTAL lines have an empty foundEntry and go to the default
					// formatting.
					sb.AppendLine(formatReceiptLine(foundEntry, currLine));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// lines inside a receipt should be prettified to be more compact
		/// </summary>
		/// <param name="entry">entry that we are checking</param>
		/// <param name="currLine">the current line</param>
		/// <returns>the resulting line</returns>
		string formatReceiptLine(string entry, string currLine)
		{
			switch (entry)
			{
				case "AUTH":
					// Auth number is often mispelled in America, let's change that
					if (_config.Locale.Equals("US"))
					{
						currLine = currLine.Replace("AUTHORISATION", "AUTHORIZATION");
					}
					return removeExtraSpaces(currLine, _tgtReceiptWidth);

				case "AID":
					// demands some special formatting: "PIX" on a new line under "RID", for example
					return splitAID(currLine, _tgtReceiptWidth);

				case "APPROVED":
				case "DECLINED":

					// we need to center the approved/declined message
					return padToCenter(currLine.Substring(0, entry.Length), _tgtReceiptWidth);

				default:
					return removeExtraSpaces(currLine, _tgtReceiptWidth);
			}
		}

		static string padToCenter(string srcTrimmed, int targetWidth)
		{
			if (null == srcTrimmed || targetWidth < srcTrimmed.Length)
			{
				return srcTrimmed;
			}

			// Example: width 25, "APPROVED" length 8 gives 16; left pad to 16, then right pad to
			// 25.
			int padRight = (targetWidth + srcTrimmed.Length) / 2;

			return srcTrimmed.PadLeft(padRight).PadRight(targetWidth);
		}

		static string splitAID(string src, int targetWidth)
		{
			if (null == src)
			{
				return src;
			}

			// assumption is that the first 10 digits are what we care about
			int startIndex = 3; // skip the "AID"
			// Throws if no hex digit follows "AID", or fewer than 10 characters remain after it.
			startIndex = src.IndexOfAny("0123456789ABCDEFabcdef".ToCharArray(), startIndex);

			string aidHead = src.Substring(startIndex, 10);
			string aidTail = src.Substring(startIndex + 10);

			// Each part is right-aligned to width minus the three label characters, and the result
			// spans two lines.
			return "RID" + aidHead.PadLeft(targetWidth - 3) + "\r\nPIX" + aidTail.PadLeft(targetWidth - 3);
		}

		/// <summary>
		/// for the moment, we simply remove the extra spaces in the middle
		/// of a receipt entry
		/// </summary>
		/// <param name="src"></param>
		/// <param name="targetWidth"></param>
		/// <returns></returns>
		static string removeExtraSpaces(string src, int targetWidth)
		{
			if (null == src ||
				(src.Length == targetWidth))
			{
				return src;
			}

			// short entires: show correctly
			if (src.Length < targetWidth)
			{
				return src.PadRight(targetWidth);
			}

			// long lines: remove extra stuff in the middle
			int extraSpaces = src.Length - targetWidth;
			string middleSpaces = new string(' ', extraSpaces);

			int middlePos = src.IndexOf(middleSpaces);
			if (middlePos < 0)
			{
				middlePos = targetWidth / 2;
			}

			string src2 = (middlePos + extraSpaces < src.Length) ? src.Substring(middlePos + extraSpaces) : "";

			return src.Substring(0, middlePos) + src2;
		}

		/// <summary>
		/// For histcorical reasons, 'our' terminal used different receipt widths,
		/// so we are also looking for such patterns
		/// </summary>
		/// <param name="src"></param>
		/// <returns></returns>
		static string trimSolrotiaReceiptDeclinedHeader(string src)
		{
			if (src == null) 
			{
				return src;
			}

			// the receipt is like this:
			// line1 : spaces
			// line2 : spaces
			// line3 : DECLINED :  who knows why
			int nChars = _tgtReceiptWidth;
			// Guesses the line width as the first value from 25 to 30 that divides the length
			// evenly, stopping at 30 otherwise.
			while (0 != src.Length % nChars && nChars < 30)
			{
				nChars++;
			}

			string row = new string(' ', 3*nChars);
			// Strips only when the first three lines are entirely spaces.
			if (src.Length >= 3*nChars && src.Substring(0, 3*nChars) == row)
			{
				src = src.Substring(3*nChars);
			}

			return src;
		}

		static string maskCardBIN(string receiptText)
		{
			// we start looking after the first "CARD" that we find
			int posCard = receiptText.IndexOf("CARD");
			if (posCard < 0)
			{
				return receiptText;
			}
			posCard += "CARD".Length;

			// we could have a number of spaces in between
			while (posCard < receiptText.Length && receiptText[posCard] == ' ' )
			{
				posCard++;
			}

			// everything up to the card number stays as it is
			StringBuilder outReceipt = new StringBuilder();
			outReceipt.Append(receiptText.Substring(0, posCard));

			// now the card number: each digit is replaced by '*'
			while (posCard < receiptText.Length && Char.IsDigit(receiptText[posCard]))
			{
				outReceipt.Append('*');
				posCard++;
			}

			if (posCard < receiptText.Length)
			{
				outReceipt.Append(receiptText.Substring(posCard, receiptText.Length - posCard));
			}

			return outReceipt.ToString();
		}
	}
}
