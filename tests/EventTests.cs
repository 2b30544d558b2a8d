/*
 * Tests event delivery in both directions. A COM wrapper made for a NotifyingList raises its own
 * Changed when the list raises it, and stops once the handler is removed. A .NET wrapper made for
 * an ArrayList that is its own connection point advises a sink when the first handler is added.
 * That wrapper raises Changed when the object calls its sinks, and unadvises when the handler
 * leaves.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Xunit;
using Zentevik.EvvaVex.Pkg.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;

namespace Com2Dotnet.WrapperUtil.Tests
{
	///<summary>
	/// A .NET list that raises Changed
	///</summary>
	public class NotifyingList : ArrayList, IOrderedCollectionEvents
	{
		public event OrderedCollectionChanged Changed;

		/// <summary>
		/// The test raises Changed directly through this method, and the null check skips the call
		/// when no handler is attached.
		/// </summary>
		public void RaiseChanged()
		{
			if (Changed != null)
				Changed();
		}
	}

	///<summary>
	/// Stands in for a COM object with IOrderedCollection and a connection point for IOrderedCollectionNotify
	///</summary>
	public class StandInComObject : ArrayList, IComWrapper, IOrderedCollection, IConnectionPointContainer, IConnectionPoint
	{
		/// <summary>
		/// This holds the sinks advised so far; the index where Advise stored a sink is that sink's
		/// cookie.
		/// </summary>
		public ArrayList Sinks = new ArrayList();

		public void CallSinks()
		{
			foreach (IOrderedCollectionNotify sink in Sinks)
				sink.Changed();
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			// Only IOrderedCollectionNotify has a connection point, which is this object itself;
			// any other GUID gives null.
			ppCP = riid == typeof(IOrderedCollectionNotify).GUID ? this : null;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			// ArrayList.Add returns the new index, so the first sink gets cookie 0.
			pdwCookie = Sinks.Add(pUnkSink);
		}

		public void Unadvise(int dwCookie)
		{
			Sinks.RemoveAt(dwCookie);
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
		public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
		public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
	}

	[Collection("Generator")]
	public class EventTests
	{
		[Fact]
		public void ComWrapperDeliversTheDotNetObjectsChangedAsItsComEvent()
		{
			NotifyingList list = new NotifyingList();
			ComBaseWrapper wrapper = (ComBaseWrapper)new WrapperFactory().GetWrapperFor(list, null)();
			wrapper.PureDotnetObject = list;
			int calls = 0;
			OrderedCollectionChanged handler = () => calls++;
			EventInfo changed = wrapper.GetType().GetEvent("Changed");

			// The generated wrapper declares IOrderedCollectionNotify as its COM source interface
			// and implements IOrderedCollection.
			Assert.Contains("IOrderedCollectionNotify", wrapper.GetType().GetCustomAttribute<ComSourceInterfacesAttribute>().Value);
			Assert.IsAssignableFrom<IOrderedCollection>(wrapper);
			changed.AddEventHandler(wrapper, handler);
			list.RaiseChanged();
			changed.RemoveEventHandler(wrapper, handler);
			list.RaiseChanged();
			// Exactly one call is expected: the first RaiseChanged reaches the handler, and the
			// second comes after the handler was removed.
			Assert.Equal(1, calls);
		}

		[Fact]
		public void DotNetWrapperRaisesChangedWhenTheComObjectCallsItsSinks()
		{
			StandInComObject com = new StandInComObject();
			// Like a ComBaseWrapper, this object implements IComWrapper, and the cast expects the
			// factory to give a .NET wrapper for it.
			PureDotnetBaseWrapper wrapper = (PureDotnetBaseWrapper)new WrapperFactory().GetWrapperFor(com, null)();
			wrapper.ComObject = com;
			int calls = 0;
			OrderedCollectionChanged handler = () => calls++;

			((IList)wrapper).Add("a");
			Assert.Equal("a", com[0]);
			((IOrderedCollectionEvents)wrapper).Changed += handler;
			com.CallSinks();
			Assert.Equal(1, calls);
			((IOrderedCollectionEvents)wrapper).Changed -= handler;
			// Removing the only handler unadvises cookie 0, which empties Sinks.
			Assert.Empty(com.Sinks);
		}
	}
}
