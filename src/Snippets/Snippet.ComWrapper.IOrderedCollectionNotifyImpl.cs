/*
 * Raises the COM event Changed of the source interface IOrderedCollectionNotify for the wrapped
 * .NET object. The event has no field of its own: adding or removing a handler goes straight to
 * the IOrderedCollectionEvents.Changed event of PureDotnetObject, so that object raises it.
 */
#region Required namespace - the using lines of the wrapper
using System;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Pkg.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
#endregion

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Snippet.ComWrapper
{
	///<summary>
	/// The COM event Changed of the source interface IOrderedCollectionNotify
	///</summary>
	[ComSourceInterfaces(typeof(IOrderedCollectionNotify))]
	public class IOrderedCollectionNotifyImpl : ComBaseWrapper
	{
		#region AdditionalClass - Changed, delivering the wrapped object's IOrderedCollectionEvents.Changed
		public event OrderedCollectionChanged Changed
		{
			// If PureDotnetObject does not implement IOrderedCollectionEvents, both accessors
			// throw InvalidCastException.
			add
			{
				((IOrderedCollectionEvents)PureDotnetObject).Changed += value;
			}
			remove
			{
				((IOrderedCollectionEvents)PureDotnetObject).Changed -= value;
			}
		}
		#endregion
	}
}
