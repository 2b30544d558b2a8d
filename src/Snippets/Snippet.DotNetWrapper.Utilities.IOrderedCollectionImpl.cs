/*
 * Presents the wrapped COM object's IOrderedCollection as a non-generic IList. Count, the indexer,
 * Add, Insert, RemoveAt and Clear forward to it. IndexOf, Contains, Remove, CopyTo and enumeration
 * are built here from Count and the indexer, so every element access is one call to the COM
 * object.
 */
#region Required namespace - the using lines of the wrapper
using System;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
#endregion

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Snippet.DotNetWrapper.Utilities
{
	///<summary>
	/// IList over the IOrderedCollection of the wrapped COM object
	///</summary>
	public class IOrderedCollectionImpl : PureDotnetBaseWrapper, IList
	{
		#region AdditionalCode - IList members
		IOrderedCollection Collection
		{
			get { return (IOrderedCollection)ComObject; }
		}

		public int Count
		{
			get { return Collection.Count; }
		}

		public object this[int index]
		{
			get { return Collection[index]; }
			set { Collection[index] = value; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public int Add(object item)
		{
			return Collection.Add(item);
		}

		public void Insert(int index, object item)
		{
			Collection.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			Collection.RemoveAt(index);
		}

		public void Clear()
		{
			Collection.Clear();
		}

		public int IndexOf(object item)
		{
			// This is a linear scan with Object.Equals, so a null item matches a null element. For
			// example, [zero, one] gives 1 for "one" and -1 for "two".
			for (int index = 0; index < Count; index++)
			{
				if (Object.Equals(this[index], item))
					return index;
			}
			return -1;
		}

		public bool Contains(object item)
		{
			return IndexOf(item) >= 0;
		}

		public void Remove(object item)
		{
			int index = IndexOf(item);
			// Only the first match is removed, and an item that is not found changes nothing.
			if (index >= 0)
				RemoveAt(index);
		}

		public void CopyTo(Array array, int arrayIndex)
		{
			// arrayIndex offsets the target: with arrayIndex 2, element 0 goes to array[2].
			for (int index = 0; index < Count; index++)
				array.SetValue(this[index], arrayIndex + index);
		}

		public IEnumerator GetEnumerator()
		{
			// Count is read again at each step, so the enumeration follows changes made while it
			// runs.
			for (int index = 0; index < Count; index++)
				yield return this[index];
		}
		#endregion
	}
}
