/*
 * Tests WrapperFactory.GetWrapperFor, which returns a CreateObjectInstance delegate whose call
 * builds an empty wrapper. The test then gives that wrapper the object to wrap. For a .NET list or
 * array the wrapper is a ComBaseWrapper that forwards IOrderedCollection calls to the object. For
 * such a COM wrapper it is a PureDotnetBaseWrapper whose IList calls go back through it, generated
 * in the named context or in ALL.
 */
using System.Collections;
using System.IO;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Com2Dotnet.WrapperUtil.Tests
{
	[Collection("Generator")]
	public class WrapperFactoryTests
	{
		/// <summary>
		/// The wrapper is built in the order the factory needs: call the delegate, then set
		/// PureDotnetObject before any call.
		/// </summary>
		static ComBaseWrapper ComWrapperOf(object inObject)
		{
			ComBaseWrapper wrapper = (ComBaseWrapper)new WrapperFactory().GetWrapperFor(inObject, null)();
			wrapper.PureDotnetObject = inObject;
			return wrapper;
		}

		[Fact]
		public void ListGetsACachedComWrapperWhoseCallsReachIt()
		{
			ArrayList list = new ArrayList();
			CreateObjectInstance create = new WrapperFactory().GetWrapperFor(list, null);
			ComBaseWrapper wrapper = (ComBaseWrapper)create();
			wrapper.PureDotnetObject = list;
			IOrderedCollection collection = (IOrderedCollection)wrapper;

			// Add on the empty list returns 0. Insert(0, "b") gives [b, a], setting [1] gives [b,
			// c], and RemoveAt(0) leaves [c].
			Assert.Equal(0, collection.Add("a"));
			collection.Insert(0, "b");
			collection[1] = "c";
			Assert.Equal("b", collection[0]);
			collection.RemoveAt(0);
			Assert.Equal(1, collection.Count);
			Assert.Equal(new object[] { "c" }, list.ToArray());
			collection.Clear();
			Assert.Empty(list);

			// A second ArrayList gets the very same delegate object, so the delegate is not made
			// per object.
			Assert.Same(create, new WrapperFactory().GetWrapperFor(new ArrayList(), null));
			// The COM wrapper's dll is named after its type's full name and sits under
			// DynamicWrappers/COMWrapper.
			string dll = Path.Combine(GeneratedFolder.Path, "DynamicWrappers", "COMWrapper", wrapper.GetType().FullName + ".dll");
			Assert.True(File.Exists(dll), dll);
		}

		[Fact]
		public void ArrayGetsAComWrapper()
		{
			string[] array = { "a", "b" };
			IOrderedCollection collection = (IOrderedCollection)ComWrapperOf(array);

			collection[1] = "z";
			Assert.Equal(2, collection.Count);
			Assert.Equal("a", collection[0]);
			// Setting an element through the wrapper writes into the array itself, and the count
			// stays 2.
			Assert.Equal("z", array[1]);
		}

		[Fact]
		public void ComWrapperGetsADotNetWrapperInItsContext()
		{
			ArrayList list = new ArrayList();
			ComBaseWrapper comWrapper = ComWrapperOf(list);
			PureDotnetBaseWrapper wrapper = (PureDotnetBaseWrapper)new WrapperFactory().GetWrapperFor(comWrapper, null)();
			wrapper.ComObject = comWrapper;
			IList dotNetList = (IList)wrapper;

			dotNetList.Add("a");
			dotNetList.Insert(0, "b");
			// Remove("a") on [b, a] finds index 1 and removes it, leaving [b].
			dotNetList.Remove("a");
			Assert.Equal(new object[] { "b" }, list.ToArray());
			Assert.Single(dotNetList);
			Assert.Contains(".DotNetWrapper.ALL.", wrapper.GetType().Namespace);
			Assert.Contains(".DotNetWrapper.COLLECTION.", new WrapperFactory().GetWrapperFor(comWrapper, "COLLECTION")().GetType().Namespace);
			// A named context selects its own namespace, and an unknown context falls back to ALL.
			Assert.Contains(".DotNetWrapper.ALL.", new WrapperFactory().GetWrapperFor(comWrapper, "NO_SUCH_CONTEXT")().GetType().Namespace);
		}
	}
}
