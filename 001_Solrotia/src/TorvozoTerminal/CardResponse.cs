/*
 * Rebuilds a payment card from the card element of a terminal reply. fromXml walks every
 * descendant, storing known child values in locals, and hands the electronic data, issuer and
 * value elements to nested parsers through subtree readers. After the loop, the card class picks
 * which card type is built from those locals. Each nested parser follows the same pattern: an
 * empty element gives a default, known children are read and unknown ones are skipped.
 */
using System;
using System.Xml;

using ElectronicPayment = TorvoZo.ElectronicPayment;

namespace Solrotia.TorvozoTerminal
{
    public class CardResponse : XmlMessageHandler
    {
        /// <summary>
        /// The reader must be scoped to the card element, as a ReadSubtree reader is, because the
        /// loop runs until Read returns false.
        /// </summary>
        public static ElectronicPayment.Card fromXml(XmlReader reader)
        {
            reader.MoveToContent();
			// A self-closing card element means no card.
			if (reader.IsEmptyElement)
				return ElectronicPayment.Card.NoCard;

			string cardClass = null;
            string expiryDate = null;
            string cardNumber = null;
            string cardVerificationCode = null;
            string hashId = null;
            string referenceId = null;
            // Defaults used when the matching element is absent: no electronic data, unknown
            // issuer, no value and no partial payment.
            ElectronicPayment.ElectronicData electronicData = ElectronicPayment.ElectronicData.None;
            ElectronicPayment.CardIssuer issuer = ElectronicPayment.CardIssuer.Unknown;
            ElectronicPayment.CardValue cardValue = null;
            bool allowsPartialPayment = false;

			// Only element nodes are acted on; text, whitespace and end tags are passed over by
			// the next Read.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case TAG_CLASS:
							cardClass = readElementAsString(reader);
							break;
						case TAG_ELECTRONICDATA:
                            // Parsing through a subtree keeps the electronic data's own class
                            // element from being read by this loop and overwriting cardClass.
                            electronicData = ElectronicDataResponse.fromXml(reader.ReadSubtree());
                            break;
						case TAG_EXPIRYDATE:
							expiryDate = readElementAsString(reader);
                            // The wire form is MMYY and is turned into MM/YY, e.g. "1227" becomes
                            // "12/27"; any other non-empty length throws.
                            if(!string.IsNullOrEmpty(expiryDate))
                            {
                                if(expiryDate.Length != 4)
                                    throw new Exception("Invalid expiry date");
                                
                                expiryDate = expiryDate.Substring(0, 2) + "/" + expiryDate.Substring(2, 2);
                            }

							break;
						case TAG_ISSUER:
                            issuer = IssuerResponse.fromXml(reader.ReadSubtree());
							break;
						case TAG_NUMBER:
							cardNumber = readElementAsString(reader);
							break;
						case TAG_CARDVARIFICATIONCODE:
							cardVerificationCode = readElementAsString(reader);
							break;
						case TAG_HASHID:
							hashId = readElementAsString(reader);
							break;
						case TAG_REFERENCEID:
							referenceId = readElementAsString(reader);
							break;
						case TAG_ALLOWSPARTIALPAYMENT:
							allowsPartialPayment = readElementAsBool(reader);
							break;
						case TAG_VALUE:
							cardValue = ValueResponse.fromXml(reader.ReadSubtree());
							break;
						// Closing a subtree of the unknown element leaves the reader on its end tag,
						// so the loop's Read lands on the next sibling and does not step over it.
						default:
							reader.ReadSubtree().Close();
							continue;
					}
				}
			}

			// A class element is required, since without it the card type can't be chosen.
			if (string.IsNullOrEmpty(cardClass))
				throw new Exception("Card class missing");

            // The plain card and credit card classes both produce a CreditCard;
            // allowsPartialPayment and cardValue are not used for them.
            switch(cardClass)
            {
                case CLASS_CARD_CARD:
                case CLASS_CARD_CREDITCARD:
                    // A non-empty reference id selects the reference-id constructor, and the
                    // parsed electronic data is then dropped; otherwise the card is built from the
                    // electronic data, which is None when that element was missing.
                    if(!string.IsNullOrEmpty(referenceId))
                    {
                        ElectronicPayment.Card card = new ElectronicPayment.CreditCard(referenceId);

                        if(expiryDate != null)
                            card.ExpiryDate = expiryDate;

                        // Issuer is always assigned, so a missing issuer element gives
                        // CardIssuer.Unknown.
                        card.Issuer = issuer;
                        
                        if(cardNumber != null)
                            card.Number = cardNumber;

                        if(cardVerificationCode != null)
                            ((ElectronicPayment.CreditCard)card).CardVerificationCode = cardVerificationCode;

                        if(hashId != null)
                            ((ElectronicPayment.CreditCard)card).HashId = hashId;
                            
                        return card;
                    }
                    else
                    {
                        ElectronicPayment.Card card = new ElectronicPayment.CreditCard(electronicData);

                        if(expiryDate != null)
                            card.ExpiryDate = expiryDate;

                        card.Issuer = issuer;
                        
                        if(cardNumber != null)
                            card.Number = cardNumber;

                        if(cardVerificationCode != null)
                            ((ElectronicPayment.CreditCard)card).CardVerificationCode = cardVerificationCode;

                        if(hashId != null)
                            ((ElectronicPayment.CreditCard)card).HashId = hashId;
                            
                        return card;
                    }

                case CLASS_CARD_CUSTOMERCARD:
                    {
                        ElectronicPayment.CustomerCard card = new ElectronicPayment.CustomerCard(electronicData);

                        if(expiryDate != null)
                            card.ExpiryDate = expiryDate;
                        card.Issuer = issuer;

                        if(cardNumber != null)
                            card.Number = cardNumber;

                        // Partial payment is always assigned, false when the element was absent,
                        // while Value is only replaced when a value element was parsed.
                        card.AllowsPartialPayment = allowsPartialPayment;

                        if(cardValue != null)
                            card.Value = cardValue;

                        return card;
                    }

                case CLASS_CARD_EPURSECARD:
                    {
                        // An electronic purse card needs both number and expiry date for its
                        // constructor, so either one missing throws.
                        if(cardNumber == null)
                            throw new Exception("EPurse Card number is missing");

                        if(expiryDate == null)
                            throw new Exception("EPurse Card expiry date is missing");

                        ElectronicPayment.ElectronicPurseCard card = new ElectronicPayment.ElectronicPurseCard(cardNumber, expiryDate, issuer);
                        card.ElectronicData = electronicData;
                        card.AllowsPartialPayment = allowsPartialPayment;

                        if(cardValue != null)
                            card.Value = cardValue;

                        return card;
                    }

                // An unrecognised class throws, as does a missing one above.
                default:
                    throw new Exception("Unexpected Card class");
            }
        }

        /// <summary>
        /// Parses an electronic data element; only the magnetic tracks class is accepted, an empty
        /// element gives None, and a missing class or any other class throws.
        /// </summary>
        private class ElectronicDataResponse : XmlMessageHandler
        {
            public static ElectronicPayment.ElectronicData fromXml(XmlReader reader)
            {
                reader.MoveToContent();
			    if (reader.IsEmptyElement)
				    return ElectronicPayment.ElectronicData.None;

			    string edataClass = null;

                string track1Data = null;
                string track2Data = null;
                string track3Data = null;

			    while (reader.Read())
			    {
				    if (reader.NodeType == XmlNodeType.Element)
				    {
					    switch (reader.Name)
					    {
						    case TAG_CLASS:
							    edataClass = readElementAsString(reader);
							    break;
						    case TAG_TRACK1:
							    track1Data = readElementAsString(reader);
							    break;
						    case TAG_TRACK2:
							    track2Data = readElementAsString(reader);
							    break;
						    case TAG_TRACK3:
							    track3Data = readElementAsString(reader);
							    break;
                            default:
                                reader.ReadSubtree().Close();
                                continue;
					    }
				    }
			    }

			    if (string.IsNullOrEmpty(edataClass))
				    throw new Exception("ElectronicData class missing");

            if(edataClass == CLASS_ELECTRONICDATA_MAGNETTICTRACKS)
            {
                // Missing track elements are passed as null.
                return new ElectronicPayment.MagneticTracks(track1Data, track2Data, track3Data);
            }
            else
                throw new Exception("Unexpected ElectronicData class");
        }
        }

        /// <summary>
        /// Parses an issuer element into a CardIssuer; an empty element or a missing or empty
        /// abbreviation gives CardIssuer.Unknown.
        /// </summary>
        private class IssuerResponse : XmlMessageHandler
        {
            public static ElectronicPayment.CardIssuer fromXml(XmlReader reader)
            {
                reader.MoveToContent();
                if (reader.IsEmptyElement)
                    return ElectronicPayment.CardIssuer.Unknown;

                string issuerName = null;

			    while (reader.Read())
			    {
				    if (reader.NodeType == XmlNodeType.Element)
				    {
					    switch (reader.Name)
					    {
						    case TAG_ABBREVIATION:
							    issuerName = readElementAsString(reader);
							    break;
						    default:
							    reader.ReadSubtree().Close();
							    continue;
					    }
				    }
			    }

                if(!string.IsNullOrEmpty(issuerName))
                    return new ElectronicPayment.CardIssuer(issuerName);
                else
                    return ElectronicPayment.CardIssuer.Unknown;
            }
        }

        /// <summary>
        /// Parses a value element into a CardValue; an empty element returns null, which fromXml
        /// treats as no value, and a missing Current element gives an amount of 0.
        /// </summary>
        private class ValueResponse : XmlMessageHandler
        {
            public static ElectronicPayment.CardValue fromXml(XmlReader reader)
            {
                reader.MoveToContent();
                if (reader.IsEmptyElement)
                    return null;

			    decimal current = 0;
			    while (reader.Read())
			    {
				    if (reader.NodeType == XmlNodeType.Element)
				    {
					    switch (reader.Name)
					    {
						    case TAG_CURRENT:
							    current = readElementAsDecimal(reader);
							    break;
						    default:
							    reader.ReadSubtree().Close();
							    continue;
					    }
				    }
			    }
			
                return new ElectronicPayment.CardValue(current);
            }
        }
    }
}
