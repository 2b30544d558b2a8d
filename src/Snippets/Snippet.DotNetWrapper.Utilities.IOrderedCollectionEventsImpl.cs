/*
 * Exposes a .NET Changed event over a COM object's connection point. The first handler added finds
 * the IOrderedCollectionNotify connection point on ComObject, advises one ChangedSink and keeps
 * the cookie. Later handlers only join the sink's delegate, and removing the last handler
 * unadvises and drops the sink. ComObject must be set, and must implement
 * IConnectionPointContainer, before the first handler is added.
 */
#region Required namespace - the using lines of the wrapper
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Zentevik.EvvaVex.Pkg.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
#endregion

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Snippet.DotNetWrapper.Utilities
{
	///<summary>
	/// IOrderedCollectionEvents over the IOrderedCollectionNotify connection point of the wrapped COM object
	///</summary>
	public class IOrderedCollectionEventsImpl : PureDotnetBaseWrapper, IOrderedCollectionEvents
	{
		#region AdditionalClass - Changed, advised on the COM object's connection point for IOrderedCollectionNotify
		#region ChangedSink - the sink that the COM object calls
		///<summary>
		/// The sink that the COM object calls; it raises Changed
		///</summary>
		[ComVisible(true)]
		[ClassInterface(ClassInterfaceType.None)]
		public class ChangedSink : IOrderedCollectionNotify
		{
			/// <summary>
			/// This is the combined delegate of every .NET handler, which the sink invokes when the
			/// COM object calls Changed.
			/// </summary>
			internal OrderedCollectionChanged Handlers;

			public void Changed()
			{
				// The delegate is copied to a local so that a remove between the null check and
				// the call cannot leave it null.
				OrderedCollectionChanged handlers = Handlers;
				if (handlers != null)
					handlers();
			}
		}
		#endregion

		ChangedSink changedSink;
		IConnectionPoint changedPoint;
		int changedCookie;

		public event OrderedCollectionChanged Changed
		{
			add
			{
				lock (this)
				{
					if (changedSink == null)
					{
						Guid iid = typeof(IOrderedCollectionNotify).GUID;
						((IConnectionPointContainer)ComObject).FindConnectionPoint(ref iid, out changedPoint);
						changedSink = new ChangedSink();
						// The cookie returned here is the one Unadvise needs, so the point, the
						// cookie and the sink stay together until the last remove.
						changedPoint.Advise(changedSink, out changedCookie);
					}
					changedSink.Handlers += value;
				}
			}
			remove
			{
				lock (this)
				{
					if (changedSink != null)
					{
						changedSink.Handlers -= value;
						// When the last handler leaves, the sink is disconnected and cleared, so
						// the next add advises a new one.
						if (changedSink.Handlers == null)
						{
							changedPoint.Unadvise(changedCookie);
							changedSink = null;
						}
					}
				}
			}
		}
		#endregion
	}
}
