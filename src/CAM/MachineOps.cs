/*
 * Keeps machining ops in insertion order in an ArrayList, adding typed Add, Remove and an indexer
 * on top of ICollection members that pass straight to the list.
 */
using System;
using System.Collections;

namespace CAM
{
    public class MachineOps : ICollection
    {
        ArrayList _list;
        public MachineOps()
        {
            _list = new ArrayList();
        }

        public MachineOp this[int i]
        {
            // Casts the stored object; an index outside 0..Count-1 throws as ArrayList does.
            get { return (MachineOp)_list[i]; }
        }
        public void Add(MachineOp o)
        {
            _list.Add(o);
        }
        /// <summary>
        /// Removing an op not in the list does nothing.
        /// </summary>
        public void Remove(MachineOp o)
        {
            _list.Remove(o);
        }
        public void Clear()
        {
            _list.Clear();
        }

        public bool IsSynchronized
        {
            get
            {

                return _list.IsSynchronized;
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            _list.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get

            {
                return _list.SyncRoot;
            }
        }
        /// <summary>
        /// Yields items as object, so a foreach naming MachineOp casts each one.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
