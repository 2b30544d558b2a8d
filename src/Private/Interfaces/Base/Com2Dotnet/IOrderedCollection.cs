/*
 * Dual COM interface of an ordered, index-addressed collection; IOrderedCollectionImpl implements
 * it by forwarding each member to an IList.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet
{
	[ComVisible(true)]
	[Guid("5B0C7A52-3E47-4C1D-9F3A-6A2E1D8B4C01")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IOrderedCollection
	{
		int Count { get; }

		object this[int index] { get; set; }

		/// <summary>
		/// Returns the position the item got, as IList.Add does.
		/// </summary>
		int Add(object item);

		void Insert(int index, object item);

		void RemoveAt(int index);

		void Clear();
	}
}
