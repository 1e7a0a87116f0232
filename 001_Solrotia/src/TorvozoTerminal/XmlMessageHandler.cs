/*
 * Holds the XML element-name and value strings shared by its derived message classes, plus static
 * helpers that read one element's text as a string, int, decimal or bool, and write a named
 * element from a string or any value. Each read helper expects the reader to be on an element's
 * start tag; it consumes that tag and then reads the text that follows. The generic writer turns
 * its value into invariant-culture text and hands it to the string writer. The string writer drops
 * null or blank content, so an element can be absent from a message. ReceiptsResponse inherits
 * from this class and matches TAG_CUSTOMERRECEIPT and TAG_DEALERRECEIPT against reader.Name.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Solrotia.TorvozoTerminal
{
	/// <summary>
	/// Helper member for parsing and formatting xml.
	/// </summary>
	public class XmlMessageHandler
	{
		#region Tags
		/// <summary>
		/// These strings are the exact element names written and matched on the wire. A C# switch
		/// on a string compares ordinally and is case-sensitive, so changing a value or its case
		/// changes which elements every derived class accepts.
		/// </summary>
		protected const string TAG_READCARD                  = "RdCd";
		protected const string TAG_READCARDRESULT            = "RdCdRslt";
		protected const string TAG_AUTHORIZATIONNUMBER       = "AthNum";
		protected const string TAG_CARD                      = "Cd";
		protected const string TAG_CLASS                     = "clss";
		protected const string TAG_ELECTRONICDATA            = "EData";
		protected const string TAG_TRACK1                    = "Trk1";
		protected const string TAG_TRACK2                    = "Trk2";
		protected const string TAG_TRACK3                    = "Trk3";
		protected const string TAG_EXPIRYDATE                = "ExpDate";
		protected const string TAG_ISSUER                    = "Issr";
		protected const string TAG_ABBREVIATION              = "Abbr";
		protected const string TAG_NUMBER                    = "Num";
		protected const string TAG_CARDVARIFICATIONCODE      = "CdVCode";
		protected const string TAG_HASHID                    = "HashId";
		protected const string TAG_REFERENCEID               = "RefId";
		protected const string TAG_ALLOWSPARTIALPAYMENT      = "AllwsPartPy";
		protected const string TAG_VALUE                     = "Value";
		protected const string TAG_CURRENT                   = "Current";
		protected const string TAG_CUSTOMERDISPLAYTEXT       = "CDspTxt";
		protected const string TAG_GRAPHICFILENAME           = "GFname";
		protected const string TAG_OPERATORDISPLAYTEXT       = "ODspTxt";
		protected const string TAG_REJECTIONCODE             = "RjctCode";
		protected const string TAG_ACTIVATE                  = "Actvte";
		protected const string TAG_AMOUNT                    = "Amt";
		protected const string TAG_DEACTIVATE                = "Deactvte";
		protected const string TAG_RELEASECARD               = "RelCd";
		protected const string TAG_CANCELPRESSED             = "CnclPrss";
		protected const string TAG_CARDINSERTED              = "CdInsrt";
		protected const string TAG_CARDREMOVED               = "CdRm";
		protected const string TAG_GETS                      = "Gets";
		protected const string TAG_NAME                      = "Name";
		protected const string TAG_SETTINGS                  = "Settings";
		protected const string TAG_ALLOWSCANCEL              = "AllwCncl";
		protected const string TAG_ALLOWSCREDIT              = "AllwCrdt";
		protected const string TAG_ALLOWSREPEATRECEIPT       = "AllwRptRcpt";
		protected const string TAG_ALLOWSVALIDATECARD        = "AllwVldtCard";
		protected const string TAG_ALLOWSVOID                = "AllwVoid";
		protected const string TAG_CANSETCARDDATA            = "CanSetCdDt";
		protected const string TAG_HASCARDREADER             = "HasCdrdr";
		protected const string TAG_ISCONTACTLESS             = "IsCless";
		protected const string TAG_MAAYPRINTRECEIPTONREJECTION="MayPrtRcptRjct";
		protected const string TAG_NEEDTORVOZOCHIPREADER     = "NeedSkiChprdr";
		protected const string TAG_REQUIRERECEIPTPRINTER     = "ReqRcptPrntr";
		protected const string TAG_SHORTNAME				 = "ShrtName";
		protected const string TAG_ACTION					 = "Actn";
		protected const string TAG_ACTIONTYPE				 = "ActnType";
		protected const string TAG_MESSAGE					 = "Msg";
		protected const string TAG_ALLOWCARDS				 = "AllwCds";
		protected const string TAG_CARDISSUERCOLLECTION		 = "CdIssrCllctn";
		protected const string TAG_CARDISSUER				 = "CdIssr";
		protected const string TAG_BEGININSTALL				 = "BInst";
		protected const string TAG_TERMINALCONFIGURATION	 = "TrmCfg";
		protected const string TAG_CURRENCY					 = "Crrncy";
		protected const string TAG_CUSTOMERDISPLAY			 = "CDsp";
		protected const string TAG_DISPLAYCONFIGURATION		 = "DspCfg";
		protected const string TAG_CHARACTERSPERLINE		 = "ChrsLn";
		protected const string TAG_NUMBEROFLINES			 = "NumLn";
		protected const string TAG_DEVICEID					 = "DevId";
		protected const string TAG_DEVICENAME				 = "DevName";
		protected const string TAG_DEVICETYPE				 = "DevType";
		protected const string TAG_HASHINGMETHOD			 = "HashMthd";
		protected const string TAG_OPERATORDISPLAY			 = "ODsp";
		protected const string TAG_RECEIPTCONFIGURATION		 = "RcptCfg";
		protected const string TAG_SALT						 = "Salt";
		protected const string TAG_SMALLESTACCEPTEDDENOMINATION="SDnmntn";
		protected const string TAG_TERMINALID                = "TrmId";
		protected const string TAG_CANCEL                    = "Cncl";		
		protected const string TAG_CHOICE			         = "Choice";		
		protected const string TAG_CHOICES                   = "Choices";		
		protected const string TAG_ENTRY                     = "Entry";		
		protected const string TAG_TIMEOUT                   = "TO";		
		protected const string TAG_CHOICERESULT              = "ChoiceRslt";		
		protected const string TAG_CONFIRMATIONRESULT        = "CnfrmRslt";		
		protected const string TAG_SELECTEDENTRY             = "SelEntry";		
		protected const string TAG_CONFIRMATION              = "Cnfrm";		
		protected const string TAG_CONFIRMATIONTYPE          = "CnfrmT";		
		protected const string TAG_CREDIT                    = "Crdt";		
		protected const string TAG_TRANSACTIONDATA           = "TrnData";		
		protected const string TAG_CLIENTID                  = "ClntId";
		protected const string TAG_TRANSACTIONRESULT         = "TrnRslt";		
		protected const string TAG_TRANSACTIONTYPE           = "TrnT";		
		protected const string TAG_TIMESTAMP                 = "Tmstmp";		
		protected const string TAG_RECEIPTPRINTOUTMANDATORY  = "RcptPrntM";		
		protected const string TAG_RECEIPTS                  = "Rcpts";		
		protected const string TAG_CUSTOMERRECEIPT           = "CRcpt";		
		protected const string TAG_SEPARATEPRINTOUT          = "SptPrnt";		
		protected const string TAG_BODY                      = "Body";		
		protected const string TAG_DEALERRECEIPT             = "DRcpt";		
		protected const string TAG_FOREIGNCURRENCYABBREVIATION="FCrrcyAbbr";		
		protected const string TAG_SERVICECODE               = "SrvCode";		
		protected const string TAG_TRANSACTIONNUMBER         = "TrnNum";
		
		protected const string TAG_PAYMENTCOLLECTION         = "PymntCllctn";
		protected const string TAG_CARDPAYMENT               = "CdPymnt";
		protected const string TAG_FOREIGNCURRENCYAMOUNT     = "FCrrcyAmt";
		protected const string TAG_DEBIT                     = "Dbt";
		protected const string TAG_ENDINSTALL                = "EInst";
		protected const string TAG_ERRORCLEARED              = "ErrClr";
		protected const string TAG_TORVOZOERRORNUMBER        = "SkiErr";
		protected const string TAG_TERMINALERRORNUMBER       = "TrmErr";
		protected const string TAG_ERROROCCURRED             = "Err";
		protected const string TAG_ERRORMESSAGE              = "ErrMsg";
		protected const string TAG_EXECUTECOMMAND            = "ExecCmd";
		protected const string TAG_COMMANDID                 = "CmdId";
		protected const string TAG_PARAMETERS                = "Params";
		protected const string TAG_PARAM					 = "P";
		protected const string TAG_GETLASTTRANSACTION        = "GtLstTrn";
		protected const string TAG_GETMANUALCARD             = "GtMnuCd";
		protected const string TAG_PAYMENTTYPE               = "PymntT";
		protected const string TAG_ISTERMINALREADY           = "IsTrmRdy";
		protected const string TAG_NOTIFY                    = "Ntfy";
		protected const string TAG_NOTIFICATIONID            = "NtfyId";
		protected const string TAG_REPEATRECEIPT             = "RptRcpt";
		protected const string TAG_SETDISPLAYLANGUAGE        = "SetDspLang";
		protected const string TAG_CULTUREINFO               = "CltrInfo";
		protected const string TAG_SETPARAMETER              = "SetParam";
		protected const string TAG_PARAMETER                 = "Param";
		protected const string TAG_KEY                       = "Key";
		protected const string TAG_SUPPORTSCREDITCARDS       = "SpCrdtCd";
		protected const string TAG_SUPPORTSDEBITCARDS        = "SpDbtCd";
		protected const string TAG_SUPPORTSELECTRONICPURSECARDS="SpEPrse";
		
		protected const string TAG_TERMINALREADYCHANGED      = "TrmRdyChg";		
		protected const string TAG_TRACE                     = "Trace";		
		protected const string TAG_LEVEL                     = "Lvl";		
		protected const string TAG_VALIDATECARD              = "VldtCd";
		protected const string TAG_VALIDATIONRESULT          = "VldtRslt";		
		protected const string TAG_LOG                       = "Log";		
		protected const string TAG_MILLISECONDTIME           = "MsTm";
	
		/// <summary>
		/// Several strings here repeat tag values: "Dbt" is both TAG_DEBIT and
		/// TRANSACTIONTYPE_DEBIT, "Crdt" is TAG_CREDIT and TRANSACTIONTYPE_CREDIT, "Err" is
		/// TAG_ERROROCCURRED and TRACELEVEL_ERROR, and "None" appears twice. One switch therefore
		/// cannot use both of a pair as case labels, because that is a duplicate-label compile
		/// error.
		/// </summary>
		protected const string CLASS_CARD_CARD               = "Card";
		protected const string CLASS_CARD_CREDITCARD         = "CrdtCd";
		protected const string CLASS_CARD_CUSTOMERCARD		 = "CstmCd";
		protected const string CLASS_CARD_EPURSECARD         = "EPrse";
		protected const string CLASS_ELECTRONICDATA_MAGNETTICTRACKS="MagTrks";
		protected const string CLASS_TRANSACTIONRESULT_TRANSACTIONDONERESULT="TrnDoneRslt";
		protected const string CLASS_TRANSACTIONRESULT_TRANSACTIONFAILEDRESULT="TrnFailRslt";
		protected const string CLASS_TRANSACTIONRESULT_TRANSACTIONDONEWITHMULTIPLEPAYMENTS="TrnDoneMulPy";
	
		protected const string ACTIONTYPE_DISPLAYCUSTOMERMESSAGE="DpCMsg";
		protected const string ACTIONTYPE_DISPLAYOPERATORMESSAGE="DpOMsg";
		protected const string ACTIONTYPE_PRINTRECEIPT = "PrnRcpt";
	
		protected const string DEVICETYPE_PAYSTATION         = "PySt";
		protected const string DEVICETYPE_AUTOMATICPAYMENTMACHINE="AutoPyMchn";
		protected const string DEVICETYPE_CHECKPOINT         = "Chkpnt";
		protected const string DEVICETYPE_PAYMENTCHECKPOINT  = "PyChkpnt";
	
		protected const string CONFIRMATIONRESULT_CONFIRMED  = "Cnfrmd";
		protected const string CONFIRMATIONRESULT_NOTCONFIRMED="NCnfrmd";
		protected const string CONFIRMATIONRESULT_TIMEOUTOCCURRED="TOOcr";
		protected const string CONFIRMATIONRESULT_NOTSUPPORTED="NSpprt";

		protected const string CONFIRMATIONTYPE_NONE         = "None";
		protected const string CONFIRMATIONTYPE_WAITFOROK    = "WtOK";
		protected const string CONFIRMATIONTYPE_WAITFOROKCANCEL="WtOKCncl";
		protected const string CONFIRMATIONTYPE_WAITFORYESNO = "WtYN";
	
		protected const string TRANSACTIONTYPE_NONE          = "None";			
		protected const string TRANSACTIONTYPE_DEBIT         = "Dbt";			
		protected const string TRANSACTIONTYPE_CREDIT        = "Crdt";			
		protected const string TRANSACTIONTYPE_VOID          = "Void";
	
		protected const string TRACELEVEL_ERROR              = "Err";
		protected const string TRACELEVEL_INFO               = "Info";
		protected const string TRACELEVEL_OFF                = "Off";
		protected const string TRACELEVEL_VERBOSE            = "Vbose";
		protected const string TRACELEVEL_WARNING            = "Wrning";
		#endregion

		#region Exception class
		/// <summary>
		/// This nested type hides System.Exception inside this class and every derived class.
		/// There, an unqualified Exception, in a throw or a catch clause, means this type, so write
		/// System.Exception to mean the general base.
		/// </summary>
		public class Exception : System.Exception
		{
			/// <summary>
			/// Only a message constructor exists, so no inner exception can be attached.
			/// </summary>
			public Exception(string what) : base(what){}
		}
		#endregion

		/// <summary>
		/// read element as string
		/// </summary>
		/// <param name="xmlReader"></param>
		/// <returns></returns>
		protected static string readElementAsString(XmlReader xmlReader)
		{
			// ReadStartElement throws XmlException unless the reader is on a start tag, for
			// example after MoveToContent or inside a ReadSubtree reader. It advances past that
			// tag.
			xmlReader.ReadStartElement();
			// ReadString gathers text, whitespace and CDATA up to the next markup and leaves the
			// reader on the end tag, not past it. Content with child elements yields only the text
			// before the first child.
			return xmlReader.ReadString();
		}

		/// <summary>
		/// read element as int
		/// </summary>
		/// <param name="xmlReader"></param>
		/// <param name="defVal"></param>
		/// <returns></returns>
        protected static int readElementAsInt(XmlReader xmlReader, int defVal)
        {
            xmlReader.ReadStartElement();
            int result;
            // TryParse uses the current culture. Empty text, text that is not an integer, or a
            // value out of Int32 range such as "2147483648" returns defVal instead of throwing.
            // For example, "abc" with defVal 0 gives 0, and "-5" gives -5.
            if (Int32.TryParse(xmlReader.ReadString(), out result))
            {
                return result;
            }
            else
            {
                return defVal;
            }
        }

        /// <summary>
        /// read element as int
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <returns></returns>
		protected static int readElementAsInt(XmlReader xmlReader) 
		{
			xmlReader.ReadStartElement();
			// Unlike the overload with a default, empty or non-numeric text throws FormatException
			// and out-of-range text throws OverflowException, so the caller sees a bad value as an
			// exception.
			return Int32.Parse(xmlReader.ReadString());
		}

		/// <summary>
		/// read element as decimal
		/// </summary>
		/// <param name="xmlReader"></param>
		/// <returns></returns>
		protected static decimal readElementAsDecimal(XmlReader xmlReader) 
		{
			// With the default number style, thousands separators are accepted too: under the
			// invariant culture, "1,234.5" parses to 1234.5. Empty text throws FormatException.
			xmlReader.ReadStartElement();
			// The wire always uses a point as the decimal separator, whatever the host's culture.
			return Decimal.Parse(xmlReader.ReadString(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// read element as bool
		/// </summary>
		/// <param name="xmlReader"></param>
		/// <returns></returns>
		protected static bool readElementAsBool(XmlReader xmlReader) 
		{
			// Any non-zero integer counts as true: "1" and "-3" give true, "0" gives false. Text
			// such as "true" goes through Int32.Parse and throws FormatException.
			return readElementAsInt(xmlReader)!=0;
		}

		/// <summary>
		/// write element
		/// </summary>
		/// <param name="xmlWriter"></param>
		/// <param name="elementName"></param>
		/// <param name="elementContent"></param>
		protected static void writeElement(XmlWriter xmlWriter, string elementName, string elementContent) 
		{
			// Null, empty or whitespace-only content writes nothing at all, not even an empty
			// element, so readers must treat a missing element as the blank case. Non-blank
			// content is written untrimmed, so " 5 " stays " 5 ". XmlWriter.WriteString escapes
			// the characters that XML reserves, such as ampersand and angle brackets.
			if (null!=elementContent&&0<elementContent.Trim().Length) 
			{
				xmlWriter.WriteStartElement(elementName);
				xmlWriter.WriteString(elementContent);
				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// write element
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xmlWriter"></param>
		/// <param name="elementName"></param>
		/// <param name="elementValue"></param>
		protected static void writeElement<T>(XmlWriter xmlWriter, String elementName, T elementValue)
		{
			// Null values are skipped; non-null values are formatted with the invariant culture, so
			// decimals keep a point, and pass through the blank check above.
			if (null!=elementValue) 
			{
				// A Nullable without a value fails the null check and is skipped. A plain value
				// type always passes, so 0 is written as "0" and 12.5m as "12.5". A bool is
				// written as "True" or "False", which readElementAsBool cannot read back because
				// it parses an integer, so a flag meant for that reader has to be written as 1 or
				// 0.
				writeElement(xmlWriter, elementName, Convert.ToString(elementValue, CultureInfo.InvariantCulture));
			}
		}
	}
}
