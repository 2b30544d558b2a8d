using System;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities
{
	public static class NativeConfiguration
	{
		///<summary>
		/// The folder this library is installed in
		///</summary>
		public static string InstallDir
		{
			get
			{
				return Path.GetDirectoryName(typeof(NativeConfiguration).Assembly.Location);
			}
		}

		///<summary>
		/// The folder of the generated wrappers: the setting GeneratedAssembliesPath, else InstallDir
		///</summary>
		public static string GeneratedAssembliesPath
		{
			get
			{
				return Environment.GetEnvironmentVariable("GeneratedAssembliesPath") ?? InstallDir;
			}
		}
	}
}
