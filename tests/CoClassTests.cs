/*
 * Tests the generator of co-creatable classes. It reads the entries of ObjectInfo.xml, generates
 * each into a dll under GeneratedFolder.Path and loads the type back from that dll. It then checks
 * the type's COM attributes, the output folders, which entries are read, activation with a
 * singleton, and the registration functions. The generator folder is static, so these tests run
 * one at a time in the Generator collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;

namespace Com2Dotnet.WrapperUtil.Tests
{
	///<summary>
	/// The classes of ObjectInfo.xml
	///</summary>
	public class CoCreatedList : ArrayList
	{
	}

	public class SingletonList : ArrayList
	{
	}

	[Collection("Generator")]
	public class CoClassTests
	{
		/// <summary>
		/// Generate expects its dlls in the CoClasses folder under the fresh generator folder.
		/// </summary>
		static readonly string OutputDir = Path.Combine(GeneratedFolder.Path, "CoClasses");

		static List<ClassInfo> ReadObjectInfo()
		{
			List<ClassInfo> classes = new List<ClassInfo>();
			IEnumerator objects = new ObjectInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObjectInfo.xml")).Objects;
			while (objects.MoveNext())
				classes.Add((ClassInfo)objects.Current);
			return classes;
		}

		/// <summary>
		/// The dll is named after the full type name: namespace N and class C give N.C.dll in
		/// OutputDir, and the type of that name is returned.
		/// </summary>
		static Type Generate(ClassInfo info)
		{
			new WrapperCodeGenerator(info, GeneratedFolder.Path, "CoClasses", true).GetWrapper();
			string name = info.TargetNamespace + "." + info.TargetClassName;
			return Assembly.LoadFrom(Path.Combine(OutputDir, name + ".dll")).GetType(name);
		}

		[Fact]
		public void EachEntryGetsAComVisibleClassInADllOfItsOwn()
		{
			//A type that GetWrapperFor has wrapped is still generated as a co-creatable class
			new WrapperFactory().GetWrapperFor(new CoCreatedList(), null);
			foreach (ClassInfo info in ReadObjectInfo())
			{
				Type type = Generate(info);

				Assert.True(type.GetCustomAttribute<ComVisibleAttribute>().Value);
				Assert.Equal(ClassInterfaceType.None, type.GetCustomAttribute<ClassInterfaceAttribute>().Value);
				Assert.Equal(info.CLSID, type.GetCustomAttribute<GuidAttribute>().Value);
				Assert.Equal(info.ProgID, type.GetCustomAttribute<ProgIdAttribute>().Value);
				Assert.True(typeof(IOrderedCollection).IsAssignableFrom(type));
			}
			// There are exactly two dlls, one per entry, so the wrapper that GetWrapperFor made
			// above was not put in this folder.
			Assert.Equal(2, Directory.GetFiles(OutputDir, "*.dll").Length);
			// The generated C# sources are left beside the dlls.
			Assert.NotEmpty(Directory.GetFiles(OutputDir, "*.cs"));
		}

		[Fact]
		public void AGeneratorWithItsOwnFolderLeavesTheDefaultFolderToTheOthers()
		{
			ClassInfo info = ReadObjectInfo()[0];
			new WrapperCodeGenerator(info, Path.Combine(GeneratedFolder.Path, "Own"), "CoClasses", false).GetWrapper();
			// A generator built with only the ClassInfo still writes to the default
			// DynamicWrappers/COMWrapper folder, even after one was given its own folder.
			new WrapperCodeGenerator(info).GetWrapper();

			string name = info.TargetNamespace + "." + info.TargetClassName + ".dll";
			Assert.True(File.Exists(Path.Combine(GeneratedFolder.Path, "Own", "CoClasses", name)));
			Assert.True(File.Exists(Path.Combine(GeneratedFolder.Path, "DynamicWrappers", "COMWrapper", name)));
		}

		[Fact]
		public void AnEntryWhoseTypeIsMissingIsSkipped()
		{
			List<ClassInfo> classes = ReadObjectInfo();

			// Only the two entries whose types exist come back, in this order. Only the second
			// needs a singleton class.
			Assert.Equal(new[] { "WrapperUtilTests.CoCreatedList", "WrapperUtilTests.SingletonList" }, classes.ConvertAll(info => info.ProgID));
			Assert.False(classes[0].NeedSingletonClass);
			Assert.True(classes[1].NeedSingletonClass);
		}

		[Fact]
		public void ComActivationCreatesTheDotNetObjectAndTheSingletonKeepsOne()
		{
			List<ClassInfo> classes = ReadObjectInfo();
			// Activator calls the constructor from outside Zentevik.EvvaVex, so the wrapper is
			// expected to create its own CoCreatedList, as the assertion below checks.
			ComBaseWrapper created = (ComBaseWrapper)Activator.CreateInstance(Generate(classes[0]));
			Type singleton = Generate(classes[1]);
			ComBaseWrapper first = (ComBaseWrapper)Activator.CreateInstance(singleton);
			((IOrderedCollection)first).Add("b");
			ComBaseWrapper second = (ComBaseWrapper)Activator.CreateInstance(singleton);

			((IOrderedCollection)created).Add("a");
			Assert.Equal(new object[] { "a" }, ((CoCreatedList)created.PureDotnetObject).ToArray());
			// The singleton proxy gives the same instance again, and ComSingletonBaseWrapper keeps
			// the first object set. So the "b" added through first is seen through second.
			Assert.Same(first, second);
			Assert.Equal(new object[] { "b" }, ((ArrayList)second.PureDotnetObject).ToArray());
		}

		[Fact]
		public void RegisterFunctionsWriteAndRemoveTheAppID()
		{
			ClassInfo info = ReadObjectInfo()[0];
			Type type = Generate(info);
			// The keys are built with braced GUIDs, matching the values the registration writes.
			string clsidKey = "CLSID\\{" + info.CLSID + "}", appIdKey = "AppID\\{" + info.ApplicationID + "}";

			// The registration functions are static and take the type. Invoked by reflection, they
			// write to HKEY_CLASSES_ROOT.
			type.GetMethod("COMRegisterFunction").Invoke(null, new object[] { type });
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsidKey))
				Assert.Equal("{" + info.ApplicationID + "}", key.GetValue("AppID"));
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(appIdKey))
				Assert.Equal("Wrapper tests", key.GetValue(""));

			type.GetMethod("COMUnregisterFunction").Invoke(null, new object[] { type });
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsidKey))
				Assert.Null(key == null ? null : key.GetValue("AppID"));
			// The AppID key is removed together with its whole tree.
			Assert.Null(Registry.ClassesRoot.OpenSubKey(appIdKey));
		}
	}
}
