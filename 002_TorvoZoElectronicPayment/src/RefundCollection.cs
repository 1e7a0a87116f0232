/*
 * Stores Refund objects in insertion order on top of CollectionBase; every typed member passes
 * through to the inner List and casts items back to Refund. A nested enumerator wraps the base one
 * so foreach yields Refund. ToExtendedString uses that enumerator to append each refund's text
 * after the collection's type name.
 */
using System;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class RefundCollection : System.Collections.CollectionBase
	{
		public RefundCollection()
		{ }

		/// <summary>
		/// Shares the Refund references of value rather than copying the objects; a null value
		/// throws when its Count is read.
		/// </summary>
		public RefundCollection(RefundCollection value)
		{
			this.AddRange(value);
		}

		public RefundCollection(Refund[] value)
		{
			this.AddRange(value);
		}

		public Refund this [int index]
		{
			get 
			{
				return ((Refund)(this.List[index]));
			}
			set 
			{
				this.List[index] = value;
			}
		}
		
		public int Add(Refund value)
		{
			return this.List.Add(value);
		}

		public void AddRange(Refund[] value)
		{
			for (int i = 0; (i < value.Length); i = (i + 1))
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(RefundCollection value)
		{
			for (int i = 0; (i < value.Count); i = (i + 1))
			{
				this.Add(value[i]);
			}
		}
  
		public bool Contains(Refund value)
		{
			return this.List.Contains(value);
		}

		/// <summary>
		/// Copying starts at index in the target; the array must have room for Count items from
		/// there, or the underlying copy throws.
		/// </summary>
		public void CopyTo(Refund[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOf(Refund value)
		{
			return this.List.IndexOf(value);
		}
		
		public void Insert(int index, Refund value)
		{
			this.List.Insert(index, value);
		}

		public new RefundEnumerator GetEnumerator()
		{
			return new RefundEnumerator(this);
		}
		
		public void Remove(Refund value)
		{
			this.List.Remove(value);
		}

		public class RefundEnumerator : System.Collections.IEnumerator
		{
			private System.Collections.IEnumerator baseEnumerator;
			
			private System.Collections.IEnumerable temp;
			
			public RefundEnumerator(RefundCollection mappings)
			{
				// The cast to IEnumerable makes CollectionBase's enumerator the one used, not the
				// hiding GetEnumerator, which would recurse into this constructor.
				this.temp = ((System.Collections.IEnumerable)(mappings));
				this.baseEnumerator = temp.GetEnumerator();
			}
			
			public Refund Current
			{
				get 
				{
					// Reading this before MoveNext or after the end throws from the inner
					// enumerator.
					return ((Refund)(this.baseEnumerator.Current));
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
			foreach (Refund entry in this)
			{
				sb.Append(entry.ToExtendedString());
			}
			return sb.ToString();
		}
	}
}
