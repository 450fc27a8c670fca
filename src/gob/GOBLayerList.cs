using System;
using System.Collections;
using System.Collections.Generic;

namespace gob
{
	/// <summary>
	/// This class is used throughout the GOB application as a collection of GOB Layers
	/// 
	/// Contains similar  functionality to the ArrayList and HashTable classes
	/// </summary>
	public class GOBLayerList : System.Collections.ICollection
	{
		/* ============================= FIELD ================================ */
		private System.Collections.ArrayList _layers;
		protected GOBFile _Parent;

		/* ======================= CONSTRUCTION FUNCTIONS ===================== */
		public GOBLayerList(GOBFile parent)
		{
			_layers = new System.Collections.ArrayList();
			_Parent = parent; 
		}

		/* ======================= ACCESSESOR FUNCTIONS ======================= */
		public GOBLayer this[string name] {
			// A name made only of digits is first treated as an index; a non-number or an
			// out-of-range index falls through to a name search.
			get { int i;
				try {
				i = int.Parse(name);
				return (GOBLayer)_layers[i];
				} catch {
				}
				// The first layer with that exact, case-sensitive name is returned; null if none
				// matches.
				foreach (GOBLayer l in _layers)
					if (l.Name == name)
					return l;
				return null;
			}
		}

		public GOBLayer this[int i] {
			get { return (GOBLayer)_layers[i]; }
		}
		/* ======================= METHODS ==================================== */
		public void Add(GOBLayer l) { 
			_layers.Add(l); 
			// Giving the layer its parent file also registers its primitives with that file
			// through the GOBLayer.Parent setter.
			if (_Parent != null)
				l.Parent = _Parent;
		}
		/// <summary>
		/// Clear does not reset the Parent of the removed layers.
		/// </summary>
		public void Clear() { _layers.Clear(); } 
		/* ContainsKey method implemented just to replicate Hashtable functionality */
		public bool ContainsKey(string name) 
		{
			foreach (GOBLayer l in _layers)
				if (l.Name == name)
					return true;
			return false;
		}

		/* ======================= ICOLLECTION ITERFACE FUNCTIONS ============= */
		public bool IsSynchronized {
			get { return _layers.IsSynchronized; }
		}
		public int Count {
			get { return _layers.Count; }
		}
		public void CopyTo(System.Array array, int index) {
			_layers.CopyTo(array, index);
		}
		public System.Object SyncRoot 
		{
			get { return _layers.SyncRoot; }
		}

		/* ======================= IENUMERABLE INTERFACE IMPLEMENTATION ======= */
		/* FUNCTION : GetEnumerator
		 This function returns an IENumerator to iterate through the implemented
		 collection. */
		public System.Collections.IEnumerator GetEnumerator() {
			return _layers.GetEnumerator();
		}
	}
}
