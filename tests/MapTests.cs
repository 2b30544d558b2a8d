/*
 * Checks the lookup tables behind the wrappers. InterfaceMap pairs IOrderedCollection with IList
 * both ways and flags IOrderedCollectionEvents as an event interface. ContextMap lists each
 * context's interfaces and gives null for an unknown one. EventSourceSinkMap ties
 * IOrderedCollectionEvents to IOrderedCollectionNotify, and ClassInfo falls back to the ALL
 * context.
 */
using System.Collections;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;

namespace Com2Dotnet.WrapperUtil.Tests
{
	public class MapTests
	{
		[Fact]
		public void InterfaceMapRelatesComAndDotNetInterfacesBothWays()
		{
			InterfaceInfo com = InterfaceMap.Map["IOrderedCollection"];
			InterfaceInfo dotNet = InterfaceMap.Map["IList"];
			Assert.Equal(new[] { "IList" }, com.RelatedInterfaces);
			Assert.Equal(new[] { "IOrderedCollection" }, dotNet.RelatedInterfaces);
			Assert.Equal(typeof(IOrderedCollection), com.InterfaceType);
			Assert.Equal(typeof(IList), dotNet.InterfaceType);
			Assert.True(InterfaceMap.Map["IOrderedCollectionEvents"].IsEventInterface);
			Assert.False(com.IsEventInterface);
		}

		[Fact]
		public void ContextMapGivesAllItsInterfacesAndNullForAnUnknownContext()
		{
			Assert.Equal(new[] { "IOrderedCollection", "IOrderedCollectionEvents" }, ContextMap.Map["ALL"].OptionalInterfaces);
			Assert.Equal(new[] { "IOrderedCollection" }, ContextMap.Map["COLLECTION"].MandatoryInterfaces);
			// An unknown key gives null rather than throwing as a Dictionary indexer would.
			Assert.Null(ContextMap.Map["NO_SUCH_CONTEXT"]);
		}

		[Fact]
		public void EventMapTiesTheEventInterfaceToItsComSourceBothWays()
		{
			Assert.Equal(new[] { "IOrderedCollectionNotify" }, EventSourceSinkMap.Map["IOrderedCollectionEvents"].ToArray());
			Assert.Equal("IOrderedCollectionEvents", EventSourceSinkMap.Map.NotifyToEvents("IOrderedCollectionNotify"));
			// A name that is not a source interface maps back to null.
			Assert.Null(EventSourceSinkMap.Map.NotifyToEvents("IOrderedCollection"));
		}

		[Fact]
		public void AdditionalInterfacesComeBackSorted()
		{
			Assert.Equal(new[] { "IOrderedCollection", "IOrderedCollectionEvents" }, AdditionalInterfaceList.Interfaces);
		}

		[Fact]
		public void ClassInfoOfAnIListNeedsIOrderedCollectionAndFallsBackToAll()
		{
			ClassInfo info = new ClassInfo(new ArrayList());
			info.ObjectContext = "NO_SUCH_CONTEXT";
			// The unknown context name is not kept; it reads back as ALL.
			Assert.Equal("ALL", info.ObjectContext);
			// An ArrayList is an IList, which the interface map pairs with IOrderedCollection, so
			// that is the one required interface.
			Assert.Equal(new[] { "IOrderedCollection" }, info.RequiredInterfaces);
			Assert.False(info.IsComObject);
			Assert.Contains("System.Collections.ArrayList", ((object)info).ToString());
		}

		[Fact]
		public void AnInterfaceOfTwoNamePartsHasNoSnippet()
		{
			// System.IDisposable has two dot-separated parts, so no snippet reader is expected for
			// it.
			Assert.Null(SnippetManager.GetSnippetReader("System.IDisposable"));
		}
	}
}
