/*
 * Exposes the IList held in PureDotnetObject to COM through the dual interface IOrderedCollection.
 * Each member casts PureDotnetObject to IList and forwards the call, so the wrapper keeps no state
 * of its own. If the object held there is not an IList, every member throws InvalidCastException.
 */
#region Required namespace - the using lines of the wrapper
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
#endregion

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Snippet.ComWrapper
{
	///<summary>
	/// IOrderedCollection over the IList in PureDotnetObject
	///</summary>
	public class IOrderedCollectionImpl : ComBaseWrapper, IOrderedCollection
	{
		#region AdditionalCode - IOrderedCollection members
		public int Count
		{
			get { return ((IList)PureDotnetObject).Count; }
		}

		public object this[int index]
		{
			// An index outside 0 to Count - 1 fails in the list itself.
			get { return ((IList)PureDotnetObject)[index]; }
			set { ((IList)PureDotnetObject)[index] = value; }
		}

		public int Add(object item)
		{
			// The result is the new item's index; for example, adding to a list of 3 items returns
			// 3.
			return ((IList)PureDotnetObject).Add(item);
		}

		public void Insert(int index, object item)
		{
			((IList)PureDotnetObject).Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			((IList)PureDotnetObject).RemoveAt(index);
		}

		public void Clear()
		{
			((IList)PureDotnetObject).Clear();
		}
		#endregion
	}
}
