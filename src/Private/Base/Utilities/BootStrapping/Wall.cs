using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping
{
	///<summary>
	/// Reads the root settings, which are environment variables here
	///</summary>
	public static class Wall
	{
		public static bool RootGetBoolean(string name, bool defaultValue)
		{
			bool value;
			return Boolean.TryParse(Environment.GetEnvironmentVariable(name), out value) ? value : defaultValue;
		}
	}
}
