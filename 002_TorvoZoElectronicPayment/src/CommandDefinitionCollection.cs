/*
 * Holds CommandDefinition objects in insertion order, using CollectionBase for storage; the typed
 * indexer and methods hand their work to the inner List and cast results back. Enumeration goes
 * through a nested wrapper around the base enumerator, so foreach yields CommandDefinition
 * directly. ToExtendedString uses that wrapper to join every definition's text under the
 * collection's type name.
 */
using System;

namespace TorvoZo.ElectronicPayment
{
	[Serializable()]
	public class CommandDefinitionCollection : System.Collections.CollectionBase
	{
		public CommandDefinitionCollection()
		{ }

		public CommandDefinitionCollection(CommandDefinitionCollection value)
		{
			this.AddRange(value);
		}

		/// <summary>
		/// Adds the array items one by one in array order; a null array throws when its Length is
		/// read, and CollectionBase validation rejects a null element.
		/// </summary>
		public CommandDefinitionCollection(CommandDefinition[] value)
		{
			this.AddRange(value);
		}

		public CommandDefinition this [int index]
		{
			get 
			{
				return ((CommandDefinition)(this.List[index]));
			}
			set 
			{
				this.List[index] = value;
			}
		}
		
		public int Add(CommandDefinition value)
		{
			return this.List.Add(value);
		}

		public void AddRange(CommandDefinition[] value)
		{
			for (int i = 0; (i < value.Length); i = (i + 1))
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(CommandDefinitionCollection value)
		{
			for (int i = 0; (i < value.Count); i = (i + 1))
			{
				this.Add(value[i]);
			}
		}
  
		public bool Contains(CommandDefinition value)
		{
			return this.List.Contains(value);
		}

		public void CopyTo(CommandDefinition[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOf(CommandDefinition value)
		{
			return this.List.IndexOf(value);
		}
		
		public void Insert(int index, CommandDefinition value)
		{
			this.List.Insert(index, value);
		}

		/// <summary>
		/// Hides CollectionBase.GetEnumerator, so foreach over a variable of this type uses the
		/// typed enumerator; code holding the collection as IEnumerable still gets the base
		/// enumerator.
		/// </summary>
		public new CommandDefinitionEnumerator GetEnumerator()
		{
			return new CommandDefinitionEnumerator(this);
		}
		
		public void Remove(CommandDefinition value)
		{
			this.List.Remove(value);
		}

		public class CommandDefinitionEnumerator : System.Collections.IEnumerator
		{
			private System.Collections.IEnumerator baseEnumerator;
			
			private System.Collections.IEnumerable temp;
			
			public CommandDefinitionEnumerator(CommandDefinitionCollection mappings)
			{
				// Going through IEnumerable avoids calling the hiding GetEnumerator and recursing
				// back into this constructor.
				this.temp = ((System.Collections.IEnumerable)(mappings));
				this.baseEnumerator = temp.GetEnumerator();
			}
			
			public CommandDefinition Current
			{
				get 
				{
					return ((CommandDefinition)(this.baseEnumerator.Current));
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
			// An empty collection yields only the full type name followed by a colon and CRLF.
			foreach (CommandDefinition entry in this)
			{
				sb.Append(entry.ToExtendedString());
			}
			return sb.ToString();
		}
	}
}
