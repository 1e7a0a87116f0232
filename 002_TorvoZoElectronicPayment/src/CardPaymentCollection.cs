/*
 * A typed list of CardPayment objects built on CollectionBase, with a typed enumerator and a text
 * dump. Every add, insert, remove and index operation goes through the base class's List view, so
 * elements live in the storage CollectionBase owns. Both copy constructors append element by
 * element, so the new collection shares the same CardPayment objects rather than copies of them.
 */
namespace TorvoZo.ElectronicPayment
{
	using System;
	using System.Collections;
	using System.Text;

	[Serializable]
    public class CardPaymentCollection : System.Collections.CollectionBase
    {
        public CardPaymentCollection()
        {
        }

        public CardPaymentCollection(CardPaymentCollection value)
        {
            // Passing null throws NullReferenceException, because AddRange reads Count on the
            // argument.
            this.AddRange(value);
        }

        public CardPaymentCollection(CardPayment[] value)
        {
            this.AddRange(value);
        }

        public CardPayment this[int index]
        {
            get 
            {
                return ((CardPayment)(List[index]));
            }

            set 
            {
                List[index] = value;
            }
        }

        public int Add(CardPayment value)
        {
            // Returns the zero-based index where the item was placed, for example 2 when two items
            // were already present.
            return List.Add(value);
        }

        /// <summary>
        /// Elements are appended in array order, duplicates included; a null array throws
        /// NullReferenceException when Length is read.
        /// </summary>
        public void AddRange(CardPayment[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                this.Add(value[i]);
            }
        }
        
        public void AddRange(CardPaymentCollection value)
        {
            for (int i = 0; (i < value.Count); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }
        
        public bool Contains(CardPayment value)
        {
            return List.Contains(value);
        }
        
        public void CopyTo(CardPayment[] array, int index)
        {
            List.CopyTo(array, index);
        }
        
        public int IndexOf(CardPayment value)
        {
            // Returns -1 when the item is absent; otherwise the index of the first match by
            // Equals.
            return List.IndexOf(value);
        }
        
        public void Insert(int index, CardPayment value)
        {
            List.Insert(index, value);
        }
        
        /// <summary>
        /// The new modifier hides CollectionBase.GetEnumerator, so foreach over a
        /// CardPaymentCollection variable receives CardPayment items without a cast.
        /// </summary>
        public new CardPaymentCollection.PaymentEnumerator GetEnumerator()
        {
            return new CardPaymentCollection.PaymentEnumerator(this);
        }
        
        public void Remove(CardPayment value)
        {
            // Only the first match by Equals is removed.
            List.Remove(value);
        }

        public string ToExtendedString()
        {
            StringBuilder result = new StringBuilder();

            result.Append(this.GetType().ToString());
            result.Append(":\r\n");

            // Output is the type name, then each element's own ToExtendedString concatenated in
            // list order; an empty collection yields only the header line.
            foreach (Payment payment in this)
            {
                result.Append(payment.ToExtendedString());
            }

            return result.ToString();
        }
        
        public class PaymentEnumerator : System.Collections.IEnumerator
        {
            private System.Collections.IEnumerator baseEnumerator;
            private System.Collections.IEnumerable temp;
            
            public PaymentEnumerator(CardPaymentCollection mappings)
            {
                // The cast to IEnumerable makes GetEnumerator bind to CollectionBase's
                // implementation; calling mappings.GetEnumerator() directly would reach the hiding
                // method above and build PaymentEnumerators without end.
                this.temp = ((System.Collections.IEnumerable)(mappings));
                this.baseEnumerator = temp.GetEnumerator();
            }

            public CardPayment Current
            {
                get 
                {
                    return ((CardPayment)(this.baseEnumerator.Current));
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return baseEnumerator.Current;
                }
            }

            /// <summary>
            /// Like the underlying list enumerator, this throws InvalidOperationException if the
            /// collection changed after enumeration began.
            /// </summary>
            public bool MoveNext()
            {
                return this.baseEnumerator.MoveNext();
            }
            
            bool System.Collections.IEnumerator.MoveNext()
            {
                return this.baseEnumerator.MoveNext();
            }
            
            public void Reset()
            {
                this.baseEnumerator.Reset();
            }

            void System.Collections.IEnumerator.Reset()
            {
                this.baseEnumerator.Reset();
            }
        }
    }
}
