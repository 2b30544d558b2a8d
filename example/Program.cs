/*
 * Generates a wrapper assembly for each class entry of ObjectInfo.xml beside the executable, under
 * the CoClasses folder of the output folder given on the command line, and prints each entry and
 * its dll path. It then wraps a ChangingList in a COM wrapper, hooks that wrapper's Changed event
 * and drives it through IOrderedCollection. Finally it wraps the COM wrapper again as a .NET IList
 * and drives that. Each wrapper comes empty from a factory delegate, so the wrapped object is
 * assigned before any call.
 */
using System;
using System.Collections;
using System.IO;
using Zentevik.EvvaVex.Pkg.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;

namespace Com2Dotnet.Example
{
	///<summary>
	/// A list that raises Changed when it changes
	///</summary>
	public class ChangingList : ArrayList, IOrderedCollectionEvents
	{
		public event OrderedCollectionChanged Changed;

		void OnChanged()
		{
			// With no handler attached the event field is null, so invoking it without this check
			// would throw.
			if (Changed != null)
				Changed();
		}

		public override int Add(object value)
		{
			int index = base.Add(value);
			// Changed is raised after the base change, so a handler that reads the list sees the
			// new contents.
			OnChanged();
			return index;
		}

		public override void Insert(int index, object value)
		{
			base.Insert(index, value);
			OnChanged();
		}

		public override void RemoveAt(int index)
		{
			base.RemoveAt(index);
			OnChanged();
		}

		public override object this[int index]
		{
			get { return base[index]; }
			set
			{
				base[index] = value;
				OnChanged();
			}
		}

		public override void Clear()
		{
			base.Clear();
			OnChanged();
		}
	}

	///<summary>
	/// Does the host's part: generates the co-creatable classes of ObjectInfo.xml into the folder named on the
	/// command line, then wraps a list for COM and back for .NET
	///</summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: mono Example.exe OUTPUT_FOLDER");
				return 2;
			}

			IEnumerator objects = new ObjectInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObjectInfo.xml")).Objects;
			while (objects.MoveNext())
			{
				ClassInfo info = (ClassInfo)objects.Current;
				new WrapperCodeGenerator(info, args[0], "CoClasses", false).GetWrapper();
				Console.WriteLine(info.ToString());
				Console.WriteLine("dll: " + Path.Combine(args[0], "CoClasses", info.TargetNamespace + "." + info.TargetClassName + ".dll"));
			}

			ChangingList list = new ChangingList();
			ComBaseWrapper comWrapper = (ComBaseWrapper)new WrapperFactory().GetWrapperFor(list, null)();
			// ComBaseWrapper holds null until this is set, so the list is assigned before any call
			// goes through the wrapper.
			comWrapper.PureDotnetObject = list;
			OrderedCollectionChanged onChanged = () => Console.WriteLine("  COM event Changed");
			// Changed is declared on the generated wrapper type, not on ComBaseWrapper, so it is
			// found by reflection.
			comWrapper.GetType().GetEvent("Changed").AddEventHandler(comWrapper, onChanged);
			IOrderedCollection collection = (IOrderedCollection)comWrapper;
			Console.WriteLine("COM wrapper " + comWrapper.GetType().FullName);
			// Add on the empty list returns 0. The handler's Changed line prints before this line,
			// because Add runs while the string is being built.
			Console.WriteLine("  Add(\"one\") = " + collection.Add("one"));
			collection.Insert(0, "zero");
			Console.WriteLine("  Insert(0, \"zero\"): Count = " + collection.Count + ", [0] = " + collection[0]);

			PureDotnetBaseWrapper dotNetWrapper = (PureDotnetBaseWrapper)new WrapperFactory().GetWrapperFor(comWrapper, null)();
			dotNetWrapper.ComObject = comWrapper;
			IList dotNetList = (IList)dotNetWrapper;
			Console.WriteLine(".NET wrapper " + dotNetWrapper.GetType().FullName);
			// The list is now [zero, one], so this prints 1 and False.
			Console.WriteLine("  IndexOf(\"one\") = " + dotNetList.IndexOf("one") + ", Contains(\"two\") = " + dotNetList.Contains("two"));
			dotNetList.RemoveAt(0);
			Console.WriteLine("  RemoveAt(0): Count = " + dotNetList.Count + ", [0] = " + dotNetList[0]);

			return 0;
		}
	}
}
