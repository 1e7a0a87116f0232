/*
 * Parses a transaction reply into a done or failed TransactionResult. fromXml finds the result
 * element, reads each known child into a local with a default, and passes the card and receipts to
 * their own parsers through subtree readers. After the loop, the result class chooses which result
 * type is built from those locals. getTransactionType maps the wire transaction type back to the
 * enum.
 */
using System;
using System.IO;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class TransactionResponse : TransactionMessge
    {
        public static ElectronicPayment.TransactionResult fromXml(string response)
        {
            XmlReader reader = new XmlTextReader(new StringReader(response));
            reader.MoveToContent();

            // Unlike the other reply parsers, the root element's name is not checked; any element
            // is accepted.
            if (reader.NodeType != XmlNodeType.Element)
                throw new Exception("Unexpected response tag");

            // ReadToDescendant leaves the reader on the result element, and the loop below keeps
            // using this reader rather than a subtree, so it reads on to the end of the whole
            // reply.
            if(!reader.ReadToDescendant(TAG_TRANSACTIONRESULT))
                throw new Exception("Can't find 'TrnRslt' tag");

			// Defaults when an element is absent: type None, amounts 0, a default DateTime
			// timestamp, no card, rejection code 0 and no receipts.
			ElectronicPayment.TransactionType type = ElectronicPayment.TransactionType.None;
            string resultClass = null;
			string customerDisplayText = null;
			string operatorDisplayText = null;
			string graphicFileName = null;
			decimal amount = 0;
			string authorizationNumber = null;
            ElectronicPayment.Card card = ElectronicPayment.Card.NoCard;
            string foreignCurrencyAbbreviation = null;
            decimal foreignCurrencyAmount = 0;
            string serviceCode = null;
            string transactionNumber = null;
            DateTime timestamp = new DateTime();
            int rejectionCode = 0;
            bool receiptPrintoutMandatory = false;
            ElectronicPayment.Receipts receipts = null;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
                        case TAG_CLASS:
                            resultClass = readElementAsString(reader);
                            break;
						case TAG_TRANSACTIONTYPE:
							type = getTransactionType(readElementAsString(reader));
							break;
						// The display and display-text tags set the same local, so the later one
						// wins.
						case TAG_CUSTOMERDISPLAY:
						case TAG_CUSTOMERDISPLAYTEXT:
							customerDisplayText = readElementAsString(reader);
							break;
						case TAG_GRAPHICFILENAME:
							graphicFileName = readElementAsString(reader);
							break;
						case TAG_OPERATORDISPLAY:
						case TAG_OPERATORDISPLAYTEXT:
							operatorDisplayText = readElementAsString(reader);
							break;
						case TAG_AMOUNT:
							// Read with the invariant culture, like the timestamp, so the
							// decimal separator does not depend on the machine.
							amount = readElementAsDecimal(reader);
							break;
						case TAG_REJECTIONCODE:
							rejectionCode = readElementAsInt(reader);
							break;
						case TAG_AUTHORIZATIONNUMBER:
							authorizationNumber = readElementAsString(reader);
							break;
						// Card and receipts are parsed through subtree readers, so their inner
						// class elements are not read by this loop and can't overwrite
						// resultClass.
						case TAG_CARD:
							card = CardResponse.fromXml(reader.ReadSubtree());
							break;
						case TAG_FOREIGNCURRENCYABBREVIATION:
							foreignCurrencyAbbreviation = readElementAsString(reader);
							break;
						case TAG_FOREIGNCURRENCYAMOUNT:
							foreignCurrencyAmount = readElementAsDecimal(reader);
							break;
						case TAG_SERVICECODE:
							serviceCode = readElementAsString(reader);
							break;
						case TAG_TRANSACTIONNUMBER:
							transactionNumber = readElementAsString(reader);
							break;
						// Timestamp reads the element's text from this same reader rather than
						// from a subtree.
						case TAG_TIMESTAMP:
							timestamp = Timestamp.fromXml(reader);
							break;
						case TAG_RECEIPTPRINTOUTMANDATORY:
							receiptPrintoutMandatory = readElementAsBool(reader);
							break;
						case TAG_RECEIPTS:
							receipts = ReceiptsResponse.fromXml(reader.ReadSubtree());
							break;
						default:
							reader.ReadSubtree().Close();
							continue;
					}
				}
			}

            // A result class is required, since without it the result type can't be chosen.
            if(string.IsNullOrEmpty(resultClass))
                throw new Exception("TransactionResult class missing");

            switch(resultClass)
            {
                // A done result carries the card, amounts, authorization and transaction details,
                // but not the rejection code.
                case CLASS_TRANSACTIONRESULT_TRANSACTIONDONERESULT:
                    return new ElectronicPayment.TransactionDoneResult(type, timestamp)
                    {
					    AuthorizationNumber = authorizationNumber,
                        Amount = amount,
                        Card = card,
                        CustomerDisplayText = customerDisplayText,
                        ForeignCurrencyAbbreviation = foreignCurrencyAbbreviation,
                        ForeignCurrencyAmount = foreignCurrencyAmount,
				        GraphicFilename = graphicFileName,
                        OperatorDisplayText = operatorDisplayText,
                        ServiceCode = serviceCode,
                        TransactionNumber = transactionNumber,
                        ReceiptPrintoutMandatory = receiptPrintoutMandatory,
                        Receipts = receipts
                    };

                // A failed result carries the rejection code and display texts, but not the card,
                // amount or authorization number.
                case CLASS_TRANSACTIONRESULT_TRANSACTIONFAILEDRESULT:
                    return new ElectronicPayment.TransactionFailedResult(type, timestamp)
                    {
                        CustomerDisplayText = customerDisplayText,
                        OperatorDisplayText = operatorDisplayText,
		                GraphicFilename = graphicFileName,
                        RejectionCode = rejectionCode,
                        ReceiptPrintoutMandatory = receiptPrintoutMandatory,
                        Receipts = receipts
                    };

                // Multiple-payment results throw instead of being returned.
                case CLASS_TRANSACTIONRESULT_TRANSACTIONDONEWITHMULTIPLEPAYMENTS:
                    throw new Exception("TransactionDoneWithMultiplePayments is not supported yet");

                default:
                    throw new Exception(resultClass + " transaction result class is unexpected");
            }
        }
        
        /// <summary>
        /// Maps the wire transaction type to the enum, e.g. "Dbt" gives Debit; unlike getTxnTag,
        /// "None" and any unknown string give None instead of throwing.
        /// </summary>
        private static ElectronicPayment.TransactionType getTransactionType(string txnType)
        {
            switch (txnType)
            {
                case "Crdt":
                    return ElectronicPayment.TransactionType.Credit;

                case "Dbt":
                    return ElectronicPayment.TransactionType.Debit;

                case TRANSACTIONTYPE_VOID:
                    return ElectronicPayment.TransactionType.Void;

                case "None":
                default:
                    return ElectronicPayment.TransactionType.None;
            }
        }
    }
}
