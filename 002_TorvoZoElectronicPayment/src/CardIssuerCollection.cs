/*
 * Keeps an ordered, typed list of CardIssuer objects on top of CollectionBase: every typed member
 * forwards to the inner List and casts items back to CardIssuer on the way out. A nested
 * enumerator wraps the base enumerator so foreach over the collection yields CardIssuer values.
 * ToExtendedString walks that enumerator and builds one text block from the items' own text.
 */
using System;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class CardIssuerCollection : System.Collections.CollectionBase
	{
		public CardIssuerCollection()
		{ }
		
		/// <summary>
		/// Copies the references held by value, so both collections share the same CardIssuer
		/// objects; a null value throws when its Count is read.
		/// </summary>
		public CardIssuerCollection(CardIssuerCollection value)
		{
			this.AddRange(value);
		}

		public CardIssuerCollection(CardIssuer[] value)
		{
			this.AddRange(value);
		}

		public CardIssuer this[int index]
		{
			get 
			{
				return ((CardIssuer)(this.List[index]));
			}
			set 
			{
				this.List[index] = value;
			}
		}
		
		/// <summary>
		/// Returns the index the item landed at; CollectionBase validates through OnValidate, which
		/// by default rejects null with ArgumentNullException.
		/// </summary>
		public int Add(CardIssuer value)
		{
			return this.List.Add(value);
		}

		public void AddRange(CardIssuer[] value)
		{
			for (int i = 0; (i < value.Length); i = (i + 1))
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(CardIssuerCollection value)
		{
			for (int i = 0; (i < value.Count); i = (i + 1))
			{
				this.Add(value[i]);
			}
		}
  
		public bool Contains(CardIssuer value)
		{
			return this.List.Contains(value);
		}

		public void CopyTo(CardIssuer[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOf(CardIssuer value)
		{
			return this.List.IndexOf(value);
		}
		
		public void Insert(int index, CardIssuer value)
		{
			this.List.Insert(index, value);
		}

		public new CardIssuerEnumerator GetEnumerator()
		{
			return new CardIssuerEnumerator(this);
		}
		
		public void Remove(CardIssuer value)
		{
			this.List.Remove(value);
		}

		public class CardIssuerEnumerator : System.Collections.IEnumerator
		{
			private System.Collections.IEnumerator baseEnumerator;
			
			private System.Collections.IEnumerable temp;
			
			public CardIssuerEnumerator(CardIssuerCollection mappings)
			{
				// The cast to IEnumerable reaches CollectionBase's own GetEnumerator instead of
				// the hiding one on the collection, which would otherwise build another wrapper
				// and recurse.
				this.temp = ((System.Collections.IEnumerable)(mappings));
				this.baseEnumerator = temp.GetEnumerator();
			}
			
			public CardIssuer Current
			{
				get 
				{
					return ((CardIssuer)(this.baseEnumerator.Current));
				}
			}
			
			object System.Collections.IEnumerator.Current
			{
				get 
				{
					return this.baseEnumerator.Current;
				}
			}
			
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


		public String ToExtendedString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().ToString());
			sb.Append(":\r\n");
			foreach (CardIssuer entry in this)
			{
				sb.Append(entry.ToExtendedString());
			}
			return sb.ToString();
        }
    }
}
