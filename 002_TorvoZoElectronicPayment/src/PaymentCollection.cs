using System;
using System.Text;
using System.Collections;

namespace TorvoZo.ElectronicPayment
{
    /// <summary>
    /// The collection that stores <see cref="Payment"/> objects.
    /// </summary>
    [Serializable()]
    public class PaymentCollection : System.Collections.CollectionBase
    {
        #region Contructors / destructor
        /// <summary>
        /// Represents the default constructor.
        /// </summary>
        public PaymentCollection() {}
        /// <summary>
        /// Represents the copy constructor. 
        /// </summary>
        /// <param name="value">The <see cref="PaymentCollection"/>
        /// to be copied</param>
        public PaymentCollection(PaymentCollection value) {
            // The Payment objects are shared with the source, not cloned. A null source throws
            // NullReferenceException on value.Count.
            this.AddRange(value);
        }
        /// <summary>
        /// Represents the constructor using an
        /// array of <see cref="Payment"/> instances.
        /// </summary>
        /// <param name="value">The array of <see cref="Payment"/>s
        /// to initialize this before adding to the collection class.</param>
        public PaymentCollection(Payment[] value) {
            // A null array throws NullReferenceException on value.Length.
            this.AddRange(value);
        }
        #endregion // Contructors / destructor
        #region CollectionBase methods

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        public Payment this[int index] {
            get {
                // The cast fails with InvalidCastException only if a non-Payment object was put in
                // through the untyped IList.
                return((Payment)List[index]);
            }
            set {
                List[index] = value;
            }
        }

        /// <summary>
        /// Adds a <see cref="Payment"/> 
        /// to the end of the <see cref="PaymentCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="Payment"/> 
        /// to be added to the end of the <see cref="PaymentCollection"/>.
        /// </param>
        /// <returns> The index of the added <see cref="Payment"/>.</returns>
        public int Add(Payment value)	{
            // Items go through CollectionBase.List, so its OnInsert and OnValidate hooks run for
            // each one. Null and duplicate payments are accepted.
            return(List.Add( value ));
        }
    
        /// <summary>
        /// Adds the elements of an array to the end of the 
        /// <see cref="PaymentCollection"/>.
        /// </summary>
        /// <param name="value">An array of type 
        /// <see cref="Payment"/> 
        /// containing the elements to be added to the end of the 
        /// <see cref="PaymentCollection"/>.
        /// </param>
        public void AddRange(Payment[] value)	{
            // Items are added one at a time, so an exception part way through leaves the earlier
            // items in the collection.
            for (int i = 0; (i < value.Length); i = (i + 1)) {
                this.Add(value[i]);
            }
        }

        /// <summary>
        /// Adds the elements of an <see cref="PaymentCollection"/>
        /// to the end of the <see cref="PaymentCollection"/>.
        /// </summary>
        /// <param name="value">An <see cref="PaymentCollection"/>
        /// containing the elements to be added to the end of the 
        /// <see cref="PaymentCollection"/>.
        /// </param>
        public void AddRange(PaymentCollection value)
        {
            // If value is this same collection, Count grows with every Add and the loop never
            // ends.
            for (int i = 0; (i < value.Count); i = (i + 1)) {
                this.Add(value[i]);
            }

        }

        /// <summary>
        /// Checks whether a <see cref="Payment"/>
        /// is available in this <see cref="PaymentCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="Payment"/>
        /// to look for in the <see cref="PaymentCollection"/>.
        /// </param>
        /// <returns><see langword="true"/> if the
        /// <see cref="Payment"/> is found in the <see cref="PaymentCollection"/>;
        /// otherwise, <see langword="false"/>.</returns>
        public bool Contains(Payment value) {
            // This uses Equals on Payment, which is reference equality unless Payment overrides
            // it.
            return(List.Contains(value));
        }
    
