using System;
using System.IO;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
	public static class AssemblyUtil
	{
		///<summary>
		/// Finds the type in the loaded assemblies, else in the assemblies of the install folder; null when not found
		///</summary>
		public static Type GetType(string fullName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(fullName);
				if (type != null)
					return type;
			}
			foreach (string file in Directory.GetFiles(NativeConfiguration.InstallDir, "*.dll"))
			{
				try
				{
					Type type = Assembly.LoadFrom(file).GetType(fullName);
					if (type != null)
						return type;
				}
				catch (BadImageFormatException)
				{
					//Not a .NET assembly
				}
			}
			return null;
		}

		///<summary>
		/// Loads the assembly of that file name from the install folder
		///</summary>
		public static Assembly Load(string fileName)
		{
			return Assembly.LoadFrom(Path.Combine(NativeConfiguration.InstallDir, fileName));
		}
	}
}
