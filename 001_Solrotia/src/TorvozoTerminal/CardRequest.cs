/*
 * Writes a payment card's fields as child elements of a card element the caller has already
 * opened, as TransactionRequest does. The public toXml picks a layout by the card's runtime class
 * and delegates the electronic data, issuer and value parts to private toXml overloads, each of
 * which writes nothing for a null part. convertExpiry turns the expiry into its four-character
 * wire form.
 */
using System;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class CardRequest : XmlMessageHandler
    {
        public static void toXml(XmlWriter xmlWriter, ElectronicPayment.Card card)
        {
			// Null or NoCard write no children, leaving the caller's card element empty.
			if (card == null || card == ElectronicPayment.Card.NoCard)
				return;

			// Matching is on the exact runtime class name, so a subclass of one of these types
			// falls to the default branch and is written as a plain card.
			switch (card.GetType().Name)
			{
				case "CustomerCard":
					ElectronicPayment.CustomerCard customerCard = (ElectronicPayment.CustomerCard)card;
					writeElement(xmlWriter, TAG_CLASS, CLASS_CARD_CUSTOMERCARD);
					writeElement(xmlWriter, TAG_NUMBER, card.Number);
					toXml(xmlWriter, customerCard.ElectronicData);
					writeElement(xmlWriter, TAG_EXPIRYDATE, convertExpiry(customerCard.ExpiryDate));
					toXml(xmlWriter, customerCard.Issuer);
					// The flag is sent as 1 or 0.
					writeElement(xmlWriter, TAG_ALLOWSPARTIALPAYMENT, customerCard.AllowsPartialPayment ? 1 : 0);
					toXml(xmlWriter, customerCard.Value);
					break;

				case "ElectronicPurseCard":
					ElectronicPayment.ElectronicPurseCard ePurseCard = (ElectronicPayment.ElectronicPurseCard)card;
					writeElement(xmlWriter, TAG_CLASS, CLASS_CARD_EPURSECARD);
					writeElement(xmlWriter, TAG_NUMBER, card.Number);
					toXml(xmlWriter, ePurseCard.ElectronicData);
					writeElement(xmlWriter, TAG_EXPIRYDATE, convertExpiry(ePurseCard.ExpiryDate));
					toXml(xmlWriter, ePurseCard.Issuer);
					writeElement(xmlWriter, TAG_ALLOWSPARTIALPAYMENT, ePurseCard.AllowsPartialPayment ? 1 : 0);
					toXml(xmlWriter, ePurseCard.Value);
					break;

				// Credit cards send the verification code, hash id and reference id instead of
				// partial payment and value.
				case "CreditCard":
					ElectronicPayment.CreditCard creditCard = (ElectronicPayment.CreditCard)card;
					writeElement(xmlWriter, TAG_CLASS, CLASS_CARD_CREDITCARD);
					writeElement(xmlWriter, TAG_NUMBER, card.Number);
					toXml(xmlWriter, creditCard.ElectronicData);
					writeElement(xmlWriter, TAG_EXPIRYDATE, convertExpiry(creditCard.ExpiryDate));
					toXml(xmlWriter, creditCard.Issuer);
					writeElement(xmlWriter, TAG_CARDVARIFICATIONCODE, creditCard.CardVerificationCode);
					writeElement(xmlWriter, TAG_HASHID, creditCard.HashId);
					writeElement(xmlWriter, TAG_REFERENCEID, creditCard.ReferenceId);
					break;

				default:
					writeElement(xmlWriter, TAG_CLASS, CLASS_CARD_CARD);
					writeElement(xmlWriter, TAG_NUMBER, card.Number);
					toXml(xmlWriter, card.ElectronicData);
					writeElement(xmlWriter, TAG_EXPIRYDATE, convertExpiry(card.ExpiryDate));
					toXml(xmlWriter, card.Issuer);
					break;
			}
        }
        
        /// <summary>
        /// Writes the electronic data element; only magnetic tracks are supported, and any other
        /// type throws after the start element has already been written.
        /// </summary>
        private static void toXml(XmlWriter xmlWriter, ElectronicPayment.ElectronicData edata)
        {
			// do nothing if it is empty
			if (edata == null || edata == ElectronicPayment.ElectronicData.None)
				return;

			xmlWriter.WriteStartElement(TAG_ELECTRONICDATA);

			switch (edata.GetType().Name)
			{
				case "MagneticTracks":
					ElectronicPayment.MagneticTracks mtracks = (ElectronicPayment.MagneticTracks)edata;
					writeElement(xmlWriter, TAG_CLASS, CLASS_ELECTRONICDATA_MAGNETTICTRACKS);
					writeElement(xmlWriter, TAG_TRACK1, mtracks.Track1);
					writeElement(xmlWriter, TAG_TRACK2, mtracks.Track2);
					writeElement(xmlWriter, TAG_TRACK3, mtracks.Track3);
					break;

				default:
					throw new Exception("Unexpected ElectronicData type");
			}

			xmlWriter.WriteEndElement();
        }
        
        /// <summary>
        /// Converts a five-character expiry to four characters by dropping the middle one, e.g.
        /// "12/27" becomes "1227"; null or empty gives null, and any other length throws.
        /// </summary>
        private static string convertExpiry(string date)
        {
			if (string.IsNullOrEmpty(date))
				return null;

			if (date.Length != 5)
				throw new Exception("Invalid expiry date format");

			return date.Substring(0, 2) + date.Substring(3, 2);
        }
        
        /// <summary>
        /// Only the issuer's abbreviation is sent.
        /// </summary>
        private static void toXml(XmlWriter xmlWriter, ElectronicPayment.CardIssuer issuer)
        {
			if (issuer == null)
				return;

			xmlWriter.WriteStartElement(TAG_ISSUER);
			writeElement(xmlWriter, TAG_ABBREVIATION, issuer.Abbreviation);
			xmlWriter.WriteEndElement();
        }
        
        /// <summary>
        /// Only the card value's Current amount is sent.
        /// </summary>
        private static void toXml(XmlWriter xmlWriter, ElectronicPayment.CardValue value)
        {
			if (value == null)
				return;

			xmlWriter.WriteStartElement(TAG_VALUE);
			writeElement(xmlWriter, TAG_CURRENT, value.Current);
			xmlWriter.WriteEndElement();
        }
    }
}
