/*
 * Stores a layer's primitives in an ArrayList, and each ICollection member delegates to that list.
 * Add also links each primitive to the owning layer and registers it with that layer's file.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace gob
{
	/// <summary>
	/// Collection of primitives belonging to a layer.
	/// </summary>
	public class GOBPrimitiveList : ICollection
	{

		protected ArrayList _items;

		[XmlIgnore]
		public GOBLayer Parent;

		public GOBPrimitiveList()
		{
			_items = new ArrayList();
			Parent = null;
		}

		public GOBPrimitive this[int i]
		{
			get
			{
				return (GOBPrimitive)_items[i];
			}
		}

		public void Add(GOBPrimitive p)
		{
			_items.Add(p);
			// Without a Parent, the primitive is only stored and is not linked to a layer or file.
			if (null != Parent)
			{
				p.Parent = Parent;
				if (null != Parent.Parent)	// layer's parent is a file.
				{
					// The type test guards the cast to GOBFile.
					if(Parent.Parent.GetType().Equals(typeof(GOBFile)) ||
							Parent.Parent.GetType().IsSubclassOf(typeof(GOBFile)))
						((GOBFile)Parent.Parent).AddPrimitive(p);
				}
			}
		}


		public void Remove(GOBPrimitive p)
		{
			// Unlike Add, this leaves the primitive's Parent and the file untouched.
			_items.Remove(p);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public GOBPrimitiveList Clone()
		{
			GOBPrimitiveList rt= new GOBPrimitiveList();
			// ArrayList.Clone is shallow, so both lists share the same primitives, and the copy's
			// Parent stays null.
			rt._items = (System.Collections.ArrayList) _items.Clone();

			return rt;
		}


		#region ICollection Members

		public bool IsSynchronized
		{
			get
			{
				return _items.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return _items.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			_items.CopyTo(array, index);
		}

		public Object SyncRoot
		{
			get
			{
				return _items.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion
	}
}