        /// <summary>
        /// Copies the <see cref="PaymentCollection"/> values 
        /// to a one-dimensional <see cref="Array"/> instance 
        /// at the specified index.
        /// </summary>
        /// <param name="array"> The one-dimensional <see cref="Array"/> 
        /// that is the destination of the values copied 
        /// from <see cref="PaymentCollection"/>.
        /// </param>
        /// <param name="index">The index to start from.</param>
        /// <exception cref="ArgumentOutOfRangeException"> 
        /// <para><paramref name="array"/> is a null reference 
        /// <see langword="null"/></para>
        /// <para><b>-or-</b></para>
        /// <para><paramref name="index"/> is less than 
        /// <paramref name="array"/>'s lowbound.
        /// </para></exception>
        /// <exception cref="ArgumentException">
        /// <para>The <see cref="PaymentCollection"/> is multidimensional.</para>
        /// <para><b>-or-</b></para>
        /// <para><paramref name="index"/> is equal to or greater than 
        /// <paramref name="array"/>'s length .</para>
        /// <para><b>-or-</b></para>
        /// <para>The number of elements in the source
        /// <see cref="PaymentCollection"/> is greater than the available space 
        /// from <paramref name="index"/> to the end of the destination 
        /// <paramref name="array"/>. </para>
        /// <para><b>-or-</b></para>
        /// <para>The type of the source <see cref="PaymentCollection"/> cannot 
        /// be cast automatically to the type of the destination 
        /// <paramref name="array"/>. </para></exception>.
        public void CopyTo(Payment[] array, int index) {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Returns the index of a <see cref="Payment"/> object in 
        /// the collection.
        /// </summary>
        /// <param name="value">The <see cref="Payment"/> to find.</param>
        /// <returns>The index of the <see cref="Payment"/> of 
        /// <paramref name="value"/> in the <see cref="PaymentCollection"/>,
        /// if found; otherwise, -1.</returns>
        public int IndexOf(Payment value) {
            // The result is the first match, or -1 if there is none.
            return(List.IndexOf(value) );
        }
    
        /// <summary>
        /// Inserts a <see cref="Payment"/> into 
        /// the <see cref="PaymentCollection"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index 
        /// where <paramref name="value"/> should be inserted.</param>
        /// <param name="value">The <see cref="Payment"/> to insert.</param>
        public void Insert(int index, Payment value) {
            List.Insert(index,  value );
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the 
        /// <see cref="PaymentCollection"/>.
        /// </summary>
        public PaymentEnumerator GetEnumerator() {
            // This typed enumerator is what foreach uses, so the items come out as Payment without
            // a cast at each call.
            return( new PaymentEnumerator( this ) );
        }
    
        /// <summary>
        /// Removes a specific <see cref="Payment"/> from the 
        /// <see cref="PaymentCollection"/>.
        /// </summary>
        /// <param name="value">The <see cref="Payment"/> 
        /// to remove from the <see cref="PaymentCollection"/>.
        /// </param>
        public void Remove(Payment value)
        {
            // Only the first match is removed. Removing an item that is not in the collection does
            // nothing.
            List.Remove( value );
        }

        /// <summary>
        /// The enumerator class to enumerate <see cref="Payment"/> instances
        /// in the <see cref="PaymentCollection"/>.
        /// </summary>
        public class PaymentEnumerator : System.Collections.IEnumerator {
    
            /// <summary>
            /// This wraps the enumerator of the inner list. Changing the collection during
            /// enumeration makes the next MoveNext throw InvalidOperationException.
            /// </summary>
            private IEnumerator baseEnumerator;
            private IEnumerable temp;

            /// <summary>
            /// Represents the constructor.
            /// </summary>
            /// <param name="mappings">The mapping collection.</param>
            public PaymentEnumerator(PaymentCollection mappings) {
                // The collection is cast to IEnumerable so that the base enumerator is used, not
                // this class's typed GetEnumerator.
                this.temp = ((IEnumerable)(mappings));
                this.baseEnumerator = temp.GetEnumerator();
            }

            /// <summary>
            /// Gets the current item.
            /// </summary>
            /// <value>The current <see cref="Payment"/> in the enumeration.</value>
            public Payment Current {
                get {
                    // Reading Current before MoveNext, or after MoveNext has returned false,
                    // throws InvalidOperationException.
                    return ((Payment)(this.baseEnumerator.Current));
                }
            }

            /// <summary>
            /// The untyped interface member hands back the same object without a cast.
            /// </summary>
            object System.Collections.IEnumerator.Current {
                get {
                    return(this.baseEnumerator.Current);
                }
            }

            /// <summary>
            /// Move to the next item of the enumeration.
            /// </summary>
            public bool MoveNext() {
                return(this.baseEnumerator.MoveNext());
            }

            /// <summary>
            /// The explicit interface members just forward to the public ones, so both paths move
            /// the same enumerator.
            /// </summary>
            bool System.Collections.IEnumerator.MoveNext() {
                return(this.baseEnumerator.MoveNext());
            }

            /// <summary>
            /// Resets the enumerator to start from the beginning.
            /// </summary>
            public void Reset() {
                this.baseEnumerator.Reset();
            }

            void System.Collections.IEnumerator.Reset() {
                this.baseEnumerator.Reset();
            }
        }
        #endregion // CollectionBase methods
        /// <summary>
        /// Gets a string dump of this instance.
        /// </summary>
        /// <returns>A string representing the state of all variables inside this instance.</returns>
        public string ToExtendedString()
        {
            StringBuilder data = new StringBuilder();
            data.Append(this.GetType().ToString());
            data.Append(":\r\n");
            // An empty collection gives only the type-name line. A null item makes this line
            // throw.
            foreach (Payment payment in this)
            {
                data.Append(payment.ToExtendedString());
            }
            return data.ToString();
        }
    }
    
}
